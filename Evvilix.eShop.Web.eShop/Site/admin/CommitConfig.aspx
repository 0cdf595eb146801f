<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.CommitConfig" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Commit configuration</title>
<script src="Scripts/Popup.js" type="text/javascript"></script>
</head>
<body class="PopupPage">
<div id="actionInfo" class="ActionInfo"><%: actionInfo %></div>
<div id="actionError" class="ActionError"><%: actionError %></div>
<input type="button" value="Close" onclick="ActionCancel('commitconfig');" />
</body>
</html>
