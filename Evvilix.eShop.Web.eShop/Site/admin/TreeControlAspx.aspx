<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.TreeControlAspx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Module tree</title>
<link href="Styles/zpidertree.css" type="text/css" rel="stylesheet" />
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/zpidertree.js" type="text/javascript"></script>
</head>
<body class="TreeControlAspx">
<asp:Label ID="lblData" runat="server" />
<asp:PlaceHolder ID="TreeDataControl" runat="server" />
</body>
</html>
