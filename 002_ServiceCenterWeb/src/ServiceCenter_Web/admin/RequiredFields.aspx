<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.RequiredFields" Title="Required Fields" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Required Fields</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <table>
                <tr><th>Field</th><th>Required</th><th>Allow N/A</th><th>Hide</th></tr>
                <tr><td><asp:Label ID="lblInternalCustomerID" runat="server" /></td>
                    <td><asp:DropDownList ID="internalID" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="internalOO" runat="server" /></td><td><asp:CheckBox ID="hideInternalCust" runat="server" /></td></tr>
                <tr><td>Middle name:</td>
                    <td><asp:DropDownList ID="middleName" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="middleNameOO" runat="server" /></td><td><asp:CheckBox ID="hideMiddle" runat="server" /></td></tr>
                <tr><td>Date of birth:</td>
                    <td><asp:DropDownList ID="dob" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="dboOO" runat="server" /></td><td><asp:CheckBox ID="hideDOB" runat="server" /></td></tr>
                <tr><td>SSN:</td>
                    <td><asp:DropDownList ID="ssn" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="ssnOO" runat="server" /></td><td><asp:CheckBox ID="hideSSN" runat="server" /></td></tr>
                <tr><td>Address:</td>
                    <td><asp:DropDownList ID="address" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="addressOO" runat="server" /></td><td><asp:CheckBox ID="hideAddress" runat="server" /></td></tr>
                <tr><td>City:</td>
                    <td><asp:DropDownList ID="city" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="cityOO" runat="server" /></td><td><asp:CheckBox ID="hideCity" runat="server" /></td></tr>
                <tr><td>State:</td>
                    <td><asp:DropDownList ID="state" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="stateOO" runat="server" /></td><td><asp:CheckBox ID="hideState" runat="server" /></td></tr>
                <tr><td>Zip:</td>
                    <td><asp:DropDownList ID="zip" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="zipOO" runat="server" /></td><td><asp:CheckBox ID="hideZip" runat="server" /></td></tr>
                <tr><td>Phone:</td>
                    <td><asp:DropDownList ID="phone" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="phoneOO" runat="server" /></td><td><asp:CheckBox ID="hidePhone" runat="server" /></td></tr>
                <tr><td>Mobile:</td>
                    <td><asp:DropDownList ID="mobile" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="mobileOO" runat="server" /></td><td><asp:CheckBox ID="hideMobile" runat="server" /></td></tr>
                <tr><td>E-mail:</td>
                    <td><asp:DropDownList ID="email" runat="server"><asp:ListItem Value="0">Not required</asp:ListItem><asp:ListItem Value="1">When entering</asp:ListItem></asp:DropDownList></td>
                    <td><asp:CheckBox ID="emailOO" runat="server" /></td><td><asp:CheckBox ID="hideEmail" runat="server" /></td></tr>
                <tr><td>Scanned ID:</td><td></td><td></td><td><asp:CheckBox ID="hideScanID" runat="server" /></td></tr>
            </table>
            <asp:Button ID="cmdSave" runat="server" Text="Save" OnClick="cmdSave_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
