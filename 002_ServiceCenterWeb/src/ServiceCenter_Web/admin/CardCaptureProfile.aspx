<%@ Page Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="ServiceCenter_Web.admin.CardCaptureProfile" Title="Card Capture Profile" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Card Capture Profile</h2>
    <div class="panel-box">
        <asp:UpdatePanel ID="UpdateProfile" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div class="form-row"><asp:Label ID="lblName" runat="server" AssociatedControlID="name" Text="Profile name:" /><asp:TextBox ID="name" runat="server" MaxLength="50" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="name" ValidationGroup="profile" ErrorMessage="Name is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:Label ID="lblDelim" runat="server" AssociatedControlID="delim" Text="Field delimiter:" /><asp:TextBox ID="delim" runat="server" Width="30" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="delim" ValidationGroup="capture" ErrorMessage="Delimiter is required" CssClass="validator" Display="Dynamic" /></div>
                <div class="form-row"><asp:Label ID="lblJoins" runat="server" AssociatedControlID="fieldJoins" Text="Field joins (one per line, field numbers such as 2,3):" /><br />
                    <asp:TextBox ID="fieldJoins" runat="server" TextMode="MultiLine" Rows="3" Width="360" /></div>
                <asp:Panel ID="CardCapturePanel" runat="server">
                    <div class="form-row"><asp:Label ID="lblWedge" runat="server" AssociatedControlID="wedgeInput" Text="Swipe a card:" /><br />
                        <asp:TextBox ID="wedgeInput" runat="server" TextMode="MultiLine" Rows="3" Width="480" /></div>
                    <asp:TextBox ID="cardData" runat="server" Visible="false" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
                <asp:UpdatePanel ID="UpdatePanelDoCapture" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <asp:Button ID="doWedgeCapture" runat="server" Text="Read Card" ValidationGroup="capture" OnClick="doWedgeCapture_Click" />
                    </ContentTemplate>
                </asp:UpdatePanel>
                <asp:UpdatePanel ID="UpdatePanelMap" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <asp:Panel ID="DataMappingPanel" runat="server" Visible="false">
                            <table class="grid">
                                <tr><th>Field</th><th>Card field</th><th>Position</th><th>Length</th><th>Match on</th><th>Ignore padding</th><th>Result</th></tr>
                        <tr>
                            <td>First name</td>
                            <td><asp:DropDownList ID="mapFN" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="FNPos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="FNLength" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchFN" runat="server" /></td>
                            <td><asp:TextBox ID="fnIgnore" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="FNVisualMap" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>Last name</td>
                            <td><asp:DropDownList ID="mapLN" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="LNPos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="LNLen" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchLN" runat="server" /></td>
                            <td><asp:TextBox ID="lnIgnore" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="LNVisualMap" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>Address</td>
                            <td><asp:DropDownList ID="mapAddress1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="Address1Pos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="Address1Len" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchAddress1" runat="server" /></td>
                            <td><asp:TextBox ID="address1Ignore" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="Address1Visual" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>City</td>
                            <td><asp:DropDownList ID="mapCity" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="CityPos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="CityLen" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchCity" runat="server" /></td>
                            <td><asp:TextBox ID="cityIgnore" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="CityVisual" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>State</td>
                            <td><asp:DropDownList ID="mapState" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="StatePos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="StateLen" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchState" runat="server" /></td>
                            <td><asp:TextBox ID="ignoreState" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="StateVisual" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>Zip</td>
                            <td><asp:DropDownList ID="mapZip" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="ZipPos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="ZipLen" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchZip" runat="server" /></td>
                            <td><asp:TextBox ID="ignoreZip" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="ZipVisual" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>Phone</td>
                            <td><asp:DropDownList ID="mapPhone" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="PhonePos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="PhoneLen" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchPhone" runat="server" /></td>
                            <td><asp:TextBox ID="ignorePhone" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="PhoneVisual" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>Account number</td>
                            <td><asp:DropDownList ID="mapAccountNumber" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="AccountPos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="AccountLen" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchAccount" runat="server" /></td>
                            <td><asp:TextBox ID="ignoreAcct" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="AccountVisual" runat="server" /></td>
                        </tr>
                        <tr>
                            <td>Internal ID</td>
                            <td><asp:DropDownList ID="mapInternal" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MapFieldChanged" /></td>
                            <td><asp:DropDownList ID="InternalPos" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PositionChange" /></td>
                            <td><asp:DropDownList ID="InternalLen" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LengthChange" /></td>
                            <td><asp:CheckBox ID="matchInternal" runat="server" /></td>
                            <td><asp:TextBox ID="ignoreUnique" runat="server" Width="30" MaxLength="1" AutoPostBack="true" OnTextChanged="Ignore_TextChanged" /></td>
                            <td><asp:Label ID="InternalVisual" runat="server" /></td>
                        </tr>
                            </table>
                        </asp:Panel>
                        <asp:Button ID="saveProfile" runat="server" Text="Save Profile" Enabled="false" ValidationGroup="profile" OnClick="saveProfile_Click" />
                    </ContentTemplate>
                </asp:UpdatePanel>
    </div>
</asp:Content>
