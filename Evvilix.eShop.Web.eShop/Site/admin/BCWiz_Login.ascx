<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.BCWiz_Login" %>
<div class="BCWiz_Login">
<table class="WizardFields">
<tr><td colspan="2"><adm:Information ID="Information" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCCreateCustomerTxt" runat="server" /></td><td><adm:CheckboxSelect ID="BCCreateCustomer" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCGuestAccountTxt" runat="server" /></td><td><adm:SelectDropdown ID="BCGuestAccount" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCLoginModeTxt" runat="server" /></td><td><adm:SelectDropdown ID="BCLoginMode" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCNewUserImportProfileTxt" runat="server" /></td><td><adm:SelectDropdown ID="BCNewUserImportProfile" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCOpenWebShopTxt" runat="server" /></td><td><adm:CheckboxSelect ID="BCOpenWebShop" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCTemplateUserTxt" runat="server" /></td><td><adm:SelectDropdown ID="BCTemplateUser" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label ID="BCUserTxt" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCGuestUserPriceMethodTxt" runat="server" /></td><td><adm:SelectDropdown ID="BCGuestUserPriceMethod" runat="server" /></td></tr>
</table>
</div>
