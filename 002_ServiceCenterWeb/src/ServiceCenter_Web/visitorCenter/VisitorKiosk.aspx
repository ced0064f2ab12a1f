<%@ Page Language="C#" AutoEventWireup="true" Inherits="ServiceCenter_Web.visitorCenter.VisitorKiosk" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1" />
    <title>Visitor Sign In</title>
    <link rel="stylesheet" href="/css/site.css" />
    <script src="/scripts/lib/jquery.min.js"></script>
    <script src="/scripts/site.js"></script>
    <asp:PlaceHolder ID="CSS" runat="server"></asp:PlaceHolder>
    <script type="text/javascript">
        // Client functions the kiosk's code-behind calls through RunJQueryScript.
        function openLocation() { showModal('#kiosk-location'); }
        function closeLocation() { closeModal('#kiosk-location'); }
        // the picture step: the visitor confirms, then the check-in (doCheckIn) runs with the picture taken
        function showCamera() { showModal('#kiosk-camera'); }
    </script>
</head>
<body class="kiosk">
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="true" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Panel ID="NamePanel" runat="server" CssClass="panel-box">
                    <asp:UpdatePanel ID="UpdatePanelCheckIn" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <h1><asp:Label ID="greeting" runat="server"></asp:Label></h1>
                            <h3><asp:Label ID="subtitle" runat="server"></asp:Label></h3>
                            <div class="form-row"><span class="label">First name:</span> <asp:TextBox ID="firstName" runat="server" MaxLength="100"></asp:TextBox>
                                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="firstName" ErrorMessage="Please enter your first name" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator></div>
                            <div class="form-row"><span class="label">Last name:</span> <asp:TextBox ID="lastName" runat="server" MaxLength="100"></asp:TextBox>
                                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="lastName" ErrorMessage="Please enter your last name" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator></div>
                            <div class="form-row"><span class="label">Company:</span> <asp:TextBox ID="company" runat="server" MaxLength="200"></asp:TextBox>
                                <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="company" ErrorMessage="Please enter your company" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator></div>
                            <div class="form-row"><span class="label">Here to see:</span>
                                <asp:DropDownList ID="meetingWith" runat="server"></asp:DropDownList>
                                <asp:TextBox ID="meetingWithFF" runat="server" Visible="false" MaxLength="100"></asp:TextBox>
                                <asp:RequiredFieldValidator ID="requireMeetingWith" runat="server" ControlToValidate="meetingWith" ErrorMessage="Whom are you here to see?" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator></div>
                            <div class="form-row"><span class="label">Reason for visit:</span> <asp:TextBox ID="visitReason" runat="server" MaxLength="500"></asp:TextBox>
                                <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="visitReason" ErrorMessage="Please enter the reason for your visit" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator></div>
                            <div class="form-row">
                                <asp:Button ID="cmdCancel" runat="server" Text="Clear" OnClick="cmdCancel_Click" CausesValidation="false" />
                                <asp:Button ID="cmdSubmit" runat="server" Text="Sign In" OnClick="cmdSubmit_Click" />
                            </div>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>

        <div id="kiosk-camera" class="modal" style="display:none">
            <h3>Smile for your badge picture</h3>
            <asp:Button ID="doCheckIn" runat="server" Text="Sign In" OnClick="doCheckIn_Click" CausesValidation="false" OnClientClick="closeModal('#kiosk-camera');" />
        </div>

        <div id="kiosk-location" class="modal" style="display:none">
            <h3>Where is this kiosk?</h3>
            <asp:UpdatePanel ID="UpdatePanelLocation" runat="server">
                <ContentTemplate>
                    <div class="form-row"><span class="label">Location:</span> <asp:DropDownList ID="lstLocations" runat="server"></asp:DropDownList></div>
                    <asp:Button ID="selectLocation" runat="server" Text="Continue" OnClick="selectLocation_Click" CausesValidation="false" />
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
    </form>
</body>
</html>
