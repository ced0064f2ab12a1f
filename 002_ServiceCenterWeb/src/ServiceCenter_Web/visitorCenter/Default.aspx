<%@ Page Title="Visitor Log" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" EnableEventValidation="false" Inherits="ServiceCenter_Web.visitorCenter.Default" %>

<asp:Content ID="HeadContent" ContentPlaceHolderID="head" runat="server">
    <script type="text/javascript">
        // Client functions the visitor log's code-behind calls through RunJQueryScript.
        var notificationMethod = '<%= GetNotificationMethod() %>';
        if (window.jQuery && !$.blockUI) { $.blockUI = blockUI; $.unblockUI = unblockUI; }
        function showVisitorAdd(title) { $('#visitor-add .modal-title').text(title); showModal('#visitor-add'); }
        function closeVisitorAdd() { closeModal('#visitor-add'); }
        function showBadgePrint() { showModal('#visitor-badge'); }
        function openImage() { showModal('#visitor-image'); }
        // fills the badge with the visit and prints it (labelFile: the label layout chosen, from visitorCenter/labels)
        function printBadge(company, attendingTo, time, labelFile, name, image) {
            var $b = $('#badge');
            $b.find('.badge-name').text(name);
            $b.find('.badge-company').text(company);
            $b.find('.badge-host').text(attendingTo);
            $b.find('.badge-time').text(time);
            $b.find('.badge-image').attr('src', image ? 'data:image/jpeg;base64,' + image : '').toggle(!!image);
            $b.attr('data-label', labelFile);
            closeModal('#visitor-badge');
            $b.show();
            window.print();
            $b.hide();
        }
    </script>
</asp:Content>

<asp:Content ID="MainContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Visitor Log</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Button ID="addSchedule" runat="server" Text="Add Visitor" OnClick="addSchedule_Click" CausesValidation="false" />
            <asp:Button ID="cmdUploadLabel" runat="server" Text="Upload Label" OnClick="cmdUploadLabel_Click" CausesValidation="false" />
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:UpdatePanel ID="UpdatePanelAlert" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Panel ID="flaggedCustomerAlert" runat="server" Visible="false" CssClass="error">
                A visitor matches a restricted access record. Click the flag next to the name for the instructions.
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>

    <h3>Visitors Today</h3>
    <asp:UpdatePanel ID="UpdatePanelCurrent" runat="server">
        <ContentTemplate>
            <asp:GridView ID="lstVisitors" runat="server" AutoGenerateColumns="false" DataKeyNames="visitorID" AllowPaging="true" PageSize="20" GridLines="None" CssClass="grid"
                OnRowCreated="lstVisitors_RowCreated" OnRowDataBound="lstVisitors_RowDataBound" OnRowCommand="lstVisitors_RowCommand"
                OnPageIndexChanging="lstVisitors_PageIndexChanging" EmptyDataText="No visitors are signed in">
                <Columns>
                    <asp:TemplateField>
                        <ItemTemplate>
                            <asp:ImageButton ID="cmdImage" runat="server" AlternateText="photo" Width="40" CausesValidation="false" />
                            <asp:ImageButton ID="cmdFlag" runat="server" CommandName="viewFlagRecord" ImageUrl="~/images/visitor.gif" AlternateText="flagged" ToolTip="Restricted access record" CssClass="flag" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="firstName" HeaderText="First Name" />
                    <asp:BoundField DataField="lastName" HeaderText="Last Name" />
                    <asp:BoundField DataField="companyName" HeaderText="Company" />
                    <asp:BoundField DataField="timeIn" HeaderText="Signed In" DataFormatString="{0:t}" />
                    <asp:BoundField DataField="employeeName" HeaderText="Here to See" />
                    <asp:BoundField DataField="badgeNumber" HeaderText="Badge" />
                    <asp:ButtonField CommandName="cmdSignout" Text="sign out" CausesValidation="false" />
                    <asp:ButtonField CommandName="cmdPrint" Text="print badge" CausesValidation="false" />
                    <asp:ButtonField CommandName="cmdAssignBadge" Text="assign badge" CausesValidation="false" />
                </Columns>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <h3>Scheduled Visits</h3>
    <asp:UpdatePanel ID="UpdatePanelScheduled" runat="server">
        <ContentTemplate>
            <div class="form-row">
                Location: <asp:DropDownList ID="scheduledLocation" runat="server"></asp:DropDownList>
                From: <asp:TextBox ID="scheduledDateStart" runat="server" Width="90"></asp:TextBox>
                <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="scheduledDateStart" Operator="DataTypeCheck" Type="Date" ErrorMessage="Invalid date" CssClass="validator" Display="Dynamic" ValidationGroup="valScheduled"></asp:CompareValidator>
                To: <asp:TextBox ID="scheduledDateEnd" runat="server" Width="90"></asp:TextBox>
                <asp:CompareValidator ID="CompareValidator3" runat="server" ControlToValidate="scheduledDateEnd" Operator="DataTypeCheck" Type="Date" ErrorMessage="Invalid date" CssClass="validator" Display="Dynamic" ValidationGroup="valScheduled"></asp:CompareValidator>
                <asp:Button ID="cmdSearchScheduled" runat="server" Text="Search" OnClick="cmdSearchScheduled_Click" ValidationGroup="valScheduled" />
            </div>
            <asp:GridView ID="lstScheduled" runat="server" AutoGenerateColumns="false" DataKeyNames="visitorID" AllowPaging="true" PageSize="20" GridLines="None" CssClass="grid"
                OnRowDataBound="lstScheduled_RowDataBound" OnRowCommand="lstScheduled_RowCommand" OnPageIndexChanging="lstScheduled_PageIndexChanging"
                EmptyDataText="No scheduled visits">
                <Columns>
                    <asp:BoundField DataField="scheduledDateTime" HeaderText="Scheduled" DataFormatString="{0:g}" />
                    <asp:BoundField DataField="firstName" HeaderText="First Name" />
                    <asp:BoundField DataField="lastName" HeaderText="Last Name" />
                    <asp:BoundField DataField="companyName" HeaderText="Company" />
                    <asp:BoundField DataField="employeeName" HeaderText="Here to See" />
                    <asp:BoundField DataField="visitReason" HeaderText="Reason" />
                    <asp:ButtonField CommandName="cmdSignIn" Text="sign in" CausesValidation="false" />
                    <asp:ButtonField CommandName="cmdEdit" Text="edit" CausesValidation="false" />
                </Columns>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <%-- add or edit a visit --%>
    <div id="visitor-add" class="modal" style="display:none">
        <h3 class="modal-title">New Visitor</h3>
        <asp:UpdatePanel ID="UpdatePanelVisitorAdd" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><asp:Label ID="Label8" runat="server" CssClass="label" Text="First name:"></asp:Label>
                    <asp:TextBox ID="firstName" runat="server" MaxLength="100"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="firstName" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valVisit"></asp:RequiredFieldValidator></div>
                <div class="form-row"><asp:Label ID="Label9" runat="server" CssClass="label" Text="Last name:"></asp:Label>
                    <asp:TextBox ID="lastName" runat="server" MaxLength="100"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="lastName" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valVisit"></asp:RequiredFieldValidator></div>
                <div class="form-row"><span class="label">Company:</span> <asp:TextBox ID="company" runat="server" MaxLength="200"></asp:TextBox></div>
                <asp:RadioButtonList ID="visitType" runat="server" RepeatDirection="Horizontal" AutoPostBack="true" OnSelectedIndexChanged="visitType_SelectedIndexChanged" CausesValidation="false">
                    <asp:ListItem Value="0" Selected="True">Walk-in</asp:ListItem>
                    <asp:ListItem Value="1">Scheduled</asp:ListItem>
                </asp:RadioButtonList>
                <asp:Panel ID="scheduledVisitPanel" runat="server" Visible="false">
                    <div class="form-row"><span class="label">Location:</span> <asp:DropDownList ID="lstVisitLocation" runat="server"></asp:DropDownList></div>
                    <div class="form-row"><asp:Label ID="Label10" runat="server" CssClass="label" Text="Date (mm/dd/yyyy):"></asp:Label>
                        <asp:TextBox ID="visitDate" runat="server" Width="90"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="visitDate" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valVisit"></asp:RequiredFieldValidator>
                        <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="visitDate" ValidationExpression="\d{1,2}/\d{1,2}/\d{4}" ErrorMessage="Invalid date" CssClass="validator" Display="Dynamic" ValidationGroup="valVisit"></asp:RegularExpressionValidator></div>
                    <div class="form-row"><asp:Label ID="Label11" runat="server" CssClass="label" Text="Time (hh:mm AM):"></asp:Label>
                        <asp:TextBox ID="visitTime" runat="server" Width="90"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="visitTime" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valVisit"></asp:RequiredFieldValidator>
                        <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="visitTime" ValidationExpression="\d{1,2}:\d{2}\s?([AaPp][Mm])?" ErrorMessage="Invalid time" CssClass="validator" Display="Dynamic" ValidationGroup="valVisit"></asp:RegularExpressionValidator></div>
                </asp:Panel>
                <div class="form-row"><span class="label">Here to see:</span>
                    <asp:DropDownList ID="lstEmployee" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstEmployee_SelectedIndexChanged" CausesValidation="false"></asp:DropDownList>
                    <asp:TextBox ID="meetingWith" runat="server" Visible="false" placeholder="employee's name"></asp:TextBox></div>
                <div class="form-row"><span class="label">Reason for visit:</span> <asp:TextBox ID="visitReason" runat="server" MaxLength="500"></asp:TextBox></div>
                <div class="form-row"><asp:Label ID="lblBadgeNumber" runat="server" CssClass="label" Text="Badge number:"></asp:Label>
                    <asp:TextBox ID="badgeNumber" runat="server" MaxLength="50"></asp:TextBox></div>
                <div class="form-row"><asp:CheckBox ID="printVisitorBadge" runat="server" Text="Print a badge" /></div>
                <asp:Label ID="Label1" runat="server" Text=""></asp:Label>
                <div class="form-row">
                    <asp:Button ID="cmdSubmitVisit" runat="server" Text="Save" OnClick="cmdSubmitVisit_Click" ValidationGroup="valVisit" />
                    <asp:LinkButton ID="LinkButton1" runat="server" Visible="false" OnClick="LinkButton1_Click" CausesValidation="false">delete</asp:LinkButton>
                    <asp:LinkButton ID="cancelVisitAdd" runat="server" OnClick="cancelVisitAdd_Click" CausesValidation="false">cancel</asp:LinkButton>
                </div>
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
                <asp:LinkButton ID="cancelprint" runat="server" OnClick="cancelprint_Click" CausesValidation="false">cancel</asp:LinkButton>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <%-- upload a label file (a full postback: the file goes with the form) --%>
    <div id="upload-label" class="modal" style="display:none">
        <h3 class="modal-title">Upload Label File</h3>
        <div class="form-row">Label file (.xml or .label): <asp:FileUpload ID="FileUpload1" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="FileUpload1" ErrorMessage="Required" CssClass="validator" Display="Dynamic" ValidationGroup="valUpload"></asp:RequiredFieldValidator></div>
        <asp:Button ID="cmdUploadFile" runat="server" Text="Upload" OnClick="cmdUploadFile_Click" ValidationGroup="valUpload" />
        <asp:LinkButton ID="cancelUpload" runat="server" OnClick="cancelUpload_Click" CausesValidation="false">cancel</asp:LinkButton>
    </div>

    <div id="visitor-image" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelImage" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Image ID="visitorImage" runat="server" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <button type="button" onclick="closeModal('#visitor-image')">Close</button>
    </div>

    <%-- assign a badge number to a visitor --%>
    <div id="assign-badge" class="modal" style="display:none">
        <h3 class="modal-title">Assign Badge</h3>
        <asp:UpdatePanel ID="UpdatePanelBadgeAssignment" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><span class="label">Badge number:</span> <asp:TextBox ID="reassignBadgeNumber" runat="server" MaxLength="50"></asp:TextBox></div>
                <asp:Button ID="cmdAssign" runat="server" Text="Assign" OnClick="cmdAssign_Click" CausesValidation="false" />
                <asp:LinkButton ID="cancelAssignment" runat="server" OnClick="cancelAssignment_Click" CausesValidation="false">cancel</asp:LinkButton>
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

    <div id="badge" class="badge" style="display:none">
        <div class="badge-title">VISITOR</div>
        <img class="badge-image" alt="" style="display:none" />
        <div class="badge-name"></div>
        <div class="badge-company"></div>
        <div>Here to see: <span class="badge-host"></span></div>
        <div>Signed in: <span class="badge-time"></span></div>
    </div>
</asp:Content>
