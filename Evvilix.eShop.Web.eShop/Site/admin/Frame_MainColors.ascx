<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Frame_MainColors" %>
<div class="Frame_MainColors">
<adm:Information ID="Information" runat="server" />
<adm:ColorPicker ID="FrameWiz_MainBgColor" runat="server" />
<adm:ColorPicker ID="FrameWiz_MainColor" runat="server" />
<adm:ColorPicker ID="FrameWiz_BoxFrame1BgColor" runat="server" />
<adm:ColorPicker ID="FrameWiz_BoxFrame1Color" runat="server" />
<adm:ColorPicker ID="FrameWiz_BoxFrame2BgColor" runat="server" />
<adm:ColorPicker ID="FrameWiz_BoxFrame2Color" runat="server" />
</div>
