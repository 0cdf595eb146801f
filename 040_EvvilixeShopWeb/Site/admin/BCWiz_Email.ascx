<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.BCWiz_Email" %>
<div class="BCWiz_Email">
<adm:Information ID="Information" runat="server" />
<asp:Label ID="BCEMailAdminEMailTxt" runat="server" />
<adm:TextInput ID="BCEMailAdminEMail" runat="server" />
<asp:Label ID="BCEMailSenderNameTxt" runat="server" />
<adm:TextInput ID="BCEMailSenderName" runat="server" />
<asp:Label ID="BCEMailSenderEMailTxt" runat="server" />
<adm:TextInput ID="BCEMailSenderEMail" runat="server" />
<asp:Label ID="BCEMailOrderSubjectTxt" runat="server" />
<adm:TextInput ID="BCEMailOrderSubject" runat="server" />
<asp:Label ID="BCEmailHtmlPartTxt" runat="server" />
<adm:CheckboxSelect ID="BCEmailHtmlPart" runat="server" />
<asp:Label ID="BCEmailOrderCopyTxt" runat="server" />
<adm:CheckboxSelect ID="BCEmailOrderCopy" runat="server" />
<asp:Label ID="BCEmailOrderCopyEmailTxt" runat="server" />
<adm:TextInput ID="BCEmailOrderCopyEmail" runat="server" />
<asp:Label ID="BCEmailTemplateTxt" runat="server" />
<adm:TextareaInput ID="BCEmailTemplate" runat="server" />
</div>
