/*
 * Shows a cart summary for the current portal: the item count, the subtotal, and links to the cart
 * and checkout pages. It also shows a notice when the count differs from the one remembered in
 * session. Page_Load sets the resource file and, on the first request only, the link URLs.
 * Page_PreRender calls RefreshContent every request. RefreshContent fills the labels first, then
 * compares the count text with the session value, then may store the new count.
 */
using System;
using System.Linq;
using System.IO;

using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.CartSummary.Standard2
{
    public partial class Display:StorefrontPortalModuleBase
    {
        #region Page Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Makes resource lookups use this template's file name: it is appended when there is
            // no ID, or it replaces the ID in the path.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            // Link URLs survive postbacks in view state, so they are computed only on the first
            // request.
            if (!this.IsPostBack)
            {
                this.ViewCartHyperLink.NavigateUrl = Globals.NavigateURL(Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Cart, true));
                this.CheckoutHyperLink.NavigateUrl = Globals.NavigateURL(Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Checkout, true));
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Running at PreRender, after event handlers, lets the count and the change notice see
            // cart edits from this same request.
            this.RefreshContent();
        }

        #endregion


        #region Private Methods

        private void RefreshContent()
        {
            // sales order
            var so = Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesOrderFromCart(this.PortalId);

            // A missing or empty cart still falls through to the session check below, with the
            // count text "0".
            if (so == null || so.SalesOrderDetails.Count == 0)
            {
                this.SalesOrderDetailCountLabel.Text = "0";
                this.SubTotalLabel.Text = Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, 0);
            }
            else
            {
                // Sums quantities of top-level lines only. For example, quantities 2 and 3 plus a
                // child line of 1 give "5".
                this.SalesOrderDetailCountLabel.Text = so.SalesOrderDetails.Where(c => c.ParentSalesOrderDetailID == null).Select(c => c.Quantity).Sum().ToString();
                this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, so.SubTotalAmount, so.SubTotalAmountWithTax) // display prices with tax included 
                    : Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, so.SubTotalAmount);
            }


            // The session key carries the portal ID, so each portal keeps its own last count. The
            // values compared are label strings. For example, a stored "3" against a current "5"
            // shows the notice. When nothing is stored yet, such as on the first visit, the notice
            // stays hidden.
            if (SessionStore.GetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.LastCartTotalQuantity + "_" + this.PortalId) != null &&
                (string)SessionStore.GetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.LastCartTotalQuantity + "_" + this.PortalId) != this.SalesOrderDetailCountLabel.Text)
            {
                this.CartModifiedMessagePanel.Visible = true;
            }
            else
            {
                this.CartModifiedMessagePanel.Visible = false;
            }

            // The count is remembered only when the query string carries no page action value.
            // With an action present, the stored count stays as it was, so the next request still
            // compares against the earlier value.
            if (string.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction]))
            {
                SessionStore.SetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.LastCartTotalQuantity + "_" + this.PortalId, this.SalesOrderDetailCountLabel.Text);
            }
        }

        #endregion
    }
}
