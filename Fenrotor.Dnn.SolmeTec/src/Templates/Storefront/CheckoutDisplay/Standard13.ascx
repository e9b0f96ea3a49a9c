<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="UserAddressDropDownList" Src="../../../UserAddressDropDownList.ascx" %>
<dnnweb:DnnAjaxLoadingPanel ID="UpdateProgressDnnAjaxLoadingPanel" runat="server" style="display: none;"><asp:Image ID="UpdateProgressImage" runat="server" ImageUrl="~/images/progressbar.gif" AlternateText="Loading" /></dnnweb:DnnAjaxLoadingPanel>
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
<asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" CausesValidation="false" Text="Cart" OnClick="ViewCartNavigationLinkButton_Click" />
<asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" CausesValidation="false" Text="Billing and shipping" OnClick="BillingAndShippingNavigationLinkButton_Click" />
<asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" Enabled="false" Text="Place order" />
<asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" Enabled="false" Text="Confirmation" />
<asp:Label ID="SummaryLabel" runat="server" CssClass="NormalRed" />

<asp:Panel ID="BillingAndShippingPanel" runat="server">
  <asp:Panel ID="AccountSectionPanel" runat="server">
    <asp:Label ID="AccountSectionLabel" runat="server" Text="Account" />
    <asp:Label ID="AccountAnonymousWarningLabel" runat="server" />
    <dnnweb:DnnRadButton ID="AccountRegistrationDnnRadButton" runat="server" CausesValidation="false" Text="Register" />
    <dnnweb:DnnRadButton ID="AccountLoginDnnRadButton" runat="server" CausesValidation="false" Text="Login" />
  </asp:Panel>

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
  <asp:DropDownList ID="BillingCountryDropDownList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="BillingCountryDropDownList_SelectedIndexChanged" />
  <dnn:LabelControl ID="BillingStreetLabelControl" runat="server" ControlName="BillingStreetTextBox" Text="Street" />
  <asp:TextBox ID="BillingStreetTextBox" runat="server" TextMode="MultiLine" Rows="2" />
  <asp:RequiredFieldValidator ID="BillingStreetRequiredFieldValidator" runat="server" ControlToValidate="BillingStreetTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
  <asp:RegularExpressionValidator ID="BillingStreetRegularExpressionValidator" runat="server" ControlToValidate="BillingStreetTextBox" ValidationGroup="Checkout" Display="Dynamic" ValidationExpression="[\s\S]{1,256}" Text="*" />
  <dnn:LabelControl ID="BillingCityLabelControl" runat="server" ControlName="BillingCityTextBox" Text="City" />
  <asp:TextBox ID="BillingCityTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="BillingCityRequiredFieldValidator" runat="server" ControlToValidate="BillingCityTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
  <dnn:LabelControl ID="BillingSubdivisionLabelControl" runat="server" ControlName="BillingSubdivisionDropDownList" Text="State / province" />
  <asp:DropDownList ID="BillingSubdivisionDropDownList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="BillingSubdivisionDropDownList_SelectedIndexChanged" />
  <dnn:LabelControl ID="BillingPostalCodeLabelControl" runat="server" ControlName="BillingPostalCodeTextBox" Text="Postal code" />
  <asp:TextBox ID="BillingPostalCodeTextBox" runat="server" AutoPostBack="true" CausesValidation="false" OnTextChanged="BillingPostalCodeTextBox_TextChanged" />
  <asp:RequiredFieldValidator ID="BillingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="BillingPostalCodeTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
  <dnn:LabelControl ID="BillingPhoneLabelControl" runat="server" ControlName="BillingPhoneTextBox" Text="Phone" />
  <asp:TextBox ID="BillingPhoneTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="BillingPhoneRequiredFieldValidator" runat="server" ControlToValidate="BillingPhoneTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
  <dnn:LabelControl ID="BillingEmailLabelControl" runat="server" ControlName="BillingEmailTextBox" Text="Email" />
  <asp:TextBox ID="BillingEmailTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="BillingEmailRequiredFieldValidator" runat="server" ControlToValidate="BillingEmailTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
  <asp:RegularExpressionValidator ID="BillingEmailRegularExpressionValidator" runat="server" ControlToValidate="BillingEmailTextBox" ValidationGroup="Checkout" Display="Dynamic" ValidationExpression="[^@\s]+@[^@\s]+\.[^@\s]+" Text="*" />
  <asp:Panel ID="BusinessTaxNumberPanel" runat="server">
    <dnn:LabelControl ID="BusinessTaxNumberLabelControl" runat="server" ControlName="BusinessTaxNumberTextBox" Text="Business tax number" />
    <asp:TextBox ID="BusinessTaxNumberTextBox" runat="server" />
  </asp:Panel>

  <asp:Panel ID="ShippingAddressPanel" runat="server">
    <asp:Label ID="ShippingSectionLabel" runat="server" Text="Shipping" />
    <asp:CheckBox ID="SameAsBillingCheckBox" runat="server" Text="Same as billing" Checked="true" AutoPostBack="true" CausesValidation="false" OnCheckedChanged="SameAsBillingCheckBox_CheckedChanged" />
    <asp:Panel ID="ShippingAddressDetailsViewPanel" runat="server" Visible="false">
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
      <asp:DropDownList ID="ShippingCountryDropDownList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="ShippingCountryDropDownList_SelectedIndexChanged" />
      <dnn:LabelControl ID="ShippingStreetLabelControl" runat="server" ControlName="ShippingStreetTextBox" Text="Street" />
      <asp:TextBox ID="ShippingStreetTextBox" runat="server" TextMode="MultiLine" Rows="2" />
      <asp:RequiredFieldValidator ID="ShippingStreetRequiredFieldValidator" runat="server" ControlToValidate="ShippingStreetTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
      <asp:RegularExpressionValidator ID="ShippingStreetRegularExpressionValidator" runat="server" ControlToValidate="ShippingStreetTextBox" ValidationGroup="Checkout" Display="Dynamic" ValidationExpression="[\s\S]{1,256}" Text="*" />
      <dnn:LabelControl ID="ShippingCityLabelControl" runat="server" ControlName="ShippingCityTextBox" Text="City" />
      <asp:TextBox ID="ShippingCityTextBox" runat="server" />
      <asp:RequiredFieldValidator ID="ShippingCityRequiredFieldValidator" runat="server" ControlToValidate="ShippingCityTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
      <dnn:LabelControl ID="ShippingSubdivisionLabelControl" runat="server" ControlName="ShippingSubdivisionDropDownList" Text="State / province" />
      <asp:DropDownList ID="ShippingSubdivisionDropDownList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="ShippingSubdivisionDropDownList_SelectedIndexChanged" />
      <dnn:LabelControl ID="ShippingPostalCodeLabelControl" runat="server" ControlName="ShippingPostalCodeTextBox" Text="Postal code" />
      <asp:TextBox ID="ShippingPostalCodeTextBox" runat="server" AutoPostBack="true" CausesValidation="false" OnTextChanged="ShippingPostalCodeTextBox_TextChanged" />
      <asp:RequiredFieldValidator ID="ShippingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="ShippingPostalCodeTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
      <dnn:LabelControl ID="ShippingPhoneLabelControl" runat="server" ControlName="ShippingPhoneTextBox" Text="Phone" />
      <asp:TextBox ID="ShippingPhoneTextBox" runat="server" />
      <asp:RequiredFieldValidator ID="ShippingPhoneRequiredFieldValidator" runat="server" ControlToValidate="ShippingPhoneTextBox" ValidationGroup="Checkout" Display="Dynamic" Text="*" />
      <dnn:LabelControl ID="ShippingEmailLabelControl" runat="server" ControlName="ShippingEmailTextBox" Text="Email" />
      <asp:TextBox ID="ShippingEmailTextBox" runat="server" />
      <asp:RegularExpressionValidator ID="ShippingEmailRegularExpressionValidator" runat="server" ControlToValidate="ShippingEmailTextBox" ValidationGroup="Checkout" Display="Dynamic" ValidationExpression="[^@\s]+@[^@\s]+\.[^@\s]+" Text="*" />
    </asp:Panel>
  </asp:Panel>

  <asp:Panel ID="ShippingMethodPanel" runat="server">
    <dnn:LabelControl ID="ShippingMethodLabelControl" runat="server" ControlName="ShippingMethodDropDownList" Text="Shipping method" />
    <asp:DropDownList ID="ShippingMethodDropDownList" runat="server" />
  </asp:Panel>

  <asp:Panel ID="OtherInformationPanel" runat="server">
    <asp:Label ID="OtherSectionLabel" runat="server" Text="Other information" />
    <asp:Panel ID="CouponPanel" runat="server">
      <dnn:LabelControl ID="CouponLabelControl" runat="server" ControlName="CouponCodeTextBox" Text="Coupon" />
      <asp:TextBox ID="CouponCodeTextBox" runat="server" />
      <dnnweb:DnnRadButton ID="AddCouponDnnRadButton" runat="server" CausesValidation="false" Text="Add" OnClick="AddCouponDnnRadButton_Click" />
      <asp:DataList ID="CouponDataList" runat="server">
        <ItemTemplate>
          <%# Eval("Code") %>
          <asp:ImageButton ID="RemoveCouponImageButton" runat="server" CausesValidation="false" AlternateText="Remove" ImageUrl="~/images/delete.gif" CommandArgument='<%# Eval("Code") %>' OnClick="RemoveCouponImageButton_Click" />
        </ItemTemplate>
      </asp:DataList>
    </asp:Panel>
    <asp:ListView ID="DynamicFormListView" runat="server" OnItemCreated="DynamicFormListView_ItemCreated">
      <LayoutTemplate><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></LayoutTemplate>
      <ItemTemplate>
        <div>
          <asp:PlaceHolder ID="LabelPlaceHolder" runat="server" />
          <asp:PlaceHolder ID="ValidatorPlaceHolder" runat="server" />
          <asp:PlaceHolder ID="OptionPlaceHolder" runat="server" />
        </div>
      </ItemTemplate>
    </asp:ListView>
    <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
  </asp:Panel>

  <dnnweb:DnnRadButton ID="ViewCartDnnRadButton" runat="server" CausesValidation="false" Text="View cart" OnClick="ViewCartDnnRadButton_Click" />
  <dnnweb:DnnRadButton ID="ReviewOrderDnnRadButton" runat="server" ValidationGroup="Checkout" Text="Review order" OnClick="ReviewOrderDnnRadButton_Click" />
</asp:Panel>

<asp:Panel ID="PlaceOrderPanel" runat="server" Visible="false">
  <asp:Label ID="ReviewOrderSectionLabel" runat="server" Text="Review order" />
  <asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
  <asp:GridView ID="SalesOrderDetailGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="SalesOrderDetailID">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>'><%# Eval("ProductName") %></asp:HyperLink>
          <div><%# Eval("ProductOptions") %></div>
          <ul><%# Eval("ProductKits") %></ul>
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField DataField="UnitPrice" HeaderText="Price" HtmlEncode="false" />
      <asp:BoundField DataField="Quantity" HeaderText="Quantity" />
      <asp:BoundField DataField="ExtendedPrice" HeaderText="Total" HtmlEncode="false" />
    </Columns>
  </asp:GridView>
  <asp:Literal ID="CheckoutDynamicFormResultLiteral" runat="server" />

  <asp:Panel ID="SalesOrderMethodsPanel" runat="server">
    <dnn:LabelControl ID="SalesOrderMethodsLabelControl" runat="server" ControlName="SalesOrderMethodsRadioButtonList" Text="Order method" />
    <asp:RadioButtonList ID="SalesOrderMethodsRadioButtonList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="SalesOrderMethodsRadioButtonList_SelectedIndexChanged">
      <asp:ListItem Value="0" Text="Payment" />
      <asp:ListItem Value="1" Text="Purchase order" />
    </asp:RadioButtonList>
  </asp:Panel>
  <asp:Panel ID="PurchaseOrderPanel" runat="server">
    <dnn:LabelControl ID="PurchaseOrderNumberLabelControl" runat="server" ControlName="PurchaseOrderNumberTextBox" Text="Purchase order number" />
    <asp:TextBox ID="PurchaseOrderNumberTextBox" runat="server" />
  </asp:Panel>

  <asp:Panel ID="PaymentMethodsPanel" runat="server">
    <asp:Panel ID="VoucherPanel" runat="server">
      <dnn:LabelControl ID="VoucherLabelControl" runat="server" ControlName="VoucherCodeTextBox" Text="Voucher" />
      <asp:TextBox ID="VoucherCodeTextBox" runat="server" />
      <dnnweb:DnnRadButton ID="AddVoucherDnnRadButton" runat="server" CausesValidation="false" Text="Add" OnClick="AddVoucherDnnRadButton_Click" />
      <asp:DataList ID="VoucherDataList" runat="server">
        <ItemTemplate>
          <%# Eval("Code") %> (<%# Eval("Amount") %>)
          <asp:ImageButton ID="RemoveVoucherImageButton" runat="server" CausesValidation="false" AlternateText="Remove" ImageUrl="~/images/delete.gif" CommandArgument='<%# Eval("VoucherCode") %>' OnClick="RemoveVoucherImageButton_Click" />
        </ItemTemplate>
      </asp:DataList>
    </asp:Panel>
    <dnn:LabelControl ID="PaymentMethodLabelControl" runat="server" ControlName="PaymentMethodRadioButtonList" Text="Payment method" />
    <asp:RadioButtonList ID="PaymentMethodRadioButtonList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="PaymentMethodRadioButtonList_SelectedIndexChanged">
      <asp:ListItem Value="1" Text="No payment" />
      <asp:ListItem Value="9" Text="Cash" />
      <asp:ListItem Value="2" Text="Check" />
      <asp:ListItem Value="3" Text="Credit card" />
      <asp:ListItem Value="22" Text="Authorize.Net SIM" />
      <asp:ListItem Value="28" Text="MasterCard IGS hosted" />
      <asp:ListItem Value="11" Text="Mollie" />
      <asp:ListItem Value="26" Text="Money order" />
      <asp:ListItem Value="30" Text="PayFast" />
      <asp:ListItem Value="23" Text="PayPal" />
      <asp:ListItem Value="37" Text="Suomen Verkkomaksut" />
      <asp:ListItem Value="38" Text="Towah" />
      <asp:ListItem Value="12" Text="Wire transfer" />
    </asp:RadioButtonList>
    <asp:Panel ID="CreditCardPanel" runat="server" Visible="false">
      <dnn:LabelControl ID="CreditCardNumberLabelControl" runat="server" ControlName="CreditCardNumberTextBox" Text="Card number" />
      <asp:TextBox ID="CreditCardNumberTextBox" runat="server" autocomplete="off" />
      <asp:RequiredFieldValidator ID="CreditCardNumberRequiredFieldValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
      <asp:RegularExpressionValidator ID="CreditCardRegularExpressionValidator" runat="server" ControlToValidate="CreditCardNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" ValidationExpression="[0-9 \-]{12,23}" Text="*" />
      <dnn:LabelControl ID="CreditCardExpiryLabelControl" runat="server" ControlName="ExpirationMonthDropDownList" Text="Expiry" />
      <asp:DropDownList ID="ExpirationMonthDropDownList" runat="server">
        <asp:ListItem Value="01" Text="01" /><asp:ListItem Value="02" Text="02" /><asp:ListItem Value="03" Text="03" /><asp:ListItem Value="04" Text="04" />
        <asp:ListItem Value="05" Text="05" /><asp:ListItem Value="06" Text="06" /><asp:ListItem Value="07" Text="07" /><asp:ListItem Value="08" Text="08" />
        <asp:ListItem Value="09" Text="09" /><asp:ListItem Value="10" Text="10" /><asp:ListItem Value="11" Text="11" /><asp:ListItem Value="12" Text="12" />
      </asp:DropDownList>
      <asp:TextBox ID="ExpirationYearTextBox" runat="server" MaxLength="4" />
      <asp:RequiredFieldValidator ID="ExpirationYearRequiredFieldValidator" runat="server" ControlToValidate="ExpirationYearTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
      <asp:RegularExpressionValidator ID="ExpirationYearRegularExpressionValidator" runat="server" ControlToValidate="ExpirationYearTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" ValidationExpression="[0-9]{4}" Text="*" />
      <dnn:LabelControl ID="CreditCardVerificationNumberLabelControl" runat="server" ControlName="CreditCardVerificationNumberTextBox" Text="Verification number" />
      <asp:TextBox ID="CreditCardVerificationNumberTextBox" runat="server" MaxLength="4" autocomplete="off" />
      <asp:RequiredFieldValidator ID="CreditCardVerificationNumberRequiredFieldValidator" runat="server" ControlToValidate="CreditCardVerificationNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" Text="*" />
      <asp:RegularExpressionValidator ID="CreditCardVerificationNumberRegularExpressionValidator" runat="server" ControlToValidate="CreditCardVerificationNumberTextBox" ValidationGroup="PlaceOrder" Display="Dynamic" ValidationExpression="[0-9]{3,4}" Text="*" />
    </asp:Panel>
    <asp:Panel ID="MolliePanel" runat="server" Visible="false">
      <dnn:LabelControl ID="InstitutionNumberLabelControl" runat="server" ControlName="InstitutionNumberDropDownList" Text="Bank" />
      <asp:DropDownList ID="InstitutionNumberDropDownList" runat="server" />
    </asp:Panel>
  </asp:Panel>

  <dnn:LabelControl ID="TotalSalesOrderDetailDiscountLabelControl" runat="server" Text="Item discounts" /> <asp:Label ID="TotalSalesOrderDetailDiscountLabel" runat="server" />
  <dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Subtotal" /> <asp:Label ID="SubTotalLabel" runat="server" />
  <dnn:LabelControl ID="ShippingLabelControl" runat="server" Text="Shipping" /> <asp:Label ID="ShippingLabel" runat="server" />
  <dnn:LabelControl ID="HandlingLabelControl" runat="server" Text="Handling" /> <asp:Label ID="HandlingLabel" runat="server" />
  <dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" /> <asp:Label ID="TaxesLabel" runat="server" />
  <dnn:LabelControl ID="TotalDiscountLabelControl" runat="server" Text="Savings" /> <asp:Label ID="TotalDiscountLabel" runat="server" />
  <dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" /> <asp:Label ID="TotalLabel" runat="server" />

  </ContentTemplate></asp:UpdatePanel>

  <dnnweb:DnnRadButton ID="ViewBillingDnnRadButton" runat="server" CausesValidation="false" Text="Back" OnClick="ViewBillingDnnRadButton_Click" />
  <dnnweb:DnnRadButton ID="PlaceOrderDnnRadButton" runat="server" ValidationGroup="PlaceOrder" Text="Place order" OnClick="PlaceOrderDnnRadButton_Click" />
</asp:Panel>
</ContentTemplate></asp:UpdatePanel>
