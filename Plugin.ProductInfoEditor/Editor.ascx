<%@ Control Language="C#" Inherits="Plugin.ProductInfoEditor.EditorControl" %>
<% if (!NoMemo) { %>
<div id="pie-<%= Id %>" class="productinfoeditor <%= HttpUtility.HtmlAttributeEncode(Class) %>" style="<%= HttpUtility.HtmlAttributeEncode(Style) %>"<% if (!RO) { %>
  data-pie-file="<%= HttpUtility.HtmlAttributeEncode(Filename) %>" data-pie-repository="<%= HttpUtility.HtmlAttributeEncode(Repository) %>"
  data-pie-comment="<%= HttpUtility.HtmlAttributeEncode(CommentText) %>" data-pie-languages="<%= HttpUtility.HtmlAttributeEncode(Languagess) %>"
  data-pie-loaded="<%= HttpUtility.HtmlAttributeEncode(PieLoaded) %>" data-pie-root="<%= HttpUtility.HtmlAttributeEncode(MapPluginPath("~/")) %>"<% } %>><%= FileContents %></div>
<% } %>
