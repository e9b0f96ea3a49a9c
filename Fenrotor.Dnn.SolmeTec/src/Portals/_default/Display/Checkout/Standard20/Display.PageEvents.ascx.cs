/*
 * Sets up and refreshes the checkout page of a storefront module, as the partial-class part that
 * holds its fields, its declared controls and its page lifecycle handlers. On init it loads the
 * current sales order, buyer and session payments from the cart. It then renders a configurable
 * dynamic form and places it either directly into a placeholder or, for an HTML table, as items of
 * a list view. On prerender of a multi-view postback, while the order is still being shopped, it
 * copies billing to shipping when asked, saves the order, and then runs each checkout section's
 * processing in a fixed order. Any error in that chain is shown as a red module message and passed
 * to DNN's exception handling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Fields

        /// <summary>
        /// Parsed form definition from the checkout configuration; its Type decides in Page_Init
        /// whether the rendered control goes straight into the placeholder or is unpacked as a
        /// table.
        /// </summary>
        private Code dynamicFormCode;
        /// <summary>
        /// Control produced by rendering dynamicFormCode; when rendering gives null, no dynamic
        /// form is added to the page.
        /// </summary>
        private Control dynamicFormControl;

        /// <summary>
        /// Order taken from the cart in Page_Init; it can be null, and Page_PreRender then skips
        /// all section processing.
        /// </summary>
        private SalesOrder salesOrder;
        /// <summary>
        /// Payments already recorded for this checkout, read from session state in Page_Init and
        /// kept for the later steps.
        /// </summary>
        private List<SalesPayment> salesPayments;

        /// <summary>
        /// Buyer for this checkout: the user attached to the cart, or the signed-in portal user
        /// when the cart has none.
        /// </summary>
        private UserInfo user;

        /// <summary>
        /// Used in Page_PreRender to save salesOrder after the account section has run and before
        /// the remaining sections are processed.
        /// </summary>
        private SalesOrderController salesOrderController;

        private RewardsPointController rewardsPointController;

        private ListController listController;

        #endregion

        #region Controls

        /// <summary>
        /// Controls declared in the .ascx markup and wired up by field name, listed by checkout
        /// step: navigation, billing and shipping, other information, order review and payment.
        /// </summary>
        protected Panel CheckoutPanel;
        protected UpdateProgress UpdateProgress;
        protected UpdatePanel UpdatePanel1;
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
        protected Panel BilingUserAddressBookPanel;
        protected LabelControl BillingUserAddressLabelControl;
        protected UserAddressDropDownListControl BillingUserAddressDropDownListControl;
        protected LabelControl BillingFirstNameLabelControl;
        protected RequiredFieldValidator BillingFirstNameRequiredFieldValidator;
        protected TextBox BillingFirstNameTextBox;
        protected LabelControl BillingLastNameLabelControl;
        protected RequiredFieldValidator BillingLastNameRequiredFieldValidator;
        protected TextBox BillingLastNameTextBox;
        protected LabelControl BillingCompanyLabelControl;
        protected TextBox BillingCompanyTextBox;
        protected LabelControl BillingCountryLabelControl;
        protected RequiredFieldValidator BillingCountryRequiredFieldValidator;
        protected DropDownList BillingCountryDropDownList;
        protected LabelControl BillingStreetLabelControl;
        protected RequiredFieldValidator BillingStreetRequiredFieldValidator;
        protected RegularExpressionValidator BillingStreetRegularExpressionValidator;
        protected TextBox BillingStreetTextBox;
        protected LabelControl BillingCityLabelControl;
        protected RequiredFieldValidator BillingCityRequiredFieldValidator;
        protected TextBox BillingCityTextBox;
        protected LabelControl BillingSubdivisionLabelControl;
        protected DropDownList BillingSubdivisionDropDownList;
        protected LabelControl BillingPostalCodeLabelControl;
        protected RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;
        protected TextBox BillingPostalCodeTextBox;
        protected LabelControl BillingPhoneLabelControl;
        protected RequiredFieldValidator BillingPhoneRequiredFieldValidator;
        protected TextBox BillingPhoneTextBox;
        protected LabelControl BillingEmailLabelControl;
        protected RequiredFieldValidator BillingEmailRequiredFieldValidator;
        protected RegularExpressionValidator BillingEmailRegularExpressionValidator;
        protected TextBox BillingEmailTextBox;
        protected Panel BusinessTaxNumberPanel;
        protected LabelControl BusinessTaxNumberLabelControl;
        protected TextBox BusinessTaxNumberTextBox;
        protected Panel SaveBillingUserAddressPanel;
        protected LabelControl SaveBillingUserAddressLabelControl;
        protected CheckBox SaveBillingUserAddressCheckBox;
        protected Panel UpdateUserProfilePanel;
        protected LabelControl UpdateUserProfileLabelControl;
        protected CheckBox UpdateUserProfileCheckBox;
        protected Panel ShippingSectionPanel;
        protected Label ShippingSectionLabel;
        protected LabelControl SameAsBillingLabelControl;
        protected CheckBox SameAsBillingCheckBox;
        protected Panel ShippingAddressPanel;
        protected Panel ShippingUserAddressBookPanel;
        protected LabelControl ShippingUserAddressLabelControl;
        protected UserAddressDropDownListControl ShippingUserAddressDropDownListControl;
        protected LabelControl ShippingFirstNameLabelControl;
        protected RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected TextBox ShippingFirstNameTextBox;
        protected LabelControl ShippingLastNameLabelControl;
        protected RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected TextBox ShippingLastNameTextBox;
        protected LabelControl ShippingCompanyLabelControl;
        protected TextBox ShippingCompanyTextBox;
        protected LabelControl ShippingCountryLabelControl;
        protected RequiredFieldValidator ShippingCountryRequiredFieldValidator;
        protected DropDownList ShippingCountryDropDownList;
        protected LabelControl ShippingStreetLabelControl;
        protected RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected TextBox ShippingStreetTextBox;
        protected LabelControl ShippingCityLabelControl;
        protected RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected TextBox ShippingCityTextBox;
        protected LabelControl ShippingSubdivisionLabelControl;
        protected DropDownList ShippingSubdivisionDropDownList;
        protected LabelControl ShippingPostalCodeLabelControl;
        protected RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected TextBox ShippingPostalCodeTextBox;
        protected LabelControl ShippingPhoneLabelControl;
        protected RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected TextBox ShippingPhoneTextBox;
        protected LabelControl ShippingEmailLabelControl;
        protected RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected TextBox ShippingEmailTextBox;
        protected LabelControl SaveShippingUserAddressLabelControl;
        protected CheckBox SaveShippingUserAddressCheckBox;
        protected Panel ShippingMethodPanel;
        protected LabelControl ShippingMethodLabelControl;
        protected DropDownList ShippingMethodDropDownList;
        protected Panel OtherInformationPanel;
        protected Label OtherSectionLabel;
        protected Panel CouponPanel;
        protected LabelControl CouponLabelControl;
        protected CustomValidator CouponCodeCustomValidator;
        protected TextBox CouponCodeTextBox;
        protected LinkButton AddCouponLinkButton;
        protected DataList CouponDataList;
        /// <summary>
        /// Gets one empty item for each row of an HTML-type dynamic form table (see Page_Init), so
        /// its template renders once per row.
        /// </summary>
        protected ListView DynamicFormListView;
        /// <summary>
        /// Holds the whole rendered form for HtmlVelocity code, or only the trailing literal
        /// content of an HTML-type form.
        /// </summary>
        protected PlaceHolder DynamicFormPlaceHolder;
        protected LinkButton ViewCartLinkButton;
        /// <summary>
        /// Its ValidationGroup is handed to the dynamic form, so validators inside that form belong
        /// to the same group as this button.
        /// </summary>
        protected LinkButton ReviewOrderLinkButton;
        protected Panel PlaceOrderPanel;
        protected Panel ReviewOrderPanel;
        protected Label ReviewOrderSectionLabel;
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected Label TotalSalesOrderDetailDiscountLabel;
        protected LabelControl SubTotalLabelControl;
        protected Label SubTotalLabel;
        protected LabelControl ShippingLabelControl;
        protected Label ShippingLabel;
        protected LabelControl HandlingLabelControl;
        protected Label HandlingLabel;
        protected LabelControl TaxesLabelControl;
        protected Label TaxesLabel;
        protected LabelControl TotalLabelControl;
        protected Label TotalLabel;
        protected LabelControl TotalPaymentLabelControl;
        protected Label TotalPaymentLabel;
        protected LabelControl BalanceDueLabelControl;
        protected Label BalanceDueLabel;
        protected Panel TotalDiscountPanel;
        protected LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountLabel;
        protected Panel RewardsPointQualifiedPanel;
        protected LabelControl RewardsPointQualifiedLabelControl;
        protected Label RewardsPointQualifiedLabel;
        protected LinkButton EditCartLinkButton;
        protected Label PaymentSectionLabel;
        protected Panel SalesOrderMethodsPanel;
        protected LabelControl SalesOrderMethodsLabelControl;
        protected RadioButtonList SalesOrderMethodsRadioButtonList;
        protected Panel PurchaseOrderPanel;
        protected LabelControl PurchaseOrderNumberLabelControl;
        protected TextBox PurchaseOrderNumberTextBox;
        protected Panel PaymentMethodsPanel;
        protected Panel RewardsPointPanel;
        protected LabelControl AvailableRewardsPointsLabelControl;
        protected Label AvailableRewardsPointsLabel;
        protected LabelControl RedeemRewardsPointLabelControl;
        protected CustomValidator RedeemRewardsPointCustomValidator;
        protected DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;
        protected LinkButton AddRewardsPointLinkButton;
        protected DataList RewardsPointDataList;
        protected Panel VoucherPanel;
        protected LabelControl VoucherLabelControl;
        protected CustomValidator VoucherCodeCustomValidator;
        protected TextBox VoucherCodeTextBox;
        protected LinkButton AddVoucherLinkButton;
        protected DataList VoucherDataList;
        protected LabelControl PaymentMethodLabelControl;
        protected RadioButtonList PaymentMethodRadioButtonList;
        protected Panel CreditCardPanel;
        protected LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected TextBox CreditCardNumberTextBox;
        protected LabelControl CreditCardExpiryLabelControl;
        protected DropDownList ExpirationMonthDropDownList;
        protected DropDownList ExpirationYearDropDownList;
        protected LabelControl CreditCardVerificationNumberLabelControl;
        protected RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected TextBox CreditCardVerificationNumberTextBox;
        protected Panel PaymentProfilePanel;
        protected LabelControl PaymentProfileLabelControl;
        protected RequiredFieldValidator PaymentProfileRequiredFieldValidator;
        protected RadioButtonList PaymentProfileRadioButtonList;
        protected LinkButton CreatePaymentLinkButton;
        protected LinkButton EditPaymentLinkButton;
        protected LinkButton DeletePaymentLinkButton;
        protected LinkButton UpdatePaymentLinkButton;
        protected Panel MolliePanel;
        protected LabelControl InstitutionNumberLabelControl;
        protected DropDownList InstitutionNumberDropDownList;
        protected LinkButton ViewBillingLinkButton;
        protected LinkButton PlaceOrderLinkButton;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs at page init, so the cart state and the dynamic form controls exist before view
        /// state and posted values are loaded on a postback. The dynamic form is rebuilt on every
        /// request, because dynamically added controls are not kept between requests.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Reads the cart for this portal; the result may be null when there is no cart order.
            salesOrder
                = CartController.Instance.GetSalesOrderFromCart(PortalId);
            // Falls back to the module's current user when no user is tied to the cart.
            user
                = CartController.Instance.GetUserFromCart(PortalId)
                ?? UserInfo;
            salesPayments
                = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            // Builds the form from configuration text on every request, so any change to the
            // setting takes effect on the next page load.
            dynamicFormCode
                = new Code(Configuration.CheckoutDynamicFormCode);
            // Rendering with the review button's validation group keeps the form's required fields
            // under that group, not under the default one.
            dynamicFormControl
                = dynamicFormCode.RenderWebControl(
                    Page, ReviewOrderLinkButton.ValidationGroup);
            // Nothing is added when rendering returns no control.
            if (dynamicFormControl != null)
            {
                // Velocity-rendered output is used as it is; only plain HTML output gets the table
                // handling below.
                if (dynamicFormCode.Type
                    == CodeType.HtmlVelocity)
                {
                    // Adds the whole rendered control as one unit under the placeholder.
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                }
                else if (dynamicFormCode.Type == CodeType.Html
                    && dynamicFormControl.Controls.Count > 0
                    && dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                {
                    // The table has no columns; it only supplies a row count for binding.
                    DataTable dataTable = new DataTable();

                    // Only an exact HtmlTable type matches the check above, so a subclass of
                    // HtmlTable would skip this branch.
                    HtmlTable htmlTable = (HtmlTable)dynamicFormControl.Controls[0];
                    // Example: a form table with 3 rows gives 3 empty DataRows, and the list view
                    // then renders its item template 3 times.
                    for (var rowIndex = 0;
                        rowIndex < htmlTable.Rows.Count; rowIndex++)
                    {
                        HtmlTableRow htmlTableRow = htmlTable.Rows[rowIndex];

                        // Each new row must be added to the table, or NewRow alone would leave the
                        // row count at zero.
                        DataRow dataRow = dataTable.NewRow();
                        dataTable.Rows.Add(dataRow);
                    }

                    // Binding here in init creates the list view items early, so controls inside
                    // them can take part in loading posted values.
                    DynamicFormListView.DataSource = dataTable;
                    DynamicFormListView.DataBind();

                    // A LiteralControl right after the table is carried over into the placeholder,
                    // so content that follows the table still shows; anything else in that
                    // position is dropped.
                    if (dynamicFormControl.Controls.Count > 1
                        && dynamicFormControl.Controls[1].GetType()
                        == typeof(LiteralControl))
                    {
                        DynamicFormPlaceHolder.Controls.Add(
                            dynamicFormControl.Controls[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs late in the lifecycle, after click and change handlers, so it works on the order as
        /// those handlers left it. Each step after the billing copy sees the result of the one
        /// before it.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // All four conditions must hold: a cart order exists, the request is a postback, the
            // page is in multi-view mode, and the order is still in the shopping state. A first
            // page load, a single-view setup or an order past shopping skips all of this.
            if (salesOrder != null 
                    && IsPostBack 
                    && Configuration.CheckoutPageViewMode
                        == CheckoutPageViewMode.MultiView
                    && salesOrder.Status == SalesOrderStatus.Shopping)
            {
                // An exception from any step stops the remaining steps; for example, a failure in
                // ProcessAccountSection means the order is not saved.
                try
                {
                    // Copies billing into shipping before the account section and the save run, so
                    // the stored order already carries the copied address.
                    if (SameAsBillingCheckBox.Checked)
                    {
                        PerformSalesOrderDetailSameBilling();
                    }

                    // Runs before the save, so account-related changes it makes to salesOrder are
                    // included in the update.
                    ProcessAccountSection();

                    // Saves the order between account processing and the other sections, so those
                    // sections work from the saved state.
                    salesOrderController.Update(salesOrder);

                    // The remaining sections run in page order: billing and shipping, other
                    // information, order review, then payment.
                    ProcessBillingAndShippingSection();
                    ProcessOtherInformationSection();
                    ProcessReviewOrderSection();
                    ProcessPaymentSection();
                }
                catch (Exception exc)
                {
                    // Shows the exception text to the user as a red message above the checkout, so
                    // a failure shows up on the page instead of leaving it blank.
                    MessagePlaceHolder.Controls.Add(
                        Skin.GetModuleMessageControl(
                            null, exc.Message, 
                            ModuleMessage.ModuleMessageType.RedError));
                    // Passing false here means DNN does not add an error display of its own; the
                    // red message above is already shown.
                    Exceptions.ProcessModuleLoadException(this, exc, false);
                }
            }
        }

        #endregion
    }
}
