<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.Licenses" Title="Licenses" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <script type="text/javascript">
        function showLicenseDialog() { showModal('#license'); }
        function closeLicenseDialog() { closeModal('#license'); }
    </script>
    <h2>Licenses</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:GridView ID="lstLicenses" runat="server" AutoGenerateColumns="false" DataKeyNames="serialNumber" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstKeys_PageIndexChanging" OnRowCommand="lstKeys_RowCommand" OnRowDataBound="lstKeys_RowDataBound">
                <Columns>
                    <asp:TemplateField HeaderText="Product" />
                    <asp:TemplateField HeaderText="Type" />
                    <asp:BoundField DataField="serialNumber" HeaderText="Product Key" />
                    <asp:TemplateField HeaderText="Expires" />
                    <asp:TemplateField HeaderText="Seats" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdDeleteLicense" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No licenses.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="Add License" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="license" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelLicense" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Label ID="Label1" runat="server" AssociatedControlID="serialNumber" Text="Product key:" />
                <asp:TextBox ID="serialNumber" runat="server" MaxLength="100" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="serialNumber" ValidationGroup="license" ErrorMessage="A product key is required" Display="Dynamic" /><br />
                <asp:Button ID="cmdSubmit" runat="server" Text="Save" ValidationGroup="license" OnClick="cmdSubmit_Click" />
                <asp:LinkButton ID="cmdCancelAdd" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
