<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FileProperties" EnableViewState="false" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>File</title>
<link href="<%: CssFile %>" type="text/css" rel="stylesheet" />
<script src="Scripts/Popup.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<asp:Literal ID="cntScript" runat="server" />
</head>
<body id="<%: BodyId %>" class="PopupPage">
<form id="popupform" name="popupform" method="post" action="FileProperties.aspx">
<input type="hidden" id="action" name="action" value="" />
<% foreach (string key in Request.QueryString.AllKeys) { if (key != null && key != "action") { %><input type="hidden" name="<%: key %>" value="<%: Request.QueryString[key] %>" />
<% } } %>
<asp:Literal ID="pageContent" runat="server" />
</form>
</body>
</html>
