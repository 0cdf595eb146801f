<%@ Page Language="C#" Inherits="Plugin.Search.search" %>
