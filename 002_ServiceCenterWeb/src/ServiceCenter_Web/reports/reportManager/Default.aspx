<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.reportManager.user_reportManager_Default" Title="LobbyCentral - Reports" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>Reports</h2>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Panel ID="UploadReportPanel" runat="server">
                    <asp:Button ID="cmdUpload" runat="server" Text="Upload a report" OnClick="cmdUpload_Click" CausesValidation="false" />
                </asp:Panel>
                <asp:GridView ID="lstReports" runat="server" CssClass="grid" AutoGenerateColumns="false" DataKeyNames="Index"
                    OnRowCommand="lstReports_RowCommand" OnRowDataBound="lstReports_RowDataBound" EmptyDataText="No reports have been uploaded.">
                    <Columns>
                        <asp:ButtonField ButtonType="Link" CommandName="cmdRun" DataTextField="Name" HeaderText="Report" />
                        <asp:BoundField DataField="Description" HeaderText="Description" />
                        <asp:BoundField DataField="ReportType" HeaderText="Type" />
                        <asp:ButtonField ButtonType="Link" CommandName="cmdDelete" Text="Delete" />
                        <asp:ButtonField ButtonType="Link" CommandName="cmdDownload" Text="Download" />
                    </Columns>
                </asp:GridView>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
