<%@ Page Language="C#" Inherits="Plugin.WordPress.WordPressPage" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <div class="wp-content"><asp:PlaceHolder ID="ContentPlaceHolder" runat="server" /></div>
</asp:Content>
