<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.PaymentConfig" %>
<div class="PaymentConfig">
<asp:Literal ID="litScript" runat="server" />
<asp:Literal ID="litSelect" runat="server" />
<asp:Label ID="lblTitle" runat="server" />
<asp:Literal ID="litDesc" runat="server" />
<asp:Literal ID="litHelpButton" runat="server" />
</div>
