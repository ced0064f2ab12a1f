<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.CustomFields" Title="Custom Fields" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Custom Fields</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:GridView ID="lstFields" runat="server" AutoGenerateColumns="false" DataKeyNames="fieldID" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstFields_PageIndexChanging" OnRowCommand="lstFields_RowCommand" OnRowDataBound="lstFields_RowDataBound">
                <Columns>
                    <asp:ButtonField ButtonType="Link" CommandName="editField" DataTextField="fieldName" HeaderText="Field" />
                    <asp:TemplateField HeaderText="Screen" />
                    <asp:CheckBoxField DataField="isRequired" HeaderText="Required" />
                    <asp:ButtonField ButtonType="Link" CommandName="deleteField" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No custom fields.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="New Field" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="custom-field" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelField" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                Name:
                <asp:TextBox ID="fieldName" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="fieldName" ValidationGroup="field" ErrorMessage="Name is required" Display="Dynamic" /><br />
                Screen:
                <asp:DropDownList ID="lstScreenChoice" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstScreenChoice_SelectedIndexChanged" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="lstScreenChoice" InitialValue="" ValidationGroup="field" ErrorMessage="Choose a screen" Display="Dynamic" /><br />
                <asp:CheckBox ID="isRequired" runat="server" Text="Required" />
                <asp:CheckBox ID="enabled" runat="server" Text="Enabled" Checked="true" /><br />
                Type:
                <asp:DropDownList ID="fieldType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="fieldType_SelectedIndexChanged" /><br />
                <asp:Label ID="Label3" runat="server" AssociatedControlID="ddList" Text="List items (one per line):" Visible="false" />
                <asp:TextBox ID="ddList" runat="server" TextMode="MultiLine" Rows="5" Visible="false" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="ddList" ValidationGroup="field" ErrorMessage="Enter the list items" Display="Dynamic" Visible="false" /><br />
                Show in:
                <asp:CheckBoxList ID="showIn" runat="server" RepeatLayout="Flow">
                    <asp:ListItem Value="pending">Pending list</asp:ListItem>
                    <asp:ListItem Value="service">Service screen</asp:ListItem>
                    <asp:ListItem Value="qmonitor">QMonitor</asp:ListItem>
                </asp:CheckBoxList><br />
                <asp:Button ID="cmdSubmit" runat="server" Text="Save" ValidationGroup="field" OnClick="cmdSubmit_Click" />
                <asp:LinkButton ID="lnkCancel" runat="server" Text="Cancel" CausesValidation="false" OnClick="lnkCancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
