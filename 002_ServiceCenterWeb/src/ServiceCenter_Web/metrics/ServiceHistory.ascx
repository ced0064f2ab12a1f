<%@ Control Language="C#" AutoEventWireup="true" Inherits="ServiceCenter_Web.metrics.ServiceHistory" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h2>Service history</h2>
        <p>
            Location: <asp:DropDownList ID="lstLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstLocation_SelectedIndexChanged" />
            From: <asp:TextBox ID="startDateSH" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="startDateSH" ValidationGroup="ServiceHistory" ErrorMessage="*" />
            To: <asp:TextBox ID="endDateSH" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="endDateSH" ValidationGroup="ServiceHistory" ErrorMessage="*" />
            Queue: <asp:DropDownList ID="lstQueue" runat="server" />
            <asp:Button ID="cmdRefresh" runat="server" Text="Refresh" ValidationGroup="ServiceHistory" OnClick="cmdRefresh_Click" />
        </p>
        <asp:GridView ID="lstService" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20"
            OnPageIndexChanging="lstService_PageIndexChanging" OnRowDataBound="lstService_RowDataBound">
            <Columns>
                <asp:BoundField HeaderText="Location" DataField="locationName" />
                <asp:BoundField HeaderText="Queue" DataField="queueName" />
                <asp:BoundField HeaderText="Service" DataField="serviceName" />
                <asp:BoundField HeaderText="Customer" DataField="custName" />
                <asp:BoundField HeaderText="Served by" DataField="userName" />
                <asp:BoundField HeaderText="Time in" DataField="timeIn" />
                <asp:BoundField HeaderText="Time out" DataField="timeOut" />
                <asp:BoundField HeaderText="Status" DataField="status" />
            </Columns>
        </asp:GridView>
    </ContentTemplate>
</asp:UpdatePanel>
