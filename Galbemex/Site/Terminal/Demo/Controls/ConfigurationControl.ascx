<%@ Control Language="C#" AutoEventWireup="true" Inherits="Terminal.Demo.Controls.ConfigurationControl" %>
<%@ Register TagPrefix="terminal" Namespace="Galbemex.Payment.Terminal" Assembly="Galbemex.Payment.Terminal" %>
<terminal:TableDataSource ID="PSPDataSource" runat="server" TableName="TerminalPaymentMethod" />
<terminal:TableDataSource ID="GeneralDataSource" runat="server" TableName="General" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
        <asp:Panel ID="Panel1" runat="server">
            <asp:GridView ID="GridViewPsp" runat="server" DataSourceID="PSPDataSource" DataKeyNames="Id" AutoGenerateColumns="false" OnRowDataBound="GridView_OnRowDataBound">
                <Columns>
                    <asp:TemplateField HeaderText="Enabled">
                        <ItemTemplate>
                            <asp:CheckBox ID="CheckBoxEnabled" runat="server" AutoPostBack="true" Checked='<%# Eval("Enabled") %>' ValidationGroup='<%# Eval("Id") %>' OnCheckedChanged="Enable_CheckedChanged" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Provider">
                        <ItemTemplate>
                            <asp:LinkButton ID="LinkButtonEdit" runat="server" CommandName="editProvider" CommandArgument='<%# Eval("Id") %>' Text='<%# Eval("Name") %>' OnClick="GridViewPsp_Action" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="Uid" HeaderText="Type" />
                </Columns>
            </asp:GridView>
        </asp:Panel>
        <div id="ProviderDetailsPanel" runat="server">
            <asp:DetailsView ID="DetailsViewPsp" runat="server" DataSourceID="PSPDataSource" DataKeyNames="Id" DefaultMode="Edit" AutoGenerateRows="true" AllowPaging="true">
                <PagerSettings Visible="false" />
            </asp:DetailsView>
            <asp:LinkButton ID="ButtonClone" runat="server" Text="Clone" OnClick="CloneProvider_Click" />
            <asp:LinkButton ID="ButtonDelete" runat="server" Text="Delete" OnClick="DeleteProvider_Click" />
        </div>
        <asp:DetailsView ID="DetailsViewGeneral" runat="server" DataSourceID="GeneralDataSource" DefaultMode="Edit" AutoGenerateRows="true" />
    </ContentTemplate>
</asp:UpdatePanel>
<asp:Panel ID="Panel3" runat="server">
    <asp:FileUpload ID="FileUpload1" runat="server" />
    <asp:Button ID="ButtonRestore" runat="server" Text="Restore" OnClick="ButtonRestore_Click" />
    <asp:LinkButton ID="LinkButtonBackup" runat="server" Text="Download backup" OnClick="ButtonBackup_Click" />
</asp:Panel>
<asp:UpdatePanel ID="UpdatePanel3" runat="server">
    <ContentTemplate>
        <asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_OnClick" />
        <asp:Label ID="LabelInfo" runat="server" />
    </ContentTemplate>
</asp:UpdatePanel>
