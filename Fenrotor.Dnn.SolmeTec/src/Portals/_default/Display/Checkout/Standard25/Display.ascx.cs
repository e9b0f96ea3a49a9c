/*
 * Runs the checkout page for a storefront module. Page_Load first registers the checkout script
 * and localizes the two radio lists. It then stops anonymous visitors when anonymous checkout is
 * off, and handles an empty cart by hiding the panel or, after an approved payment, forwarding to
 * confirmation with a fresh session token. For a non-empty cart it wires the address handlers and,
 * on first load only, chooses one-page or wizard styling and shows steps based on the payment
 * return action. The helper methods share the salesOrderSet, salesPayments, user and
 * salesOrderController fields to validate the cart, drop payments that overshoot the total, and
 * recalculate and save the order.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    /// <summary>
    /// Storefront checkout module that handles order collection, calculations and payment.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // load the client script depedancies needed for the checkout process
            ScriptManager.RegisterClientScriptInclude(
                this.Page,
                this.Page.GetType(),
                "checkoutjs",
                this.ResolveUrl(CheckoutConstants.file_ViewModel));

            // The final true argument makes ScriptManager wrap the context-variable script in
            // script tags.
            ScriptManager.RegisterClientScriptBlock(
                this.Page,
                this.Page.GetType(),
                "checkoutstrings",
                CheckoutConstants.js_ContextVariables,
                true);

            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, base.LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, base.LocalResourceFile);

            // Unauthenticated visitors are only let through when anonymous checkout accounts are
            // enabled.
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                // An empty login setting falls back to the DNN login page. Otherwise the setting
                // is parsed as a tab ID, so a non-numeric value makes Int32.Parse throw a
                // FormatException.
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // send to login page if one has not been setup but anonymous accounts is not active
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    // The raw URL is encoded into the return URL parameter so the login page can
                    // send the user back to checkout.
                    Response.Redirect(Globals.NavigateURL(
                    Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), base.PortalId),
                    string.Empty, // control key
                    Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                }
                // Both redirects pass endResponse false, which does not end the request, so this
                // return is what stops the rest of Page_Load.
                return;
            }

            // With an empty cart, the order GUID is parsed only when the action is Approved,
            // because && short-circuits. A missing GUID then throws ArgumentNullException and a
            // malformed one throws FormatException.
            if (this.salesOrderSet.IsEmpty())
            {
                // if there wasn't a sales order in the cart check for a return action
                if ((Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == QueryStringValues.Approved)
                    && (this.salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null))
                {
                    // we have an approved sales order so set the token and redirect
                    SessionStore.SetValue(Global.SessionKeys.TransactionToken + base.PortalId.ToString(), System.Guid.NewGuid().ToString());

                    // The new token is stored in session under a key that includes the portal ID.
                    // It is read back into the query string together with the order GUID for the
                    // confirmation tab.
                    Response.Redirect(Globals.NavigateURL(
                        Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.Confirmation, true),
                        string.Empty, // control key
                        Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID],
                        Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + base.PortalId.ToString())), false);

                    return;
                }

                // An empty cart with no approved return just hides the whole checkout UI.
                CheckoutPanel.Visible = false;
                return;
            }

            // wire up event handlers
            BillingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(BillingUserAddressDropDownListControl_SelectedIndexChanged);
            // Event subscriptions are not kept across requests, so they are attached on every
            // load, postbacks included, before control events fire.
            ShippingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(ShippingUserAddressDropDownListControl_SelectedIndexChanged);

            // localize the sales order detail grid view
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailGridView, this.LocalResourceFile);

            // Styling and step selection happen on first load only; postbacks keep the state
            // already rendered.
            if (!IsPostBack)
            {
                // set the wizard panel's css class based on the checkout view mode
                if (Configuration.CheckoutPageViewMode == 1)
                {
                    // The class name is appended directly to any existing CssClass text; no
                    // separator is added here.
                    CheckoutPanel.CssClass += "Checkout-One-Page";
                }
                else
                {
                    CheckoutPanel.CssClass += "Checkout-Wizard";
                }

                // check for payment return action
                if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == QueryStringValues.Declined)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(
                        null,
                        DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile),
                        ModuleMessage.ModuleMessageType.RedError));

                    if (Configuration.CheckoutPageViewMode == 1)
                    {
                        EnableCheckoutSteps();
                    }
                    ShowStepPayment();
                }
                else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == QueryStringValues.Approved)
                {
                    // A matching token is cleared at once, so replaying the same approved URL
                    // later fails this comparison. If both the query token and the session value
                    // are absent, both sides are null and the comparison succeeds.
                    if (Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + base.PortalId.ToString()))
                    {
                        // clear the token
                        SessionStore.SetValue(Global.SessionKeys.TransactionToken + base.PortalId.ToString(), null);

                        if (Configuration.CheckoutPageViewMode == 1)
                        {
                            EnableCheckoutSteps();
                        }
                        ShowStepPayment();
                        // Showing the sales payment panel on top of the payment step is the only
                        // difference from the declined path.
                        ShowSalesPaymentPanel(true);
                    }
                    else
                    {
                        // When the token does not match, the steps are re-enabled. Only one-page
                        // mode also jumps to the payment step.
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(
                            null,
                            DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile),
                            ModuleMessage.ModuleMessageType.RedError));

                        EnableCheckoutSteps();

                        if (Configuration.CheckoutPageViewMode == 1)
                        {
                            ShowStepPayment();
                        }
                    }
                }
                else
                {
                    // A normal first load with no payment return action.
                    EnableCheckoutSteps();

                    if (Configuration.CheckoutPageViewMode == 1)
                    {
                        ShowStepPayment();
                    }
                }
            }
        }

        /// <summary>
        /// The set is validated as a whole. Any result hides both buttons and shows all messages
        /// joined with "&lt;br /&gt;". Otherwise a quoted product shows only Request Quote, and if
        /// there is none, only Place Order shows. An empty set leaves the buttons untouched.
        /// </summary>
        private void CheckCartErrors()
        {
            if (!this.salesOrderSet.IsEmpty())
            {
                // do a final validation check for the entire sales order set
                List<ValidationResult> validationResults = this.salesOrderController.Validate(this.salesOrderSet, this.user, Request.UserHostAddress, base.PortalId, false, false);
                if (validationResults.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(
                        null,
                        String.Join("<br />", validationResults.Select(vr => vr.Message).ToArray()),
                        ModuleMessage.ModuleMessageType.RedError));

                    PlaceOrderLinkButton.Visible = false;
                    RequestQuoteLinkButton.Visible = false;
                }
                else if (!this.salesOrderSet.HasQuotedProduct)
                {
                    PlaceOrderLinkButton.Visible = true;
                    RequestQuoteLinkButton.Visible = false;
                }
                else
                {
                    PlaceOrderLinkButton.Visible = false;
                    RequestQuoteLinkButton.Visible = true;
                }
            }
        }

        private void CheckSalesPayments()
        {
            // This is skipped only on the first load of a payment return, that is, not a postback
            // and a return action present.
            if (IsPostBack || String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PaymentReturnAction]))
            {
                // For example, 50 already received plus pending payments of 30 and 40 gives 120,
                // which is over a total of 100, so every pending payment is dropped. A sum exactly
                // equal to the total is kept.
                if (this.salesOrderSet.TotalPaymentReceived + this.salesPayments.Sum(sp => sp.Amount) > this.salesOrderSet.TotalAmount)
                {
                    // remove the sales payments and refresh the sales order
                    this.salesPayments.Clear();
                    // The emptied list is written back through CartController before the set is
                    // refreshed and the payments are rebound.
                    CartController.Instance.SetSalesPaymentSession(base.PortalId, this.salesPayments);

                    RefreshSalesOrderSet();
                    BindSalesPayments();
                }
            }
        }

        private void RecalculateSalesOrderSet()
        {
            // recalculate the sales order and update the sales order set
            CartController.Instance.CalculateAll(this.salesOrderSet, this.salesPayments, this.user, Request.UserHostAddress, base.PortalId);
            // Update runs after CalculateAll, so whatever the calculation changes on the set is
            // included in what is saved.
            this.salesOrderController.Update(this.salesOrderSet.SalesOrder);

            // The cart cookie is updated last, after the order has been saved.
            CartController.Instance.UpdateCartCookie(base.PortalId);
        }
    }
}
