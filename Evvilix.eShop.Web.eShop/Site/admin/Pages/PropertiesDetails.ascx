<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.PropertiesDetails" %>
<div class="PropertiesDetails">
<asp:Label ID="lblPropertiesList" runat="server" />
</div>
