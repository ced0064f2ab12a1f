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
    </ul>
</asp:Content>
