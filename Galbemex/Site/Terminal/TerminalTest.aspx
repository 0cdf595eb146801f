<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Terminal/Sitemaster.master" Inherits="Galbemex.Payment.Terminal.TerminalTest" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:Panel ID="PanelPSP" runat="server">Provider: <asp:Label ID="LabelSelectedPSP" runat="server" /></asp:Panel>
            <p>Order <asp:TextBox ID="OrderNumberBox" runat="server" /></p>
            <p>Currency <asp:TextBox ID="CurrencyBox" runat="server" Text="NOK" /></p>
            <p>Amount <asp:TextBox ID="AmountBox" runat="server" Text="100.00" /></p>
            <p>Customer no <asp:TextBox ID="CustomerNoBox" runat="server" /></p>
            <p>Phone <asp:TextBox ID="CustomerPhoneBox" runat="server" /></p>
            <p>E-mail <asp:TextBox ID="CustomerEmailBox" runat="server" /></p>
            <p>Language <asp:DropDownList ID="LanguageDropDown" runat="server">
                <asp:ListItem Value="nb-NO">Norsk</asp:ListItem>
                <asp:ListItem Value="en-GB">English</asp:ListItem>
            </asp:DropDownList></p>
            <p>Payment method <asp:DropDownList ID="PaymentMethodDropDown" runat="server" /></p>
            <asp:Button ID="ButtonPay" runat="server" Text="Pay" OnClick="ButtonPay_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
