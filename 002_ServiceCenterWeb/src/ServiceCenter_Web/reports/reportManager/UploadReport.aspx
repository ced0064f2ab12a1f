<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.reportManager.UploadReport" Title="LobbyCentral - Upload a report" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>Upload a report</h2>
        <div class="form-row"><label>Report file (.mrt)</label><asp:FileUpload ID="FileUpload1" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="FileUpload1" CssClass="validator" Display="Dynamic" Text="Choose a report file." />
        </div>
        <div class="form-row"><label>Kind</label>
            <asp:RadioButtonList ID="directory" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
                <asp:ListItem Value="reports" Text="Report" Selected="True" />
                <asp:ListItem Value="graphs" Text="Graph" />
                <asp:ListItem Value="custom" Text="Custom" />
            </asp:RadioButtonList>
        </div>
        <div class="form-row">
            <asp:Button ID="cmdUpload" runat="server" Text="Upload" OnClick="cmdUpload_Click" />
            <asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" OnClick="cmdCancel_Click" CausesValidation="false" />
        </div>
    </div>
</asp:Content>
