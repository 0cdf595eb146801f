<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Frame_TableColors" %>
<div class="Frame_TableColors">
<adm:Information ID="Information" runat="server" />
<adm:ColorPicker ID="FrameWiz_THBgColor" runat="server" />
<adm:ColorPicker ID="FrameWiz_THColor" runat="server" />
<adm:ColorPicker ID="FrameWiz_TRBgColor" runat="server" />
<adm:ColorPicker ID="FrameWiz_TRColor" runat="server" />
</div>
