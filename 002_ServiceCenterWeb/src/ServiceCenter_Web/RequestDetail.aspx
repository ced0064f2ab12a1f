<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.RequestDetail" Title="LobbyCentral - Request detail" %>
<asp:Content ContentPlaceHolderID="head" runat="server">
    <script>
        function openRequest() { showModal('#editRequest'); }
        function closeRequest() { closeModal('#editRequest'); }
        function resetTabHome() { window.scrollTo(0, 0); }
    </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Request detail</h2>
    <asp:UpdatePanel ID="UpdatePanelProps" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="form-row"><span class="label">Request ID</span><asp:Label ID="reqID" runat="server" /></div>
            <div class="form-row"><span class="label">Name</span><asp:Label ID="name" runat="server" /></div>
            <div class="form-row"><span class="label">Status</span><asp:Label ID="status" runat="server" /></div>
            <div class="form-row"><span class="label">Queue</span><asp:Label ID="serviceQueue" runat="server" /></div>
            <div class="form-row"><span class="label">Date</span><asp:Label ID="requestDate" runat="server" /></div>
            <div class="form-row"><asp:Label ID="lblTimeInTitle" runat="server" CssClass="label" Text="Time in:" /><asp:Label ID="timeIn" runat="server" /></div>
            <div class="form-row"><asp:Label ID="Label1" runat="server" CssClass="label" Text="Time seen:" /><asp:Label ID="timeSeen" runat="server" /></div>
            <div class="form-row"><asp:Label ID="lblTimeOutTitle" runat="server" CssClass="label" Text="Time out:" /><asp:Label ID="timeOut" runat="server" /></div>
            <div class="form-row"><asp:Label ID="lblWaitTimeTitle" runat="server" CssClass="label" Text="Wait time:" /><asp:Label ID="lblWaitTime" runat="server" /></div>
            <div class="form-row"><asp:Label ID="lbl" runat="server" CssClass="label" Text="Service time:" /><asp:Label ID="lblServiceTime" runat="server" /></div>
            <div class="form-row"><span class="label">Completed by</span><asp:Label ID="completedBy" runat="server" /></div>
            <div class="form-row"><span class="label">Referred by</span><asp:Label ID="lblReferred" runat="server" /></div>
            <div class="form-row"><span class="label">Customer comments</span><asp:Label ID="custComments" runat="server" /></div>
            <div class="form-row"><span class="label">Closing comments</span><asp:Label ID="comments" runat="server" /></div>
            <div class="form-row"><span class="label">Picture</span><asp:Label ID="nocustomerPic" runat="server" Text="No picture" />
                <asp:HyperLink ID="customerPicLarge" runat="server" Target="_blank"><asp:Image ID="customerPic" runat="server" Visible="false" Width="120px" /></asp:HyperLink></div>
            <h3>Attachments</h3>
            <asp:GridView ID="lstAttachments" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="attachmentID"
                OnRowCommand="lstAttachments_RowCommand" OnRowDataBound="lstAttachments_RowDataBound">
                <Columns>
                    <asp:BoundField HeaderText="File" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdDownload" Text="Download" />
                </Columns>
                <EmptyDataTemplate>No attachments.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Table ID="tblCustomFields" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>

    <h3>Services</h3>
    <asp:UpdatePanel ID="UpdatePanelServices" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:GridView ID="lstService" runat="server" CssClass="grid" AutoGenerateColumns="false" OnRowDataBound="lstService_RowDataBound">
                <Columns>
                    <asp:BoundField HeaderText="Service" />
                    <asp:BoundField DataField="timeStart" HeaderText="Start" DataFormatString="{0:MM/dd/yyyy hh:mm tt}" />
                    <asp:BoundField DataField="timeEnd" HeaderText="End" DataFormatString="{0:MM/dd/yyyy hh:mm tt}" />
                </Columns>
                <EmptyDataTemplate>No services.</EmptyDataTemplate>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <h3><asp:Label ID="productInterestTitle" runat="server" /></h3>
    <asp:UpdatePanel ID="UpdatePanelXSell" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:GridView ID="lstCrossSell" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="crossSellID"
                OnRowCommand="lstCrossSell_RowCommand" OnRowDataBound="lstCrossSell_RowDataBound">
                <Columns>
                    <asp:BoundField DataField="itemName" HeaderText="Item" />
                    <asp:BoundField HeaderText="Interest" />
                    <asp:BoundField DataField="comments" HeaderText="Comments" />
                    <asp:BoundField DataField="userName" HeaderText="By" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdRemovedXSell" Text="Remove" />
                </Columns>
                <EmptyDataTemplate>No items.</EmptyDataTemplate>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <h3>Tickets</h3>
    <asp:UpdatePanel ID="UpdatePanelTickets" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:GridView ID="lstTickets" runat="server" CssClass="grid" AutoGenerateColumns="false" OnRowDataBound="lstTickets_RowDataBound">
                <Columns>
                    <asp:BoundField DataField="userName" HeaderText="User" />
                    <asp:BoundField HeaderText="Seen" />
                    <asp:BoundField HeaderText="Out" />
                    <asp:BoundField DataField="queueName" HeaderText="Queue" />
                    <asp:BoundField DataField="comments" HeaderText="Comments" />
                    <asp:BoundField HeaderText="Action" />
                </Columns>
                <EmptyDataTemplate>No tickets.</EmptyDataTemplate>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Always">
        <ContentTemplate>
            <asp:Button ID="cmdClose" runat="server" Text="Close" CausesValidation="false" OnClick="cmdClose_Click" />
            <asp:Button ID="cmdEdit" runat="server" Text="Edit" CausesValidation="false" Visible="false" OnClick="cmdEdit_Click" />
            <asp:Button ID="cmdDelete" runat="server" Text="Delete" CausesValidation="false" Visible="false"
                OnClientClick="return confirm('Delete this request?');" OnClick="cmdDelete_Click1" />
        </ContentTemplate>
    </asp:UpdatePanel>

    <div id="editRequest" class="modal">
        <asp:UpdatePanel ID="UpdatePanelRequest" runat="server" UpdateMode="Always">
            <ContentTemplate>
                <h3>Edit request</h3>
                <div class="form-row"><span class="label">Status</span><asp:Label ID="requestStatus" runat="server" /></div>
                <div class="form-row"><label>Date / time in</label>
                    <asp:TextBox ID="dateInEdit" runat="server" CssClass="datepicker" Width="100px" />
                    <asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="dateInEdit" Operator="DataTypeCheck" Type="Date" CssClass="validator" Display="Dynamic" Text="Invalid date" />
                    <asp:TextBox ID="timeInEdit" runat="server" Width="100px" />
                    <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="timeInEdit" CssClass="validator" Display="Dynamic" Text="Invalid time"
                        ValidationExpression="^((([0]?[1-9]|1[0-2])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?( )?(AM|am|aM|Am|PM|pm|pM|Pm))|(([0]?[0-9]|1[0-9]|2[0-3])(:|\.)[0-5][0-9]((:|\.)[0-5][0-9])?))$" /></div>
                <h4>Work tickets</h4>
                <asp:Table ID="tblTickets" runat="server">
                    <asp:TableHeaderRow ID="TableHeaderRow1" runat="server">
                        <asp:TableHeaderCell ID="TableHeaderCell1" runat="server" Text="Date seen" />
                        <asp:TableHeaderCell ID="TableHeaderCell2" runat="server" Text="Time seen" />
                        <asp:TableHeaderCell ID="TableHeaderCell3" runat="server" Text="Date out" />
                        <asp:TableHeaderCell ID="TableHeaderCell4" runat="server" Text="Time out" />
                        <asp:TableHeaderCell ID="TableHeaderCell5" runat="server" Text="Action" />
                    </asp:TableHeaderRow>
                </asp:Table>
                <h4>Services</h4>
                <asp:UpdatePanel ID="UpdatePanelWorkedServices" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <asp:Table ID="tblServices" runat="server">
                            <asp:TableHeaderRow ID="TableHeaderRow2" runat="server">
                                <asp:TableHeaderCell ID="TableHeaderCell6" runat="server" Text="Service" />
                                <asp:TableHeaderCell ID="TableHeaderCell7" runat="server" Text="Start" />
                                <asp:TableHeaderCell ID="TableHeaderCell8" runat="server" Text="End" />
                            </asp:TableHeaderRow>
                        </asp:Table>
                    </ContentTemplate>
                </asp:UpdatePanel>
                <div class="form-row"><label>Customer comments</label><asp:TextBox ID="openComments" runat="server" TextMode="MultiLine" Rows="2" Width="300px" /></div>
                <div class="form-row"><label>Closing comments</label><asp:TextBox ID="closingComments" runat="server" TextMode="MultiLine" Rows="2" Width="300px" /></div>
                <div class="form-row"><label>Completed by</label><asp:DropDownList ID="lstCompleteBy" runat="server" /></div>
                <div class="form-row"><label>Referred by</label><asp:DropDownList ID="lstReferBy" runat="server" /></div>
                <asp:Button ID="cmdSumbitEdit" runat="server" Text="Save" OnClick="cmdSumbitEdit_Click" />
                <asp:LinkButton ID="cmdCancelEdit" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancelEdit_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
