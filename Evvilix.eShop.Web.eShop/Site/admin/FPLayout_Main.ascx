<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FPLayout_Main" %>
<div class="FPLayout_Main">
<adm:Information ID="Information" runat="server" />
<adm:RadioSelect ID="SelectFPFrame0" runat="server" />
<adm:FirstPagePreview ID="FPFrame0" runat="server" />
<adm:RadioSelect ID="SelectFPFrame1" runat="server" />
<adm:FirstPagePreview ID="FPFrame1" runat="server" />
<adm:RadioSelect ID="SelectFPFrame2T" runat="server" />
<adm:FirstPagePreview ID="FPFrame2T" runat="server" />
<adm:RadioSelect ID="SelectFPFrame2B" runat="server" />
<adm:FirstPagePreview ID="FPFrame2B" runat="server" />
</div>
