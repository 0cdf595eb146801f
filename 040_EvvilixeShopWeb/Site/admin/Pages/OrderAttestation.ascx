<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Pages.OrderAttestation" %>
<div class="OrderAttestation">
<asp:Literal ID="litScript" runat="server" />
<asp:Label ID="lblTitle" runat="server" />
<asp:Literal ID="litDesc" runat="server" />
<asp:Literal ID="litHelpButton" runat="server" />
</div>
