<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.Search" Title="LobbyCentral - Search" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <h2><asp:Label ID="searchTitle" runat="server" /></h2>
            <div class="form-row"><label>Request ID</label><asp:TextBox ID="requestID" runat="server" />
                <asp:CompareValidator ID="CompareValidator3" runat="server" ControlToValidate="requestID" Operator="DataTypeCheck" Type="Integer" CssClass="validator" Display="Dynamic" Text="Invalid" /></div>
            <div class="form-row"><label>Location</label><asp:DropDownList ID="lstLocations" runat="server" /></div>
            <div class="form-row"><label>From</label><asp:TextBox ID="startDate" runat="server" CssClass="datepicker" />
                <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="startDate" Operator="DataTypeCheck" Type="Date" CssClass="validator" Display="Dynamic" Text="Invalid date" /></div>
            <div class="form-row"><label>To</label><asp:TextBox ID="endDate" runat="server" CssClass="datepicker" />
                <asp:CompareValidator ID="CompareValidator2" runat="server" ControlToValidate="endDate" Operator="DataTypeCheck" Type="Date" CssClass="validator" Display="Dynamic" Text="Invalid date" /></div>
            <div class="form-row"><label>User</label><asp:DropDownList ID="lstUsers" runat="server" /></div>
            <div class="form-row"><label>Queue type</label>
                <asp:DropDownList ID="queueType" runat="server">
                    <asp:ListItem Value="0" Text="All" />
                    <asp:ListItem Value="1" Text="Lobby" />
                    <asp:ListItem Value="2" Text="Workstation" />
                </asp:DropDownList></div>
            <div class="form-row"><label>First name</label><asp:TextBox ID="firstName" runat="server" /></div>
            <div class="form-row"><label>Last name</label><asp:TextBox ID="lastName" runat="server" /></div>
            <asp:Button ID="cmdSubmit" runat="server" Text="Search" OnClick="cmdSubmit_Click" />

            <asp:Panel ID="searchResults" runat="server" Visible="false">
                <asp:GridView ID="lstResults" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="20"
                    OnRowCommand="lstResults_RowCommand" OnPageIndexChanging="lstResults_PageIndexChanging" OnRowDataBound="lstResults_RowDataBound">
                    <Columns>
                        <asp:BoundField DataField="requestID" HeaderText="ID" />
                        <asp:BoundField DataField="timeIn" HeaderText="Time In" DataFormatString="{0:MM/dd/yyyy hh:mm tt}" />
                        <asp:BoundField HeaderText="Name" />
                        <asp:BoundField DataField="queueName" HeaderText="Queue" />
                        <asp:BoundField HeaderText="Service" />
                        <asp:BoundField HeaderText="Type" />
                        <asp:ButtonField ButtonType="Link" CommandName="cmdViewRecord" Text="View" />
                        <asp:ButtonField ButtonType="Link" CommandName="cmdViewDetail" Text="Detail" />
                    </Columns>
                    <EmptyDataTemplate>No requests found.</EmptyDataTemplate>
                </asp:GridView>
                <asp:GridView ID="lstAppointments" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="20" Visible="false"
                    OnRowCommand="lstAppointments_RowCommand" OnPageIndexChanging="lstAppointments_PageIndexChanging" OnRowDataBound="lstAppointments_RowDataBound">
                    <Columns>
                        <asp:BoundField DataField="requestID" HeaderText="ID" />
                        <asp:BoundField DataField="scheduledDate" HeaderText="Date / Time" DataFormatString="{0:MM/dd/yyyy hh:mm tt}" />
                        <asp:BoundField DataField="firstName" HeaderText="First Name" />
                        <asp:BoundField DataField="lastName" HeaderText="Last Name" />
                        <asp:BoundField DataField="locationName" HeaderText="Location" />
                        <asp:BoundField DataField="serviceDescription" HeaderText="Service" />
                        <asp:BoundField HeaderText="Status" />
                        <asp:ButtonField ButtonType="Link" CommandName="cmdModifyAppt" Text="Modify" />
                    </Columns>
                    <EmptyDataTemplate>No appointments found.</EmptyDataTemplate>
                </asp:GridView>
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>

    <div id="requestRecord" class="modal">
        <asp:UpdatePanel ID="UpdatePanelRequest" runat="server" UpdateMode="Always">
            <ContentTemplate>
                <h3>Request <asp:Label ID="reqID" runat="server" /></h3>
                <div class="form-row"><span class="label">Name</span><asp:Label ID="name" runat="server" /></div>
                <div class="form-row"><span class="label">Status</span><asp:Label ID="status" runat="server" /></div>
                <div class="form-row"><span class="label">Date</span><asp:Label ID="requestDate" runat="server" /></div>
                <div class="form-row"><span class="label">Queue</span><asp:Label ID="serviceQueue" runat="server" /></div>
                <div class="form-row"><span class="label">Time in</span><asp:Label ID="timeIn" runat="server" /></div>
                <div class="form-row"><span class="label">Time seen</span><asp:Label ID="timeSeen" runat="server" /></div>
                <div class="form-row"><span class="label">Time out</span><asp:Label ID="timeOut" runat="server" /></div>
                <div class="form-row"><span class="label">Completed by</span><asp:Label ID="completedBy" runat="server" /></div>
                <div class="form-row"><span class="label">Referred by</span><asp:Label ID="lblReferredBy" runat="server" /></div>
                <div class="form-row"><span class="label">Services</span><asp:Label ID="services" runat="server" /></div>
                <div class="form-row"><span class="label">Comments</span><asp:Label ID="comments" runat="server" /></div>
                <asp:LinkButton ID="lnkMore" runat="server" Text="More detail" CausesValidation="false" OnClick="lnkMore_Click" />
                <asp:Button ID="cmdClose" runat="server" Text="Close" CausesValidation="false" OnClick="cmdClose_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
