<%@ Page Language="C#" Inherits="Plugin.OciPunchOut.login_oci" %>
