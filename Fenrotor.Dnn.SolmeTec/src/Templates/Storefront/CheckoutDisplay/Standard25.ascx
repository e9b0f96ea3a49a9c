<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25.Display" %>
<%@ Import Namespace="System.Linq" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="UserAddressDropDownList" Src="../../../UserAddressDropDownList.ascx" %>
<asp:UpdateProgress ID="UpdateProgress" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>...</ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
  <ContentTemplate>
    <asp:Panel ID="CheckoutPanel" runat="server">
      <asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
      <asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" CausesValidation="false" Text="Cart" OnClick="ViewCartNavigationLinkButton_Click" />
      <asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" CausesValidation="false" Text="Billing and shipping" OnClick="BillingAndShippingNavigationLinkButton_Click" />
      <asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" Enabled="false" Text="Place order" />
      <asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" Enabled="false" Text="Confirmation" />

      <asp:Panel ID="BillingAndShippingPanel" runat="server">
        <asp:Panel ID="AccountSectionPanel" runat="server">
          <asp:Label ID="AccountSectionLabel" runat="server" Text="Account" />
          <asp:Label ID="AccountAnonymousWarningLabel" runat="server" />
          <asp:HyperLink ID="AccountRegistrationHyperLink" runat="server" Text="Register" />
          <asp:HyperLink ID="AccountLoginHyperLink" runat="server" Text="Login" />
        </asp:Panel>
        <asp:Panel ID="BillingSectionPanel" runat="server">
          <asp:Label ID="BillingSectionLabel" runat="server" Text="Billing" />
          <asp:Panel ID="BilingUserAddressBookPanel" runat="server">
            <dnn:LabelControl ID="BillingUserAddressLabelControl" runat="server" Text="Address book" />
            <store:UserAddressDropDownList ID="BillingUserAddressDropDownListControl" runat="server" />
          </asp:Panel>
          <dnn:LabelControl ID="BillingFirstNameLabelControl" runat="server" ControlName="BillingFirstNameTextBox" Text="First name" />
          <asp:TextBox ID="BillingFirstNameTextBox" runat="server" />
          <asp:RequiredFieldValidator ID="BillingFirstNameRequiredFieldValidator" runat="server" ControlToValidate="BillingFirstNameTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <dnn:LabelControl ID="BillingLastNameLabelControl" runat="server" ControlName="BillingLastNameTextBox" Text="Last name" />
          <asp:TextBox ID="BillingLastNameTextBox" runat="server" />
          <asp:RequiredFieldValidator ID="BillingLastNameRequiredFieldValidator" runat="server" ControlToValidate="BillingLastNameTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <dnn:LabelControl ID="BillingCompanyLabelControl" runat="server" ControlName="BillingCompanyTextBox" Text="Company" />
          <asp:TextBox ID="BillingCompanyTextBox" runat="server" />
          <dnn:LabelControl ID="BillingCountryLabelControl" runat="server" ControlName="BillingCountryDropDownList" Text="Country" />
          <asp:DropDownList ID="BillingCountryDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="BillingCountryDropDownList_SelectedIndexChanged" />
          <asp:RequiredFieldValidator ID="BillingCountryRequiredFieldValidator" runat="server" ControlToValidate="BillingCountryDropDownList" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <dnn:LabelControl ID="BillingStreetLabelControl" runat="server" ControlName="BillingStreetTextBox" Text="Street" />
          <asp:TextBox ID="BillingStreetTextBox" runat="server" />
          <asp:RequiredFieldValidator ID="BillingStreetRequiredFieldValidator" runat="server" ControlToValidate="BillingStreetTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <asp:RegularExpressionValidator ID="BillingStreetRegularExpressionValidator" runat="server" ControlToValidate="BillingStreetTextBox" ValidationGroup="Checkout" ValidationExpression="^[\s\S]{0,250}$" Display="Dynamic" Text="*" />
          <dnn:LabelControl ID="BillingCityLabelControl" runat="server" ControlName="BillingCityTextBox" Text="City" />
          <asp:TextBox ID="BillingCityTextBox" runat="server" />
          <asp:RequiredFieldValidator ID="BillingCityRequiredFieldValidator" runat="server" ControlToValidate="BillingCityTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <dnn:LabelControl ID="BillingSubdivisionLabelControl" runat="server" ControlName="BillingSubdivisionDropDownList" Text="State / province" />
          <asp:DropDownList ID="BillingSubdivisionDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="BillingSubdivisionDropDownList_SelectedIndexChanged" />
          <dnn:LabelControl ID="BillingPostalCodeLabelControl" runat="server" ControlName="BillingPostalCodeTextBox" Text="Postal code" />
          <asp:TextBox ID="BillingPostalCodeTextBox" runat="server" AutoPostBack="true" OnTextChanged="BillingPostalCodeTextBox_TextChanged" />
          <asp:RequiredFieldValidator ID="BillingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="BillingPostalCodeTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <dnn:LabelControl ID="BillingPhoneLabelControl" runat="server" ControlName="BillingPhoneTextBox" Text="Phone" />
          <asp:TextBox ID="BillingPhoneTextBox" runat="server" />
          <asp:RequiredFieldValidator ID="BillingPhoneRequiredFieldValidator" runat="server" ControlToValidate="BillingPhoneTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <dnn:LabelControl ID="BillingEmailLabelControl" runat="server" ControlName="BillingEmailTextBox" Text="Email" />
          <asp:TextBox ID="BillingEmailTextBox" runat="server" />
          <asp:RequiredFieldValidator ID="BillingEmailRequiredFieldValidator" runat="server" ControlToValidate="BillingEmailTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
          <asp:RegularExpressionValidator ID="BillingEmailRegularExpressionValidator" runat="server" ControlToValidate="BillingEmailTextBox" ValidationGroup="Checkout" ValidationExpression="^\S+@\S+\.\S+$" Display="Dynamic" Text="*" />
          <asp:Panel ID="BusinessTaxNumberPanel" runat="server">
            <dnn:LabelControl ID="BusinessTaxNumberLabelControl" runat="server" ControlName="BusinessTaxNumberTextBox" Text="Business tax number" />
            <asp:TextBox ID="BusinessTaxNumberTextBox" runat="server" />
          </asp:Panel>
          <asp:Panel ID="SaveBillingUserAddressPanel" runat="server">
            <dnn:LabelControl ID="SaveBillingUserAddressLabelControl" runat="server" ControlName="SaveBillingUserAddressCheckBox" Text="Save to address book" />
            <asp:CheckBox ID="SaveBillingUserAddressCheckBox" runat="server" />
          </asp:Panel>
          <asp:Panel ID="UpdateUserProfilePanel" runat="server">
            <dnn:LabelControl ID="UpdateUserProfileLabelControl" runat="server" ControlName="UpdateUserProfileCheckBox" Text="Update my profile" />
            <asp:CheckBox ID="UpdateUserProfileCheckBox" runat="server" />
          </asp:Panel>
        </asp:Panel>
        <asp:Panel ID="ShippingSectionPanel" runat="server">
          <asp:Label ID="ShippingSectionLabel" runat="server" Text="Shipping" />
          <dnn:LabelControl ID="SameAsBillingLabelControl" runat="server" ControlName="SameAsBillingCheckBox" Text="Same as billing" />
          <asp:CheckBox ID="SameAsBillingCheckBox" runat="server" AutoPostBack="true" Checked="true" OnCheckedChanged="SameAsBillingCheckBox_CheckedChanged" />
          <asp:Panel ID="ShippingAddressPanel" runat="server">
            <asp:Panel ID="ShippingUserAddressBookPanel" runat="server">
              <dnn:LabelControl ID="ShippingUserAddressLabelControl" runat="server" Text="Address book" />
              <store:UserAddressDropDownList ID="ShippingUserAddressDropDownListControl" runat="server" />
            </asp:Panel>
            <dnn:LabelControl ID="ShippingFirstNameLabelControl" runat="server" ControlName="ShippingFirstNameTextBox" Text="First name" />
            <asp:TextBox ID="ShippingFirstNameTextBox" runat="server" />
            <asp:RequiredFieldValidator ID="ShippingFirstNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingFirstNameTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ShippingLastNameLabelControl" runat="server" ControlName="ShippingLastNameTextBox" Text="Last name" />
            <asp:TextBox ID="ShippingLastNameTextBox" runat="server" />
            <asp:RequiredFieldValidator ID="ShippingLastNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingLastNameTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ShippingCompanyLabelControl" runat="server" ControlName="ShippingCompanyTextBox" Text="Company" />
            <asp:TextBox ID="ShippingCompanyTextBox" runat="server" />
            <dnn:LabelControl ID="ShippingCountryLabelControl" runat="server" ControlName="ShippingCountryDropDownList" Text="Country" />
            <asp:DropDownList ID="ShippingCountryDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ShippingCountryDropDownList_SelectedIndexChanged" />
            <asp:RequiredFieldValidator ID="ShippingCountryRequiredFieldValidator" runat="server" ControlToValidate="ShippingCountryDropDownList" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ShippingStreetLabelControl" runat="server" ControlName="ShippingStreetTextBox" Text="Street" />
            <asp:TextBox ID="ShippingStreetTextBox" runat="server" />
            <asp:RequiredFieldValidator ID="ShippingStreetRequiredFieldValidator" runat="server" ControlToValidate="ShippingStreetTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
            <asp:RegularExpressionValidator ID="ShippingStreetRegularExpressionValidator" runat="server" ControlToValidate="ShippingStreetTextBox" ValidationGroup="Checkout" ValidationExpression="^[\s\S]{0,250}$" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ShippingCityLabelControl" runat="server" ControlName="ShippingCityTextBox" Text="City" />
            <asp:TextBox ID="ShippingCityTextBox" runat="server" />
            <asp:RequiredFieldValidator ID="ShippingCityRequiredFieldValidator" runat="server" ControlToValidate="ShippingCityTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ShippingSubdivisionLabelControl" runat="server" ControlName="ShippingSubdivisionDropDownList" Text="State / province" />
            <asp:DropDownList ID="ShippingSubdivisionDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ShippingSubdivisionDropDownList_SelectedIndexChanged" />
            <dnn:LabelControl ID="ShippingPostalCodeLabelControl" runat="server" ControlName="ShippingPostalCodeTextBox" Text="Postal code" />
            <asp:TextBox ID="ShippingPostalCodeTextBox" runat="server" AutoPostBack="true" OnTextChanged="ShippingPostalCodeTextBox_TextChanged" />
            <asp:RequiredFieldValidator ID="ShippingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="ShippingPostalCodeTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ShippingPhoneLabelControl" runat="server" ControlName="ShippingPhoneTextBox" Text="Phone" />
            <asp:TextBox ID="ShippingPhoneTextBox" runat="server" />
            <asp:RequiredFieldValidator ID="ShippingPhoneRequiredFieldValidator" runat="server" ControlToValidate="ShippingPhoneTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ShippingEmailLabelControl" runat="server" ControlName="ShippingEmailTextBox" Text="Email" />
            <asp:TextBox ID="ShippingEmailTextBox" runat="server" />
            <asp:RegularExpressionValidator ID="ShippingEmailRegularExpressionValidator" runat="server" ControlToValidate="ShippingEmailTextBox" ValidationGroup="Checkout" ValidationExpression="^\S+@\S+\.\S+$" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="SaveShippingUserAddressLabelControl" runat="server" ControlName="SaveShippingUserAddressCheckBox" Text="Save to address book" />
            <asp:CheckBox ID="SaveShippingUserAddressCheckBox" runat="server" />
          </asp:Panel>
          <asp:Panel ID="ShippingMethodSelectionPanel" runat="server">
            <dnn:LabelControl ID="ShippingMethodLabelControl" runat="server" Text="Shipping method" />
            <asp:Repeater ID="ShippingMethodRepeater" runat="server">
              <ItemTemplate>
                <%# Eval("ShopName") %>
                <asp:RadioButtonList ID="ShippingMethodRadioButtonList" runat="server" OnDataBound="ShippingMethodRadioButtonList_DataBound" DataTextField="Text" DataValueField="Value"
                  DataSource='<%# ((System.Collections.IEnumerable)Eval("ShippingRates")).Cast<object>().Select(r => new ListItem((string)DataBinder.Eval(r, "DisplayName"), Eval("SalesOrderID") + "|" + DataBinder.Eval(r, "ShippingMethodID"))).ToList() %>' />
              </ItemTemplate>
            </asp:Repeater>
          </asp:Panel>
        </asp:Panel>
        <asp:Panel ID="OtherInformationPanel" runat="server">
          <asp:Label ID="OtherSectionLabel" runat="server" Text="Other information" />
          <asp:Panel ID="CouponPanel" runat="server">
            <dnn:LabelControl ID="CouponLabelControl" runat="server" ControlName="CouponCodeTextBox" Text="Coupon" />
            <asp:TextBox ID="CouponCodeTextBox" runat="server" />
            <asp:CustomValidator ID="CouponCodeCustomValidator" runat="server" ValidationGroup="Coupon" Display="Dynamic" OnServerValidate="CouponCodeCustomValidator_ServerValidate" />
            <asp:LinkButton ID="AddCouponLinkButton" runat="server" ValidationGroup="Coupon" Text="Add" OnClick="AddCouponLinkButton_Click" />
            <asp:DataList ID="CouponDataList" runat="server">
              <ItemTemplate>
                <%# Eval("RLH") %>
                <asp:LinkButton ID="DeleteCouponLinkButton" runat="server" CausesValidation="false" Text="Remove" CommandArgument='<%# Eval("RLH") %>' OnClick="DeleteCouponLinkButton_Click" />
              </ItemTemplate>
            </asp:DataList>
          </asp:Panel>
          <asp:ListView ID="DynamicFormListView" runat="server" OnItemCreated="DynamicFormListView_ItemCreated">
            <LayoutTemplate><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></LayoutTemplate>
            <ItemTemplate>
              <asp:PlaceHolder ID="DynamicFormTextPlaceHolder" runat="server" />
              <asp:PlaceHolder ID="DynamicFormDescriptionPlaceHolder" runat="server" />
              <asp:PlaceHolder ID="DynamicFormControlPlaceHolder" runat="server" />
            </ItemTemplate>
          </asp:ListView>
          <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
        </asp:Panel>
        <asp:LinkButton ID="ViewCartLinkButton" runat="server" CausesValidation="false" Text="View cart" OnClick="ViewCartLinkButton_Click" />
        <asp:LinkButton ID="ReviewOrderLinkButton" runat="server" ValidationGroup="Checkout" Text="Review order" OnClick="ReviewOrderLinkButton_Click" />
      </asp:Panel>

      <asp:Panel ID="PlaceOrderPanel" runat="server" Visible="false">
        <asp:Panel ID="ReviewOrderPanel" runat="server">
          <asp:Label ID="ReviewOrderSectionLabel" runat="server" Text="Review order" />
          <asp:GridView ID="SalesOrderDetailGridView" runat="server" />
          <dl><asp:Literal ID="CheckoutDynamicFormResultLiteral" runat="server" /></dl>
          <asp:Panel ID="TotalAmountPanel" runat="server">
          <dnn:LabelControl ID="TotalSalesOrderDetailDiscountLabelControl" runat="server" Text="Item discounts" />
          <asp:Label ID="TotalSalesOrderDetailDiscountLabel" runat="server" />
          <dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Subtotal" />
          <asp:Label ID="SubTotalLabel" runat="server" />
          <dnn:LabelControl ID="ShippingLabelControl" runat="server" Text="Shipping" />
          <asp:Label ID="ShippingLabel" runat="server" />
          <dnn:LabelControl ID="HandlingLabelControl" runat="server" Text="Handling" />
          <asp:Label ID="HandlingLabel" runat="server" />
          <dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" />
          <asp:Label ID="TaxesLabel" runat="server" />
          <dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" />
          <asp:Label ID="TotalLabel" runat="server" />
          <dnn:LabelControl ID="TotalPaymentLabelControl" runat="server" Text="Payments" />
          <asp:Label ID="TotalPaymentLabel" runat="server" />
          <dnn:LabelControl ID="BalanceDueLabelControl" runat="server" Text="Balance due" />
          <asp:Label ID="BalanceDueLabel" runat="server" />
          </asp:Panel>
          <asp:Panel ID="TotalDiscountPanel" runat="server">
            <dnn:LabelControl ID="TotalDiscountLabelControl" runat="server" Text="Savings" />
            <asp:Label ID="TotalDiscountLabel" runat="server" />
          </asp:Panel>
          <asp:Panel ID="RewardsPointQualifiedPanel" runat="server">
            <dnn:LabelControl ID="RewardsPointQualifiedLabelControl" runat="server" Text="Points earned" />
            <asp:Label ID="RewardsPointQualifiedLabel" runat="server" />
          </asp:Panel>
          <asp:LinkButton ID="EditCartLinkButton" runat="server" CausesValidation="false" Text="Edit cart" OnClick="EditCartLinkButton_Click" />
        </asp:Panel>
        <asp:Panel ID="PaymentPanel" runat="server">
        <asp:Label ID="PaymentSectionLabel" runat="server" Text="Payment" />
        <asp:Panel ID="SalesOrderMethodsPanel" runat="server">
          <dnn:LabelControl ID="SalesOrderMethodsLabelControl" runat="server" ControlName="SalesOrderMethodsRadioButtonList" Text="Order method" />
          <asp:RadioButtonList ID="SalesOrderMethodsRadioButtonList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SalesOrderMethodsRadioButtonList_SelectedIndexChanged">
            <asp:ListItem Value="0" resourcekey="Order" Text="Pay now" />
            <asp:ListItem Value="1" resourcekey="PurchaseOrder" Text="Purchase order" />
          </asp:RadioButtonList>
        </asp:Panel>
        <asp:Panel ID="PurchaseOrderPanel" runat="server">
          <dnn:LabelControl ID="PurchaseOrderNumberLabelControl" runat="server" ControlName="PurchaseOrderNumberTextBox" Text="Purchase order number" />
          <asp:TextBox ID="PurchaseOrderNumberTextBox" runat="server" />
        </asp:Panel>
        <asp:Panel ID="PaymentMethodsPanel" runat="server">
          <asp:Panel ID="RewardsPointPanel" runat="server">
            <dnn:LabelControl ID="AvailableRewardsPointsLabelControl" runat="server" Text="Available points" />
            <asp:Label ID="AvailableRewardsPointsLabel" runat="server" />
            <dnn:LabelControl ID="RedeemRewardsPointLabelControl" runat="server" Text="Redeem points" />
            <dnnweb:DnnNumericTextBox ID="RedeemRewardsPointDnnNumericTextBox" runat="server" />
            <asp:CustomValidator ID="RedeemRewardsPointCustomValidator" runat="server" ValidationGroup="RewardsPoint" Display="Dynamic" OnServerValidate="RedeemRewardsPointCustomValidator_ServerValidate" />
            <asp:LinkButton ID="AddRewardsPointLinkButton" runat="server" ValidationGroup="RewardsPoint" Text="Redeem" OnClick="AddRewardsPointLinkButton_Click" />
            <asp:DataList ID="RewardsPointDataList" runat="server">
              <ItemTemplate>
                <%# Eval("Points") %> (<%# Eval("Amount") %>)
                <asp:LinkButton ID="DeleteRewardsPointLinkButton" runat="server" CausesValidation="false" Text="Remove" OnClick="DeleteRewardsPointLinkButton_Click" />
              </ItemTemplate>
            </asp:DataList>
          </asp:Panel>
          <asp:Panel ID="VoucherPanel" runat="server">
            <dnn:LabelControl ID="VoucherLabelControl" runat="server" ControlName="VoucherCodeTextBox" Text="Voucher" />
            <asp:TextBox ID="VoucherCodeTextBox" runat="server" />
            <asp:CustomValidator ID="VoucherCodeCustomValidator" runat="server" ValidationGroup="Voucher" Display="Dynamic" OnServerValidate="VoucherCodeCustomValidator_ServerValidate" />
            <asp:LinkButton ID="AddVoucherLinkButton" runat="server" ValidationGroup="Voucher" Text="Add" OnClick="AddVoucherLinkButton_Click" />
            <asp:DataList ID="VoucherDataList" runat="server">
              <ItemTemplate>
                <%# Eval("VoucherCode") %> (<%# Eval("Amount") %>)
                <asp:LinkButton ID="DeleteVoucherLinkButton" runat="server" CausesValidation="false" Text="Remove" CommandArgument='<%# Fenrotor.Security.Cryptography.StringCrypt.Encrypt((string)Eval("VoucherCode"), Configuration.DecryptedSecurityEncryptionKey) %>' OnClick="DeleteVoucherLinkButton_Click" />
              </ItemTemplate>
            </asp:DataList>
          </asp:Panel>
          <dnn:LabelControl ID="PaymentMethodLabelControl" runat="server" ControlName="PaymentMethodRadioButtonList" Text="Payment method" />
          <asp:RadioButtonList ID="PaymentMethodRadioButtonList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PaymentMethodRadioButtonList_SelectedIndexChanged">
            <asp:ListItem Value="1" resourcekey="None" Text="No payment" />
            <asp:ListItem Value="13" resourcekey="ACH" Text="Bank account (ACH)" />
            <asp:ListItem Value="3" resourcekey="CreditCard" Text="Credit card" />
            <asp:ListItem Value="21" resourcekey="AuthorizeNetCIM" Text="Authorize.Net CIM" />
            <asp:ListItem Value="22" resourcekey="AuthorizeNetSIM" Text="Authorize.Net SIM" />
            <asp:ListItem Value="9" resourcekey="Cash" Text="Cash" />
            <asp:ListItem Value="2" resourcekey="Check" Text="Check" />
            <asp:ListItem Value="27" resourcekey="Dotpay" Text="Dotpay" />
            <asp:ListItem Value="28" resourcekey="MasterCardIGSHosted" Text="MasterCard hosted" />
            <asp:ListItem Value="11" resourcekey="Mollie" Text="Mollie" />
            <asp:ListItem Value="26" resourcekey="MoneyOrder" Text="Money order" />
            <asp:ListItem Value="34" resourcekey="PaymentExpress" Text="Payment Express" />
            <asp:ListItem Value="30" resourcekey="PayFast" Text="PayFast" />
            <asp:ListItem Value="23" resourcekey="PayPal" Text="PayPal" />
            <asp:ListItem Value="35" resourcekey="Paystation3Party" Text="Paystation" />
            <asp:ListItem Value="32" resourcekey="PayUBusiness" Text="PayU" />
            <asp:ListItem Value="36" resourcekey="SagePayForm" Text="Sage Pay" />
            <asp:ListItem Value="37" resourcekey="SuomenVerkkomaksut" Text="Suomen Verkkomaksut" />
            <asp:ListItem Value="38" resourcekey="Towah" Text="Towah" />
            <asp:ListItem Value="40" resourcekey="VirtualCardServicesPay" Text="Virtual Card Services" />
            <asp:ListItem Value="12" resourcekey="WireTransfer" Text="Wire transfer" />
          </asp:RadioButtonList>
          <asp:Panel ID="ACHPanel" runat="server" Visible="false">
            <dnn:LabelControl ID="InstitutionNameLabelControl" runat="server" ControlName="InstitutionNameTextBox" Text="Bank name" />
            <asp:TextBox ID="InstitutionNameTextBox" runat="server" />
            <asp:RequiredFieldValidator ID="InstitutionNameRequiredFieldValidator" runat="server" ControlToValidate="InstitutionNameTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="InstitutionNumberLabelControl" runat="server" ControlName="InstitutionNumberTextBox" Text="Routing number" />
            <asp:TextBox ID="InstitutionNumberTextBox" runat="server" autocomplete="off" />
            <asp:RequiredFieldValidator ID="InstitutionNumberRequiredFieldValidator" runat="server" ControlToValidate="InstitutionNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
            <asp:RegularExpressionValidator ID="InstitutionNumberRegularExpressionValidator" runat="server" ControlToValidate="InstitutionNumberTextBox" ValidationGroup="PlaceOrder" ValidationExpression="^\d{9}$" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="AccountTypeLabelControl" runat="server" ControlName="AccountTypeDropDownList" Text="Account type" />
            <asp:DropDownList ID="AccountTypeDropDownList" runat="server">
              <asp:ListItem Value="1" resourcekey="Checking" Text="Checking" />
              <asp:ListItem Value="2" resourcekey="Savings" Text="Savings" />
            </asp:DropDownList>
            <dnn:LabelControl ID="AccountNumberLabelControl" runat="server" ControlName="AccountNumberTextBox" Text="Account number" />
            <asp:TextBox ID="AccountNumberTextBox" runat="server" autocomplete="off" />
            <asp:RequiredFieldValidator ID="AccountNumberRequiredFieldValidator" runat="server" ControlToValidate="AccountNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
            <asp:RegularExpressionValidator ID="AccountNumberRegularExpressionValidator" runat="server" ControlToValidate="AccountNumberTextBox" ValidationGroup="PlaceOrder" ValidationExpression="^\d{4,17}$" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="ACHAgreementLabelControl" runat="server" ControlName="ACHAgreementCheckBox" Text="Authorization" />
            <asp:CheckBox ID="ACHAgreementCheckBox" runat="server" />
            <asp:Label ID="ACHAgreementLabel" runat="server" Text="I authorize this debit from my account." />
            <asp:CustomValidator ID="ACHAgreementCustomValidator" runat="server" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
          </asp:Panel>
          <asp:Panel ID="CreditCardPanel" runat="server" Visible="false">
            <dnn:LabelControl ID="CreditCardNumberLabelControl" runat="server" ControlName="CreditCardNumberTextBox" Text="Card number" />
            <asp:TextBox ID="CreditCardNumberTextBox" runat="server" autocomplete="off" />
            <asp:RequiredFieldValidator ID="CreditCardNumberRequiredFieldValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
            <asp:RegularExpressionValidator ID="CreditCardRegularExpressionValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" ValidationGroup="PlaceOrder" ValidationExpression="^[\d ]{12,23}$" Display="Dynamic" Text="*" />
            <dnn:LabelControl ID="CreditCardExpiryLabelControl" runat="server" Text="Expiry" />
            <asp:DropDownList ID="ExpirationMonthDropDownList" runat="server">
              <asp:ListItem Value="01" /><asp:ListItem Value="02" /><asp:ListItem Value="03" /><asp:ListItem Value="04" /><asp:ListItem Value="05" /><asp:ListItem Value="06" />
              <asp:ListItem Value="07" /><asp:ListItem Value="08" /><asp:ListItem Value="09" /><asp:ListItem Value="10" /><asp:ListItem Value="11" /><asp:ListItem Value="12" />
            </asp:DropDownList>
            <asp:DropDownList ID="ExpirationYearDropDownList" runat="server" />
            <dnn:LabelControl ID="CreditCardVerificationNumberLabelControl" runat="server" ControlName="CreditCardVerificationNumberTextBox" Text="Security code" />
            <asp:TextBox ID="CreditCardVerificationNumberTextBox" runat="server" autocomplete="off" />
            <asp:RequiredFieldValidator ID="CreditCardVerificationNumberRequiredFieldValidator" runat="server" ControlToValidate="CreditCardVerificationNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
            <asp:HiddenField ID="ProfileNumberHiddenField" runat="server" />
            <asp:HiddenField ID="PaymentNumberHiddenField" runat="server" />
            <asp:HiddenField ID="PaymentHintHiddenField" runat="server" />
            <asp:RegularExpressionValidator ID="CreditCardVerificationNumberRegularExpressionValidator" runat="server" ControlToValidate="CreditCardVerificationNumberTextBox" ValidationGroup="PlaceOrder" ValidationExpression="^\d{3,4}$" Display="Dynamic" Text="*" />
          </asp:Panel>
          <asp:Panel ID="PaymentProfilePanel" runat="server" Visible="false">
            <dnn:LabelControl ID="PaymentProfileLabelControl" runat="server" ControlName="PaymentProfileRadioButtonList" Text="Saved payment" />
            <asp:RadioButtonList ID="PaymentProfileRadioButtonList" runat="server" />
            <asp:RequiredFieldValidator ID="PaymentProfileRequiredFieldValidator" runat="server" ControlToValidate="PaymentProfileRadioButtonList" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
            <asp:LinkButton ID="CreatePaymentLinkButton" runat="server" CausesValidation="false" Text="Add" OnClick="CreatePaymentLinkButton_Click" />
            <asp:LinkButton ID="EditPaymentLinkButton" runat="server" CausesValidation="false" Text="Edit" OnClick="EditPaymentLinkButton_Click" />
            <asp:LinkButton ID="DeletePaymentLinkButton" runat="server" CausesValidation="false" Text="Delete" OnClick="DeletePaymentLinkButton_Click" />
            <asp:LinkButton ID="UpdatePaymentLinkButton" runat="server" CausesValidation="false" Style="display:none" OnClick="UpdatePaymentLinkButton_Click" />
          </asp:Panel>
        </asp:Panel>
        </asp:Panel>
        <asp:LinkButton ID="ViewBillingLinkButton" runat="server" CausesValidation="false" Text="Back" OnClick="ViewBillingLinkButton_Click" />
        <asp:LinkButton ID="PlaceOrderLinkButton" runat="server" ValidationGroup="PlaceOrder" Text="Place order" OnClick="PlaceOrderLinkButton_Click" />
        <asp:LinkButton ID="RequestQuoteLinkButton" runat="server" ValidationGroup="PlaceOrder" Text="Request quote" OnClick="RequestQuoteLinkButton_Click" />
      </asp:Panel>
    </asp:Panel>
  </ContentTemplate>
</asp:UpdatePanel>
