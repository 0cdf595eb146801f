<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evvilix.eShop.Web.Admin.FirstPageContent" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Evvilix eShop admin</title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="FirstPageContent">
<form id="PageNav" name="PageNav" method="post">
<adm:PageTitle ID="PageTitle" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
<asp:PlaceHolder ID="WizardPage" runat="server" />
<adm:PageNavClose ID="PageClose" runat="server" />
</form>
</body>
</html>
