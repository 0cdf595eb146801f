<%@ Page Language="C#" AutoEventWireup="true" Inherits="Plugin.Payment.KlarnaCheckout.ChangeGuestUser" %>
