using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.IO;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Separator between <see cref="ValidationResult"/> messages, used to construct a single message.
        /// </summary>
        private const string OrderValidationMessageSeparator = "</p><p>";

        /// <summary>
        /// Script key for regular JavaScript resources.
        /// </summary>
        private const string GeneralScriptKey = "FenrotorGeneral";

        /// <summary>
        /// Script key for the storefront JavaScript script resource.
        /// </summary>
        private const string StorefrontScriptKey = "SolmeTec";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Include additional JavaScript resources.
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), GeneralScriptKey,
                ResolveUrl("~/Resources/Shared/scripts/Fenrotor_General.js"));
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), StorefrontScriptKey,
                "<script type=\"text/javascript\" src=\"" + ResolveUrl("~/Resources/Shared/scripts/SolmeTecScripts.js") + "\"></script>", false);

            // Localize the list controls.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, this.LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, this.LocalResourceFile);

            //  Redirect to the Login URL if anonymous checkout is disabled and if the customer is not logged in.
            if (!Configuration.CheckoutAnonymousAccountActive && !this.Request.IsAuthenticated)
            {
                // It's possible that the site does not have an Anonymous Checkout.aspx page, and the default login page does not support redirect parameters.
                // For these situations, here we redirect to the Navigation Login URL configured by the Admin, if the parameter is present.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(this.Request.RawUrl), false));
                }
                else
                {
                    Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), string.Empty, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl)));
                }
            }
            else // Customer can either be logged in or anonymous.
            {
                if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0) // If the sales order is either not available or empty.
                {
                    if ((Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == Global.ReturnActions.Accept) && (salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null))
                    {
                        SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId, Guid.NewGuid().ToString());
                        Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.Confirmation, true), string.Empty, Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID], Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + PortalId)));
                    }

                    // Render displays only.
                    this.RenderDisplays();
                }
                else // The sales order carrying the sales order details is available.
                {
                    // Connect event handlers.
                    BillingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(BillingUserAddressDropDownListControl_SelectedIndexChanged);
                    ShippingUserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(ShippingUserAddressDropDownListControl_SelectedIndexChanged);

                    // Localize the grid view.
                    DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailGridView, this.LocalResourceFile);

                    // If this is not a postback.
                    if (!this.IsPostBack)
                    {
                        if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == Global.ReturnActions.Cancel)
                        {
                            MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                            this.ConfigureOrderSummarySection();
                        }
                        else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == Global.ReturnActions.Accept)   //  Was paypal accepted?
                        {
                            if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.TransactionToken]) && Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + this.PortalId))
                            {
                                SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId, null);
                                ConfigureOrderSummarySection();
                                ValidateOrderCatchPayPal(true);
                            }
                            else
                            {
                                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                                RenderDisplays();
                            }
                        }
                        else
                        {
                            RenderDisplays();
                        }
                    }
                }
            }
        }

        #region Helper Methods

        #region PlaceOrder
        /// <summary>
        /// Validates an order and enables the place order button only when there are no validation results.
        /// </summary>
        private void ValidateOrder()
        {
            // If the sales order is present.
            if (this.salesOrder != null)
            {
                // Validate the order.
                List<ValidationResult> shippingValidationResults = this.salesOrderController.Validate(this.salesOrder, this.UserInfo, Request.UserHostAddress, this.PortalId);

                // If there are validation results.
                if (shippingValidationResults.Count > 0)
                {
                    // Add and display the results.
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, string.Join(OrderValidationMessageSeparator, shippingValidationResults.Select(x => x.ResultMessage).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                    // Disable the order.
                    this.PlaceOrderLinkButton.Enabled = false;
                }
                else // There are no validation errors.
                {
                    // Enable the order.
                    this.PlaceOrderLinkButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Recalculates all items of the sales order, updates it, and then refreshes the cookie.
        /// </summary>
        private void RecalculateSalesOrderUpdateUIAndCookie()
        {
            // Recalculate all items.
            CartController.Instance.CalculateAll(this.salesOrder, this.salesPayments, this.UserInfo, Request.UserHostAddress, this.PortalId);

            // Update the sales order.
            this.salesOrderController.Update(this.salesOrder);

            // Refresh the cookie.
            CartController.Instance.UpdateCartCookie(this.PortalId);
        }
        #endregion
        #endregion
    }
}
