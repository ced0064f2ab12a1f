<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.QMonitorMaint" Title="QMonitor" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>QMonitor</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <div class="panel-box">
                <div class="form-row"><asp:Label ID="lblReportTo" runat="server" AssociatedControlID="reportToMsg" Text="Report-to message:" /><asp:TextBox ID="reportToMsg" runat="server" Width="360" /></div>
                <asp:Button ID="save" runat="server" Text="Save" OnClick="save_Click" />
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
