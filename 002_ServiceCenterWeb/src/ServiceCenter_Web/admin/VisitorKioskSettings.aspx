<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.VisitorKioskSettings" Title="Visitor Kiosk Settings" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Visitor Kiosk Settings</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="panel-box">
                <div class="form-row"><asp:Label ID="lblGreeting" runat="server" AssociatedControlID="greeting" Text="Greeting:" /><asp:TextBox ID="greeting" runat="server" Width="360" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="greeting" ValidationGroup="kiosk" ErrorMessage="Greeting is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:Label ID="lblSubtitle" runat="server" AssociatedControlID="subtitle" Text="Subtitle:" /><asp:TextBox ID="subtitle" runat="server" Width="360" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator8" runat="server" ControlToValidate="subtitle" ValidationGroup="kiosk" ErrorMessage="Subtitle is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:CheckBox ID="captureImage" runat="server" Text="Take the visitor's picture" /></div>
                <div class="form-row"><asp:CheckBox ID="employeeList" runat="server" Text="Free-form employee name (no employee list)" AutoPostBack="true" OnCheckedChanged="employeeList_CheckedChanged" /></div>
                Wallpaper:<br />
                <asp:Image ID="wallpaper" runat="server" Width="400" /><br />
                <asp:LinkButton ID="lnkRemove" runat="server" Text="Remove wallpaper" CausesValidation="false" OnClick="cmdRemoveWallpaper_Click" />
                <asp:Button ID="updateImage" runat="server" Text="Show upload" CausesValidation="false" OnClick="updateImage_Click" style="display:none" /><br />
                <asp:Button ID="saveKiosk" runat="server" Text="Save" ValidationGroup="kiosk" OnClick="saveKiosk_Click" />
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>
    <input type="file" id="wallpaperFile" accept="image/*" onchange="uploadWallpaper(this)" />
    <script type="text/javascript">
        function uploadWallpaper(input) {
            var data = new FormData();
            data.append('file', input.files[0]);
            $.ajax({ url: '<%= FileUploadHandler() %>', type: 'POST', data: data, processData: false, contentType: false })
                .done(function (result) { if (result == '1') { $('#<%= updateImage.ClientID %>').click(); } else { showDialogBox('Upload Failed', 'The file could not be uploaded.', '', 0, ''); } });
        }
    </script>
</asp:Content>
