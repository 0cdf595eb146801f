<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.PopupCalendar" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Date</title>
<script src="../Scripts/Popup.js" type="text/javascript"></script>
<script type="text/javascript">
// A day link of the calendar: the date goes into the field named by Ctl on the page that opened the popup.
function SetDate(date) {
    var name = '<%= HttpUtility.JavaScriptStringEncode(Request["Ctl"] ?? "") %>';
    var field = parent.document.getElementById(name) || parent.document.getElementsByName(name)[0];
    if (field)
        field.value = date;
    ActionCancel('<%= HttpUtility.JavaScriptStringEncode(Request["id"] ?? "") %>');
}
</script>
</head>
<body class="PopupPage">
<form id="Form1" runat="server">
<asp:Calendar ID="DatePicker" runat="server" />
</form>
</body>
</html>
