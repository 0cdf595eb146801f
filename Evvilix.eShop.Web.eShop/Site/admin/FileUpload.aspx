<%@ Page Language="C#" AutoEventWireup="true" Inherits="Evvilix.eShop.Web.Admin.FileUpload" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Upload file</title>
<script src="Scripts/Popup.js" type="text/javascript"></script>
</head>
<body class="PopupPage">
<form id="popupform" runat="server" enctype="multipart/form-data">
<p>File name: <%: Prefix %><input type="text" id="NewFileName" runat="server" /></p>
<p><input type="file" id="UploadFile" runat="server" /></p>
<p><input type="submit" id="UploadButton" value="Upload" /> <input type="button" value="Cancel" onclick="ActionCancel('fileupload');" /></p>
</form>
</body>
</html>
