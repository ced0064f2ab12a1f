<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.reports.ExcelReportGenerator" Title="LobbyCentral - Excel report generator" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>Excel report generator</h2>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <div class="form-row"><label>Saved reports</label>
                    <asp:DropDownList ID="reportList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="reportList_SelectedIndexChanged" CausesValidation="false" />
                </div>
                <div class="form-row"><label>Start date</label><asp:TextBox ID="startDate" runat="server" placeholder="mm/dd/yyyy" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="startDate" CssClass="validator" Display="Dynamic" Text="Enter a start date." />
                </div>
                <div class="form-row"><label>End date</label><asp:TextBox ID="endDate" runat="server" placeholder="mm/dd/yyyy" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="endDate" CssClass="validator" Display="Dynamic" Text="Enter an end date." />
                </div>
                <div class="form-row"><label>Dates match on</label>
                    <asp:DropDownList ID="dateMatch" runat="server">
                        <asp:ListItem Value="timeIn" Text="Date in" Selected="True" />
                        <asp:ListItem Value="timeSeen" Text="Date seen" />
                        <asp:ListItem Value="timeOut" Text="Date out" />
                    </asp:DropDownList>
                </div>
                <div class="form-row"><label>Location</label>
                    <asp:DropDownList ID="location" runat="server" AutoPostBack="true" OnSelectedIndexChanged="location_SelectedIndexChanged" CausesValidation="false" />
                </div>
                <div class="form-row"><label>Customer queue</label>
                    <asp:DropDownList ID="lstQueue" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstQueue_SelectedIndexChanged" CausesValidation="false" />
                </div>
                <div class="form-row"><label>Work queue</label>
                    <asp:DropDownList ID="lstWorkQueues" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstWorkQueues_SelectedIndexChanged" CausesValidation="false" />
                </div>
                <div class="form-row"><label>Field</label>
                    <asp:DropDownList ID="field" runat="server" />
                    <asp:Button ID="addField" runat="server" Text="Add" OnClick="addField_Click" CausesValidation="false" />
                </div>
                <div class="form-row"><label>Custom field</label>
                    <asp:DropDownList ID="lstCustomFields" runat="server" />
                    <asp:Button ID="addCustomField" runat="server" Text="Add" OnClick="addCustomField_Click" CausesValidation="false" />
                </div>
                <asp:UpdatePanel ID="UpdatePanelFields" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <h3>Report fields</h3>
                        <asp:Table ID="tblFields" runat="server" CssClass="grid" />
                        <asp:Label ID="lblNoFields" runat="server" CssClass="error" Visible="false" Text="Add at least one field to the report." />
                    </ContentTemplate>
                </asp:UpdatePanel>
                <div class="form-row"><label>Sort by</label><asp:DropDownList ID="sortBy" runat="server" /></div>
                <div class="form-row"><label>E-mail the report to</label>
                    <asp:TextBox ID="email" runat="server" OnTextChanged="email_TextChanged" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="email" CssClass="validator" Display="Dynamic" Text="Enter an e-mail address." />
                    <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="email" CssClass="validator" Display="Dynamic"
                        ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" Text="Enter a valid e-mail address." />
                </div>
                <div class="form-row"><asp:Label ID="lblSave" runat="server" CssClass="label" Text="Save as (optional)" /><asp:TextBox ID="reportName" runat="server" /></div>
                <div class="form-row">
                    <asp:Button ID="runReport" runat="server" Text="Run report" OnClick="runReport_Click" />
                    <asp:Button ID="deleteReport" runat="server" Text="Delete report" OnClick="deleteReport_Click" CausesValidation="false" Visible="false" />
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div id="save-changes" class="modal">
        <h3>Save the changes?</h3>
        <asp:UpdatePanel ID="UpdatePanelChanges" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <p>This report has changed. Save the changes to the saved report?</p>
                <asp:Button ID="cmdSave" runat="server" Text="Save" OnClick="cmdSave_Click" CausesValidation="false" />
                <asp:Button ID="cmdCancel" runat="server" Text="Don't save" OnClick="cmdCancel_Click" CausesValidation="false" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
