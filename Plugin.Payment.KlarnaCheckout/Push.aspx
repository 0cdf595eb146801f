<%@ Page Language="C#" AutoEventWireup="true" Inherits="Plugin.Payment.KlarnaCheckout.Push" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server" />
