<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Frame_Logo" %>
<div class="Frame_Logo">
<adm:Information ID="Information" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
</div>
