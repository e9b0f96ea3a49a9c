/*
 * Renders the shopping cart from the sales order that CartController returns for the portal, and
 * lets the shopper change quantities, delete lines or go on to checkout. DisplayCartItems flattens
 * the top-level order lines into a DataTable of mostly preformatted HTML strings and binds it to
 * the grid. ValidateCartBeforeCheckout runs the order validator and hides the checkout button when
 * it reports problems. Each event handler first writes changes back through CartController, then
 * rebinds and revalidates so the grid, totals and messages match the stored cart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.WebControls;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard7
{
    /// <summary>
    /// Code-behind for the cart view; page state lives in the cart and session stores, so each
    /// handler reloads the order instead of keeping it in fields.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
        protected System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;
        protected System.Web.UI.WebControls.Panel CartDetailViewPanel;
        protected System.Web.UI.WebControls.Label ViewCartSectionLabel;
        protected System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
        protected System.Web.UI.WebControls.Literal CheckoutDynamicFormResultLiteral;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected System.Web.UI.WebControls.Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected System.Web.UI.WebControls.Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected System.Web.UI.WebControls.Label TotalLabel;
        protected System.Web.UI.WebControls.Label EmptyCartLabel;
        protected System.Web.UI.WebControls.HyperLink ContinueShoppingHyperLink;
        protected DotNetNuke.Web.UI.WebControls.DnnRadButton CheckoutDnnRadButton;
        protected System.Web.UI.WebControls.Label SummaryLabel;

        private void Page_Load(object sender, EventArgs e)
        {
            // The label keeps its text in view state, so it is cleared on every request; messages
            // show again only if a later validation call in this request sets them.
            SummaryLabel.Text = "";

            // With no control ID the script file name is appended to the resource path; otherwise
            // every occurrence of the ID in the path is replaced by that file name, e.g. an ID of
            // Display becomes Display.ascx.
            LocalResourceFile = (ID == null) ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));
            Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            // Binding and validation happen only on the first request; postbacks rebuild the grid
            // through the event handlers below.
            if (!IsPostBack)
            {
                // The two tilde values are sentinels that pick the last product page stored in
                // session; if that session entry is empty the sentinel is not all digits, so
                // control falls through to the default product list page.
                if (Configuration.CartContinueShoppingNavigateUrl == "~ReferringProductDetailPageUrl" && !string.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage);
                }
                else if (Configuration.CartContinueShoppingNavigateUrl == "~ReferringProductListPageUrl" && !string.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
                }
                else if (!string.IsNullOrEmpty(Configuration.CartContinueShoppingNavigateUrl) && Regex.Match(Configuration.CartContinueShoppingNavigateUrl, @"^\d+$").Success)
                {
                    ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.CartContinueShoppingNavigateUrl), PortalId));
                }
                else
                {
                    ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true));
                }

                DisplayCartItems();
                ValidateCartBeforeCheckout();
            }
        }

        /// <summary>
        /// Builds one row per top-level order line and binds the grid even when the cart is empty,
        /// so an empty table clears any earlier rows.
        /// </summary>
        private void DisplayCartItems()
        {
            var dataTable = new System.Data.DataTable();
            dataTable.Columns.Add("SalesOrderDetailID", typeof(int));
            dataTable.Columns.Add("ProductName");
            dataTable.Columns.Add("ProductDetailUrl");
            dataTable.Columns.Add("ProductVariantName");
            dataTable.Columns.Add("Price");
            dataTable.Columns.Add("RecurringInterval");
            dataTable.Columns.Add("Quantity", typeof(double));
            dataTable.Columns.Add("TotalAmount");

            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            // A null order and an order with no lines are treated the same: the empty-cart label
            // shows and the detail panel and checkout button are hidden.
            if (salesOrder != null && salesOrder.SalesOrderDetails.Count != 0)
            {
                CartDetailViewPanel.Visible = true;
                CheckoutDnnRadButton.Visible = true;
                EmptyCartLabel.Visible = false;

                var productController = new ProductController();

                // Only parent lines get rows; child lines are shown inside their parent's row as
                // kit items.
                foreach (SalesOrderDetail item in salesOrder.SalesOrderDetails.Where(c => c.ParentSalesOrderDetailID == null))
                {
                    ProductVariant productVariant = new ProductVariantController().GetProductVariant(item.ProductVariantID);

                    DataRow dataRow = dataTable.NewRow();
                    dataRow["SalesOrderDetailID"] = item.SalesOrderDetailID;
                    
                    Product product = productController.GetProduct(productVariant.ProductID);
                    // Unpublished products get no detail link, so ProductDetailUrl stays DBNull
                    // for that row.
                    if (product.Published)
                    {
                        string[] queryStrings =
                        {
                            Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                            Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                        };
                        // A non-empty ProductDetailUrl is parsed as a tab ID; an empty one falls
                        // back to the localized default product detail tab.
                        dataRow["ProductDetailUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, queryStrings);
                    }

                    // Yields "Product / Variant", or just the product name when the localized
                    // variant name is empty.
                    dataRow["ProductName"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : " / " + ContentLocale.GetValue(productVariant.Name));
                    
                    // The ProductVariantName column carries the line's form answers as HTML rather
                    // than a variant name.
                    if (item.DynamicFormResult != null)
                    {
                        string productDynamicFormResult = "";
                        foreach (var descendant in item.DynamicFormResult.Descendants("Field"))
                        {
                            // The bracketed markers are stripped so only the readable label text
                            // is shown.
                            var label = descendant.Attribute("label").Value
                                .Replace("[option_list]", "")
                                .Replace("[option_list_with_price_modifier]", "")
                                .Replace("[price_modifier]", "")
                                .Replace("[price_modifier_received_only]", "")
                                .Replace("[price_modifier_backordered_only]", "")
                                .Replace("[price_modifier_preparing_for_backorder_only]", "")
                                .Replace("[hidden]", "")
                                .Replace("[required]", "");

                            // Labels and values are HTML-encoded before being wrapped in markup,
                            // since the string is rendered as raw HTML.
                            productDynamicFormResult += "<strong>" + HttpUtility.HtmlEncode(label) + ":</strong> ";

                            foreach (var value in XUtil.GetValues(descendant))
                            {
                                productDynamicFormResult += ", " + HttpUtility.HtmlEncode(value) + "<br />";
                            }
                        }
                        dataRow["ProductVariantName"] = productDynamicFormResult;
                    }

                    // Kit markup is stored in the RecurringInterval column: one div per child line
                    // with its name and part quantity.
                    if (item.SalesOrderDetails.Count > 0)
                    {
                        string productKit = "";
                        foreach (SalesOrderDetail salesOrderDetailKitItem in item.SalesOrderDetails)
                        {
                            productKit += "<div class=\"rvin-kit-item\">" + HttpUtility.HtmlEncode(ContentLocale.GetValue(salesOrderDetailKitItem.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(salesOrderDetailKitItem.ProductVariantName)) ? "" : " / " + ContentLocale.GetValue(salesOrderDetailKitItem.ProductVariantName))) + " &times; ";
                            productKit += HttpUtility.HtmlEncode(salesOrderDetailKitItem.PartQuantity) + "</div>";
                        }
                        dataRow["RecurringInterval"] = productKit;
                    }

                    // Price is a string column, so the recurring-interval paragraph can be
                    // appended to the formatted amount.
                    dataRow["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, item.CombinedPrice);

                    if (productVariant.RecurringInterval > 0)
                    {
                        // An interval of 1 passes an empty string as the count so only the
                        // interval type shows; an interval of 3 passes "3".
                        dataRow["Price"] += string.Format("<p class=\"rvin-recurring-interval\">{0}</p>", string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile)));
                    }

                    dataRow["Quantity"] = item.Quantity;

                    // In the include-tax display mode both the net and the with-tax amounts are
                    // passed to the currency formatter.
                    dataRow["TotalAmount"] = Configuration.GeneralPriceDisplayMode == Global.PriceDisplayModes.AllPricesIncludeTax ? CurrencyController.Instance.FormatCurrency(PortalId, item.CombinedTotalAmount, item.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, item.CombinedTotalAmount);

                    dataTable.Rows.Add(dataRow);
                }

                // Reset before filling so a form result from a previous binding is not left behind
                // when the order has none.
                CheckoutDynamicFormResultLiteral.Text = "";
                if (salesOrder.DynamicFormResult != null)
                {
                    string salesOrderDynamicFormResult = "";
                    foreach (var descendant in salesOrder.DynamicFormResult.Descendants("Field"))
                    {
                        var label = descendant.Attribute("label").Value
                            .Replace("[option_list]", "")
                            .Replace("[option_list_with_price_modifier]", "")
                            .Replace("[price_modifier]", "")
                            .Replace("[price_modifier_received_only]", "")
                            .Replace("[price_modifier_backordered_only]", "")
                            .Replace("[price_modifier_preparing_for_backorder_only]", "")
                            .Replace("[hidden]", "")
                            .Replace("[required]", "");

                        salesOrderDynamicFormResult += "<strong>" + HttpUtility.HtmlEncode(label) + ":</strong> ";

                        foreach (var value in XUtil.GetValues(descendant))
                        {
                            salesOrderDynamicFormResult += ", " + HttpUtility.HtmlEncode(value) + "<br />";
                        }
                    }
                    CheckoutDynamicFormResultLiteral.Text = salesOrderDynamicFormResult;
                }

                // The subtotal follows the same display-mode rule as the line totals; taxes and
                // grand total are always formatted from single amounts.
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == Global.PriceDisplayModes.AllPricesIncludeTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
            }
            else
            {
                EmptyCartLabel.Visible = true;
                CartDetailViewPanel.Visible = false;
                CheckoutDnnRadButton.Visible = false;
            }

            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind();
        }

        /// <summary>
        /// Reloads the order itself so it sees any change made earlier in the request; returns true
        /// when there is no order or the validator returns no results.
        /// </summary>
        private bool ValidateCartBeforeCheckout()
        {
            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            if (salesOrder != null)
            {
                List<ValidationResult> validationResults = new SalesOrderController().Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                if (validationResults.Count > 0)
                {
                    // Every validation message is shown, joined with line breaks, and the checkout
                    // button is hidden so checkout cannot start from this view.
                    SummaryLabel.Text = string.Join("<br />", validationResults.Select(c => c.GetMessage()).ToArray());
                    CheckoutDnnRadButton.Visible = false;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads each data row's quantity box and sends all quantities in one call, keyed by the
        /// line's SalesOrderDetailID from the grid's data keys.
        /// </summary>
        private void UpdateProductFromCart()
        {
            // The session's payments are passed along with the new quantities to the cart update.
            List<SalesPayment> salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            var newQuantityDictionary = new Dictionary<int, int>();
            foreach (GridViewRow row in SalesOrderDetailGridView.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    int salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[row.DataItemIndex].Value;
                    // The numeric box value is converted to an int, so a value of 2.6 is stored as
                    // 3.
                    newQuantityDictionary[salesOrderDetailID] = System.Convert.ToInt32(((RadNumericTextBox)row.FindControl("QuantityRadNumericTextBox")).Value);
                }
            }

            CartController.Instance.UpdateProductFromCart(PortalId, newQuantityDictionary, salesPayments, UserInfo, Request.UserHostAddress);
        }

        /// <summary>
        /// Quantities are saved before validation so the check runs against what the shopper typed,
        /// not the stored cart.
        /// </summary>
        protected void CheckoutDnnRadButton_Click(object sender, EventArgs e)
        {
            UpdateProductFromCart();
            if (!ValidateCartBeforeCheckout()) return;

            // Passing false lets the current request finish instead of ending the response at the
            // redirect.
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// The grid's select command acts as the update-quantities action; validators run first so
        /// invalid quantity input is not saved.
        /// </summary>
        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            Page.Validate();

            if (Page.IsValid)
            {
                UpdateProductFromCart();
                DisplayCartItems();
                ValidateCartBeforeCheckout();
            }
        }

        /// <summary>
        /// The grid is bound to an in-memory table with no data source control, so the built-in
        /// delete is cancelled and the line is removed through the cart instead, then the grid is
        /// rebuilt and revalidated.
        /// </summary>
        protected void SalesOrderDetailGridView_RowDeleting(object sender, System.Web.UI.WebControls.GridViewDeleteEventArgs e)
        {
            e.Cancel = true;
            CartController.Instance.DeleteProductFromCart(PortalId, (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value, UserInfo, Request.UserHostAddress);
            DisplayCartItems();
            ValidateCartBeforeCheckout();
        }
    }
}
