<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.ColorPicker" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Colour</title>
<script src="Scripts/Popup.js" type="text/javascript"></script>
<asp:Literal ID="cntScript" runat="server" />
</head>
<body class="PopupPage">
<adm:ColorPickerTable ID="ColorPickerTable" runat="server" />
<adm:ColorPickerStatus ID="ColorPickerStatus" runat="server" />
<input type="button" value="Cancel" onclick="ActionCancel('colorselect');" />
</body>
</html>
