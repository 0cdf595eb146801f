<%@ Control Language="C#" Inherits="Plugin.UnitSupport.UpdateAmount" %>
<span class="update-amount" id="<%: Id %>" data-gid="<%: Gid %>" data-line="<%= LineNo %>" data-unit="<%: UnitType %>">
<% if (IsEnabled && !ReadOnly) { %>
  <input type="text" name="amount" value="<%: ComputedAmount %>" /> <%: Tekst %>
<% } else { %>
  <%: ComputedAmount %> <%: Tekst %>
<% } %>
</span>
