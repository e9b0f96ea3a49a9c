/*
 * Declares the checkout page's shared state and controls and prepares them on each request.
 * Page_Init reads the order, user and payments from the cart or session, then renders the
 * configured dynamic form into DynamicFormPlaceHolder or binds it row by row to
 * DynamicFormListView. Page_Load registers the loading scripts, clears the summary, localizes
 * resources and enforces sign-in. It then stops early for an empty cart, handles decline and
 * success returns from payment, and binds the first view. The fields set here are read later by
 * the click and selection handlers, such as BillSalesOrder and DynamicFormListView_ItemCreated.
 * ValidateSalesOrder turns the Place Order button on or off from the controller's validation
 * results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Modules.SolmeTec;
using DotNetNuke.Services.Localization;
using Fenrotor.Data.Linq;
using Fenrotor.Web.UI.DynamicControls;
using GlobalFormatType = Fenrotor.Business.Fenrotor.SolmeTec.FormatType;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Fields

        /// <summary>
        /// Built in Page_Init from the configured dynamic form setting. Its Type decides whether
        /// the rendered form goes into the placeholder or the list view, and
        /// DynamicFormListView_ItemCreated checks it again before moving any controls.
        /// </summary>
        private Code dynamicFormCode;
        /// <summary>
        /// Control rendered from dynamicFormCode, or null when nothing was rendered, in which case
        /// no form is added anywhere. For a table form its first child is the HtmlTable whose rows
        /// and cells DynamicFormListView_ItemCreated takes apart.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// Read from the cart in Page_Init on every request. When it is null or has no details,
        /// Page_Load stops early. BillSalesOrder fills and saves it, and ValidateSalesOrder does
        /// nothing while it is null.
        /// </summary>
        private SalesOrder salesOrder;
        private List<SalesPayment> salesPayments;
        /// <summary>
        /// Starts as the cart's user. BillSalesOrder replaces it with UserInfo for a signed-in
        /// visitor, or with an updated or newly created guest, and passes it to the checkout check.
        /// </summary>
        private UserInfo user;
        /// <summary>
        /// Created in the constructor, so it is ready in Page_Init and Page_Load before any event
        /// handler runs.
        /// </summary>
        private SalesOrderController salesOrderController;
        private DotNetNuke.Common.Lists.ListController listController;

        #endregion Private Fields

        #region Controls

        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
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
        /// <summary>
        /// While checked, the billing address is copied into the shipping fields when the billing
        /// postal code changes and again before billing.
        /// </summary>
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
        /// <summary>
        /// When this panel is visible and the shipping method list is empty, the review click stops
        /// with a message instead of billing.
        /// </summary>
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
        /// Bound in Page_Init with one empty item per row of the rendered form table. Each item's
        /// placeholders are filled in DynamicFormListView_ItemCreated.
        /// </summary>
        protected ListView DynamicFormListView;
        protected PlaceHolder DynamicFormPlaceHolder;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ViewCartDnnRadButton;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton ReviewOrderDnnRadButton;
        protected Panel PlaceOrderPanel;
        protected Label ReviewOrderSectionLabel;
        protected UpdatePanel UpdatePanel2;
        protected GridView SalesOrderDetailGridView;
        protected Label CheckoutDynamicFormResultLabel;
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
        /// Enabled or disabled by the checkout check in BillSalesOrder and by ValidateSalesOrder,
        /// so an order can be placed only after a passing check.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton PlaceOrderDnnRadButton;
        /// <summary>
        /// Cleared at the start of every Page_Load, so a message lasts for one request. Address
        /// warnings are appended to it, while errors and validation details replace it.
        /// </summary>
        protected Label SummaryLabel;

        #endregion Controls

        #region Event Handlers

        /// <summary>
        /// Runs on every request, postbacks included. The dynamic form controls therefore exist
        /// before view state and posted values are loaded, which they need in order to keep what
        /// the user typed.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            #region Get Sales Order From Cart

            // The cart is read fresh on each request, so the fields reflect its stored state
            // rather than anything kept on this control.
            salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            user = CartController.Instance.GetUserFromCart(PortalId);
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            #endregion

            dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, ReviewOrderDnnRadButton.ValidationGroup);
            if (dynamicFormControl != null)
            {
                // An Html form is added to the placeholder as is. An Xml form is used only when
                // its first child is exactly an HtmlTable. Any other rendered result is not added
                // to the page.
                if (dynamicFormCode.Type == CodeType.Html)
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                else if (dynamicFormCode.Type == CodeType.Xml && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0].GetType() == typeof (HtmlTable))
                {
                    // The DataTable has no columns, and its rows only set the item count. A
                    // four-row form table gives four list items with DataItemIndex 0 to 3, and
                    // ItemCreated uses that index to pick the matching table row.
                    var dataTable = new System.Data.DataTable();

                    var htmlTable = (HtmlTable)dynamicFormControl.Controls[0];
                    for (var index = 0; index < htmlTable.Rows.Count; index++)
                    {
                        var htmlTableRow = htmlTable.Rows[index];
                        var dataRow = dataTable.NewRow();

                        dataTable.Rows.Add(dataRow);
                    }

                    // DataBind raises ItemCreated once per item, and that is where each row's
                    // label, validators and inputs are moved into the item's placeholders.
                    DynamicFormListView.DataSource = dataTable;
                    DynamicFormListView.DataBind();

                    // A LiteralControl that follows the table is moved into the placeholder, so it
                    // is kept when the table's contents are spread over the list items.
                    if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                        DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            #region Register Client Scripts

            // The blockUI include and the script block are registered on every load, including
            // partial postbacks, under fixed keys.
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "blockUI", ResolveUrl("~/Resources/Shared/scripts/jquery.blockUI.js"));
            // The client function finds the loading panel by its generated ClientID, so it keeps
            // working whatever ID ASP.NET assigns.
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "DnnAjaxLoadingPanel",
                "function blockUpdatePanelPostBackAppearance(hasChange) { $find('" + UpdateProgressDnnAjaxLoadingPanel.ClientID + "').show('').resize(); }", true);

            #endregion

            // Clearing here drops messages from the previous postback. Event handlers run later in
            // the lifecycle and write any new ones.
            SummaryLabel.Text = "";

            #region Localize LocalResourceFile

            // Points the resource file at this control's own file name. With no ID,
            // "X/App_LocalResources/" and "Display.ascx" give "X/App_LocalResources/Display.ascx".
            // With an ID, the ID inside the path is replaced by the file name.
            LocalResourceFile = ID == null
                ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath)
                : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));

            #region Localize RadioButtonLists

            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, LocalResourceFile);

            #endregion

            #endregion

            #region Check Require User Authentication

            // The redirects pass false for endResponse, so the request keeps running. The return
            // is what stops the rest of Page_Load.
            if (Configuration.CheckoutAnonymousAccountActive == false && !Request.IsAuthenticated)
            {
                // With no login URL configured, the DNN login page is used with the current URL as
                // return address. Otherwise the setting is parsed as a tab ID, and a non-integer
                // value makes int.Parse throw.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                else
                    Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), string.Empty, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);

                return;
            }

            #endregion

            #region Check Require Shopping Cart Items

            // An empty or missing cart skips all later setup, including the event wiring and the
            // first-load binding below.
            if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
            {
                // Because of the && order, the order GUID is read only when the query string
                // reports a successful payment. The redirect happens only when that GUID matches a
                // stored order.
                if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == PaymentReturnActionNames.Success && salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
                {
                    // Stores a new token in the session and sends the same value in the
                    // confirmation URL, next to the order GUID.
                    SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId, Guid.NewGuid().ToString());
                    Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true),
                        "", Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId)), false);
                }
                else
                    SetVisibleForControlAndNavigationViews();

                // Both branches end here. After the redirect this also matters because endResponse
                // is false.
                return;
            }

            #endregion

            #region Localize GridViews

            // Events subscribed in code are not remembered across postbacks, so they are wired
            // again on every load that passes the checks above.
            ShippingUserAddressDropDownListControl.SelectedIndexChanged += ShippingUserAddressDropDownListControl_SelectedIndexChanged;
            BillingUserAddressDropDownListControl.SelectedIndexChanged += BillingUserAddressDropDownListControl_SelectedIndexChanged;

            // Passed by ref because the localization call takes the grid field by reference.
            Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            #endregion

            // Only the first request chooses a view from the payment return action. Postbacks rely
            // on view state and the event handlers.
            if (!IsPostBack)
                if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == PaymentReturnActionNames.Decline)
                {
                    SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile);

                    OrderSummaryPanelDataBind();
                }
                else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == PaymentReturnActionNames.Success)
                {
                    // The token in the URL must be non-empty and equal to this portal's session
                    // token. A missing session value never matches a non-empty token.
                    if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.TransactionToken]) && Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId))
                    {
                        // Clearing the session token makes it usable once. Reloading the same
                        // success URL then fails the check and shows the invalid transaction
                        // message.
                        SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId, null);

                        OrderSummaryPanelDataBind();
                        ReviewOrderSectionPanelDataBind(true);
                    }
                    else
                    {
                        // A success return without a matching token is treated as invalid, and the
                        // normal entry view is bound instead of the review.
                        SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);

                        ControlSectionPanelDataBind();
                    }
                }
                else
                    ControlSectionPanelDataBind();
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Validates the sales order and enables the place order button only when it is valid.
        /// </summary>
        private void ValidateSalesOrder()
        {
            // Check if the sales order is valid
            if (salesOrder != null)
            {
                // Validates against UserInfo, the signed-in user, and not the user field that
                // BillSalesOrder may have set to a guest.
                var validationResults = salesOrderController.Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                // If the sales order is not valid then show the error messages to the user
                // and disable the place order button. Otherwise enable the place order button.
                if (validationResults.Count > 0)
                {
                    // Each result's message is joined with HTML line breaks, so results "A" and
                    // "B" show as "A<br />B". The joined text replaces any earlier summary.
                    SummaryLabel.Text = string.Join("<br />", validationResults.Select(x => x.Message).ToArray());
                    PlaceOrderDnnRadButton.Enabled = false;
                }
                else
                {
                    PlaceOrderDnnRadButton.Enabled = true;
                }
            }
        }

        #endregion Private Methods
    }
}
