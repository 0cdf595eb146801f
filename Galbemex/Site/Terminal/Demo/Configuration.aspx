<%@ Page Language="C#" MasterPageFile="~/Terminal/Sitemaster.master" %>
<%@ Register TagPrefix="demo" TagName="ConfigurationControl" Src="~/Terminal/Demo/Controls/ConfigurationControl.ascx" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
    <demo:ConfigurationControl ID="ConfigurationControl1" runat="server" />
</asp:Content>
