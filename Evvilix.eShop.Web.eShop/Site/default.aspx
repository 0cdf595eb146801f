<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.DefaultForm" %>
<% Response.Redirect("main.aspx", false); %>
