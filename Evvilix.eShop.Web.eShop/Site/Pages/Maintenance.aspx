<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.Pages.Maintenance" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title><%= HttpUtility.HtmlEncode(Data.Title) %></title></head>
<body>
<h1><%= HttpUtility.HtmlEncode(Data.Title) %></h1>
<div class="description"><%= Data.Description %></div>
<% if (Data.EnableCountdown) { %><p class="countdown" data-until="<%= Data.Until.ToString("o") %>"><%= HttpUtility.HtmlEncode(Data.EstimatedMinutes) %></p><% } %>
<p class="contact"><%= HttpUtility.HtmlEncode(Data.ContactEmail) %> <%= HttpUtility.HtmlEncode(Data.ContactPhone) %></p>
<% if (!string.IsNullOrEmpty(ErrorMessage)) { %><p class="error"><%= HttpUtility.HtmlEncode(ErrorMessage) %></p><% } %>
<% if (AllowEdit) { %>
<form method="post" action="Maintenance.aspx">
  <p>Title <input type="text" name="title" value="<%= HttpUtility.HtmlAttributeEncode(Data.Title) %>" /></p>
  <p>Description <textarea name="description"><%= HttpUtility.HtmlEncode(Data.Description) %></textarea></p>
  <p>Contact e-mail <input type="text" name="contactEmail" value="<%= HttpUtility.HtmlAttributeEncode(Data.ContactEmail) %>" /></p>
  <p>Contact phone <input type="text" name="contactPhone" value="<%= HttpUtility.HtmlAttributeEncode(Data.ContactPhone) %>" /></p>
  <p>Estimated <input type="text" name="estimated" value="<%= HttpUtility.HtmlAttributeEncode(Data.EstimatedMinutes) %>" /></p>
  <p><label><input type="checkbox" name="enabled" <%= Data.Enabled ? "checked" : "" %> /> Maintenance mode on</label>
     <label><input type="checkbox" name="enableCountdown" <%= Data.EnableCountdown ? "checked" : "" %> /> Countdown</label>
     <label><input type="checkbox" name="completeLock" <%= CompleteLock ? "checked" : "" %> /> Complete lock (app_offline.htm)</label></p>
  <p><input type="submit" name="save" value="Save" /></p>
</form>
<% } %>
</body>
</html>
