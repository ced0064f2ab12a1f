<%@ Control Language="C#" AutoEventWireup="true" Inherits="ServiceCenter_Web.metrics.ServiceLevels" %>
<%@ Register Assembly="Stubs" Namespace="System.Web.UI.DataVisualization.Charting" TagPrefix="asp" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h2>Service levels</h2>
        <p>
            Location: <asp:DropDownList ID="lstLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstLocation_SelectedIndexChanged" />
            Service: <asp:DropDownList ID="lstService" runat="server" />
            From: <asp:TextBox ID="startDate" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="startDate" ValidationGroup="ServiceLevels" ErrorMessage="*" />
            To: <asp:TextBox ID="endDate" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="endDate" ValidationGroup="ServiceLevels" ErrorMessage="*" />
            <asp:Button ID="Button1" runat="server" Text="Refresh" ValidationGroup="ServiceLevels" OnClick="Button1_Click" />
        </p>
        <asp:GridView ID="lstLevels" runat="server" AutoGenerateColumns="false" OnRowDataBound="lstLevels_RowDataBound">
            <Columns>
                <asp:BoundField HeaderText="Location" DataField="locationName" />
                <asp:BoundField HeaderText="Completed" DataField="completed" />
                <asp:BoundField HeaderText="Abandoned" DataField="abandoned" />
                <asp:BoundField HeaderText="Average wait" DataField="waitTimeMin" />
                <asp:BoundField HeaderText="Average service" DataField="serviceTimeMin" />
                <asp:BoundField HeaderText="Wait 0-10 min" DataField="wait0" />
                <asp:BoundField HeaderText="Wait 11-15 min" DataField="wait11" />
                <asp:BoundField HeaderText="Wait 16+ min" DataField="wait16" />
            </Columns>
        </asp:GridView>
        <asp:Chart ID="hourlyActivity" runat="server">
            <Series><asp:Series Name="Customers per half hour" XValueMember="start_time" YValueMembers="member_count" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
        <asp:Chart ID="servicesProvided" runat="server">
            <Series><asp:Series Name="Services" XValueMember="serviceName" YValueMembers="serviceCount" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
    </ContentTemplate>
</asp:UpdatePanel>
