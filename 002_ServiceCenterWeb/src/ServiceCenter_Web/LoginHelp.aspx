<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.LoginHelp" Title="LobbyCentral - Login help" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>Login help</h2>
        <p>Your Windows login: <asp:Label ID="lblWindowsLogin" runat="server" /></p>
        <p>Log in with your LobbyCentral username and password. If you forgot your password, use "Forgot your password?" on the
           login page to answer your security question, or ask your administrator to reset it.</p>
        <a href="/Login.aspx">Return to login</a>
    </div>
</asp:Content>
