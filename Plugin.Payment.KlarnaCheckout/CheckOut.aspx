<%@ Page Language="C#" AutoEventWireup="true" Inherits="Plugin.Payment.KlarnaCheckout.CheckOut" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <evx:EvvilixTemplate ID="KlarnaHeaderTemplate" runat="server" TemplateName="klarnaheader" />
  <div class="klarna-checkout"><%= Snippet %></div>
</asp:Content>
