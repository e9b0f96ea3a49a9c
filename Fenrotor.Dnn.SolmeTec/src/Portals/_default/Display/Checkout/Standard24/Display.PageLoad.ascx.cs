/*
 * Runs the checkout page's load step. It registers the client scripts and stylesheet the checkout
 * UI needs. When anonymous checkout is off, it sends visitors who are not signed in to a login
 * page. Otherwise it decides what to show from the cart state and the payment-return query string:
 * an empty order set either forwards a returning paid order to the confirmation page or shows a
 * warning, while a filled one wires the address drop-downs and, on first load, sets the layout
 * class, initializes the addresses and fills the form. Revalidate, RecalculatePayments and
 * Recalculate all work on the shared salesOrderSet, salesPayments and user fields: they choose
 * which order button is visible, drop payments that would overpay, and save recalculated totals
 * and the cart cookie.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.EventQueue;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Collections.Generic;
    using Fenrotor.Data.Linq;
    using Fenrotor.Dnn.SolmeTec;
    using Fenrotor.Shipping;
    using Fenrotor.Web.UI.WebUserControls.Dnn;

    /// <summary>
    /// SolmeTec Checkout Module
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Handles the Page_Load event.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The EventArgs instance</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Each include is registered under the page type with a fixed key, so it is emitted
            // only once per page even if the module renders more than once.
            this.Page.ClientScript.RegisterClientScriptInclude(this.Page.GetType(), DnnUiProviderName, this.ResolveUrl(@"~/DesktopModules/SolmeTec/UI/WebControls/Dnn/DnnUiProvider.js"));
            // Loading the close image into a browser Image object caches it before the first
            // notification appears; the true argument makes ASP.NET wrap the snippet in script
            // tags.
            this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "NotificationCloseIcon", "new Image().src = '" + this.ResolveUrl(@"~/DesktopModules/SolmeTec/Scripts/jquery.growl/close.gif") + "';", true);
            this.Page.ClientScript.RegisterClientScriptInclude(this.Page.GetType(), "JqueryGrowl", this.ResolveUrl(@"~/DesktopModules/SolmeTec/Scripts/jquery.growl/jquery.growl.js"));
            // ClientScript only handles scripts, so the stylesheet is added as a link control in
            // the page head. Page.Header is null unless the page has a runat=server head.
            var growlStyle = new HtmlLink { Href = this.ResolveUrl(@"~/DesktopModules/SolmeTec/Scripts/jquery.growl/jquery.growl.css") };
            growlStyle.Attributes["rel"] = "stylesheet";
            growlStyle.Attributes["type"] = "text/css";
            this.Page.Header.Controls.Add(growlStyle);
            // Includes are emitted in registration order, so the observable dictionary and
            // autogrid scripts load before Checkout.js.
            this.Page.ClientScript.RegisterClientScriptInclude(this.Page.GetType(), "FaUiObservableDictionary", this.ResolveUrl(@"~/DesktopModules/SolmeTec/Portals/_default/Display/Checkout/Standard24/fa.ui.observabledictionary.js"));
            this.Page.ClientScript.RegisterClientScriptInclude(this.Page.GetType(), "FaUiAutogrid", this.ResolveUrl(@"~/DesktopModules/SolmeTec/Portals/_default/Display/Checkout/Standard24/fa.ui.autogrid.js"));
            this.Page.ClientScript.RegisterClientScriptInclude(this.Page.GetType(), "Checkout.js", this.ResolveUrl(@"~/DesktopModules/SolmeTec/Portals/_default/Display/Checkout/Standard24/Checkout.js"));
            // Passes false for addScriptTags because the string already carries its own script
            // element. The jQuery ready handler creates window.checkout only once the DOM and the
            // includes above are available.
            this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "inline", @"<script type=""text/javascript""> $(function(){ window.checkout = new Checkout(); }); </script>", false);
            // Runs on every request, postbacks included, so the item texts stay translated
            // whichever branch below runs.
            Util.LocalizeListControl(this.SalesOrderMethodsRadioButtonList, this.LocalResourceFile);
            Util.LocalizeListControl(this.PaymentMethodRadioButtonList, this.LocalResourceFile);

            // With anonymous checkout switched off and no signed-in user, the visitor must log in
            // first and is sent back here through the encoded raw URL.
            if (!Configuration.CheckoutAnonymousAccountActive && !this.Request.IsAuthenticated)
            {
                // An empty setting falls back to the portal's standard login URL.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // Passing false for endResponse lets the page lifecycle go on instead of
                    // throwing ThreadAbortException; the rest of this method is in the else
                    // branch, so none of it runs.
                    this.Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(this.Request.RawUrl), false), false);
                }
                else
                {
                    // The setting is parsed as a tab ID, so a non-numeric value makes int.Parse
                    // throw. The tab is localized for the portal, and the return address goes in
                    // the ReturnUrl query key.
                    this.Response.Redirect(
                        Globals.NavigateURL(
                            Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), 
                            null, 
                            new[] { Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl) }), 
                        false);
                }
            }
            else 
            {
                // Every path below depends on this check. In the recovery check, the order GUID is
                // parsed only when the action is accept, and a missing or malformed value makes
                // the Guid constructor throw.
                if (this.salesOrderSet.IsEmpty())
                {
                    // This scenario is for when a payment provider redirects the customer
                    // back to the checkout page when returning from the payment processing and the session
                    // has been lost.  Subsequently, we need to try to load the salesOrderSet from the query string
                    // and redirect back to the confirmation page.  This may happen because the support URLs (supplied
                    // by the payment provider requires the remote URLs to be https if using a session cookie.
                    if (this.Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "accept"
                        && this.salesOrderController.GetSalesOrder(new Guid(this.Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
                    {
                        // A fresh token is stored in session for this portal and repeated in the
                        // confirmation query string, so the next request carries the same value
                        // that session now holds.
                        SessionStore.SetValue(Global.SessionKeys.TransactionToken + this.PortalId, Guid.NewGuid().ToString());
                        var queryStrings = new[] { Global.QueryStringKeys.SalesOrderGUID + "=" + this.Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + this.PortalId) };
                        this.Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.Confirmation), null, queryStrings), false);
                    }
                    else
                    {
                        // There is neither a cart nor a recoverable paid order, so only a warning
                        // is shown and no checkout controls are initialized.
                        this.DisplayMessage(ModuleMessage.ModuleMessageType.YellowWarning, "sales_order_set_empty");
                    }
                }
                else
                {
                    // Handlers are attached on every request because event wiring is not kept in
                    // view state; without this, drop-down changes raised on a postback would not
                    // reach their handlers.
                    this.BillingUserAddressDropDownListControl.SelectedIndexChanged += new System.EventHandler(this.BillingUserAddressDropDownListControl_SelectedIndexChanged);
                    this.ShippingUserAddressDropDownListControl.SelectedIndexChanged += new System.EventHandler(this.ShippingUserAddressDropDownListControl_SelectedIndexChanged);

                    // The grid field is passed by ref because the localization helper takes it by
                    // reference.
                    Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, this.LocalResourceFile);
                    // Layout and address setup happen only on the first load; on postbacks the
                    // controls keep their state through view state.
                    if (!this.IsPostBack)
                    {
                        // View mode 1 selects the single-page class and any other value the
                        // multi-page class. The class is appended, so classes set in markup stay.
                        if (Configuration.CheckoutPageViewMode == 1)
                        {
                            this.CheckoutPanel.CssClass += " single-page";
                        }
                        else
                        {
                            this.CheckoutPanel.CssClass += " multi-page";
                        }

                        // After a decline the error is shown and the form is refilled so the
                        // customer can change payment details; billing is initialized only in
                        // single-page mode.
                        if (this.Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "decline")
                        {
                            this.MessagePlaceHolder.Controls.Add(
                                Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));

                            if (Configuration.CheckoutPageViewMode == 1)
                            {
                                this.InitializeBillingAddress();                                
                            }
                            
                            this.InitializeShippingAddress();

                            this.Fill();
                        }
                        else if (this.Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "accept")
                        {
                            // The token in the query string must equal the one held in session for
                            // this portal. It is cleared at once, so the same return URL cannot
                            // pass this check a second time.
                            if (this.Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + this.PortalId))
                            {
                                SessionStore.SetValue(Global.SessionKeys.TransactionToken + this.PortalId, null);
                                if (Configuration.CheckoutPageViewMode == 1)
                                {
                                    this.InitializeBillingAddress();
                                }

                                this.InitializeShippingAddress();

                                this.Fill();
                                // Revalidate runs after Fill, so button visibility reflects the
                                // reloaded order.
                                this.Revalidate();
                            }
                            else
                            {
                                // On a token mismatch the error is shown and the addresses are
                                // initialized, but Fill and Revalidate are skipped.
                                this.MessagePlaceHolder.Controls.Add(
                                    Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));

                                this.InitializeShippingAddress();
                                if (Configuration.CheckoutPageViewMode == 1)
                                {
                                    this.InitializeBillingAddress();
                                }
                            }
                        }
                        else
                        {
                            // A plain first visit. Here shipping is initialized before billing,
                            // the reverse of the decline and accept branches.
                            this.InitializeShippingAddress();
                            if (Configuration.CheckoutPageViewMode == 1)
                            {
                                this.InitializeBillingAddress();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows at most one action button: none if any validation rule fails, Request Quote when
        /// the set holds a quoted product, and Place Order otherwise. On an empty set it does
        /// nothing and leaves button visibility as it was.
        /// </summary>
        private void Revalidate()
        {
            if (!this.salesOrderSet.IsEmpty())
            {
                var validationResults = this.salesOrderController.Validate(this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId, false, false);
                if (validationResults.Count > 0)
                {
                    // All validation messages are joined with commas into one red error; for
                    // example, two failures A and B show as "A,B".
                    this.MessagePlaceHolder.Controls.Add(
                        Skin.GetModuleMessageControl(null, string.Join(",", validationResults.Select(vr => vr.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                    this.PlaceOrderLinkButton.Visible = false;
                    this.RequestQuoteLinkButton.Visible = false;
                }
                else
                {
                    if (!this.salesOrderSet.HasQuotedProduct)
                    {
                        this.PlaceOrderLinkButton.Visible = true;
                        this.RequestQuoteLinkButton.Visible = false;
                    }
                    else
                    {
                        this.PlaceOrderLinkButton.Visible = false;
                        this.RequestQuoteLinkButton.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Drops every pending sales payment when those payments plus what was already received
        /// would exceed the order total. For example, 30 received plus 80 pending against a total
        /// of 100 clears the 80. The emptied list is written back to session and the payment
        /// controls are rebuilt.
        /// </summary>
        private void RecalculatePayments()
        {
            // On the first load of a payment-return request nothing is recalculated, so the
            // payments left by the gateway round trip stay intact.
            if ((!this.IsPostBack) && (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PaymentReturnAction])))
            {
                return;
            }

            // A sum equal to the total is allowed; only a strict overpayment clears the list.
            if ((this.salesOrderSet.TotalPaymentReceived + this.salesPayments.Sum(sp => sp.Amount)) > this.salesOrderSet.TotalAmount)
            {
                this.salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                this.InitializeSalesPaymentDueControl();
                this.InitializeCreditCardControl();
            }
        }

        /// <summary>
        /// The steps run in order: totals are computed over the order and its payments, then the
        /// order header is saved, then the cart cookie is updated.
        /// </summary>
        private void Recalculate()
        {
            CartController.Instance.CalculateAll(this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
            this.salesOrderController.Update(this.salesOrderSet.SalesOrder);
            CartController.Instance.UpdateCartCookie(this.PortalId);
        }
    }
}
