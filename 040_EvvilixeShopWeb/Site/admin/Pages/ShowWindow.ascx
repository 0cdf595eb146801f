<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.ShowWindow" %>
<div class="ShowWindow">
<asp:Label ID="lblTitle" runat="server" />
<asp:Literal ID="litDesc" runat="server" />
<asp:Literal ID="litSelect" runat="server" />
<asp:Literal ID="litHelpButton" runat="server" />
<asp:Literal ID="litScript" runat="server" />
</div>
