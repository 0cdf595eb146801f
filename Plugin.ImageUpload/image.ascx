<%@ Control Language="C#" Inherits="Plugin.ImageUpload.ImageControl" %>
<% if (ReturnSrc) { %><%= Src %><% } else { %><img src="<%= Src %>" alt="<%= HttpUtility.HtmlAttributeEncode(Alt) %>" class="<%= HttpUtility.HtmlAttributeEncode(CssClass) %>"<% if (Plugin.ImageUpload.ImageUploadHelpers.UserCanUploadImages) { %> data-imageupload="1"<% } %> /><% } %>
