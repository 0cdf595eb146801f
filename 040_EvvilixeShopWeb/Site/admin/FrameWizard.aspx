<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FrameWizard" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: WebPageTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="FrameWizard">
<form id="PageNav" name="PageNav" method="post">

</form>
</body>
</html>
