<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.StyleSheets" %>
<div class="StyleSheets">
<asp:Label ID="lblPropertiesList" runat="server" />
</div>
