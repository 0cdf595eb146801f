<%@ Control Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.TreeControl" %>
<div class="TreeControl">

</div>
