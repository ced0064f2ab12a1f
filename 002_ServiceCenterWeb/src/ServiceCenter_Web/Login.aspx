<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.Login" Title="LobbyCentral - Log in" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>Log in</h2>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Label ID="cmIsOn" runat="server" CssClass="error" Visible="false" Text="Compatibility view is on: turn it off for this site." />
                <asp:Label ID="notOptimumBrowser" runat="server" CssClass="error" Visible="false" />
                <asp:Panel ID="messagePanel" runat="server" Visible="false">
                    <asp:Label ID="lblMsg" runat="server" CssClass="message" />
                </asp:Panel>
                <asp:Panel ID="evalPanel" runat="server" Visible="false">
                    <p><asp:Label ID="lblEval" runat="server" /></p>
                    <asp:UpdatePanel ID="UpdatPanelRenewal" runat="server">
                        <ContentTemplate>
                            <asp:Label ID="lblExpireMessage" runat="server" /> <asp:Label ID="lblExpireDate" runat="server" />
                            <div class="form-row"><label>New license key</label><asp:TextBox ID="serialNumber" runat="server" /></div>
                            <asp:Button ID="cmdSubmitLicense" runat="server" Text="Save license" OnClick="cmdSubmitLicense_Click" CausesValidation="false" />
                        </ContentTemplate>
                    </asp:UpdatePanel>
                </asp:Panel>
                <asp:Panel ID="loginPanel" runat="server" DefaultButton="cmdSubmit">
                    <div class="form-row"><label>Username</label><asp:TextBox ID="login_username" runat="server" /></div>
                    <div class="form-row"><label>Password</label><asp:TextBox ID="login_password" runat="server" TextMode="Password" /></div>
                    <div class="form-row"><label>Location</label><asp:DropDownList ID="lstLocations" runat="server" /></div>
                    <div class="form-row">
                        <asp:Button ID="cmdSubmit" runat="server" Text="Log in" OnClick="cmdSubmit_Click" CausesValidation="false" OnClientClick="blockUI();" />
                        <asp:HyperLink ID="lnkOneClick" runat="server" NavigateUrl="~/Default.aspx" Visible="false" Text="Log in with my Windows account" />
                    </div>
                    <asp:Panel ID="ResetPasswordPanel" runat="server">
                        <a href="#" onclick="showModal('#reset-account'); return false;">Forgot your password?</a>
                    </asp:Panel>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
        <p>
            <asp:HyperLink ID="HyperLink2" runat="server" NavigateUrl="~/LoginHelp.aspx" Text="Login help" />
            | <asp:HyperLink ID="HyperLink3" runat="server" NavigateUrl="~/License.aspx" Text="License" />
            | <asp:HyperLink ID="HyperLink4" runat="server" NavigateUrl="~/progs/Install.aspx" Text="Install" />
            | <asp:HyperLink ID="HyperLink5" runat="server" NavigateUrl="~/Default.aspx" Text="Home" />
            <a id="mnuReporting" runat="server" href="~/reports/" visible="false">Reporting</a>
        </p>
    </div>

    <div id="location" class="modal">
        <h3>Select your location</h3>
        <asp:UpdatePanel ID="UpdatePanelLocation" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><label>Location</label><asp:DropDownList ID="lstLocationDialog" runat="server" /></div>
                <asp:Button ID="cmdSelect" runat="server" Text="Continue" OnClick="cmdSelect_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="reset-account" class="modal">
        <h3>Reset your password</h3>
        <asp:Panel ID="ResetPanel" runat="server" DefaultButton="cmdContinue">
            <asp:UpdatePanel ID="UpdateResetPassword" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div class="form-row"><label>Username</label><asp:TextBox ID="resetUsername" runat="server" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="resetUsername" ValidationGroup="reset" CssClass="validator" Display="Dynamic" Text="Enter your username" />
                    </div>
                    <asp:Label ID="lblInvalidEmail" runat="server" CssClass="error" Visible="false" Text="This username is not known." />
                    <div class="form-row">
                        <asp:Button ID="cmdContinue" runat="server" Text="Continue" OnClick="cmdContinue_Click" ValidationGroup="reset" />
                        <asp:Button ID="cmdCancel" runat="server" Text="Cancel" OnClick="cmdCancel_Click" CausesValidation="false" />
                    </div>
                </ContentTemplate>
            </asp:UpdatePanel>
        </asp:Panel>
    </div>

    <div id="security-question" class="modal">
        <h3>Security question</h3>
        <asp:Panel ID="PanelSecurityChallenge" runat="server" DefaultButton="cmdAnswerQuestion">
            <asp:UpdatePanel ID="UpdatePanelSecurity" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <p><asp:Label ID="securityQuestion" runat="server" /></p>
                    <div class="form-row"><label>Answer</label><asp:TextBox ID="securityAnswer" runat="server" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="securityAnswer" ValidationGroup="security" CssClass="validator" Display="Dynamic" Text="Enter your answer" />
                    </div>
                    <asp:Label ID="lblInvalidAnswer" runat="server" CssClass="error" Visible="false" Text="Invalid answer. Please try again." />
                    <div class="form-row"><label>New password</label><asp:TextBox ID="newPassword" runat="server" TextMode="Password" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="newPassword" ValidationGroup="security" CssClass="validator" Display="Dynamic" Text="Enter a new password" />
                        <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="newPassword" ValidationGroup="security" CssClass="validator" Display="Dynamic" ValidationExpression=".{4,}" Text="At least 4 characters" />
                    </div>
                    <div class="form-row"><label>Confirm password</label><asp:TextBox ID="confirmNewPassword" runat="server" TextMode="Password" />
                        <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="confirmNewPassword" ControlToCompare="newPassword" ValidationGroup="security" CssClass="validator" Display="Dynamic" Text="The passwords do not match" />
                    </div>
                    <div class="form-row">
                        <asp:Button ID="cmdAnswerQuestion" runat="server" Text="Change password" OnClick="cmdAnswerQuestion_Click" ValidationGroup="security" />
                        <asp:Button ID="cmdCancelPass" runat="server" Text="Cancel" OnClick="cmdCancelPass_Click" CausesValidation="false" />
                    </div>
                </ContentTemplate>
            </asp:UpdatePanel>
        </asp:Panel>
    </div>
</asp:Content>
