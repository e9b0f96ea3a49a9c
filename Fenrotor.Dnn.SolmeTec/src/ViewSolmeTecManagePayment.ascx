<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecManagePayment" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<%@ Register TagPrefix="store" TagName="UserAddressDropDownList" Src="UserAddressDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:MultiView ID="ContentMultiView" runat="server">
  <asp:View ID="ListView" runat="server">
    <asp:GridView ID="UserPaymentGridView" runat="server" OnRowDataBound="UserPaymentGridView_RowDataBound" OnRowDeleting="UserPaymentGridView_RowDeleting" AutoGenerateColumns="false" DataKeyNames="UserPaymentID">
  <Columns>
    <asp:TemplateField><ItemTemplate><asp:HyperLink ID="EditHyperLink" runat="server" Text="Edit" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField><ItemTemplate><asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" CausesValidation="false" Text="Delete" /></ItemTemplate></asp:TemplateField>
    <asp:BoundField DataField="UserPaymentMethod" HeaderText="Method" />
    <asp:BoundField DataField="UserPaymentAddress" HeaderText="Address" />
  </Columns>
    </asp:GridView>
    <asp:HyperLink ID="AddHyperLink" runat="server" Text="Add" />
  </asp:View>
  <asp:View ID="DetailsView" runat="server">
    <asp:Label ID="GeneralDetailsViewTabLabel" runat="server" />
    <asp:Panel ID="GeneralDetailsViewPanel" runat="server">
      <dnn:LabelControl ID="PaymentMethodLabelControl" runat="server" Text="PaymentMethod" ControlName="PaymentMethodDropDownList" />
      <asp:DropDownList ID="PaymentMethodDropDownList" runat="server" OnSelectedIndexChanged="PaymentMethodDropDownList_SelectedIndexChanged" AutoPostBack="true">
  <asp:ListItem Value="21" Text="AuthorizeNetCIM" />
  <asp:ListItem Value="22" Text="AuthorizeNetSIM" />
  <asp:ListItem Value="9" Text="Cash" />
  <asp:ListItem Value="2" Text="Check" />
  <asp:ListItem Value="3" Text="CreditCard" />
  <asp:ListItem Value="27" Text="Dotpay" />
  <asp:ListItem Value="28" Text="MasterCardIGSHosted" />
  <asp:ListItem Value="11" Text="Mollie" />
  <asp:ListItem Value="26" Text="MoneyOrder" />
  <asp:ListItem Value="1" Text="None" />
  <asp:ListItem Value="30" Text="PayFast" />
  <asp:ListItem Value="23" Text="PayPal" />
  <asp:ListItem Value="35" Text="Paystation3Party" />
  <asp:ListItem Value="32" Text="PayUBusiness" />
  <asp:ListItem Value="36" Text="SagePayForm" />
  <asp:ListItem Value="37" Text="SuomenVerkkomaksut" />
  <asp:ListItem Value="38" Text="Towah" />
  <asp:ListItem Value="40" Text="VirtualCardServicesPay" />
  <asp:ListItem Value="4" Text="Voucher" />
  <asp:ListItem Value="12" Text="WireTransfer" />
      </asp:DropDownList>
      <asp:Panel ID="CreditCardPanel" runat="server">
        <dnn:LabelControl ID="CreditCardNumberLabelControl" runat="server" Text="CreditCardNumber" ControlName="CreditCardNumberTextBox" />
        <asp:RequiredFieldValidator ID="CreditCardNumberRequiredFieldValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" Display="Dynamic" ErrorMessage="*" />
        <asp:RegularExpressionValidator ID="CreditCardNumberRegularExpressionValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[\d ]{12,23}$" />
        <asp:TextBox ID="CreditCardNumberTextBox" runat="server" />
        <dnn:LabelControl ID="CreditCardExpiryLabelControl" runat="server" Text="CreditCardExpiry" ControlName="CreditCardExpiryMonthDropDownList" />
        <asp:RequiredFieldValidator ID="CreditCardExpiryYearRequiredFieldValidator" runat="server" Display="Dynamic" ErrorMessage="*" ControlToValidate="CreditCardExpiryYearTextBox" />
        <asp:RegularExpressionValidator ID="CreditCardExpiryYearRegularExpressionValidator" runat="server" Display="Dynamic" ErrorMessage="*" ControlToValidate="CreditCardExpiryYearTextBox" ValidationExpression="^\d{4}$" />
        <asp:DropDownList ID="CreditCardExpiryMonthDropDownList" runat="server">
  <asp:ListItem Value="01" Text="01" />
  <asp:ListItem Value="02" Text="02" />
  <asp:ListItem Value="03" Text="03" />
  <asp:ListItem Value="04" Text="04" />
  <asp:ListItem Value="05" Text="05" />
  <asp:ListItem Value="06" Text="06" />
  <asp:ListItem Value="07" Text="07" />
  <asp:ListItem Value="08" Text="08" />
  <asp:ListItem Value="09" Text="09" />
  <asp:ListItem Value="10" Text="10" />
  <asp:ListItem Value="11" Text="11" />
  <asp:ListItem Value="12" Text="12" />
        </asp:DropDownList>
        <asp:TextBox ID="CreditCardExpiryYearTextBox" runat="server" />
        <dnn:LabelControl ID="CreditCardVerificationNumberLabelControl" runat="server" Text="CreditCardVerificationNumber" ControlName="CreditCardVerificationNumberTextBox" />
        <asp:TextBox ID="CreditCardVerificationNumberTextBox" runat="server" />
      </asp:Panel>
      <asp:Panel ID="TokenPanel" runat="server">
        <dnn:LabelControl ID="ProfileNumberLabelControl" runat="server" Text="ProfileNumber" ControlName="ProfileNumberLabel" />
        <asp:Label ID="ProfileNumberLabel" runat="server" />
        <dnn:LabelControl ID="PaymentNumberLabelControl" runat="server" Text="PaymentNumber" ControlName="PaymentNumberLabel" />
        <asp:Label ID="PaymentNumberLabel" runat="server" />
      </asp:Panel>
      <asp:Panel ID="PaymentProfilePanel" runat="server">
        <dnn:LabelControl ID="PaymentProfileLabelControl" runat="server" Text="PaymentProfile" ControlName="PaymentProfilePanel" />
        <asp:RequiredFieldValidator ID="PaymentProfileRequiredFieldValidator" runat="server" ControlToValidate="PaymentProfileRadioButtonList" Display="Dynamic" ErrorMessage="*" />
        <asp:RadioButtonList ID="PaymentProfileRadioButtonList" runat="server" />
        <asp:LinkButton ID="CreatePaymentLinkButton" runat="server" OnClick="CreatePaymentLinkButton_Click" Text="CreatePayment" />
        <asp:LinkButton ID="EditPaymentLinkButton" runat="server" OnClick="EditPaymentLinkButton_Click" Text="EditPayment" />
        <asp:LinkButton ID="DeletePaymentLinkButton" runat="server" OnClick="DeletePaymentLinkButton_Click" Text="DeletePayment" />
        <asp:LinkButton ID="UpdatePaymentLinkButton" runat="server" OnClick="UpdatePaymentLinkButton_Click" Text="UpdatePayment" />
      </asp:Panel>
      <asp:Panel ID="MolliePanel" runat="server">
        <dnn:LabelControl ID="InstitutionNumberLabelControl" runat="server" Text="InstitutionNumber" ControlName="InstitutionNumberTextBox" />
        <asp:RequiredFieldValidator ID="InstitutionNumberRequiredFieldValidator" runat="server" ControlToValidate="InstitutionNumberTextBox" Display="Dynamic" ErrorMessage="*" />
        <asp:TextBox ID="InstitutionNumberTextBox" runat="server" />
      </asp:Panel>
      <asp:Panel ID="VoucherPanel" runat="server">
        <dnn:LabelControl ID="VoucherCodeLabelControl" runat="server" Text="VoucherCode" ControlName="VoucherCodeTextBox" />
        <asp:RequiredFieldValidator ID="VoucherCodeRequiredFieldValidator" runat="server" ControlToValidate="VoucherCodeTextBox" Display="Dynamic" ErrorMessage="*" />
        <asp:TextBox ID="VoucherCodeTextBox" runat="server" />
      </asp:Panel>
      <dnn:LabelControl ID="UserAddressLabelControl" runat="server" Text="UserAddress" ControlName="UserAddressDropDownListControl" />
      <store:UserAddressDropDownList ID="UserAddressDropDownListControl" runat="server" />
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
