<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.EmailMaint" Title="E-mail Subjects" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>E-mail Notification Subjects</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblCheckIn" runat="server" AssociatedControlID="checkInSubject" Text="Check-in notification subject:" />
            <asp:TextBox ID="checkInSubject" runat="server" MaxLength="200" Columns="60" /><br />
            <asp:Label ID="lblVisitor" runat="server" AssociatedControlID="visitorSubject" Text="Visitor notification subject:" />
            <asp:TextBox ID="visitorSubject" runat="server" MaxLength="200" Columns="60" /><br />
            <asp:Button ID="cmdSave" runat="server" Text="Save" OnClick="cmdSave_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
