<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FPLayout_Content" %>
<div class="FPLayout_Content">
<adm:Information ID="Information" runat="server" />
<adm:RadioSelect ID="SelectFPContent1" runat="server" />
<adm:FirstPagePreview ID="FPContent1" runat="server" />
<adm:RadioSelect ID="SelectFPContent2" runat="server" />
<adm:FirstPagePreview ID="FPContent2" runat="server" />
<adm:RadioSelect ID="SelectFPContent3L" runat="server" />
<adm:FirstPagePreview ID="FPContent3L" runat="server" />
<adm:RadioSelect ID="SelectFPContent3R" runat="server" />
<adm:FirstPagePreview ID="FPContent3R" runat="server" />
<adm:RadioSelect ID="SelectFPContent3T" runat="server" />
<adm:FirstPagePreview ID="FPContent3T" runat="server" />
<adm:RadioSelect ID="SelectFPContent3B" runat="server" />
<adm:FirstPagePreview ID="FPContent3B" runat="server" />
<adm:RadioSelect ID="SelectFPContent4" runat="server" />
<adm:FirstPagePreview ID="FPContent4" runat="server" />
<adm:RadioSelect ID="SelectFPContent6H" runat="server" />
<adm:FirstPagePreview ID="FPContent6H" runat="server" />
<adm:RadioSelect ID="SelectFPContent6V" runat="server" />
<adm:FirstPagePreview ID="FPContent6V" runat="server" />
</div>
