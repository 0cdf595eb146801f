<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FPLayoutWizard" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: WebPageTitle %></title>
<link href="Styles/FirstPagePreview.css" type="text/css" rel="stylesheet" />
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="FPLayoutWizard">
<form id="PageNav" runat="server">
<adm:WizardStepTitle ID="WizardStepTitle" runat="server" />
<adm:ProgressTable ID="ProgressTable" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
<adm:PageNavWizard ID="PageNavWizard" runat="server" />
</form>
</body>
</html>
