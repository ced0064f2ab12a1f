<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.Integrations" Title="Integrations" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Integrations</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Label ID="productName" runat="server" Text="LobbyCentral" /> -
            <asp:HyperLink ID="supportURL" runat="server" Text="Integration Guide" Target="_blank" />
            <asp:Panel ID="OutlookPanel" runat="server">
                <h3>Microsoft Exchange</h3>
                Exchange server URL:
                <asp:TextBox ID="exchangeServer" runat="server" Columns="60" AutoPostBack="true" OnTextChanged="exchangeServer_TextChanged" />
                <asp:Button ID="Button1" runat="server" Text="Autodiscover" CausesValidation="false" OnClick="autoDiscover_Click" /><br />
                Impersonation user (e-mail):
                <asp:TextBox ID="exchangeUser" runat="server" Columns="40" />
                <asp:RequiredFieldValidator ID="valExUser" runat="server" ControlToValidate="exchangeUser" ValidationGroup="exchange" Enabled="false" ErrorMessage="User is required" Display="Dynamic" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="exchangeUser" ValidationGroup="exchange"
                    ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" ErrorMessage="Enter an e-mail address" Display="Dynamic" /><br />
                Password:
                <asp:TextBox ID="exchangePassword" runat="server" TextMode="Password" Columns="30" />
                <asp:RequiredFieldValidator ID="valExPass" runat="server" ControlToValidate="exchangePassword" ValidationGroup="exchange" Enabled="false" ErrorMessage="Password is required" Display="Dynamic" /><br />
                <asp:Button ID="saveOutlook" runat="server" Text="Test and Save" ValidationGroup="exchange" OnClick="saveOutlook_Click" />
            </asp:Panel>
            <asp:Label ID="outlookUnavail" runat="server" Visible="false" Text="This feature is not available" />
        </ContentTemplate>
        <Triggers>
            <asp:AsyncPostBackTrigger ControlID="submitAutoDiscover" EventName="Click" />
        </Triggers>
    </asp:UpdatePanel>
    <div id="autodiscover" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelAutoDiscover" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="DiscoveryPanel" runat="server" DefaultButton="submitAutoDiscover">
                    E-mail:
                    <asp:TextBox ID="autodiscovermeail" runat="server" Columns="40" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="autodiscovermeail" ValidationGroup="autodiscover" ErrorMessage="E-mail is required" Display="Dynamic" /><br />
                    Password:
                    <asp:TextBox ID="autodiscoverPassword" runat="server" TextMode="Password" Columns="30" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="autodiscoverPassword" ValidationGroup="autodiscover" ErrorMessage="Password is required" Display="Dynamic" /><br />
                    <asp:Button ID="submitAutoDiscover" runat="server" Text="Discover" ValidationGroup="autodiscover" OnClick="submitAutoDiscover_Click" />
                    <asp:LinkButton ID="cancelautodiscover" runat="server" Text="Cancel" CausesValidation="false" OnClick="cancelautodiscover_Click" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
