<%@ Page Language="C#" Inherits="Plugin.UnitSupport.UnitSupport" %>
