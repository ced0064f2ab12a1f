<%@ Page Title="Visit History" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.visitorCenter.Search" %>

<asp:Content ID="HeadContent" ContentPlaceHolderID="head" runat="server">
    <script type="text/javascript">
        // Client function the visit history's code-behind calls through RunJQueryScript.
        function openImage() { showModal('#visitor-image'); }
    </script>
</asp:Content>

<asp:Content ID="MainContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Visit History</h2>
    <asp:UpdatePanel ID="UpdatePanelScheduled" runat="server">
        <ContentTemplate>
            <div class="form-row">
                Location: <asp:DropDownList ID="location" runat="server"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="location" ErrorMessage="Required" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator>
                From: <asp:TextBox ID="startDate" runat="server" Width="90"></asp:TextBox>
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="startDate" ErrorMessage="Required" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator>
                To: <asp:TextBox ID="endDate" runat="server" Width="90"></asp:TextBox>
                <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="endDate" ErrorMessage="Required" CssClass="validator" Display="Dynamic"></asp:RequiredFieldValidator>
                <asp:Button ID="cmdSearch" runat="server" Text="Search" OnClick="cmdSearch_Click" />
            </div>
            <asp:GridView ID="lstHistory" runat="server" AutoGenerateColumns="false" DataKeyNames="visitorID" AllowPaging="true" PageSize="25" GridLines="None" CssClass="grid"
                OnRowDataBound="lstHistory_RowDataBound" OnRowCommand="lstHistory_RowCommand" OnPageIndexChanging="lstHistory_PageIndexChanging"
                EmptyDataText="No visits found">
                <Columns>
                    <asp:TemplateField>
                        <ItemTemplate>
                            <asp:ImageButton ID="cmdImage" runat="server" AlternateText="photo" Width="40" CausesValidation="false" />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:BoundField DataField="firstName" HeaderText="First Name" />
                    <asp:BoundField DataField="lastName" HeaderText="Last Name" />
                    <asp:BoundField DataField="companyName" HeaderText="Company" />
                    <asp:BoundField DataField="timeIn" HeaderText="Signed In" DataFormatString="{0:g}" />
                    <asp:BoundField DataField="employeeName" HeaderText="Here to See" />
                    <asp:BoundField DataField="visitReason" HeaderText="Reason" />
                    <asp:BoundField DataField="timeOut" HeaderText="Signed Out" DataFormatString="{0:g}" />
                </Columns>
            </asp:GridView>
        </ContentTemplate>
    </asp:UpdatePanel>

    <div id="visitor-image" class="modal" style="display:none">
        <asp:UpdatePanel ID="UpdatePanelImage" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:Image ID="visitorImage" runat="server" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <button type="button" onclick="closeModal('#visitor-image')">Close</button>
    </div>
</asp:Content>
