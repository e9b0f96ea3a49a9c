/*
 * Prepares the checkout page and keeps the cart's sales order in step with the form on every
 * postback. Page_Init loads the cart's order, the cart's user (or the signed-in user) and the
 * session payments. It then renders the configured checkout dynamic form and attaches it, either
 * whole into a placeholder or, for server-rendered tables, as one ListView item per table row.
 * Page_PreRender runs only on single-page postbacks while the order is still a cart. It copies
 * billing to shipping when asked, syncs the order lines with the cart, saves the order, and then
 * syncs the profile, rewards points, payments and coupons in that fixed order. Any exception in
 * that sequence becomes a red module message and is logged without being rethrown, so the page
 * still renders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Transactions;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Web.Client;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.UI.Utilities;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Globalization;
using Country = Fenrotor.Globalization.Country;
using Fenrotor.Gateway;
using Fenrotor.Xml.Linq;
using Fenrotor.Web.UI.WebUserControls.Dnn;


namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        // Variables
        private Code dynamicFormCode;
        /// <summary>
        /// Root control produced by the dynamic form in Page_Init; when it is null, Init returns
        /// early and neither the placeholder nor the ListView receives anything.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// Order read from the cart in Page_Init and shared with Page_PreRender, which skips all
        /// synchronization when it is null or its status is no longer Cart.
        /// </summary>
        private SalesOrder salesOrder;
        /// <summary>
        /// Holds the cart's user when the cart has one, otherwise the current module user through
        /// the null-coalescing fallback in Page_Init, so later steps get a user object whenever
        /// UserInfo is non-null.
        /// </summary>
        private UserInfo user;
        /// <summary>
        /// Persists the order in Page_PreRender after the shipping copy and line sync, and before
        /// the profile, rewards point, payment and coupon steps.
        /// </summary>
        private SalesOrderController salesOrderController;
        private RewardsPointController rewardsPointController;
        private ListController listController;

        // Controls
        protected global::System.Web.UI.WebControls.Panel CheckoutPanel;
        protected global::System.Web.UI.UpdateProgress UpdateProgress;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        /// <summary>
        /// Step navigation links for the checkout stages: cart, billing and shipping, place order
        /// and confirmation.
        /// </summary>
        protected global::System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;
        /// <summary>
        /// Container for the account, billing, shipping and other-information sections of the
        /// billing and shipping step.
        /// </summary>
        protected global::System.Web.UI.WebControls.Panel BillingAndShippingPanel;
        protected global::System.Web.UI.WebControls.Panel AccountSectionPanel;
        protected global::System.Web.UI.WebControls.Label AccountSectionLabel;
        protected global::System.Web.UI.WebControls.Label AccountAnonymousWarningLabel;
        protected global::System.Web.UI.WebControls.HyperLink AccountRegistrationHyperLink;
        protected global::System.Web.UI.WebControls.HyperLink AccountLoginHyperLink;
        protected global::System.Web.UI.WebControls.Panel BillingSectionPanel;
        protected global::System.Web.UI.WebControls.Label BillingSectionLabel;
        protected global::System.Web.UI.WebControls.Panel BilingUserAddressBookPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingUserAddressLabelControl;
        protected UserAddressDropDownListControl BillingUserAddressDropDownListControl;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingFirstNameLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingFirstNameRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox BillingFirstNameTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingLastNameLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingLastNameRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox BillingLastNameTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingCompanyLabelControl;
        protected global::System.Web.UI.WebControls.TextBox BillingCompanyTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingCountryLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingCountryRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.DropDownList BillingCountryDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingStreetLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingStreetRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator BillingStreetRegularExpressionValidator;
        protected global::System.Web.UI.WebControls.TextBox BillingStreetTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingCityLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingCityRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox BillingCityTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingSubdivisionLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList BillingSubdivisionDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingPostalCodeLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox BillingPostalCodeTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingPhoneLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingPhoneRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox BillingPhoneTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl BillingEmailLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator BillingEmailRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator BillingEmailRegularExpressionValidator;
        protected global::System.Web.UI.WebControls.TextBox BillingEmailTextBox;
        protected global::System.Web.UI.WebControls.Panel BusinessTaxNumberPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl BusinessTaxNumberLabelControl;
        protected global::System.Web.UI.WebControls.TextBox BusinessTaxNumberTextBox;
        protected global::System.Web.UI.WebControls.Panel SaveBillingUserAddressPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SaveBillingUserAddressLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox SaveBillingUserAddressCheckBox;
        protected global::System.Web.UI.WebControls.Panel UpdateUserProfilePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl UpdateUserProfileLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox UpdateUserProfileCheckBox;
        protected global::System.Web.UI.WebControls.Panel ShippingSectionPanel;
        protected global::System.Web.UI.WebControls.Label ShippingSectionLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SameAsBillingLabelControl;
        /// <summary>
        /// Read in Page_PreRender: when checked, the billing address is copied into shipping before
        /// the order lines are synced and the order is saved, so the saved order carries the copied
        /// shipping address.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox SameAsBillingCheckBox;
        protected global::System.Web.UI.WebControls.Panel ShippingAddressPanel;
        protected global::System.Web.UI.WebControls.Panel ShippingUserAddressBookPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingUserAddressLabelControl;
        protected UserAddressDropDownListControl ShippingUserAddressDropDownListControl;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingFirstNameLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox ShippingFirstNameTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingLastNameLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox ShippingLastNameTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingCompanyLabelControl;
        protected global::System.Web.UI.WebControls.TextBox ShippingCompanyTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ShippingCountryRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.DropDownList ShippingCountryDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingStreetLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected global::System.Web.UI.WebControls.TextBox ShippingStreetTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingCityLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox ShippingCityTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingSubdivisionLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList ShippingSubdivisionDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingPostalCodeLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox ShippingPostalCodeTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingPhoneLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox ShippingPhoneTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingEmailLabelControl;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected global::System.Web.UI.WebControls.TextBox ShippingEmailTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl SaveShippingUserAddressLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox SaveShippingUserAddressCheckBox;
        protected global::System.Web.UI.WebControls.Panel ShippingMethodPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList ShippingMethodDropDownList;
        protected global::System.Web.UI.WebControls.Panel OtherInformationPanel;
        protected global::System.Web.UI.WebControls.Label OtherSectionLabel;
        protected global::System.Web.UI.WebControls.Panel CouponPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;
        protected global::System.Web.UI.WebControls.TextBox CouponCodeTextBox;
        protected global::System.Web.UI.WebControls.LinkButton AddCouponLinkButton;
        protected global::System.Web.UI.WebControls.DataList CouponDataList;
        /// <summary>
        /// Bound in Page_Init to a column-less DataTable with one row per row of a server-rendered
        /// dynamic form table, so its template produces one item per form row.
        /// </summary>
        protected global::System.Web.UI.WebControls.ListView DynamicFormListView;
        /// <summary>
        /// Receives a manual dynamic form whole, or, for a server-rendered form, only the
        /// LiteralControl that follows its table.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;
        protected global::System.Web.UI.WebControls.LinkButton ViewCartLinkButton;
        /// <summary>
        /// Page_Init passes this button's ValidationGroup to RenderWebControl, so the dynamic form
        /// is rendered against the same validation group as the review-order action.
        /// </summary>
        protected global::System.Web.UI.WebControls.LinkButton ReviewOrderLinkButton;
        protected global::System.Web.UI.WebControls.Panel PlaceOrderPanel;
        protected global::System.Web.UI.WebControls.Panel ReviewOrderPanel;
        protected global::System.Web.UI.WebControls.Label ReviewOrderSectionLabel;
        protected global::System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
        protected global::System.Web.UI.WebControls.Literal CheckoutDynamicFormResultLiteral;
        protected global::DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected global::System.Web.UI.WebControls.Label TotalSalesOrderDetailDiscountLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected global::System.Web.UI.WebControls.Label SubTotalLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;
        protected global::System.Web.UI.WebControls.Label ShippingLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;
        protected global::System.Web.UI.WebControls.Label HandlingLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected global::System.Web.UI.WebControls.Label TaxesLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected global::System.Web.UI.WebControls.Label TotalLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl TotalPaymentLabelControl;
        protected global::System.Web.UI.WebControls.Label TotalPaymentLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl BalanceDueLabelControl;
        protected global::System.Web.UI.WebControls.Label BalanceDueLabel;
        protected global::System.Web.UI.WebControls.Panel TotalDiscountPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected global::System.Web.UI.WebControls.Label TotalDiscountLabel;
        protected global::System.Web.UI.WebControls.Panel RewardsPointQualifiedPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;
        protected global::System.Web.UI.WebControls.Label RewardsPointQualifiedLabel;
        protected global::System.Web.UI.WebControls.LinkButton EditCartLinkButton;
        protected global::System.Web.UI.WebControls.Label PaymentSectionLabel;
        protected global::System.Web.UI.WebControls.Panel SalesOrderMethodsPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SalesOrderMethodsLabelControl;
        protected global::System.Web.UI.WebControls.RadioButtonList SalesOrderMethodsRadioButtonList;
        protected global::System.Web.UI.WebControls.Panel PurchaseOrderPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;
        protected global::System.Web.UI.WebControls.TextBox PurchaseOrderNumberTextBox;
        protected global::System.Web.UI.WebControls.Panel PaymentMethodsPanel;
        protected global::System.Web.UI.WebControls.Panel RewardsPointPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl AvailableRewardsPointsLabelControl;
        protected global::System.Web.UI.WebControls.Label AvailableRewardsPointsLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl RedeemRewardsPointLabelControl;
        protected global::DotNetNuke.Web.UI.WebControls.DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;
        protected global::System.Web.UI.WebControls.LinkButton AddRewardsPointLinkButton;
        protected global::System.Web.UI.WebControls.DataList RewardsPointDataList;
        protected global::System.Web.UI.WebControls.Panel VoucherPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl VoucherLabelControl;
        protected global::System.Web.UI.WebControls.TextBox VoucherCodeTextBox;
        protected global::System.Web.UI.WebControls.LinkButton AddVoucherLinkButton;
        protected global::System.Web.UI.WebControls.DataList VoucherDataList;
        protected global::DotNetNuke.UI.UserControls.LabelControl PaymentMethodLabelControl;
        protected global::System.Web.UI.WebControls.RadioButtonList PaymentMethodRadioButtonList;
        protected global::System.Web.UI.WebControls.Panel CreditCardPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl CreditCardNumberLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected global::System.Web.UI.WebControls.TextBox CreditCardNumberTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl CreditCardExpiryLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList ExpirationMonthDropDownList;
        protected global::System.Web.UI.WebControls.DropDownList ExpirationYearDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl CreditCardVerificationNumberLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected global::System.Web.UI.WebControls.TextBox CreditCardVerificationNumberTextBox;
        protected global::System.Web.UI.WebControls.Panel PaymentProfilePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl PaymentProfileLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator PaymentProfileRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RadioButtonList PaymentProfileRadioButtonList;
        protected global::System.Web.UI.WebControls.LinkButton CreatePaymentLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton EditPaymentLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton DeletePaymentLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton UpdatePaymentLinkButton;
        protected global::System.Web.UI.WebControls.Panel MolliePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList InstitutionNumberDropDownList;
        protected global::System.Web.UI.WebControls.LinkButton ViewBillingLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton PlaceOrderLinkButton;

        /// <summary>
        /// Runs before view state and postback data are loaded, so the dynamic form controls added
        /// here exist in the tree in time to keep their state across postbacks.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // The result may be null, for example when there is no cart order; nothing in Init
            // dereferences it, and Page_PreRender checks it before use.
            salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            // The ?? fallback means a cart that records no user yields the current DNN UserInfo
            // instead of null.
            user = CartController.Instance.GetUserFromCart(PortalId) ?? UserInfo;
            // Payments already collected for this cart are read from session here, so each request
            // starts from the payments stored in session.
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            // Builds the form definition from the checkout configuration and renders it under the
            // review button's validation group; every later branch depends on the Type of this
            // code and on the shape of the rendered control.
            dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, ReviewOrderLinkButton.ValidationGroup);
            

            // No rendered form means nothing is attached: the placeholder stays empty and the
            // ListView is never bound.
            if (dynamicFormControl == null) return;

            // Manual forms are inserted as one unit, with no inspection of their child controls.
            if (dynamicFormCode.Type == CodeType.Manual)
            {
                DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
            }
            else
            {
                // Server forms are split only when the first child's exact type is HtmlTable; the
                // GetType() == typeof check does not match subclasses. Any other server output,
                // and any form type that is neither Manual nor Server, is not added to the page.
                if (dynamicFormCode.Type == CodeType.Server && dynamicFormControl.Controls.Count > 0
                    && dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                {
                    // The table has no columns and its rows carry no values; it only sets the item
                    // count. For example, an HtmlTable with 4 rows yields 4 empty DataRows and so
                    // 4 ListView items.
                    DataTable dataTable = new DataTable();
                    HtmlTable htmlTable = (HtmlTable)dynamicFormControl.Controls[0];
                    for (int i = 0; i < htmlTable.Rows.Count; i++)
                    {
                        HtmlTableRow htmlTableRow = htmlTable.Rows[i];
                        DataRow dataRow = dataTable.NewRow();
                        dataTable.Rows.Add(dataRow);
                    }
                    // Binding during Init builds the ListView items before view state is restored,
                    // so item templates are present when the postback is processed.
                    DynamicFormListView.DataSource = dataTable;
                    DynamicFormListView.DataBind();

                    // A LiteralControl in second position is moved into the placeholder; adding it
                    // to another Controls collection detaches it from dynamicFormControl. A second
                    // child of any other type is not placed on the page.
                    if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                    {
                        DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                    }
                }
            }
        }

        // Events
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // PreRender runs after all postback event handlers, so the sync sees the values those
            // handlers left. The guard skips the first GET, pages not in single-page view mode, a
            // null order, and any order whose status has moved past Cart, so placed orders are
            // never rewritten here.
            if (salesOrder != null && IsPostBack && Configuration.CheckoutPageViewMode == CheckoutPageViewMode.SinglePage && salesOrder.Status == SalesOrderStatus.Cart)
            {
                // A single try covers every step, so a failure stops the steps that follow it in
                // this request. Steps that completed before the failure, including a save that
                // already ran, are not undone here.
                try
                {
                    // This runs before the line sync and the save, so the persisted order already
                    // contains shipping fields equal to billing when the box is checked.
                    if (SameAsBillingCheckBox.Checked)
                    {
                        SynchronizeShippingWithBillingAddress();
                    }

                    // Line sync must come before Update so the saved order reflects the current
                    // cart contents. Every step after Update runs against the order as just saved.
                    SynchronizeSalesOrderDetailsWithCart();
                    salesOrderController.Update(salesOrder);

                    // These four steps run only after the save, in this order: profile, rewards
                    // points, payments, then coupons. Any step that throws skips the ones after
                    // it.
                    SynchronizeBillingAddressWithUserProfile();
                    SynchronizeSalesOrderWithRewardsPointEntry();
                    SynchronizeSalesOrderWithPayments();
                    SynchronizeCouponWithDataList();
                }
                catch (Exception ex)
                {
                    // Shows the exception text to the visitor as a red module message at the top
                    // of the checkout, inside the update panel region, instead of a generic error
                    // page.
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                    // The false argument stops DNN from showing its own error display, so the
                    // visitor sees only the message added above. The exception is still logged, is
                    // not rethrown, and rendering continues with the order as far as the steps
                    // got.
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }
    }
}
