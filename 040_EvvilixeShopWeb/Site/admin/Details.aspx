<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Details" EnableViewState="false" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: detailsTitle %></title>
<script src="Scripts/PageNav.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
<script type="text/javascript">
function DetailsAction(action) {
    var form = document.getElementById('detailsform');
    form.elements['action'].value = action;
    form.submit();
}
function ActionSave() { DetailsAction('save'); }
function NoAction() { }
</script>
<asp:Literal ID="cntScript" runat="server" />
</head>
<body class="DetailsPage">
<form id="detailsform" name="detailsform" method="post" action="Details.aspx">
<input type="hidden" id="action" name="action" value="" />
<% foreach (string key in Request.QueryString.AllKeys) { if (key != null && key != "action") { %><input type="hidden" name="<%: key %>" value="<%: Request.QueryString[key] %>" />
<% } } %>
<% if (Request.QueryString["load"] == null) { %><input type="hidden" name="load" value="<%: loadDetails %>" /><% } %>
<% if (Request.QueryString["itemguid"] == null) { %><input type="hidden" name="itemguid" value="<%: itemGuid %>" /><% } %>
<% if (Request.QueryString["itemselected"] == null) { %><input type="hidden" name="itemselected" value="<%: itemSelected %>" /><% } %>
<div id="actionInfo" class="ActionInfo"><%: actionInfo %></div>
<div id="actionError" class="ActionError"><%: actionError %></div>
<table class="<%: detailsTableClass %>">
<caption><%: detailsTitle %></caption>
<asp:Literal ID="cntBody" runat="server" />
</table>
</form>
</body>
</html>
