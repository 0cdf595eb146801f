<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FPLayout_Action" %>
<div class="FPLayout_Action">
<adm:Information ID="Information" runat="server" />
<adm:NewCopyAction ID="Layout" runat="server" />
</div>
