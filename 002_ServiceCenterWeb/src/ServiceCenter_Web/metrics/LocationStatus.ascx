<%@ Control Language="C#" AutoEventWireup="true" Inherits="ServiceCenter_Web.metrics.LocationStatus" %>
<%@ Register Assembly="Stubs" Namespace="System.Web.UI.DataVisualization.Charting" TagPrefix="asp" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h2>Location status</h2>
        <p>
            Location: <asp:DropDownList ID="lstLocation" runat="server" />
            <asp:Button ID="Button1" runat="server" Text="Refresh" OnClick="Button1_Click" />
            Auto refresh: <asp:DropDownList ID="autoRefresh" runat="server" AutoPostBack="true" OnSelectedIndexChanged="autoRefresh_SelectedIndexChanged" />
            <asp:Timer ID="refreshTimer" runat="server" Enabled="false" OnTick="refreshTimer_Tick" />
        </p>
        <table class="stats">
            <tr><th colspan="2">Users</th><th colspan="2">Requests</th><th colspan="2">Wait</th></tr>
            <tr><td>Available</td><td><asp:Label ID="available" runat="server" /></td><td>Waiting</td><td><asp:Label ID="waiting" runat="server" /></td><td>0-10 min</td><td><asp:Label ID="wait0" runat="server" /></td></tr>
            <tr><td>Assisting</td><td><asp:Label ID="assisting" runat="server" /></td><td>In service</td><td><asp:Label ID="inService" runat="server" /></td><td>11-15 min</td><td><asp:Label ID="wait11" runat="server" /></td></tr>
            <tr><td>Not available</td><td><asp:Label ID="notAvailable" runat="server" /></td><td>Completed</td><td><asp:Label ID="closed" runat="server" /></td><td>16+ min</td><td><asp:Label ID="wait16" runat="server" /></td></tr>
            <tr><td>Lunch</td><td><asp:Label ID="lunch" runat="server" /></td><td>Abandoned</td><td><asp:Label ID="abandoned" runat="server" /></td><td></td><td></td></tr>
            <tr><td>Average wait</td><td><asp:Label ID="avgWait" runat="server" /></td><td>Average service</td><td><asp:Label ID="avgService" runat="server" /></td><td></td><td></td></tr>
        </table>
        <asp:Chart ID="hourlyActivity" runat="server">
            <Series><asp:Series Name="Customers per half hour" XValueMember="start_time" YValueMembers="member_count" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
        <asp:Chart ID="servicesProvided" runat="server">
            <Series><asp:Series Name="Services" XValueMember="serviceName" YValueMembers="serviceCount" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
        <asp:Chart ID="queueActivity" runat="server">
            <Series><asp:Series Name="Queues" XValueMember="queueName" YValueMembers="queueCount" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
    </ContentTemplate>
</asp:UpdatePanel>
