<%@ Application Language="C#" Inherits="Evvilix.eShop.Web.eShop.Global" %>
