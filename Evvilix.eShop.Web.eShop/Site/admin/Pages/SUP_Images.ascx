<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.SUP_Images" %>
<div class="SUP_Images">
<asp:Label ID="lblData" runat="server" />
</div>
