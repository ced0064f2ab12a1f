<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.QueueMaint" Title="Queue" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <script type="text/javascript">
        function resetTabHome() { }
    </script>
    <h2>Queue</h2>
    <asp:UpdatePanel ID="UpdatePanelQueue" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            Name:
            <asp:TextBox ID="queueName" runat="server" MaxLength="50" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="queueName" ValidationGroup="queue" ErrorMessage="Name is required" Display="Dynamic" /><br />
            Type:
            <asp:DropDownList ID="queueType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="queueType_SelectedIndexChanged1" /><br />
            <asp:Label ID="Label3" runat="server" AssociatedControlID="lstLocation" Text="Location:" />
            <asp:DropDownList ID="lstLocation" runat="server" />
            <asp:Label ID="lblNotUsed" runat="server" Text="(not used for this queue type)" Visible="false" /><br />
            <asp:Label ID="Label5" runat="server" AssociatedControlID="lstStatus" Text="Status:" />
            <asp:DropDownList ID="lstStatus" runat="server" /><br />
            Max. wait time (minutes):
            <asp:TextBox ID="maxWaitTime" runat="server" MaxLength="4" />
            <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="maxWaitTime" Operator="DataTypeCheck" Type="Integer" ValidationGroup="queue" ErrorMessage="Enter a number of minutes" Display="Dynamic" />
            <asp:CheckBox ID="disableWaitTime" runat="server" Text="No wait time alert" /><br />
            <asp:CheckBox ID="hideFromQMonitor" runat="server" Text="Hide from QMonitor" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <h3>Members</h3>
    <asp:UpdatePanel ID="UpdatePanelMembers" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Label ID="Label8" runat="server" Text="Users who serve this queue:" />
            <asp:GridView ID="lstMembers" runat="server" AutoGenerateColumns="false" DataKeyNames="key"
                OnRowCommand="lstMembers_RowCommand" OnRowDataBound="lstMembers_RowDataBound">
                <Columns>
                    <asp:BoundField DataField="value" HeaderText="User" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdRemoveMember" Text="Remove" />
                </Columns>
                <EmptyDataTemplate>No members.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Label ID="pendingChangesUser" runat="server" Text="Changes are pending until the queue is saved." Visible="false" /><br />
            <asp:Label ID="Label9" runat="server" AssociatedControlID="lstUsers" Text="User:" />
            <asp:DropDownList ID="lstUsers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstUsers_SelectedIndexChanged" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="lstUsers" ValidationGroup="member" ErrorMessage="Select a user" Display="Dynamic" />
            <asp:Panel ID="lblQueueExists" runat="server" Visible="false">This user is already a member of the queue.</asp:Panel>
            <asp:Button ID="cmdAddMember" runat="server" Text="Add Member" ValidationGroup="member" OnClick="cmdAddMember_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <h3>Services</h3>
    <asp:UpdatePanel ID="UpdatePanelServices" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Label ID="Label1" runat="server" Text="Services offered in this queue:" />
            <asp:GridView ID="lstQueueService" runat="server" AutoGenerateColumns="false" DataKeyNames="key" AllowPaging="true" PageSize="20"
                OnRowCommand="lstQueueService_RowCommand" OnRowDataBound="lstQueueService_RowDataBound" OnPageIndexChanging="lstQueueService_PageIndexChanging">
                <Columns>
                    <asp:BoundField DataField="value" HeaderText="Service" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdRemoveService" Text="Remove" />
                </Columns>
                <EmptyDataTemplate>No services.</EmptyDataTemplate>
            </asp:GridView>
            <asp:LinkButton ID="lnkRemoveAll" runat="server" Text="Remove all" CausesValidation="false" OnClick="lnkRemoveAll_Click" />
            <asp:Label ID="pendingChangesServices" runat="server" Text="Changes are pending until the queue is saved." Visible="false" /><br />
            Category:
            <asp:DropDownList ID="lstCategory" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstCategory_SelectedIndexChanged" /><br />
            <asp:Label ID="Label2" runat="server" AssociatedControlID="lstServices" Text="Services:" />
            <asp:ListBox ID="lstServices" runat="server" SelectionMode="Multiple" Rows="8" OnSelectedIndexChanged="lstServices_SelectedIndexChanged" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="lstServices" ValidationGroup="service" ErrorMessage="Select a service" Display="Dynamic" />
            <asp:Panel ID="lblServiceExists" runat="server" Visible="false">This service is already in the queue.</asp:Panel>
            <asp:Button ID="cmdAddService" runat="server" Text="Add Services" ValidationGroup="service" OnClick="cmdAddService_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:ValidationSummary ID="ValidationSummary1" runat="server" ValidationGroup="queue" />
            <asp:Button ID="cmdSubmit" runat="server" Text="Save" ValidationGroup="queue" OnClick="cmdSubmit_Click" />
            <asp:LinkButton ID="cmdCancelLink" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancel_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
