<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.PageMenuLinks" %>
<div class="PageMenuLinks">
<asp:Literal ID="cntDesc" runat="server" />
<asp:Label ID="cntTitle" runat="server" />
<adm:DefinitionList ID="DefinitionList" runat="server" />
<asp:Literal ID="litMenuLink" runat="server" />
</div>
