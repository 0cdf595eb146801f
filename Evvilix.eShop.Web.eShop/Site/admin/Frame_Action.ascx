<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Frame_Action" %>
<div class="Frame_Action">
<adm:Information ID="Information" runat="server" />
<adm:NewCopyEditAction ID="Layout" runat="server" />
</div>
