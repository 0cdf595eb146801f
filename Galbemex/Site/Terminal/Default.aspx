<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Terminal/Sitemaster.master" Inherits="Galbemex.Payment.Terminal.Default" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
    <asp:Literal ID="LiteralContent" runat="server" />
    <asp:MultiView ID="MultiViewControl" runat="server">
        <asp:View ID="ViewWelcome" runat="server">
            <p>Welcome to the payment terminal demo. <a href="TerminalTest.aspx">Make a payment</a>.</p>
        </asp:View>
        <asp:View ID="ViewFinish" runat="server">
            <% var r = CurrentContext.PaymentResponse; var q = CurrentContext.PaymentRequest; if (q != null) { %>
            <p>Order <%= HttpUtility.HtmlEncode(q.InternalRef) %>, <%= q.Amount %> <%= HttpUtility.HtmlEncode(q.Currency) %></p>
            <p id="status">Status: <%= r == null ? "no response" : r.TransactionStatus.ToString() %>,
               validated: <%= r != null && r.Validated %>,
               code: <%= r == null ? "" : HttpUtility.HtmlEncode(r.StatusCode) %>,
               message: <%= r == null ? "" : HttpUtility.HtmlEncode(r.StatusMessage) %>,
               transaction: <%= r == null ? "" : HttpUtility.HtmlEncode(r.TransactionId) %></p>
            <p>Error: <%= CurrentContext.Error == null ? "none" : HttpUtility.HtmlEncode(CurrentContext.Error.Message) %></p>
            <% } else { %><p id="status">Cleared</p><% } %>
            <asp:Button ID="ButtonVoid" runat="server" Text="Void" OnClick="ButtonVoid_Click" />
            <asp:Button ID="ButtonClear" runat="server" Text="Clear" OnClick="ButtonClear_Click" />
        </asp:View>
    </asp:MultiView>
</asp:Content>
