<%@ Control Language="C#" AutoEventWireup="true" Inherits="Plugin.AgentLogin.login_hash" %>
<a href="<%= Full ? FullUrl : "" %>/login-hash?<%= ActorNo != null ? "actorno=" + HttpUtility.UrlEncode(ActorNo) : "cust=" + HttpUtility.UrlEncode(CustomerNo) %>&amp;<%= Permanent ? (ActorNo != null ? "a=" : "x=") + PermanentHash : "hash=" + HttpUtility.UrlEncode(Hash) %>"><%= ActorNo ?? CustomerNo %></a>
