<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.kiosksettings" Title="Kiosk Settings" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Kiosk Settings</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="panel-box">
                <asp:CheckBoxList ID="lstOptions" runat="server" />
                <div class="form-row"><asp:Label ID="lblIdle" runat="server" AssociatedControlID="idleMinutes" Text="Idle timeout:" /><asp:DropDownList ID="idleMinutes" runat="server" /></div>
                <div class="form-row"><asp:Label ID="lblConfirm" runat="server" AssociatedControlID="confirmationDisplay" Text="Show confirmation for:" /><asp:DropDownList ID="confirmationDisplay" runat="server" /></div>
                <div class="form-row"><asp:Label ID="lblLangTitle" runat="server" AssociatedControlID="langTitle" Text="Language screen title:" /><asp:TextBox ID="langTitle" runat="server" Width="360" /></div>
                <div class="form-row"><asp:Label ID="lblLangSubtitle" runat="server" AssociatedControlID="langSubtitle" Text="Language screen subtitle:" /><asp:TextBox ID="langSubtitle" runat="server" Width="360" /></div>
                <asp:Button ID="saveKiosk" runat="server" Text="Save" OnClick="saveKiosk_Click" />
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdatePanel ID="UpdatePanelWP" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <div class="panel-box">
                Wallpaper:<br />
                <asp:Image ID="wallpaper" runat="server" Width="400" /><br />
                <asp:LinkButton ID="lnkRemove" runat="server" Text="Remove wallpaper" CausesValidation="false" OnClick="cmdRemoveWallpaper_Click" />
                <asp:Button ID="updateImage" runat="server" Text="Show upload" CausesValidation="false" OnClick="updateImage_Click" style="display:none" />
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
