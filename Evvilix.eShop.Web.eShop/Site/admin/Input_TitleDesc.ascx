<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.Input_TitleDesc" %>
<div class="Input_TitleDesc">
<script type="text/javascript">
function ToggleTDUType(name) {
    var url = false, radios = document.getElementsByName(name + '_Type');
    for (var i = 0; i < radios.length; i++)
        if (radios[i].checked)
            url = radios[i].value == 'Url';
    document.getElementById('TDU_Module').style.display = url ? 'none' : '';
    document.getElementById('TDU_Url').style.display = url ? '' : 'none';
}
</script>
<adm:Information ID="Information" runat="server" />
<adm:PreviewImage ID="PreviewImage" runat="server" />
<adm:RadioSelect ID="SelectModule" runat="server" />
<div id="TDU_Module"><asp:PlaceHolder ID="PlaceholderModule" runat="server" /></div>
<adm:RadioSelect ID="SelectUrl" runat="server" />
<div id="TDU_Url"><asp:PlaceHolder ID="PlaceholderUrl" runat="server" /></div>
<asp:Literal ID="cntScript" runat="server" />
</div>
