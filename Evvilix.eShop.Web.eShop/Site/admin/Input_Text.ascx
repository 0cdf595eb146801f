<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Input_Text" %>
<div class="Input_Text">
<adm:Information ID="Information" runat="server" />
<adm:PreviewImage ID="PreviewImage" runat="server" />
<asp:PlaceHolder ID="PageContent" runat="server" />
</div>
