<%@ Control Language="C#" AutoEventWireup="true" Inherits="ServiceCenter_Web.metrics.ServicesProvided" %>
<%@ Register Assembly="Stubs" Namespace="System.Web.UI.DataVisualization.Charting" TagPrefix="asp" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h2>Services provided</h2>
        <p>
            Location: <asp:DropDownList ID="lstLocation" runat="server" />
            From: <asp:TextBox ID="startDate" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="startDate" ValidationGroup="ServicesProvided" ErrorMessage="*" />
            Queue type: <asp:DropDownList ID="lstQueueType" runat="server">
                <asp:ListItem Text="Lobby" Value="0" />
                <asp:ListItem Text="Work" Value="1" />
            </asp:DropDownList>
            To: <asp:TextBox ID="endDate" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="endDate" ValidationGroup="ServicesProvided" ErrorMessage="*" />
            <asp:Button ID="Button1" runat="server" Text="Refresh" ValidationGroup="ServicesProvided" OnClick="Button1_Click" />
        </p>
        <asp:Chart ID="Chart1" runat="server">
            <Series><asp:Series Name="Services" XValueMember="serviceName" YValueMembers="completed,abandoned" /></Series>
            <ChartAreas><asp:ChartArea Name="ChartArea1" /></ChartAreas>
        </asp:Chart>
        <asp:GridView ID="lstLevels" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:BoundField HeaderText="Service" DataField="serviceName" />
                <asp:BoundField HeaderText="Location" DataField="locationName" />
                <asp:BoundField HeaderText="Completed" DataField="completed" />
                <asp:BoundField HeaderText="Abandoned" DataField="abandoned" />
            </Columns>
        </asp:GridView>
    </ContentTemplate>
</asp:UpdatePanel>
