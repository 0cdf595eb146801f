<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.DetailsControl" %>
<div class="DetailsControl">
<h2><asp:Label ID="cntTitle" runat="server" /> <asp:Literal ID="litHelpButton" runat="server" /></h2>
<p class="Description"><asp:Literal ID="cntDesc" runat="server" /></p>
<asp:Literal ID="cntScript" runat="server" />
<table class="SelectFrame"><tr>
<td class="SelectList"><asp:Literal ID="cntSelect" runat="server" /></td>
<td class="SelectDetails"><iframe id="SCDetails" name="SCDetails" class="DetailsFrame" src="<%: detailsUrl %>" width="800" height="600"></iframe></td>
</tr></table>
</div>
