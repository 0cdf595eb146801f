<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.WizardHomePage" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: PageTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="WizardHomePage">
<asp:Literal ID="bodyContent" runat="server" />
</body>
</html>
