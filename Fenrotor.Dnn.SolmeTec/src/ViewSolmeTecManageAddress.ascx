<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageAddress" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:MultiView ID="ContentMultiView" runat="server">
  <asp:View ID="ListView" runat="server">
    <asp:GridView ID="UserAddressGridView" runat="server" OnRowDataBound="UserAddressGridView_RowDataBound" OnRowDeleting="UserAddressGridView_RowDeleting" AutoGenerateColumns="false" AllowSorting="true" DataKeyNames="UserAddressID">
  <Columns>
    <asp:TemplateField><ItemTemplate><asp:HyperLink ID="HyperLink" runat="server" Text="Edit" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButton" runat="server" CommandName="Delete" CausesValidation="false" Text="Delete" /></ItemTemplate></asp:TemplateField>
    <asp:BoundField HeaderText="Name" SortExpression="LastName" />
    <asp:BoundField HeaderText="Address" SortExpression="City" />
  </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="UserAddressObjectDataSource" runat="server" OnSelecting="UserAddressObjectDataSource_Selecting" TypeName="Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController" SelectMethod="GetAllByUser" SortParameterName="sortExpression">
  <SelectParameters><asp:Parameter Name="maximumRows" Type="Int32" DefaultValue="0" /><asp:Parameter Name="startRowIndex" Type="Int32" DefaultValue="0" /><asp:Parameter Name="userID" Type="Int32" /></SelectParameters>
    </asp:ObjectDataSource>
    <asp:HyperLink ID="AddHyperLink" runat="server" Text="Add" />
  </asp:View>
  <asp:View ID="DetailsView" runat="server">
    <asp:Label ID="GeneralDetailsViewTabLabel" runat="server" />
    <asp:Panel ID="GeneralDetailsViewPanel" runat="server">
      <dnn:LabelControl ID="PrimaryLabelControl" runat="server" Text="Primary" ControlName="PrimaryBillingCheckBox" />
      <asp:CheckBox ID="PrimaryBillingCheckBox" runat="server" />
      <asp:CheckBox ID="PrimaryShippingCheckBox" runat="server" />
      <dnn:LabelControl ID="FirstNameLabelControl" runat="server" Text="FirstName" ControlName="FirstNameTextBox" />
      <asp:RequiredFieldValidator ID="FirstNameRequiredFieldValidator" runat="server" ControlToValidate="FirstNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="FirstNameTextBox" runat="server" />
      <dnn:LabelControl ID="LastNameLabelControl" runat="server" Text="LastName" ControlName="LastNameTextBox" />
      <asp:RequiredFieldValidator ID="LastNameRequiredFieldValidator" runat="server" ControlToValidate="LastNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="LastNameTextBox" runat="server" />
      <dnn:LabelControl ID="CompanyLabelControl" runat="server" Text="Company" ControlName="CompanyTextBox" />
      <asp:TextBox ID="CompanyTextBox" runat="server" />
      <dnn:LabelControl ID="CountryLabelControl" runat="server" Text="Country" ControlName="CountryDropDownList" />
      <asp:RequiredFieldValidator ID="CountryRequiredFieldValidator" runat="server" ControlToValidate="CountryDropDownList" Display="Dynamic" ErrorMessage="*" />
      <asp:DropDownList ID="CountryDropDownList" runat="server" OnSelectedIndexChanged="CountryDropDownList_SelectedIndexChanged" AutoPostBack="true" />
      <dnn:LabelControl ID="StreetLabelControl" runat="server" Text="Street" ControlName="StreetTextBox" />
      <asp:RequiredFieldValidator ID="StreetRequiredFieldValidator" runat="server" ControlToValidate="StreetTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:RegularExpressionValidator ID="StreetRegularExpressionValidator" runat="server" ControlToValidate="StreetTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[\s\S]{0,250}$" />
      <asp:TextBox ID="StreetTextBox" runat="server" />
      <dnn:LabelControl ID="CityLabelControl" runat="server" Text="City" ControlName="CityTextBox" />
      <asp:RequiredFieldValidator ID="CityRequiredFieldValidator" runat="server" ControlToValidate="CityTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="CityTextBox" runat="server" />
      <dnn:LabelControl ID="SubdivisionLabelControl" runat="server" Text="Subdivision" ControlName="SubdivisionDropDownList" />
      <asp:DropDownList ID="SubdivisionDropDownList" runat="server" />
      <dnn:LabelControl ID="PostalCodeLabelControl" runat="server" Text="PostalCode" ControlName="PostalCodeTextBox" />
      <asp:RequiredFieldValidator ID="PostalCodeRequiredFieldValidator" runat="server" ControlToValidate="PostalCodeTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="PostalCodeTextBox" runat="server" />
      <dnn:LabelControl ID="PhoneLabelControl" runat="server" Text="Phone" ControlName="PhoneTextBox" />
      <asp:RequiredFieldValidator ID="PhoneRequiredFieldValidator" runat="server" ControlToValidate="PhoneTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="PhoneTextBox" runat="server" />
      <dnn:LabelControl ID="EmailLabelControl" runat="server" Text="Email" ControlName="EmailTextBox" />
      <asp:RegularExpressionValidator ID="EmailRegularExpressionValidator" runat="server" ControlToValidate="EmailTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" />
      <asp:TextBox ID="EmailTextBox" runat="server" />
    </asp:Panel>
    <asp:LinkButton ID="SaveLinkButton" runat="server" OnClick="SaveLinkButton_Click" Text="Save" />
    <fenrotor:BackControl ID="BackControl" runat="server" />
  </asp:View>
</asp:MultiView>
