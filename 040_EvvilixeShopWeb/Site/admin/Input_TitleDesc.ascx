<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Input_TitleDesc" %>
<div class="Input_TitleDesc">
<asp:Literal ID="cntScript" runat="server" />
<adm:Information ID="Information" runat="server" />
<asp:PlaceHolder ID="PlaceholderModule" runat="server" />
<asp:PlaceHolder ID="PlaceholderUrl" runat="server" />
<adm:PreviewImage ID="PreviewImage" runat="server" />
<adm:RadioSelect ID="SelectModule" runat="server" />
<adm:RadioSelect ID="SelectUrl" runat="server" />
</div>
