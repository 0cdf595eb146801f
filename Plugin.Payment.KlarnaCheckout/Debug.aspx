<%@ Page Language="C#" AutoEventWireup="true" Inherits="Plugin.Payment.KlarnaCheckout.Debug" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <pre><%= HttpUtility.HtmlEncode(Data) %></pre>
</asp:Content>
