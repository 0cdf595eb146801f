<%@ Page Language="C#" %>
<script runat="server">
    protected void LoginButton_Click(object sender, EventArgs e)
    {
        // Not RedirectFromLoginPage: on Mono it sends a login without ReturnUrl to index.aspx instead of the defaultUrl.
        if (FormsAuthentication.Authenticate(UserName.Text, Password.Text))
        {
            FormsAuthentication.SetAuthCookie(UserName.Text, false);
            Response.Redirect(Request.QueryString["ReturnUrl"] ?? FormsAuthentication.DefaultUrl);
        }
        else
            Message.Text = "Unknown user or wrong password";
    }
</script>
<html>
<head><title>Evvilix Payment Web Administration - Log in</title></head>
<body>
<form id="form1" runat="server">
    <h1>Evvilix Payment Web Administration</h1>
    <p>User <asp:TextBox ID="UserName" runat="server" /></p>
    <p>Password <asp:TextBox ID="Password" runat="server" TextMode="Password" /></p>
    <p><asp:Button ID="LoginButton" runat="server" Text="Log in" OnClick="LoginButton_Click" /></p>
    <asp:Label ID="Message" runat="server" />
</form>
</body>
</html>
