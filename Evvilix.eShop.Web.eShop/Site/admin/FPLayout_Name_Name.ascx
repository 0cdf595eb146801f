<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FPLayout_Name_Name" %>
<div class="FPLayout_Name_Name">
<adm:Information ID="Information" runat="server" />
<adm:TextInput ID="Layout_Name" runat="server" />
</div>
