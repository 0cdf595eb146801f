<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FirstPage" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: WebPageTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="FirstPage">
<form id="PageNav" runat="server">
<adm:Information ID="Information" runat="server" />
<adm:DefinitionList ID="DefinitionList" runat="server" />
<adm:PageNavClose ID="PageNavClose" runat="server" />
</form>
</body>
</html>
