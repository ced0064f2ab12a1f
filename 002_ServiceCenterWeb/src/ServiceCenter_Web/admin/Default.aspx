<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.Default" Title="Administration" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Administration</h2>
    <ul class="admin-menu">
        <li><a href="Locations.aspx">Locations</a></li>
        <li><a href="Licenses.aspx">Licenses</a></li>
        <li><a href="Counters.aspx">Counters</a></li>
        <li><a href="Queues.aspx">Queues</a></li>
        <li><a href="Services.aspx">Services</a></li>
        <li><a href="CustomFields.aspx">Custom Fields</a></li>
        <li><a href="RequiredFields.aspx">Required Fields</a></li>
        <li><a href="RoutingRules.aspx">Routing Rules</a></li>
        <li><a href="SystemOptions.aspx">System Options</a></li>
        <li><a href="EmailMaint.aspx">E-mail Subjects</a></li>
        <li><a href="Integrations.aspx">Integrations</a></li>
        <li><a href="SystemLogs.aspx">System Logs</a></li>
        <li><a href="TaskManager.aspx">Scheduled Tasks</a></li>
        <li><a href="RestrictedIndividuals.aspx">Restricted Individuals</a></li>
        <li><a href="KioskLanguage.aspx">Kiosk Languages</a></li>
        <li><a href="KioskProfile.aspx">Kiosk Profiles</a></li>
        <li><a href="kiosksettings.aspx">Kiosk Settings</a></li>
        <li><a href="VisitorKioskSettings.aspx">Visitor Kiosk Settings</a></li>
        <li><a href="CardCapture.aspx">Card Capture</a></li>
        <li><a href="QMonitorMaint.aspx">QMonitor Messages</a></li>
        <li><a href="QMonitorAdMaint.aspx">QMonitor Ads</a></li>
    </ul>
</asp:Content>
