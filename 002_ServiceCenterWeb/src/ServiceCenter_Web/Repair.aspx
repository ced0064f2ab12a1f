<%@ Page Title="Fix Requests" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.Repair" %>

<asp:Content ID="HeadContent" ContentPlaceHolderID="head" runat="server">
    <script type="text/javascript">
        // Client functions the code-behind calls through RunJQueryScript: the tabs (0 waiting, 1 broken, 2 in edit,
        // 3 mismatch, 4 closed without ticket, 5 in service) and their counts (the tabNCount hidden fields).
        var currentTab = 0;
        function setTab(index) {
            currentTab = parseInt(index, 10) || 0;
            $('.repair-tab').hide().eq(currentTab).show();
            $('.tab-link').removeClass('active').eq(currentTab).addClass('active');
            return false;
        }
        function setBadgeCount() {
            for (var i = 1; i <= 6; i++) {
                $('#badge' + i).text($('[id$=tab' + i + 'Count]').val());
            }
            setTab(currentTab);
        }
        $(function () {
            setTab(currentTab);
            if (window.Sys && Sys.WebForms && Sys.WebForms.PageRequestManager) {
                Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function () { setBadgeCount(); });
            }
        });
    </script>
</asp:Content>

<asp:Content ID="MainContent" ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box" style="max-width:none">
        <h2>Fix requests</h2>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><label>Location</label>
                    <asp:DropDownList ID="lstLocations" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstLocations_SelectedIndexChanged" /></div>
                <asp:HiddenField ID="tab1Count" runat="server" />
                <asp:HiddenField ID="tab2Count" runat="server" />
                <asp:HiddenField ID="tab3Count" runat="server" />
                <asp:HiddenField ID="tab4Count" runat="server" />
                <asp:HiddenField ID="tab5Count" runat="server" />
                <asp:HiddenField ID="tab6Count" runat="server" />
                <div class="tabs">
                    <a href="#" class="tab-link" onclick="return setTab(0);">Waiting since before today (<span id="badge1"></span>)</a> |
                    <a href="#" class="tab-link" onclick="return setTab(1);">Broken (<span id="badge2"></span>)</a> |
                    <a href="#" class="tab-link" onclick="return setTab(2);">In edit (<span id="badge3"></span>)</a> |
                    <a href="#" class="tab-link" onclick="return setTab(3);">Wait/service mismatch (<span id="badge4"></span>)</a> |
                    <a href="#" class="tab-link" onclick="return setTab(4);">Closed without ticket (<span id="badge5"></span>)</a> |
                    <a href="#" class="tab-link" onclick="return setTab(5);">In service since before today (<span id="badge6"></span>)</a>
                </div>

                <div class="repair-tab">
                    <asp:GridView ID="lstResults" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID,queueID"
                        AllowPaging="true" PageSize="20" EmptyDataText="No requests waiting since before today"
                        OnRowCommand="lstResults_RowCommand" OnRowDataBound="lstResults_RowDataBound" OnPageIndexChanging="lstResults_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="timeIn" HeaderText="Time in" />
                            <asp:BoundField DataField="lastName" HeaderText="Customer" />
                            <asp:BoundField DataField="serviceName" HeaderText="Service" />
                            <asp:BoundField DataField="status" HeaderText="Status" />
                            <asp:ButtonField CommandName="cmdUpdate" Text="Fix" />
                            <asp:ButtonField CommandName="cmdDelete" Text="Delete" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="deleteAllWaiting" runat="server" Text="Delete all" OnClick="deleteAllWaiting_Click" CausesValidation="false"
                        OnClientClick="return confirm('Delete all of these requests?');" />
                </div>

                <div class="repair-tab">
                    <asp:GridView ID="lstBroken" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID"
                        AllowPaging="true" PageSize="20" EmptyDataText="No broken requests"
                        OnRowCommand="lstBroken_RowCommand" OnPageIndexChanging="lstBroken_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="dateIn" HeaderText="In queue since" />
                            <asp:BoundField DataField="firstName" HeaderText="First name" />
                            <asp:BoundField DataField="lastName" HeaderText="Last name" />
                            <asp:BoundField DataField="queueName" HeaderText="Queue" />
                            <asp:ButtonField CommandName="cmdDelete" Text="Delete" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="deleteAllCorrupted" runat="server" Text="Delete all" OnClick="deleteAllCorrupted_Click" CausesValidation="false"
                        OnClientClick="return confirm('Delete all of these requests?');" />
                </div>

                <div class="repair-tab">
                    <asp:GridView ID="lstEdit" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID,queueID"
                        AllowPaging="true" PageSize="20" EmptyDataText="No requests in edit"
                        OnRowCommand="lstEdit_RowCommand" OnPageIndexChanging="lstEdit_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="timeIn" HeaderText="Time in" />
                            <asp:BoundField DataField="firstName" HeaderText="First name" />
                            <asp:BoundField DataField="lastName" HeaderText="Last name" />
                            <asp:BoundField DataField="queueName" HeaderText="Queue" />
                            <asp:ButtonField CommandName="cmdUpdate" Text="Fix" />
                            <asp:ButtonField CommandName="cmdDelete" Text="Delete" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="deleteAllInEdit" runat="server" Text="Delete all" OnClick="deleteAllInEdit_Click" CausesValidation="false"
                        OnClientClick="return confirm('Delete all of these requests?');" />
                </div>

                <div class="repair-tab">
                    <asp:GridView ID="lstMismatch" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID"
                        AllowPaging="true" PageSize="20" EmptyDataText="No wait/service time mismatches"
                        OnRowCommand="lstMismatch_RowCommand" OnRowDataBound="lstMismatch_RowDataBound" OnPageIndexChanging="lstMismatch_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="timeIn" HeaderText="Time in" />
                            <asp:BoundField DataField="waitTime" HeaderText="Wait (min)" />
                            <asp:BoundField DataField="serviceTime" HeaderText="Service (min)" />
                            <asp:BoundField DataField="firstName" HeaderText="First name" />
                            <asp:BoundField DataField="lastName" HeaderText="Last name" />
                            <asp:ButtonField CommandName="cmdUpdate" Text="Fix" />
                            <asp:ButtonField CommandName="cmdDelete" Text="Delete" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="deleteAllMismatch" runat="server" Text="Delete all" OnClick="deleteAllMismatch_Click" CausesValidation="false"
                        OnClientClick="return confirm('Delete all of these requests?');" />
                </div>

                <div class="repair-tab">
                    <asp:GridView ID="lstClosed" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID"
                        AllowPaging="true" PageSize="20" EmptyDataText="No closed requests without a ticket"
                        OnRowCommand="lstClosed_RowCommand" OnPageIndexChanging="lstClosed_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="timeIn" HeaderText="Time in" />
                            <asp:BoundField DataField="firstName" HeaderText="First name" />
                            <asp:BoundField DataField="lastName" HeaderText="Last name" />
                            <asp:BoundField DataField="queueName" HeaderText="Queue" />
                            <asp:ButtonField CommandName="cmdFix" Text="Fix" />
                            <asp:ButtonField CommandName="cmdDelete" Text="Delete" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="deleteAllInvalidClose" runat="server" Text="Delete all" OnClick="deleteAllInvalidClose_Click" CausesValidation="false"
                        OnClientClick="return confirm('Delete all of these requests?');" />
                </div>

                <div class="repair-tab">
                    <asp:GridView ID="lstInService" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="requestID,queueID"
                        AllowPaging="true" PageSize="20" EmptyDataText="No requests in service since before today"
                        OnRowCommand="lstInService_RowCommand" OnRowDataBound="lstInService_RowDataBound" OnPageIndexChanging="lstInService_PageIndexChanging">
                        <Columns>
                            <asp:BoundField DataField="requestID" HeaderText="Request" />
                            <asp:BoundField DataField="timeIn" HeaderText="Time in" />
                            <asp:BoundField DataField="lastName" HeaderText="Customer" />
                            <asp:BoundField DataField="serviceName" HeaderText="Service" />
                            <asp:ButtonField CommandName="cmdUpdate" Text="Fix" />
                            <asp:ButtonField CommandName="cmdDelete" Text="Delete" />
                        </Columns>
                    </asp:GridView>
                    <asp:Button ID="deleteAllInService" runat="server" Text="Delete all" OnClick="deleteAllInService_Click" CausesValidation="false"
                        OnClientClick="return confirm('Delete all of these requests?');" />
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="request-record" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelRequest" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <h3>Fix the request</h3>
                <div class="form-row"><label>Date in</label><asp:TextBox ID="dateIn" runat="server" /></div>
                <div class="form-row"><label>Time in</label><asp:TextBox ID="timeIn" runat="server" /></div>
                <div class="form-row"><label>Set the status to</label>
                    <asp:DropDownList ID="lstStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstStatus_SelectedIndexChanged" /></div>
                <div class="form-row"><label>Time seen</label><asp:TextBox ID="timeSeen" runat="server" Enabled="false" />
                    <asp:RequiredFieldValidator ID="valTimeSeen" runat="server" ControlToValidate="timeSeen" ValidationGroup="valRepair"
                        CssClass="validator" Display="Dynamic" Text="Required" Enabled="false" /></div>
                <div class="form-row"><label>Time completed</label><asp:TextBox ID="timeCompleted" runat="server" Enabled="false" />
                    <asp:RequiredFieldValidator ID="valTimeCompleted" runat="server" ControlToValidate="timeCompleted" ValidationGroup="valRepair"
                        CssClass="validator" Display="Dynamic" Text="Required" Enabled="false" /></div>
                <div class="form-row"><label>Completed by</label><asp:DropDownList ID="lstUser" runat="server" Enabled="false" />
                    <asp:RequiredFieldValidator ID="valCompletedBy" runat="server" ControlToValidate="lstUser" InitialValue="" ValidationGroup="valRepair"
                        CssClass="validator" Display="Dynamic" Text="Required" Enabled="false" /></div>
                <asp:Button ID="cmdUpdate" runat="server" Text="Update" OnClick="cmdUpdate_Click" ValidationGroup="valRepair" />
                <asp:Button ID="cmdCancel" runat="server" Text="Cancel" OnClick="cmdCancel_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
