<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.RestrictedIndividuals" Title="Restricted Individuals" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Restricted Individuals</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:GridView ID="lstRecords" runat="server" AutoGenerateColumns="false" DataKeyNames="UID" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstRecords_PageIndexChanging" OnRowCommand="lstRecords_RowCommand" OnRowDataBound="lstRecords_RowDataBound">
                <Columns>
                    <asp:TemplateField HeaderText="Name" />
                    <asp:BoundField DataField="Instructions" HeaderText="Instructions" />
                    <asp:ButtonField ButtonType="Link" CommandName="editRecord" Text="Edit" />
                </Columns>
                <EmptyDataTemplate>No restricted individuals.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="New Restricted Individual" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
