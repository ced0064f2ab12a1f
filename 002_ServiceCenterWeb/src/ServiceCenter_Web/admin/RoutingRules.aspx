<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.RoutingRules" Title="Routing Rules" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Routing Rules</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:GridView ID="lstRules" runat="server" AutoGenerateColumns="false" DataKeyNames="RuleID" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstRules_PageIndexChanging" OnRowCommand="lstRules_RowCommand" OnRowDataBound="lstRules_RowDataBound">
                <Columns>
                    <asp:ButtonField ButtonType="Link" CommandName="modifyRule" DataTextField="RuleName" HeaderText="Rule" />
                    <asp:BoundField DataField="LocationName" HeaderText="Location" />
                    <asp:TemplateField HeaderText="Status" />
                    <asp:ButtonField ButtonType="Link" CommandName="deleteRule" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No routing rules.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="New Rule" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="rule" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelRule" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Name:
                <asp:TextBox ID="ruleName" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="ruleName" ValidationGroup="rule" ErrorMessage="Name is required" Display="Dynamic" /><br />
                Location:
                <asp:DropDownList ID="lstLocation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstLocation_SelectedIndexChanged" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="lstLocation" ValidationGroup="rule" ErrorMessage="Choose a location" Display="Dynamic" /><br />
                When:
                <asp:DropDownList ID="ruleType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ruleType_SelectedIndexChanged" />
                <asp:DropDownList ID="condition" runat="server" /><br />
                Condition 1:
                <asp:TextBox ID="condition1" runat="server" MaxLength="50" />
                <asp:DropDownList ID="conditionService" runat="server" Visible="false" />
                <asp:RequiredFieldValidator ID="requireCondition1" runat="server" ControlToValidate="condition1" ValidationGroup="rule" ErrorMessage="Condition 1 is required" Display="Dynamic" />
                <asp:RequiredFieldValidator ID="requireServiceCondition" runat="server" ControlToValidate="conditionService" ValidationGroup="rule" ErrorMessage="Choose a service" Display="Dynamic" Enabled="false" /><br />
                Condition 2:
                <asp:TextBox ID="condition2" runat="server" MaxLength="50" /><br />
                Route to:
                <asp:DropDownList ID="actionOptions" runat="server" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="actionOptions" ValidationGroup="rule" ErrorMessage="Choose an employee" Display="Dynamic" /><br />
                Otherwise:
                <asp:DropDownList ID="actionOptions2" runat="server" /><br />
                Status:
                <asp:DropDownList ID="status" runat="server">
                    <asp:ListItem Value="1">Active</asp:ListItem>
                    <asp:ListItem Value="0">Inactive</asp:ListItem>
                </asp:DropDownList><br />
                <asp:Button ID="cmdSave" runat="server" Text="Save" ValidationGroup="rule" OnClick="cmdSave_Click" />
                <asp:LinkButton ID="cmdCancelLink" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
