<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evvilix.eShop.Web.Admin.FPContentWizard" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Evvilix eShop admin</title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="FPContentWizard">
<form id="PageNav" name="PageNav" method="post">
<adm:PageTitle ID="PageTitle" runat="server" />
<adm:Information ID="StepDescription" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
<adm:PageNavWizard ID="WizardNavigate" runat="server" />
</form>
</body>
</html>
