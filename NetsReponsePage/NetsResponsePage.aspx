<%@ Page Language="C#" AutoEventWireup="true" Inherits="NetsReponsePage.NetsReponsePage" %>
