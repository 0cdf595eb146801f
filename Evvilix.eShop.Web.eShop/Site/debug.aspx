<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.Debug" %>
<!DOCTYPE html>
<html>
<head><title>Debug</title></head>
<body>
<form id="defaultForm" runat="server">
  <p>
    <asp:LinkButton ID="ClearCache" runat="server" OnClick="ClearCache_Click" Text="Clear cache" /> |
    <asp:LinkButton ID="RefreshConfiguration" runat="server" OnClick="RefreshConfiguration_Click" Text="Refresh configuration" /> |
    <asp:LinkButton ID="RestartSite" runat="server" OnClick="RestartSite_Click" Text="Restart site" /> |
    <asp:LinkButton ID="ProcessInfo" runat="server" OnClick="ProcessInfo_Click" Text="Process history" /> |
    <asp:LinkButton ID="HostHeader" runat="server" OnClick="HostHeader_Click" Text="Server variables" /> |
    <asp:LinkButton ID="HttpHeaders" runat="server" OnClick="HttpHeaders_Click" Text="HTTP headers" /> |
    <asp:LinkButton ID="LicenseInfo" runat="server" OnClick="LicenseInfo_Click" Text="Licence" /> |
    <asp:LinkButton ID="UpdateClientPassword" runat="server" OnClick="UpdateClientPassword_Click" Text="Change client password" />
  </p>
  <asp:Panel ID="Panel1" runat="server">
    <asp:Label ID="LabelAdminPassword" runat="server" /> <asp:TextBox ID="AdminPassword" runat="server" TextMode="Password" /><br />
    <asp:Label ID="LabelClientPassword" runat="server" /> <asp:TextBox ID="ClientPassword" runat="server" TextMode="Password" /><br />
    <asp:LinkButton ID="Go" runat="server" OnClick="LinkGo_Click" />
  </asp:Panel>
  <asp:Label ID="Label" runat="server" />
</form>
</body>
</html>
