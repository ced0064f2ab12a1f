<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.QMonitorAdMaint" Title="QMonitor Ads" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>QMonitor Ads and Messages</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="panel-box">
                <asp:Label ID="lblRotation" runat="server" AssociatedControlID="adRotation" Text="Ad rotation:" />
                <asp:DropDownList ID="adRotation" runat="server">
                    <asp:ListItem Value="5">5 seconds</asp:ListItem>
                    <asp:ListItem Value="10">10 seconds</asp:ListItem>
                    <asp:ListItem Value="15">15 seconds</asp:ListItem>
                    <asp:ListItem Value="30">30 seconds</asp:ListItem>
                    <asp:ListItem Value="60">60 seconds</asp:ListItem>
                </asp:DropDownList>
                <asp:Button ID="saveChanges" runat="server" Text="Save" CausesValidation="false" OnClick="saveChanges_Click" />
            </div>
            <h3>Ads</h3>
            <asp:GridView ID="lstAds" runat="server" AutoGenerateColumns="false" DataKeyNames="lutID" AllowPaging="true" PageSize="20" CssClass="grid"
                OnPageIndexChanging="lstAds_PageIndexChanging" OnRowCommand="lstAds_RowCommand">
                <Columns>
                    <asp:BoundField DataField="adFile" HeaderText="File" />
                    <asp:BoundField DataField="adDesc" HeaderText="Description" />
                    <asp:BoundField DataField="adSetName" HeaderText="Ad Set" />
                    <asp:ButtonField ButtonType="Link" CommandName="reassignAd" Text="Edit" />
                    <asp:ButtonField ButtonType="Link" CommandName="deleteAd" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No ads.</EmptyDataTemplate>
            </asp:GridView>
            <asp:Button ID="newAd" runat="server" Text="New Ad" CausesValidation="false" OnClick="cmdNewAd_Click" />
            <h3>Messages</h3>
            <asp:GridView ID="lstMessages" runat="server" AutoGenerateColumns="false" DataKeyNames="lutID" AllowPaging="true" PageSize="20" CssClass="grid"
                OnPageIndexChanging="lstMessages_PageIndexChanging" OnRowCommand="lstMessages_RowCommand">
                <Columns>
                    <asp:BoundField DataField="extDesc" HeaderText="Message" />
                    <asp:ButtonField ButtonType="Link" CommandName="deleteMsg" Text="Delete" />
                </Columns>
                <EmptyDataTemplate>No messages.</EmptyDataTemplate>
            </asp:GridView>
            <asp:TextBox ID="message" runat="server" Width="360" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="message" ValidationGroup="message" ErrorMessage="Enter a message" CssClass="validator" Display="Dynamic" />
            <asp:Button ID="addMessage" runat="server" Text="Add Message" ValidationGroup="message" OnClick="addMessage_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <div id="adprops" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelAd" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row">File: <asp:Label ID="adFilename" runat="server" /></div>
                <div class="form-row"><asp:Label ID="lblAdDesc" runat="server" AssociatedControlID="adDesc" Text="Description:" /><asp:TextBox ID="adDesc" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="adDesc" ValidationGroup="adprops" ErrorMessage="Description is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:Label ID="lblAdSetAssigned" runat="server" AssociatedControlID="adSetAssigned" Text="Ad set:" /><asp:DropDownList ID="adSetAssigned" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="adSetAssigned" ValidationGroup="adprops" ErrorMessage="Select an ad set" CssClass="validator" Display="Dynamic" /></div>
                <asp:Button ID="submitAdChange" runat="server" Text="Save" ValidationGroup="adprops" OnClick="submitAdChange_Click" />
                <asp:LinkButton ID="cancel" runat="server" Text="Cancel" CausesValidation="false" OnClick="cancel_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
    <div id="new-ad" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelNewAd" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><asp:Label ID="lblDesc" runat="server" AssociatedControlID="desc" Text="Description:" /><asp:TextBox ID="desc" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="desc" ValidationGroup="newad" ErrorMessage="Description is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:Label ID="lblAdSets" runat="server" AssociatedControlID="adSets" Text="Ad set:" /><asp:DropDownList ID="adSets" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="adSets_SelectedIndexChanged" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="adSets" ValidationGroup="newad" ErrorMessage="Select an ad set" CssClass="validator" Display="Dynamic" />
                    <asp:LinkButton ID="deleteAdSet" runat="server" Text="Delete this set" Visible="false" CausesValidation="false" OnClick="deleteAdSet_Click" OnClientClick="return confirm('Delete this ad set?');" /></div>
                <asp:Panel ID="NewAdSetPanel" runat="server" Visible="false">
                    <div class="form-row"><asp:Label ID="lblAdSetName" runat="server" AssociatedControlID="adSetName" Text="New set name:" /><asp:TextBox ID="adSetName" runat="server" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="adSetName" ValidationGroup="newad" ErrorMessage="Set name is required" CssClass="validator" Display="Dynamic" /></div>
                </asp:Panel>
                <asp:Button ID="uploadCompleted" runat="server" Text="Upload completed" CausesValidation="false" OnClick="uploadCompleted_Click" style="display:none" />
                <asp:Button ID="uploadAd" runat="server" Text="Save Ad" Enabled="false" ValidationGroup="newad" OnClick="uploadAd_Click" />
                <asp:Button ID="cancelUpload" runat="server" Text="Cancel" CausesValidation="false" OnClick="cancelUpload_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <div class="form-row">Image: <input type="file" id="adFile" accept="image/*" onchange="uploadAdFile(this)" /></div>
    </div>
    <script type="text/javascript">
        function uploadAdFile(input) {
            var data = new FormData();
            data.append('file', input.files[0]);
            $.ajax({ url: '<%= FileUploadHandler() %>', type: 'POST', data: data, processData: false, contentType: false })
                .done(function (result) { if (result == '1') { $('#<%= uploadCompleted.ClientID %>').click(); } else { showDialogBox('Upload Failed', 'The file could not be uploaded.', '', 0, ''); } });
        }
    </script>
</asp:Content>
