<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.SelectControl" %>
<div class="SelectControl">
<h2><asp:Label ID="cntTitle" runat="server" /> <asp:Literal ID="litHelpButton" runat="server" /></h2>
<p class="Description"><asp:Literal ID="cntDesc" runat="server" /></p>
<asp:Literal ID="cntScript" runat="server" />
<script type="text/javascript">
function ReloadList(itemId) {
    var guid = document.getElementById('itemguid');
    guid.value = itemId;
    PageNavForm().submit();
}
function ActionSearch() { PageNavForm().submit(); }
function ActionSearchOnEnter(e) {
    if ((e || window.event).keyCode == 13) { ActionSearch(); return false; }
    return true;
}
</script>
<input type="hidden" id="scaction" name="scaction" value="" />
<input type="hidden" id="itemguid" name="itemguid" value="" />
<table class="SelectFrame"><tr>
<td class="SelectList"><asp:Literal ID="cntSelect" runat="server" /></td>
<td class="SelectDetails"><iframe id="SCDetails" name="SCDetails" class="DetailsFrame" src="<%: detailsUrl %>" width="800" height="600"></iframe></td>
</tr></table>
</div>
