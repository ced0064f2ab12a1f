<%@ Page Language="C#" MasterPageFile="~/Site.Master" Title="LobbyCentral - System error" EnableSessionState="false" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>A system error has occurred</h2>
        <p>The error has been logged. Please try again, or contact LobbyCentral support if it happens again.</p>
        <a href="/Default.aspx">Return to the start page</a>
    </div>
</asp:Content>
