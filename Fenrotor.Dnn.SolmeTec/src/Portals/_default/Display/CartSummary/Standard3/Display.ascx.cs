/*
 * Shows a summary of the current portal's cart, with its item count, subtotal and links to the
 * cart and checkout pages. Page_Load sets the resource file and the links, and Page_PreRender
 * fills the labels. PreRender comes after ASP.NET has run the postback event handlers, so the
 * labels show the cart as those handlers left it. The count shown is also compared with a count
 * kept in session per portal, which decides whether the cart-modified message appears.
 */
using System.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.CartSummary.Standard3
{
    public partial class Display : StorefrontPortalModuleBase
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {            
            // With no ID, the control's file name is appended to the resource path; otherwise the
            // ID inside the path is replaced by that file name.
            this.LocalResourceFile = 
                this.ID == null ? 
                this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) :
                this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));

            // The link URLs are set only on the first request, because ASP.NET view state keeps
            // them across postbacks.
            if (!IsPostBack)
            {
                ViewCartHyperLink.NavigateUrl
                    = DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Cart, true));
                CheckoutHyperLink.NavigateUrl
                    = DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Checkout, true));
            }
        }

        protected void Page_PreRender(object sender, System.EventArgs e)
        {
            LoadSalesOrder();
        }

        private void LoadSalesOrder()
        {
            var currentSalesOrder = Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesOrderFromCart(PortalId);

            if (currentSalesOrder == null || currentSalesOrder.SalesOrderDetails.Count == 0)
            {
                SalesOrderDetailCountLabel.Text = 
                    DotNetNuke.Services.Localization.Localization.GetString("NoItems.Text", this.LocalResourceFile);
                SubTotalLabel.Text = 
                    Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, 0);
            }
            else
            {
                // Only top-level lines (those with no parent) count. For example, lines with
                // quantities 2 and 3, plus a child line of 1, give "5".
                SalesOrderDetailCountLabel.Text =
                    currentSalesOrder.SalesOrderDetails.Where(c => !c.ParentSalesOrderDetailID.HasValue).Sum(c => c.Quantity).ToString();

                // Mode 2 passes both the pre-tax and the taxed subtotal to the formatter; any
                // other mode passes only the pre-tax amount.
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 
                    ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, currentSalesOrder.SubTotalAmount,
                        currentSalesOrder.SubTotalAmountWithTax) 
                    : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, currentSalesOrder.SubTotalAmount);
            }

            // Both values are compared as label text, so the empty-cart text counts as a value.
            // The message needs a stored value that differs from the current one.
            if (SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastCartTotalQuantity + "."
                + PortalId) != null &&
                (string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastCartTotalQuantity + "." + PortalId) !=
                SalesOrderDetailCountLabel.Text)
            {
                CartModifiedMessageLabel.Visible = true;
            }
            else
            {
                CartModifiedMessageLabel.Visible = false;
            }

            // When a page action is in the query string, the stored count is not updated and keeps
            // its earlier value.
            if (string.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction]))
                SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastCartTotalQuantity + "." + PortalId,
                    SalesOrderDetailCountLabel.Text);
        }
    }
}
