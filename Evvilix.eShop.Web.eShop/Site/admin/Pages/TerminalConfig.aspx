<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.eShop.Admin.Pages.TerminalConfig" %>
<%@ Register TagPrefix="terminal" TagName="ConfigurationControl" Src="ConfigurationControl.ascx" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Payment terminal</title>
</head>
<body class="DetailsPage">
<form id="detailsform" runat="server" enctype="multipart/form-data">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<terminal:ConfigurationControl ID="TerminalConfigControl" runat="server" />
<p><asp:LinkButton ID="SaveButton" runat="server" Text="Save" OnClick="SaveButtonLink_Click" /></p>
</form>
</body>
</html>
