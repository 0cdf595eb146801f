<%@ Control Language="C#" Inherits="Plugin.UnitSupport.UnitSelection" %>
<% if (XmlData != null && XmlData.Root != null) { %>
<select class="unit-selection<%= Slim ? " slim" : "" %>" id="unit-<%: Gid %>" name="unit" data-artno="<%: Number %>">
<% foreach (var unit in XmlData.Root.Elements("UT")) { %>
  <option value="<%: (string)unit.Attribute("UnitTypeNo") %>" data-factor="<%: (string)unit.Attribute("Factor") %>" data-method="<%: (string)unit.Attribute("Method") %>" <%= SelectFirstElemet() %>><%: (string)unit.Attribute("Name") %></option>
<% } %>
</select>
<% } %>
