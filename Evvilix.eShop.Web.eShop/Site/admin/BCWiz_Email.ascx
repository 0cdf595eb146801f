<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.BCWiz_Email" %>
<div class="BCWiz_Email">
<table class="WizardFields">
<tr><td colspan="2"><adm:Information ID="Information" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEMailAdminEMailTxt" runat="server" /></td><td><adm:TextInput ID="BCEMailAdminEMail" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEMailSenderNameTxt" runat="server" /></td><td><adm:TextInput ID="BCEMailSenderName" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEMailSenderEMailTxt" runat="server" /></td><td><adm:TextInput ID="BCEMailSenderEMail" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEMailOrderSubjectTxt" runat="server" /></td><td><adm:TextInput ID="BCEMailOrderSubject" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEmailHtmlPartTxt" runat="server" /></td><td><adm:CheckboxSelect ID="BCEmailHtmlPart" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEmailOrderCopyTxt" runat="server" /></td><td><adm:CheckboxSelect ID="BCEmailOrderCopy" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEmailOrderCopyEmailTxt" runat="server" /></td><td><adm:TextInput ID="BCEmailOrderCopyEmail" runat="server" /></td></tr>
<tr><td><asp:Label ID="BCEmailTemplateTxt" runat="server" /></td><td><adm:TextareaInput ID="BCEmailTemplate" runat="server" /></td></tr>
</table>
</div>
