<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" EnableEventValidation="false" Inherits="ServiceCenter_Web.Appointments" Title="LobbyCentral - Appointments" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <%-- UpdatePanel1 refreshes on every postback (the lists); the forms sit in their own panels inside the modals --%>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Always">
        <ContentTemplate>
            <h2><asp:Label ID="searchTitle" runat="server" Text="Appointments" /></h2>
            <div class="form-row"><label>Request ID</label><asp:TextBox ID="requestID" runat="server" />
                <asp:CompareValidator ID="CompareValidator3" runat="server" ControlToValidate="requestID" Operator="DataTypeCheck" Type="Integer" CssClass="validator" Display="Dynamic" Text="Invalid" /></div>
            <div class="form-row"><label>Location</label><asp:DropDownList ID="lstLocations" runat="server" /></div>
            <div class="form-row"><label>From</label><asp:TextBox ID="startDate" runat="server" CssClass="datepicker" />
                <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="startDate" Operator="DataTypeCheck" Type="Date" CssClass="validator" Display="Dynamic" Text="Invalid date" /></div>
            <div class="form-row"><label>To</label><asp:TextBox ID="endDate" runat="server" CssClass="datepicker" />
                <asp:CompareValidator ID="CompareValidator2" runat="server" ControlToValidate="endDate" Operator="DataTypeCheck" Type="Date" CssClass="validator" Display="Dynamic" Text="Invalid date" /></div>
            <div class="form-row"><label>First name</label><asp:TextBox ID="firstNameSearch" runat="server" /></div>
            <div class="form-row"><label>Last name</label><asp:TextBox ID="lastNameSearch" runat="server" /></div>
            <asp:Button ID="cmdSubmit" runat="server" Text="Search" OnClick="cmdSubmit_Click" />
            <asp:Button ID="newAppointment" runat="server" Text="New Appointment" CausesValidation="false" OnClick="newAppointment_Click" />

            <h3>Awaiting approval</h3>
            <asp:GridView ID="lstPendingAppt" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="20"
                OnRowCommand="lstPendingAppt_RowCommand" OnPageIndexChanging="lstPendingAppt_PageIndexChanging" OnRowDataBound="lstPendingAppt_RowDataBound">
                <Columns>
                    <asp:BoundField DataField="scheduledDate" HeaderText="Date / Time" DataFormatString="{0:MM/dd/yyyy hh:mm tt}" />
                    <asp:BoundField DataField="firstName" HeaderText="First Name" />
                    <asp:BoundField DataField="lastName" HeaderText="Last Name" />
                    <asp:BoundField DataField="locationName" HeaderText="Location" />
                    <asp:BoundField DataField="serviceDescription" HeaderText="Service" />
                    <asp:BoundField DataField="requestedUserName" HeaderText="Requested" />
                    <asp:BoundField HeaderText="Status" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdApprove" Text="Approve" />
                </Columns>
                <EmptyDataTemplate>No appointments awaiting approval.</EmptyDataTemplate>
            </asp:GridView>

            <h3>Appointments</h3>
            <asp:GridView ID="lstAppointments" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="20"
                OnRowCommand="lstAppointments_RowCommand" OnPageIndexChanging="lstAppointments_PageIndexChanging" OnRowDataBound="lstAppointments_RowDataBound">
                <Columns>
                    <asp:BoundField HeaderText="Confirmation" />
                    <asp:BoundField DataField="scheduledDate" HeaderText="Date / Time" DataFormatString="{0:MM/dd/yyyy hh:mm tt}" />
                    <asp:BoundField DataField="firstName" HeaderText="First Name" />
                    <asp:BoundField DataField="lastName" HeaderText="Last Name" />
                    <asp:BoundField DataField="locationName" HeaderText="Location" />
                    <asp:BoundField DataField="serviceDescription" HeaderText="Service" />
                    <asp:BoundField DataField="requestedUserName" HeaderText="Requested" />
                    <asp:BoundField HeaderText="Status" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdView" Text="View" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdUpdate" Text="Edit" />
                </Columns>
                <EmptyDataTemplate>No appointments.</EmptyDataTemplate>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <div id="newRecord" class="modal">
        <asp:UpdatePanel ID="UpdatePanelAppointment" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <h3>Appointment</h3>
                <asp:Panel ID="CustSearchPanel" runat="server" DefaultButton="cmdSearch">
                    <div class="form-row"><asp:Label ID="searchParamLabel" runat="server" /><br />
                        <asp:TextBox ID="searchString" runat="server" Width="300px" />
                        <asp:Button ID="cmdSearch" runat="server" Text="Search" CausesValidation="false" OnClick="cmdSearch_Click" />
                        <asp:LinkButton ID="cmdCancelSearch" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancelSearch_Click" /></div>
                </asp:Panel>
                <asp:Panel ID="PanelCustomerList" runat="server" Visible="false">
                    <asp:GridView ID="lstCustomers" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="customerID" AllowPaging="true" PageSize="10"
                        OnRowCommand="lstCustomers_RowCommand" OnPageIndexChanging="lstCustomers_PageIndexChanging" OnRowDataBound="lstCustomers_RowDataBound" OnRowCreated="lstCustomers_RowCreated">
                        <Columns>
                            <asp:BoundField HeaderText="Name" />
                            <asp:BoundField DataField="phone" HeaderText="Phone" />
                            <asp:BoundField DataField="email" HeaderText="E-mail" />
                        </Columns>
                        <EmptyDataTemplate>No match found.</EmptyDataTemplate>
                    </asp:GridView>
                    <asp:Button ID="cmdNewcustomer" runat="server" CausesValidation="false" OnClick="cmdNewcustomer_Click" />
                </asp:Panel>
                <asp:Panel ID="customerPanel" runat="server" Visible="false">
                    <asp:Panel ID="SelectedCustomerPanel" runat="server" Visible="false">
                        <div class="form-row"><asp:Label ID="lblCustomer" runat="server" CssClass="message" />
                            <asp:LinkButton ID="ChangeCustomer" runat="server" Text="change" CausesValidation="false" Visible="false" OnClick="ChangeCustomer_Click" /></div>
                    </asp:Panel>
                    <asp:Panel ID="newCustomerPanel" runat="server" Visible="false">
                        <div class="form-row"><asp:Label ID="Label2" runat="server" AssociatedControlID="firstName" Text="First name" /><asp:TextBox ID="firstName" runat="server" />
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="firstName" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                        <div class="form-row"><label>Middle name</label><asp:TextBox ID="middleName" runat="server" /></div>
                        <div class="form-row"><asp:Label ID="Label3" runat="server" AssociatedControlID="lastName" Text="Last name" /><asp:TextBox ID="lastName" runat="server" />
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator8" runat="server" ControlToValidate="lastName" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                        <div class="form-row"><asp:Label ID="lblAcctNumNew" runat="server" AssociatedControlID="accountNumber" Text="Account number:" /><asp:TextBox ID="accountNumber" runat="server" /></div>
                        <div class="form-row"><asp:Label ID="lblInternalCustIDNew" runat="server" AssociatedControlID="internalCustomerIDNew" />
                            <asp:Label ID="lblReqInternalCust" runat="server" CssClass="validator" Text="*" Visible="false" />
                            <asp:TextBox ID="internalCustomerIDNew" runat="server" />
                            <asp:RequiredFieldValidator ID="requireInternalCustID" runat="server" ControlToValidate="internalCustomerIDNew" ValidationGroup="valRequest" Enabled="false" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    </asp:Panel>
                </asp:Panel>
                <asp:Panel ID="RequestEntryPanel" runat="server">
                    <div class="form-row"><asp:Label ID="reqMobilePhoneLabel" runat="server" AssociatedControlID="contactPhone" Text="Phone" /><asp:TextBox ID="contactPhone" runat="server" />
                        <asp:RequiredFieldValidator ID="requireMobilePhone" runat="server" ControlToValidate="contactPhone" ValidationGroup="valRequest" Enabled="false" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    <div class="form-row"><asp:Label ID="reqEmailLabel" runat="server" AssociatedControlID="email" Text="E-mail" /><asp:TextBox ID="email" runat="server" />
                        <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="email" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic"
                            ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" Text="Invalid e-mail address" />
                        <asp:RequiredFieldValidator ID="requireEmail" runat="server" ControlToValidate="email" ValidationGroup="valRequest" Enabled="false" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    <div class="form-row"><asp:Label ID="Label6" runat="server" AssociatedControlID="scheduledLocation" Text="Location" />
                        <asp:DropDownList ID="scheduledLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="scheduledLocation_SelectedIndexChanged" /></div>
                    <div class="form-row"><asp:Label ID="queueTitle" runat="server" Text="" /><asp:Label ID="Label4" runat="server" AssociatedControlID="lstQueue" Text="Queue" />
                        <asp:DropDownList ID="lstQueue" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstQueue_SelectedIndexChanged" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="lstQueue" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    <div class="form-row"><asp:Label ID="Label5" runat="server" AssociatedControlID="lstService" Text="Service" />
                        <asp:DropDownList ID="lstService" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstService_SelectedIndexChanged" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="lstService" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    <asp:Panel ID="OtherServicePanel" runat="server" Visible="false">
                        <div class="form-row"><label>Other service</label><asp:TextBox ID="otherService" runat="server" />
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="otherService" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    </asp:Panel>
                    <div class="form-row"><label>Employee</label>
                        <asp:DropDownList ID="requestedUser" runat="server" AutoPostBack="true" OnSelectedIndexChanged="requestedUser_SelectedIndexChanged" />
                        <asp:CheckBox ID="showAllApptUsers" runat="server" Text="show all users" AutoPostBack="true" OnCheckedChanged="showAllApptUsers_CheckedChanged" /></div>
                    <div class="form-row"><asp:Label ID="Label8" runat="server" AssociatedControlID="dateScheduled" Text="Date" />
                        <asp:TextBox ID="dateScheduled" runat="server" CssClass="datepicker" AutoPostBack="true" OnTextChanged="dateScheduled_TextChanged" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator10" runat="server" ControlToValidate="dateScheduled" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" />
                        <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="dateScheduled" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic"
                            ValidationExpression="^\d{1,2}/\d{1,2}/\d{4}$" Text="Invalid date" /></div>
                    <div class="form-row"><asp:Label ID="Label7" runat="server" AssociatedControlID="timeScheduledDD" Text="Time" />
                        <asp:DropDownList ID="timeScheduledDD" runat="server" />
                        <asp:RequiredFieldValidator ID="requireTime" runat="server" ControlToValidate="timeScheduledDD" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    <div class="form-row"><label>Comments</label><asp:TextBox ID="notes" runat="server" TextMode="MultiLine" Rows="3" Width="300px" /></div>
                    <asp:UpdatePanel ID="UpdatePanelCustomFields" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <asp:Table ID="tblCustomFields" runat="server" />
                        </ContentTemplate>
                    </asp:UpdatePanel>
                    <div class="form-row"><asp:Label ID="lblReferral" runat="server" AssociatedControlID="referredBy" Text="Referred by" />
                        <asp:DropDownList ID="referredBy" runat="server" />
                        <asp:LinkButton ID="referredByMe" runat="server" Text="me" CausesValidation="false" OnClick="referredByMe_Click" /></div>
                    <div class="form-row"><asp:Label ID="lblSpecialNeeds" runat="server" Text="Special needs" />
                        <asp:CheckBoxList ID="lstSpecialNeeds" runat="server" RepeatLayout="Flow" /></div>
                    <div class="form-row"><asp:CheckBox ID="sendSMS" runat="server" Text="Notify by text message" AutoPostBack="true" OnCheckedChanged="sendSMS_CheckedChanged" /></div>
                    <asp:Panel ID="smsPanel" runat="server" Visible="false">
                        <div class="form-row"><label>Mobile number</label><asp:TextBox ID="mobileNumber" runat="server" />
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator17" runat="server" ControlToValidate="mobileNumber" ValidationGroup="valRequest" CssClass="validator" Display="Dynamic" Text="Required" /></div>
                    </asp:Panel>
                    <asp:Label ID="Label1" runat="server" />
                    <div class="form-row">
                        <asp:Button ID="saveAppt" runat="server" Text="Save" ValidationGroup="valRequest" OnClick="saveAppt_Click" />
                        <asp:LinkButton ID="lnkDeleteTicket" runat="server" Text="Cancel appointment" CausesValidation="false" Visible="false"
                            OnClientClick="return confirm('Cancel this appointment?');" OnClick="lnkDeleteTicket_Click" />
                        <asp:LinkButton ID="cmdCancel" runat="server" Text="Close" CausesValidation="false" OnClick="cmdCancel_Click" />
                    </div>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="mod_view" class="modal">
        <asp:UpdatePanel ID="UpdatePanelViewRequest" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <h3>Appointment <asp:Label ID="mod_view_requestID" runat="server" /></h3>
                <div class="form-row"><span class="label">Date / Time</span><asp:Label ID="mod_view_timeIn" runat="server" /></div>
                <div class="form-row"><span class="label">Confirmation</span><asp:Label ID="mod_view_confcode" runat="server" /></div>
                <div class="form-row"><span class="label">Name</span><asp:Label ID="mod_view_name" runat="server" /></div>
                <div class="form-row"><asp:Label ID="mod_view_accountID_label" runat="server" CssClass="label" /><asp:Label ID="mod_view_accountID" runat="server" /></div>
                <div class="form-row"><span class="label">E-mail</span><asp:Label ID="mod_view_email" runat="server" /></div>
                <div class="form-row"><span class="label">Phone</span><asp:Label ID="mod_view_phone" runat="server" /></div>
                <div class="form-row"><span class="label">Service</span><asp:Label ID="mod_view_service" runat="server" /></div>
                <div class="form-row"><span class="label">Requested</span><asp:Label ID="mod_view_requested" runat="server" /></div>
                <div class="form-row"><span class="label">Comments</span><asp:Label ID="mod_view_comments" runat="server" /></div>
                <div class="form-row"><span class="label">Source</span><asp:Label ID="mod_view_source" runat="server" /></div>
                <asp:Table ID="mod_view_custom_fields" runat="server" />
                <asp:Button ID="close_mod_view" runat="server" Text="Close" CausesValidation="false" OnClientClick="closeModal('#mod_view'); return false;" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
