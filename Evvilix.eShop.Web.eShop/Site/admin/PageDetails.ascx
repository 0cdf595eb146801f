<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.PageDetails" %>
<div class="PageDetails">
<h2><asp:Label ID="cntTitle" runat="server" /></h2>
<p class="Description"><asp:Literal ID="cntDesc" runat="server" /></p>
<table class="SelectFrame"><tr>
<td class="SelectList"><iframe id="TreeFrame" name="TreeFrame" class="TreeFrame" src="TreeControlAspx.aspx" width="320" height="550"></iframe></td>
<td class="SelectDetails"><iframe id="SCDetails" name="SCDetails" class="DetailsFrame" src="about:blank" width="800" height="600"></iframe></td>
</tr></table>
</div>
