/*
 * Runs the server side of a checkout page in two request phases that share the fields below.
 * During init it loads the cart's sales order, the buyer and the session's payments, then renders
 * a configured dynamic form into the page in one of two ways depending on the form's code type.
 * During pre-render, on wizard-mode postbacks while the order is still being shopped, it copies or
 * applies the posted address and shipping choices, saves the order and redraws the shipping,
 * billing, coupon and rewards sections. Page_Init must run before Page_PreRender, because
 * pre-render reads the order that init stored.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Declarations

        /// <summary>
        /// Built from the configured checkout form code in Page_Init; its Type decides whether the
        /// rendered control is placed whole or split into a table and a trailing literal.
        /// </summary>
        private Code dynamicFormCode;
        /// <summary>
        /// Result of rendering dynamicFormCode; may be null, in which case no dynamic form content
        /// is added to the page.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// The cart's order for this portal, loaded once per request in Page_Init; a null value
        /// turns off all pre-render work.
        /// </summary>
        private SalesOrder salesOrder;
        /// <summary>
        /// Payments kept in the session for this portal's cart, loaded alongside the order so the
        /// page works from one consistent snapshot.
        /// </summary>
        private List<SalesPayment> salesPayments;
        /// <summary>
        /// The buyer tied to the cart, or the current portal user when the cart holds none.
        /// </summary>
        private UserInfo user;
        private SalesOrderController salesOrderController;
        private RewardsPointController rewardsPointController;
        private ListController listController;

        #endregion

        #region Controls

        protected Panel CheckoutPanel;
        protected UpdateProgress UpdateProgress;
        protected UpdatePanel UpdatePanel1;
        /// <summary>
        /// Receives the red error message that Page_PreRender shows when updating or redisplaying
        /// the order throws.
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
        /// <summary>
        /// When checked, every qualifying wizard postback copies the billing address into the
        /// shipping address before the order is saved.
        /// </summary>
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
        protected TextBox CouponCodeTextBox;
        protected LinkButton AddCouponLinkButton;
        protected DataList CouponDataList;
        /// <summary>
        /// Bound to a column-less table with one row per row of the dynamic form's HTML table, so
        /// its template repeats once per form row.
        /// </summary>
        protected ListView DynamicFormListView;
        /// <summary>
        /// Receives either the whole rendered JavaScript form or the literal that follows an HTML
        /// form's table.
        /// </summary>
        protected PlaceHolder DynamicFormPlaceHolder;
        protected LinkButton ViewCartLinkButton;
        /// <summary>
        /// Its validation group is handed to the dynamic form renderer, so the form's fields are
        /// validated together with this button.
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
        protected DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;
        protected LinkButton AddRewardsPointLinkButton;
        protected DataList RewardsPointDataList;
        protected Panel VoucherPanel;
        protected LabelControl VoucherLabelControl;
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
        /// Loads the cart state and places the dynamic checkout form; this runs in init so the
        /// added controls exist before view state and postback data are processed.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            // The null-coalescing fallback keeps user non-null whenever the module's current user
            // is, even for a cart that was never linked to a buyer.
            user = CartController.Instance.GetUserFromCart(PortalId) ?? UserInfo;
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
            dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            // Rendering uses the review button's validation group so a click on that button checks
            // the form's required fields.
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, ReviewOrderLinkButton.ValidationGroup);
            // When the form renders nothing, neither branch runs and the page shows no dynamic
            // form.
            if (dynamicFormControl != null)
            {
                var type = dynamicFormCode.Type;
                var codeType = CodeType.Javascript;
                // A JavaScript form needs no splitting, so it is added as one control and the
                // method returns before the HTML handling.
                if (type == codeType)
                {
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                    return;
                }
                var type1 = dynamicFormCode.Type;
                var codeType1 = CodeType.Html;
                // A form of any type other than JavaScript or HTML is rendered but never added to
                // the page.
                if (type1 == codeType1)
                {
                    // The exact type test means only a plain HtmlTable qualifies as the first
                    // child; a subclass or a different first control skips the table binding
                    // entirely.
                    if ((dynamicFormControl.Controls.Count > 0) &&
                        (dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable)))
                    {
                        // The table has no columns; only its row count matters, which is what
                        // drives how many list view items are created.
                        DataTable table = new DataTable();
                        HtmlTable htmlTable = (HtmlTable)dynamicFormControl.Controls[0];
                        // For example, an HTML table with 3 rows yields a data table of 3 empty
                        // rows, and the list view then renders 3 items.
                        for (int i = 0; i < htmlTable.Rows.Count; i++)
                        {
                            HtmlTableRow row = htmlTable.Rows[i];
                            DataRow dataRow = table.NewRow();
                            table.Rows.Add(dataRow);
                        }
                        // Binding here, in init, creates the list view items early enough for
                        // their child controls to take part in the rest of the page lifecycle.
                        DynamicFormListView.DataSource = table;
                        DynamicFormListView.DataBind();
                        // Content after the table is kept only when the second child is exactly a
                        // LiteralControl; with a single child, nothing more is added.
                        if ((dynamicFormControl.Controls.Count > 1)
                            && (dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl)))
                        {
                            DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Folds the visitor's current choices into the order just before rendering, so totals and
        /// sections reflect the latest postback.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // All four conditions must hold: an order exists, the request is a postback, the
            // checkout is in wizard mode and the order is still in shopping status. A first visit,
            // a single-page layout or an order past shopping skips the update.
            if ((salesOrder != null) && (IsPostBack) && (Configuration.CheckoutPageViewMode == CheckoutPageViewMode.Wizard) && (salesOrder.Status == SalesOrderStatus.Shopping))
            {
                try
                {
                    // The copy comes first so that the shipping method and the save that follow
                    // work with the copied shipping address.
                    if (SameAsBillingCheckBox.Checked) CopyFromBillingAddress();
                    ApplyShippingMethod();
                    // The order is saved before any section is redrawn, so each display step below
                    // shows the stored values.
                    salesOrderController.Update(salesOrder);
                    DisplayShippingInformation();
                    DisplayBillingInformation();
                    DisplayCouponInformation();
                    DisplayRewardsPointInformation();
                }
                catch (Exception ex)
                {
                    // Any failure during the update or the redraw is shown to the visitor as a red
                    // module message instead of breaking the page.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    // The same exception is then passed to DNN's module exception handling,
                    // passing false so that handler does not add an error display of its own.
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }

        #endregion
    }
}
