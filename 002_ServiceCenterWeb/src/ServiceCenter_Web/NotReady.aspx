<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.NotReady" Title="LobbyCentral - Not ready" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>LobbyCentral is not ready</h2>
        <p>The site could not start. Reason:</p>
        <p><asp:Label ID="lblError" runat="server" CssClass="error" /></p>
        <h3>Database settings</h3>
        <div class="form-row"><label>Server</label><asp:TextBox ID="servername" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="servername" CssClass="validator" Display="Dynamic" Text="Required" /></div>
        <div class="form-row"><label>Database</label><asp:TextBox ID="database" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="database" CssClass="validator" Display="Dynamic" Text="Required" /></div>
        <div class="form-row"><label>Username</label><asp:TextBox ID="username" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="username" CssClass="validator" Display="Dynamic" Text="Required" /></div>
        <div class="form-row"><label>Password</label><asp:TextBox ID="password" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="password" CssClass="validator" Display="Dynamic" Text="Required" /></div>
        <div class="form-row"><label>Additional parameters</label><asp:TextBox ID="addtlCon" runat="server" /></div>
        <div class="form-row"><label>Trusted connection</label><asp:CheckBox ID="useTrustedConnection" runat="server" /></div>
        <asp:Button ID="cmdSave" runat="server" Text="Save and restart" OnClick="cmdSave_Click" />
        <asp:Button ID="cmdRestart" runat="server" Text="Restart" OnClick="cmdRestart_Click" CausesValidation="false" />
        <asp:Label ID="restartFailed" runat="server" CssClass="error" Visible="false" Text="The site could not start with these settings." />
    </div>
</asp:Content>
