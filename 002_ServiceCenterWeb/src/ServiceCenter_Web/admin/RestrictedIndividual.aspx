<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.RestrictedIndividual" Title="Restricted Individual" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Restricted Individual</h2>
    <asp:UpdatePanel ID="UpdatePanelPerson" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            First name:
            <asp:TextBox ID="firstName" runat="server" MaxLength="50" />
            <asp:RequiredFieldValidator ID="requiredField" runat="server" ControlToValidate="firstName" ValidationGroup="person" ErrorMessage="First name is required" Display="Dynamic" /><br />
            Last name:
            <asp:TextBox ID="lastName" runat="server" MaxLength="50" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="lastName" ValidationGroup="person" ErrorMessage="Last name is required" Display="Dynamic" /><br />
            Instructions:<br />
            <asp:TextBox ID="instructions" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /><br />
            Comments:<br />
            <asp:TextBox ID="comments" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /><br />
            <asp:Image ID="photo" runat="server" ImageUrl="~/images/visitor.gif" AlternateText="Photo" /><br />
            <asp:LinkButton ID="lnkRemove" runat="server" Text="Remove photo" Visible="false" CausesValidation="false" OnClick="lnkRemove_Click" />
            <asp:Button ID="updateImage" runat="server" Text="Show uploaded photo" CausesValidation="false" OnClick="updateImage_Click" style="display:none" /><br />
            <asp:Button ID="saveChange" runat="server" Text="Save" ValidationGroup="person" OnClick="saveChange_Click" />
            <asp:Button ID="cancelChange" runat="server" Text="Cancel" CausesValidation="false" OnClick="cancelChange_Click" />
            <asp:Button ID="deleteRecord" runat="server" Text="Delete" CausesValidation="false" OnClick="deleteRecord_Click" OnClientClick="return confirm('Delete this record?');" />
        </ContentTemplate>
    </asp:UpdatePanel>
    Photo: <input type="file" id="photoFile" accept="image/*" />
    <script>
        /* the photo goes to the upload handler (into the session), then the page shows it */
        $('#photoFile').on('change', function () {
            var data = new FormData();
            data.append('file', this.files[0]);
            $.ajax({ url: '<%= FileUploadHandler() %>', type: 'POST', data: data, processData: false, contentType: false,
                success: function (result) { if (result == '1') { $('#<%= updateImage.ClientID %>').click(); } } });
        });
    </script>
</asp:Content>
