<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="UserAddressDropDownList" Src="../../../UserAddressDropDownList.ascx" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" CausesValidation="false" OnClick="ViewCartNavigationLinkButton_Click" Text="ViewCartNavigation" />
<asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" CausesValidation="false" OnClick="BillingAndShippingNavigationLinkButton_Click" Text="BillingAndShippingNavigation" />
<asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" CausesValidation="false" Text="PlaceOrderNavigation" />
<asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" CausesValidation="false" Text="ConfirmationNavigation" />
<asp:UpdateProgress ID="UpdateProgress" runat="server"><ProgressTemplate>...</ProgressTemplate></asp:UpdateProgress>
<asp:Panel ID="BillingAndShippingPanel" runat="server">
<asp:Panel ID="AccountSectionPanel" runat="server">
<asp:Label ID="AccountSectionLabel" runat="server" />
<asp:Label ID="AccountAnonymousWarningLabel" runat="server" />
<asp:HyperLink ID="AccountRegistrationHyperLink" runat="server" />
<asp:HyperLink ID="AccountLoginHyperLink" runat="server" />
</asp:Panel>
<asp:Panel ID="BillingSectionPanel" runat="server">
<asp:Label ID="BillingSectionLabel" runat="server" />
<asp:Panel ID="BilingUserAddressBookPanel" runat="server">
<dnn:LabelControl ID="BillingUserAddressLabelControl" runat="server" Text="BillingUserAddress" />
<store:UserAddressDropDownList ID="BillingUserAddressDropDownListControl" runat="server" />
</asp:Panel>
<dnn:LabelControl ID="BillingFirstNameLabelControl" runat="server" Text="BillingFirstName" />
<asp:RequiredFieldValidator ID="BillingFirstNameRequiredFieldValidator" runat="server" ControlToValidate="BillingFirstNameTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="BillingFirstNameTextBox" runat="server" />
<dnn:LabelControl ID="BillingLastNameLabelControl" runat="server" Text="BillingLastName" />
<asp:RequiredFieldValidator ID="BillingLastNameRequiredFieldValidator" runat="server" ControlToValidate="BillingLastNameTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="BillingLastNameTextBox" runat="server" />
<dnn:LabelControl ID="BillingCompanyLabelControl" runat="server" Text="BillingCompany" />
<asp:TextBox ID="BillingCompanyTextBox" runat="server" />
<dnn:LabelControl ID="BillingCountryLabelControl" runat="server" Text="BillingCountry" />
<asp:RequiredFieldValidator ID="BillingCountryRequiredFieldValidator" runat="server" ControlToValidate="BillingCountryDropDownList" Display="Dynamic" Text="*" />
<asp:DropDownList ID="BillingCountryDropDownList" runat="server" OnSelectedIndexChanged="BillingCountryDropDownList_SelectedIndexChanged" AutoPostBack="true" />
<dnn:LabelControl ID="BillingStreetLabelControl" runat="server" Text="BillingStreet" />
<asp:RequiredFieldValidator ID="BillingStreetRequiredFieldValidator" runat="server" ControlToValidate="BillingStreetTextBox" Display="Dynamic" Text="*" />
<asp:RegularExpressionValidator ID="BillingStreetRegularExpressionValidator" runat="server" ControlToValidate="BillingStreetTextBox" Display="Dynamic" Text="*" ValidationExpression="[\s\S]*" />
<asp:TextBox ID="BillingStreetTextBox" runat="server" />
<dnn:LabelControl ID="BillingCityLabelControl" runat="server" Text="BillingCity" />
<asp:RequiredFieldValidator ID="BillingCityRequiredFieldValidator" runat="server" ControlToValidate="BillingCityTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="BillingCityTextBox" runat="server" />
<dnn:LabelControl ID="BillingSubdivisionLabelControl" runat="server" Text="BillingSubdivision" />
<asp:DropDownList ID="BillingSubdivisionDropDownList" runat="server" OnSelectedIndexChanged="BillingSubdivisionDropDownList_SelectedIndexChanged" AutoPostBack="true" />
<dnn:LabelControl ID="BillingPostalCodeLabelControl" runat="server" Text="BillingPostalCode" />
<asp:RequiredFieldValidator ID="BillingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="BillingPostalCodeTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="BillingPostalCodeTextBox" runat="server" OnTextChanged="BillingPostalCodeTextBox_TextChanged" AutoPostBack="true" />
<dnn:LabelControl ID="BillingPhoneLabelControl" runat="server" Text="BillingPhone" />
<asp:RequiredFieldValidator ID="BillingPhoneRequiredFieldValidator" runat="server" ControlToValidate="BillingPhoneTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="BillingPhoneTextBox" runat="server" />
<dnn:LabelControl ID="BillingEmailLabelControl" runat="server" Text="BillingEmail" />
<asp:RequiredFieldValidator ID="BillingEmailRequiredFieldValidator" runat="server" ControlToValidate="BillingEmailTextBox" Display="Dynamic" Text="*" />
<asp:RegularExpressionValidator ID="BillingEmailRegularExpressionValidator" runat="server" ControlToValidate="BillingEmailTextBox" Display="Dynamic" Text="*" ValidationExpression="\S+@\S+\.\S+" />
<asp:TextBox ID="BillingEmailTextBox" runat="server" />
<asp:Panel ID="BusinessTaxNumberPanel" runat="server">
<dnn:LabelControl ID="BusinessTaxNumberLabelControl" runat="server" Text="BusinessTaxNumber" />
<asp:TextBox ID="BusinessTaxNumberTextBox" runat="server" />
</asp:Panel>
<dnn:LabelControl ID="SaveBillingUserAddressLabelControl" runat="server" Text="SaveBillingUserAddress" />
<asp:CheckBox ID="SaveBillingUserAddressCheckBox" runat="server" />
<dnn:LabelControl ID="UpdateUserProfileLabelControl" runat="server" Text="UpdateUserProfile" />
<asp:CheckBox ID="UpdateUserProfileCheckBox" runat="server" />
</asp:Panel>
<asp:Panel ID="ShippingSectionPanel" runat="server">
<asp:Label ID="ShippingSectionLabel" runat="server" />
<dnn:LabelControl ID="SameAsBillingLabelControl" runat="server" Text="SameAsBilling" />
<asp:CheckBox ID="SameAsBillingCheckBox" runat="server" OnCheckedChanged="SameAsBillingCheckBox_CheckedChanged" AutoPostBack="true" />
<asp:Panel ID="ShippingAddressPanel" runat="server">
<asp:Panel ID="ShippingUserAddressBookPanel" runat="server">
<dnn:LabelControl ID="ShippingUserAddressLabelControl" runat="server" Text="ShippingUserAddress" />
<store:UserAddressDropDownList ID="ShippingUserAddressDropDownListControl" runat="server" />
</asp:Panel>
<dnn:LabelControl ID="ShippingFirstNameLabelControl" runat="server" Text="ShippingFirstName" />
<asp:RequiredFieldValidator ID="ShippingFirstNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingFirstNameTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="ShippingFirstNameTextBox" runat="server" />
<dnn:LabelControl ID="ShippingLastNameLabelControl" runat="server" Text="ShippingLastName" />
<asp:RequiredFieldValidator ID="ShippingLastNameRequiredFieldValidator" runat="server" ControlToValidate="ShippingLastNameTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="ShippingLastNameTextBox" runat="server" />
<dnn:LabelControl ID="ShippingCompanyLabelControl" runat="server" Text="ShippingCompany" />
<asp:TextBox ID="ShippingCompanyTextBox" runat="server" />
<dnn:LabelControl ID="ShippingCountryLabelControl" runat="server" Text="ShippingCountry" />
<asp:RequiredFieldValidator ID="ShippingCountryRequiredFieldValidator" runat="server" ControlToValidate="ShippingCountryDropDownList" Display="Dynamic" Text="*" />
<asp:DropDownList ID="ShippingCountryDropDownList" runat="server" OnSelectedIndexChanged="ShippingCountryDropDownList_SelectedIndexChanged" AutoPostBack="true" />
<dnn:LabelControl ID="ShippingStreetLabelControl" runat="server" Text="ShippingStreet" />
<asp:RequiredFieldValidator ID="ShippingStreetRequiredFieldValidator" runat="server" ControlToValidate="ShippingStreetTextBox" Display="Dynamic" Text="*" />
<asp:RegularExpressionValidator ID="ShippingStreetRegularExpressionValidator" runat="server" ControlToValidate="ShippingStreetTextBox" Display="Dynamic" Text="*" ValidationExpression="[\s\S]*" />
<asp:TextBox ID="ShippingStreetTextBox" runat="server" />
<dnn:LabelControl ID="ShippingCityLabelControl" runat="server" Text="ShippingCity" />
<asp:RequiredFieldValidator ID="ShippingCityRequiredFieldValidator" runat="server" ControlToValidate="ShippingCityTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="ShippingCityTextBox" runat="server" />
<dnn:LabelControl ID="ShippingSubdivisionLabelControl" runat="server" Text="ShippingSubdivision" />
<asp:DropDownList ID="ShippingSubdivisionDropDownList" runat="server" OnSelectedIndexChanged="ShippingSubdivisionDropDownList_SelectedIndexChanged" AutoPostBack="true" />
<dnn:LabelControl ID="ShippingPostalCodeLabelControl" runat="server" Text="ShippingPostalCode" />
<asp:RequiredFieldValidator ID="ShippingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="ShippingPostalCodeTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="ShippingPostalCodeTextBox" runat="server" OnTextChanged="ShippingPostalCodeTextBox_TextChanged" AutoPostBack="true" />
<dnn:LabelControl ID="ShippingPhoneLabelControl" runat="server" Text="ShippingPhone" />
<asp:RequiredFieldValidator ID="ShippingPhoneRequiredFieldValidator" runat="server" ControlToValidate="ShippingPhoneTextBox" Display="Dynamic" Text="*" />
<asp:TextBox ID="ShippingPhoneTextBox" runat="server" />
<dnn:LabelControl ID="ShippingEmailLabelControl" runat="server" Text="ShippingEmail" />
<asp:RegularExpressionValidator ID="ShippingEmailRegularExpressionValidator" runat="server" ControlToValidate="ShippingEmailTextBox" Display="Dynamic" Text="*" ValidationExpression="\S+@\S+\.\S+" />
<asp:TextBox ID="ShippingEmailTextBox" runat="server" />
<dnn:LabelControl ID="SaveShippingUserAddressLabelControl" runat="server" Text="SaveShippingUserAddress" />
<asp:CheckBox ID="SaveShippingUserAddressCheckBox" runat="server" />
</asp:Panel>
<asp:Panel ID="ShippingMethodPanel" runat="server">
<dnn:LabelControl ID="ShippingMethodLabelControl" runat="server" Text="ShippingMethod" />
<asp:DropDownList ID="ShippingMethodDropDownList" runat="server" OnSelectedIndexChanged="ShippingMethodDropDownList_SelectedIndexChanged" AutoPostBack="true" />
</asp:Panel>
</asp:Panel>
<asp:Panel ID="OtherInformationPanel" runat="server">
<asp:Label ID="OtherSectionLabel" runat="server" />
<asp:Panel ID="CouponPanel" runat="server">
<dnn:LabelControl ID="CouponLabelControl" runat="server" Text="Coupon" />
<asp:TextBox ID="CouponCodeTextBox" runat="server" />
<asp:LinkButton ID="AddCouponLinkButton" runat="server" CausesValidation="false" OnClick="AddCouponLinkButton_Click" Text="AddCoupon" />
<asp:DataList ID="CouponDataList" runat="server"><ItemTemplate><%# Eval("Code") %> <asp:LinkButton ID="DeleteCouponLinkButton" runat="server" Text="Remove" CausesValidation="false" CommandArgument='<%# Eval("Code") %>' OnClick="DeleteCouponLinkButton_Click" /></ItemTemplate></asp:DataList>
</asp:Panel>
<asp:ListView ID="DynamicFormListView" runat="server" OnItemCreated="DynamicFormListView_ItemCreated"><LayoutTemplate><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></LayoutTemplate><ItemTemplate><asp:PlaceHolder ID="LabelPlaceHolder" runat="server" /><asp:PlaceHolder ID="ValidatorPlaceHolder" runat="server" /><asp:PlaceHolder ID="ControlPlaceHolder" runat="server" /></ItemTemplate></asp:ListView>
<asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
</asp:Panel>
<asp:LinkButton ID="ViewCartLinkButton" runat="server" CausesValidation="false" OnClick="ViewCartLinkButton_Click" Text="ViewCart" />
<asp:LinkButton ID="ReviewOrderLinkButton" runat="server" OnClick="ReviewOrderLinkButton_Click" Text="ReviewOrder" />
</asp:Panel>
<asp:Panel ID="PlaceOrderPanel" runat="server" Visible="false">
<asp:Label ID="ReviewOrderSectionLabel" runat="server" />
<asp:Literal ID="BillingAddressLiteral" runat="server" />
<asp:Literal ID="ShippingAddressLiteral" runat="server" />
<asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
<asp:GridView ID="SalesOrderDetailGridView" runat="server" AutoGenerateColumns="false"><Columns><asp:TemplateField HeaderText="Product"><ItemTemplate><asp:Image ID="ProductImage" runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("ImageAlternateText") %>' Width='<%# Eval("ImageWidth") %>' Visible='<%# Eval("ImageVisible").ToString() == "True" %>' /> <asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("ProductLinkUrl") %>' Text='<%# Eval("ProductName") %>' /><%# Eval("ProductVariantPartDescription") %></ItemTemplate></asp:TemplateField><asp:BoundField HeaderText="Price" DataField="Price" HtmlEncode="false" /><asp:BoundField HeaderText="Quantity" DataField="Quantity" /><asp:BoundField HeaderText="Total" DataField="TotalAmount" HtmlEncode="false" /></Columns></asp:GridView>
<asp:Literal ID="CheckoutDynamicFormResultLiteral" runat="server" />
<dnn:LabelControl ID="TotalSalesOrderDetailDiscountLabelControl" runat="server" Text="TotalSalesOrderDetailDiscount" />
<asp:Label ID="TotalSalesOrderDetailDiscountLabel" runat="server" />
<dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="SubTotal" />
<asp:Label ID="SubTotalLabel" runat="server" />
<dnn:LabelControl ID="ShippingLabelControl" runat="server" Text="Shipping" />
<asp:Label ID="ShippingLabel" runat="server" />
<dnn:LabelControl ID="HandlingLabelControl" runat="server" Text="Handling" />
<asp:Label ID="HandlingLabel" runat="server" />
<dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" />
<asp:Label ID="TaxesLabel" runat="server" />
<dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" />
<asp:Label ID="TotalLabel" runat="server" />
<dnn:LabelControl ID="TotalPaymentLabelControl" runat="server" Text="TotalPayment" />
<asp:Label ID="TotalPaymentLabel" runat="server" />
<dnn:LabelControl ID="BalanceDueLabelControl" runat="server" Text="BalanceDue" />
<asp:Label ID="BalanceDueLabel" runat="server" />
<asp:Panel ID="TotalDiscountPanel" runat="server">
<dnn:LabelControl ID="TotalDiscountLabelControl" runat="server" Text="TotalDiscount" />
<asp:Label ID="TotalDiscountLabel" runat="server" />
</asp:Panel>
<asp:Panel ID="RewardsPointQualifiedPanel" runat="server">
<dnn:LabelControl ID="RewardsPointQualifiedLabelControl" runat="server" Text="RewardsPointQualified" />
<asp:Label ID="RewardsPointQualifiedLabel" runat="server" />
</asp:Panel>
<asp:Label ID="PaymentSectionLabel" runat="server" />
<asp:Panel ID="SalesOrderMethodsPanel" runat="server">
<dnn:LabelControl ID="SalesOrderMethodsLabelControl" runat="server" Text="SalesOrderMethods" />
<asp:RadioButtonList ID="SalesOrderMethodsRadioButtonList" runat="server" OnSelectedIndexChanged="SalesOrderMethodsRadioButtonList_SelectedIndexChanged" AutoPostBack="true"><asp:ListItem Value="0" resourcekey="Payment" Text="Payment" /><asp:ListItem Value="1" resourcekey="PurchaseOrder" Text="Purchase order" /></asp:RadioButtonList>
</asp:Panel>
<asp:Panel ID="PurchaseOrderPanel" runat="server">
<dnn:LabelControl ID="PurchaseOrderNumberLabelControl" runat="server" Text="PurchaseOrderNumber" />
<asp:TextBox ID="PurchaseOrderNumberTextBox" runat="server" />
</asp:Panel>
<asp:Panel ID="PaymentMethodsPanel" runat="server">
<asp:Panel ID="RewardsPointPanel" runat="server">
<dnn:LabelControl ID="AvailableRewardsPointsLabelControl" runat="server" Text="AvailableRewardsPoints" />
<asp:Label ID="AvailableRewardsPointsLabel" runat="server" />
<dnn:LabelControl ID="RedeemRewardsPointLabelControl" runat="server" Text="RedeemRewardsPoint" />
<dnnweb:DnnNumericTextBox ID="RedeemRewardsPointDnnNumericTextBox" runat="server" />
<asp:LinkButton ID="AddRewardsPointLinkButton" runat="server" CausesValidation="false" OnClick="AddRewardsPointLinkButton_Click" Text="AddRewardsPoint" />
<asp:DataList ID="RewardsPointDataList" runat="server"><ItemTemplate><%# Eval("RewardsPointsEquivalent") %> <%# Eval("FormattedRewardsPointsAmount") %> <asp:LinkButton ID="DeleteRewardsPointLinkButton" runat="server" Text="Remove" CausesValidation="false" OnClick="DeleteRewardsPointLinkButton_Click" /></ItemTemplate></asp:DataList>
</asp:Panel>
<asp:Panel ID="VoucherPanel" runat="server">
<dnn:LabelControl ID="VoucherLabelControl" runat="server" Text="Voucher" />
<asp:TextBox ID="VoucherCodeTextBox" runat="server" />
<asp:LinkButton ID="AddVoucherLinkButton" runat="server" CausesValidation="false" OnClick="AddVoucherLinkButton_Click" Text="AddVoucher" />
<asp:DataList ID="VoucherDataList" runat="server"><ItemTemplate><%# Eval("VoucherCode") %> <%# Eval("FormattedVoucherAmount") %> <asp:LinkButton ID="DeleteVoucherLinkButton" runat="server" Text="Remove" CausesValidation="false" CommandArgument='<%# Eval("VoucherCode") %>' OnClick="DeleteVoucherLinkButton_Click" /></ItemTemplate></asp:DataList>
</asp:Panel>
<dnn:LabelControl ID="PaymentMethodLabelControl" runat="server" Text="PaymentMethod" />
<asp:RadioButtonList ID="PaymentMethodRadioButtonList" runat="server" OnSelectedIndexChanged="PaymentMethodRadioButtonList_SelectedIndexChanged" AutoPostBack="true"><asp:ListItem Value="1" resourcekey="None" Text="None" /><asp:ListItem Value="22" resourcekey="AuthorizeNetSIM" Text="AuthorizeNetSIM" /><asp:ListItem Value="9" resourcekey="Cash" Text="Cash" /><asp:ListItem Value="2" resourcekey="Check" Text="Check" /><asp:ListItem Value="3" resourcekey="CreditCard" Text="CreditCard" /><asp:ListItem Value="28" resourcekey="MastercardIGSHosted" Text="MastercardIGSHosted" /><asp:ListItem Value="11" resourcekey="Mollie" Text="Mollie" /><asp:ListItem Value="26" resourcekey="MoneyOrder" Text="MoneyOrder" /><asp:ListItem Value="30" resourcekey="PayFast" Text="PayFast" /><asp:ListItem Value="23" resourcekey="PayPal" Text="PayPal" /><asp:ListItem Value="35" resourcekey="Paystation3Party" Text="Paystation3Party" /><asp:ListItem Value="37" resourcekey="SuomenVerkkomaksut" Text="SuomenVerkkomaksut" /><asp:ListItem Value="38" resourcekey="Towah" Text="Towah" /><asp:ListItem Value="12" resourcekey="WireTransfer" Text="WireTransfer" /></asp:RadioButtonList>
<asp:Panel ID="CreditCardPanel" runat="server">
<dnn:LabelControl ID="CreditCardNumberLabelControl" runat="server" Text="CreditCardNumber" />
<asp:RequiredFieldValidator ID="CreditCardNumberRequiredFieldValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" Display="Dynamic" Text="*" />
<asp:RegularExpressionValidator ID="CreditCardRegularExpressionValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" Display="Dynamic" Text="*" ValidationExpression="[\d ]{12,23}" />
<asp:TextBox ID="CreditCardNumberTextBox" runat="server" />
<dnn:LabelControl ID="CreditCardExpiryLabelControl" runat="server" Text="CreditCardExpiry" />
<asp:DropDownList ID="ExpirationMonthDropDownList" runat="server" />
<asp:DropDownList ID="ExpirationYearDropDownList" runat="server" />
<dnn:LabelControl ID="CreditCardVerificationNumberLabelControl" runat="server" Text="CreditCardVerificationNumber" />
<asp:RequiredFieldValidator ID="CreditCardVerificationNumberRequiredFieldValidator" runat="server" ControlToValidate="CreditCardVerificationNumberTextBox" Display="Dynamic" Text="*" />
<asp:RegularExpressionValidator ID="CreditCardVerificationNumberRegularExpressionValidator" runat="server" ControlToValidate="CreditCardVerificationNumberTextBox" Display="Dynamic" Text="*" ValidationExpression="\d{3,4}" />
<asp:TextBox ID="CreditCardVerificationNumberTextBox" runat="server" />
</asp:Panel>
<asp:Panel ID="MolliePanel" runat="server">
<dnn:LabelControl ID="InstitutionNumberLabelControl" runat="server" Text="InstitutionNumber" />
<asp:DropDownList ID="InstitutionNumberDropDownList" runat="server" />
</asp:Panel>
</asp:Panel>
<asp:LinkButton ID="ViewBillingLinkButton" runat="server" CausesValidation="false" OnClick="ViewBillingLinkButton_Click" Text="ViewBilling" />
<asp:Literal ID="WebsiteTermsAndConditionsLiteral" runat="server" />
<asp:LinkButton ID="PlaceOrderLinkButton" runat="server" OnClick="PlaceOrderLinkButton_Click" Text="PlaceOrder" />
</ContentTemplate></asp:UpdatePanel>
</asp:Panel>
</ContentTemplate></asp:UpdatePanel>
