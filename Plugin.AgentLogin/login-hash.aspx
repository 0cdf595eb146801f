<%@ Page Language="C#" AutoEventWireup="true" Inherits="Plugin.AgentLogin.hash_login" %>
