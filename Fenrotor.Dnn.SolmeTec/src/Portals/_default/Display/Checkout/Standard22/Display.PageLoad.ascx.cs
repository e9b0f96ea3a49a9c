/*
 * Runs the checkout page's load and three helpers over the class-level salesOrderSet,
 * salesPayments and salesOrderController. Page_Load first decides whether the visitor may check
 * out. It then sends an empty order either to confirmation or back to the cart. For a non-empty
 * order on first load, it sets the layout and restores payment-method state from the gateway's
 * return action. UpdateValidationMessages chooses which submit button shows.
 * UpdateSalesOrderPayments drops session payments that would overpay the order, and CacluateAll
 * recalculates, saves and refreshes the cart cookie.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.Security.Membership;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using Newtonsoft.Json.Linq;
using Fenrotor.Math.Units;
using DotNetNuke.Common;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Events

        #region Page Events

        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
            // ScriptManager emits a script only once per type and key, so this include appears
            // once however often it is registered.
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "jQuery.IsValidIP", ResolveUrl("~/DesktopModules/SolmeTec/Scripts/jquery.isValidIP.js"));

            // Setup JavaScript resource files
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "JSResources",
            @"
            var gwtLabel = " + Newtonsoft.Json.JsonConvert.ToString(Localization.GetString("Label_GatewayCaptcha.Text", Global.FilePaths.LocalSharedResourceFile)) + @";
            ", true);

            // Only set the local resource file to the name of this module
            base.LocalResourceFile = this.ID == null ? base.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : base.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            // Setup localization (because Sales Method and Payment Method web controls are created from database values, the localization has to take place here)
            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, base.LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, base.LocalResourceFile);

            // If CheckoutAnonymousAccountActive is true, users are not required to be logged in to checkout, else, if the user is not authenticated redirect to the login page
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                // An empty setting falls back to the portal's standard login page; otherwise the
                // setting is read as a tab ID with int.Parse.
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // The raw URL is encoded so login can return here. Passing false keeps the
                    // response from ending, and the if/else stops the rest of Page_Load from
                    // running.
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), string.Empty, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                }
            }
            else
            {
                // An empty order has nothing to check out, so only a completed gateway return or a
                // trip back to the cart makes sense.
                if (salesOrderSet.IsEmpty())
                {
                    // If the current sales order is empty on a page load and the return query string contains an expected value, redirect to the confirmation page
                    if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Approved" && salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
                    {
                        // A fresh token is stored per portal and carried in the confirmation URL,
                        // so the redirect is tied to this session.
                        SessionStore.SetValue(Global.SessionKeys.TransactionToken + "_" + PortalId, Guid.NewGuid().ToString());
                        Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true), string.Empty, Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + PortalId)), false);
                    }
                    else
                    {
                        // Hide the container and redirect to the cart
                        HideContainerAndRedirectToCart();
                    }
                }
                else
                {
                    // Handlers added in code last only for one request, so they are attached on
                    // every load, postbacks included, or the address changes would not reach these
                    // methods.
                    BillingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(BillingUserAddressDropDownListControl_SelectedIndexChanged);
                    ShippingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(ShippingUserAddressDropDownListControl_SelectedIndexChanged);

                    // Unlike the block below, this runs on postbacks too.
                    Localization.LocalizeGridView(ref SalesOrderDetailGridView, base.LocalResourceFile);

                    // Layout and method setup run on first load only; on postbacks the controls
                    // keep their state.
                    if (!IsPostBack)
                    {
                        if (Configuration.CheckoutPageViewMode == PageViewMode.Wizard)
                        {
                            // Checkout container initialized to no step 1 view
                            CheckoutPanel.CssClass += " wizardsteptwo";
                        }
                        else
                        {
                            // Checkout container initialized to show all sections
                            CheckoutPanel.CssClass += " classic";
                        }

                        // The gateway sent the buyer back after a refusal: show the error, rebuild
                        // the method lists, and pass false to SetPaymentMethods.
                        if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Declined")
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));

                            if (Configuration.CheckoutPageViewMode == PageViewMode.Wizard)
                            {
                                ClearWizardStepTwoData();
                            }

                            SetSalesOrderMethods();
                            SetPaymentMethods(false);
                        }
                        else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Processing")
                        {
                            // Only a Processing return whose token equals the one in this portal's
                            // session is accepted.
                            if (Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + PortalId))
                            {
                                // The token is cleared at once, so the same return URL is not
                                // accepted twice.
                                SessionStore.SetValue(Global.SessionKeys.TransactionToken + "_" + PortalId, null);

                                if (Configuration.CheckoutPageViewMode == PageViewMode.Wizard)
                                {
                                    ClearWizardStepTwoData();
                                }

                                SetSalesOrderMethods();
                                SetPaymentMethods(true);
                                // After the lists are rebuilt with true, the chosen payment method
                                // is written to the order.
                                UpdateSalesOrderPaymentMethod();
                            }
                            else
                            {
                                // A mismatched token is treated as an invalid transaction rather
                                // than a payment in progress.
                                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));

                                // Unlike the other branches, step-two data is cleared here in both
                                // view modes.
                                ClearWizardStepTwoData();

                                if (Configuration.CheckoutPageViewMode == PageViewMode.Wizard)
                                {
                                    SetSalesOrderMethods();
                                }
                            }
                        }
                        else
                        {
                            // A plain first visit starts with step-two data cleared, and only the
                            // wizard layout preloads the sales methods.
                            ClearWizardStepTwoData();

                            if (Configuration.CheckoutPageViewMode == PageViewMode.Wizard)
                            {
                                SetSalesOrderMethods();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #endregion

        #endregion
        #region Methods

        #region Workflow

        #region UpdateValidationMessages
        /// <summary>
        /// Validates the current order and shows at most one submit button, or none when there are
        /// errors.
        /// </summary>
        void UpdateValidationMessages()
        {
            if (!salesOrderSet.IsEmpty())
            {
                // Get the validation results
                List<ValidationResult> validationResults = salesOrderController.Validate(salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);

                // Display any validation errors
                if (validationResults.Count > 0)
                {
                    // All error messages are joined with line breaks into a single red message.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br />", validationResults.Select(x => x.ErrorMessage).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                    // Both buttons are hidden, so an invalid order cannot be submitted or quoted.
                    PlaceOrderLinkButton.Visible = false;
                    RequestQuoteLinkButton.Visible = false;
                }
                else if (!salesOrderSet.HasQuotedProduct)
                {
                    // An order with no quoted product can be placed directly.
                    PlaceOrderLinkButton.Visible = true;
                    RequestQuoteLinkButton.Visible = false;
                }
                else
                {
                    // Any quoted product turns the order into a quote request instead.
                    PlaceOrderLinkButton.Visible = false;
                    RequestQuoteLinkButton.Visible = true;
                }
            }
        }
        #endregion

        #region UpdateSalesOrderPayments
        /// <summary>
        /// Drops pending session payments once they would exceed the order total.
        /// </summary>
        void UpdateSalesOrderPayments()
        {
            // For example, with 30 already received and session payments of 50 and 40, the total
            // is 120.
            decimal totalPaymentReceived = salesOrderSet.TotalPaymentReceived + salesPayments.Sum(x => x.Amount);

            // With a total of 100, the 120 above exceeds it and the payments are cleared. A sum
            // exactly equal to the total is kept.
            if (totalPaymentReceived > salesOrderSet.TotalAmount)
            {
                // Every session payment is removed, not only the excess.
                salesPayments.Clear();

                // The empty list is written back to the session so later requests see it.
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                // The sales-order and payment methods are then refreshed from the now-empty
                // payment list.
                UpdateSalesOrderSetSalesOrderMethod();
                UpdateSalesOrderPaymentMethod();
            }
        }
        #endregion

        #region CacluateAll
        /// <summary>
        /// Recalculates the order with the session payments, saves it and refreshes the cart
        /// cookie.
        /// </summary>
        void CacluateAll()
        {
            CartController.Instance.CalculateAll(salesOrderSet, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            // Saving comes after the calculation, so the stored order holds the recalculated
            // values.
            salesOrderController.Update(salesOrderSet.SalesOrder);

            // The cookie is refreshed last, after the order has been saved.
            CartController.Instance.UpdateCartCookie(PortalId);
        }
        #endregion

        #endregion
        #endregion
    }
}
