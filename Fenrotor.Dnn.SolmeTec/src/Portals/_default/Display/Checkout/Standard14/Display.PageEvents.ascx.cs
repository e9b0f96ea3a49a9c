/*
 * Runs the checkout steps of a storefront page that collect addresses and review the order. On
 * Init it loads the portal's cart order, user and session payments, and renders a configured
 * dynamic form into the page. On Load it either redirects the visitor or picks which section to
 * show. Visitors who are not signed in are sent to a login page when anonymous checkout is off. An
 * empty cart goes back to the cart tab, or on to the confirmation tab when a payment return marked
 * "cancel" names an existing order. A payment return marked "success" is accepted only once: its
 * query-string token must match the per-portal "place" token in session, and that token is cleared
 * on use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Control = System.Web.UI.Control;
using Globalization = Fenrotor.Globalization;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Parsed from the configured checkout dynamic form. Its Type decides, in Page_Init,
        /// whether the rendered control goes straight into the placeholder or is split into table
        /// rows and a trailing literal.
        /// </summary>
        private Code dynamicFormCode;
        /// <summary>
        /// Rendered dynamic form. When rendering returns null, Page_Init adds no dynamic content to
        /// the page.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// The cart's sales order for this portal, loaded in Page_Init. When it is null or has no
        /// detail lines, Page_Load redirects instead of showing a checkout section.
        /// </summary>
        private SalesOrder salesOrder;
        /// <summary>
        /// Payments held in session for this portal, loaded in Page_Init.
        /// </summary>
        private List<SalesPayment> salesPayments;
        /// <summary>
        /// User taken from the cart in Page_Init. DisplaySalesOrderInformation validates against
        /// the inherited UserInfo, not this field.
        /// </summary>
        private UserInfo user;
        /// <summary>
        /// Looks up an order by GUID on a cancelled payment return, and validates the cart order in
        /// DisplaySalesOrderInformation.
        /// </summary>
        private SalesOrderController salesOrderController;
        private DotNetNuke.Common.Lists.ListController listController;

        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        /// <summary>
        /// The client function confirmExit, registered in Page_Load, shows this panel by clearing
        /// its display style.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnAjaxLoadingPanel UpdateProgressDnnAjaxLoadingPanel;
        protected Image UpdateProgressImage;
        protected Panel BillingAndShippingPanel;
        protected UpdatePanel UpdatePanel1;
        protected Panel AccountSectionPanel;
        protected Label AccountSectionLabel;
        protected Label AccountAnonymousWarningLabel;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AccountRegistrationDnnRadButton;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AccountLoginDnnRadButton;
        protected Label BillingSectionLabel;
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
        protected Panel ShippingAddressPanel;
        protected Label ShippingSectionLabel;
        protected CheckBox SameAsBillingCheckBox;
        protected Panel ShippingAddressDetailsViewPanel;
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
        protected Panel ShippingMethodPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;
        protected DropDownList ShippingMethodDropDownList;
        protected Panel OtherInformationPanel;
        protected Label OtherSectionLabel;
        protected Panel CouponPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;
        protected TextBox CouponCodeTextBox;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AddCouponDnnRadButton;
        protected DataList CouponDataList;
        /// <summary>
        /// Bound in Page_Init to one row per row of the XHtml dynamic form's leading table.
        /// </summary>
        protected ListView DynamicFormListView;
        /// <summary>
        /// Receives either the whole HtmlEditor form or the literal that follows the XHtml form's
        /// table.
        /// </summary>
        protected PlaceHolder DynamicFormPlaceHolder;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ViewCartDnnRadButton;
        /// <summary>
        /// Its ValidationGroup is passed to the dynamic form renderer, so the form's generated
        /// fields validate together with this button.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ReviewOrderDnnRadButton;
        protected Panel PlaceOrderPanel;
        protected Label ReviewOrderSectionLabel;
        protected UpdatePanel UpdatePanel2;
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected Panel SalesOrderMethodsPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SalesOrderMethodsLabelControl;
        protected RadioButtonList SalesOrderMethodsRadioButtonList;
        protected Panel PurchaseOrderPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;
        protected TextBox PurchaseOrderNumberTextBox;
        protected Panel PaymentMethodsPanel;
        protected Panel VoucherPanel;
        protected DotNetNuke.UI.UserControls.LabelControl VoucherLabelControl;
        protected TextBox VoucherCodeTextBox;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton AddVoucherDnnRadButton;
        protected DataList VoucherDataList;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentMethodLabelControl;
        protected RadioButtonList PaymentMethodRadioButtonList;
        protected Panel CreditCardPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected TextBox CreditCardNumberTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardExpiryLabelControl;
        protected RequiredFieldValidator ExpirationYearRequiredFieldValidator;
        protected RegularExpressionValidator ExpirationYearRegularExpressionValidator;
        protected DropDownList ExpirationMonthDropDownList;
        protected TextBox ExpirationYearTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardVerificationNumberLabelControl;
        protected RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected TextBox CreditCardVerificationNumberTextBox;
        protected Panel MolliePanel;
        protected DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;
        protected DropDownList InstitutionNumberDropDownList;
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
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountLabel;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ViewBillingDnnRadButton;
        /// <summary>
        /// DisplaySalesOrderInformation enables or disables this button from the order's validation
        /// result.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton PlaceOrderDnnRadButton;
        /// <summary>
        /// Cleared on every Load, then filled with payment-declined, invalid-transaction or
        /// order-validation messages.
        /// </summary>
        protected Label SummaryLabel;

        #region Event Handlers

        /// <summary>
        /// Loads cart state and builds the dynamic form before Load runs. Page_Load depends on
        /// salesOrder being set here.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            user = CartController.Instance.GetUserFromCart(PortalId);
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
            dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            // The form is built during Init so its controls exist before view state and postback
            // data are loaded. Otherwise their posted values would not be restored.
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, ReviewOrderDnnRadButton.ValidationGroup);
            if (dynamicFormControl == null) return;
            // HtmlEditor output is added to the placeholder unchanged.
            if (dynamicFormCode.Type == CodeType.HtmlEditor)
            {
                DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
            }
            else if (dynamicFormCode.Type == CodeType.XHtml && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
            {
                // The DataTable has no columns and serves only as a row count. A three-row
                // HtmlTable yields three empty DataRows, so the ListView creates three items.
                var schema = new DataTable();
                var table = (HtmlTable)dynamicFormControl.Controls[0];
                for (var i = 0; i < table.Rows.Count; i++)
                {
                    var row = table.Rows[i];
                    var dataRow = schema.NewRow();
                    schema.Rows.Add(dataRow);
                }
                DynamicFormListView.DataSource = schema;
                DynamicFormListView.DataBind();
                // A LiteralControl in second position, the text after the table, is moved into the
                // placeholder. Adding a control to another collection detaches it from its old
                // parent.
                if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                {
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                }
            }
        }

        /// <summary>
        /// Registers client scripts, fixes the resource path and localizes the list controls on
        /// every request. It then redirects, or on the first request chooses which checkout section
        /// to display.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "jQuery", ResolveUrl("~/js/jquery.validate.js"));
            // Defines confirmExit, which makes the loading panel visible by resetting its display
            // style. The panel's ClientID is embedded when the script is generated.
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "onclickHandler", "function confirmExit() {window.document." + UpdateProgressDnnAjaxLoadingPanel.ClientID + ".style.display = '';}", true);
            SummaryLabel.Text = "";
            // With no ID, the file name of the control's virtual path is appended to the resource
            // path. Otherwise every occurrence of the ID in the path is replaced by that file
            // name. This must run before the Localize calls below so they read the adjusted file.
            LocalResourceFile = ID == null ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));
            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, base.LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, base.LocalResourceFile);
            // Anonymous checkout off and the request not authenticated: send the visitor to log
            // in, carrying the current raw URL so they can return.
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // endResponse is false, so the request is not aborted; the remaining page
                    // lifecycle still runs, but no checkout section is chosen.
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    // GeneralNavigationLoginUrl must hold a numeric tab ID, because int.Parse
                    // throws a FormatException on any other text. The localized tab gets the
                    // encoded current URL under the ReturnUrl key.
                    Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, new[] { Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) }), false);
                }
            }
            else if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
            {
                // The GUID is parsed only when the return action is "cancel", because &&
                // short-circuits. new Guid throws when that query value is missing or malformed.
                if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "cancel" && salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
                {
                    // Generate transaction token
                    SessionStore.SetValue(Global.SessionKeys.TransactionToken + "-cancel-" + PortalId, Guid.NewGuid().ToString());
                    // The key combines the token name, "-cancel-" and the portal ID, so portal 0
                    // uses the suffix "-cancel-0". It is kept apart from the "-place-" token that
                    // success returns check.
                    var parameters = new[]{Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-cancel-" + PortalId)};

                    // The confirmation URL carries the order GUID and the same token value just
                    // stored in session.
                    Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true), null, parameters), false);
                }
                else
                {
                    // Any other empty-cart request, including a cancel return whose order is not
                    // found, goes back to the cart tab.
                    RedirectToCartTab();
                }
            }
            else
            {
                // Event subscriptions are not kept between requests, so they are attached on every
                // Load. A postback's change events are raised after Load, so attaching them here
                // is early enough.
                BillingUserAddressDropDownListControl.SelectedIndexChanged += BillingUserAddressDropDownListControl_SelectedIndexChanged;
                ShippingUserAddressDropDownListControl.SelectedIndexChanged += ShippingUserAddressDropDownListControl_SelectedIndexChanged;
                DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailGridView, base.LocalResourceFile);

                // Choosing a section happens only on the initial request, not on postbacks.
                if (!IsPostBack)
                {
                    // A cancel return with a non-empty cart shows the declined message and stays
                    // on the order method display.
                    if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "cancel")
                    {
                        // User has declined the transaction
                        SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile);
                        DisplaySelectedSalesOrderMethod();
                    }
                    else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "success")
                    {
                        // Check if transaction token is valid, otherwise this is a duplicate transaction
                        if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.TransactionToken]) && Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-place-" + PortalId))
                        {
                            // Invalidate token
                            SessionStore.SetValue(Global.SessionKeys.TransactionToken + "-place-" + PortalId, null);
                            // The token matched and has just been cleared. Reloading the same
                            // success URL finds null in session, fails the comparison, and falls
                            // to the invalid-transaction branch.
                            DisplaySelectedSalesOrderMethod();
                            EnablePlaceOrderPanel(true);
                        }
                        else
                        {
                            // Reached when the query token is empty or differs from the session
                            // "place" token, for example on a second use of a success URL.
                            SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                            DisplayFirstAvailableSections();
                        }
                    }
                    else
                    {
                        // A plain visit without a payment return action starts at the first
                        // available section.
                        DisplayFirstAvailableSections();
                    }
                }
            }
        }

        #endregion

        #region Functions

        #region Sales Order

        /// <summary>
        /// Validates the cart order and sets the place-order button to match. It does nothing when
        /// salesOrder is null.
        /// </summary>
        private void DisplaySalesOrderInformation()
        {
            if (salesOrder != null)
            {
                // Validation uses the inherited UserInfo, the client's host address and the portal
                // ID.
                var validationResults = salesOrderController.Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                // All messages are joined with "; ". For two results "A" and "B", the summary
                // reads "A; B".
                if (validationResults.Count > 0)
                {
                    // Display the validation messages
                    SummaryLabel.Text = string.Join("; ", validationResults.Select(v => v.Message).ToArray());
                    // Disable the place order button while the order is not valid
                    PlaceOrderDnnRadButton.Enabled = false;
                }
                else
                {
                    // The button is re-enabled explicitly, so a disable left over from an earlier
                    // invalid state does not persist once the order validates.
                    PlaceOrderDnnRadButton.Enabled = true;
                }
            }
        }
        #endregion
        #endregion
    }
}
