<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.PopupCalendar" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Date</title>
<script src="../Scripts/Popup.js" type="text/javascript"></script>
</head>
<body class="PopupPage">
<form id="Form1" runat="server">
<asp:Calendar ID="DatePicker" runat="server" />
</form>
</body>
</html>
