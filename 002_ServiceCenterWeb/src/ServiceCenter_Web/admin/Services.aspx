<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.Services" Title="Services" %>
<%@ Register TagPrefix="cc" Namespace="ServiceCenter_Web.customControls" Assembly="ServiceCenter_Web" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Services</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            Status:
            <asp:DropDownList ID="lstStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstStatus_SelectedIndexChanged">
                <asp:ListItem Value="0">Inactive</asp:ListItem>
                <asp:ListItem Value="1" Selected="True">Active</asp:ListItem>
                <asp:ListItem Value="-1">All</asp:ListItem>
            </asp:DropDownList>
            <asp:GridView ID="lstServices" runat="server" AutoGenerateColumns="false" DataKeyNames="serviceID" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstServices_PageIndexChanging" OnRowCommand="lstServices_RowCommand" OnRowDataBound="lstServices_RowDataBound">
                <Columns>
                    <asp:ButtonField ButtonType="Link" CommandName="cmdModifyService" DataTextField="serviceName" HeaderText="Service" />
                    <asp:TemplateField HeaderText="Kiosk Description" />
                    <asp:TemplateField HeaderText="Default" />
                    <asp:BoundField DataField="itemName" HeaderText="Category" />
                    <asp:TemplateField HeaderText="Status" />
                    <asp:BoundField DataField="colorCode" HeaderText="Color" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdDeleteService" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No services.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="New Service" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="service" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelService" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Label ID="Label1" runat="server" AssociatedControlID="serviceName" Text="Name:" />
                <asp:TextBox ID="serviceName" runat="server" MaxLength="100" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="serviceName" ValidationGroup="service" ErrorMessage="Name is required" Display="Dynamic" /><br />
                Kiosk description:
                <asp:TextBox ID="kioskDescription" runat="server" MaxLength="200" />
                <asp:CheckBox ID="defaultDescription" runat="server" Text="Use as the default description" /><br />
                Show in kiosk:
                <asp:DropDownList ID="showInKiosk" runat="server">
                    <asp:ListItem Value="True">Yes</asp:ListItem>
                    <asp:ListItem Value="False">No</asp:ListItem>
                </asp:DropDownList><br />
                <asp:Label ID="Label2" runat="server" AssociatedControlID="lstCategory" Text="Category:" />
                <asp:DropDownList ID="lstCategory" runat="server" /><br />
                <asp:Label ID="Label4" runat="server" AssociatedControlID="priority" Text="Priority:" />
                <asp:DropDownList ID="priority" runat="server" />
                Duration:
                <asp:DropDownList ID="duration" runat="server">
                    <asp:ListItem Value="5">5 minutes</asp:ListItem>
                    <asp:ListItem Value="10">10 minutes</asp:ListItem>
                    <asp:ListItem Value="15">15 minutes</asp:ListItem>
                    <asp:ListItem Value="20">20 minutes</asp:ListItem>
                    <asp:ListItem Value="30" Selected="True">30 minutes</asp:ListItem>
                    <asp:ListItem Value="45">45 minutes</asp:ListItem>
                    <asp:ListItem Value="60">60 minutes</asp:ListItem>
                    <asp:ListItem Value="90">90 minutes</asp:ListItem>
                    <asp:ListItem Value="120">120 minutes</asp:ListItem>
                </asp:DropDownList><br />
                <asp:Label ID="Label6" runat="server" AssociatedControlID="colorCode" Text="Color:" />
                <asp:TextBox ID="colorCode" runat="server" MaxLength="7" AutoPostBack="true" OnTextChanged="colorCode_TextChanged" />
                <asp:Panel ID="bgColorTester" runat="server" Width="20px" Height="20px" BorderStyle="Solid" BorderWidth="1px" /><br />
                <asp:Label ID="Label3" runat="server" AssociatedControlID="status" Text="Status:" />
                <asp:DropDownList ID="status" runat="server" /><br />
                <asp:Label ID="Label5" runat="server" AssociatedControlID="notes" Text="Notes:" />
                <asp:TextBox ID="notes" runat="server" TextMode="MultiLine" Rows="3" /><br />
                E-mail notification list (one address per line):
                <asp:TextBox ID="emailList" runat="server" TextMode="MultiLine" Rows="3" /><br />
                Add to queue:
                <cc:OptGroupControl ID="lstQueue" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstQueue_SelectedIndexChanged" />
                <asp:Button ID="cmdAddQueue" runat="server" Text="Add" OnClick="lstQueue_SelectedIndexChanged" CausesValidation="false" /><br />
                <asp:Label ID="lblQueueList" runat="server" Text="Queues offering this service:" />
                <asp:GridView ID="queueList" runat="server" AutoGenerateColumns="false" OnRowCommand="queueList_RowCommand">
                    <Columns>
                        <asp:BoundField DataField="QueueName" HeaderText="Queue" />
                        <asp:ButtonField ButtonType="Link" CommandName="removeQueue" Text="Remove" />
                    </Columns>
                </asp:GridView>
                <asp:Label ID="lblQueueNeeded" runat="server" Text="Add the service to at least one queue." ForeColor="Red" Visible="false" /><br />
                <asp:Button ID="cmdSubmit" runat="server" Text="Save" ValidationGroup="service" OnClick="cmdSubmit_Click" />
                <asp:Button ID="cmdSaveNew" runat="server" Text="Save and New" ValidationGroup="service" OnClick="cmdSaveNew_Click" />
                <asp:LinkButton ID="cmdCancelLink" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
