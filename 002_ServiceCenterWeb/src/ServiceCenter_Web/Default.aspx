<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.Default" Title="LobbyCentral" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:Panel ID="ResellerLogin" runat="server" Visible="false" CssClass="panel-box">
        <h2><asp:Label ID="productName" runat="server" /></h2>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="CompanyIDPanel" runat="server" DefaultButton="submit">
                    <div class="form-row"><label>Company ID</label><asp:TextBox ID="companyID" runat="server" /></div>
                    <asp:Button ID="submit" runat="server" Text="Continue" OnClick="submit_Click" />
                </asp:Panel>
                <asp:Panel ID="LicenseIssuePanel" runat="server" Visible="false">
                    <p class="error"><asp:Label ID="licenseNotice" runat="server" /></p>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
        <p>Support: <asp:HyperLink ID="supportEmail" runat="server" /> <asp:Label ID="supportPhone" runat="server" /></p>
    </asp:Panel>
    <div class="panel-box">
        <asp:Button ID="Button1" runat="server" Text="Go to login" OnClick="Button1_Click" />
    </div>
</asp:Content>
