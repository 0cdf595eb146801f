<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.TreeControl" %>
<div class="TreeControl">
<script type="text/javascript">
var zm = new EvvilixTree('zm');
zm.add(0, -1, '', '', 'root');
<% _BuildTree(false); %>
document.write(zm);
<% _OpenTree(); %>
</script>
</div>
