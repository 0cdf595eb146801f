<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.SUP_Texts" %>
<div class="SUP_Texts">
<asp:Label ID="lblData" runat="server" />
</div>
