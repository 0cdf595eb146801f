<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.StyleItem" %>
<div class="StyleItem">
<asp:Label ID="lblData" runat="server" />
</div>
