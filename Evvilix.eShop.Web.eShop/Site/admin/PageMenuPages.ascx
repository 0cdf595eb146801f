<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.PageMenuPages" %>
<div class="PageMenu">
<h2><asp:Label ID="cntTitle" runat="server" /> <asp:Literal ID="litHelpButton" runat="server" /></h2>
<p class="Description"><asp:Literal ID="cntDesc" runat="server" /></p>
<asp:Repeater ID="GroupRepeater" runat="server">
<ItemTemplate><h3><%# Eval("Group") %></h3>
<ul><asp:Repeater ID="SubItemRepeater" runat="server" DataSource='<%# Eval("SubItems") %>'><ItemTemplate><li><a href="admin.aspx?page_action=load&amp;page_actiondata=PageDetails&amp;page=<%# HttpUtility.UrlEncode((string)Container.DataItem) %>"><%# HttpUtility.HtmlEncode(Container.DataItem) %></a></li></ItemTemplate></asp:Repeater></ul>
</ItemTemplate>
</asp:Repeater>
</div>
