<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.TextDetails" %>
<div class="TextDetails">
<asp:Label ID="lblData" runat="server" />
</div>
