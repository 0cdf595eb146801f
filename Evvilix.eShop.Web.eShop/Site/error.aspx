<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.ErrorForm" %>
<!DOCTYPE html>
<html>
<head><title><%= GetString("error.aspx.title") %></title></head>
<body>
<% if (TopMostRequired) { %><script>window.top.location.href = 'error.aspx';</script><% } %>
<form id="defaultForm" runat="server">
  <h1><%= GetString("error.aspx.title") %></h1>
  <p><asp:Label ID="labelError" runat="server" /></p>
  <p><asp:HyperLink ID="hyperLog" runat="server" Text="debug.html" /> <asp:HyperLink ID="hyperTrace" runat="server" Text="trace.html" />
     <asp:LinkButton ID="LinkConfig" runat="server" OnClick="LinkConfig_Click" Text="Dump configuration" /></p>
  <p><a href="<%= GetHomePage() %>"><%= GetString("error.aspx.home") %></a></p>
</form>
</body>
</html>
