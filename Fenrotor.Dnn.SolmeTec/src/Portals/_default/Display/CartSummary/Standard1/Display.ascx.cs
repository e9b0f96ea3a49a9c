/*
 * Shows a small cart summary for the current portal: the item count, the subtotal, and links to
 * the cart and checkout pages. Page_Load sets the resource file and, on the first request only,
 * the link URLs. Page_PreRender calls RefreshContent, so the labels are rebuilt from the cart on
 * every request.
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
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.CartSummary.Standard1
{
    public partial class Display:StorefrontPortalModuleBase
    {
        #region Page Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Makes resource lookups use this template's file name rather than the control ID. If
            // there is no ID, the file name is appended; otherwise it replaces the ID inside the
            // existing path.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            // On postbacks the hyperlinks keep their NavigateUrl through view state, so the tab
            // lookups run only on the first request.
            if (!this.IsPostBack)
            {
                this.ViewCartHyperLink.NavigateUrl = Globals.NavigateURL(Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Cart, true));
                this.CheckoutHyperLink.NavigateUrl = Globals.NavigateURL(Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Checkout, true));
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // PreRender runs after postback event handlers, so a cart change made in the same
            // request is already reflected in the labels.
            this.RefreshContent();
        }

        #endregion


        #region Private Methods

        private void RefreshContent()
        {
            // sales order
            var so = Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            // An empty or missing cart shows a count of 0 and a zero amount formatted in the
            // portal's currency. The early return skips the totals below.
            if (so == null || so.SalesOrderDetails.Count == 0)
            {
                this.SalesOrderDetailCountLabel.Text = "0";
                this.SubTotalLabel.Text = Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, 0);
                return;
            }


            // Counts units, not lines, and only top-level lines are included. For example, lines
            // with quantities 2 and 3 plus a child line with quantity 1 give "5".
            this.SalesOrderDetailCountLabel.Text = so.SalesOrderDetails.Where(c => c.ParentSalesOrderDetailID == null).Select(c => c.Quantity).Sum().ToString();
            this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, so.SubTotalAmount, so.SubTotalAmountWithTax) // display prices with tax included 
                : Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, so.SubTotalAmount);
        }

        #endregion
    }
}
