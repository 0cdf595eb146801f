<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FirstPageAssign" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: PageTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
</head>
<body class="FirstPageAssign">
<form id="PageNav" runat="server">
<adm:Information ID="Information" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
<adm:PageNavCancel ID="PageNavCancel" runat="server" />
</form>
</body>
</html>
