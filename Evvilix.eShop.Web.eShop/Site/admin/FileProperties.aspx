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
<asp:Literal ID="pageContent" runat="server" />
</body>
</html>
