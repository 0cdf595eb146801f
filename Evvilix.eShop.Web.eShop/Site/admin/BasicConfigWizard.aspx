<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.BasicConfigWizard" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: PageTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="BasicConfigWizard">
<form id="PageNav" name="PageNav" method="post">
<adm:WizardStepTitle ID="WizardStepTitle" runat="server" />
<adm:ProgressTable ID="ProgressTable" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
<adm:PageNavWizardClose ID="PageNavWizard" runat="server" />
</form>
</body>
</html>
