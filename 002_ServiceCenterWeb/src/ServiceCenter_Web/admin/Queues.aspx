<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.Queues" Title="Queues" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Queues</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            Type:
            <asp:DropDownList ID="queueTypeSel" runat="server" AutoPostBack="true" OnSelectedIndexChanged="queueTypeSel_SelectedIndexChanged" />
            <asp:Label ID="lblLocation" runat="server" AssociatedControlID="lstLocation" Text="Location:" />
            <asp:DropDownList ID="lstLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstLocation_SelectedIndexChanged" />
            Status:
            <asp:DropDownList ID="lstStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstStatus_SelectedIndexChanged">
                <asp:ListItem Value="0">Inactive</asp:ListItem>
                <asp:ListItem Value="1" Selected="True">Active</asp:ListItem>
                <asp:ListItem Value="-1">All</asp:ListItem>
            </asp:DropDownList>
            <asp:GridView ID="lstQueues" runat="server" AutoGenerateColumns="false" DataKeyNames="queueID" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstQueues_PageIndexChanging" OnRowCommand="lstQueues_RowCommand" OnRowDataBound="lstQueues_RowDataBound">
                <Columns>
                    <asp:BoundField DataField="queueName" HeaderText="Queue" />
                    <asp:TemplateField HeaderText="Type" />
                    <asp:BoundField DataField="locationName" HeaderText="Location" />
                    <asp:TemplateField HeaderText="Status" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdModifyQueue" Text="Edit" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdCopy" Text="Copy" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdDeleteQueue" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No queues.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="New Queue" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
