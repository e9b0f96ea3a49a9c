using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Web.UI;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    /// <summary>
    /// Contains the template code for the checkout module.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        /// <summary>
        /// Handles the Page's Load event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "Util", this.ResolveUrl(ThemePaths.ScriptsUtilFile));
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "RftbUtil", ThemeSupport.EmitClientBackgroundImageHelpers(), true);

            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            Util.LocalizeListControl(SalesOrderMethodsRadioButtonList, this.LocalResourceFile);
            Util.LocalizeListControl(PaymentMethodRadioButtonList, this.LocalResourceFile);

            //if Anonymous accounts are not active, and user is not auth
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {

                //if there is no set login page, use default
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    //redirect to login page
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    //redirect to active login page
                    Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), string.Empty, Global.QueryStringKeys.ReturnUrl + '=' + HttpUtility.UrlEncode(Request.RawUrl)), false);
                }

                return;
            }

            if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
            {
                //payment return
                if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "success" && salesOrderController.GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID])) != null)
                {
                    //set transaction token session
                    SessionStore.SetValue(Global.SessionKeys.TransactionToken + Configuration.InstanceOrdinal + PortalId, Guid.NewGuid().ToString());

                    //redirect to confirmation page with order guid & transaction token querystrings
                    string[] args =
                    {
                        Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID],
                        Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + Configuration.InstanceOrdinal + this.PortalId)
                    };
                    Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true), string.Empty, args), false);
                }
                else
                {
                    //cart is empty
                    Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)), false);
                }
                return;
            }

            BillingUserAddressDropDownListControl.SelectedIndexChanged += BillingUserAddressDropDownListControl_SelectedIndexChanged;
            ShippingUserAddressDropDownListControl.SelectedIndexChanged += ShippingUserAddressDropDownListControl_SelectedIndexChanged;

            //localize grid
            Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            if (!IsPostBack)
            {
                //set default css classes
                if (Configuration.CheckoutPageViewMode == Fenrotor.Business.Fenrotor.SolmeTec.Global.CheckoutMode.OnePage)
                    CheckoutPanel.CssClass += " _op";
                else
                    CheckoutPanel.CssClass += " _mp";

                //if payment decline return action
                if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "decline")
                {
                    (MessagePlaceHolder.Controls).Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                    if (Configuration.CheckoutPageViewMode == Fenrotor.Business.Fenrotor.SolmeTec.Global.CheckoutMode.MultiPage) //payment screen is second panel
                        SetActiveStep(1, 2);
                    else //payment methods section is last part in one page checkout
                        SetActiveStep();
                    BindAll();
                }
                //if payment success return action
                else if (Request.QueryString[Global.QueryStringKeys.PaymentReturnAction] == "success")
                {
                    //check to make sure this isnt a submit by refresh
                    if (Request.QueryString[Global.QueryStringKeys.TransactionToken] == (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + Configuration.InstanceOrdinal + PortalId))
                    {
                        //remove transaction token session
                        SessionStore.SetValue(Global.SessionKeys.TransactionToken + Configuration.InstanceOrdinal + PortalId, null);
                        if (Configuration.CheckoutPageViewMode == Fenrotor.Business.Fenrotor.SolmeTec.Global.CheckoutMode.MultiPage) //payment screen is second panel
                            SetActiveStep(1, 2);
                        else //payment methods section is last part in one page checkout
                            SetActiveStep();
                        BindAll();

                        //send email to user
                        EmailManager.SendByPortal(Global.EmailDefinition.OrderReceipt, PortalId, salesOrder.SalesOrderID, Localization.SystemLocale);

                        //redirect to confirmation page with order guid querystring
                        string[] args =
                        {
                            Global.QueryStringKeys.SalesOrderGUID + "=" + Request.QueryString[Global.QueryStringKeys.SalesOrderGUID]
                        };
                        Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Confirmation, true), string.Empty, args));
                    }
                    else
                    {
                        //calculate everything
                        GetData();
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                        if (Configuration.CheckoutPageViewMode == Fenrotor.Business.Fenrotor.SolmeTec.Global.CheckoutMode.OnePage)
                            SetActiveStep();
                        BindAll();

                    }
                }
                else
                {
                    GetData();
                    if (Configuration.CheckoutPageViewMode == Fenrotor.Business.Fenrotor.SolmeTec.Global.CheckoutMode.OnePage)
                        SetActiveStep();
                    BindAll();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// ensures the payments recorded do not exceed the total value of the order, remove credits as necessary if they do.
        /// </summary>
        void CheckPayments()
        {
            if (salesOrder.TotalPaymentReceived + salesPayments.Sum(s => s.Amount) > salesOrder.TotalAmount)
            {
                salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                SetActiveStep();
                MasterMessageRadAjaxPanelSetFocus();
            }
        }

        /// <summary>
        /// Executes the appropriate business logic to calc the order subtotal, promos, taxes, and
        /// shipping methods and charges.
        /// </summary>
        void CalculateAll()
        {
            CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            salesOrderController.Update(salesOrder);
            CartController.Instance.UpdateCartCookie(PortalId);
        }

        void ValidateForm()
        {
            if (salesOrder != null)
            {
                //validate form to ensure all prerequisite fields have been filled in
                var errors = salesOrderController.Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                if (errors.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("<br/>", errors.Select(e => e.ErrorMessage).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                    PlaceOrderLinkButton.Enabled = false;
                }
                else
                    PlaceOrderLinkButton.Enabled = true;
            }
        }
        #endregion
    }
}
