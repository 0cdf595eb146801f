<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.Pages.PurchaseCartActions" %>
