<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageRecurringOrder" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<%@ Register TagPrefix="store" TagName="UserAddressDropDownList" Src="UserAddressDropDownList.ascx" %>
<%@ Register TagPrefix="store" TagName="UserPaymentDropDownList" Src="UserPaymentDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:MultiView ID="ContentMultiView" runat="server">
  <asp:View ID="ListView" runat="server">
    <asp:GridView ID="RecurringSalesOrderGridView" runat="server" OnRowDataBound="RecurringSalesOrderGridView_RowDataBound" AutoGenerateColumns="false" AllowSorting="true" DataKeyNames="RecurringSalesOrderID">
  <Columns>
    <asp:TemplateField HeaderText="Number"><ItemTemplate><asp:HyperLink ID="RecurringSalesOrderNumberHyperLink" runat="server" Text='<%# Eval("RecurringSalesOrderID") %>' /></ItemTemplate></asp:TemplateField>
    <asp:BoundField DataField="NextRecurringDate" HeaderText="Next date" SortExpression="NextRecurringDate" />
    <asp:BoundField DataField="Status" HeaderText="Status" SortExpression="Status" />
    <asp:HyperLinkField HeaderText="Product" />
    <asp:BoundField HeaderText="Payment" />
  </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="RecurringSalesOrderObjectDataSource" runat="server" OnSelecting="RecurringSalesOrderObjectDataSource_Selecting" TypeName="Fenrotor.Business.Fenrotor.SolmeTec.RecurringSalesOrderController" SelectMethod="GetRecurringSalesOrdersByUser" SortParameterName="sortExpression">
  <SelectParameters><asp:Parameter Name="userID" Type="Int32" /></SelectParameters>
    </asp:ObjectDataSource>
  </asp:View>
  <asp:View ID="DetailsView" runat="server">
    <asp:Label ID="GeneralDetailsViewTabLabel" runat="server" />
    <asp:Label ID="ShippingDetailsViewTabLabel" runat="server" />
    <asp:Label ID="PaymentDetailsViewTabLabel" runat="server" />
    <asp:Panel ID="GeneralDetailsViewPanel" runat="server">
      <dnn:LabelControl ID="StatusLabelControl" runat="server" Text="Status" ControlName="StatusDropDownList" />
      <asp:DropDownList ID="StatusDropDownList" runat="server">
  <asp:ListItem Value="1" Text="Active" />
  <asp:ListItem Value="2" Text="OnHold" />
  <asp:ListItem Value="3" Text="Cancelled" />
  <asp:ListItem Value="4" Text="Ended" />
  <asp:ListItem Value="5" Text="Invalid" />
      </asp:DropDownList>
      <dnn:LabelControl ID="NextRecurringDateLabelControl" runat="server" Text="NextRecurringDate" ControlName="NextRecurringDateLabel" />
      <asp:Label ID="NextRecurringDateLabel" runat="server" />
      <dnn:LabelControl ID="CreateDateLabelControl" runat="server" Text="CreateDate" ControlName="CreateDateLabel" />
      <asp:Label ID="CreateDateLabel" runat="server" />
      <dnn:LabelControl ID="OriginalSalesOrderNumberLabelControl" runat="server" Text="OriginalSalesOrderNumber" ControlName="OriginalSalesOrderNumberLabel" />
      <asp:Label ID="OriginalSalesOrderNumberLabel" runat="server" />
      <dnn:LabelControl ID="ProductVariantIDLabelControl" runat="server" Text="ProductVariantID" ControlName="ProductVariantIDHyperLink" />
      <asp:HyperLink ID="ProductVariantIDHyperLink" runat="server" Text="ProductVariantID" />
      <dnn:LabelControl ID="QuantityLabelControl" runat="server" Text="Quantity" ControlName="QuantityLabel" />
      <asp:Label ID="QuantityLabel" runat="server" />
    </asp:Panel>
    <asp:Panel ID="ShippingDetailsViewPanel" runat="server">
      <dnn:LabelControl ID="ShippingMethodIDLabelControl" runat="server" Text="ShippingMethodID" ControlName="ShippingMethodIDLabel" />
      <asp:Label ID="ShippingMethodIDLabel" runat="server" />
      <dnn:LabelControl ID="UserAddressLabelControl" runat="server" Text="UserAddress" ControlName="UserAddressDropDownListControl" />
      <store:UserAddressDropDownList ID="UserAddressDropDownListControl" runat="server" />
      <dnn:LabelControl ID="ShippingFirstNameLabelControl" runat="server" Text="ShippingFirstName" ControlName="ShippingFirstNameTextBox" />
      <asp:RequiredFieldValidator ID="ShippingFirstNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingFirstNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingFirstNameTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingLastNameLabelControl" runat="server" Text="ShippingLastName" ControlName="ShippingLastNameTextBox" />
      <asp:RequiredFieldValidator ID="ShippingLastNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingLastNameTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingLastNameTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingCompanyLabelControl" runat="server" Text="ShippingCompany" ControlName="ShippingCompanyTextBox" />
      <asp:TextBox ID="ShippingCompanyTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingCountryLabelControl" runat="server" Text="ShippingCountry" ControlName="ShippingCountryDropDownList" />
      <asp:DropDownList ID="ShippingCountryDropDownList" runat="server" OnSelectedIndexChanged="ShippingCountryDropDownList_SelectedIndexChanged" AutoPostBack="true" />
      <dnn:LabelControl ID="ShippingStreetLabelControl" runat="server" Text="ShippingStreet" ControlName="ShippingStreetTextBox" />
      <asp:RequiredFieldValidator ID="ShippingStreetRequiredFieldValidator" runat="server" ControlToValidate="ShippingStreetTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:RegularExpressionValidator ID="ShippingStreetRegularExpressionValidator" runat="server" ControlToValidate="ShippingStreetTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[\s\S]{0,250}$" />
      <asp:TextBox ID="ShippingStreetTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingCityLabelControl" runat="server" Text="ShippingCity" ControlName="ShippingCityTextBox" />
      <asp:RequiredFieldValidator ID="ShippingCityRequiredFieldValidator" runat="server" ControlToValidate="ShippingCityTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingCityTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingSubdivisionLabelControl" runat="server" Text="ShippingSubdivision" ControlName="ShippingSubdivisionDropDownList" />
      <asp:DropDownList ID="ShippingSubdivisionDropDownList" runat="server" />
      <dnn:LabelControl ID="ShippingPostalCodeLabelControl" runat="server" Text="ShippingPostalCode" ControlName="ShippingPostalCodeTextBox" />
      <asp:RequiredFieldValidator ID="ShippingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="ShippingPostalCodeTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingPostalCodeTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingPhoneLabelControl" runat="server" Text="ShippingPhone" ControlName="ShippingPhoneTextBox" />
      <asp:RequiredFieldValidator ID="ShippingPhoneRequiredFieldValidator" runat="server" ControlToValidate="ShippingPhoneTextBox" Display="Dynamic" ErrorMessage="*" />
      <asp:TextBox ID="ShippingPhoneTextBox" runat="server" />
      <dnn:LabelControl ID="ShippingEmailLabelControl" runat="server" Text="ShippingEmail" ControlName="ShippingEmailTextBox" />
      <asp:RegularExpressionValidator ID="ShippingEmailRegularExpressionValidator" runat="server" ControlToValidate="ShippingEmailTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" />
      <asp:TextBox ID="ShippingEmailTextBox" runat="server" />
    </asp:Panel>
    <asp:Panel ID="PaymentDetailsViewPanel" runat="server">
      <dnn:LabelControl ID="UserPaymentLabelControl" runat="server" Text="UserPayment" ControlName="UserPaymentDropDownListControl" />
      <store:UserPaymentDropDownList ID="UserPaymentDropDownListControl" runat="server" />
    </asp:Panel>
    <asp:LinkButton ID="SaveLinkButton" runat="server" OnClick="SaveLinkButton_Click" Text="Save" />
    <fenrotor:BackControl ID="BackControl" runat="server" />
  </asp:View>
</asp:MultiView>
