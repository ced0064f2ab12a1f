<%@ Control Language="C#" AutoEventWireup="true" Inherits="ServiceCenter_Web.metrics.UserProductivity" %>
<%@ Register Assembly="Stubs" Namespace="System.Web.UI.DataVisualization.Charting" TagPrefix="asp" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h2>User productivity</h2>
        <p>
            Location: <asp:DropDownList ID="lstLocation" runat="server" />
            From: <asp:TextBox ID="startDate" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="startDate" ValidationGroup="UserProductivity" ErrorMessage="*" />
            To: <asp:TextBox ID="endDate" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="endDate" ValidationGroup="UserProductivity" ErrorMessage="*" />
            User: <asp:DropDownList ID="lstUser" runat="server" />
            <asp:Button ID="cmdRefresh" runat="server" Text="Refresh" ValidationGroup="UserProductivity" OnClick="cmdRefresh_Click" />
        </p>
        <asp:Chart ID="userChart" runat="server">
            <Series><asp:Series Name="Completed" XValueMember="userName" YValueMembers="completed" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
        <asp:Chart ID="userHours" runat="server">
            <Series><asp:Series Name="Service minutes" XValueMember="userName" YValueMembers="serviceTimeMin" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
        <asp:GridView ID="lstUsers" runat="server" AutoGenerateColumns="false" OnRowDataBound="lstUsers_RowDataBound">
            <Columns>
                <asp:BoundField HeaderText="User" DataField="userName" />
                <asp:BoundField HeaderText="Completed" DataField="completed" />
                <asp:BoundField HeaderText="Service time" DataField="serviceTime" />
                <asp:BoundField HeaderText="Services" DataField="serviceCount" />
            </Columns>
        </asp:GridView>
    </ContentTemplate>
</asp:UpdatePanel>
