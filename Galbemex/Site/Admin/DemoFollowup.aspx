<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Terminal/Sitemaster.master" Inherits="Galbemex.Payment.Admin.DemoFollowup" ValidateRequest="false" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <p><asp:Label ID="ClientLabel" runat="server" Text="Client" /> <asp:TextBox ID="ClientTextBox" runat="server" /></p>
            <p><asp:Label ID="PasswordLabel" runat="server" Text="Password" /> <asp:TextBox ID="PasswordTextBox" runat="server" /></p>
            <p><asp:Label ID="TransactionLabel" runat="server" Text="Transaction" />
                <asp:DropDownList ID="TransactionDropDownList" runat="server">
                    <asp:ListItem>Ping</asp:ListItem>
                    <asp:ListItem>Authorize</asp:ListItem>
                    <asp:ListItem>Refund</asp:ListItem>
                    <asp:ListItem>Sale</asp:ListItem>
                    <asp:ListItem>VoidAuthorize</asp:ListItem>
                    <asp:ListItem>VoidRefund</asp:ListItem>
                    <asp:ListItem>VoidSale</asp:ListItem>
                </asp:DropDownList></p>
            <p><asp:Label ID="CardNumberLabel" runat="server" Text="Card number" /> <asp:TextBox ID="CardNumberTextBox" runat="server" /></p>
            <p><asp:Label ID="CardCodeLabel" runat="server" Text="Card code" /> <asp:TextBox ID="CardCodeTextBox" runat="server" /></p>
            <p><asp:Label ID="CardExpireLabel" runat="server" Text="Card expire" /> <asp:TextBox ID="CardExpireTextBox" runat="server" /></p>
            <p><asp:Label ID="AmountLabel" runat="server" Text="Amount" /> <asp:TextBox ID="AmountTextBox" runat="server" /></p>
            <p><asp:Label ID="CurrencyLabel" runat="server" Text="Currency" /> <asp:TextBox ID="CurrencyTextBox" runat="server" Text="NOK" /></p>
            <p><asp:Label ID="InternalRefLabel" runat="server" Text="Internal ref" /> <asp:TextBox ID="InternalRefTextBox" runat="server" /></p>
            <p><asp:Label ID="TransactionIdLabel" runat="server" Text="Transaction id" /> <asp:TextBox ID="TransactionIdTextBox" runat="server" /></p>
            <p><asp:Label ID="DisconnectedLabel" runat="server" Text="Disconnected" /> <asp:TextBox ID="DisconnectedTextBox" runat="server" /></p>
            <asp:Button ID="ExecuteButton" runat="server" Text="Execute" OnClick="ExecuteButton_Click" />
            <p><asp:Label ID="ResponseLabel" runat="server" Text="Response" /><br />
                <asp:TextBox ID="ResponseTextBox" runat="server" TextMode="MultiLine" Rows="12" Columns="80" /></p>
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1">
        <ProgressTemplate>Working...</ProgressTemplate>
    </asp:UpdateProgress>
</asp:Content>
