<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.BCWiz_Login" %>
<div class="BCWiz_Login">
<adm:CheckboxSelect ID="BCCreateCustomer" runat="server" />
<asp:Label ID="BCCreateCustomerTxt" runat="server" />
<adm:SelectDropdown ID="BCGuestAccount" runat="server" />
<asp:Label ID="BCGuestAccountTxt" runat="server" />
<adm:SelectDropdown ID="BCLoginMode" runat="server" />
<asp:Label ID="BCLoginModeTxt" runat="server" />
<adm:SelectDropdown ID="BCNewUserImportProfile" runat="server" />
<asp:Label ID="BCNewUserImportProfileTxt" runat="server" />
<adm:CheckboxSelect ID="BCOpenWebShop" runat="server" />
<asp:Label ID="BCOpenWebShopTxt" runat="server" />
<adm:SelectDropdown ID="BCTemplateUser" runat="server" />
<asp:Label ID="BCTemplateUserTxt" runat="server" />
<asp:Label ID="BCUserTxt" runat="server" />
<adm:Information ID="Information" runat="server" />
<asp:Label ID="BCGuestUserPriceMethodTxt" runat="server" />
<adm:SelectDropdown ID="BCGuestUserPriceMethod" runat="server" />
</div>
