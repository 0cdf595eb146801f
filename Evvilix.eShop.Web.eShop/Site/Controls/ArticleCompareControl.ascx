<%@ Control Language="C#" Inherits="Evvilix.eShop.Web.eShop.Controls.ArticleCompareControl" %>
<% if (CheckBoxMode) { %><label><input type="checkbox" class="article-compare" data-article="<%= HttpUtility.HtmlAttributeEncode(ProductNumber) %>" /> <%= Text("TXT_COMPARE") %></label>
<% } else { %><a class="article-compare" href="<%= ResolveUrl("~/ArticleCompare.aspx") %>?add=<%= UrlEncode(ProductNumber) %>"><%= Text("TXT_COMPARE") %></a><% } %>
