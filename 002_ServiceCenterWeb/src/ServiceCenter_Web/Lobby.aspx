<%@ Page Title="Lobby" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" EnableEventValidation="false" Inherits="ServiceCenter_Web.Lobby" %>

<asp:Content ID="HeadContent" ContentPlaceHolderID="head" runat="server">
    <asp:PlaceHolder ID="cssPlaceholder" runat="server"></asp:PlaceHolder>
    <script type="text/javascript">
        // Client functions the lobby's code-behind calls through RunJQueryScript and the grids' row clicks.
        function shouldPerformClickAction(target, argument) { __doPostBack(target, argument); }
        function openRequest(title, noRebind) { closeModal('#wedge-capture'); $('#newRecordTitle').text(title); showModal('#newRecord'); }
        function showWorkRequest() { $('#workRecord').show(); $('#lobbyLists').hide(); }
        function closeWorkRequest() { $('#workRecord').hide(); $('#lobbyLists').show(); }
        function closeActivityIndicator() { if ($.unblockUI) { $.unblockUI(); } }
        function closeAddService() { closeModal('#AddService'); }
        function OpenRequestForView() { showModal('#mod_view'); }
        function updateWaitTime() {
            $('.timeIn').each(function () {
                var t = new Date($(this).text());
                if (!isNaN(t)) { $(this).attr('title', Math.round((new Date() - t) / 60000) + ' min'); }
            });
        }
        function hideCrossSell() { $('.crossSell').hide(); }
        function hideHelpCard() { $('.helpCard').hide(); }
        function hideWorkQueue() { $('.workQueue').hide(); }
        var usingMultiTicketMode = false;
        function setUsingMultiTicketMode(value) { usingMultiTicketMode = (String(value).toLowerCase() === 'true'); }
        function setAppointmentBadgeCount(count) { $('#appointmentBadge').text(count); }
        function launchTOAST(message) { $('#toast').text(message).show(); }
        function launchTOASTOverdue(message) { $('#toast').text(message).show(); }
        var refreshing = false, wqRefreshing = false;
        function ResetRefreshFlag() { refreshing = false; }
        function ResetWQRefreshFlag() { wqRefreshing = false; }
        function doMoreAction(list) {
            if (list.selectedIndex > 0) {
                $('[id$=actionID]').val(list.selectedIndex);
                $('[id$=actionHandler]').click();
            }
        }
        function setModalTitle(target, title) { $(target).find('.modal-title').text(title); }
        function BlockPage() { blockUI(); }
        if (window.jQuery && !$.blockUI) { $.blockUI = blockUI; $.unblockUI = unblockUI; }
        // queue notifications (site.js raises them as document events): refresh the lists
        // (after the partial postback that raised them has ended)
        function refreshLater(button) { setTimeout(function () { $('[id$=' + button + ']').click(); }, 300); }
        $(document).on('lc:queueUpdate', function () {
            if (!refreshing) { refreshing = true; refreshLater('RefreshIt'); }
        });
        $(document).on('lc:appointmentCheckIn', function () { refreshLater('RefreshAppointments'); });
        // the agent's update method (page methods GetNotificationMethod, GetPullInterval): 1 = pull, the lists
        // refresh every interval
        function pageMethod(name, done) {
            $.ajax({ type: 'POST', url: 'Lobby.aspx/' + name, data: '{}', contentType: 'application/json; charset=utf-8',
                dataType: 'json', success: function (r) { done(r.d); } });
        }
        $(function () {
            pageMethod('GetNotificationMethod', function (method) {
                if (method !== '1') { return; }
                pageMethod('GetPullInterval', function (ms) {
                    setInterval(function () {
                        if (!refreshing) { refreshing = true; $('[id$=RefreshIt]').click(); }
                        if ($('.workQueue:visible').length && !wqRefreshing) { wqRefreshing = true; refreshLater('RefreshWorkQueues'); }
                    }, parseInt(ms, 10) || 30000);
                });
            });
        });
    </script>
</asp:Content>

<asp:Content ID="MainContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:UpdatePanel ID="UpdatePanelHiddenFields" runat="server">
        <ContentTemplate>
            <asp:HiddenField ID="requestFormStatus" runat="server" />
            <asp:HiddenField ID="cardPAN" runat="server" />
            <asp:HiddenField ID="cardFName" runat="server" />
            <asp:HiddenField ID="cardLName" runat="server" />
            <asp:HiddenField ID="pendingCustomFields" runat="server" />
            <asp:HiddenField ID="inserviceCustomFields" runat="server" />
            <asp:HiddenField ID="pendingCustomFieldsCount" runat="server" Value="0" />
            <asp:HiddenField ID="inserviceCustomFieldsCount" runat="server" Value="0" />
            <asp:HiddenField ID="actionID" runat="server" />
            <%-- the list refreshes the client script asks for: partial postbacks, in this panel --%>
            <div style="display:none">
                <asp:Button ID="RefreshIt" runat="server" OnClick="RefreshIt_Click" CausesValidation="false" />
                <asp:Button ID="RefreshWorkQueues" runat="server" OnClick="RefreshWorkQueues_Click" CausesValidation="false" />
                <asp:Button ID="RefreshAppointments" runat="server" OnClick="RefreshAppointments_Click" CausesValidation="false" />
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>

    <div id="toast" style="display:none" class="toast"></div>

    <div id="lobbyHeader" class="lobby-header">
        <asp:LinkButton ID="viewLink" runat="server" Visible="false">View</asp:LinkButton>
        <asp:UpdatePanel ID="UpdatePanelCounterName" runat="server">
            <ContentTemplate>
                Counter: <asp:LinkButton ID="counterName" runat="server" OnClick="counterName_Click" OnClientClick="showModal('#counter-selection'); return false;" CausesValidation="false"></asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanelIssues" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="expiringPassword" runat="server" Visible="false" CssClass="warning">
                    Your password expires in <asp:Label ID="expireDays" runat="server"></asp:Label> days.
                </asp:Panel>
                <asp:Panel ID="expiredRequestsPanel" runat="server" Visible="false" CssClass="warning">
                    There are <asp:Label ID="lblexpirecount" runat="server"></asp:Label> expired requests.
                    <asp:Button ID="cmdFix" runat="server" Text="Fix Requests" OnClick="cmdFix_Click" CausesValidation="false" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="lobbySidebar" class="lobby-sidebar">
        <h3>My Queues</h3>
        <asp:UpdatePanel ID="UpdatePanelQueues" runat="server">
            <ContentTemplate>
                <asp:GridView ID="lstQueues" runat="server" AutoGenerateColumns="false" DataKeyNames="queueID,queueName" GridLines="None" CssClass="grid"
                    OnRowDataBound="lstQueues_RowDataBound" OnRowCommand="lstQueues_RowCommand">
                    <Columns>
                        <%-- a template, not a ButtonField with DataTextField: Mono's ButtonField keeps the first table's column and fails when the grid is bound again in the same request --%>
                        <asp:TemplateField HeaderText="Queue">
                            <ItemTemplate><asp:LinkButton ID="lnkSelectQueue" runat="server" CommandName="mnuSelectQueue" CommandArgument='<%# Container.DataItemIndex %>' Text='<%# Eval("queueName") %>' CausesValidation="false" /></ItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="waiting" HeaderText="Waiting" />
                        <asp:ButtonField CommandName="leaveQueue" Text="leave" CausesValidation="false" />
                    </Columns>
                </asp:GridView>
                <asp:Label ID="lblNoAccess" runat="server" Visible="false" Text="You do not have access to any queues at this location."></asp:Label>
                <asp:Panel ID="JoinQueuePanel" runat="server">
                    <asp:LinkButton ID="lnkJoinQueue" runat="server" OnClick="lnkJoinQueue_Click" CausesValidation="false">Join a queue</asp:LinkButton>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>

        <h3>My Status</h3>
        <asp:UpdatePanel ID="UpdatePanelStatus" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:RadioButtonList ID="status" runat="server">
                    <asp:ListItem Value="0" Selected="True">Available</asp:ListItem>
                    <asp:ListItem Value="1">Lunch</asp:ListItem>
                    <asp:ListItem Value="2">Break</asp:ListItem>
                </asp:RadioButtonList>
                <asp:TextBox ID="statusMsg" runat="server" MaxLength="100" placeholder="status message"></asp:TextBox>
                <asp:LinkButton ID="cmdClearStatus" runat="server" OnClick="cmdClearStatus_Click" CausesValidation="false">clear</asp:LinkButton>
                <asp:Button ID="cmdSubmitStatus" runat="server" Text="Set Status" OnClick="cmdSubmitStatus_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>

        <h3>My Appointments</h3>
        <asp:UpdatePanel ID="UpdatePanelMyAppt" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="lstAppt" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="5" GridLines="None" CssClass="grid"
                    OnRowCommand="lstAppt_RowCommand" OnPageIndexChanging="lstAppt_PageIndexChanging" EmptyDataText="No appointments">
                    <Columns>
                        <asp:BoundField DataField="scheduledDate" HeaderText="Time" DataFormatString="{0:t}" />
                        <asp:BoundField DataField="firstName" HeaderText="First" />
                        <asp:BoundField DataField="lastName" HeaderText="Last" />
                        <asp:ButtonField CommandName="cmdEditAppt" Text="edit" CausesValidation="false" />
                    </Columns>
                </asp:GridView>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="lobbyLists" class="lobby-main">
        <asp:UpdatePanel ID="UpdateQueueName" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <h2><asp:Label ID="lblQueueTitle" runat="server"></asp:Label></h2>
                <asp:Label ID="locationName" runat="server"></asp:Label>
                <asp:Label ID="clock" runat="server" CssClass="clock"></asp:Label>
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanelAlert" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="flaggedCustomerAlert" runat="server" Visible="false" CssClass="warning">
                    A flagged customer is waiting. Click the warning icon for details.
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>

        <h3>Waiting</h3>
        <asp:UpdatePanel ID="UpdatePanelRequests" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:HiddenField ID="lstPendingPageIndex" runat="server" />
                <asp:GridView ID="lstPending" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID,requestedUserID" AllowPaging="true" PageSize="8" GridLines="None" CssClass="grid"
                    OnRowCreated="lstPending_RowCreated" OnRowDataBound="lstPending_RowDataBound" OnRowCommand="lstPending_RowCommand"
                    OnPageIndexChanging="lstPending_PageIndexChanging" OnPreRender="lstPending_PreRender">
                    <Columns>
                        <asp:TemplateField HeaderText="Name">
                            <ItemTemplate>
                                <asp:Label ID="customerName" runat="server"></asp:Label>
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:BoundField DataField="queueName" HeaderText="Queue" />
                        <asp:TemplateField HeaderText="Service">
                            <ItemTemplate></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="Requested">
                            <ItemTemplate></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="Status">
                            <ItemTemplate></ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:ImageButton ID="cmdFlag" runat="server" CommandName="viewFlag" ImageUrl="~/images/icons/warning.png" AlternateText="Flagged" ToolTip="Flagged customer" />
                                <asp:ImageButton ID="cmdCall" runat="server" CommandName="cmdSelectCustomer" ImageUrl="~/images/icons/call.png" AlternateText="Call" ToolTip="Take this customer" />
                                <asp:ImageButton ID="cmdRemove" runat="server" CommandName="cmdRemoveRequest" ImageUrl="~/images/icons/remove.png" AlternateText="Remove" ToolTip="Remove from the queue" />
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="Time In" ItemStyle-CssClass="timeIn">
                            <ItemTemplate></ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanelCreate" runat="server">
            <ContentTemplate>
                <asp:Label ID="lblDisabledLocation0" runat="server" Visible="false" Text="This location is disabled: new check-ins are not allowed."></asp:Label>
                <asp:Button ID="cmdCreate" runat="server" Text="New Check-In" OnClick="cmdCreate_Click" CausesValidation="false" />
                <input type="button" value="Swipe Card" onclick="showModal('#wedge-capture');" />
                <asp:HyperLink ID="lnkNewAppt" runat="server" NavigateUrl="~/Appointments.aspx">New Appointment</asp:HyperLink>
            </ContentTemplate>
        </asp:UpdatePanel>

        <h3>In Service</h3>
        <asp:UpdatePanel ID="UpdatePanelInService" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:HiddenField ID="lstInServicePageIndex" runat="server" />
                <asp:GridView ID="lstInService" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="8" GridLines="None" CssClass="grid"
                    OnRowCreated="lstInService_RowCreated" OnRowDataBound="lstInService_RowDataBound" OnRowCommand="lstInService_RowCommand"
                    OnPageIndexChanging="lstInService_PageIndexChanging" OnPreRender="lstInService_PreRender" EmptyDataText="No one is being served">
                    <Columns>
                        <asp:TemplateField HeaderText="Name"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:BoundField DataField="queueName" HeaderText="Queue" />
                        <asp:BoundField DataField="timeIn" HeaderText="Checked In" DataFormatString="{0:t}" />
                        <asp:BoundField DataField="counterName" HeaderText="Counter" />
                        <asp:TemplateField HeaderText="Service"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Agent"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:BoundField DataField="ticketNumber" HeaderText="Ticket" />
                        <asp:TemplateField HeaderText="Time Seen"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:ImageButton ID="cmdEditInService" runat="server" CommandName="cmdEditRequest" ImageUrl="~/images/icons/edit.png" AlternateText="Edit" ToolTip="Edit this request" CausesValidation="false" />
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </ContentTemplate>
        </asp:UpdatePanel>

        <h3>Appointments <asp:Label ID="appointmentHeader" runat="server"></asp:Label> <span id="appointmentBadge" class="badge"></span></h3>
        <asp:UpdatePanel ID="UpdatePanelAppts" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="lstAppointments" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="8" GridLines="None" CssClass="grid"
                    OnRowCreated="lstAppointments_RowCreated" OnRowDataBound="lstAppointments_RowDataBound" OnRowCommand="lstAppointments_RowCommand"
                    OnPageIndexChanging="lstAppointments_PageIndexChanging" OnPreRender="lstAppointments_PreRender" EmptyDataText="No appointments today">
                    <Columns>
                        <asp:TemplateField HeaderText="Name"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Service"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:ImageButton ID="cmdEditAppt" runat="server" CommandName="cmdEditRequest" ImageUrl="~/images/icons/edit.png" AlternateText="Edit" CausesValidation="false" />
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField>
                            <ItemTemplate>
                                <asp:ImageButton ID="cmdViewAppt" runat="server" CommandName="cmdViewAppt" ImageUrl="~/images/icons/view.png" AlternateText="View" CausesValidation="false" />
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField HeaderText="With"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:BoundField DataField="scheduledDate" HeaderText="Time" DataFormatString="{0:t}" />
                        <asp:ButtonField CommandName="cmdCheckIn" Text="Check-in" CausesValidation="false" />
                    </Columns>
                </asp:GridView>
                <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="~/Appointments.aspx">Appointments</asp:HyperLink>
                <asp:HyperLink ID="HyperLink2" runat="server" NavigateUrl="~/Appointments.aspx">New appointment</asp:HyperLink>
            </ContentTemplate>
        </asp:UpdatePanel>

        <div class="workQueue">
            <h3>Work Queues</h3>
            <asp:UpdatePanel ID="UpdatePanelCallCenter" runat="server">
                <ContentTemplate>
                    <asp:GridView ID="lstCallQueues" runat="server" AutoGenerateColumns="false" DataKeyNames="queueID" GridLines="None" CssClass="grid"
                        OnRowCreated="lstCallQueues_RowCreated" OnRowDataBound="lstCallQueues_RowDataBound" OnRowCommand="lstCallQueues_RowCommand">
                        <Columns>
                            <asp:BoundField DataField="queueName" HeaderText="Work Queue" />
                            <asp:BoundField DataField="waiting" HeaderText="Open" />
                            <asp:ButtonField CommandName="leaveQueue" Text="leave" CausesValidation="false" />
                        </Columns>
                    </asp:GridView>
                    <asp:Label ID="Label11" runat="server" Text="Select a work queue to see its tickets."></asp:Label>
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:UpdatePanel ID="UpdatePanelWorkQueueName" runat="server">
                <ContentTemplate>
                    <h3><asp:Label ID="workQueueName" runat="server"></asp:Label></h3>
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:UpdatePanel ID="UpdatePanelCallRequest" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <asp:GridView ID="lstCallRequests" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="8" GridLines="None" CssClass="grid"
                        OnRowCreated="lstCallRequests_RowCreated" OnRowDataBound="lstCallRequests_RowDataBound" OnRowCommand="lstCallRequests_RowCommand"
                        OnPageIndexChanging="lstCallRequests_PageIndexChanging" OnPreRender="lstCallRequests_PreRender">
                        <Columns>
                            <asp:BoundField DataField="customerName" HeaderText="Name" />
                            <asp:BoundField DataField="dateCreated" HeaderText="Created" DataFormatString="{0:g}" />
                            <asp:TemplateField HeaderText="Service"><ItemTemplate></ItemTemplate></asp:TemplateField>
                            <asp:TemplateField HeaderText="Assigned To"><ItemTemplate></ItemTemplate></asp:TemplateField>
                            <asp:TemplateField HeaderText="Status"><ItemTemplate></ItemTemplate></asp:TemplateField>
                            <asp:TemplateField>
                                <ItemTemplate>
                                    <asp:ImageButton ID="cmdEditCall" runat="server" CommandName="cmdEditRequest" ImageUrl="~/images/icons/edit.png" AlternateText="Edit" CausesValidation="false" />
                                </ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="newCallQueue" runat="server" Text="New Work Ticket" OnClick="newCallQueue_Click" CausesValidation="false" />
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>
    </div>

    <%-- New / edit check-in --%>
    <div id="newRecord" class="modal" style="display:none">
        <h2 id="newRecordTitle">New Request</h2>
        <asp:UpdatePanel ID="PanelNewRec" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Button ID="CardSwipe" runat="server" Text="Card Swipe" OnClick="CardSwipe_Click" CausesValidation="false" />
                <asp:Label ID="lblAssignCustomer" runat="server" Visible="false" Text="Assign a customer to this request"></asp:Label>
                <asp:Panel ID="CustSearchPanel" runat="server" DefaultButton="cmdSearch">
                    <asp:Label ID="lblSearchHeader" runat="server" Text="Search by name or number (leave empty for a new customer):"></asp:Label>
                    <asp:TextBox ID="searchString" runat="server"></asp:TextBox>
                    <asp:Button ID="cmdSearch" runat="server" Text="Search" OnClick="cmdSearch_Click" CausesValidation="false" />
                    <asp:LinkButton ID="cmdCancelSearch" runat="server" OnClick="cmdCancelSearch_Click" CausesValidation="false">Cancel</asp:LinkButton>
                </asp:Panel>
                <asp:Label ID="lblCustomer" runat="server" Visible="false" CssClass="customerLabel"></asp:Label>
                <asp:LinkButton ID="ChangeCustomer" runat="server" Visible="false" OnClick="ChangeCustomer_Click" CausesValidation="false">change</asp:LinkButton>
                <asp:Panel ID="PanelCustomerList" runat="server" Visible="false">
                    <asp:GridView ID="lstCustomers" runat="server" AutoGenerateColumns="false" DataKeyNames="customerID" AllowPaging="true" PageSize="8" GridLines="None" CssClass="grid"
                        OnRowCreated="lstCustomers_RowCreated" OnRowDataBound="lstCustomers_RowDataBound" OnRowCommand="lstCustomers_RowCommand"
                        OnPageIndexChanging="lstCustomers_PageIndexChanging" OnPreRender="lstCustomers_PreRender" EmptyDataText="No match found">
                        <Columns>
                            <asp:TemplateField HeaderText="Name"><ItemTemplate></ItemTemplate></asp:TemplateField>
                            <asp:BoundField DataField="internalCustomerID" HeaderText="Number" />
                            <asp:BoundField DataField="phone" HeaderText="Phone" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="cmdNewcustomer" runat="server" Text="New Customer" OnClick="cmdNewcustomer_Click" CausesValidation="false" />
                </asp:Panel>
                <asp:Panel ID="customerPanel" runat="server" Visible="false">
                    <asp:Panel ID="newCustomerPanel" runat="server" Visible="false">
                        <table>
                            <tr>
                                <td><asp:Label ID="Label2" runat="server" Text="First Name:"></asp:Label></td>
                                <td><asp:TextBox ID="firstName" runat="server" MaxLength="50"></asp:TextBox>
                                    <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="firstName" ErrorMessage="First name is required" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator></td>
                            </tr>
                            <tr>
                                <td><asp:Label ID="lblNewMiddleName" runat="server" Text="Middle Name:"></asp:Label></td>
                                <td><asp:TextBox ID="middleName" runat="server" MaxLength="50"></asp:TextBox></td>
                            </tr>
                            <tr>
                                <td><asp:Label ID="Label3" runat="server" Text="Last Name:"></asp:Label></td>
                                <td><asp:TextBox ID="lastName" runat="server" MaxLength="50"></asp:TextBox>
                                    <asp:RequiredFieldValidator ID="RequiredFieldValidator8" runat="server" ControlToValidate="lastName" ErrorMessage="Last name is required" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator></td>
                            </tr>
                            <tr>
                                <td><asp:Label ID="lblAcctNumNew" runat="server" Text="Account Number:"></asp:Label></td>
                                <td><asp:TextBox ID="accountNumber" runat="server" MaxLength="50"></asp:TextBox></td>
                            </tr>
                            <tr>
                                <td><asp:Label ID="lblInternalCustIDNew" runat="server" Text="Customer Number:"></asp:Label><asp:Label ID="lblReqInternalCust" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                                <td><asp:TextBox ID="internalCustomerIDNew" runat="server" MaxLength="50"></asp:TextBox>
                                    <asp:RequiredFieldValidator ID="requireInternalCustID" runat="server" ControlToValidate="internalCustomerIDNew" Enabled="false" ErrorMessage="Customer number is required" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator></td>
                            </tr>
                        </table>
                    </asp:Panel>
                    <table>
                        <tr>
                            <td colspan="2"><asp:Label ID="queueTitle" runat="server" Text="Request"></asp:Label></td>
                        </tr>
                        <tr>
                            <td><asp:Label ID="Label4" runat="server" Text="Queue:"></asp:Label></td>
                            <td><asp:DropDownList ID="lstQueue" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstQueue_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                                <asp:RequiredFieldValidator ID="requireQueue" runat="server" ControlToValidate="lstQueue" InitialValue="" ErrorMessage="Select a queue" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator>
                                <asp:Label ID="lblQueueNA" runat="server" Visible="false" Text="(cannot be changed)"></asp:Label></td>
                        </tr>
                        <tr>
                            <td><asp:Label ID="Label5" runat="server" Text="Service:"></asp:Label></td>
                            <td><asp:DropDownList ID="lstService" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstService_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                                <asp:RequiredFieldValidator ID="requireService" runat="server" ControlToValidate="lstService" InitialValue="" ErrorMessage="Select a service" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator>
                                <asp:LinkButton ID="serviceInfo" runat="server" OnClick="serviceInfo_Click" CausesValidation="false">info</asp:LinkButton>
                                <asp:Label ID="lblServiceNA" runat="server" Visible="false" Text="(cannot be changed)"></asp:Label></td>
                        </tr>
                        <tr>
                            <td></td>
                            <td><asp:Panel ID="OtherServicePanel" runat="server" Visible="false">
                                    Other: <asp:TextBox ID="otherService" runat="server" MaxLength="100"></asp:TextBox>
                                    <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="otherService" ErrorMessage="Describe the service" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator>
                                </asp:Panel></td>
                        </tr>
                        <tr>
                            <td>Notes:</td>
                            <td><asp:TextBox ID="notes" runat="server" TextMode="MultiLine" Rows="3"></asp:TextBox></td>
                        </tr>
                    </table>
                    <table>
                        <tr>
                            <td><asp:Label ID="lblRequestedUser" runat="server" Text="Requested Agent:"></asp:Label></td>
                            <td><asp:DropDownList ID="requestedUser" runat="server"></asp:DropDownList></td>
                        </tr>
                        <tr>
                            <td><asp:Label ID="lblReferral" runat="server" Text="Referred By:"></asp:Label></td>
                            <td><asp:DropDownList ID="referredBy" runat="server"></asp:DropDownList>
                                <asp:LinkButton ID="referredByMe" runat="server" OnClick="referredByMe_Click" CausesValidation="false">me</asp:LinkButton></td>
                        </tr>
                        <tr>
                            <td><asp:Label ID="lblSpecialNeeds" runat="server" Text="Special Needs:"></asp:Label></td>
                            <td><asp:CheckBoxList ID="lstSpecialNeeds" runat="server" RepeatDirection="Horizontal"></asp:CheckBoxList></td>
                        </tr>
                        <tr>
                            <td></td>
                            <td><asp:CheckBox ID="assignToMe" runat="server" Text="Assign to me (serve now)" /></td>
                        </tr>
                    </table>
                    <asp:Panel ID="PrioritizeCheckInPanel" runat="server" Visible="false">
                        <asp:CheckBox ID="prioritizeCheckIn" runat="server" Text="Keep the original check-in time" />
                    </asp:Panel>
                    <asp:Label ID="lblSMS" runat="server" Visible="false" Text="Text the customer when called:"></asp:Label>
                    <asp:Panel ID="smsPanel" runat="server" Visible="false">
                        <asp:CheckBox ID="sendSMS" runat="server" Text="Send SMS" />
                        <asp:TextBox ID="mobileNumber" runat="server" AutoPostBack="true" OnTextChanged="mobileNumber_TextChanged" MaxLength="20"></asp:TextBox>
                        <asp:DropDownList ID="mobileProvider" runat="server"></asp:DropDownList>
                        <asp:RequiredFieldValidator ID="valMobileProvider" runat="server" ControlToValidate="mobileProvider" InitialValue="" Enabled="false" ErrorMessage="Select the mobile provider" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator>
                    </asp:Panel>
                    <asp:Label ID="lblEditStatus" runat="server" Visible="false" Text="Status:"></asp:Label>
                    <asp:DropDownList ID="editStatus" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="editStatus_SelectedIndexChanged" CausesValidation="false">
                        <asp:ListItem Value="Waiting">Waiting</asp:ListItem>
                        <asp:ListItem Value="Abandon">Abandon</asp:ListItem>
                    </asp:DropDownList>
                    <asp:Panel ID="AbandonReasonPanel" runat="server" Visible="false">
                        Reason: <asp:TextBox ID="abandonReason" runat="server" MaxLength="200"></asp:TextBox>
                    </asp:Panel>
                    <asp:Panel ID="InServicePanel" runat="server" Visible="false">
                        <table>
                            <tr>
                                <td>Status:</td>
                                <td><asp:DropDownList ID="InServiceStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="InServiceStatus_SelectedIndexChanged" CausesValidation="false">
                                    <asp:ListItem Value="1">In Service</asp:ListItem>
                                    <asp:ListItem Value="2">Completed</asp:ListItem>
                                </asp:DropDownList></td>
                            </tr>
                            <tr>
                                <td>Served By:</td>
                                <td><asp:DropDownList ID="InServiceUser" runat="server"></asp:DropDownList>
                                    <asp:RequiredFieldValidator ID="RequiredFieldValidator18" runat="server" ControlToValidate="InServiceUser" InitialValue="" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator></td>
                            </tr>
                            <tr>
                                <td><asp:Label ID="Label9" runat="server" Text="Date/Time Seen:"></asp:Label></td>
                                <td><asp:TextBox ID="InServiceDateSeen" runat="server" Width="90"></asp:TextBox>
                                    <asp:TextBox ID="InServiceTimeSeen" runat="server" Width="70"></asp:TextBox>
                                    <asp:RequiredFieldValidator ID="RequiredFieldValidator17" runat="server" ControlToValidate="InServiceDateSeen" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator>
                                    <asp:RequiredFieldValidator ID="RequiredFieldValidator12" runat="server" ControlToValidate="InServiceTimeSeen" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator></td>
                            </tr>
                            <tr>
                                <td><asp:Label ID="lblInServiceTimeOut" runat="server" Text="Date/Time Completed:"></asp:Label><asp:Label ID="reqInServiceTimeOut" runat="server" Text="*" CssClass="val"></asp:Label></td>
                                <td><asp:TextBox ID="InServiceDateOut" runat="server" Width="90"></asp:TextBox>
                                    <asp:TextBox ID="InServiceTimeOut" runat="server" Width="70"></asp:TextBox>
                                    <asp:RequiredFieldValidator ID="RequireDateCompleted" runat="server" ControlToValidate="InServiceDateOut" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator>
                                    <asp:RequiredFieldValidator ID="RequireTimeCompleted" runat="server" ControlToValidate="InServiceTimeOut" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valRequest"></asp:RequiredFieldValidator></td>
                            </tr>
                        </table>
                    </asp:Panel>
                    <asp:Label ID="Label1" runat="server" Text="Fields marked * are required." CssClass="note"></asp:Label>
                    <div class="buttons">
                        <asp:Button ID="cmdSubmit" runat="server" Text="Submit" OnClick="cmdSubmit_Click" ValidationGroup="valRequest" />
                        <asp:LinkButton ID="lnkDeleteTicket" runat="server" Visible="false" OnClick="lnkDeleteTicket_Click" CausesValidation="false" OnClientClick="return confirm('Delete this request?  This action is not reversible.');">Delete</asp:LinkButton>
                        <asp:LinkButton ID="cmdCancel" runat="server" OnClick="cmdCancel_Click" CausesValidation="false">Cancel</asp:LinkButton>
                        <asp:LinkButton ID="cancelEdit" runat="server" Visible="false" OnClick="cmdCancel_Click" CausesValidation="false">Cancel</asp:LinkButton>
                    </div>
                </asp:Panel>
                <%-- outside customerPanel: the page updates it on every postback of the form, so it is always rendered --%>
                <asp:UpdatePanel ID="UpdatePanelCustomFields" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <asp:Table ID="tblCustomFields" runat="server"></asp:Table>
                    </ContentTemplate>
                </asp:UpdatePanel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- The request being served --%>
    <div id="workRecord" class="work-record" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelWorkRecord" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="DupesFoundPanel" runat="server" Visible="false" CssClass="warning">
                    Possible duplicate <asp:Label ID="dupPersonDesc1" runat="server"></asp:Label> records were found; see the
                    <asp:Label ID="dupPersonDesc2" runat="server"></asp:Label> tab.
                </asp:Panel>
                <asp:UpdatePanel ID="UpdatePanelName" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <h2><asp:Label ID="custName" runat="server"></asp:Label></h2>
                        <asp:Label ID="lblInternalCustomerWork" runat="server" Text="Customer Number:"></asp:Label>
                        <asp:Label ID="internalCustomerNumberWork" runat="server"></asp:Label>
                        <asp:LinkButton ID="lnkUpdateRecord0" runat="server" OnClick="lnkUpdateRecord_Click" CausesValidation="false">update record</asp:LinkButton>
                        <asp:Label ID="lblAcctNumberWork" runat="server" Text="Accounts:"></asp:Label>
                        <asp:Label ID="acctNumber" runat="server"></asp:Label>
                    </ContentTemplate>
                </asp:UpdatePanel>
                <table>
                    <tr><td>Notes:</td><td><asp:Label ID="addtlInfo" runat="server"></asp:Label></td></tr>
                    <tr><td><asp:Label ID="lblCallout" runat="server" Visible="false" Text="Callout #:"></asp:Label></td><td><asp:Label ID="calloutnumber" runat="server" Visible="false"></asp:Label></td></tr>
                    <tr><td><asp:Label ID="lblReferredByTitle" runat="server" Text="Referred By:"></asp:Label></td><td><asp:Label ID="lblReferredBy" runat="server"></asp:Label></td></tr>
                    <tr><td>Created By:</td><td><asp:Label ID="lblCreatedBy" runat="server"></asp:Label></td></tr>
                </table>
                <asp:Table ID="tblCustomFieldsWR" runat="server"></asp:Table>
                <h3>Services</h3>
                <asp:UpdatePanel ID="UpdateServicesWorked" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <asp:GridView ID="lstWorkedServices" runat="server" AutoGenerateColumns="false" DataKeyNames="reqServID" GridLines="None" CssClass="grid"
                            OnRowCreated="lstWorkedServices_RowCreated" OnRowDataBound="lstWorkedServices_RowDataBound" OnRowCommand="lstWorkedServices_RowCommand">
                            <Columns>
                                <asp:ButtonField CommandName="showHelp" HeaderText="Service" CausesValidation="false" />
                                <asp:BoundField DataField="timeStart" HeaderText="Start" DataFormatString="{0:t}" />
                                <asp:TemplateField HeaderText="End"><ItemTemplate></ItemTemplate></asp:TemplateField>
                                <asp:TemplateField>
                                    <ItemTemplate>
                                        <asp:ImageButton ID="cmdChangeService" runat="server" CommandName="changeService" ImageUrl="~/images/icons/edit.png" AlternateText="Change" ToolTip="Change this service" CausesValidation="false" />
                                    </ItemTemplate>
                                </asp:TemplateField>
                            </Columns>
                        </asp:GridView>
                        <asp:LinkButton ID="lnkAddService" runat="server" OnClick="lnkAddService_Click" CausesValidation="false">Add service</asp:LinkButton>
                    </ContentTemplate>
                </asp:UpdatePanel>
                <h3>Closing Comments</h3>
                <asp:TextBox ID="comments" runat="server" TextMode="MultiLine" Rows="3"></asp:TextBox>
                <asp:RequiredFieldValidator ID="reqClosingComments" runat="server" ControlToValidate="comments" ErrorMessage="Enter closing comments" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valComplete"></asp:RequiredFieldValidator>

                <div class="tabs">
                    <h3><asp:Label ID="customerDataTab" runat="server" Text="Customer"></asp:Label></h3>
                    <asp:UpdatePanel ID="UpdatePanelCustomerData" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <table>
                                <tr><td>ID:</td><td><asp:Label ID="cdID" runat="server"></asp:Label></td></tr>
                                <tr><td>Name:</td><td><asp:Label ID="cdName" runat="server"></asp:Label></td></tr>
                                <tr><td>Date of Birth:</td><td><asp:Label ID="cdDOB" runat="server"></asp:Label></td></tr>
                                <tr><td>Address:</td><td><asp:Label ID="cdAddress" runat="server"></asp:Label></td></tr>
                                <tr><td>Phone:</td><td><asp:Label ID="cdPhone" runat="server"></asp:Label></td></tr>
                                <tr><td>Mobile:</td><td><asp:Label ID="cdMobile" runat="server"></asp:Label></td></tr>
                                <tr><td>Email:</td><td><asp:Label ID="cdEmail" runat="server"></asp:Label></td></tr>
                                <tr><td>Comments:</td><td><asp:Label ID="cdComments" runat="server"></asp:Label></td></tr>
                            </table>
                            <asp:Table ID="customerDataCF" runat="server"></asp:Table>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                    <h3>Possible Duplicates</h3>
                    <asp:UpdatePanel ID="UpdatePanelDupCust" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <asp:GridView ID="lstDupCustomers" runat="server" AutoGenerateColumns="false" DataKeyNames="customerID" AllowPaging="true" PageSize="5" GridLines="None" CssClass="grid"
                                OnRowDataBound="lstDupCustomers_RowDataBound" OnPageIndexChanging="lstDupCustomers_PageIndexChanging" EmptyDataText="None">
                                <Columns>
                                    <asp:BoundField DataField="firstName" HeaderText="First" />
                                    <asp:BoundField DataField="lastName" HeaderText="Last" />
                                    <asp:TemplateField HeaderText="Comments"><ItemTemplate></ItemTemplate></asp:TemplateField>
                                </Columns>
                            </asp:GridView>
                            <asp:LinkButton ID="lnkUpdateCustomerData" runat="server" OnClick="lnkUpdateRecord_Click" CausesValidation="false">update record</asp:LinkButton>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                    <div class="helpCard">
                        <h3>Help Card</h3>
                        <asp:UpdatePanel ID="UpdatePanelHelp" runat="server" UpdateMode="Conditional">
                            <ContentTemplate>
                                <asp:Label ID="serviceNotes" runat="server"></asp:Label>
                            </ContentTemplate>
                        </asp:UpdatePanel>
                    </div>
                    <h3>History</h3>
                    <asp:UpdatePanel ID="UpdatePanelHistory" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <asp:GridView ID="lstCustomerHistory" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="5" GridLines="None" CssClass="grid"
                                OnRowDataBound="lstCustomerHistory_RowDataBound" OnRowCommand="lstCustomerHistory_RowCommand" OnPageIndexChanging="lstCustomerHistory_PageIndexChanging" EmptyDataText="No history">
                                <Columns>
                                    <asp:BoundField DataField="timeIn" HeaderText="Date" DataFormatString="{0:g}" />
                                    <asp:TemplateField HeaderText="Service"><ItemTemplate></ItemTemplate></asp:TemplateField>
                                </Columns>
                            </asp:GridView>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                    <div class="crossSell">
                        <h3><asp:Label ID="productTrackingTitle" runat="server"></asp:Label></h3>
                        <asp:GridView ID="crossSellItems" runat="server" AutoGenerateColumns="false" DataKeyNames="lutID" AllowPaging="true" PageSize="10" GridLines="None" CssClass="grid"
                            OnRowDataBound="crossSellItems_RowDataBound" OnPageIndexChanging="crossSellItems_PageIndexChanging">
                            <Columns>
                                <asp:BoundField DataField="itemName" HeaderText="Item" />
                                <asp:TemplateField HeaderText="Answered"><ItemTemplate>
                                    <asp:RadioButton ID="rbAnswered" runat="server" GroupName="xsell" />
                                </ItemTemplate></asp:TemplateField>
                                <asp:TemplateField HeaderText="Declined"><ItemTemplate>
                                    <asp:RadioButton ID="rbDeclined" runat="server" GroupName="xsell" />
                                </ItemTemplate></asp:TemplateField>
                                <asp:TemplateField HeaderText="Sale"><ItemTemplate>
                                    <asp:RadioButton ID="rbSale" runat="server" GroupName="xsell" />
                                </ItemTemplate></asp:TemplateField>
                                <asp:TemplateField HeaderText="Completed"><ItemTemplate>
                                    <asp:RadioButton ID="rbCompleted" runat="server" GroupName="xsell" />
                                </ItemTemplate></asp:TemplateField>
                                <asp:TemplateField HeaderText="Reason"><ItemTemplate>
                                    <asp:DropDownList ID="lstReason" runat="server"></asp:DropDownList>
                                </ItemTemplate></asp:TemplateField>
                            </Columns>
                        </asp:GridView>
                    </div>
                    <h3>Closing Notes</h3>
                    <asp:UpdatePanel ID="UpdatePanelClosingNotes" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <asp:GridView ID="lstClosingNotes" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="5" GridLines="None" CssClass="grid"
                                OnPageIndexChanging="lstClosingNotes_PageIndexChanging" EmptyDataText="No closing notes">
                                <Columns>
                                    <asp:BoundField DataField="timeOut" HeaderText="Date" DataFormatString="{0:g}" />
                                    <asp:BoundField DataField="comments" HeaderText="Comments" />
                                </Columns>
                            </asp:GridView>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                </div>

                <div class="buttons">
                    <asp:Button ID="cmdComplete" runat="server" Text="Check-Out" OnClick="cmdComplete_Click" ValidationGroup="valComplete" />
                    <asp:Button ID="cancelView" runat="server" Text="Close" OnClick="cancelView_Click" CausesValidation="false" />
                    <asp:Panel ID="WorkActions" runat="server">
                        <asp:Button ID="repeatAlert" runat="server" Text="Repeat Call-Out" OnClick="Announcment_Click" CausesValidation="false" />
                        <asp:DropDownList ID="moreActions" runat="server" onchange="doMoreAction(this);">
                            <asp:ListItem Value="">More actions...</asp:ListItem>
                            <asp:ListItem Value="1">Abandon</asp:ListItem>
                            <asp:ListItem Value="2">Check-Out and Open a Follow-Up</asp:ListItem>
                            <asp:ListItem Value="3">Reassign</asp:ListItem>
                            <asp:ListItem Value="4">Return to Queue</asp:ListItem>
                            <asp:ListItem Value="5">Transfer to Agent</asp:ListItem>
                        </asp:DropDownList>
                        <asp:Button ID="actionHandler" runat="server" Text="Go" OnClick="actionHandler_Click" CausesValidation="false" style="display:none" />
                    </asp:Panel>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>

        <asp:UpdatePanel ID="UpdatePanelPendingQueueWork" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <h3>Waiting in my queues</h3>
                <asp:GridView ID="lstPendingQueueWork" runat="server" AutoGenerateColumns="false" DataKeyNames="requestID" AllowPaging="true" PageSize="5" GridLines="None" CssClass="grid"
                    OnRowDataBound="lstPendingQueueWork_RowDataBound" OnRowCommand="lstPendingQueueWork_RowCommand" OnPageIndexChanging="lstPendingQueueWork_PageIndexChanging" EmptyDataText="No one is waiting">
                    <Columns>
                        <asp:TemplateField HeaderText="Name"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:BoundField DataField="timeIn" HeaderText="Time In" DataFormatString="{0:t}" />
                        <asp:ButtonField CommandName="viewRequest" Text="view" CausesValidation="false" />
                    </Columns>
                </asp:GridView>
                <asp:Button ID="cmdAddNewService" runat="server" Text="Add a Check-In for this Customer" OnClick="cmdAddNewService_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Add or change a service --%>
    <div id="AddService" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelAddService" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Service: <asp:DropDownList ID="lstAddServiceList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstAddServiceList_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="RequiredFieldValidator9" runat="server" ControlToValidate="lstAddServiceList" InitialValue="" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valAddService"></asp:RequiredFieldValidator>
                <asp:Panel ID="AddServiceOtherPanel" runat="server" Visible="false">
                    Other: <asp:TextBox ID="addServiceOther" runat="server" MaxLength="100"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="addServiceOther" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valAddService"></asp:RequiredFieldValidator>
                </asp:Panel>
                <asp:Button ID="cmdAddService" runat="server" Text="Save" OnClick="cmdAddService_Click" ValidationGroup="valAddService" />
                <asp:LinkButton ID="cmdCancelAddService" runat="server" OnClick="cmdCancelAddService_Click" CausesValidation="false">Cancel</asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Customer record --%>
    <div id="Customer" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelProps" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <table>
                    <tr><td>ID:</td><td><asp:Label ID="customerID" runat="server"></asp:Label></td></tr>
                    <tr><td><asp:Label ID="lblInternalCustomer" runat="server" Text="Customer Number:"></asp:Label><asp:Label ID="lblReqInternalCustNew" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="internalCustomerNumber" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="requireInternalCustIDNew" runat="server" ControlToValidate="internalCustomerNumber" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:CheckBox ID="naInternalCustomer" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naInternalCustomer_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="Label14" runat="server" Text="First Name:"></asp:Label></td>
                        <td><asp:TextBox ID="update_firstname" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="update_firstname" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator></td></tr>
                    <tr><td><asp:Label ID="lblMiddle" runat="server" Text="Middle Name:"></asp:Label><asp:Label ID="lblRequireMiddle" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_middle" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="requireMiddleName" runat="server" ControlToValidate="update_middle" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:CheckBox ID="naMiddlename" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naMiddlename_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="Label15" runat="server" Text="Last Name:"></asp:Label></td>
                        <td><asp:TextBox ID="update_lastname" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="update_lastname" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator></td></tr>
                    <tr><td><asp:Label ID="lblDOB" runat="server" Text="Date of Birth:"></asp:Label><asp:Label ID="lblRequireDOB" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_dob" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="requireDOB" runat="server" ControlToValidate="update_dob" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:Label ID="dobTip" runat="server" Text="mm/dd/yyyy" CssClass="tip"></asp:Label>
                            <asp:CheckBox ID="naDOB" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naDOB_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblSSN" runat="server" Text="SSN:"></asp:Label><asp:Label ID="lblRequireSSN" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_ssn" runat="server"></asp:TextBox>
                            <asp:RegularExpressionValidator ID="valSSN" runat="server" ControlToValidate="update_ssn" ValidationExpression="\d{3}-?\d{2}-?\d{4}" Text="Invalid" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RegularExpressionValidator>
                            <asp:RequiredFieldValidator ID="requireSSN" runat="server" ControlToValidate="update_ssn" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:Label ID="ssnTip" runat="server" Text="###-##-####" CssClass="tip"></asp:Label>
                            <asp:CheckBox ID="naSSN" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naSSN_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblAddress" runat="server" Text="Address:"></asp:Label><asp:Label ID="lblRequireAddress" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_address" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="requireAddress" runat="server" ControlToValidate="update_address" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:CheckBox ID="naAddress" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naAddress_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblCity" runat="server" Text="City:"></asp:Label><asp:Label ID="lblRequireCity" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_city" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="requireCity" runat="server" ControlToValidate="update_city" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:CheckBox ID="naCity" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naCity_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblState" runat="server" Text="State:"></asp:Label><asp:Label ID="lblRequireState" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_state" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="requireState" runat="server" ControlToValidate="update_state" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:CheckBox ID="naState" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naState_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblZip" runat="server" Text="Zip:"></asp:Label><asp:Label ID="lblRequireZip" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_zip" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="requireZip" runat="server" ControlToValidate="update_zip" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:CheckBox ID="naZip" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naZip_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblPhone" runat="server" Text="Phone:"></asp:Label><asp:Label ID="lblRequirePhone" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_phone" runat="server"></asp:TextBox>
                            <asp:RegularExpressionValidator ID="valPhone" runat="server" ControlToValidate="update_phone" ValidationExpression="((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}" Text="Invalid" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RegularExpressionValidator>
                            <asp:RequiredFieldValidator ID="requirePhone" runat="server" ControlToValidate="update_phone" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:Label ID="phoneTip" runat="server" Text="###-###-####" CssClass="tip"></asp:Label>
                            <asp:CheckBox ID="naPhone" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naPhone_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblMobile" runat="server" Text="Mobile:"></asp:Label><asp:Label ID="lblRequireMobile" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_mobile" runat="server"></asp:TextBox>
                            <asp:RegularExpressionValidator ID="valMobile" runat="server" ControlToValidate="update_mobile" ValidationExpression="((\(\d{3}\) ?)|(\d{3}-))?\d{3}-\d{4}" Text="Invalid" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RegularExpressionValidator>
                            <asp:RequiredFieldValidator ID="requireMobile" runat="server" ControlToValidate="update_mobile" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:Label ID="mobileTip" runat="server" Text="###-###-####" CssClass="tip"></asp:Label>
                            <asp:CheckBox ID="naMobile" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naMobile_CheckedChanged" /></td></tr>
                    <tr><td><asp:Label ID="lblEmail" runat="server" Text="Email:"></asp:Label><asp:Label ID="lblRequireEmail" runat="server" Visible="false" Text="*" CssClass="val"></asp:Label></td>
                        <td><asp:TextBox ID="update_email" runat="server"></asp:TextBox>
                            <asp:RegularExpressionValidator ID="valUpdateemail" runat="server" ControlToValidate="update_email" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" Text="Invalid" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RegularExpressionValidator>
                            <asp:RequiredFieldValidator ID="requireEmail" runat="server" ControlToValidate="update_email" Enabled="false" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valCustomer"></asp:RequiredFieldValidator>
                            <asp:CheckBox ID="naEmail" runat="server" Visible="false" Text="N/A" AutoPostBack="true" OnCheckedChanged="naEmail_CheckedChanged" /></td></tr>
                    <tr><td>Comments:</td><td><asp:TextBox ID="customerComment" runat="server" TextMode="MultiLine" Rows="2"></asp:TextBox></td></tr>
                </table>
                <asp:Table ID="customerDataCFEdit" runat="server"></asp:Table>
                <asp:Button ID="cmdSaveCustomer" runat="server" Text="Save" OnClick="cmdSaveCustomer_Click" ValidationGroup="valCustomer" />
                <asp:LinkButton ID="cmdCancelEdit" runat="server" OnClick="cmdCancelEdit_Click" CausesValidation="false">Cancel</asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Reassign to another queue/service --%>
    <div id="transfer-request" class="modal" style="display:none">
        <h3 class="modal-title">Reassign Request</h3>
        <asp:UpdatePanel ID="UpdatePanelTransfer" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Panel ID="assignServicePanel" runat="server" Visible="false">
                    This request has no service yet: choose its queue and service.
                </asp:Panel>
                <table>
                    <tr><td><asp:Label ID="Label12" runat="server" Text="Queue:"></asp:Label></td>
                        <td><asp:DropDownList ID="lstTransferQueue" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstTransferQueue_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                            <asp:RequiredFieldValidator ID="requireTransferQueue" runat="server" ControlToValidate="lstTransferQueue" InitialValue="" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valTransfer"></asp:RequiredFieldValidator></td></tr>
                    <tr><td><asp:Label ID="Label13" runat="server" Text="Service:"></asp:Label></td>
                        <td><asp:DropDownList ID="lstTransferService" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstTransferService_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator14" runat="server" ControlToValidate="lstTransferService" InitialValue="" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valTransfer"></asp:RequiredFieldValidator></td></tr>
                </table>
                <asp:Panel ID="otherTransferServicePanel" runat="server" Visible="false">
                    Other: <asp:TextBox ID="otherTransferService" runat="server" MaxLength="100"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator15" runat="server" ControlToValidate="otherTransferService" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valTransfer"></asp:RequiredFieldValidator>
                </asp:Panel>
                <asp:Button ID="cmdTransferRequest" runat="server" Text="Reassign" OnClick="cmdTransferRequest_Click" ValidationGroup="valTransfer" />
                <asp:LinkButton ID="cmdCancelTransfer" runat="server" OnClick="cmdCancelTransfer_Click" CausesValidation="false">Cancel</asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- View a request --%>
    <div id="mod_view" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelViewRequest" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <table>
                    <tr><td>Request:</td><td><asp:Label ID="mod_view_requestID" runat="server"></asp:Label></td></tr>
                    <tr><td>Name:</td><td><asp:Label ID="mod_view_name" runat="server"></asp:Label>
                        <asp:HyperLink ID="customerPicLarge" runat="server" Target="_blank"><asp:Image ID="mod_view_picture" runat="server" Visible="false" Width="80" /></asp:HyperLink></td></tr>
                    <tr><td><asp:Label ID="mod_view_accountID_label" runat="server" Text="Accounts:"></asp:Label></td><td><asp:Label ID="mod_view_accountID" runat="server"></asp:Label></td></tr>
                    <tr><td>Time In:</td><td><asp:Label ID="mod_view_timeIn" runat="server"></asp:Label></td></tr>
                    <tr><td>Service:</td><td><asp:Label ID="mod_view_service" runat="server"></asp:Label></td></tr>
                    <tr><td>Requested:</td><td><asp:Label ID="mod_view_requested" runat="server"></asp:Label></td></tr>
                    <tr><td>Comments:</td><td><asp:Label ID="mod_view_comments" runat="server"></asp:Label></td></tr>
                </table>
                <asp:Table ID="mod_view_custom_fields" runat="server"></asp:Table>
                <asp:Button ID="close_mod_view" runat="server" Text="Close" OnClick="close_mod_view_Click" OnClientClick="closeModal('#mod_view');" CausesValidation="false" />
                <asp:Panel ID="abdRequest" runat="server">
                    <a href="#" onclick="closeModal('#mod_view'); showModal('#abandon-request'); return false;">Abandon this request</a>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Abandon a request --%>
    <div id="abandon-request" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelAbandon" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Reason: <asp:TextBox ID="abandonReasonComment" runat="server" TextMode="MultiLine" Rows="2"></asp:TextBox>
                <asp:Button ID="submitAbandon" runat="server" Text="Abandon" OnClick="submitAbandon_Click" CausesValidation="false" />
                <asp:LinkButton ID="cmdCancelAbandon" runat="server" OnClick="cmdCancelAbandon_Click" CausesValidation="false">Cancel</asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Choose a counter --%>
    <div id="counter-selection" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelCounter" runat="server">
            <ContentTemplate>
                Counter: <asp:DropDownList ID="lstCounters" runat="server"></asp:DropDownList>
                <asp:Button ID="submitCounter" runat="server" Text="Select" OnClick="submitCounter_Click" CausesValidation="false" />
                <asp:Button ID="cancelCounter" runat="server" Text="Cancel" OnClick="cancelCounter_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
    <asp:UpdatePanel ID="UpdatePanelCalloutDisplay" runat="server">
        <ContentTemplate>
            <asp:Label ID="calloutdisplaynumber" runat="server" CssClass="callout"></asp:Label>
        </ContentTemplate>
    </asp:UpdatePanel>

    <%-- Join a queue --%>
    <div id="join-queue" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelJoinQueue" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Queue: <asp:DropDownList ID="joinQueueList" runat="server"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="RequiredFieldValidator16" runat="server" ControlToValidate="joinQueueList" InitialValue="" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valJoin"></asp:RequiredFieldValidator>
                <asp:Button ID="joinQueue" runat="server" Text="Join" OnClick="joinQueue_Click" ValidationGroup="valJoin" />
                <asp:Button ID="cancelJoin" runat="server" Text="Cancel" OnClick="cancelJoin_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Hand over to another agent --%>
    <div id="agent-transfer" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelAgent" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Agent: <asp:DropDownList ID="lstTransferAgent" runat="server"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="lstTransferAgent" InitialValue="" Text="Required" Display="Dynamic" CssClass="val" ValidationGroup="valAgent"></asp:RequiredFieldValidator>
                <asp:Button ID="transferToAgent" runat="server" Text="Transfer" OnClick="transferToAgent_Click" ValidationGroup="valAgent" />
                <asp:Button ID="cancelAgentTransfer" runat="server" Text="Cancel" OnClick="cancelAgentTransfer_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Card reader keyboard wedge --%>
    <div id="wedge-capture" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelWedge" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:TextBox ID="wedgeCap" runat="server" Visible="false"></asp:TextBox>
                Swipe the card: <asp:TextBox ID="wedgeInput" runat="server" autocomplete="off" onkeydown="if (event.keyCode == 13) { $('[id$=doWedgeCapture]').click(); return false; }"></asp:TextBox>
                <asp:Button ID="cancelWedge" runat="server" Text="Cancel" OnClick="cancelWedge_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanelDoCapture" runat="server">
            <ContentTemplate>
                <asp:Button ID="doWedgeCapture" runat="server" Text="Read" OnClick="doWedgeCapture_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- Restricted-access (flagged) records --%>
    <div id="ral-list-view" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelRAList" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:GridView ID="lstRARecords" runat="server" AutoGenerateColumns="false" DataKeyNames="UID" GridLines="None" CssClass="grid"
                    OnRowDataBound="lstRARecords_RowDataBound" OnRowCommand="lstRARecords_RowCommand">
                    <Columns>
                        <asp:TemplateField HeaderText="Name"><ItemTemplate></ItemTemplate></asp:TemplateField>
                        <asp:ButtonField CommandName="viewRecord" Text="view" CausesValidation="false" />
                    </Columns>
                </asp:GridView>
                <asp:Button ID="closeList" runat="server" Text="Close" OnClick="closeList_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
    <div id="ral-view" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelRAL" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <h3><asp:Label ID="ralName" runat="server"></asp:Label></h3>
                <asp:HyperLink ID="ralImageLarge" runat="server" Target="_blank"><asp:Image ID="ralImage" runat="server" Width="120" /></asp:HyperLink>
                <p><asp:Label ID="ralInstructions" runat="server"></asp:Label></p>
                <p><asp:Label ID="ralComments" runat="server"></asp:Label></p>
                <asp:Button ID="ralClose" runat="server" Text="Close" OnClick="ralClose_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <asp:Panel ID="CardReader" runat="server" Visible="false"></asp:Panel>
</asp:Content>
