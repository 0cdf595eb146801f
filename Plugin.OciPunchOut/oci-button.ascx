<%@ Control Language="C#" Inherits="Plugin.OciPunchOut.oci_button" %>
<asp:Label ID="std_button" runat="server" />
<asp:Label ID="label_for_inputs" runat="server" Visible="false" />
<asp:Label ID="panel_for_submit" runat="server" Visible="false"><button type="submit" formaction="<%= HttpUtility.HtmlAttributeEncode(Session["HOOK_URL"] as string) %>" formmethod="post" formtarget="_top">OCI</button></asp:Label>
