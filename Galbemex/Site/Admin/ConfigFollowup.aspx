<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Terminal/Sitemaster.master" Inherits="Galbemex.Payment.Admin.ConfigFollowup" %>
<%@ Register TagPrefix="admin" Namespace="Galbemex.Payment.Admin" Assembly="Galbemex" %>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
    <admin:CustomDataSource ID="BaseDataSource" runat="server" Data="Base" />
    <admin:CustomDataSource ID="PostenDataSource" runat="server" Data="Posten" />
    <admin:CustomDataSource ID="BbsDataSource" runat="server" Data="Bbs" />
    <asp:Panel ID="BasePanel" runat="server">
        <asp:UpdatePanel ID="BaseUpdatePanel" runat="server">
            <ContentTemplate>
                <asp:GridView ID="BaseGridView" runat="server" DataSourceID="BaseDataSource" DataKeyNames="Key" AutoGenerateColumns="false" OnSelectedIndexChanged="BaseGridView_SelectedIndexChanged">
                    <Columns>
                        <asp:TemplateField HeaderText="Client">
                            <ItemTemplate>
                                <asp:LinkButton ID="ClientLink" runat="server" CommandName="editClient" CommandArgument='<%# Container.DataItemIndex %>' Text='<%# Eval("Name") %>' OnClick="ClientLink_Click" />
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="Psp" HeaderText="Provider" />
                    </Columns>
                </asp:GridView>
                <asp:DetailsView ID="BaseDetailsView" runat="server" DataSourceID="BaseDataSource" DataKeyNames="Key" DefaultMode="Edit" AutoGenerateRows="false" AllowPaging="true">
                    <PagerSettings Visible="false" />
                    <Fields>
                        <asp:BoundField DataField="Name" HeaderText="Name" />
                        <asp:BoundField DataField="Psp" HeaderText="Provider" />
                        <asp:BoundField DataField="Password" HeaderText="Password" />
                        <asp:BoundField DataField="Role" HeaderText="Role" />
                        <asp:CheckBoxField DataField="Disabled" HeaderText="Disabled" />
                        <asp:CheckBoxField DataField="Trace" HeaderText="Trace" />
                        <asp:CheckBoxField DataField="TestMode" HeaderText="Test mode" />
                        <asp:CheckBoxField DataField="Disconnected" HeaderText="Disconnected" />
                    </Fields>
                </asp:DetailsView>
                <asp:LinkButton ID="CloneClientLink" runat="server" Text="Clone client" OnClick="CloneClientLink_Click" />
                <asp:LinkButton ID="DeleteClientLink" runat="server" Text="Delete client" OnClick="DeleteClientLink_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </asp:Panel>
    <asp:Panel ID="ProviderPanel" runat="server">
        <asp:UpdatePanel ID="ProviderUpdatePanel" runat="server">
            <ContentTemplate>
                <p><asp:Label ID="Header1" runat="server" /> <asp:TextBox ID="Text1" runat="server" Columns="60" /></p>
                <p><asp:Label ID="Header2" runat="server" /> <asp:TextBox ID="Text2" runat="server" /></p>
                <p><asp:Label ID="Header3" runat="server" /> <asp:TextBox ID="Text3" runat="server" /></p>
                <p><asp:Label ID="Header4" runat="server" /> <asp:TextBox ID="Text4" runat="server" /></p>
                <asp:GridView ID="ProviderGridView" runat="server" DataKeyNames="Key" AutoGenerateColumns="false" OnSelectedIndexChanged="ProviderGridView_SelectedIndexChanged">
                    <Columns>
                        <asp:TemplateField HeaderText="Merchant">
                            <ItemTemplate>
                                <asp:LinkButton ID="MerchantLink" runat="server" CommandName="editMerchant" CommandArgument='<%# Container.DataItemIndex %>' Text='<%# Eval("Id") %>' OnClick="MerchantLink_Click" />
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="Currency" HeaderText="Currency" />
                    </Columns>
                </asp:GridView>
                <asp:DetailsView ID="ProviderDetailsView" runat="server" DataKeyNames="Key" DefaultMode="Edit" AutoGenerateRows="false" AllowPaging="true">
                    <PagerSettings Visible="false" />
                    <Fields>
                        <asp:BoundField DataField="Id" HeaderText="Merchant id" />
                        <asp:BoundField DataField="Currency" HeaderText="Currency" />
                        <asp:CheckBoxField DataField="Disabled" HeaderText="Disabled" />
                    </Fields>
                </asp:DetailsView>
                <asp:LinkButton ID="CloneMerchantLink" runat="server" Text="Clone merchant" OnClick="CloneMerchantLink_Click" />
                <asp:LinkButton ID="DeleteMerchantLink" runat="server" Text="Delete merchant" OnClick="DeleteMerchantLink_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </asp:Panel>
    <asp:UpdateProgress ID="UpdateProgress1" runat="server">
        <ProgressTemplate>Working...</ProgressTemplate>
    </asp:UpdateProgress>
    <asp:UpdatePanel ID="SaveUpdatePanel" runat="server">
        <ContentTemplate>
            <asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
            <asp:Label ID="LabelSaved" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
