<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.KioskLanguage" Title="Kiosk Languages" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Kiosk Languages</h2>
    <asp:UpdatePanel ID="UpdatePanelSet" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Label ID="lblLanguages" runat="server" AssociatedControlID="kioskLanguages" Text="Language set:" />
            <asp:DropDownList ID="kioskLanguages" runat="server" AutoPostBack="true" OnSelectedIndexChanged="kioskLanguages_SelectedIndexChanged" />
            <asp:Button ID="cmdAddOption" runat="server" Text="New Language" CausesValidation="false" OnClick="cmdAddOption_Click" />
        </ContentTemplate>
        <Triggers>
            <asp:AsyncPostBackTrigger ControlID="deleteLanguage" />
        </Triggers>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanelLanguage" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="panel-box">
                <div class="form-row"><asp:Label ID="lbl_setName" runat="server" AssociatedControlID="setName" Text="Name:" /><asp:TextBox ID="setName" runat="server" MaxLength="50" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator24" runat="server" ControlToValidate="setName" ValidationGroup="language" ErrorMessage="Name is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:Label ID="lbl_langStatus" runat="server" AssociatedControlID="langStatus" Text="Status:" />
                    <asp:DropDownList ID="langStatus" runat="server">
                        <asp:ListItem Value="0">Inactive</asp:ListItem>
                        <asp:ListItem Value="1">Active</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><asp:Label ID="lbl_kioskHeader" runat="server" AssociatedControlID="kioskHeader" Text="Header:" /><asp:TextBox ID="kioskHeader" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_kioskTitle" runat="server" AssociatedControlID="kioskTitle" Text="Greeting:" /><asp:TextBox ID="kioskTitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_nameHeader" runat="server" AssociatedControlID="nameHeader" Text="Name screen header:" /><asp:TextBox ID="nameHeader" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_nameSub" runat="server" AssociatedControlID="nameSub" Text="Name screen subtitle:" /><asp:TextBox ID="nameSub" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_customHeader" runat="server" AssociatedControlID="customHeader" Text="Custom fields header:" /><asp:TextBox ID="customHeader" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_customSub" runat="server" AssociatedControlID="customSub" Text="Custom fields subtitle:" /><asp:TextBox ID="customSub" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_serviceHeader" runat="server" AssociatedControlID="serviceHeader" Text="Service screen header:" /><asp:TextBox ID="serviceHeader" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_serviceSub" runat="server" AssociatedControlID="serviceSub" Text="Service screen subtitle:" /><asp:TextBox ID="serviceSub" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_confirmationTitle" runat="server" AssociatedControlID="confirmationTitle" Text="Review title:" /><asp:TextBox ID="confirmationTitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_confirmationSubtitle" runat="server" AssociatedControlID="confirmationSubtitle" Text="Review subtitle:" /><asp:TextBox ID="confirmationSubtitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_completeHeader" runat="server" AssociatedControlID="completeHeader" Text="Complete header:" /><asp:TextBox ID="completeHeader" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_completeSub" runat="server" AssociatedControlID="completeSub" Text="Complete subtitle:" /><asp:TextBox ID="completeSub" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_meetWithTitle" runat="server" AssociatedControlID="meetWithTitle" Text="Meet-with title:" /><asp:TextBox ID="meetWithTitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_meetWithSub" runat="server" AssociatedControlID="meetWithSub" Text="Meet-with subtitle:" /><asp:TextBox ID="meetWithSub" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_apptTitle" runat="server" AssociatedControlID="apptTitle" Text="Appointment title:" /><asp:TextBox ID="apptTitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_apptSubtitle" runat="server" AssociatedControlID="apptSubtitle" Text="Appointment subtitle:" /><asp:TextBox ID="apptSubtitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_apptTimeTitle" runat="server" AssociatedControlID="apptTimeTitle" Text="Appointment time title:" /><asp:TextBox ID="apptTimeTitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_apptTimeSubtitle" runat="server" AssociatedControlID="apptTimeSubtitle" Text="Appointment time subtitle:" /><asp:TextBox ID="apptTimeSubtitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_checkInButton" runat="server" AssociatedControlID="checkInButton" Text="Check-in button:" /><asp:TextBox ID="checkInButton" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_checkInButtonAppt" runat="server" AssociatedControlID="checkInButtonAppt" Text="Appointment check-in button:" /><asp:TextBox ID="checkInButtonAppt" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_continueButton" runat="server" AssociatedControlID="continueButton" Text="Continue button:" /><asp:TextBox ID="continueButton" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_backButton" runat="server" AssociatedControlID="backButton" Text="Back button:" /><asp:TextBox ID="backButton" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_cancelButton" runat="server" AssociatedControlID="cancelButton" Text="Cancel button:" /><asp:TextBox ID="cancelButton" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_confirmCheckIn" runat="server" AssociatedControlID="confirmCheckIn" Text="Confirm check-in button:" /><asp:TextBox ID="confirmCheckIn" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_completeButton" runat="server" AssociatedControlID="completeButton" Text="Completed check-in button:" /><asp:TextBox ID="completeButton" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_internalCustIDLabel" runat="server" AssociatedControlID="internalCustIDLabel" Text="Internal customer ID label:" /><asp:TextBox ID="internalCustIDLabel" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_textNotifyLabel" runat="server" AssociatedControlID="textNotifyLabel" Text="Text notification label:" /><asp:TextBox ID="textNotifyLabel" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_reviewName" runat="server" AssociatedControlID="reviewName" Text="Review: name:" /><asp:TextBox ID="reviewName" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_reviewService" runat="server" AssociatedControlID="reviewService" Text="Review: service:" /><asp:TextBox ID="reviewService" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_confirmMeetLabel" runat="server" AssociatedControlID="confirmMeetLabel" Text="Confirmation: meet with:" /><asp:TextBox ID="confirmMeetLabel" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phFirstName" runat="server" AssociatedControlID="phFirstName" Text="Placeholder: first name:" /><asp:TextBox ID="phFirstName" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phLastName" runat="server" AssociatedControlID="phLastName" Text="Placeholder: last name:" /><asp:TextBox ID="phLastName" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phAccountID" runat="server" AssociatedControlID="phAccountID" Text="Placeholder: account:" /><asp:TextBox ID="phAccountID" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phQueueSelect" runat="server" AssociatedControlID="phQueueSelect" Text="Placeholder: queue:" /><asp:TextBox ID="phQueueSelect" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phServiceSelect" runat="server" AssociatedControlID="phServiceSelect" Text="Placeholder: service:" /><asp:TextBox ID="phServiceSelect" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phOtherService" runat="server" AssociatedControlID="phOtherService" Text="Placeholder: other service:" /><asp:TextBox ID="phOtherService" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phMobileNumber" runat="server" AssociatedControlID="phMobileNumber" Text="Placeholder: mobile number:" /><asp:TextBox ID="phMobileNumber" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_phMobileProvider" runat="server" AssociatedControlID="phMobileProvider" Text="Placeholder: mobile provider:" /><asp:TextBox ID="phMobileProvider" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_disclaimer" runat="server" AssociatedControlID="disclaimer" Text="Disclaimer:" /><asp:TextBox ID="disclaimer" runat="server" Width="360" TextMode="MultiLine" Rows="3" /></div>
                <div class="form-row"><asp:Label ID="lbl_ackDays" runat="server" AssociatedControlID="ackDays" Text="Acknowledge disclaimer:" /><asp:DropDownList ID="ackDays" runat="server" /></div>
                <div class="form-row"><asp:Label ID="lbl_ackMessage" runat="server" AssociatedControlID="ackMessage" Text="Acknowledge message:" /><asp:TextBox ID="ackMessage" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lbl_disclosure" runat="server" AssociatedControlID="disclosure" Text="Disclosure:" /><asp:TextBox ID="disclosure" runat="server" Width="360" TextMode="MultiLine" Rows="3" /></div>
                <asp:Button ID="saveChanges" runat="server" Text="Save" ValidationGroup="language" OnClick="saveChanges_Click" />
                <asp:Button ID="deleteLanguage" runat="server" Text="Delete Language" CausesValidation="false" OnClick="deleteLanguage_Click" />
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
