<%@ Page Title="Visitor Center" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" EnableEventValidation="false" Inherits="ServiceCenter_Web.VisitorCenter" %>

<asp:Content ID="HeadContent" ContentPlaceHolderID="head" runat="server">
    <script type="text/javascript">
        // Client functions the visitor center's code-behind calls through RunJQueryScript.
        if (window.jQuery && !$.blockUI) { $.blockUI = blockUI; $.unblockUI = unblockUI; }
        function showBadgePrint() { showModal('#visitor-badge'); }
        function closeBadgePrint() { closeModal('#visitor-badge'); }
        // fills the badge with the visit and prints it (labelFile: the label layout chosen, from visitorCenter/labels)
        function printBadge(company, attendingTo, time, labelFile, name, image) {
            var $b = $('#badge');
            $b.find('.badge-name').text(name);
            $b.find('.badge-company').text(company);
            $b.find('.badge-host').text(attendingTo);
            $b.find('.badge-time').text(time);
            $b.attr('data-label', labelFile);
            closeBadgePrint();
            $b.show();
            window.print();
            $b.hide();
        }
        // queue notifications (site.js raises them as document events): refresh the lists
        $(document).on('lc:queueUpdate lc:appointmentCheckIn', function () {
            setTimeout(function () { $('[id$=RefreshIt]').click(); }, 300);
        });
    </script>
</asp:Content>

<asp:Content ID="MainContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Visitor Center</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Button ID="addVisitor" runat="server" Text="Sign In a Visitor" OnClick="addVisitor_Click" CausesValidation="false" />
            <div style="display:none">
                <asp:Button ID="RefreshIt" runat="server" OnClick="RefreshIt_Click" CausesValidation="false" />
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:UpdatePanel ID="UpdatePanelAlert" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Panel ID="flaggedCustomerAlert" runat="server" Visible="false" CssClass="error">
                A visitor matches a restricted access record. Click the flag next to the name for the instructions.
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>

    <h3>Visitors Signed In</h3>
    <asp:UpdatePanel ID="UpdatePanelRequests" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:HiddenField ID="lstPendingPageIndex" runat="server" Value="0" />
            <asp:GridView ID="lstPending" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID" GridLines="None" CssClass="grid"
                OnRowCreated="lstPending_RowCreated" OnRowDataBound="lstPending_RowDataBound" OnRowCommand="lstPending_RowCommand"
                EmptyDataText="No visitors are signed in">
                <Columns>
                    <asp:TemplateField>
                        <ItemTemplate>
                            <asp:ImageButton ID="cmdView" runat="server" CommandName="cmdViewRequest" ImageUrl="~/images/visitor.gif" AlternateText="view" ToolTip="View" />
                            <asp:ImageButton ID="cmdFlag" runat="server" CommandName="viewFlagRecord" ImageUrl="~/images/visitor.gif" AlternateText="flagged" ToolTip="Restricted access record" CssClass="flag" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="lastName" HeaderText="Visitor" />
                    <asp:BoundField DataField="companyName" HeaderText="Company" />
                    <asp:BoundField DataField="timeIn" HeaderText="Signed In" DataFormatString="{0:t}" />
                    <asp:BoundField DataField="requestedUserName" HeaderText="Here to See" />
                    <asp:BoundField DataField="queueName" HeaderText="Queue" />
                    <asp:BoundField DataField="serviceName" HeaderText="Reason" />
                    <asp:ButtonField CommandName="signOutRequest" Text="sign out" CausesValidation="false" />
                    <asp:ButtonField CommandName="printBadge" Text="badge" CausesValidation="false" />
                    <asp:ButtonField CommandName="deleteRequest" Text="delete" CausesValidation="false" />
                </Columns>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <h3>Previous Visitors Today</h3>
    <asp:UpdatePanel ID="UpdatePanel2" runat="server">
        <ContentTemplate>
            <asp:GridView ID="lstPreviousVisitors" runat="server" AutoGenerateColumns="false" GridLines="None" CssClass="grid"
                OnRowDataBound="lstPreviousVisitors_RowDataBound" EmptyDataText="No visitors have signed out today">
                <Columns>
                    <asp:BoundField DataField="lastName" HeaderText="Visitor" />
                    <asp:BoundField DataField="timeIn" HeaderText="Signed In" DataFormatString="{0:t}" />
                    <asp:BoundField DataField="serviceName" HeaderText="Reason" />
                </Columns>
            </asp:GridView>
            <asp:Button ID="Button2" runat="server" Text="Refresh" OnClick="RefreshIt_Click" CausesValidation="false" />
        </ContentTemplate>
    </asp:UpdatePanel>

    <%-- sign a visitor in --%>
    <div id="visitor" class="modal" style="display:none">
        <h3 class="modal-title">Sign In a Visitor</h3>
        <asp:UpdatePanel ID="UpdatePanelVisitor" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:HiddenField ID="selCustomerID" runat="server" />
                <asp:Panel ID="CustSearchPanel" runat="server" DefaultButton="cmdSearch">
                    Visitor's name: <asp:TextBox ID="searchString" runat="server"></asp:TextBox>
                    <asp:Button ID="cmdSearch" runat="server" Text="Search" OnClick="cmdSearch_Click" CausesValidation="false" OnClientClick="$.blockUI()" />
                    <asp:LinkButton ID="cmdCancelSearch" runat="server" OnClick="cmdCancelSearch_Click" CausesValidation="false">cancel</asp:LinkButton>
                    <asp:Panel ID="PanelCustomerList" runat="server" Visible="false">
                        <asp:GridView ID="lstCustomers" runat="server" AutoGenerateColumns="false" DataKeyNames="customerID" AllowPaging="true" PageSize="10" GridLines="None" CssClass="grid"
                            OnRowCreated="lstCustomers_RowCreated" OnRowCommand="lstCustomers_RowCommand" OnRowDataBound="lstCustomers_RowDataBound"
                            OnPageIndexChanging="lstCustomers_PageIndexChanging" EmptyDataText="No match found">
                            <Columns>
                                <asp:BoundField DataField="lastName" HeaderText="Name" />
                                <asp:BoundField DataField="companyName" HeaderText="Company" />
                                <asp:BoundField DataField="extData" HeaderText="Note" />
                            </Columns>
                        </asp:GridView>
                        <asp:Button ID="cmdNewcustomer" runat="server" Text="New Visitor" OnClick="cmdNewcustomer_Click" CausesValidation="false" />
                    </asp:Panel>
                </asp:Panel>

                <asp:Panel ID="customerPanel" runat="server" Visible="false">
                    <asp:Panel ID="newCustomerPanel" runat="server" Visible="false">
                        <div class="form-row"><asp:Label ID="Label2" runat="server" CssClass="label" Text="First name:"></asp:Label>
                            <asp:TextBox ID="firstName" runat="server" MaxLength="100"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="firstName" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator></div>
                        <div class="form-row"><asp:Label ID="Label3" runat="server" CssClass="label" Text="Last name:"></asp:Label>
                            <asp:TextBox ID="lastName" runat="server" MaxLength="100"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator8" runat="server" ControlToValidate="lastName" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator></div>
                        <div class="form-row"><span class="label">Company:</span> <asp:TextBox ID="companyName" runat="server" MaxLength="200"></asp:TextBox></div>
                    </asp:Panel>
                    <asp:Panel ID="ExistingCustomer" runat="server" Visible="false">
                        <div class="form-row"><span class="label">Visitor:</span> <asp:Label ID="lblVisitorName" runat="server"></asp:Label></div>
                        <div class="form-row"><span class="label">Company:</span> <asp:Label ID="lblCompanyName" runat="server"></asp:Label></div>
                    </asp:Panel>
                </asp:Panel>

                <asp:Label ID="queueTitle" runat="server" Text="Visit" CssClass="greyLabel"></asp:Label>
                <div class="form-row"><asp:Label ID="Label4" runat="server" CssClass="label" Text="Queue:"></asp:Label>
                    <asp:DropDownList ID="lstQueue" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstQueue_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="lstQueue" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator></div>
                <div class="form-row"><asp:Label ID="lblRequestedUser" runat="server" CssClass="label" Text="Here to see:"></asp:Label>
                    <asp:Label ID="Label10" runat="server" Text=""></asp:Label>
                    <asp:DropDownList ID="requestedUser" runat="server"></asp:DropDownList>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator13" runat="server" ControlToValidate="requestedUser" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator></div>
                <div class="form-row"><asp:Label ID="Label5" runat="server" CssClass="label" Text="Reason for visit:"></asp:Label>
                    <asp:DropDownList ID="lstService" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstService_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="lstService" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator></div>
                <asp:Panel ID="OtherServicePanel" runat="server" Visible="false" CssClass="form-row">
                    <span class="label">Other reason:</span> <asp:TextBox ID="otherService" runat="server" MaxLength="200"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="otherService" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator>
                </asp:Panel>
                <div class="form-row"><span class="label">Comments:</span> <asp:TextBox ID="notes" runat="server" TextMode="MultiLine" Rows="2"></asp:TextBox></div>
                <asp:UpdatePanel ID="UpdatePanelCustomFields" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <asp:Table ID="tblCustomFields" runat="server"></asp:Table>
                    </ContentTemplate>
                </asp:UpdatePanel>
                <asp:Panel ID="InServicePanel" runat="server" Visible="false">
                    <div class="form-row"><asp:Label ID="Label9" runat="server" CssClass="label" Text="Time seen:"></asp:Label>
                        <asp:TextBox ID="InServiceTimeSeen" runat="server"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator12" runat="server" ControlToValidate="InServiceTimeSeen" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator></div>
                    <div class="form-row"><asp:Label ID="lblInServiceTimeOut" runat="server" CssClass="label" Text="Time completed:"></asp:Label>
                        <asp:Label ID="reqInServiceTimeOut" runat="server" Text="*" CssClass="validator"></asp:Label>
                        <asp:TextBox ID="InServiceTimeOut" runat="server"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="RequireTimeCompleted" runat="server" ControlToValidate="InServiceTimeOut" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valRequest"></asp:RequiredFieldValidator></div>
                </asp:Panel>
                <asp:Label ID="Label1" runat="server" Text=""></asp:Label>
                <div class="form-row">
                    <asp:Button ID="cmdSubmit" runat="server" Text="Sign In" OnClick="cmdSubmit_Click" ValidationGroup="valRequest" />
                    <asp:LinkButton ID="cmdCancel" runat="server" OnClick="cmdCancel_Click" CausesValidation="false">cancel</asp:LinkButton>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- sign a visitor out --%>
    <div id="confirm-signout" class="modal" style="display:none">
        <h3 class="modal-title">Sign Out Visitor</h3>
        <asp:UpdatePanel ID="UpdatePanelSignout" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><span class="label">Comments:</span> <asp:TextBox ID="comments" runat="server" TextMode="MultiLine" Rows="2"></asp:TextBox></div>
                <asp:Button ID="cmdSignout" runat="server" Text="Sign Out" OnClick="cmdSignout_Click" CausesValidation="false" />
                <asp:LinkButton ID="cancelSignout" runat="server" OnClick="cancelSignout_Click" CausesValidation="false">cancel</asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- view a visit --%>
    <div id="mod_view" class="modal" style="display:none">
        <h3 class="modal-title">Visitor</h3>
        <asp:UpdatePanel ID="UpdatePanelViewRequest" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <table>
                    <tr><td class="greyLabel">Request:</td><td><asp:Label ID="mod_view_requestID" runat="server"></asp:Label></td></tr>
                    <tr><td class="greyLabel">Visitor:</td><td><asp:Label ID="mod_view_name" runat="server"></asp:Label></td></tr>
                    <tr><td></td><td><asp:Image ID="mod_view_picture" runat="server" Visible="false" /></td></tr>
                    <tr><td class="greyLabel">Signed in:</td><td><asp:Label ID="mod_view_timeIn" runat="server"></asp:Label></td></tr>
                    <tr><td class="greyLabel">Reason:</td><td><asp:Label ID="mod_view_service" runat="server"></asp:Label></td></tr>
                    <tr><td class="greyLabel">Here to see:</td><td><asp:Label ID="mod_view_requested" runat="server"></asp:Label></td></tr>
                    <tr><td class="greyLabel">Comments:</td><td><asp:Label ID="mod_view_comments" runat="server"></asp:Label></td></tr>
                </table>
                <asp:Table ID="mod_view_custom_fields" runat="server"></asp:Table>
                <asp:Button ID="close_mod_view" runat="server" Text="Close" OnClientClick="closeModal('#mod_view'); return false;" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- restricted access records matching a visitor --%>
    <div id="ral-list-view" class="modal" style="display:none">
        <h3 class="modal-title">Restricted Access Records</h3>
        <asp:UpdatePanel ID="UpdatePanelRAList" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="lstRARecords" runat="server" AutoGenerateColumns="false" DataKeyNames="UID" GridLines="None" CssClass="grid"
                    OnRowCommand="lstRARecords_RowCommand" OnRowDataBound="lstRARecords_RowDataBound">
                    <Columns>
                        <asp:BoundField DataField="LastName" HeaderText="Name" />
                        <asp:ButtonField CommandName="viewRecord" Text="view" CausesValidation="false" />
                    </Columns>
                </asp:GridView>
                <asp:Button ID="closeList" runat="server" Text="Close" OnClick="closeList_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="ral-view" class="modal" style="display:none">
        <h3 class="modal-title">Restricted Access Record</h3>
        <asp:UpdatePanel ID="UpdatePanelRAL" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <table>
                    <tr><td class="greyLabel">Name:</td><td><asp:Label ID="ralName" runat="server"></asp:Label></td></tr>
                    <tr><td></td><td><asp:Image ID="ralImage" runat="server" /></td></tr>
                    <tr><td class="greyLabel">Instructions:</td><td><asp:Label ID="ralInstructions" runat="server"></asp:Label></td></tr>
                    <tr><td class="greyLabel">Comments:</td><td><asp:Label ID="ralComments" runat="server"></asp:Label></td></tr>
                </table>
                <asp:Button ID="ralClose" runat="server" Text="Close" OnClick="ralClose_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- print a visitor badge --%>
    <div id="visitor-badge" class="modal" style="display:none">
        <h3 class="modal-title">Print Badge</h3>
        <asp:UpdatePanel ID="UpdatePanelBadge" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><span class="label">Printer tray:</span>
                    <asp:DropDownList ID="lstTray" runat="server">
                        <asp:ListItem Value="0">Automatic</asp:ListItem>
                        <asp:ListItem Value="1">Left</asp:ListItem>
                        <asp:ListItem Value="2">Right</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><span class="label">Format:</span>
                    <asp:DropDownList ID="lstFormat" runat="server">
                        <asp:ListItem Value="0">Visitor badge</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><span class="label">Label:</span> <asp:DropDownList ID="lstFiles" runat="server"></asp:DropDownList></div>
                <asp:Button ID="cmdPrintBadge" runat="server" Text="Print" OnClick="cmdPrintBadge_Click" CausesValidation="false" />
                <asp:LinkButton ID="cancelPrint" runat="server" OnClick="cancelprint_Click" CausesValidation="false">cancel</asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="badge" class="badge" style="display:none">
        <div class="badge-title">VISITOR</div>
        <div class="badge-name"></div>
        <div class="badge-company"></div>
        <div>Here to see: <span class="badge-host"></span></div>
        <div>Signed in: <span class="badge-time"></span></div>
    </div>
</asp:Content>
