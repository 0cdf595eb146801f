<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Frame_Layout" %>
<div class="Frame_Layout">
<adm:Information ID="Information" runat="server" />
<adm:RadioSelect ID="SelectFrameTop" runat="server" />
<adm:MainFramePreview ID="MainFrameTop" runat="server" />
<adm:RadioSelect ID="SelectFrameBottom" runat="server" />
<adm:MainFramePreview ID="MainFrameBottom" runat="server" />
</div>
