/*
 * Serves the checkout page: on every request it registers the page scripts, picks its resource
 * file and localizes the option lists, then routes the visitor. Anonymous visitors are sent to a
 * login page when anonymous checkout is off. An empty or missing cart either goes on to the
 * confirmation page after a confirmed payment return or back to the account tab. Otherwise the
 * address dropdown handlers are wired, and on first load the layout and any payment-return message
 * are set up. The helpers further down all work on the shared salesOrder, salesPayments and
 * salesOrderController, validating, resetting payments or recalculating and saving the order.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using DotNetNuke.Common;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Content.Taxonomy;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Framework;
    using DotNetNuke.Instrumentation;
    using DotNetNuke.Security;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins;
    using Fenrotor.Data.Linq;
    using DotNetNuke.Services.ClientCapability;

    #endregion

    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // ScriptManager registers a script once per page type and key, so repeated calls
            // across the request add it only once.
            ScriptManager.RegisterClientScriptInclude
            (
                Page, Page.GetType(),
                "Display.ExpressCheckout",
                ResolveUrl("Display.ExpressCheckout.js")
            );

            // The inline script uses jQuery's $ and adds the layout classes to both panels once
            // the document is ready.
            ScriptManager.RegisterClientScriptBlock
            (
                Page, Page.GetType(),
                "Display.Checkout.Towards",
                "$(document).ready(function() { $('#Display_CheckoutNavigationPanel').addClass('yui-u first'); $('#Display_CheckoutPanel').addClass('yui-u'); });",
                true
            );

            // With no ID the control's file name is appended, e.g. "App_LocalResources/" becomes
            // "App_LocalResources/Display.ascx". With an ID, every occurrence of the ID in the
            // path is replaced by that file name.
            LocalResourceFile = ID == null ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));

            // Must follow the resource file assignment above, since both lists are localized from
            // that file.
            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, LocalResourceFile);

            // If Checkout Anonymous Account is not active, redirect to Login.
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                // Redirect to the configured login page if exists.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // The encoded raw URL lets login return here. Passing false does not end the
                    // response, so the page lifecycle still runs after this.
                    Response.Redirect
                    (
                        Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false),
                        false
                    );
                }
                else
                {
                    // The setting holds a tab ID, so int.Parse throws if it is not numeric. The
                    // current URL is passed as the return URL.
                    Response.Redirect
                    (
                        Globals.NavigateURL
                        (
                            Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null,
                            new[]
                            {
                                Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl),
                            }
                        ),
                        false
                    );
                }
            }
            else
            {
                if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
                {
                    // Because of the &&, the order is only looked up for a "Confirm" return. new
                    // Guid throws if the SalesOrderGUID parameter is missing or malformed.
                    if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Confirm" && 
                        salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
                    {
                        // new DateTime().Ticks is always 0, so the key is the same on every
                        // request for a portal: the key name, then 0, then the portal ID.
                        SessionStore.SetValue
                        (
                            Global.SessionKeys.TransactionToken +
                            new DateTime().Ticks +
                            PortalId,
                            Guid.NewGuid().ToString()
                        );

                        // The token written just above is read back by the same key and passed on
                        // together with the order GUID.
                        string[] args = 
                        {
                            (Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID]),
                            (Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + new DateTime().Ticks + PortalId)),                            
                        };

                        Response.Redirect
                        (
                            Globals.NavigateURL
                            (
                                Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true),
                                controlKey: null,
                                additionalParameters: args
                            ),
                            false
                        );
                    }
                    else
                    {
                        // Any other empty-cart case leaves the checkout.
                        RedirectToSalesOrderAccountTabID();
                    }
                }
                else
                {
                    // Attached on every request, postbacks included, because handlers added in
                    // code must be wired again each time for their events to fire.
                    BillingUserAddressDropDownListControl.SelectedIndexChanged                  += new EventHandler(BillingUserAddressDropDownListControl_SelectedIndexChanged);
                    ShippingUserAddressDropDownListControl.SelectedIndexChanged                 += new EventHandler(ShippingUserAddressDropDownListControl_SelectedIndexChanged);

                    // Localize the grid view.
                    Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

                    if (!this.IsPostBack)
                    {
                        // Mode 1 is single-page checkout. Each mode appends its own CSS classes,
                        // and only on first load, so they are not appended again on postback.
                        if (Configuration.CheckoutPageViewMode == 1)
                        // Single Page Checkout.
                        {
                            CheckoutPanel.CssClass += " checkoutFields";
                        }
                        else
                        {
                            CheckoutPanel.CssClass += " checkout h-monoColumn";
                        }

                        // After a declined payment the error is shown and the forms are reloaded.
                        // Billing and shipping are loaded only in single-page mode here.
                        if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Decline")
                        {
                            MessagePlaceHolder.Controls.Add
                            (
                                Skin.GetModuleMessageControl
                                (
                                    null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile),
                                    DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError
                                )
                            );

                            if (Configuration.CheckoutPageViewMode == 1) { LoadBillingShipping(); }
                            LoadLocation();
                        }
                        else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "Cancel")
                        {
                            // A cancel return counts only if its token equals the one stored under
                            // the session key from the confirm path.
                            if (Request.QueryString[Global.QueryStringKeys.TransactionToken] == (String)SessionStore.GetValue(Global.SessionKeys.TransactionToken + new DateTime().Ticks + PortalId))
                            {
                                SessionStore.SetValue(Global.QueryStringKeys.TransactionToken + new DateTime().Ticks + PortalId, null);

                                if (Configuration.CheckoutPageViewMode == 1) { LoadBillingShipping(); }
                                LoadLocation();
                                LoadMessages(true);
                            }
                            else
                            {
                                // A token mismatch shows the invalid-transaction error. Billing
                                // and shipping load in both modes, the location only in
                                // single-page mode.
                                MessagePlaceHolder.Controls.Add
                                (
                                    Skin.GetModuleMessageControl
                                    (
                                        null, Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile),
                                        DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError
                                    )
                                );

                                LoadBillingShipping();

                                if (Configuration.CheckoutPageViewMode == 1)
                                // Single Page Checkout.
                                {
                                    LoadLocation();
                                }
                            }


                        }
                        else
                        {
                            // A plain first visit with no payment return.
                            LoadBillingShipping();
                            if (Configuration.CheckoutPageViewMode == 1)
                            // Single Page Checkout.
                            {
                                LoadLocation();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods

        private void LoadDisplay()
        {
            if (salesOrder != null)
            {
                // Any validation error disables placing the order, and all messages are shown
                // together, joined by "<br />".
                List<ValidationResult> validationResults = salesOrderController.Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                if (validationResults.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add
                    (
                        Skin.GetModuleMessageControl
                        (
                            null, string.Join("<br />", validationResults.Select(v => v.ErrorMessage).ToArray()),
                            DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError
                        )
                    );

                    PlaceOrderLinkButton.Enabled = false;
                }
                else
                {
                    PlaceOrderLinkButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Example: 20 already received plus 90 tendered is 110, which is more than a total of 100,
        /// so all payments are cleared. A sum equal to the total keeps them.
        /// </summary>
        private void LoadSalesTotals()
        {
            // Only if the actual total payments received by sales order details exceeds the total amount of sales order
            // we will reset all sales payment accounts.
            if (salesOrder.TotalPaymentReceived + salesPayments.Sum(s => s.AmountTendered) > salesOrder.TotalAmount)
            {
                // Reset sales payment list and set to cart controller session.
                salesPayments.Clear();
                // The cleared list is written back to the session before the payments and totals
                // are rebound from it.
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                LoadSalesPayments();
                LoadSalesOrderTotals();
            }
        }

        /// <summary>
        /// Recalculates the order with the current payments, saves it, then refreshes the cart
        /// cookie. Saving comes after calculating so the stored order holds the new amounts.
        /// </summary>
        private void AllCalculate()
        {
            CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            salesOrderController.Update(salesOrder);

            CartController.Instance.UpdateCartCookie(PortalId);
        }

        #endregion
    }
}
