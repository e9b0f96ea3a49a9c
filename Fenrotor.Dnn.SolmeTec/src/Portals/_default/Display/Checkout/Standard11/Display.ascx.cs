/*
 * Drives one step-based checkout page: it loads the cart's sales order, user and payments, shows
 * billing, shipping, review and payment fields, and sends the visitor on when checkout cannot go
 * on here. Page_Init reads the cart state and renders a dynamic form from configuration into the
 * page before Page_Load runs. Page_Load first handles exits: anonymous visitors when anonymous
 * checkout is off, and empty carts, which go to the confirmation page after a valid payment return
 * or else to the home page. On a first request it then binds either the place-order step or the
 * billing-and-shipping step, depending on the payment return action and a session transaction
 * token. Validate and Calculate work on the same loaded order: one reports rule failures and gates
 * the place-order button, the other recomputes totals and stores them.
 */
#region Using statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Fenrotor.Math.Units;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
    /// <summary>
    /// The Display class for this module
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Built in Page_Init from the configured checkout form code; its Type decides whether the
        /// rendered control is added directly or unpacked into the list view.
        /// </summary>
        private Code dynamicFormCode;
        /// <summary>
        /// Cart user, read from the cart in Page_Init on every request.
        /// </summary>
        private UserInfo user;
        /// <summary>
        /// Used to look up an order by GUID on payment return, to validate the current order and to
        /// store it after recalculation.
        /// </summary>
        private SalesOrderController salesOrderController;

        /// <summary>
        /// Controls declared in the step markup; ASP.NET binds each field to the markup control
        /// with the same ID, so a rename here must match the .ascx.
        /// </summary>
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected Panel BillingAndShippingPanel;
        protected Panel AccountSectionPanel;
        protected Label AccountSectionLabel;
        protected Label AccountAnonymousWarningLabel;
        protected DnnRadButton AccountRegistrationDnnRadButton;
        protected DnnRadButton AccountLoginDnnRadButton;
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
        protected Panel ShippingAddressPanel;
        protected Label ShippingSectionLabel;
        protected CheckBox SameAsBillingCheckBox;
        protected Panel ShippingAddressDetailsViewPanel;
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
        protected Panel ShippingMethodPanel;
        protected LabelControl ShippingMethodLabelControl;
        protected DropDownList ShippingMethodDropDownList;
        protected Panel OtherInformationPanel;
        protected Label OtherSectionLabel;
        protected Panel CouponPanel;
        protected LabelControl CouponLabelControl;
        protected TextBox CouponCodeTextBox;
        protected DnnRadButton AddCouponDnnRadButton;
        protected DataList CouponDataList;
        protected ListView DynamicFormListView;
        protected PlaceHolder DynamicFormPlaceHolder;
        protected DnnRadButton ViewCartDnnRadButton;
        protected DnnRadButton ReviewOrderDnnRadButton;
        protected Panel PlaceOrderPanel;
        protected Label ReviewOrderSectionLabel;
        protected GridView SalesOrderDetailGridView;
        protected Label CheckoutDynamicFormResultLabel;
        protected Panel SalesOrderMethodsPanel;
        protected LabelControl SalesOrderMethodsLabelControl;
        protected RadioButtonList SalesOrderMethodsRadioButtonList;
        protected Panel PurchaseOrderPanel;
        protected LabelControl PurchaseOrderNumberLabelControl;
        protected TextBox PurchaseOrderNumberTextBox;
        protected Panel PaymentMethodsPanel;
        protected Panel VoucherPanel;
        protected LabelControl VoucherLabelControl;
        protected TextBox VoucherCodeTextBox;
        protected DnnRadButton AddVoucherDnnRadButton;
        protected DataList VoucherDataList;
        protected LabelControl PaymentMethodLabelControl;
        protected RadioButtonList PaymentMethodRadioButtonList;
        protected Panel CreditCardPanel;
        protected LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected TextBox CreditCardNumberTextBox;
        protected LabelControl CreditCardExpiryLabelControl;
        protected RequiredFieldValidator ExpirationYearRequiredFieldValidator;
        protected RegularExpressionValidator ExpirationYearRegularExpressionValidator;
        protected DropDownList ExpirationMonthDropDownList;
        protected TextBox ExpirationYearTextBox;
        protected LabelControl CreditCardVerificationNumberLabelControl;
        protected RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected TextBox CreditCardVerificationNumberTextBox;
        protected Panel MolliePanel;
        protected LabelControl InstitutionNumberLabelControl;
        protected DropDownList InstitutionNumberDropDownList;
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
        protected LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountLabel;
        protected DnnRadButton ViewBillingDnnRadButton;
        protected DnnRadButton PlaceOrderDnnRadButton;
        protected Label SummaryLabel;

        /// <summary>
        /// Runs before view state and posted data are loaded, so the dynamic form controls are in
        /// the tree early enough to receive posted values; adding them in Page_Load would lose
        /// those values on postback.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Order, user and payments come from the cart for this portal on each request;
            // Page_Load, Validate and Calculate all work on these instances.
            this.salesOrder = CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            this.user = CartController.Instance.GetUserFromCart(this.PortalId);
            this.salesPayments = CartController.Instance.GetSalesPaymentsFromSession(this.PortalId);

            this.dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            // The form is rendered with the review button's validation group, so its validators
            // fire when that button is clicked and not for the page's other buttons.
            this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.ReviewOrderDnnRadButton.ValidationGroup);
            if (this.dynamicFormControl != null)
            {
                // A user control form is placed into the placeholder as is.
                if (this.dynamicFormCode.Type == CodeType.UserControl)
                {
                    this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                }
                else if (this.dynamicFormCode.Type == CodeType.File && this.dynamicFormControl.Controls.Count > 0 && this.dynamicFormControl.Controls[0].GetType() == typeof(System.Web.UI.HtmlControls.HtmlTable))
                {
                    // For a file-based form whose first child is an HTML table, the list view is
                    // bound to a DataTable with one empty row per table row, so a 3-row table
                    // yields 3 list view items; the rows hold no columns or values, only their
                    // count matters.
                    System.Data.DataTable dataTable = new System.Data.DataTable();
                    System.Web.UI.HtmlControls.HtmlTable htmlTable = (System.Web.UI.HtmlControls.HtmlTable)this.dynamicFormControl.Controls[0];
                    for (int i = 0; i < htmlTable.Rows.Count; i++)
                    {
                        var row = htmlTable.Rows[i];
                        var newRow = dataTable.NewRow();
                        dataTable.Rows.Add(newRow);
                    }

                    this.DynamicFormListView.DataSource = dataTable;
                    this.DynamicFormListView.DataBind();

                    // A literal that follows the table is moved into the placeholder; adding it
                    // there takes it out of the rendered form's own Controls collection.
                    if (this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(System.Web.UI.LiteralControl))
                    {
                        this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                    }
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Registered by key, so repeated loads of the page include the datepicker script only
            // once.
            System.Web.UI.ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "gateway.6.js", this.ResolveUrl("~/js/jquery/datepicker/jquery.ui.datepicker.min.js"));
            // Appends the jQuery UI stylesheet link to the head on the client, then calls
            // $.noConflict() so jQuery gives the $ name back to whatever held it before.
            System.Web.UI.ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "jquery-ui.custom.css", "$(\"head\").append($(\"<link id=\\\"jqueryuicss\\\" rel=\\\"stylesheet\\\" type=\\\"text/css\\\" href=\\\"" + this.ResolveUrl("~/js/jquery/css/smoothness/jquery-ui.custom.css") + "\\\" >\"));$.noConflict();", true);

            // Label text persists through view state, so it is cleared here and each request shows
            // only the messages set during that request.
            this.SummaryLabel.Text = string.Empty;
            // Points the resource file at this file's name: with no ID the file name is appended,
            // otherwise every occurrence of the ID in the path is replaced, e.g. a path ending in
            // the ID "Checkout" ends in "Display.ascx" instead.
            this.LocalResourceFile = this.ID == null ? LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            // Radio button item texts are swapped for their localized strings from the resolved
            // resource file.
            Util.LocalizeListControl(this.SalesOrderMethodsRadioButtonList, this.LocalResourceFile);
            Util.LocalizeListControl(this.PaymentMethodRadioButtonList, this.LocalResourceFile);

            // With anonymous checkout off, a visitor who is not signed in is redirected to log in,
            // with the current URL encoded as the return target.
            if (!Configuration.CheckoutAnonymousAccountActive && !this.Request.IsAuthenticated)
            {
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // With no login page configured, the standard portal login URL is used.
                    this.Response.Redirect(Globals.LoginURL(System.Web.HttpUtility.UrlEncode(this.Request.RawUrl), false), false);
                }
                else
                {
                    // The configured value is parsed as a tab ID and mapped to its localized tab;
                    // a value that is not an integer makes Int32.Parse throw a FormatException.
                    int tabId = Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId);
                    this.Response.Redirect(Globals.NavigateURL(tabId, null, Global.QueryStringKeys.ReturnUrl + "=" + System.Web.HttpUtility.UrlEncode(this.Request.RawUrl)), false);
                }

                // Redirect is called without ending the response, so this return is what stops the
                // rest of Page_Load from running.
                return;
            }

            // No order, or an order with no lines, ends the checkout here with a redirect.
            if (this.salesOrder == null || this.salesOrder.SalesOrderDetails.Count == 0)
            {
                Guid returnedSalesOrderGuid;
                string returnedTransactionToken = this.Request.QueryString[Global.QueryStringKeys.TransactionToken];
                // An empty cart is sent to confirmation only when all of these hold: the action is
                // Return, the returned token is non-empty and equals this portal's session token,
                // the GUID parses, and an order with that GUID exists.
                if (this.Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == Global.QueryStringActionValues.Return
                    && !string.IsNullOrEmpty(returnedTransactionToken)
                    && returnedTransactionToken == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + this.PortalId)
                    && Guid.TryParse(this.Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], out returnedSalesOrderGuid)
                    && salesOrderController.GetSalesOrder(returnedSalesOrderGuid) != null)
                {
                    // The session token is replaced with a new GUID first, so the token that just
                    // matched cannot pass this check again; the new token is what goes into the
                    // confirmation URL.
                    SessionStore.SetValue(Global.SessionKeys.TransactionToken + "_" + this.PortalId, (Guid.NewGuid()).ToString());
                    var parameters = new String[] { Global.QueryStringKeys.SalesOrderGUID + "=" + this.Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + this.PortalId) };
                    this.Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true), null, parameters), false);
                }
                else
                {
                    // Any other empty-cart request, such as a direct visit or a token mismatch,
                    // goes to the home page.
                    this.RedirectToHomePage();
                }

                return;
            }

            // Handlers added in code are not kept between requests, so they are attached on every
            // load; attaching them in Page_Load is early enough because change events are raised
            // after Load.
            this.BillingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(this.BillingUserAddressDropDownListControl_SelectedIndexChanged);
            this.ShippingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(this.ShippingUserAddressDropDownListControl_SelectedIndexChanged);

            // Grid column headers are replaced with localized strings from the resolved resource
            // file.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, this.LocalResourceFile);

            // Step binding here runs only on the first request; on postbacks the controls keep
            // their state from view state.
            if (!this.IsPostBack)
            {
                // A cancelled payment shows the declined message and returns the visitor to the
                // place-order step instead of billing.
                if (this.Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == Global.QueryStringActionValues.Cancel)
                {
                    this.SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile);
                    this.BindPlaceOrderField();
                    return;
                }
                else if (this.Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == Global.QueryStringActionValues.Return)
                {
                    // On a non-empty cart the returned token must be present and match the session
                    // value exactly for the order to be placed from this return.
                    if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.TransactionToken])
                        && this.Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + this.PortalId))
                    {
                        SessionStore.SetValue(Global.QueryStringKeys.TransactionToken + "_" + this.PortalId, null);
                        // The place-order fields are bound before PlaceOrder is called, and the
                        // return skips any further binding on this request.
                        this.BindPlaceOrderField();
                        this.PlaceOrder(true);
                        return;
                    }
                    else
                    {
                        // A Return with a missing or mismatched token shows the
                        // invalid-transaction message and goes back to the billing and shipping
                        // step.
                        this.SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                        this.BindBillingAndShippingField();
                    }
                }
                else
                {
                    // Ordinary entry with no payment return action starts at billing and shipping.
                    this.BindBillingAndShippingField();
                }
            }
        }

        /// <summary>
        /// Any validation result blocks ordering: the condition IDs are joined with "&lt;br/&gt;"
        /// (two results "A" and "B" show as "A&lt;br/&gt;B") and the place-order button is
        /// disabled. An empty result enables it again. With no order, neither the label nor the
        /// button changes.
        /// </summary>
        private void Validate()
        {
            if (this.salesOrder != null)
            {
                var validationResultCollection = this.salesOrderController.Validate(this.salesOrder, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                if (validationResultCollection.Count > 0)
                {
                    this.SummaryLabel.Text = string.Join("<br/>", validationResultCollection.Select(item => item.ConditionId).ToArray());
                    this.PlaceOrderDnnRadButton.Enabled = false;
                }
                else
                {
                    this.PlaceOrderDnnRadButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Totals are recalculated before the order is stored and the cart cookie is updated, so
        /// the stored order and the cookie both carry the new values; running the update first
        /// would store stale totals.
        /// </summary>
        private void Calculate()
        {
            CartController.Instance.CalculateAll(this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
            this.salesOrderController.Update(this.salesOrder);
            CartController.Instance.UpdateCartCookie(this.PortalId);
        }
    }
}
