<%@ Page Language="C#" MasterPageFile="~/Site.Master" Inherits="ServiceCenter_Web.metrics.Default" Title="LobbyCentral - Metrics" %>
<%@ Register TagPrefix="uc" TagName="LocationStatus" Src="~/metrics/LocationStatus.ascx" %>
<%@ Register TagPrefix="uc" TagName="OpenRequests" Src="~/reports/metrics/OpenRequests.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceHistory" Src="~/metrics/ServiceHistory.ascx" %>
<%@ Register TagPrefix="uc" TagName="UserProductivity" Src="~/metrics/UserProductivity.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceLevels" Src="~/metrics/ServiceLevels.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServicesProvided" Src="~/metrics/ServicesProvided.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box"><uc:LocationStatus ID="LocationStatus1" runat="server" /></div>
    <div class="panel-box"><uc:OpenRequests ID="OpenRequests1" runat="server" /></div>
    <div class="panel-box"><uc:ServiceHistory ID="ServiceHistory1" runat="server" /></div>
    <div class="panel-box"><uc:UserProductivity ID="UserProductivity1" runat="server" /></div>
    <div class="panel-box"><uc:ServiceLevels ID="ServiceLevels1" runat="server" /></div>
    <div class="panel-box"><uc:ServicesProvided ID="ServicesProvided1" runat="server" /></div>
</asp:Content>
