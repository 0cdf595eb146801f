<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.ModuleImplementationDetails" %>
<div class="ModuleImplementationDetails">
<asp:Label ID="lblData" runat="server" />
</div>
