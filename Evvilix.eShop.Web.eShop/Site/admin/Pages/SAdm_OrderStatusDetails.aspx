<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.SAdm_OrderStatusDetails" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Evvilix eShop admin</title>
<script src="../Scripts/PageNav.js" type="text/javascript"></script>
<script src="../Scripts/DPopup.js" type="text/javascript"></script>
<script src="../Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="SAdm_OrderStatusDetails">
<form id="PageNav" name="PageNav" method="post">
<asp:Label ID="lblData" runat="server" />
</form>
</body>
</html>
