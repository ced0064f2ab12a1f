<%@ Page Title="Merge Customers" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.CustomerMerge" %>

<asp:Content ID="MainContent" ContentPlaceHolderID="MainContent" runat="server">
    <div class="panel-box">
        <h2>Merge customer records</h2>
        <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <asp:UpdatePanel ID="UpdatePanelPrimaryCustomer" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <h3>1. The primary record to keep</h3>
                        <asp:Panel ID="searchPrimary" runat="server" DefaultButton="cmdSearch">
                            <div class="form-row"><asp:Label ID="searchLabel" runat="server" /><br />
                                <asp:TextBox ID="searchString" runat="server" />
                                <asp:Button ID="cmdSearch" runat="server" Text="Search" OnClick="cmdSearch_Click" /></div>
                        </asp:Panel>
                        <asp:Panel ID="PanelPrimaryCustomer" runat="server" Visible="false">
                            <asp:GridView ID="lstPrimaryCustomer" runat="server" CssClass="grid" AutoGenerateColumns="false"
                                AllowPaging="true" PageSize="20" EmptyDataText="No match found"
                                OnRowDataBound="lstPrimaryCustomer_RowDataBound" OnPageIndexChanging="lstPrimaryCustomer_PageIndexChanging">
                                <Columns>
                                    <asp:TemplateField>
                                        <ItemTemplate><input type="radio" name="RadioButton" value='<%# Eval("customerID") %>' /></ItemTemplate>
                                    </asp:TemplateField>
                                    <asp:BoundField DataField="customerID" HeaderText="ID" />
                                    <asp:BoundField DataField="lastName" HeaderText="Last name" />
                                    <asp:BoundField DataField="firstName" HeaderText="First name" />
                                    <asp:BoundField DataField="middleName" HeaderText="Middle name" />
                                    <asp:BoundField DataField="internalCustomerID" HeaderText="Number" />
                                    <asp:BoundField DataField="phone" HeaderText="Phone" />
                                    <asp:BoundField DataField="mobile" HeaderText="Mobile" />
                                    <asp:BoundField DataField="email" HeaderText="E-mail" />
                                    <asp:BoundField DataField="extData" HeaderText="Note" />
                                </Columns>
                            </asp:GridView>
                            <asp:Button ID="cmdPrimaryContinue" runat="server" Text="Continue" OnClick="cmdPrimaryContinue_Click" />
                        </asp:Panel>
                    </ContentTemplate>
                </asp:UpdatePanel>
                <asp:Label ID="selectedCustomerLabel" runat="server" CssClass="message" Visible="false" />
                <asp:Panel ID="PanelMergeCustomer" runat="server" Visible="false">
                    <asp:UpdatePanel ID="UpdatePanelMergeCustomers" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <h3>2. The records to merge into it</h3>
                            <asp:Panel ID="mergeSearch" runat="server" DefaultButton="cmdSearchMerge">
                                <div class="form-row"><asp:Label ID="searchLabel2" runat="server" /><br />
                                    <asp:TextBox ID="searchStringMerge" runat="server" />
                                    <asp:Button ID="cmdSearchMerge" runat="server" Text="Search" OnClick="cmdSearchMerge_Click" /></div>
                            </asp:Panel>
                            <asp:Panel ID="PanelMergeCustomerList" runat="server" Visible="false">
                                <%-- declared by the page's designer; the code never uses it --%>
                                <asp:LinkButton ID="selectList" runat="server" Visible="false" />
                                <asp:GridView ID="lstMergingCustomers" runat="server" CssClass="grid" AutoGenerateColumns="false"
                                    AllowPaging="true" PageSize="20" EmptyDataText="No match found"
                                    OnRowDataBound="lstMergingCustomers_RowDataBound" OnPageIndexChanging="lstMergingCustomers_PageIndexChanging">
                                    <Columns>
                                        <asp:TemplateField>
                                            <HeaderTemplate>
                                                <asp:CheckBox ID="selectAll" runat="server" AutoPostBack="true" OnCheckedChanged="selectAll_CheckedChanged" ToolTip="Select all" />
                                            </HeaderTemplate>
                                            <ItemTemplate>
                                                <asp:CheckBox ID="mergeCustomerCheckbox" runat="server" AutoPostBack="true" OnCheckedChanged="mergeCustomerCheckbox_CheckedChanged"
                                                    data-value='<%# Eval("customerID") %>' />
                                            </ItemTemplate>
                                        </asp:TemplateField>
                                        <asp:BoundField DataField="customerID" HeaderText="ID" />
                                        <asp:BoundField DataField="lastName" HeaderText="Last name" />
                                        <asp:BoundField DataField="firstName" HeaderText="First name" />
                                        <asp:BoundField DataField="middleName" HeaderText="Middle name" />
                                        <asp:BoundField DataField="internalCustomerID" HeaderText="Number" />
                                        <asp:BoundField DataField="phone" HeaderText="Phone" />
                                        <asp:BoundField DataField="mobile" HeaderText="Mobile" />
                                        <asp:BoundField DataField="email" HeaderText="E-mail" />
                                        <asp:BoundField DataField="extData" HeaderText="Note" />
                                    </Columns>
                                </asp:GridView>
                                <asp:Button ID="cmdMerge" runat="server" Text="Merge" OnClick="cmdMerge_Click" />
                                <asp:Button ID="cmdCancel" runat="server" Text="Cancel" OnClick="cmdCancel_Click" />
                            </asp:Panel>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
</asp:Content>
