/*
 * Declares the state and the controls of the Standard16 checkout and runs its page lifecycle.
 * Page_Init loads the order, the user and the payments from the cart and session, then renders the
 * configured dynamic checkout form into the placeholder or the list view. Page_Load registers
 * scripts, fixes the local resource path and sends anonymous visitors to login when anonymous
 * checkout is off. With an empty cart it leaves for the confirmation or cart page; otherwise, on
 * first load, it chooses the step from the payment-return query value. The fields set in Page_Init
 * are used by Page_Load and by every step method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.WebUserControls.Dnn;
 
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The dynamic checkout form parsed from the CheckoutDynamicFormCode setting.
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;
        /// <summary>
        /// The control rendered from that form; when it is null, nothing is added to the page.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// The cart's order; when it is null or has no detail lines, Page_Load leaves the page
        /// before anything is bound.
        /// </summary>
        private SalesOrder salesOrder;
        /// <summary>
        /// The payments held in session for this portal; the place-order step restores from them.
        /// </summary>
        private List<Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment> salesPayments;
        private DotNetNuke.Entities.Users.UserInfo user;
        private SalesOrderController salesOrderController;
        /// <summary>
        /// Reads the Region list entries that supply subdivision display names.
        /// </summary>
        private ListController listController;

        /// <summary>
        /// The protected fields below are the markup controls; the page framework assigns each one
        /// to the control whose ID matches its name.
        /// </summary>
        protected PlaceHolder MessagePlaceHolder;
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected UpdateProgress UpdateProgress;
        protected Panel BillingAndShippingPanel;
        protected UpdatePanel UpdatePanel1;
        protected Panel AccountSectionPanel;
        protected Label AccountSectionLabel;
        protected Label AccountAnonymousWarningLabel;
        protected HyperLink AccountRegistrationHyperLink;
        protected HyperLink AccountLoginHyperLink;
        protected Panel BillingSectionPanel;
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
        protected DotNetNuke.UI.UserControls.LabelControl SaveBillingUserAddressLabelControl;
        protected CheckBox SaveBillingUserAddressCheckBox;
        protected DotNetNuke.UI.UserControls.LabelControl UpdateUserProfileLabelControl;
        protected CheckBox UpdateUserProfileCheckBox;
        protected Panel ShippingSectionPanel;
        protected Label ShippingSectionLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SameAsBillingLabelControl;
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
        protected Panel ShippingMethodPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;
        protected DropDownList ShippingMethodDropDownList;
        protected Panel OtherInformationPanel;
        protected Label OtherSectionLabel;
        protected Panel CouponPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;
        protected TextBox CouponCodeTextBox;
        protected LinkButton AddCouponLinkButton;
        protected DataList CouponDataList;
        protected ListView DynamicFormListView;
        protected PlaceHolder DynamicFormPlaceHolder;
        protected LinkButton ViewCartLinkButton;
        protected LinkButton ReviewOrderLinkButton;
        protected Panel PlaceOrderPanel;
        protected Label ReviewOrderSectionLabel;
        protected UpdatePanel UpdatePanel2;
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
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
        protected Panel TotalDiscountPanel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountLabel;
        protected Label PaymentSectionLabel;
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
        protected Panel MolliePanel;
        protected DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;
        protected DropDownList InstitutionNumberDropDownList;
        protected LinkButton ViewBillingLinkButton;
        protected LinkButton PlaceOrderLinkButton;
 
        /// <summary>
        /// Runs in Init so the dynamic form controls are added before view state and postback data
        /// load; otherwise their values would not survive a postback.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Order, user and payments come from the cart controller for this portal.
            salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            user = CartController.Instance.GetUserFromCart(PortalId);
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            // The form is rendered with the review button's validation group, so its validators
            // run when that button is clicked.
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, ReviewOrderLinkButton.ValidationGroup);

            if (dynamicFormControl != null)
            {
                // A Code-type form is a ready-made control and goes straight into the placeholder.
                if (dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.Code)
                {
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                }

                else if (dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.Form && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                {
                    // A Form-type form whose first child is an HtmlTable binds the list view to a
                    // data table with one empty row per table row, so the list view repeats its
                    // template once for each row.
                    var dataTable = new DataTable();
                    var htmlTable = (HtmlTable)dynamicFormControl.Controls[0];

                    for (var i = 0; i < htmlTable.Rows.Count; i++)
                    {
                        var htmlRow = htmlTable.Rows[i];
                        var dataRow = dataTable.NewRow();

                        dataTable.Rows.Add(dataRow);
                    }

                    DynamicFormListView.DataSource = dataTable;
                    DynamicFormListView.DataBind();

                    // A literal as the second child is moved into the placeholder; adding it there
                    // removes it from its previous parent.
                    if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                    {
                        DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                    }
                }
            }
        }
                
        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the jQuery color script through ScriptManager under a fixed key, so it is
            // included only once per page.
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "ScriptJQueryColor", this.ResolveUrl("~/Resources/Shared/scripts/Jquery.color.js"));
            // Gives client script the module ID, once as a quoted string and once as a number, so
            // several modules on one page stay apart.
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "ScriptDisplayCheckoutStandard16", "var ScriptDisplayCheckoutStandardModuleID = '" + ModuleId + "'; var JsDisplayCheckoutStandard16ModuleID = " + ModuleId + "; ", true);

            // With an ID, the ID inside the resource path is replaced by this control's file name;
            // without one, the file name is appended to the path.
            base.LocalResourceFile = (ID != null) ? LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath)) : LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath);

            // Localizes the item texts of both radio button lists from the control's resource
            // file.
            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, LocalResourceFile);

            // When anonymous checkout is off, an anonymous visitor goes to the platform login, or
            // to the configured login tab, with this page as the return URL. Redirect is called
            // with endResponse false, and nothing after this if/else runs.
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }

                else
                {
                    Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, Global.QueryStringKeys.ReturnUrl + @"=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                }
                
            }

            else
            {
                // An empty or missing cart means either a finished gateway payment or nothing to
                // check out.
                if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
                {
                    // On a Return action whose GUID matches an order, a fresh transaction token is
                    // stored in session and sent with the GUID to the confirmation page. The GUID
                    // is parsed only when the action is Return, and a malformed value makes new
                    // Guid throw.
                    if(Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Return" && salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
                    {
                        SessionStore.SetValue(Global.SessionKeys.TransactionToken + "_p" + PortalId, Guid.NewGuid().ToString());
                        Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true), null, Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_p" + PortalId)), false);
                    }

                    else
                    {
                        ViewCart();
                    }

                    // Stops here, so nothing is bound for a page that is redirecting.
                    return;
                }

                // The handlers are attached on every load, because event wiring does not persist
                // across postbacks.
                BillingUserAddressDropDownListControl.SelectedIndexChanged += BillingUserAddressDropDownListControl_SelectedIndexChanged;
                ShippingUserAddressDropDownListControl.SelectedIndexChanged += ShippingUserAddressDropDownListControl_SelectedIndexChanged;

                // Localizes the grid's column headers from the local resource file.
                Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

                // The step is chosen only on first load; postbacks are handled by the control
                // events.
                if (!IsPostBack)
                {
                    // A cancelled payment shows the declined message and opens the place-order
                    // step again, so the user can pick another method.
                    if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Cancel")
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        AuthorizeAsTaskList();
                    }

                    else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Pending")
                    {
                        // A pending return proceeds only if the token in the query string is
                        // present and equals the one kept in session for this portal. A missing or
                        // different token shows the invalid-transaction message and falls back to
                        // the normal first view.
                        if (Request.QueryString[Global.QueryStringKeys.TransactionToken] != null && Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_p" + PortalId))
                        {
                            SessionStore.SetValue(Global.QueryStringKeys.TransactionToken + "_p" + PortalId, null);

                            // The checkout is bound and the place-order view shown before the
                            // returned payment is processed.
                            AuthorizeAsTaskList();                            
                            BindPaymentMethod(true);
                        }

                        else
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                            BindPaymentMethod();
                        }
                    }

                    else
                    {
                        // Without a payment-return action, the page opens on the
                        // billing-and-shipping view.
                        BindPaymentMethod();
                    }
                }
            }
        }
    }
}
