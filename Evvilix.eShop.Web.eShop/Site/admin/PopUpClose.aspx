<%@ Page Language="C#" %>
<%-- Where the frame wizard sends its window when it finishes or is cancelled (FrameWizard.aspx.cs): closes the
     window as HtmlBlock.CloseHtmlWindow does, or goes back to the admin when the wizard was not opened as a window. --%>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Evvilix eShop admin</title></head>
<body>
<script type="text/javascript">
if (window.opener) { window.opener.focus(); window.close(); } else { window.location.href = 'admin.aspx'; }
</script>
</body>
</html>
