<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.SAdm_OrderStatus" %>
<div class="SAdm_OrderStatus">
<h2><asp:Label ID="cntTitle" runat="server" /> <asp:Literal ID="litHelpButton" runat="server" /></h2>
<p class="Description"><asp:Literal ID="cntDesc" runat="server" /></p>
<script type="text/javascript">function ActionLoadDetails(url) { frames['details'].location.href = url; }</script>
<table class="SelectFrame"><tr>
<td class="SelectList"><asp:Literal ID="selectContent" runat="server" /></td>
<td class="SelectDetails"><iframe id="SCDetails" name="details" class="DetailsFrame" src="<%: detailsUrl %>" width="800" height="600"></iframe></td>
</tr></table>
</div>
