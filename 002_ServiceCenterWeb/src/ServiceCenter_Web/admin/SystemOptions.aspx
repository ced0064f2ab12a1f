<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.SystemOptions" Title="System Options" %>
<asp:Content ID="Head1" ContentPlaceHolderID="head" runat="server">
    <script>
        /* the option sections are shown one below the other; the tab links jump to them */
        function HideTab(id) { $('#' + id).hide(); $('a[href="#' + id + '"]').parent().hide(); }
        function resetTabHome() { window.scrollTo(0, 0); }
    </script>
</asp:Content>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>System Options</h2>
    <ul class="tabs">
        <li><a href="#props-settings">Settings</a></li>
        <li><a href="#props-options">Options</a></li>
        <li><a href="#props-rules">Notifications</a></li>
        <li><a href="#props-fields">Fields</a></li>
        <li><a href="#props-ps">Product Tracking</a></li>
        <li><a href="#props-network">Network / E-mail</a></li>
        <li><a href="#props-database">Database</a></li>
        <li><a href="#props-scheduling">Scheduling</a></li>
        <li><a href="#props-folders">Folders</a></li>
    </ul>

    <div id="props-settings">
        <h3>Settings</h3>
        <asp:UpdatePanel ID="UpdatePanelSettings" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Person descriptor:
                <asp:TextBox ID="personDescriptor" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="personDescriptor" ErrorMessage="Person descriptor is required" Display="Dynamic" /><br />
                Operation mode:
                <asp:RadioButtonList ID="operationMode" runat="server" AutoPostBack="true" OnSelectedIndexChanged="operationMode_SelectedIndexChanged" />
                <asp:Panel ID="visitorOption" runat="server" Visible="false">
                    After check-in:
                    <asp:RadioButtonList ID="closeAfterOpen" runat="server">
                        <asp:ListItem Value="0" Selected="True">Keep the check-in open</asp:ListItem>
                        <asp:ListItem Value="1">Close the check-in</asp:ListItem>
                    </asp:RadioButtonList>
                    Visitors shown:
                    <asp:RadioButtonList ID="showAllVisitors" runat="server">
                        <asp:ListItem Value="0" Selected="True">All visitors</asp:ListItem>
                        <asp:ListItem Value="1">Visitors by queue</asp:ListItem>
                    </asp:RadioButtonList>
                </asp:Panel>
                Applications:
                <asp:CheckBoxList ID="apps" runat="server" />
                Company:
                <asp:TextBox ID="company" runat="server" MaxLength="100" /><br />
                Call queue reminder (hours):
                <asp:TextBox ID="callQueueReminder" runat="server" Columns="4" /><br />
                Notification push method:
                <asp:DropDownList ID="notificationPushMethod" runat="server" AutoPostBack="true" OnSelectedIndexChanged="notificationPushMethod_SelectedIndexChanged">
                    <asp:ListItem Value="0">WebSync</asp:ListItem>
                    <asp:ListItem Value="1">jQuery</asp:ListItem>
                </asp:DropDownList>
                <asp:Label ID="restartNotify" runat="server" Visible="false" Text="The application restarts when this change is saved" /><br />
                Notification server URL:
                <asp:TextBox ID="pushServer" runat="server" Columns="50" /><br />
                Chat:
                <asp:Button ID="resetChat" runat="server" Text="Clear Chat Sessions" CausesValidation="false" OnClick="resetChat_Click" /><br />
                Card reader:
                <asp:RadioButtonList ID="cardreaderOption" runat="server">
                    <asp:ListItem Value="0" Selected="True">None</asp:ListItem>
                    <asp:ListItem Value="1">Card reader (keyboard wedge)</asp:ListItem>
                </asp:RadioButtonList>
                Password expires after (days, 0 = never):
                <asp:TextBox ID="passwordExpireDays" runat="server" Columns="4" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator17" runat="server" ControlToValidate="passwordExpireDays" ErrorMessage="Password expiration is required" Display="Dynamic" />
                <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="passwordExpireDays" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Password expiration must be a number" Display="Dynamic" /><br />
                List alert colours:<br />
                after <asp:DropDownList ID="colorAlertMin1" runat="server" /> <asp:DropDownList ID="colorAlert1" runat="server" /><br />
                after <asp:DropDownList ID="colorAlertMin2" runat="server" /> <asp:DropDownList ID="colorAlert2" runat="server" /><br />
                after <asp:DropDownList ID="colorAlertMin3" runat="server" /> <asp:DropDownList ID="colorAlert3" runat="server" /><br />
                Keep user activity (days):
                <asp:TextBox ID="userActivityRetention" runat="server" Columns="4" />
                <asp:CompareValidator ID="CompareValidator6" runat="server" ControlToValidate="userActivityRetention" Operator="DataTypeCheck" Type="Integer" ErrorMessage="User activity retention must be a number" Display="Dynamic" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="props-options">
        <h3>Options</h3>
        <asp:UpdatePanel ID="UpdatePanelOptions" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:CheckBoxList ID="options" runat="server" AutoPostBack="true" OnSelectedIndexChanged="options_SelectedIndexChanged" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="props-rules">
        <h3>Notifications</h3>
        <asp:UpdatePanel ID="UpdatePanelRules" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="PanelWarnings" runat="server" Visible="false" CssClass="warning">
                    E-mail and text notifications need an SMTP server (Network / E-mail).
                </asp:Panel>
                Notify supervisors when a queue holds more than
                <asp:TextBox ID="notifySupervisor" runat="server" Columns="4" /> check-ins
                <asp:CompareValidator ID="CompareValidator4" runat="server" ControlToValidate="notifySupervisor" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Must be a number" Display="Dynamic" /><br />
                Notify users when a queue holds more than
                <asp:TextBox ID="notifyUsers" runat="server" Columns="4" /> check-ins
                <asp:CompareValidator ID="CompareValidator5" runat="server" ControlToValidate="notifyUsers" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Must be a number" Display="Dynamic" /><br />
                <asp:CheckBoxList ID="notifyOptions" runat="server" AutoPostBack="true" OnSelectedIndexChanged="notifyOptions_SelectedIndexChanged" />
                Repeat the overdue alert every
                <asp:DropDownList ID="repeatingOD" runat="server">
                    <asp:ListItem Value="0">Off</asp:ListItem>
                    <asp:ListItem Value="1">1 minute</asp:ListItem>
                    <asp:ListItem Value="2">2 minutes</asp:ListItem>
                    <asp:ListItem Value="5">5 minutes</asp:ListItem>
                    <asp:ListItem Value="10">10 minutes</asp:ListItem>
                    <asp:ListItem Value="15">15 minutes</asp:ListItem>
                    <asp:ListItem Value="30">30 minutes</asp:ListItem>
                </asp:DropDownList>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="props-fields">
        <h3>Fields</h3>
        <asp:UpdatePanel ID="UpdatePanelFields" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:CheckBox ID="otherService" runat="server" Text="Show the Other Service field" /><br />
                <asp:CheckBox ID="referredBy" runat="server" Text="Show the Referred By field" /><br />
                <asp:CheckBox ID="accountNumber" runat="server" Text="Show the Account Number field" /><br />
                <asp:CheckBox ID="internalCustNum" runat="server" Text="Show the internal customer number field" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="props-ps">
        <h3>Product Tracking</h3>
        <asp:UpdatePanel ID="UpdatePanelPS" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:CheckBox ID="useProductTracking" runat="server" Text="Use product tracking (cross-sell)" /><br />
                Section title:
                <asp:TextBox ID="interestSectionTitle" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator11" runat="server" ControlToValidate="interestSectionTitle" ErrorMessage="Section title is required" Display="Dynamic" /><br />
                Column 1:
                <asp:TextBox ID="interestColumnHeader1" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator12" runat="server" ControlToValidate="interestColumnHeader1" ErrorMessage="Column 1 is required" Display="Dynamic" /><br />
                Column 2:
                <asp:TextBox ID="interestColumnHeader2" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator13" runat="server" ControlToValidate="interestColumnHeader2" ErrorMessage="Column 2 is required" Display="Dynamic" /><br />
                Column 3:
                <asp:TextBox ID="interestColumnHeader3" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator14" runat="server" ControlToValidate="interestColumnHeader3" ErrorMessage="Column 3 is required" Display="Dynamic" /><br />
                Column 4:
                <asp:TextBox ID="interestColumnHeader4" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator15" runat="server" ControlToValidate="interestColumnHeader4" ErrorMessage="Column 4 is required" Display="Dynamic" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="props-network">
        <h3>Network / E-mail</h3>
        <asp:UpdatePanel ID="UpdatePanelNetwork" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                LobbyCentral server:
                <asp:TextBox ID="lobbycentralServer" runat="server" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="lobbycentralServer" ErrorMessage="LobbyCentral server is required" Display="Dynamic" /><br />
                <asp:Label ID="Label3" runat="server" AssociatedControlID="smtpServer" Text="SMTP server:" />
                <asp:TextBox ID="smtpServer" runat="server" /><br />
                <asp:Label ID="Label4" runat="server" AssociatedControlID="smtpUser" Text="SMTP user:" />
                <asp:TextBox ID="smtpUser" runat="server" /><br />
                <asp:Label ID="Label5" runat="server" AssociatedControlID="smtpPass" Text="SMTP password:" />
                <asp:TextBox ID="smtpPass" runat="server" TextMode="Password" /><br />
                <asp:Label ID="Label1" runat="server" AssociatedControlID="smtpPort" Text="SMTP port:" />
                <asp:TextBox ID="smtpPort" runat="server" Columns="5" />
                <asp:CheckBox ID="useTLS" runat="server" Text="Use TLS" /><br />
                <asp:Label ID="Label6" runat="server" AssociatedControlID="defaultSender" Text="Default SMTP sender:" />
                <asp:TextBox ID="defaultSender" runat="server" /><br />
                Send a test e-mail to:
                <asp:TextBox ID="testEmailAddr" runat="server" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator18" runat="server" ControlToValidate="testEmailAddr" ValidationGroup="testEmail" ErrorMessage="E-mail is required" Display="Dynamic" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="testEmailAddr" ValidationGroup="testEmail"
                    ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" ErrorMessage="Invalid e-mail address" Display="Dynamic" />
                <asp:Button ID="testEmail" runat="server" Text="Send Test E-mail" ValidationGroup="testEmail" OnClick="testEmail_Click" /><br />
                Twilio phone number:
                <asp:TextBox ID="twilioPhone" runat="server" /><br />
                Twilio account SID:
                <asp:TextBox ID="twilioAccount" runat="server" /><br />
                Twilio token:
                <asp:TextBox ID="twilioToken" runat="server" /><br />
                Send a test SMS to:
                <asp:TextBox ID="testMobileNumber" runat="server" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator16" runat="server" ControlToValidate="testMobileNumber" ValidationGroup="testSMS" ErrorMessage="Mobile number is required" Display="Dynamic" />
                <asp:Button ID="testSMS" runat="server" Text="Send Test SMS" ValidationGroup="testSMS" OnClick="testSMS_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="props-database">
        <h3>Database</h3>
        <asp:Panel ID="DatabasePanel" runat="server">
            <asp:UpdatePanel ID="UpdatePanelDB" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    Server:
                    <asp:TextBox ID="servername" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="servername" ErrorMessage="Server is required" Display="Dynamic" /><br />
                    Database:
                    <asp:TextBox ID="database" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="database" ErrorMessage="Database is required" Display="Dynamic" /><br />
                    Authentication:
                    <asp:DropDownList ID="authentication" runat="server">
                        <asp:ListItem Value="false">Database user</asp:ListItem>
                        <asp:ListItem Value="true">Trusted connection</asp:ListItem>
                    </asp:DropDownList><br />
                    User:
                    <asp:TextBox ID="username" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="username" ErrorMessage="User is required" Display="Dynamic" /><br />
                    Password:
                    <asp:TextBox ID="password" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="password" ErrorMessage="Password is required" Display="Dynamic" /><br />
                    Connect timeout (s):
                    <asp:TextBox ID="connectionTimeout" runat="server" Columns="4" />
                    <asp:CompareValidator ID="CompareValidator2" runat="server" ControlToValidate="connectionTimeout" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Must be a number" Display="Dynamic" /><br />
                    Command timeout (s):
                    <asp:TextBox ID="commandTimeout" runat="server" Columns="4" />
                    <asp:CompareValidator ID="CompareValidator3" runat="server" ControlToValidate="commandTimeout" Operator="DataTypeCheck" Type="Integer" ErrorMessage="Must be a number" Display="Dynamic" /><br />
                    Additional connection parameters:
                    <asp:TextBox ID="addConnString" runat="server" Columns="50" /><br />
                    <asp:Button ID="reindex" runat="server" Text="Reindex Database" CausesValidation="false" OnClick="reindex_Click" /><br />
                    Configuration file:
                    <asp:Label ID="encryptStatus" runat="server" />
                    <asp:Button ID="encryptDecryptConfig" runat="server" CausesValidation="false" OnClick="encryptDecryptConfig_Click" />
                </ContentTemplate>
            </asp:UpdatePanel>
        </asp:Panel>
    </div>

    <div id="props-scheduling">
        <h3>Scheduling</h3>
        <asp:UpdatePanel ID="UpdatePanelScheduling" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Maximum appointments per time slot:
                <asp:DropDownList ID="maxApptPerSlot" runat="server" /><br />
                Online scheduling subscriber ID:
                <asp:TextBox ID="olsSubscriberID" runat="server" /><br />
                Online scheduling token:
                <asp:TextBox ID="olsToken" runat="server" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="props-folders">
        <h3>Folders</h3>
        <asp:UpdatePanel ID="UpdatePanelFolder" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                QMonitor ad folder:
                <asp:TextBox ID="qmonitorAdFolder" runat="server" Columns="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="qmonitorAdFolder" ErrorMessage="QMonitor ad folder is required" Display="Dynamic" /><br />
                Image capture folder:
                <asp:TextBox ID="imageCap" runat="server" Columns="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator8" runat="server" ControlToValidate="imageCap" ErrorMessage="Image capture folder is required" Display="Dynamic" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <asp:UpdatePanel ID="UpdatePanel2" runat="server">
        <ContentTemplate>
            <asp:ValidationSummary ID="ValidationSummary2" runat="server" />
            <asp:Button ID="cmdSubmit" runat="server" Text="Save" OnClick="cmdSubmit_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
