<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.ShowWindow" %>
<div class="ShowWindow">
<h2><asp:Label ID="lblTitle" runat="server" /> <asp:Literal ID="litHelpButton" runat="server" /></h2>
<p class="Description"><asp:Literal ID="litDesc" runat="server" /></p>
<asp:Literal ID="litScript" runat="server" />
<table class="SelectFrame"><tr>
<td class="SelectList"><asp:Literal ID="litSelect" runat="server" /></td>
<td class="SelectDetails"><iframe id="SCDetails" name="SCDetails" class="DetailsFrame" src="<%: detailsUrl %>" width="800" height="600"></iframe></td>
</tr></table>
</div>
