<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.Logout" %>
