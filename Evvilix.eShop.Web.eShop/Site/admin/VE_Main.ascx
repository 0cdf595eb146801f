<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.VE_Main" %>
<div class="VE_Main">
<asp:Label ID="lblData" runat="server" />
</div>
