<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.Counters" Title="Counters" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Counters</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblLocation" runat="server" AssociatedControlID="lstLocation" Text="Location:" />
            <asp:DropDownList ID="lstLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstLocation_SelectedIndexChanged" />
            Status:
            <asp:DropDownList ID="lstStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstStatus_SelectedIndexChanged">
                <asp:ListItem Value="-1">All</asp:ListItem>
                <asp:ListItem Value="0">Inactive</asp:ListItem>
                <asp:ListItem Value="1" Selected="True">Active</asp:ListItem>
            </asp:DropDownList>
            <asp:GridView ID="lstCounters" runat="server" AutoGenerateColumns="false" DataKeyNames="counterID" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstCounters_PageIndexChanging" OnRowCommand="lstCounters_RowCommand" OnRowDataBound="lstCounters_RowDataBound">
                <Columns>
                    <asp:ButtonField ButtonType="Link" CommandName="modifyCounter" DataTextField="counterName" HeaderText="Counter" />
                    <asp:TemplateField HeaderText="Assigned To" />
                    <asp:TemplateField HeaderText="Status" />
                    <asp:BoundField DataField="locationName" HeaderText="Location" />
                    <asp:ButtonField ButtonType="Link" CommandName="deleteCounter" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No counters.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="New Counter" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="counter" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelCounter" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Name:
                <asp:TextBox ID="counterName" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="counterName" ValidationGroup="counter" ErrorMessage="Name is required" Display="Dynamic" /><br />
                <asp:Label ID="Label5" runat="server" AssociatedControlID="counterLocation" Text="Location:" />
                <asp:DropDownList ID="counterLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="counterLocation_SelectedIndexChanged" /><br />
                <asp:Label ID="Label4" runat="server" AssociatedControlID="assignedTo" Text="Assigned to:" />
                <asp:DropDownList ID="assignedTo" runat="server" /><br />
                <asp:Label ID="Label3" runat="server" AssociatedControlID="status" Text="Status:" />
                <asp:DropDownList ID="status" runat="server">
                    <asp:ListItem Value="0">Inactive</asp:ListItem>
                    <asp:ListItem Value="1" Selected="True">Active</asp:ListItem>
                </asp:DropDownList><br />
                <asp:Button ID="cmdSubmit" runat="server" Text="Save" ValidationGroup="counter" OnClick="cmdSubmit_Click" />
                <asp:LinkButton ID="cmdCancelLink" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
