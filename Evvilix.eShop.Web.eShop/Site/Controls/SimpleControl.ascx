<%@ Control Language="C#" Inherits="Evvilix.eShop.Web.eShop.Controls.SimpleControl" %>
<asp:Label ID="Label1" runat="server" Text="Freight article" /> <asp:TextBox ID="CustomFreightArticleNo" runat="server" />
<asp:Label ID="Label2" runat="server" Text="Freight price" /> <asp:TextBox ID="CustomFreightPrice" runat="server" />
<asp:LinkButton ID="LinkButton1" runat="server" Text="OK" /> <asp:LinkButton ID="LinkButton2" runat="server" Text="Cancel" />
<asp:UpdatePanel ID="GuidUpdatePanel" runat="server"><ContentTemplate>
  <asp:Label ID="guidLabel" runat="server" /> <asp:LinkButton ID="guidButton" runat="server" Text="New guid" />
</ContentTemplate></asp:UpdatePanel>
