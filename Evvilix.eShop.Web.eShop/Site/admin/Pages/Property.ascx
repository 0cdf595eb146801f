<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Property" %>
<div class="Property">
<asp:Label ID="lblPropertiesList" runat="server" />
</div>
