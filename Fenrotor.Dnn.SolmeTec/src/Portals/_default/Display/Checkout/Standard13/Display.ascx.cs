/*
 * Runs a storefront checkout page inside a DotNetNuke module. Page_Init reads the cart's sales
 * order, user and session payments for the current portal, then renders the configured checkout
 * dynamic form into the page. Page_Load reads those fields and takes one of several paths. It
 * sends anonymous visitors to a login page when anonymous checkout is off. Otherwise it loads the
 * cart, handling a payment provider's success or failure return; on a success return with no cart
 * it redirects to the confirmation page; failing both, it hides the form panels.
 * ValidateSalesOrder uses the same fields to enable or disable the place-order button. Page_Init
 * must therefore run before the other two.
 */
using System;
using System.Linq;
using System.Data;
using System.Configuration;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.Transactions;

using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
    public partial class Display : Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
    {
        #region Fields

        /// <summary>
        /// Built in Page_Init from the configured checkout dynamic form code. Its Type decides
        /// whether the rendered control goes straight into the placeholder or is split into table
        /// rows and an optional script literal.
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;
        /// <summary>
        /// Control rendered from dynamicFormCode in Page_Init. It may be null, in which case no
        /// dynamic form content is added.
        /// </summary>
        private System.Web.UI.Control dynamicFormControl;
        /// <summary>
        /// Sales order read from the cart for this portal. Page_Load treats null, or an order with
        /// no details, as an empty cart.
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesOrder salesOrder;
        /// <summary>
        /// Payments read from the session for this portal during Page_Init.
        /// </summary>
        private List<Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment> salesPayments;
        /// <summary>
        /// User read from the cart for this portal during Page_Init.
        /// </summary>
        private DotNetNuke.Entities.Users.UserInfo user;
        /// <summary>
        /// Used by Page_Load to look up an existing order by its GUID and by ValidateSalesOrder to
        /// validate the cart's order.
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController salesOrderController;
        private DotNetNuke.Common.Lists.ListController listController;

        #endregion

        #region Controls

        protected System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;
        /// <summary>
        /// Its ClientID is written into a client-side script variable in Page_Load so the page's
        /// script can find the loading overlay.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnAjaxLoadingPanel UpdateProgressDnnAjaxLoadingPanel;
        protected System.Web.UI.WebControls.Image UpdateProgressImage;
        protected System.Web.UI.WebControls.Panel BillingAndShippingPanel;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.Panel AccountSectionPanel;
        protected System.Web.UI.WebControls.Label AccountSectionLabel;
        protected System.Web.UI.WebControls.Label AccountAnonymousWarningLabel;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AccountRegistrationDnnRadButton;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AccountLoginDnnRadButton;
        protected System.Web.UI.WebControls.Label BillingSectionLabel;
        protected System.Web.UI.WebControls.Panel BilingUserAddressBookPanel;
        protected DotNetNuke.UI.UserControls.LabelControl BillingUserAddressLabelControl;
        /// <summary>
        /// Its SelectedIndexChanged handler is attached in Page_Load on every request that has a
        /// non-empty cart.
        /// </summary>
        protected UserAddressDropDownListControl BillingUserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl BillingFirstNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingFirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingLastNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingLastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox BillingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCountryLabelControl;
        protected System.Web.UI.WebControls.DropDownList BillingCountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl BillingStreetLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingStreetRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator BillingStreetRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox BillingStreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCityLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingCityRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingCityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingSubdivisionLabelControl;
        protected System.Web.UI.WebControls.DropDownList BillingSubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl BillingPostalCodeLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingPostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingPhoneLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingPhoneRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingPhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingEmailLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingEmailRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator BillingEmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox BillingEmailTextBox;
        protected System.Web.UI.WebControls.Panel BusinessTaxNumberPanel;
        protected DotNetNuke.UI.UserControls.LabelControl BusinessTaxNumberLabelControl;
        protected System.Web.UI.WebControls.TextBox BusinessTaxNumberTextBox;
        protected System.Web.UI.WebControls.Panel ShippingAddressPanel;
        protected System.Web.UI.WebControls.Label ShippingSectionLabel;
        protected System.Web.UI.WebControls.CheckBox SameAsBillingCheckBox;
        protected System.Web.UI.WebControls.Panel ShippingAddressDetailsViewPanel;
        protected System.Web.UI.WebControls.Panel ShippingUserAddressBookPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingUserAddressLabelControl;
        /// <summary>
        /// Wired the same way as the billing address list, in Page_Load on each request that has a
        /// non-empty cart.
        /// </summary>
        protected UserAddressDropDownListControl ShippingUserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingFirstNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLastNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox ShippingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingCountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingStreetLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox ShippingStreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCityLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingCityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingSubdivisionLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingSubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPostalCodeLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingPostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPhoneLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingPhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingEmailLabelControl;
        protected System.Web.UI.WebControls.RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox ShippingEmailTextBox;
        protected System.Web.UI.WebControls.Panel ShippingMethodPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingMethodDropDownList;
        protected System.Web.UI.WebControls.Panel OtherInformationPanel;
        protected System.Web.UI.WebControls.Label OtherSectionLabel;
        protected System.Web.UI.WebControls.Panel CouponPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;
        protected System.Web.UI.WebControls.TextBox CouponCodeTextBox;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AddCouponDnnRadButton;
        protected System.Web.UI.WebControls.DataList CouponDataList;
        /// <summary>
        /// Bound in Page_Init to a table holding one empty row per row of the dynamic form's HTML
        /// table.
        /// </summary>
        protected System.Web.UI.WebControls.ListView DynamicFormListView;
        /// <summary>
        /// Receives the dynamic form control itself, or only its attached script literal, depending
        /// on the form's code type.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ViewCartDnnRadButton;
        /// <summary>
        /// Its ValidationGroup is handed to the dynamic form renderer so the form's validators run
        /// together with this button.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ReviewOrderDnnRadButton;
        protected System.Web.UI.WebControls.Panel PlaceOrderPanel;
        protected System.Web.UI.WebControls.Label ReviewOrderSectionLabel;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        /// <summary>
        /// Its column headers are localized on every Load while the cart has items.
        /// </summary>
        protected System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
        protected System.Web.UI.WebControls.Literal CheckoutDynamicFormResultLiteral;
        protected System.Web.UI.WebControls.Panel SalesOrderMethodsPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SalesOrderMethodsLabelControl;
        /// <summary>
        /// Its items are localized from the local resource file on every Load.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList SalesOrderMethodsRadioButtonList;
        protected System.Web.UI.WebControls.Panel PurchaseOrderPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;
        protected System.Web.UI.WebControls.TextBox PurchaseOrderNumberTextBox;
        protected System.Web.UI.WebControls.Panel PaymentMethodsPanel;
        protected System.Web.UI.WebControls.Panel VoucherPanel;
        protected DotNetNuke.UI.UserControls.LabelControl VoucherLabelControl;
        protected System.Web.UI.WebControls.TextBox VoucherCodeTextBox;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AddVoucherDnnRadButton;
        protected System.Web.UI.WebControls.DataList VoucherDataList;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentMethodLabelControl;
        /// <summary>
        /// Its items are localized from the local resource file on every Load, like the sales order
        /// methods list.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButtonList PaymentMethodRadioButtonList;
        protected System.Web.UI.WebControls.Panel CreditCardPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardNumberLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox CreditCardNumberTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardExpiryLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ExpirationYearRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator ExpirationYearRegularExpressionValidator;
        protected System.Web.UI.WebControls.DropDownList ExpirationMonthDropDownList;
        protected System.Web.UI.WebControls.TextBox ExpirationYearTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardVerificationNumberLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox CreditCardVerificationNumberTextBox;
        protected System.Web.UI.WebControls.Panel MolliePanel;
        protected DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;
        protected System.Web.UI.WebControls.DropDownList InstitutionNumberDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalSalesOrderDetailDiscountLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected System.Web.UI.WebControls.Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;
        protected System.Web.UI.WebControls.Label ShippingLabel;
        protected DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;
        protected System.Web.UI.WebControls.Label HandlingLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected System.Web.UI.WebControls.Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected System.Web.UI.WebControls.Label TotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalDiscountLabel;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ViewBillingDnnRadButton;
        /// <summary>
        /// Enabled or disabled by ValidateSalesOrder depending on whether validation returned any
        /// results.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton PlaceOrderDnnRadButton;
        /// <summary>
        /// Cleared at the start of every Load. It then carries payment, token or validation
        /// messages for the current request only.
        /// </summary>
        protected System.Web.UI.WebControls.Label SummaryLabel;

        #endregion

        #region Handlers

        /// <summary>
        /// Builds the dynamic form during Init so its controls exist before ASP.NET restores view
        /// state and postback data. If they were added later, user input in them would not survive
        /// a postback.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // All three cart reads are keyed by PortalId, so each portal keeps its own cart, user
            // and payments.
            this.salesOrder = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            this.user = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetUserFromCart(this.PortalId);
            this.salesPayments = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesPaymentsFromSession(this.PortalId);

            this.dynamicFormCode = new Fenrotor.Business.Fenrotor.SolmeTec.Code(Configuration.CheckoutDynamicFormCode);
            // Passing the review button's validation group ties the form's validators to the
            // review step.
            this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.ReviewOrderDnnRadButton.ValidationGroup);

            // A null control means the configured code rendered nothing, so the page shows no
            // dynamic content.
            if (this.dynamicFormControl != null)
            {
                // A form control is added whole so its inputs render and post back as part of the
                // checkout form.
                if (this.dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.FormControl)
                {
                    this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                }
                else if (
                    this.dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.CalculationHtmlAppend
                    && this.dynamicFormControl.Controls.Count > 0
                    && this.dynamicFormControl.Controls[0].GetType() == typeof(System.Web.UI.HtmlControls.HtmlTable))
                {
                    // Handles a calculation result whose first child is an HtmlTable. The
                    // DataTable has no columns; it only gets one empty row per HTML row, so the
                    // ListView renders that many items. For example, a three-row HTML table yields
                    // three DataTable rows and three ListView items.
                    var dataTable = new System.Data.DataTable();
                    var htmlTable = (System.Web.UI.HtmlControls.HtmlTable)this.dynamicFormControl.Controls[0];
                    for (var i = 0; i < htmlTable.Rows.Count; i++)
                    {
                        var htmlTableRow = htmlTable.Rows[i];
                        var dataRow = dataTable.NewRow();
                        dataTable.Rows.Add(dataRow);
                    }

                    this.DynamicFormListView.DataSource = dataTable;
                    this.DynamicFormListView.DataBind();

                    // Only a second child of exact type LiteralControl is moved; any other second
                    // child is ignored.
                    if (this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl)) // if there is an attached control (javascript), we render that, too
                    {
                        this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the page's behaviour from authentication, cart contents and the payment return
        /// action in the query string. Scripts and localization are set up first because every path
        /// needs them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Register the script file containing all of the validation methods.
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "FenrotorCommerceJavaScriptInclude", ResolveUrl("~/Portals/_default/Dnn/SolmeTec/Display/Checkout/Standard13/Fenrotor.js"));

            // Register the update progress overlay.
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "SideBySideGuestCheckout13UpdateProgress", "var SideBySideGuestCheckout13UpdateProgressClientId = '" + UpdateProgressDnnAjaxLoadingPanel.ClientID + "';", true);

            // Label text persists in view state, so clearing it here keeps messages from an
            // earlier request from showing again.
            this.SummaryLabel.Text = "";

            // Localize Resources
            this.LocalResourceFile = this.ID == null ?
                this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) :
                this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
            // Just before this, the resource path is rebuilt. With no control ID, the .ascx file
            // name is appended. Otherwise the first and every occurrence of the ID in the path is
            // replaced by that file name. For example, with ID "Checkout" and path
            // ".../App_LocalResources/Checkout", the path becomes
            // ".../App_LocalResources/Display.ascx".
            Fenrotor.Dnn.Util.LocalizeListControl(this.SalesOrderMethodsRadioButtonList, this.LocalResourceFile);
            Fenrotor.Dnn.Util.LocalizeListControl(this.PaymentMethodRadioButtonList, this.LocalResourceFile);

            // Check for anonymous access
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                // Applies only when anonymous checkout is disabled and the visitor is not signed
                // in. Without a configured login page, the standard DNN login URL is used,
                // carrying the current raw URL, encoded, as the return address.
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // Passing false to Redirect lets the request finish without aborting the
                    // thread.
                    Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    // The configured login setting must be an integer tab ID; int.Parse throws on
                    // anything else. The tab ID is localized for the portal, and the encoded raw
                    // URL goes in the return-URL query key.
                    Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Dnn.Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), string.Empty, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                }
            }
            else if (this.salesOrder != null && this.salesOrder.SalesOrderDetails.Count > 0)
            {
                // Event wiring is not kept across requests, so the handlers are attached on every
                // Load. Postback change events fire after Load, so they still reach these
                // handlers.
                this.BillingUserAddressDropDownListControl.SelectedIndexChanged += BillingUserAddressDropDownListControl_SelectedIndexChanged;
                this.ShippingUserAddressDropDownListControl.SelectedIndexChanged += ShippingUserAddressDropDownListControl_SelectedIndexChanged;

                // Runs on postbacks too, so the grid's headers are localized on every request that
                // has a non-empty cart.
                DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, this.LocalResourceFile);

                // Only the first request takes a payment return action from the query string.
                // Postbacks keep their state from view state instead.
                if (!Page.IsPostBack)
                {
                    // A "failure" return shows the declined message and then calls
                    // ReloadShoppingCart and LoadEverything.
                    if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == "failure")
                    {
                        // Payment Declined
                        this.SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_PaymentDeclined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                        this.ReloadShoppingCart();
                        this.LoadEverything();
                    }
                    else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == "success")
                    {
                        // The return is accepted only if it carries a non-empty token equal to the
                        // one stored in the session under the token key plus ":" plus PortalId. An
                        // empty or mismatched token falls through to the invalid-transaction
                        // message.
                        var returnedTransactionToken = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken];
                        if (!String.IsNullOrEmpty(returnedTransactionToken) && returnedTransactionToken == (string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId))
                        {
                            // The stored token is cleared before the order is placed, so the same
                            // return URL cannot pass this check a second time.
                            SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId, null);
                            this.ReloadShoppingCart();
                            this.LoadEverything();
                            // Placement runs only after ReloadShoppingCart and LoadEverything, so
                            // PlaceOrder works on the freshly loaded cart.
                            this.PlaceOrder(true);
                        }
                        else
                        {
                            // The transaction token is not valid.
                            this.SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_TransactionInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                            this.LoadShoppingCart(); // must be loaded separately (instead of LoadEverything) for security purposes
                        }
                    }
                    else
                    {
                        // No action defined. Load shopping cart normally.
                        this.LoadShoppingCart(); // must be loaded separately (instead of LoadEverything) for security purposes
                    }
                }
            }
            else if (this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == "success" 
                && this.salesOrderController.GetSalesOrder(new Guid(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID])) != null)
            {
                // No shopping cart, but a successful payment return for an existing order, so we redirect to the confirmation page
                var localizedDefaultConfirmationTabId = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Confirmation, true);
                // This branch is reached with an empty cart on a "success" return. Its condition
                // builds a Guid from the SalesOrderGUID query value, which throws if that value is
                // missing or malformed. A fresh token is stored in the session and sent in the
                // confirmation URL so the confirmation page can compare the two.
                SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId, Guid.NewGuid().ToString());

                // Redirect to confirmation page
                var url = DotNetNuke.Common.Globals.NavigateURL(
                    localizedDefaultConfirmationTabId,
                    string.Empty,
                    new[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID],
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId) });

                // Passing false lets the request finish without aborting the thread, as with the
                // login redirects.
                Response.Redirect(url, false);
            }
            else
            {
                // An empty cart, with no matching success return, hides the billing and shipping,
                // other information and place-order panels.
                this.BillingAndShippingPanel.Visible = false;
                this.OtherInformationPanel.Visible = false;
                this.PlaceOrderPanel.Visible = false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Asks the controller to validate the cart's order, using the current user, the client IP
        /// address and the portal. Any result disables placing the order and lists the messages.
        /// For example, two results give "first&lt;br /&gt;second" in the summary label.
        /// </summary>
        private void ValidateSalesOrder()
        {
            // With no sales order nothing is validated, and the button keeps whatever state it
            // already had.
            if (this.salesOrder != null)
            {
                var validationResults = this.salesOrderController.Validate(this.salesOrder, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                if (validationResults.Count > 0)
                {
                    // Each result is turned into text by GetValidationResultMessage. The texts are
                    // joined with HTML line breaks because the label renders its text as markup.
                    this.SummaryLabel.Text = String.Join("<br />", validationResults.Select(GetValidationResultMessage).ToArray());
                    this.PlaceOrderDnnRadButton.Enabled = false;
                }
                else
                {
                    // Enabled state is kept in view state, so it is set back to true after a
                    // passing validation in case an earlier request disabled it.
                    this.PlaceOrderDnnRadButton.Enabled = true;
                }
            }
        }

        #endregion
    }
}
