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
<% var carry = new System.Collections.Generic.List<string>();
   foreach (string k in Request.QueryString.AllKeys) if (k != null && k != "action" && !carry.Contains(k)) carry.Add(k);
   foreach (string k in (Request.Form["__carry"] ?? "").Split(',')) if (k.Length > 0 && !carry.Contains(k)) carry.Add(k);
   foreach (string k in carry) { %><input type="hidden" name="<%: k %>" value="<%: Request.QueryString[k] ?? Request.Form[k] %>" />
<% } %><input type="hidden" name="__carry" value="<%: string.Join(",", carry) %>" />
<% if (!carry.Contains("load")) { %><input type="hidden" name="load" value="<%: loadDetails %>" /><% } %>
<% if (!carry.Contains("itemguid")) { %><input type="hidden" name="itemguid" value="<%: itemGuid %>" /><% } %>
<% if (!carry.Contains("itemselected")) { %><input type="hidden" name="itemselected" value="<%: itemSelected %>" /><% } %>
<div id="actionInfo" class="ActionInfo"><%: actionInfo %></div>
<div id="actionError" class="ActionError"><%: actionError %></div>
<table class="<%: detailsTableClass %>">
<caption><%: detailsTitle %></caption>
<asp:Literal ID="cntBody" runat="server" />
</table>
</form>
</body>
</html>
