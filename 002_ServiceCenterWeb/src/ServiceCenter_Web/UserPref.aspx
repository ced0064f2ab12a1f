<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.UserPref" Title="LobbyCentral - My preferences" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>My preferences</h2>
        <asp:Label ID="expired" runat="server" CssClass="error" Visible="false" Text="Your password has expired. Please choose a new password." />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><span class="label">User ID</span><asp:Label ID="userID" runat="server" /></div>
                <div class="form-row"><label>Username</label><asp:TextBox ID="username" runat="server" />
                    <asp:RequiredFieldValidator ID="requirePasswordChange2" runat="server" ControlToValidate="username" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                <div class="form-row"><label>First name</label><asp:TextBox ID="firstName" runat="server" />
                    <asp:RequiredFieldValidator ID="requirePasswordChange0" runat="server" ControlToValidate="firstName" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                <div class="form-row"><label>Last name</label><asp:TextBox ID="lastName" runat="server" />
                    <asp:RequiredFieldValidator ID="requirePasswordChange1" runat="server" ControlToValidate="lastName" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                <div class="form-row"><label>E-mail</label><asp:TextBox ID="email" runat="server" />
                    <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="email" CssClass="validator" Display="Dynamic"
                        ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" Text="Invalid e-mail address" /></div>
                <div class="form-row"><label>Mobile phone</label><asp:TextBox ID="mobilePhone" runat="server" /></div>
                <div class="form-row"><label>Mobile provider</label>
                    <asp:DropDownList ID="mobileCarrier" runat="server" AutoPostBack="true" OnSelectedIndexChanged="mobileCarrier_SelectedIndexChanged" />
                    <asp:Label ID="valProvider" runat="server" CssClass="error" Visible="false" Text="Select the mobile provider" /></div>
                <h3>Notifications</h3>
                <div class="form-row"><label>Sound plug-in</label>
                    <asp:DropDownList ID="notificationPlugin" runat="server" AutoPostBack="true" OnSelectedIndexChanged="notificationPlugin_SelectedIndexChanged">
                        <asp:ListItem Value="0" Text="Browser" />
                        <asp:ListItem Value="1" Text="Google Chrome" />
                    </asp:DropDownList></div>
                <div class="form-row"><label>Check-in alert</label><asp:DropDownList ID="checkInAlert" runat="server" /></div>
                <div class="form-row"><label>Overdue alert</label><asp:DropDownList ID="overdueAlert" runat="server" /></div>
                <div class="form-row"><label>Waiting list</label>
                    <asp:DropDownList ID="hideShowWQ" runat="server">
                        <asp:ListItem Value="0" Text="Collapsed" />
                        <asp:ListItem Value="1" Text="Expanded" />
                    </asp:DropDownList></div>
                <div class="form-row"><label>In-service list</label>
                    <asp:DropDownList ID="inServiceList" runat="server">
                        <asp:ListItem Value="1" Text="All requests in service" />
                        <asp:ListItem Value="0" Text="My requests only" />
                    </asp:DropDownList></div>
                <div class="form-row"><label>Update method</label>
                    <asp:DropDownList ID="notificationMethod" runat="server" AutoPostBack="true" OnSelectedIndexChanged="notificationMethod_SelectedIndexChanged">
                        <asp:ListItem Value="0" Text="Push (immediate)" />
                        <asp:ListItem Value="1" Text="Pull (every interval)" />
                    </asp:DropDownList></div>
                <div class="form-row"><label>Pull interval</label><asp:DropDownList ID="pullInterval" runat="server" Enabled="false" /></div>
                <h3>Security question</h3>
                <asp:Label ID="noQuestion" runat="server" Visible="false" Text="No security question has been set." />
                <div class="form-row"><label>Question</label>
                    <asp:DropDownList ID="securityQuestion" runat="server" AutoPostBack="true" OnSelectedIndexChanged="securityQuestion_SelectedIndexChanged">
                        <asp:ListItem Value="" Text="--- select a question ---" />
                        <asp:ListItem Value="What is the name of your first pet?" Text="What is the name of your first pet?" />
                        <asp:ListItem Value="What city were you born in?" Text="What city were you born in?" />
                        <asp:ListItem Value="What is your mother's maiden name?" Text="What is your mother's maiden name?" />
                        <asp:ListItem Value="What was the name of your first school?" Text="What was the name of your first school?" />
                        <asp:ListItem Value="custom" Text="My own question" />
                    </asp:DropDownList>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="securityQuestion" InitialValue="" CssClass="validator" Display="Dynamic" Text="Select a question" /></div>
                <div class="form-row"><label>&nbsp;</label><asp:TextBox ID="customSecurityQuestion" runat="server" Visible="false" Width="300px" />
                    <asp:RequiredFieldValidator ID="valCustomQuestion" runat="server" ControlToValidate="customSecurityQuestion" Visible="false" CssClass="validator" Display="Dynamic" Text="Enter your question" /></div>
                <div class="form-row"><label>Answer</label><asp:TextBox ID="securityAnswer" runat="server" />
                    <asp:Label ID="hiddenAnswer" runat="server" Visible="false" Text="(an answer is on file)" />
                    <asp:RequiredFieldValidator ID="valSecurityAnswer" runat="server" ControlToValidate="securityAnswer" CssClass="validator" Display="Dynamic" Text="Enter an answer" /></div>
                <h3>Password</h3>
                <div class="form-row"><span class="label">Last changed</span><asp:Label ID="pwdChangeDate" runat="server" /></div>
                <div class="form-row"><span class="label">Expires</span><asp:Label ID="pwdExpireDate" runat="server" /></div>
                <div class="form-row"><label>New password</label><asp:TextBox ID="password" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="requirePasswordChange" runat="server" ControlToValidate="password" Enabled="false" CssClass="validator" Display="Dynamic" Text="A new password is required" />
                    <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="password" ValidationExpression=".{4,}" CssClass="validator" Display="Dynamic" Text="At least 4 characters" />
                    <asp:Label ID="lblInvalidPass" runat="server" CssClass="error" Visible="false" Text="The new password must differ from the current one." /></div>
                <div class="form-row"><label>Confirm password</label><asp:TextBox ID="confirmPassword" runat="server" TextMode="Password" />
                    <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="confirmPassword" ControlToCompare="password" CssClass="validator" Display="Dynamic" Text="The passwords do not match" /></div>
                <asp:Button ID="cmdSave" runat="server" Text="Save" OnClick="cmdSave_Click" />
                <asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" OnClick="cmdCancel_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
