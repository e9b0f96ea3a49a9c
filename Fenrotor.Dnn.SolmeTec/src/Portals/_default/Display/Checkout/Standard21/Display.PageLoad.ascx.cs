/*
 * Runs the checkout control's page load and holds small helpers that work on the same
 * salesOrderSet and salesPayments fields. Page_Load registers the address scripts, points
 * LocalResourceFile at this control's resources and sends anonymous visitors to a login page when
 * anonymous checkout is off. For a non-empty order it wires the address drop-down handlers on
 * every request. On the first request it sets the layout class and reacts to the payment return
 * action in the query string. For an empty order it either forwards a redirect-style payment
 * return to the confirmation tab with a fresh one-time transaction token, or sends the visitor to
 * the cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DotNetNuke.Entities.Controls;
using DotNetNuke.Framework;
using DotNetNuke.Modules.Fenrotor.Dnn.Storefront;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Common;
using Fenrotor.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Methods (4) 
        // Protected Methods (1) 

        /// <summary>
        /// Handles the Load event of the page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The include and the init block are registered on every request, and the control's ID
            // replaces the token in the init script so the client code can find this control's
            // elements.
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), Framework.Global.Javascript.AddressIndex, ResolveUrl(ModulePath + Framework.Global.Javascript.AddressIndexFilename));
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), Framework.Global.ClientScriptBlockKeys.Javascript.StateInitialize, Framework.Global.Javascript.StateInitialize.Replace(Framework.Global.JavascriptTokens.ReplaceableTokenID, ID), true);

            // Must run before the localizing calls below. With no ID the control's file name (for
            // example "Display.ascx") is appended to the resource path; otherwise the ID inside
            // the path is swapped for that file name.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
            Util.LocalizeListControl(this.SalesOrderMethodsRadioButtonList, this.LocalResourceFile);
            Util.LocalizeListControl(this.PaymentMethodRadioButtonList, this.LocalResourceFile);

            // The gate applies only when anonymous checkout is switched off and the request is
            // unauthenticated; authenticated users always pass through.
            if (!Configuration.CheckoutAnonymousAccountActive && !this.Request.IsAuthenticated)
            {
                // With no login setting, DotNetNuke builds the login URL and the encoded raw URL
                // is passed as the return target. Otherwise the setting is parsed as a tab ID
                // (Int32.Parse throws on non-numeric text), localized for this portal, and given a
                // return-URL parameter.
                if(String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // DotNetNuke functions provide the URL
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(this.Request.RawUrl), false), false);
                    // Redirect with endResponse false does not stop the page, so this return is
                    // what keeps the rest of the load from running.
                    return;
                }
                // Otherwise, format and use URL set in configuration.
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), null, new String[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + Fenrotor.Framework.Global.QueryStringTokens.RedirectReturnUrl + HttpUtility.UrlEncode(this.Request.RawUrl) }), false);
                return;
            }

            // Everything below needs order lines; an empty order takes the else branch, which only
            // redirects.
            if (!this.salesOrderSet.IsEmpty())
            {
                // Dynamically attached handlers are not remembered between requests, so they are
                // attached on postbacks too, or the address selection events would not fire.
                this.BillingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(this.BillingUserAddressDropDownListControl_SelectedIndexChanged);
                this.ShippingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(this.ShippingUserAddressDropDownListControl_SelectedIndexChanged);
                Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, this.LocalResourceFile);
                if (!this.IsPostBack)
                {
                    // The class is appended only on the first request. WebControl keeps CssClass
                    // in ViewState, so postbacks keep it without adding it a second time.
                    if (Configuration.CheckoutPageViewMode == (Int32)PageViewMode.Accordion) { this.CheckoutPanel.CssClass += " accordion"; } else { this.CheckoutPanel.CssClass += " tabs"; }
                    // A VPOS return shows the shared "payment declined" message above the checkout
                    // steps.
                    if (this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == Fenrotor.Business.Fenrotor.SolmeTec.Global.PaymentReturnActions.VPOS)
                    {
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_PaymentDeclined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                        if (Configuration.CheckoutPageViewMode == (Int32)PageViewMode.Accordion) { this.ShowAccordionView(); }
                        this.ShowTabView();
                    }
                    else if (this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == Fenrotor.Business.Fenrotor.SolmeTec.Global.PaymentReturnActions.Redirect)
                    {
                        // Check transaction token, and invalidate on a match.
                        if (this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken] != (String)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + this.PortalId))
                        {
                            // The query token does not match the one stored in session for this
                            // portal, so the return is rejected with an "invalid transaction"
                            // message.
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_TransactionInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            this.ShowAccordionView();
                            if (Configuration.CheckoutPageViewMode == (Int32)PageViewMode.Accordion) { this.ShowTabView(); }
                        }
                        else
                        {
                            // Clearing the stored token on a match makes it single-use: replaying
                            // the same return URL then fails the comparison above.
                            SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + this.PortalId, null);
                            if (Configuration.CheckoutPageViewMode == (Int32)PageViewMode.Accordion) { this.ShowAccordionView(); }
                            this.ShowTabView();
                            this.SelectPaymentMethod(true);
                        }
                    }
                    else
                    {
                        this.ShowAccordionView();
                        if (Configuration.CheckoutPageViewMode == (Int32)PageViewMode.Accordion) { this.ShowTabView(); }
                    }
                }
            }
            else
            {
                // This branch is reached with an empty order. The new Guid constructor throws if
                // the SalesOrderGUID parameter is missing or malformed. The order must exist
                // before the visitor is forwarded.
                if (this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction] == Fenrotor.Business.Fenrotor.SolmeTec.Global.PaymentReturnActions.Redirect
                    && this.salesOrderController.GetSalesOrder(new Guid(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID])) != null)
                {
                    // A new token is stored and then read back into the query string, so the
                    // confirmation page can match it against the session.
                    SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + this.PortalId, Guid.NewGuid().ToString());
                    String[] parameters = { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID + Fenrotor.Framework.Global.QueryStringTokens.EqualSign + this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID], Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken + Fenrotor.Framework.Global.QueryStringTokens.EqualSign + SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + this.PortalId) };
                    this.Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Confirmation, true), null, parameters), false);
                    return;
                }
                // Any other visit with an empty order goes back to the cart.
                this.Response.Redirect(Business.Fenrotor.SolmeTec.Global.GetCartLink(), false);
            }
        }

        // Private Methods (3) 

        /// <summary>
        /// Validates the sales order and enables placing the order only when it is valid.
        /// </summary>
        private void ValidateSalesOrder()
        {
            // With an empty order the button state is left as it was.
            if (!this.salesOrderSet.IsEmpty())
            {
                // All error messages are joined with "<br />" into one red message, and ordering
                // is disabled until a later validation returns no results.
                List<ValidationResult> validationResults = this.salesOrderController.Validate(this.salesOrderSet, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                if (validationResults.Count > 0)
                {
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br />", validationResults.Select(r => r.ErrorMessage).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                    this.PlaceOrderLinkButton.Enabled = false;
                    return;
                }
                this.PlaceOrderLinkButton.Enabled = true;
            }
        }

        /// <summary>
        /// Discards the pending payments when they would exceed the order total.
        /// </summary>
        private void RemoveExcessSalesPayments()
        {
            // Pending payments are dropped only when received plus pending exceeds the order
            // total. For example, total 100, received 30 and pending 80 gives 110 > 100, so all
            // pending payments are cleared, not just the excess 10. A sum equal to the total keeps
            // them. The session and both lists are then rebound.
            if (this.salesOrderSet.TotalPaymentReceived + this.salesPayments.Sum(p => p.Amount) > this.salesOrderSet.TotalAmount)
            {
                this.salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                this.BindSalesPayments();
                this.BindPaymentMethods();
            }
        }

        /// <summary>
        /// Recalculates the sales order and saves it.
        /// </summary>
        private void CalculateSalesOrder()
        {
            // Totals are recalculated with the current pending payments before the order is
            // persisted. The cart cookie is refreshed after the save.
            CartController.Instance.CalculateAll(this.salesOrderSet, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
            this.salesOrderController.Update(this.salesOrderSet.SalesOrder);
            CartController.Instance.UpdateCartCookie(this.PortalId);
        }
        #endregion Methods 
    }
}
