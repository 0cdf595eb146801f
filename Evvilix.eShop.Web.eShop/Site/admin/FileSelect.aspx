<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.eShop.Admin.FileSelect" %>
