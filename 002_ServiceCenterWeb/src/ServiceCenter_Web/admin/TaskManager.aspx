<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.TaskManager" Title="Scheduled Tasks" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Scheduled Tasks</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:CheckBox ID="dailyReport" runat="server" Text="E-mail the daily report" AutoPostBack="true" OnCheckedChanged="dailyReport_CheckedChanged" /><br />
            Recipients (one e-mail address a line):<br />
            <asp:TextBox ID="dailyReportEmail" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /><br />
            <asp:CheckBox ID="monthlyReport" runat="server" Text="E-mail the monthly report (on the first day of the month)" AutoPostBack="true" OnCheckedChanged="monthlyReport_CheckedChanged" /><br />
            Recipients (one e-mail address a line):<br />
            <asp:TextBox ID="monthlyReportEmail" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /><br />
            <asp:Button ID="saveChanges" runat="server" Text="Save Changes" OnClick="saveChanges_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
