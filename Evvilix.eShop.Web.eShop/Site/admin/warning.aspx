<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Warning" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Evvilix eShop admin</title>
</head>
<body class="WarningPage">
<asp:Literal ID="litData" runat="server" />
</body>
</html>
