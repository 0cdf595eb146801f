<%@ Control Language="C#" Inherits="Plugin.AxiaFrakt.consignment" %>
<% if (!string.IsNullOrEmpty(Header)) { %><h3><%= HttpUtility.HtmlEncode(Header) %></h3><% } %>
<% if (Consignments != null) { %>
<table class="axiafrakt-consignments">
  <tr><th>Consignment</th><th>Order</th><th>Carrier</th><th>Weight</th><th>Volume</th><th>Estimated price</th></tr>
  <% foreach (var c in Consignments) { %>
  <tr>
    <td><% if (!string.IsNullOrEmpty(c.TracknTraceURL)) { %><a href="<%= HttpUtility.HtmlAttributeEncode(c.TracknTraceURL) %>" target="_blank"><%= HttpUtility.HtmlEncode(c.ConsignmentNo) %></a><% } else { %><%= HttpUtility.HtmlEncode(c.ConsignmentNo) %><% } %></td>
    <td><%= HttpUtility.HtmlEncode(c.OrderNo) %></td>
    <td><%= HttpUtility.HtmlEncode(c.Carrier) %></td>
    <td><%= c.Weight %></td>
    <td><%= c.Volume %></td>
    <td><%= c.EstimatedPrice %></td>
  </tr>
  <% } %>
</table>
<% } %>
<% if (IsAdmin && !string.IsNullOrEmpty(msg)) { %><pre class="axiafrakt-error"><%= HttpUtility.HtmlEncode(msg) %></pre><% } %>
