<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.Pages.ArticleCompare" %>
<%@ Import Namespace="Evvilix.eShop.Web.Base" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
<asp:ScriptManager ID="CompareScriptManager" runat="server" EnablePageMethods="true" />
<table class="article-compare">
  <tr><th></th>
  <% foreach (BaseDataClass article in Articles) { string number = article.bdGetString(article.GetKeywordId("Number")); %>
    <th><%= HttpUtility.HtmlEncode(number) %> <a href="ArticleCompare.aspx?remove=<%= HttpUtility.UrlEncode(number) %>">x</a></th>
  <% } %>
  </tr>
  <% foreach (var attribute in WebAttributes) { %>
  <tr><th><%= HttpUtility.HtmlEncode(attribute.Name) %></th>
  <% foreach (BaseDataClass article in Articles) { %><td><%= HttpUtility.HtmlEncode(article.bdGetString(article.GetKeywordId(attribute.Name))) %></td><% } %>
  </tr>
  <% } %>
</table>
<p><a href="ArticleCompare.aspx?clear=1">Clear</a></p>
</asp:Content>
