<%@ Page Language="C#" Inherits="Plugin.OciPunchOut.Pages.PunchOut" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
<asp:Label ID="label_for_inputs" runat="server" />
<% if (!string.IsNullOrEmpty(Session["HOOK_URL"] as string)) { %>
<button type="submit" formaction="<%= HttpUtility.HtmlAttributeEncode(Session["HOOK_URL"] as string) %>" formmethod="post" formtarget="_top">OK</button>
<% } %>
</asp:Content>
