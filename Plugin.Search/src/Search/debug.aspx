<%@ Page Language="C#" Inherits="Plugin.Search.DebugPage" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
<table class="search-debug">
  <tr><th>number</th><% foreach (var column in Columns) { %><th><%: column %></th><% } %></tr>
<% if (Results != null && Results.bdFetchFirst() == Evvilix.eShop.Web.Base.ErrorCodes.None) { do { %>
  <tr><td><%: Results["number"] %></td><% foreach (var column in Columns) { %><td><%: Results[column] %></td><% } %></tr>
<% } while (Results.bdFetchNext() == Evvilix.eShop.Web.Base.ErrorCodes.None); } %>
</table>
</asp:Content>
