<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Admin" EnableViewState="false" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: WebPageTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
</head>
<body class="AdminPage">
<form id="PageNav" runat="server">
<div class="AdminHeader"><span class="LicensedCustomer"><%: LicensedCustomer %></span> <span class="EvvilixVersion"><%: EvvilixVersion %></span></div>
<adm:PageNavBase ID="PageNavBase" runat="server" />
<adm:PageNavMenu ID="PageNavMenu" runat="server" />
<adm:PageNavTab ID="PageNavTab" runat="server" />
<div class="AdminContent">
<asp:PlaceHolder ID="PageContent" runat="server" />
</div>
</form>
<script type="text/javascript">
// The admin's scripts name the form as document.PageNav; the server form renders an id only.
if (!document.PageNav) document.PageNav = document.getElementById('PageNav');
</script>
</body>
</html>
