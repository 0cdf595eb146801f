<%@ Page Language="C#" AutoEventWireup="true" Inherits="Plugin.Payment.KlarnaCheckout.Confirmation" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <div class="klarna-confirmation"><%= Snippet %></div>
</asp:Content>
