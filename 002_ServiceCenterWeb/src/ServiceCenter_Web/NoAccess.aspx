<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.NoAccess" Title="LobbyCentral - No access" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>No access</h2>
        <p>You do not have permission to open this page.</p>
        <asp:HyperLink ID="lnkHome" runat="server" NavigateUrl="~/Lobby.aspx" Text="Return to the lobby" />
    </div>
</asp:Content>
