<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.PageDetails" %>
<div class="PageDetails">
<asp:Literal ID="cntDesc" runat="server" />
<asp:Label ID="cntTitle" runat="server" />
</div>
