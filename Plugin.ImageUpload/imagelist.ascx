<%@ Control Language="C#" Inherits="Plugin.ImageUpload.ImageList" %>
<ul class="imageupload-list">
<% foreach (var name in Images) { %>
  <li><a href="<%= GetImageSrc(name, FullWidth ?? "1000", FormatType.NoCanvas) %>"><img src="<%= GetImageSrc(name, Width ?? "260") %>" alt="<%= HttpUtility.HtmlAttributeEncode(name) %>"<% if (Plugin.ImageUpload.ImageUploadHelpers.UserCanUploadImages) { %> data-imageupload="1" data-folder="<%= HttpUtility.HtmlAttributeEncode(Folder) %>"<% } %> /></a></li>
<% } %>
</ul>
