<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.ModuleImplementations" %>
<div class="ModuleImplementations">
<asp:Label ID="lblData" runat="server" />
</div>
