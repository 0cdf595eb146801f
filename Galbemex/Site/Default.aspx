<%@ Page Language="C#" %>
<%-- The site's root (where the launcher opens it, and where Login.aspx returns a login that began there): the site's
     default page (Web.config's forms defaultUrl). --%>
<% Response.Redirect(FormsAuthentication.DefaultUrl); %>
