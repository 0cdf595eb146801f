<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.BCWiz_Culture" %>
<div class="BCWiz_Culture">
<table class="WizardFields">
<tr><td colspan="2"><adm:Information ID="Information" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label ID="CultureTitle" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label ID="CultureCheckboxes" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label ID="DefaultCultureTitle" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCWizDefaultCultureTxt" runat="server" /></td><td><adm:SelectDropdown ID="BCWizDefaultCulture" runat="server" /></td></tr>
</table>
</div>
