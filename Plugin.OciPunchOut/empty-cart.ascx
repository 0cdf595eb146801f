<%@ Control Language="C#" Inherits="Plugin.OciPunchOut.empty_cart" %>
