<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.progs.Install" Title="LobbyCentral - Install" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>Install the LobbyCentral programs</h2>
        <p>The programs of a workstation (kiosk, queue monitor) connect to the LobbyCentral server:
           <b><asp:Label ID="servername" runat="server" /></b></p>
    </div>
</asp:Content>
