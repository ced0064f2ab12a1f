<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.reports.reportManager.ViewReport" Title="LobbyCentral - Report" %>
<%@ Register Assembly="Stubs" Namespace="Stimulsoft.Report.Web" TagPrefix="sti" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2><asp:Label ID="reportTitle" runat="server" /></h2>
        <p>
            <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="~/reports/reportManager/Default.aspx" Text="Back to the reports" />
            | <asp:LinkButton ID="refresh" runat="server" Text="Run again" OnClick="runAgain_Click" CausesValidation="false" />
        </p>
        <sti:StiWebViewer ID="webViewer" runat="server" />
    </div>
</asp:Content>
