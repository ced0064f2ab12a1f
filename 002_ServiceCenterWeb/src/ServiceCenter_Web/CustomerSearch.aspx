<%@ Page Title="Customer Search" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.CustomerSearch" %>

<asp:Content ID="HeadContent" ContentPlaceHolderID="head" runat="server">
    <script type="text/javascript">
        // Client functions the code-behind calls through RunJQueryScript and the grids' links.
        function showTab(modal, index) {
            $(modal).find('.tab-page').hide().eq(index).show();
            $(modal).find('.tab-link').removeClass('active').eq(index).addClass('active');
            return false;
        }
        function resetTabHome() { showTab('#Customer', 0); }
        function openCustomer(name) { $('#customerName').text(name); resetTabHome(); showModal('#Customer'); }
        function BlockPage() { blockUI(); }
    </script>
</asp:Content>

<asp:Content ID="MainContent" ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2><asp:Label ID="searchTitle" runat="server" /></h2>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><label>Name, number, phone or e-mail</label>
                    <asp:TextBox ID="searchString" runat="server" />
                    <asp:Button ID="cmdSubmit" runat="server" Text="Search" OnClick="cmdSubmit_Click" CausesValidation="false" />
                    <asp:LinkButton ID="lnkCancel" runat="server" Text="Back to the lobby" OnClick="lnkCancel_Click" CausesValidation="false" /></div>
                <asp:Panel ID="searchResults" runat="server" Visible="false">
                    <asp:GridView ID="lstResults" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="customerID"
                        AllowPaging="true" PageSize="20" EmptyDataText="No match found"
                        OnRowCommand="lstResults_RowCommand" OnRowDataBound="lstResults_RowDataBound" OnPageIndexChanging="lstResults_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="customerID" HeaderText="ID" />
                            <asp:BoundField DataField="internalCustomerID" HeaderText="Number" />
                            <asp:BoundField DataField="lastName" HeaderText="Name" />
                            <asp:BoundField DataField="extData" HeaderText="Note" />
                            <asp:ButtonField CommandName="openCustomer" Text="Open" />
                        </Columns>
                    </asp:GridView>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="Customer" class="modal" style="display:none">
        <h3 id="customerName"></h3>
        <div class="tabs">
            <a href="#" class="tab-link" onclick="return showTab('#Customer', 0);">Profile</a> |
            <a href="#" class="tab-link" onclick="return showTab('#Customer', 1);">History</a> |
            <a href="#" class="tab-link" onclick="return showTab('#Customer', 2);">Accounts</a> |
            <a href="#" class="tab-link" onclick="return showTab('#Customer', 3);">Comments</a> |
            <a href="#" class="tab-link" onclick="return showTab('#Customer', 4);">Custom fields</a>
        </div>
        <div class="tab-page">
            <asp:UpdatePanel ID="UpdatePanelProps" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div class="form-row"><span class="label">ID</span><asp:Label ID="customerID" runat="server" /></div>
                    <div class="form-row"><label>Status</label><asp:DropDownList ID="status" runat="server" /></div>
                    <div class="form-row"><asp:Label ID="lblInternalCustomerID" runat="server" CssClass="label" />
                        <asp:TextBox ID="internalCustomerID" runat="server" />
                        <asp:Label ID="lblReqInternalCust" runat="server" CssClass="validator" Text="*" />
                        <asp:RequiredFieldValidator ID="requireInternalCustID" runat="server" ControlToValidate="internalCustomerID" ValidationGroup="valRequest"
                            CssClass="validator" Display="Dynamic" Text="Required" Enabled="false" /></div>
                    <div class="form-row"><label>First name</label><asp:TextBox ID="firstName" runat="server" /></div>
                    <div class="form-row"><asp:Label ID="lblMiddle" runat="server" CssClass="label" Text="Middle name" /><asp:TextBox ID="middle" runat="server" /></div>
                    <div class="form-row"><label>Last name</label><asp:TextBox ID="lastName" runat="server" /></div>
                    <div class="form-row"><asp:Label ID="lblDOB" runat="server" CssClass="label" Text="Date of birth" /><asp:TextBox ID="dob" runat="server" />
                        <asp:Label ID="dobTip" runat="server" Text="mm/dd/yyyy" /></div>
                    <div class="form-row"><asp:Label ID="lblSSN" runat="server" CssClass="label" Text="Social security number" /><asp:TextBox ID="ssn" runat="server" />
                        <asp:RegularExpressionValidator ID="valSSN" runat="server" ControlToValidate="ssn" ValidationGroup="valRequest" ValidationExpression="\d{3}-?\d{2}-?\d{4}"
                            CssClass="validator" Display="Dynamic" Text="Invalid" />
                        <asp:Label ID="ssnTip" runat="server" Text="123-45-6789" /></div>
                    <div class="form-row"><asp:Label ID="lblAddress" runat="server" CssClass="label" Text="Address" /><asp:TextBox ID="address" runat="server" /></div>
                    <div class="form-row"><asp:Label ID="lblCity" runat="server" CssClass="label" Text="City" /><asp:TextBox ID="city" runat="server" /></div>
                    <div class="form-row"><asp:Label ID="lblState" runat="server" CssClass="label" Text="State" /><asp:TextBox ID="state" runat="server" /></div>
                    <div class="form-row"><asp:Label ID="lblZip" runat="server" CssClass="label" Text="Zip" /><asp:TextBox ID="zip" runat="server" /></div>
                    <div class="form-row"><asp:Label ID="lblMobile" runat="server" CssClass="label" Text="Mobile phone" />
                        <asp:TextBox ID="mobilePhone" runat="server" AutoPostBack="true" OnTextChanged="mobilePhone_TextChanged" />
                        <asp:RegularExpressionValidator ID="valMobile" runat="server" ControlToValidate="mobilePhone" ValidationGroup="valRequest"
                            ValidationExpression="((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}" CssClass="validator" Display="Dynamic" Text="Invalid" />
                        <asp:Label ID="mobileTip" runat="server" Text="555-555-5555" /></div>
                    <div class="form-row"><label>Mobile provider</label><asp:DropDownList ID="lstMobileProvider" runat="server" />
                        <asp:RequiredFieldValidator ID="valProvider" runat="server" ControlToValidate="lstMobileProvider" InitialValue="" ValidationGroup="valRequest"
                            CssClass="validator" Display="Dynamic" Text="Select the mobile provider" Enabled="false" /></div>
                    <div class="form-row"><asp:Label ID="lblPhone" runat="server" CssClass="label" Text="Phone" /><asp:TextBox ID="phone" runat="server" />
                        <asp:RegularExpressionValidator ID="valPhone" runat="server" ControlToValidate="phone" ValidationGroup="valRequest"
                            ValidationExpression="((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}" CssClass="validator" Display="Dynamic" Text="Invalid" />
                        <asp:Label ID="phoneTip" runat="server" Text="555-555-5555" /></div>
                    <div class="form-row"><asp:Label ID="lblEmail" runat="server" CssClass="label" Text="E-mail" /><asp:TextBox ID="email" runat="server" />
                        <asp:RegularExpressionValidator ID="valEmail" runat="server" ControlToValidate="email" ValidationGroup="valRequest"
                            ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" CssClass="validator" Display="Dynamic" Text="Invalid" /></div>
                    <div class="form-row"><asp:Label ID="lblScanID" runat="server" CssClass="label" Text="Scan ID" /><asp:TextBox ID="scanID" runat="server" /></div>
                    <div class="form-row"><label>Note</label><asp:TextBox ID="comment" runat="server" Width="300px" /></div>
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
        <div class="tab-page">
            <asp:UpdatePanel ID="UpdatePanelHistory" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <asp:GridView ID="lstHistory" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID"
                        AllowPaging="true" PageSize="10" EmptyDataText="No requests"
                        OnRowCommand="lstHistory_RowCommand" OnRowDataBound="lstHistory_RowDataBound" OnPageIndexChanging="lstHistory_PageIndexChanging">
                        <Columns>
                            <asp:ButtonField CommandName="viewRequest" DataTextField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="timeIn" HeaderText="Date" DataFormatString="{0:d}" />
                            <asp:BoundField DataField="queueName" HeaderText="Queue" />
                            <asp:BoundField DataField="serviceName" HeaderText="Service" />
                        </Columns>
                    </asp:GridView>
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
        <div class="tab-page">
            <asp:UpdatePanel ID="UpdatePanelAccount" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <asp:GridView ID="lstAccounts" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="accountID"
                        AllowPaging="true" PageSize="10" EmptyDataText="No accounts"
                        OnRowCommand="lstAccounts_RowCommand" OnRowDataBound="lstAccounts_RowDataBound" OnPageIndexChanging="lstAccounts_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="accountNumber" HeaderText="Account" />
                            <asp:ButtonField CommandName="modifyAccount" Text="Edit" />
                            <asp:ButtonField CommandName="deleteAccount" Text="Remove" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="cmdNewAccount" runat="server" Text="Add account" OnClick="cmdNewAccount_Click" CausesValidation="false" />
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
        <div class="tab-page">
            <asp:UpdatePanel ID="UpdatePanelComments" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <asp:GridView ID="lstCommentHist" runat="server" CssClass="grid" AutoGenerateColumns="false"
                        AllowPaging="true" PageSize="10" EmptyDataText="No comments"
                        OnRowDataBound="lstComments_RowDataBound" OnPageIndexChanging="lstComments_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="timeIn" HeaderText="Date" DataFormatString="{0:d}" />
                            <asp:BoundField DataField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="closingComments" HeaderText="Comments" />
                        </Columns>
                    </asp:GridView>
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
        <div class="tab-page">
            <asp:UpdatePanel ID="UpdatePanelCF" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <asp:Table ID="tblCustomFields" runat="server" />
                    <asp:Label ID="noCF" runat="server" Text="No custom fields" Visible="false" />
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
        <asp:UpdatePanel ID="UpdatePanelCustomerButtons" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row">
                    <asp:Button ID="cmdSave" runat="server" Text="Save" OnClick="cmdSave_Click" ValidationGroup="valRequest" />
                    <asp:Button ID="cmdDelete" runat="server" Text="Delete" OnClick="cmdDelete_Click" CausesValidation="false" OnClientClick="return confirm(this.title);" />
                    <asp:Button ID="cmdCancel" runat="server" Text="Close" OnClick="cmdCancel_Click" CausesValidation="false" />
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="requestRecord" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelRequestRecord" runat="server">
            <ContentTemplate>
                <h3>Request <asp:Label ID="reqID" runat="server" /></h3>
                <div class="form-row"><span class="label">Customer</span><asp:Label ID="name" runat="server" /></div>
                <div class="form-row"><span class="label">Date</span><asp:Label ID="requestDate" runat="server" /></div>
                <div class="form-row"><span class="label">Time in</span><asp:Label ID="timeIn" runat="server" /></div>
                <div class="form-row"><span class="label">Queue</span><asp:Label ID="serviceQueue" runat="server" /></div>
                <div class="form-row"><span class="label">Services</span><asp:Label ID="services" runat="server" /></div>
                <div class="form-row"><span class="label">Time seen</span><asp:Label ID="timeSeen" runat="server" /></div>
                <div class="form-row"><span class="label">Time out</span><asp:Label ID="timeOut" runat="server" /></div>
                <div class="form-row"><span class="label">Served by</span><asp:Label ID="completedBy" runat="server" /></div>
                <div class="form-row"><span class="label">Status</span><asp:Label ID="requestStatus" runat="server" /></div>
                <div class="form-row"><span class="label">Comments</span><asp:Label ID="comments" runat="server" /></div>
                <asp:Button ID="cmdClose" runat="server" Text="Close" OnClick="cmdClose_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="accountRecord" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelAccountRec" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <h3>Account</h3>
                <div class="form-row"><label>Account number</label><asp:TextBox ID="accountNumber" runat="server" /></div>
                <div class="form-row"><label>Account type</label><asp:DropDownList ID="accountType" runat="server" /></div>
                <asp:Button ID="cmdSaveAccount" runat="server" Text="Save" OnClick="cmdSaveAccount_Click" ValidationGroup="valAccount" />
                <asp:Button ID="cmdCancelAcct" runat="server" Text="Cancel" OnClick="cmdCancelAcct_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
