<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.BCWiz_Culture" %>
<div class="BCWiz_Culture">
<adm:Information ID="Information" runat="server" />
<asp:Label ID="CultureTitle" runat="server" />
<asp:Label ID="CultureCheckboxes" runat="server" />
<asp:Label ID="DefaultCultureTitle" runat="server" />
<asp:Label ID="BCWizDefaultCultureTxt" runat="server" />
<adm:SelectDropdown ID="BCWizDefaultCulture" runat="server" />
</div>
