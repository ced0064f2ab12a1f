<%@ Control Language="C#" AutoEventWireup="true" Inherits="ServiceCenter_Web.reports.metrics.OpenRequests" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h2>Open requests</h2>
        <p>
            Location: <asp:DropDownList ID="lstLocation" runat="server" />
            <asp:Button ID="cmdRefresh" runat="server" Text="Refresh" OnClick="cmdRefresh_Click" />
        </p>
        <h3>Waiting</h3>
        <asp:GridView ID="lstWaiting" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" DataKeyNames="requestID"
            OnPageIndexChanging="lstWaiting_PageIndexChanging" OnRowCommand="lstWaiting_RowCommand">
            <Columns>
                <asp:BoundField HeaderText="Customer" DataField="custName" />
                <asp:BoundField HeaderText="Time in" DataField="timeIn" />
                <asp:BoundField HeaderText="Service" DataField="serviceName" />
                <asp:BoundField HeaderText="Requested" DataField="requestedUser" />
                <asp:ButtonField Text="edit" CommandName="open" />
            </Columns>
        </asp:GridView>
        <h3>In service</h3>
        <asp:GridView ID="lstInService" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20"
            OnPageIndexChanging="lstService_PageIndexChanging">
            <Columns>
                <asp:BoundField HeaderText="Customer" DataField="custName" />
                <asp:BoundField HeaderText="Served by" DataField="userName" />
                <asp:BoundField HeaderText="Time in" DataField="timeIn" />
                <asp:BoundField HeaderText="Time seen" DataField="timeSeen" />
                <asp:BoundField HeaderText="Service" DataField="serviceName" />
                <asp:BoundField HeaderText="Queue" DataField="queueName" />
            </Columns>
        </asp:GridView>
    </ContentTemplate>
</asp:UpdatePanel>
