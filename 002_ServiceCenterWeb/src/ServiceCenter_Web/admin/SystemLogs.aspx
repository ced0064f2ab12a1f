<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.SystemLogs" Title="System Logs" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>System Logs</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:GridView ID="lstLogs" runat="server" AutoGenerateColumns="false" DataKeyNames="FilePath" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstLogs_PageIndexChanging" OnRowCommand="lstLogs_RowCommand">
                <Columns>
                    <asp:ButtonField ButtonType="Link" CommandName="viewLog" DataTextField="Filename" HeaderText="File" />
                    <asp:BoundField DataField="FileDate" HeaderText="Modified" />
                    <asp:BoundField DataField="Size" HeaderText="Size" />
                    <asp:ButtonField ButtonType="Link" CommandName="mailLog" Text="E-mail" />
                </Columns>
                <EmptyDataTemplate>No log files.</EmptyDataTemplate>
            </asp:GridView>
            <h3><asp:Label ID="Label1" runat="server" /></h3>
            <pre><asp:Label ID="logViewer" runat="server" /></pre>
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="mail-log" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelEmail" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                E-mail to:
                <asp:TextBox ID="email" runat="server" MaxLength="100" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="email" ValidationGroup="mail"
                    ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" ErrorMessage="Invalid e-mail address" Display="Dynamic" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="email" ValidationGroup="mail" ErrorMessage="E-mail is required" Display="Dynamic" /><br />
                Your name:
                <asp:TextBox ID="senderName" runat="server" MaxLength="100" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="senderName" ValidationGroup="mail" ErrorMessage="Name is required" Display="Dynamic" /><br />
                <asp:Button ID="sendLog" runat="server" Text="Send" ValidationGroup="mail" OnClick="sendLog_Click" />
                <asp:Button ID="cancel" runat="server" Text="Cancel" CausesValidation="false" OnClick="cancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
