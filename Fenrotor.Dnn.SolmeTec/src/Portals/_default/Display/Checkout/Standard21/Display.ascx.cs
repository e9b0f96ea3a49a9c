/*
 * Code-behind for a checkout page module that lays out billing and shipping addresses, coupons,
 * vouchers, rewards points, payment choices and an order review, and then saves the order when a
 * completed postback comes back. Page_Init runs on every request. It loads the cart's sales order
 * set, the cart user and the session's sales payments into fields, then renders a configured
 * dynamic form into the page. Page_PreRender runs later in the same request, after any postback
 * event handlers. It acts only on a non-empty set on postback when the configured view mode is 1
 * and the order status is 7. In that case it copies shipping from billing if asked, saves the
 * order, then runs the payment, comment, rewards and commission steps in a fixed order. Any
 * exception in that chain is shown as a red module message.
 */
#region Usings

using System;
using Fenrotor.Web.UI.WebUserControls.Dnn;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    /// <summary>
    /// Display Checkout module.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Fields

        #region DynamicForm

        /// <summary>
        /// Fenrotor.Business.Fenrotor.SolmeTec.Code
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;

        /// <summary>
        /// System.Web.UI.Control
        /// </summary>
        private System.Web.UI.Control dynamicFormControl;

        #endregion

        #region Controllers

        /// <summary>
        /// Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController salesOrderController;

        /// <summary>
        /// Controller used for rewards point work. It sits beside salesOrderController and
        /// listController as a per-request field of this control instance. None of the three is
        /// given a value in Page_Init, so anything that uses them must not rely on that method to
        /// create them.
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.RewardsPointController rewardsPointController;

        /// <summary>
        /// DotNetNuke.Common.Lists.ListController
        /// </summary>
        private DotNetNuke.Common.Lists.ListController listController;

        #endregion

        #region Carts

        /// <summary>
        /// Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderSet
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderSet salesOrderSet;

        /// <summary>
        /// DotNetNuke.Entities.Users.UserInfo
        /// </summary>
        private DotNetNuke.Entities.Users.UserInfo user;

        /// <summary>
        /// System.Collections.Generic.List 'Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment'
        /// </summary>
        private System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment> salesPayments;

        #endregion

        #endregion

        #region Controls

        #region Panels

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel CheckoutPanel;

        /// <summary>
        /// Account
        /// </summary>
        protected System.Web.UI.WebControls.Panel AccountSectionPanel;

        /// <summary>
        /// Billing
        /// </summary>
        protected System.Web.UI.WebControls.Panel BillingAndShippingPanel;

        /// <summary>
        /// Panel that wraps the billing address section. Like every protected control field here,
        /// its name must match the control ID in the page markup so ASP.NET links the field to the
        /// control. Renaming the field without changing the markup ID, or the reverse, leaves the
        /// field null at run time.
        /// </summary>
        protected System.Web.UI.WebControls.Panel BillingSectionPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel BilingUserAddressBookPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel BusinessTaxNumberPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel SaveBillingUserAddressPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel UpdateUserProfilePanel;

        /// <summary>
        /// Shipping
        /// </summary>
        protected System.Web.UI.WebControls.Panel ShippingSectionPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel ShippingAddressPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel ShippingUserAddressBookPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel ShippingMethodSelectionPanel;

        /// <summary>
        /// Other
        /// </summary>
        protected System.Web.UI.WebControls.Panel OtherInformationPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel CouponPanel;

        /// <summary>
        /// Payment
        /// </summary>
        protected System.Web.UI.WebControls.Panel PlaceOrderPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel ReviewOrderPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel TotalDiscountPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel RewardsPointQualifiedPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel SalesOrderMethodsPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel PurchaseOrderPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel PaymentMethodsPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel RewardsPointPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel VoucherPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel CreditCardPanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel PaymentProfilePanel;

        /// <summary>
        /// System.Web.UI.WebControls.Panel
        /// </summary>
        protected System.Web.UI.WebControls.Panel MolliePanel;

        #endregion

        #region Templates

        /// <summary>
        /// System.Web.UI.WebControls.Repeater
        /// </summary>
        protected System.Web.UI.WebControls.Repeater ShippingMethodRepeater;

        /// <summary>
        /// System.Web.UI.WebControls.DataList
        /// </summary>
        protected System.Web.UI.WebControls.DataList CouponDataList;

        /// <summary>
        /// System.Web.UI.WebControls.ListView
        /// </summary>
        protected System.Web.UI.WebControls.ListView DynamicFormListView;

        /// <summary>
        /// System.Web.UI.WebControls.PlaceHolder
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;

        /// <summary>
        /// System.Web.UI.WebControls.GridView
        /// </summary>
        protected System.Web.UI.WebControls.GridView SalesOrderDetailGridView;

        /// <summary>
        /// System.Web.UI.WebControls.Literal
        /// </summary>
        protected System.Web.UI.WebControls.Literal CheckoutDynamicFormResultLiteral;

        /// <summary>
        /// System.Web.UI.WebControls.DataList
        /// </summary>
        protected System.Web.UI.WebControls.DataList RewardsPointDataList;

        /// <summary>
        /// System.Web.UI.WebControls.DataList
        /// </summary>
        protected System.Web.UI.WebControls.DataList VoucherDataList;

        #endregion

        #region WebControls

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label AccountSectionLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label AccountAnonymousWarningLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label BillingSectionLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label ShippingSectionLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label OtherSectionLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label ReviewOrderSectionLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label SubTotalLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label ShippingLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label HandlingLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label TaxesLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label TotalLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label TotalPaymentLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label BalanceDueLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label TotalDiscountLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label RewardsPointQualifiedLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label PaymentSectionLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label AvailableRewardsPointsLabel;

        /// <summary>
        /// System.Web.UI.WebControls.Label
        /// </summary>
        protected System.Web.UI.WebControls.Label TotalSalesOrderDetailDiscountLabel;

        #endregion

        #region CheckBoxes

        /// <summary>
        /// System.Web.UI.WebControls.CheckBox
        /// Billing
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox SaveBillingUserAddressCheckBox;

        /// <summary>
        /// System.Web.UI.WebControls.CheckBox
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox UpdateUserProfileCheckBox;

        /// <summary>
        /// System.Web.UI.WebControls.CheckBox
        /// Shipping
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox SameAsBillingCheckBox;

        /// <summary>
        /// System.Web.UI.WebControls.CheckBox
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox SaveShippingUserAddressCheckBox;

        #endregion

        #region TextBoxes

        #region DefaultTextBoxes

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// Billing
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingFirstNameTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingFirstNameRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingLastNameTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingLastNameRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingCompanyTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingCountryRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingStreetRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RegularExpressionValidator BillingStreetRegularExpressionValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingStreetTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingCityTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingCityRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingPostalCodeTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingPhoneRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingPhoneTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingEmailRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RegularExpressionValidator BillingEmailRegularExpressionValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BillingEmailTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox BusinessTaxNumberTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// Shipping
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingFirstNameTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingLastNameTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingLastNameRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingCompanyTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingCountryRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingStreetRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RegularExpressionValidator ShippingStreetRegularExpressionValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingStreetTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingCityTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingCityRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingPostalCodeTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingPhoneRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingPhoneTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RegularExpressionValidator ShippingEmailRegularExpressionValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox ShippingEmailTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        /// <remarks>
        /// Other
        /// </remarks>
        protected System.Web.UI.WebControls.TextBox CouponCodeTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        /// <remarks>
        /// Payment
        /// </remarks>
        protected System.Web.UI.WebControls.TextBox PurchaseOrderNumberTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox CreditCardNumberTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator CreditCardNumberRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RegularExpressionValidator CreditCardRegularExpressionValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox CreditCardVerificationNumberTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RegularExpressionValidator
            CreditCardVerificationNumberRegularExpressionValidator;

        /// <summary>
        /// System.Web.UI.WebControls.Validator
        /// </summary>
        protected System.Web.UI.WebControls.RequiredFieldValidator PaymentProfileRequiredFieldValidator;

        /// <summary>
        /// System.Web.UI.WebControls.TextBox
        /// </summary>
        protected System.Web.UI.WebControls.TextBox VoucherCodeTextBox;

        #endregion

        #region CustomTextBox

        /// <summary>
        /// DotNetNuke.Web.UI.WebControls.DnnNumericTextBox
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;

        /// <summary>
        /// System.Web.UI.WebControls.CustomValidator
        /// </summary>
        protected System.Web.UI.WebControls.CustomValidator VoucherCodeCustomValidator;

        /// <summary>
        /// System.Web.UI.WebControls.CustomValidator
        /// </summary>
        protected System.Web.UI.WebControls.CustomValidator RedeemRewardsPointCustomValidator;

        /// <summary>
        /// System.Web.UI.WebControls.CustomValidator
        /// </summary>
        protected System.Web.UI.WebControls.CustomValidator CouponCodeCustomValidator;

        #endregion

        #endregion

        #region DropDownLists

        /// <summary>
        /// System.Web.UI.WebControls.DropDownList
        /// </summary>
        /// <remarks>
        /// Billing drop down list
        /// </remarks>
        protected System.Web.UI.WebControls.DropDownList BillingCountryDropDownList;

        /// <summary>
        /// System.Web.UI.WebControls.DropDownList
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList BillingSubdivisionDropDownList;

        /// <summary>
        /// System.Web.UI.WebControls.DropDownList
        /// </summary>
        /// <remarks>
        /// Shipping drop down list
        /// </remarks>
        protected System.Web.UI.WebControls.DropDownList ShippingCountryDropDownList;

        /// <summary>
        /// System.Web.UI.WebControls.DropDownList
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ShippingSubdivisionDropDownList;

        /// <summary>
        /// System.Web.UI.WebControls.DropDownList
        /// </summary>
        /// <remarks>
        /// Payment drop down list
        /// </remarks>
        protected System.Web.UI.WebControls.DropDownList ExpirationMonthDropDownList;

        /// <summary>
        /// System.Web.UI.WebControls.DropDownList
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ExpirationYearDropDownList;

        /// <summary>
        /// System.Web.UI.WebControls.DropDownList
        /// </summary>
        /// <remarks>
        /// Mollie
        /// </remarks>
        protected System.Web.UI.WebControls.DropDownList InstitutionNumberDropDownList;

        #endregion

        #region CustomDropDownList

        /// <summary>
        /// Billing
        /// </summary>
        protected UserAddressDropDownListControl
            BillingUserAddressDropDownListControl;

        /// <summary>
        /// Shipping
        /// </summary>
        protected UserAddressDropDownListControl
            ShippingUserAddressDropDownListControl;

        #endregion

        #region RadioButtons

        /// <summary>
        /// Other
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList SalesOrderMethodsRadioButtonList;

        /// <summary>
        /// Payment
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList PaymentMethodRadioButtonList;

        /// <summary>
        /// System.Web.UI.WebControls.RadioButtonList
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList PaymentProfileRadioButtonList;

        #endregion

        #region LinkButtons

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton AddCouponLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton ViewCartLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton ReviewOrderLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// Place Order
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton EditCartLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// Payment
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton AddRewardsPointLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton AddVoucherLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton CreatePaymentLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton EditPaymentLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton DeletePaymentLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton UpdatePaymentLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton ViewBillingLinkButton;

        /// <summary>
        /// System.Web.UI.WebControls.LinkButton
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton PlaceOrderLinkButton;

        #endregion

        #region Hyperlink

        /// <summary>
        /// System.Web.UI.WebControls.Hyperlink
        /// </summary>
        protected System.Web.UI.WebControls.HyperLink AccountRegistrationHyperLink;

        /// <summary>
        /// System.Web.UI.WebControls.Hyperlink
        /// </summary>
        protected System.Web.UI.WebControls.HyperLink AccountLoginHyperLink;

        #endregion

        #region AJAX

        /// <summary>
        /// System.Web.UI.UpdateProgress
        /// </summary>
        protected System.Web.UI.UpdateProgress UpdateProgress;

        /// <summary>
        /// System.Web.UI.UpdatePanel
        /// </summary>
        protected System.Web.UI.UpdatePanel UpdatePanel1;

        #endregion

        #region DNNControls

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// Billing
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingUserAddressLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingFirstNameLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingLastNameLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingCompanyLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingCountryLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingStreetLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingCityLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingSubdivisionLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingPostalCodeLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingPhoneLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BillingEmailLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BusinessTaxNumberLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl SaveBillingUserAddressLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl UpdateUserProfileLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        /// <remarks>
        /// Shipping
        /// </remarks>
        protected DotNetNuke.UI.UserControls.LabelControl SameAsBillingLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingUserAddressLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingFirstNameLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLastNameLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCompanyLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingStreetLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCityLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingSubdivisionLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPostalCodeLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPhoneLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingEmailLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl SaveShippingUserAddressLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        /// <remarks>
        /// Review Order
        /// </remarks>
        protected DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl TotalPaymentLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl BalanceDueLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        /// <remarks>
        /// Payment
        /// </remarks>
        protected DotNetNuke.UI.UserControls.LabelControl SalesOrderMethodsLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl AvailableRewardsPointsLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl RedeemRewardsPointLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl VoucherLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl PaymentMethodLabelControl;

        /// <summary>
        /// System.Web.UI.WebControls.PlaceHolder
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardNumberLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardExpiryLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardVerificationNumberLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl PaymentProfileLabelControl;

        /// <summary>
        /// DotNetNuke.UI.UserControls.LabelControl
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;

        #endregion

        #endregion

        #region Events

        #region ControlEvents

        #region Events

        /// <summary>
        /// Fills the per-request state and rebuilds the configured dynamic form during Init, on
        /// first load and on every postback. Controls added in Init are in the tree before ASP.NET
        /// restores view state and posted values, so form inputs added here get their values back
        /// on postback. Adding them later would drop those values. The cart set, user and payments
        /// are read before the form is rendered, so code that runs later in the lifecycle can use
        /// them.
        /// </summary>
        protected void Page_Init(object sender,
            System.EventArgs e)
        {
            // Sales order set
            salesOrderSet = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesOrderSetFromCart(PortalId);
            // Uses the user stored with the cart when there is one. When the cart call returns
            // null, the ?? operator falls back to the UserInfo exposed by the module base class,
            // so the field is null only if both are null.
            user = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetUserFromCart(PortalId) ?? UserInfo;
            // Sales payments come from the session, not the cart. The list is kept in a field so
            // later steps in this request, such as the payment update in Page_PreRender, can work
            // on the same list.
            salesPayments = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesPaymentsFromSession(PortalId);
            // Wraps the configured checkout dynamic form value in a Code object. Its Type
            // property, tested below, decides how the rendered control is placed on the page.
            dynamicFormCode =
                new Fenrotor.Business.Fenrotor.SolmeTec.Code(Configuration.CheckoutDynamicFormCode);

            // Renders the form and passes the validation group of ReviewOrderLinkButton to the
            // render call. This is the same group name that button uses when it validates. The
            // call runs on every request, so the form's controls are recreated each time, which is
            // needed for their posted values to load.
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, ReviewOrderLinkButton.ValidationGroup);

            // A null render result skips all placement and binding below. The page then shows no
            // dynamic form, and DynamicFormListView is not bound in this method.
            if (dynamicFormControl != null)
            {
                // An SQL statement form is added to the placeholder whole, with no list view
                // binding. The return only leaves Page_Init early so the HTML text branch is not
                // tested. No other work follows the if block in this method.
                if (dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.SQLStatement)
                {
                    // Adding the rendered control here puts it in the page's control tree during
                    // Init. That is what lets its child inputs take part in view state and
                    // postback data loading.
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);

                    // Ends Page_Init for the SQL statement case. Any step added after the HTML
                    // text branch would also be skipped for this form type.
                    return;
                }

                // The HTML text case is used only when the first child is exactly an HtmlTable.
                // GetType() == typeof(...) rejects subclasses, where an is-check would accept
                // them. When this test fails, whether for another type or for HTML text without a
                // leading table, nothing from the form is added to the page. Example: a table with
                // 3 rows gives a DataTable with no columns and 3 empty rows. The list view then
                // renders 3 items, one slot per table row. The HtmlTable itself is not added to
                // the page in this method.
                if (dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.HTMLText &&
                    dynamicFormControl.Controls.Count > 0 &&
                    dynamicFormControl.Controls[0].GetType() == typeof(System.Web.UI.HtmlControls.HtmlTable))
                {
                    // Add empty data rows for the dynamic form to the list view to draw placeholders for the dynamic form
                    var emptyDataTable = new System.Data.DataTable();
                    // Cast to table
                    var dynamicFormHtmlTable = (System.Web.UI.HtmlControls.HtmlTable) dynamicFormControl.Controls[0];

                    // Iterate and append table rows
                    for (var i = 0; i < dynamicFormHtmlTable.Rows.Count; i++)
                    {
                        // Create new row
                        var emptyDataRow = emptyDataTable.NewRow();
                        // Add to table
                        emptyDataTable.Rows.Add(emptyDataRow);
                    }

                    // Pass to list view
                    DynamicFormListView.DataSource = emptyDataTable;
                    // Binding happens in Init on every request, so the list view item count always
                    // equals the current table's row count. If the form's row count changes
                    // between requests, the item count follows. After the bind, a second child
                    // control that is exactly a LiteralControl is moved into
                    // DynamicFormPlaceHolder. A control can have only one parent in ASP.NET, so
                    // adding it there removes it from dynamicFormControl's own collection.
                    DynamicFormListView.DataBind();

                    // The literal is the second control
                    if (dynamicFormControl.Controls.Count > 1 &&
                        dynamicFormControl.Controls[1].GetType() == typeof(System.Web.UI.LiteralControl))
                        DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                }
            }
        }

        /// <summary>
        /// Runs after postback event handlers in the page lifecycle, so it sees whatever status and
        /// field values those handlers left on salesOrderSet. This is the point where a qualifying
        /// order is saved and its follow-up steps run. Nothing happens on the first GET of the page
        /// or when the guard below fails.
        /// </summary>
        protected void Page_PreRender(object sender,
            System.EventArgs e)
        {
            // The && chain short-circuits left to right. IsEmpty() is tested first, then postback,
            // then the configured view mode must be exactly 1 and the set's Status exactly 7.
            // Example: a postback with mode 1 and Status 6 skips the whole block and the page
            // renders unchanged. Because salesOrderSet is dereferenced first, it is expected to
            // have been filled by Page_Init.
            if (!salesOrderSet.IsEmpty() && IsPostBack && Configuration.CheckoutPageViewMode == 1 && salesOrderSet.Status == 7)
            {
                // One try block covers every step, so the first exception stops all the steps
                // after it. Nothing here undoes the steps that already finished. For example, if
                // UpdateSalesPayments throws, the sales order update above has already run, but
                // the comment, rewards and commission steps do not.
                try
                {
                    // Shipping is copied from billing before anything is saved, so the Update call
                    // below stores the copied shipping data. Moving this line after the save would
                    // persist the old shipping values.
                    if (SameAsBillingCheckBox.Checked)
                        UpdateShippingFromBilling();

                    // Runs before salesOrderController.Update, so whatever this step changes on
                    // salesOrderSet.SalesOrder is part of the order that gets saved next.
                    SaveAndIncrementConfirmationCode();

                    // Save sales order
                    salesOrderController.Update(salesOrderSet.SalesOrder);

                    // Sales payments are handled only after the sales order itself has been saved.
                    // They work on the salesPayments list that Page_Init loaded from the session
                    // earlier in this request.
                    UpdateSalesPayments();
                    // The order comment step runs after both the order save and the payment
                    // update. It is skipped if either of those throws.
                    AddTransactionOrderComment();
                    // The rewards point transaction step runs after the comment step. Any failure
                    // before it means no rewards transaction is saved in this request.
                    SaveRewardsPointTransaction();
                    // Final step of the chain. It runs only when every earlier step, including the
                    // order save and payment update, finished without throwing. An exception here
                    // is reported through the same red message and module exception handling as
                    // the other steps.
                    AffiliateCommissionProcessOrderPayment();
                }
                catch (System.Exception exc)
                {
                    // Show module error message
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null,
                        exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                    // Pass exception to parent module method;
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc, false);
                }
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
