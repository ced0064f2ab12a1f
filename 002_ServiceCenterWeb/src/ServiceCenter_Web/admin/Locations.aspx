<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.Locations" Title="Locations" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <script type="text/javascript">
        function showLocationDialog() { showModal('#location'); }
        function closeLocationDialog() { closeModal('#location'); }
    </script>
    <h2>Locations</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            Status:
            <asp:DropDownList ID="lstStatus" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstStatus_SelectedIndexChanged">
                <asp:ListItem Value="0">Inactive</asp:ListItem>
                <asp:ListItem Value="1">Active</asp:ListItem>
                <asp:ListItem Value="-1" Selected="True">All</asp:ListItem>
            </asp:DropDownList>
            <asp:GridView ID="lstLocations" runat="server" AutoGenerateColumns="false" DataKeyNames="locationID" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="lstLocations_PageIndexChanging" OnRowCommand="lstLocations_RowCommand" OnRowDataBound="lstLocations_RowDataBound">
                <Columns>
                    <asp:ButtonField ButtonType="Link" CommandName="cmdModifyLocation" DataTextField="locationName" HeaderText="Location" />
                    <asp:TemplateField HeaderText="Status" />
                    <asp:BoundField DataField="timezoneID" HeaderText="Time Zone" />
                    <asp:ButtonField ButtonType="Link" CommandName="cmdDeleteLocation" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No locations.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Label ID="lblLocationCount" runat="server" />
            <asp:Button ID="cmdCreate" runat="server" Text="New Location" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="location" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelLocation" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Label ID="Label1" runat="server" AssociatedControlID="locationName" Text="Name:" />
                <asp:TextBox ID="locationName" runat="server" MaxLength="50" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="locationName" ValidationGroup="location" ErrorMessage="Name is required" Display="Dynamic" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="locationName" ValidationGroup="location" ValidationExpression="^[^<>]*$" ErrorMessage="Invalid characters" Display="Dynamic" /><br />
                <asp:Label ID="Label2" runat="server" AssociatedControlID="waitTime" Text="Max. wait time:" />
                <asp:DropDownList ID="waitTime" runat="server" /><br />
                <asp:Label ID="Label4" runat="server" AssociatedControlID="offset" Text="Time zone:" />
                <asp:DropDownList ID="offset" runat="server" /><br />
                <asp:Label ID="Label3" runat="server" AssociatedControlID="status" Text="Status:" />
                <asp:DropDownList ID="status" runat="server">
                    <asp:ListItem Value="0">Inactive</asp:ListItem>
                    <asp:ListItem Value="1">Active</asp:ListItem>
                </asp:DropDownList><br />
                <asp:Button ID="cmdSubmit" runat="server" Text="Save" ValidationGroup="location" OnClick="cmdSubmit_Click" />
                <asp:LinkButton ID="cmdCancelLink" runat="server" Text="Cancel" CausesValidation="false" OnClick="cmdCancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
