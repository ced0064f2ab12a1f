<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.PageBase_Admin" Title="Card Capture" %>
<%@ Import Namespace="GalsaRel.LobbyCentral.AppServer.Remoting" %>
<%@ Import Namespace="GalsaRel.LobbyCentral.Common" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Card Capture Profiles</h2>
    <ul class="admin-menu">
        <% FSCardCapture fscc = new FSCardCapture();
           fscc.PrimaryConnect = dbConnector.GetConnectionString();
           foreach (CardProfile profile in fscc.GetProfiles()) { %>
        <li><a href="CardCaptureProfile.aspx?id=<%= profile.ID %>"><%= Server.HtmlEncode(profile.Name) %></a></li>
        <% } %>
    </ul>
    <a href="CardCaptureProfile.aspx">New Card Profile</a>
</asp:Content>
