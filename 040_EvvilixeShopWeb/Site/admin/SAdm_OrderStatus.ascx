<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.SAdm_OrderStatus" %>
<div class="SAdm_OrderStatus">
<asp:Literal ID="cntDesc" runat="server" />
<asp:Label ID="cntTitle" runat="server" />
<asp:Literal ID="selectContent" runat="server" />
<asp:Literal ID="litHelpButton" runat="server" />
</div>
