/*
 * Prepares the checkout page on each request and decides whether to show it at all. Page_Init
 * loads the cart's sales order, user and session payments into the fields the step methods read,
 * and renders the configured dynamic form. Page_Load localizes controls and sends signed-out users
 * to login when anonymous checkout is off. It also redirects away from an empty cart and, on first
 * load, picks the wizard state from the payment return query string.
 * ShowCheckoutWizardValidatingErrorMessages validates the order and enables or disables the
 * place-order button from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Drawing;
using DotNetNuke;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Permissions;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    using FenrotorBusiness = global::Fenrotor.Business.Fenrotor;
    using SolmeTec = global::Fenrotor.Business.Fenrotor.SolmeTec;
    using FenrotorGlobalization = global::Fenrotor.Globalization;
    using FenrotorSecurityCryptography = global::Fenrotor.Security.Cryptography;

    public partial class Display : StorefrontPortalModuleBase
    {
        #region Fields

        /// <summary>
        /// The configured form code; its Type, Aspx or Ascx, decides where the rendered control is
        /// placed.
        /// </summary>
        private SolmeTec.Code dynamicFormCode;
        /// <summary>
        /// The rendered dynamic form. It is null when nothing is rendered, and that hides the Other
        /// Information section unless coupons exist.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// The order read from the cart. When it is null or has no detail lines, Page_Load
        /// redirects instead of showing the wizard.
        /// </summary>
        private SolmeTec.SalesOrder salesOrder;
        /// <summary>
        /// Payments held in session for this portal; the review step restores the first accepted
        /// one.
        /// </summary>
        private List<SolmeTec.SalesPayment> salesPayments;
        private UserInfo user;
        private SolmeTec.SalesOrderController salesOrderController;
        private DotNetNuke.Common.Lists.ListController listController;

        #endregion Fields

        #region Controls

        /// <summary>
        /// Step navigation links; the Show methods toggle their Enabled state and bold font to mark
        /// the current step.
        /// </summary>
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        /// <summary>
        /// Loading panel whose z-index Page_Load raises through a client script.
        /// </summary>
        protected DnnAjaxLoadingPanel UpdateProgressDnnAjaxLoadingPanel;
        protected System.Web.UI.WebControls.Image UpdateProgressImage;
        protected Panel BillingAndShippingPanel;
        protected UpdatePanel UpdatePanel1;
        protected Panel AccountSectionPanel;
        protected System.Web.UI.WebControls.Label AccountSectionLabel;
        protected System.Web.UI.WebControls.Label AccountAnonymousWarningLabel;
        protected DnnRadButton AccountRegistrationDnnRadButton;
        protected DnnRadButton AccountLoginDnnRadButton;
        protected System.Web.UI.WebControls.Label BillingSectionLabel;
        protected Panel BilingUserAddressBookPanel;
        protected LabelControl BillingUserAddressLabelControl;
        protected UserAddressDropDownListControl BillingUserAddressDropDownListControl;
        protected LabelControl BillingFirstNameLabelControl;
        protected RequiredFieldValidator BillingFirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingFirstNameTextBox;
        protected LabelControl BillingLastNameLabelControl;
        protected RequiredFieldValidator BillingLastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingLastNameTextBox;
        protected LabelControl BillingCompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox BillingCompanyTextBox;
        protected LabelControl BillingCountryLabelControl;
        protected System.Web.UI.WebControls.DropDownList BillingCountryDropDownList;
        protected LabelControl BillingStreetLabelControl;
        protected RequiredFieldValidator BillingStreetRequiredFieldValidator;
        protected RegularExpressionValidator BillingStreetRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox BillingStreetTextBox;
        protected LabelControl BillingCityLabelControl;
        protected RequiredFieldValidator BillingCityRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingCityTextBox;
        protected LabelControl BillingSubdivisionLabelControl;
        protected System.Web.UI.WebControls.DropDownList BillingSubdivisionDropDownList;
        protected LabelControl BillingPostalCodeLabelControl;
        protected RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingPostalCodeTextBox;
        protected LabelControl BillingPhoneLabelControl;
        protected RequiredFieldValidator BillingPhoneRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingPhoneTextBox;
        protected LabelControl BillingEmailLabelControl;
        protected RequiredFieldValidator BillingEmailRequiredFieldValidator;
        protected RegularExpressionValidator BillingEmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox BillingEmailTextBox;
        protected Panel BusinessTaxNumberPanel;
        protected LabelControl BusinessTaxNumberLabelControl;
        protected System.Web.UI.WebControls.TextBox BusinessTaxNumberTextBox;
        protected System.Web.UI.WebControls.CheckBox SaveBillingUserAddressCheckBox;
        protected System.Web.UI.WebControls.CheckBox UpdateUserProfileCheckBox;
        protected Panel ShippingAddressPanel;
        protected System.Web.UI.WebControls.Label ShippingSectionLabel;
        protected System.Web.UI.WebControls.CheckBox SameAsBillingCheckBox;
        protected Panel ShippingAddressDetailsViewPanel;
        protected Panel ShippingUserAddressBookPanel;
        protected LabelControl ShippingUserAddressLabelControl;
        protected UserAddressDropDownListControl ShippingUserAddressDropDownListControl;
        protected LabelControl ShippingFirstNameLabelControl;
        protected RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingFirstNameTextBox;
        protected LabelControl ShippingLastNameLabelControl;
        protected RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingLastNameTextBox;
        protected LabelControl ShippingCompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox ShippingCompanyTextBox;
        protected LabelControl ShippingCountryLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingCountryDropDownList;
        protected LabelControl ShippingStreetLabelControl;
        protected RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox ShippingStreetTextBox;
        protected LabelControl ShippingCityLabelControl;
        protected RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingCityTextBox;
        protected LabelControl ShippingSubdivisionLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingSubdivisionDropDownList;
        protected LabelControl ShippingPostalCodeLabelControl;
        protected RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingPostalCodeTextBox;
        protected LabelControl ShippingPhoneLabelControl;
        protected RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingPhoneTextBox;
        protected LabelControl ShippingEmailLabelControl;
        protected RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox ShippingEmailTextBox;
        protected System.Web.UI.WebControls.CheckBox SaveShippingUserAddressCheckBox;
        protected Panel ShippingMethodPanel;
        protected LabelControl ShippingMethodLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingMethodDropDownList;
        protected Panel OtherInformationPanel;
        protected System.Web.UI.WebControls.Label OtherSectionLabel;
        protected Panel CouponPanel;
        protected LabelControl CouponLabelControl;
        protected System.Web.UI.WebControls.TextBox CouponCodeTextBox;
        protected DnnRadButton AddCouponDnnRadButton;
        protected DataList CouponDataList;
        protected ListView DynamicFormListView;
        protected PlaceHolder DynamicFormPlaceHolder;
        protected DnnRadButton ViewCartDnnRadButton;
        protected DnnRadButton ReviewOrderDnnRadButton;
        protected Panel PlaceOrderPanel;
        protected System.Web.UI.WebControls.Label ReviewOrderSectionLabel;
        protected UpdatePanel UpdatePanel2;
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected Panel SalesOrderMethodsPanel;
        protected LabelControl SalesOrderMethodsLabelControl;
        protected System.Web.UI.WebControls.RadioButtonList SalesOrderMethodsRadioButtonList;
        protected Panel PurchaseOrderPanel;
        protected LabelControl PurchaseOrderNumberLabelControl;
        protected System.Web.UI.WebControls.TextBox PurchaseOrderNumberTextBox;
        protected Panel PaymentMethodsPanel;
        protected Panel VoucherPanel;
        protected LabelControl VoucherLabelControl;
        protected System.Web.UI.WebControls.TextBox VoucherCodeTextBox;
        protected DnnRadButton AddVoucherDnnRadButton;
        protected DataList VoucherDataList;
        protected LabelControl PaymentMethodLabelControl;
        protected System.Web.UI.WebControls.RadioButtonList PaymentMethodRadioButtonList;
        protected Panel CreditCardPanel;
        protected LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox CreditCardNumberTextBox;
        protected LabelControl CreditCardExpiryLabelControl;
        protected RequiredFieldValidator ExpirationYearRequiredFieldValidator;
        protected RegularExpressionValidator ExpirationYearRegularExpressionValidator;
        protected System.Web.UI.WebControls.DropDownList ExpirationMonthDropDownList;
        protected System.Web.UI.WebControls.TextBox ExpirationYearTextBox;
        protected LabelControl CreditCardVerificationNumberLabelControl;
        protected RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox CreditCardVerificationNumberTextBox;
        protected Panel MolliePanel;
        protected LabelControl InstitutionNumberLabelControl;
        protected System.Web.UI.WebControls.DropDownList InstitutionNumberDropDownList;
        protected LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalSalesOrderDetailDiscountLabel;
        protected LabelControl SubTotalLabelControl;
        protected System.Web.UI.WebControls.Label SubTotalLabel;
        protected LabelControl ShippingLabelControl;
        protected System.Web.UI.WebControls.Label ShippingLabel;
        protected LabelControl HandlingLabelControl;
        protected System.Web.UI.WebControls.Label HandlingLabel;
        protected LabelControl TaxesLabelControl;
        protected System.Web.UI.WebControls.Label TaxesLabel;
        protected LabelControl TotalLabelControl;
        protected System.Web.UI.WebControls.Label TotalLabel;
        protected LabelControl TotalDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalDiscountLabel;
        protected DnnRadButton ViewBillingDnnRadButton;
        protected DnnRadButton PlaceOrderDnnRadButton;
        protected System.Web.UI.WebControls.Label SummaryLabel;

        #endregion Controls

        #region Methods

        #region Event Handlers

        /// <summary>
        /// Runs at Init so the dynamic form's controls exist before view state and posted data are
        /// loaded, which lets their values persist across postbacks.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            this.salesOrderController = new SolmeTec.SalesOrderController();
            // The cart order, user and payments are all read for the current portal; later code
            // depends on these fields being set here.
            this.salesOrder = SolmeTec.CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            this.user = SolmeTec.CartController.Instance.GetUserFromCart(this.PortalId);
            this.salesPayments = SolmeTec.CartController.Instance.GetSalesPaymentsFromSession(this.PortalId);
            this.dynamicFormCode = new SolmeTec.Code(Configuration.CheckoutDynamicFormCode);
            // The form is rendered with the Review Order button's validation group.
            this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.ReviewOrderDnnRadButton.ValidationGroup);
            if (this.dynamicFormControl != null)
            {
                // Aspx code goes into the placeholder whole. Ascx code is used only when its first
                // child is an HtmlTable; otherwise nothing is added.
                if (this.dynamicFormCode.Type == SolmeTec.CodeType.Aspx)
                    this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                else if (this.dynamicFormCode.Type == SolmeTec.CodeType.Ascx)
                {
                    if ((this.dynamicFormControl.Controls.Count > 0) && (this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable)))
                    {
                        // Only the table's row count is used: the DataTable has no columns and one
                        // empty row per HtmlTable row. A 4-row table therefore binds 4 list view
                        // items, and no cell content is copied.
                        DataTable dynamicFormDataTable = new DataTable();
                        HtmlTable dynamicFormHtmlTable = (HtmlTable)this.dynamicFormControl.Controls[0];
                        for (int i = 0; i < dynamicFormHtmlTable.Rows.Count; i++)
                        {
                            HtmlTableRow dynamicFormHtmlTableRow = dynamicFormHtmlTable.Rows[i];
                            DataRow dynamicFormDataRow = dynamicFormDataTable.NewRow();
                            dynamicFormDataTable.Rows.Add(dynamicFormDataRow);
                        }
                        this.DynamicFormListView.DataSource = dynamicFormDataTable;
                        this.DynamicFormListView.DataBind();
                        // A LiteralControl second child, if present, is moved into the
                        // placeholder; adding it there removes it from the rendered form's
                        // children.
                        if ((this.dynamicFormControl.Controls.Count > 1) && (this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl)))
                            this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                    }
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the shared jQuery include and a ready script that lifts the loading
            // panel's z-index to 50000 so it shows above the page.
            ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "jquery", this.ResolveUrl("~/DesktopModules/Fenrotor/Resources/Shared/scripts/jquery.js"));
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "UpdateProgressOpacity", "$(document).ready(function() { $('#" + UpdateProgressDnnAjaxLoadingPanel.ClientID + "').css('z-index', '50000'); });", true);
            // The summary is cleared on every request, so a message lasts only for the request
            // that sets it.
            this.SummaryLabel.Text = string.Empty;
            // The resource file path is pointed at this control's own file name. The name is
            // appended when the control has no ID; otherwise it replaces the ID part of the path.
            if (this.ID == null)
                base.LocalResourceFile = base.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath);
            else
                base.LocalResourceFile = base.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
            Util.LocalizeListControl(this.SalesOrderMethodsRadioButtonList, base.LocalResourceFile);
            Util.LocalizeListControl(this.PaymentMethodRadioButtonList, base.LocalResourceFile);
            // Passing false to Redirect does not end the request, so the rest of the page
            // lifecycle still runs after the redirect is set.
            if (!Configuration.CheckoutAnonymousAccountActive && !this.Request.IsAuthenticated)
            {
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                    this.Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(this.Request.RawUrl), false), false);
                else
                    this.Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), null, SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl)), false);
            }
            else if (this.salesOrder == null || this.salesOrder.SalesOrderDetails.Count == 0)
            {
                // With an empty cart, an "approved" return whose SalesOrderGUID names an existing
                // order goes to confirmation with the GUID and a new session token. The GUID is
                // parsed only when the action is approved; a missing or malformed GUID then makes
                // new Guid throw.
                if (this.Request.QueryString[SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == "approved" && this.salesOrderController.GetSalesOrder(new Guid(this.Request.QueryString[SolmeTec.Global.QueryStringKeys.SalesOrderGUID])) != null)
                {
                    SessionStore.SetValue(SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId, Guid.NewGuid().ToString());
                    string[] confirmationQueryStrings = { SolmeTec.Global.QueryStringKeys.SalesOrderGUID + "=" + this.Request.QueryString[SolmeTec.Global.QueryStringKeys.SalesOrderGUID], SolmeTec.Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId) };
                    this.Response.Redirect(Globals.NavigateURL(SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, SolmeTec.Global.ModuleDefinitionNames.Confirmation, true), null, confirmationQueryStrings), false);
                }
                else
                    this.Response.Redirect(Globals.NavigateURL(this.TabId), false);
            }
            else
            {
                // The handlers are attached on every request, postbacks included, because event
                // wiring is not kept between requests.
                this.BillingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(this.BillingUserAddressDropDownListControl_SelectedIndexChanged);
                this.ShippingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(this.ShippingUserAddressDropDownListControl_SelectedIndexChanged);
                DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, base.LocalResourceFile);
                // The wizard state is chosen only on first load; postbacks keep the state restored
                // from view state.
                if (!this.IsPostBack)
                {
                    // A declined payment return shows the declined message and sets up the wizard
                    // form without choosing a step here.
                    if (this.Request.QueryString[SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == "declined")
                    {
                        this.SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(SolmeTec.Global.LocalizedStrings.Message_PaymentDeclined, SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                        this.SetupCheckoutWizardForm();
                    }
                    else if (this.Request.QueryString[SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == "cancel")
                    {
                        // A cancel return is honoured only when its token equals the session
                        // token. Clearing the token afterwards means a second request with the
                        // same token no longer matches, and the wizard then opens at Wizard2.
                        if (this.Request.QueryString[SolmeTec.Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId))
                        {
                            SessionStore.SetValue(SolmeTec.Global.SessionKeys.TransactionToken + ":" + this.PortalId, null);
                            this.SetupCheckoutWizardForm();
                            this.ShowCheckoutWizardForm(SolmeTec.Global.CheckoutWizardFormItemIndex.Wizard2);
                        }
                        else
                        {
                            // A mismatched token shows the invalid-transaction message and starts
                            // the wizard from its initial state.
                            this.SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(SolmeTec.Global.LocalizedStrings.Message_TransactionInvalid, SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                            this.InitializeCheckoutWizardForm();
                        }
                    }
                    else
                        this.InitializeCheckoutWizardForm();
                }
            }
        }

        /// <summary>
        /// Validates the order against the current user, client IP and portal. Any results are
        /// HTML-encoded, joined with line breaks into the summary, and disable Place Order; no
        /// results enable it. When there is no order, the button is left unchanged.
        /// </summary>
        private void ShowCheckoutWizardValidatingErrorMessages()
        {
            if (this.salesOrder != null)
            {
                // Sales Order validation.
                List<SolmeTec.ValidationResult> salesOrderValidationResults = this.salesOrderController.Validate(this.salesOrder, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                if (salesOrderValidationResults.Count > 0)
                {
                    this.SummaryLabel.Text = string.Join("<br />", salesOrderValidationResults.Select(validationResult => Server.HtmlEncode(validationResult.Message)).ToArray());
                    this.PlaceOrderDnnRadButton.Enabled = false;
                }
                else
                    this.PlaceOrderDnnRadButton.Enabled = true;
            }
        }

        #endregion Event Handlers

        #endregion Methods
    }
}
