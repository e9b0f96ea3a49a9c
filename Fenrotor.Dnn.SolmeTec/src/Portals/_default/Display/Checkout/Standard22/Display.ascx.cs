/*
 * Runs the checkout page of a store module on DotNetNuke. Page_Init loads the cart's sales order
 * set, the cart user and the session's payments into fields, then builds the configured checkout
 * dynamic form. That form goes into the page either whole, as a user control, or as an HTML table
 * whose rows drive a list view, followed by an optional trailing literal. On later postbacks in
 * pop-up view mode, while the order is still quoting, Page_PreRender calls the shipping and
 * payment steps, updates the order through the sales order controller and then submits four
 * dynamic forms in a fixed order. Any exception in that sequence is shown as a red module message
 * and logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Fenrotor.Fulfillment;
using Fenrotor.Shipping;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Fields

        /// <summary>
        /// Built once per request in Page_Init from the configured checkout form code; its Type
        /// decides whether the control is added whole or split into list view rows and a literal.
        /// </summary>
        private Code dynamicFormCode;
        /// <summary>
        /// Holds what RenderWebControl returned for this request; null means no form is shown, and
        /// every use in Page_Init is guarded by that check.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// Filled in Page_Init and read again in Page_PreRender, which calls IsEmpty and reads
        /// Status on it directly, so it has to be set before PreRender runs.
        /// </summary>
        private SalesOrderSet salesOrderSet;
        /// <summary>
        /// Read from session state for the current portal on every request, not kept in view state.
        /// </summary>
        private List<SalesPayment> salesPayments;
        /// <summary>
        /// The protected fields from here on must match control IDs in the markup, because ASP.NET
        /// assigns them by ID when it builds the control tree; renaming one means renaming the
        /// markup ID as well.
        /// </summary>
        protected Panel CheckoutPanel;
        protected UpdateProgress UpdateProgress;
        protected UpdatePanel UpdatePanel1;
        /// <summary>
        /// Page_PreRender adds the red error message here when saving the order throws.
        /// </summary>
        protected PlaceHolder MessagePlaceHolder;
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected Panel BillingAndShippingPanel;
        protected Panel AccountSectionPanel;
        protected Label AccountSectionLabel;
        protected Label AccountAnonymousWarningLabel;
        protected HyperLink AccountRegistrationHyperLink;
        protected HyperLink AccountLoginHyperLink;
        protected Panel BillingSectionPanel;
        protected Label BillingSectionLabel;
        /// <summary>
        /// The field name is spelled as the markup ID, so the two must stay identical for ASP.NET
        /// to assign the panel.
        /// </summary>
        protected Panel BilingUserAddressBookPanel;
        protected DotNetNuke.UI.UserControls.LabelControl BillingUserAddressLabelControl;
        protected UserAddressDropDownListControl BillingUserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl BillingFirstNameLabelControl;
        protected RequiredFieldValidator BillingFirstNameRequiredFieldValidator;
        protected TextBox BillingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingLastNameLabelControl;
        protected RequiredFieldValidator BillingLastNameRequiredFieldValidator;
        protected TextBox BillingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCompanyLabelControl;
        protected TextBox BillingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCountryLabelControl;
        protected RequiredFieldValidator BillingCountryRequiredFieldValidator;
        protected DropDownList BillingCountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl BillingStreetLabelControl;
        protected RequiredFieldValidator BillingStreetRequiredFieldValidator;
        protected RegularExpressionValidator BillingStreetRegularExpressionValidator;
        protected TextBox BillingStreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCityLabelControl;
        protected RequiredFieldValidator BillingCityRequiredFieldValidator;
        protected TextBox BillingCityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingSubdivisionLabelControl;
        protected DropDownList BillingSubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl BillingPostalCodeLabelControl;
        protected RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;
        protected TextBox BillingPostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingPhoneLabelControl;
        protected RequiredFieldValidator BillingPhoneRequiredFieldValidator;
        protected TextBox BillingPhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingEmailLabelControl;
        protected RequiredFieldValidator BillingEmailRequiredFieldValidator;
        protected RegularExpressionValidator BillingEmailRegularExpressionValidator;
        protected TextBox BillingEmailTextBox;
        protected Panel BusinessTaxNumberPanel;
        protected DotNetNuke.UI.UserControls.LabelControl BusinessTaxNumberLabelControl;
        protected TextBox BusinessTaxNumberTextBox;
        protected Panel SaveBillingUserAddressPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SaveBillingUserAddressLabelControl;
        protected CheckBox SaveBillingUserAddressCheckBox;
        protected Panel UpdateUserProfilePanel;
        protected DotNetNuke.UI.UserControls.LabelControl UpdateUserProfileLabelControl;
        protected CheckBox UpdateUserProfileCheckBox;
        protected Panel ShippingSectionPanel;
        protected Label ShippingSectionLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SameAsBillingLabelControl;
        /// <summary>
        /// Page_PreRender reads this box on each saving postback; when it is checked the shipping
        /// step runs again before the order update.
        /// </summary>
        protected CheckBox SameAsBillingCheckBox;
        protected Panel ShippingAddressPanel;
        protected Panel ShippingUserAddressBookPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingUserAddressLabelControl;
        protected UserAddressDropDownListControl ShippingUserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingFirstNameLabelControl;
        protected RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected TextBox ShippingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLastNameLabelControl;
        protected RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected TextBox ShippingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCompanyLabelControl;
        protected TextBox ShippingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;
        protected RequiredFieldValidator ShippingCountryRequiredFieldValidator;
        protected DropDownList ShippingCountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingStreetLabelControl;
        protected RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected TextBox ShippingStreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCityLabelControl;
        protected RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected TextBox ShippingCityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingSubdivisionLabelControl;
        protected DropDownList ShippingSubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPostalCodeLabelControl;
        protected RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected TextBox ShippingPostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPhoneLabelControl;
        protected RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected TextBox ShippingPhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingEmailLabelControl;
        protected RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected TextBox ShippingEmailTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl SaveShippingUserAddressLabelControl;
        protected CheckBox SaveShippingUserAddressCheckBox;
        protected Panel ShippingMethodSelectionPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;
        protected Repeater ShippingMethodRepeater;
        protected Panel OtherInformationPanel;
        protected Label OtherSectionLabel;
        protected Panel CouponPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;
        protected CustomValidator CouponCodeCustomValidator;
        protected TextBox CouponCodeTextBox;
        protected LinkButton AddCouponLinkButton;
        protected DataList CouponDataList;
        /// <summary>
        /// Bound during Page_Init to a table with one empty row per row of the dynamic form's HTML
        /// table; it is not bound in any other case.
        /// </summary>
        protected ListView DynamicFormListView;
        /// <summary>
        /// Receives either the whole user control form or the literal that follows the HTML table,
        /// depending on the form's code type.
        /// </summary>
        protected PlaceHolder DynamicFormPlaceHolder;
        protected LinkButton ViewCartLinkButton;
        /// <summary>
        /// Page_Init reads this button's ValidationGroup and hands it to the dynamic form, so the
        /// group set in the markup decides which of the form's validators fire with this button.
        /// </summary>
        protected LinkButton ReviewOrderLinkButton;
        protected Panel PlaceOrderPanel;
        protected Panel ReviewOrderPanel;
        protected Label ReviewOrderSectionLabel;
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected Panel TotalAmountPanel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected Label TotalSalesOrderDetailDiscountLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;
        protected Label ShippingLabel;
        protected DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;
        protected Label HandlingLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected Label TotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalPaymentLabelControl;
        protected Label TotalPaymentLabel;
        protected DotNetNuke.UI.UserControls.LabelControl BalanceDueLabelControl;
        protected Label BalanceDueLabel;
        protected Panel TotalDiscountPanel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountLabel;
        protected Panel RewardsPointQualifiedPanel;
        protected DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;
        protected Label RewardsPointQualifiedLabel;
        protected LinkButton EditCartLinkButton;
        protected Panel PaymentPanel;
        protected Label PaymentSectionLabel;
        protected Panel SalesOrderMethodsPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SalesOrderMethodsLabelControl;
        protected RadioButtonList SalesOrderMethodsRadioButtonList;
        protected Panel PurchaseOrderPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;
        protected TextBox PurchaseOrderNumberTextBox;
        protected Panel PaymentMethodsPanel;
        protected Panel RewardsPointPanel;
        protected DotNetNuke.UI.UserControls.LabelControl AvailableRewardsPointsLabelControl;
        protected Label AvailableRewardsPointsLabel;
        protected DotNetNuke.UI.UserControls.LabelControl RedeemRewardsPointLabelControl;
        protected CustomValidator RedeemRewardsPointCustomValidator;
        protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;
        protected LinkButton AddRewardsPointLinkButton;
        protected DataList RewardsPointDataList;
        protected Panel VoucherPanel;
        protected DotNetNuke.UI.UserControls.LabelControl VoucherLabelControl;
        protected CustomValidator VoucherCodeCustomValidator;
        protected TextBox VoucherCodeTextBox;
        protected LinkButton AddVoucherLinkButton;
        protected DataList VoucherDataList;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentMethodLabelControl;
        protected RadioButtonList PaymentMethodRadioButtonList;
        protected Panel CreditCardPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected TextBox CreditCardNumberTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardExpiryLabelControl;
        protected DropDownList ExpirationMonthDropDownList;
        protected DropDownList ExpirationYearDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardVerificationNumberLabelControl;
        protected RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected TextBox CreditCardVerificationNumberTextBox;
        protected Panel PaymentProfilePanel;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentProfileLabelControl;
        protected RequiredFieldValidator PaymentProfileRequiredFieldValidator;
        protected RadioButtonList PaymentProfileRadioButtonList;
        protected LinkButton CreatePaymentLinkButton;
        protected LinkButton EditPaymentLinkButton;
        protected LinkButton DeletePaymentLinkButton;
        protected LinkButton UpdatePaymentLinkButton;
        protected Panel MolliePanel;
        protected DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;
        protected DropDownList InstitutionNumberDropDownList;
        /// <summary>
        /// Set in Page_Init to the cart's user when the cart has one, otherwise to the signed-in
        /// user.
        /// </summary>
        private UserInfo user;
        protected LinkButton ViewBillingLinkButton;
        protected LinkButton PlaceOrderLinkButton;
        protected LinkButton RequestQuoteLinkButton;
        #endregion

        #region Methods

        /// <summary>
        /// Page_Init loads the per-request state and places the dynamic form, so every later event
        /// of the page life cycle sees these fields already filled.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // These cart, user and payment lookups run in Page_Init so the dynamic form and the
            // later handlers all work on the same cart snapshot for this request.
            this.salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(this.PortalId);
            // The cart may carry its own user; the signed-in user is only the fallback when it
            // does not.
            this.user = CartController.Instance.GetUserFromCart(this.PortalId) ?? this.UserInfo;
            // These payments come from session state keyed by the portal, so two portals in one
            // session keep separate payment lists.
            this.salesPayments = CartController.Instance.GetSalesPaymentsFromSession(this.PortalId);
            // The dynamic form must be built in Page_Init, before view state and posted values are
            // loaded, or its controls would not keep what the customer typed across postbacks.
            this.dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            // The form's controls join the review button's validation group, so its validators run
            // when the customer moves on to review the order.
            this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.ReviewOrderLinkButton.ValidationGroup);
            // A null control means there is no form to show, and the page renders without one.
            if (this.dynamicFormControl != null)
            {
                // A user control is added whole; an HTML string is handled below only when its
                // first child is a table.
                if (this.dynamicFormCode.Type == CodeType.UserControl)
                {
                    // A user control form is inserted as built, with no inspection of its
                    // children, so its layout is whatever the control itself renders.
                    this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                }
                else if ((this.dynamicFormCode.Type == CodeType.HtmlString) && (this.dynamicFormControl.Controls.Count > 0) && (this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable)))
                {
                    // The table has no columns. It only gives the list view one data item per
                    // table row, so a table with three rows binds three empty items, and an empty
                    // table binds none.
                    DataTable radioTable = new DataTable();
                    // The cast cannot fail, because the condition above compared the exact type
                    // with HtmlTable; a class derived from HtmlTable would not have matched and
                    // its form would not be shown at all.
                    HtmlTable childControl = (HtmlTable)this.dynamicFormControl.Controls[0];

                    // One pass for each table row, so the count of list view items always equals
                    // the count of rows; for example, a four-row table gives four items.
                    for (int index = 0; index < childControl.Rows.Count; index++)
                    {
                        // Only the count of rows matters for the binding; no value is copied from
                        // the HTML row into the data row.
                        HtmlTableRow row = childControl.Rows[index];
                        // NewRow only creates a row that follows the table's schema; the Add on
                        // the next line is what makes it count as one data item.
                        DataRow dataRow = radioTable.NewRow();
                        radioTable.Rows.Add(dataRow);
                    }

                    // Binding here, during Page_Init, lets the list view rebuild its items before
                    // view state is restored.
                    this.DynamicFormListView.DataSource = radioTable;
                    // Binding must happen before view state loads, which is why it runs here and
                    // not in Page_Load; a later bind would rebuild the items and drop their posted
                    // state.
                    this.DynamicFormListView.DataBind();

                    // A LiteralControl placed second after the table is moved into the placeholder
                    // on its own; any further children are not shown.
                    if ((this.dynamicFormControl.Controls.Count > 1) && (this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl)))
                    {
                        // Adding the literal to the placeholder takes it out of the dynamic form
                        // control's own collection.
                        this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Saving in PreRender runs after every click handler of the postback, so the order is
        /// stored with the final values entered in this request.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // The details are saved only on a postback in pop-up mode, with a non-empty cart whose
            // order is still in the quoting state. Orders past quoting, and the first load of the
            // page, are never written here.
            if (!this.salesOrderSet.IsEmpty() && this.IsPostBack && (Configuration.CheckoutPageViewMode == PageViewMode.PopUp) && (this.salesOrderSet.Status == SalesOrderStatus.Quoting))
            {
                // Every step inside the try shares one handler, so an exception in any step skips
                // all the steps that follow it in this block.
                try
                {
                    // When shipping is the same as billing, the shipping address is rebuilt before
                    // the order is updated, so the saved order never keeps a stale shipping
                    // address.
                    if (this.SameAsBillingCheckBox.Checked)
                    {
                        // The shipping step runs only while the box is checked; when it is
                        // unchecked, the shipping values already in the order stay as they are.
                        this.ShippingAddress();
                    }

                    // Payment comes before the update so the payment choice is saved along with
                    // the order.
                    this.Payment();
                    // The dynamic forms are submitted only after the order update has succeeded;
                    // if the update throws, none of them is sent.
                    this.salesOrderController.Update(this.salesOrderSet.SalesOrder);
                    // The four submissions run one after another in this order, so if one of them
                    // throws, the ones after it are not sent, while the order update above has
                    // already been saved.
                    this.SubmitCheckoutDynamicForm();
                    // Sent after the checkout form, and only when the update and the checkout
                    // submission did not throw.
                    this.SubmitQuoteRequestDynamicForm();
                    // Sent after the quote request form, and only if the steps before it completed
                    // without an exception.
                    this.SubmitCallForPriceRequestDynamicForm();
                    // Last in the chain; it is sent only when every earlier step in this block
                    // completed without an exception.
                    this.SubmitCartOnFileDynamicForm();
                }
                catch (Exception ex)
                {
                    // The exception's own message text is shown to the customer in the message
                    // placeholder as a red module message.
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                    // Passing false asks DotNetNuke to log the exception without adding its own
                    // error message, since the red message above has already been added; the
                    // exception is not rethrown, so the page still renders.
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }
        #endregion
    }
}
