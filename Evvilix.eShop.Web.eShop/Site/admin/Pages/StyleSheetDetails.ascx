<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.StyleSheetDetails" %>
<div class="StyleSheetDetails">
<asp:Label ID="lblData" runat="server" />
</div>
