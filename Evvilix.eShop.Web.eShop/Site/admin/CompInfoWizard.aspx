<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.CompInfoWizard" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: WebPageTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="CompInfoWizard">
<form id="PageNav" runat="server">
<adm:WizardStepTitle ID="WizardStepTitle" runat="server" />
<adm:ProgressTable ID="ProgressTable" runat="server" />
<adm:Information ID="Information" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
<asp:Label ID="WizardError" runat="server" />
<adm:PageNavWizardClose ID="PageNavWizard" runat="server" />
</form>
</body>
</html>
