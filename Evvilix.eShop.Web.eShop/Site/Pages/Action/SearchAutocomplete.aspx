<%@ Page Language="C#" Inherits="Evvilix.eShop.Web.eShop.Pages.Action.SearchAutocomplete" %>
<asp:Repeater ID="Catalog" runat="server"><ItemTemplate><%# Container.DataItem %></ItemTemplate></asp:Repeater>
