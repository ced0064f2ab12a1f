<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.License" Title="LobbyCentral - License" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <h2><asp:Label ID="title" runat="server" /></h2>
                <asp:Panel ID="noLicenses" runat="server">
                    <p>No license has been entered for this system yet. Start a trial, or enter your LobbyCentral license key.</p>
                </asp:Panel>
                <asp:Panel ID="expired" runat="server" Visible="false">
                    <p class="error">Your trial period has expired. Please enter a LobbyCentral license key to continue.</p>
                </asp:Panel>
                <asp:Panel ID="mainView" runat="server">
                    <p>The licenses of this system:</p>
                </asp:Panel>
                <asp:Panel ID="LicenseList" runat="server">
                    <asp:GridView ID="lstLicenses" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="serialNumber"
                        AllowPaging="true" PageSize="10" OnPageIndexChanging="lstKeys_PageIndexChanging"
                        OnRowCommand="lstKeys_RowCommand" OnRowDataBound="lstKeys_RowDataBound">
                        <Columns>
                            <asp:TemplateField HeaderText="Product" />
                            <asp:TemplateField HeaderText="Type" />
                            <asp:BoundField DataField="serialNumber" HeaderText="Serial number" />
                            <asp:TemplateField HeaderText="Expires" />
                            <asp:TemplateField HeaderText="Users" />
                            <asp:ButtonField ButtonType="Link" CommandName="cmdDeleteLicense" Text="Delete" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="restart" runat="server" Text="Restart" OnClick="restart_Click" CausesValidation="false" />
                    <asp:Button ID="returnToLogin" runat="server" Text="Return to login" OnClick="Button1_Click" CausesValidation="false" />
                </asp:Panel>
                <h3>Enter a license</h3>
                <div class="form-row"><label>License key</label><asp:TextBox ID="txtLicense" runat="server" Width="320px" />
                    <asp:RequiredFieldValidator ID="valLicense" runat="server" ControlToValidate="txtLicense" ValidationGroup="license" CssClass="validator" Display="Dynamic" Text="Please enter a license key." />
                </div>
                <asp:Button ID="cmdSubmit" runat="server" Text="Save license" OnClick="cmdSubmit_Click" ValidationGroup="license" />
                <asp:Label ID="msg" runat="server" CssClass="error" />
                <p><asp:Button ID="cmdTrial" runat="server" Text="Start trial" OnClick="cmdTrial_Click" CausesValidation="false" /></p>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
