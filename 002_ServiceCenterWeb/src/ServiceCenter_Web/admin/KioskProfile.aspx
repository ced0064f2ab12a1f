<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.KioskProfile" Title="Kiosk Profiles" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Kiosk Profiles</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:GridView ID="lstProfiles" runat="server" AutoGenerateColumns="false" DataKeyNames="lutID" AllowPaging="true" PageSize="20" CssClass="grid"
                OnPageIndexChanging="lstProfiles_PageIndexChanging" OnRowCommand="lstProfiles_RowCommand">
                <Columns>
                    <asp:ButtonField ButtonType="Link" CommandName="modifyProfile" DataTextField="profileName" HeaderText="Profile" />
                    <asp:BoundField DataField="locationName" HeaderText="Location" />
                    <asp:BoundField DataField="token" HeaderText="Token" />
                    <asp:ButtonField ButtonType="Link" CommandName="deleteProfile" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No kiosk profiles.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="cmdCreate" runat="server" Text="New Profile" CausesValidation="false" OnClick="cmdCreate_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="profile" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelProfile" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><asp:Label ID="lblName" runat="server" AssociatedControlID="profileName" Text="Name:" /><asp:TextBox ID="profileName" runat="server" MaxLength="50" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="profileName" ValidationGroup="profile" ErrorMessage="Name is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:Label ID="lblLocation" runat="server" AssociatedControlID="location" Text="Location:" /><asp:DropDownList ID="location" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="location_SelectedIndexChanged" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="location" ValidationGroup="profile" ErrorMessage="Location is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:CheckBox ID="displayAllQueues" runat="server" Text="Display all queues" Checked="true" AutoPostBack="true" OnCheckedChanged="displayAllQueues_CheckedChanged" /></div>
                <asp:CheckBoxList ID="queueList" runat="server" Enabled="false" AutoPostBack="true" OnSelectedIndexChanged="queueList_SelectedIndexChanged" />
                <div class="form-row"><asp:CheckBox ID="hideServices" runat="server" Text="Hide services" /></div>
                <div class="form-row"><asp:CheckBox ID="limitLastName" runat="server" Text="Ask only the first letter of the last name" /></div>
                <div class="form-row"><asp:Label ID="lblKeyboard" runat="server" AssociatedControlID="keyboardOption" Text="On-screen keyboard:" />
                    <asp:DropDownList ID="keyboardOption" runat="server">
                        <asp:ListItem Value="False">No</asp:ListItem>
                        <asp:ListItem Value="True">Yes</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><asp:Label ID="lblOsk" runat="server" AssociatedControlID="oskBtn" Text="Keyboard buttons:" />
                    <asp:DropDownList ID="oskBtn" runat="server">
                        <asp:ListItem Value="1.2">Small</asp:ListItem>
                        <asp:ListItem Value="3.2">Medium</asp:ListItem>
                        <asp:ListItem Value="4.2">Large</asp:ListItem>
                        <asp:ListItem Value="5.2">Extra large</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><asp:Label ID="lblCard" runat="server" AssociatedControlID="cardSwipe" Text="Card swipe profile:" /><asp:DropDownList ID="cardSwipe" runat="server" /></div>
                <div class="form-row"><asp:Label ID="lblEmail" runat="server" AssociatedControlID="emailNotification" Text="E-mail notification:" />
                    <asp:DropDownList ID="emailNotification" runat="server">
                        <asp:ListItem Value="True">Yes</asp:ListItem>
                        <asp:ListItem Value="False">No</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><asp:Label ID="lblPhone" runat="server" AssociatedControlID="phoneCheckin" Text="Check in by phone number:" />
                    <asp:DropDownList ID="phoneCheckin" runat="server">
                        <asp:ListItem Value="False">No</asp:ListItem>
                        <asp:ListItem Value="True">Yes</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><asp:Label ID="lblBackground" runat="server" AssociatedControlID="background" Text="Show wallpaper:" />
                    <asp:DropDownList ID="background" runat="server">
                        <asp:ListItem Value="True">Yes</asp:ListItem>
                        <asp:ListItem Value="False">No</asp:ListItem>
                    </asp:DropDownList></div>
                <div class="form-row"><asp:CheckBox ID="useLandingPage" runat="server" Text="Use content (landing) pages" /></div>
                <asp:HyperLink ID="supportURL" runat="server" Text="Help" Target="_blank" /><br />
                <asp:Button ID="submit" runat="server" Text="Save" ValidationGroup="profile" OnClick="submit_Click" />
                <asp:LinkButton ID="cancel" runat="server" Text="Cancel" CausesValidation="false" OnClick="cancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
