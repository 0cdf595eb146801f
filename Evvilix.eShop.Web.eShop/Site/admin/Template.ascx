<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Template" %>
<div class="Template">
<asp:PlaceHolder ID="maindata" runat="server" />
</div>
