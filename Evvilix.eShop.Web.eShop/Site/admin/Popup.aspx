<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Popup" EnableViewState="false" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title><%: popupTitle %></title>
<script src="Scripts/Popup.js" type="text/javascript"></script>
<script src="Scripts/DPopup.js" type="text/javascript"></script>
<script src="Scripts/DualListBox.js" type="text/javascript"></script>
<script type="text/javascript">
function ActionAddNew() {
    var form = PopupForm();
    form.elements['action'].value = 'addnew';
    form.submit();
}
</script>
<asp:Literal ID="cntScript" runat="server" />
</head>
<body class="PopupPage" <%= onLoad %>>
<form id="popupform" name="popupform" method="post" action="Popup.aspx">
<input type="hidden" id="action" name="action" value="" />
<% var carry = new System.Collections.Generic.List<string>();
   foreach (string k in Request.QueryString.AllKeys) if (k != null && k != "action" && !carry.Contains(k)) carry.Add(k);
   foreach (string k in (Request.Form["__carry"] ?? "").Split(',')) if (k.Length > 0 && !carry.Contains(k)) carry.Add(k);
   foreach (string k in carry) { %><input type="hidden" name="<%: k %>" value="<%: Request.QueryString[k] ?? Request.Form[k] %>" />
<% } %><input type="hidden" name="__carry" value="<%: string.Join(",", carry) %>" />
<div id="actionInfo" class="ActionInfo"><%: actionInfo %></div>
<div id="actionError" class="ActionError"><%: actionError %></div>
<table class="<%: popupTableClass %>">
<caption><%: popupTitle %></caption>
<asp:Literal ID="cntBody" runat="server" />
</table>
<div class="PopupButtons">
<asp:Literal ID="cntButtonsL" runat="server" />
<% if (!noOKBtn) { %><input type="button" id="PopupOK" class="ButtonNavigate" value="OK" onclick="ActionSave();" /><% } %>
<input type="button" id="PopupCancel" class="ButtonNavigate" value="Cancel" onclick="ActionCancel('<%: popupId %>');" />
<asp:Literal ID="cntButtons" runat="server" />
</div>
</form>
</body>
</html>
