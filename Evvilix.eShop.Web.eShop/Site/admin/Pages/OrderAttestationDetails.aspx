<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.OrderAttestationDetails" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Details</title>
<script src="../Scripts/PageNav.js" type="text/javascript"></script>
<script src="../Scripts/DPopup.js" type="text/javascript"></script>
<script src="../Scripts/Popup.js" type="text/javascript"></script>
</head>
<body class="DetailsPage">
<asp:Literal ID="litScript" runat="server" />
<form id="detailsform" name="detailsform" method="post">
<input type="hidden" id="action" name="action" value="" />
<div id="actionInfo" class="ActionInfo"><%: ActionInfo %></div>
<div id="actionError" class="ActionError"><%: ActionError %></div>
<table class="detailsframe">
<asp:Literal ID="litData" runat="server" />
</table>
<a id="SaveButton" class="SaveButton" href="JavaScript:ActionSave();">Save</a>
</form>
</body>
</html>
