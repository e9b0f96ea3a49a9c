/*
 * A DotNetNuke cart page that recalculates the visitor's cart order, shows its lines and totals in
 * a grid and decides whether checkout may proceed. Each path runs the same three steps in order:
 * UpdateSalesOrderInSession copies quantities from the grid rows, recomputes linked "buy x get y"
 * quantities, recalculates and saves the order. BuildCartDetailGridView then turns the top-level
 * order lines into a DataTable and rebinds the grid. CanCheckOut validates the order, showing
 * messages and hiding the checkout button on failure. The update step must run before the rebind,
 * because it reads the rows that are bound at that moment.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Data.Dnn;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard6
{
    /// <summary>
    /// Represents the DNN display for cart.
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
        protected System.Web.UI.WebControls.Label CheckoutDynamicFormResultLabel;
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

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Page_Load(object sender, EventArgs e)
        {
            // Label text survives postbacks through view state, so it is cleared on every request;
            // otherwise messages from an earlier validation would stay on screen after the problem
            // is fixed.
            SummaryLabel.Text = "";

            // Points the resource path at this control's file name instead of its ID. When ID is
            // null the file name is appended; otherwise the ID part of the path is replaced by it.
            // This must run before the grid headers are localized on the next line.
            LocalResourceFile = (ID == null) ? LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));
            Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, LocalResourceFile);

            // The continue-shopping link and the first build run only on the initial request. On
            // postbacks the event handlers below rebuild the cart themselves.
            if (!this.IsPostBack)
            {
                // The setting holds one of two fixed phrases, a digits-only tab ID, or anything
                // else. A phrase only applies when the session holds a non-empty URL for it;
                // otherwise control falls through to the later branches.
                if (Configuration.CartContinueShoppingNavigateUrl == "Last Viewed Product Detail Page" && !string.IsNullOrEmpty((string)SessionStore.GetValue(SessionKeys.LastViewedProductDetailPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(SessionKeys.LastViewedProductDetailPage);
                }
                else if (Configuration.CartContinueShoppingNavigateUrl == "Last Viewed Product List Page" && !string.IsNullOrEmpty((string)SessionStore.GetValue(SessionKeys.LastViewedProductListPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(SessionKeys.LastViewedProductListPage);
                }
                else if (!string.IsNullOrEmpty(Configuration.CartContinueShoppingNavigateUrl) && Regex.Match(Configuration.CartContinueShoppingNavigateUrl, @"^[0-9]*$").Success)
                {
                    ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.CartContinueShoppingNavigateUrl), this.PortalId));
                }
                else
                {
                    // no exiting continue shopping URL
                    ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.ProductList, true));
                }

                // On first load the grid has no rows yet, so this only recomputes linked
                // quantities and totals from the stored order before the grid is built.
                this.UpdateSalesOrderInSession();
                this.BuildCartDetailGridView();
                this.CanCheckOut();
            }
        }

        /// <summary>
        /// Builds the cart (cart detail grid view).
        /// </summary>
        private void BuildCartDetailGridView()
        {
            // SalesOrderDetailID is typed int and Quantity double; the remaining columns hold
            // preformatted strings for display.
            var dataTable = new System.Data.DataTable();
            dataTable.Columns.Add("SalesOrderDetailID", typeof(int));
            dataTable.Columns.Add("ProductUrl");
            dataTable.Columns.Add("ProductName");
            dataTable.Columns.Add("DynamicFormResults");
            dataTable.Columns.Add("UnitPrice");
            dataTable.Columns.Add("Quantity", typeof(double));
            dataTable.Columns.Add("TotalPrice");

            var salesOrder = CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            // With no order or no lines, the empty message is shown and the panel and checkout
            // button are hidden. An empty table is still bound at the end, which clears any stale
            // rows.
            if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
            {
                EmptyCartLabel.Visible = true;
                CartDetailViewPanel.Visible = false;
                CheckoutDnnRadButton.Visible = false;
            }
            else
            {
                EmptyCartLabel.Visible = false;
                CartDetailViewPanel.Visible = true;
                CheckoutDnnRadButton.Visible = true;
                ProductController productController = new ProductController();

                // Only lines without a parent get their own grid row; child lines are left out of
                // the listing.
                foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails.Where(c => c.ParentSalesOrderDetailID == null))
                {
                    var pv = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                    DataRow dataRow = dataTable.NewRow();
                    dataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                    var product = productController.GetProduct(pv.ProductID);
                    // A link is built only for published products. For unpublished ones ProductUrl
                    // stays DBNull and the grid receives no URL.
                    if (product.Published)
                    {
                        // Each query value combines the ID with the URL name, or with the product
                        // name when the URL name is empty, and is URL-encoded.
                        var queryParameters = new[]
                        {
                            QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())),
                            QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(pv.ProductVariantID.ToString(), pv.GetLocalizedUrlNameOrDefault()))
                        };
                        dataRow["ProductUrl"] = DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.ProductDetail, true), "", queryParameters);
                    }
                    // The variant name is appended after a comma when present, e.g. "Shirt,
                    // Large"; otherwise only the product name is shown.
                    dataRow["ProductName"] = pv.Product.Name.GetValue() + (string.IsNullOrEmpty(pv.Name.GetValue()) ? "" : ", " + pv.Name.GetValue());

                    // Show dynamic form in cart detail
                    if (salesOrderDetail.DynamicFormResult != null)
                    {
                        // Every FormItem must carry an HtmlName attribute, because its Value is
                        // read directly from the result of Attribute.
                        var dynamicFormResultElements = salesOrderDetail.DynamicFormResult.Descendants("FormItem").Select(c => new { Attribute = c.Attribute("HtmlName").Value, Value = c.Value }).ToList();
                        string dynamicFormResult = "";
                        foreach (var dynamicFormResultElement in dynamicFormResultElements)
                        {
                            if (dynamicFormResult != "")
                            {
                                dynamicFormResult += ", ";
                            }

                            // Control-type words are stripped from the HTML name to leave a
                            // readable label. For example, "FormDropDownListColor" becomes
                            // "DropDownListColor" and then "Color".
                            var name = dynamicFormResultElement.Attribute.Replace("Form", "").Replace("CheckBox", "").Replace("RadioButton", "").Replace("RadioButtonList", "").Replace("DropDownList", "").Replace("List", "").Replace("Email", "").Replace("Text", "");

                            dynamicFormResult += name;

                            dynamicFormResult += ": ";
                            // Long answers are cut so the cell stays short. A 45-character value
                            // shows its first 30 characters followed by "...".
                            if (dynamicFormResultElement.Value.Length > 30)
                            {
                                dynamicFormResult += dynamicFormResultElement.Value.Substring(0, 30) + "...";
                            }
                            else
                            {
                                dynamicFormResult += dynamicFormResultElement.Value;
                            }
                        }

                        // The final text reads like "Color: Red, Size: XL", with ", " inserted
                        // only between entries.
                        dataRow["DynamicFormResults"] = dynamicFormResult;
                    }

                    dataRow["UnitPrice"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

                    if (pv.RecurringInterval > 0)
                    {
                        // Appends a localized recurrence suffix. For an interval of 1, an empty
                        // string replaces the number so only the interval type name shows; for 3,
                        // the number 3 is passed with the type name.
                        dataRow["UnitPrice"] += string.Format(Localization.GetString(LocalizedStrings.Format_RecurringInterval, FilePaths.LocalSharedResourceFile), pv.RecurringInterval == 1 ? "" : (object)pv.RecurringInterval, Localization.GetString(pv.RecurringIntervalType.ToString(), FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    dataRow["Quantity"] = salesOrderDetail.Quantity;
                    // In tax-inclusive mode the formatter gets both the net and the with-tax
                    // amount; in any other mode it gets only the net amount.
                    dataRow["TotalPrice"] = Configuration.GeneralPriceDisplayMode == Fenrotor.Business.Fenrotor.SolmeTec.PriceDisplayMode.TaxInclusive ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);

                    dataTable.Rows.Add(dataRow);
                }

                // Show dynamic form in cart detail
                CheckoutDynamicFormResultLabel.Text = "";
                // Order-level form answers use the same name and truncation rules as the
                // line-level ones, but the joined text is HTML-encoded before it goes into the
                // label.
                if (salesOrder.DynamicFormResult != null)
                {
                    var dynamicFormResultElements = salesOrder.DynamicFormResult.Descendants("FormItem").Select(c => new { Attribute = c.Attribute("HtmlName").Value, Value = c.Value }).ToList();
                    string dynamicFormResult = "";
                    foreach (var dynamicFormResultElement in dynamicFormResultElements)
                    {
                        if (dynamicFormResult != "")
                        {
                            dynamicFormResult += ", ";
                        }

                        var name = dynamicFormResultElement.Attribute.Replace("Form", "").Replace("CheckBox", "").Replace("RadioButton", "").Replace("RadioButtonList", "").Replace("DropDownList", "").Replace("List", "").Replace("Email", "").Replace("Text", "");

                        dynamicFormResult += name;

                        dynamicFormResult += ": ";
                        if (dynamicFormResultElement.Value.Length > 30)
                        {
                            dynamicFormResult += dynamicFormResultElement.Value.Substring(0, 30) + "...";
                        }
                        else
                        {
                            dynamicFormResult += dynamicFormResultElement.Value;
                        }
                    }

                    CheckoutDynamicFormResultLabel.Text = Server.HtmlEncode(dynamicFormResult);
                }

                // Only the subtotal follows the price display mode; taxes and total are always
                // formatted from their single amounts.
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.TaxInclusive ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
            }

            // Binding happens on every path, including an empty cart, so the grid always matches
            // the order that was just loaded.
            this.SalesOrderDetailGridView.DataSource = dataTable;
            this.SalesOrderDetailGridView.DataBind();
        }

        /// <summary>
        /// Determines whether this instance can CheckOut the sales order in the cart.
        /// </summary>
        private bool CanCheckOut()
        {
            // A missing cart counts as checkout-ready and returns true. When Validate returns any
            // results, their messages are joined with double line breaks, the checkout button is
            // hidden and false is returned. Only the checkout click acts on the return value.
            var salesOrder = CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            if (salesOrder != null)
            {
                SalesOrderController salesOrderController = new SalesOrderController();
                var validationResults = salesOrderController.Validate(salesOrder, this.UserInfo, Request.UserHostAddress, PortalId);
                if (validationResults.Count > 0)
                {
                    SummaryLabel.Text = string.Join("<br /><br />", validationResults.Select(c => c.GetMessage()).ToArray());
                    CheckoutDnnRadButton.Visible = false;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the sales order in session.
        /// </summary>
        private void UpdateSalesOrderInSession()
        {
            ProductVariantController productVariantController = new ProductVariantController();
            ProductController productController = new ProductController();
            SalesPromotionController salesPromotionController = new SalesPromotionController();
            SalesOrderDetailController salesOrderDetailController = new SalesOrderDetailController();
            var salesOrder = CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            if (salesOrder != null)
            {
                var salesPayments = CartController.Instance.GetSalesPaymentsFromSession(this.PortalId);

                // Reads the quantities posted in the currently bound rows, before any rebind. Rows
                // whose detail ID no longer matches a line in the order, such as one just deleted,
                // are skipped.
                foreach (GridViewRow dataGridItem in this.SalesOrderDetailGridView.Rows)
                {
                    if (dataGridItem.RowType == DataControlRowType.DataRow)
                    {
                        var salesOrderDetailID = (int)this.SalesOrderDetailGridView.DataKeys[dataGridItem.DataItemIndex].Value;
                        var quantity = System.Convert.ToInt32(((DnnNumericTextBox)dataGridItem.FindControl("QuantityDnnNumericTextBox")).Value);
                        var sod = salesOrder.SalesOrderDetails.Where(od => od.SalesOrderDetailID == salesOrderDetailID).FirstOrDefault();
                        if (sod != null)
                        {
                            sod.Quantity = quantity;
                        }
                    }
                }

                #region Update quantity of cross sell items
                // Buy x get y: a line whose variant is required by other variants gets a quantity
                // derived from those triggers, overwriting whatever the user entered for it.
                var requiredProductController = new RequiredProductController();
                var requiredProducts = requiredProductController.GetRequiredProductsByProductVariants(salesOrder.SalesOrderDetails.Select(c => c.ProductVariantID).ToList());
                // Groups lines by variant, so several lines of the same variant are summed. A
                // variant missing from the cart yields an empty group, which DefaultIfEmpty turns
                // into 0.
                var productDictionary = salesOrder.SalesOrderDetails.ToLookup(c => c.ProductVariantID);

                foreach (var sod in salesOrder.SalesOrderDetails)
                {
                    // Buy x Get y
                    if (requiredProducts.Any(c => c.RequiredProductVariantID == sod.ProductVariantID))
                    {
                        var newQuantity = 0;
                        foreach (var rp in requiredProducts.Where(c => c.RequiredProductVariantID == sod.ProductVariantID))
                        {
                            // A rule quantity of 0 adds exactly one item. Any other value
                            // multiplies the trigger's cart quantity, so buying 3 of A under a
                            // rule of 2 adds 6; with one more zero-quantity rule the total is 7.
                            if (rp.Quantity == 0)
                            {
                                newQuantity++;
                            }
                            else
                            {
                                newQuantity += productDictionary[rp.ProductVariantID].Select(c => c.Quantity).DefaultIfEmpty(0).Sum() * rp.Quantity;
                            }
                        }

                        sod.Quantity = newQuantity;

                        // check min quantity
                        if (sod.ProductVariant.MinOrderQuantity != null && sod.Quantity < sod.ProductVariant.MinOrderQuantity)
                        {
                            sod.Quantity = sod.ProductVariant.MinOrderQuantity.Value;
                        }
                    }
                }
                #endregion

                // The shipping method is cleared before recalculation, so an order that needs no
                // shipping does not keep a shipping choice in its totals.
                if (!salesOrder.RequireShipping)
                {
                    salesOrder.ShippingMethodID = null;
                }

                // Totals are recalculated with the session payments, then the order is saved and
                // the cart cookie refreshed, so every later read sees the new figures.
                CartController.Instance.CalculateAll(salesOrder, salesPayments, this.UserInfo, this.Request.UserHostAddress, PortalId);
                new SalesOrderController().Update(salesOrder);
                CartController.Instance.UpdateCartCookie(PortalId);
            }
        }

        /// <summary>
        /// Handles the Click event of the CheckOutDnnRadButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void CheckoutDnnRadButton_Click(object sender, EventArgs e)
        {
            // Posted quantities are applied and saved before validation, so the check sees what
            // the user just typed. On failure the handler returns, leaving the messages and the
            // hidden button in place.
            this.UpdateSalesOrderInSession();
            if (!this.CanCheckOut())
            {
                return;
            }

            // Passing false to Redirect lets the current request finish instead of ending the
            // response immediately.
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the SalesOrderDetailGridView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The order is updated only when the page validators pass, so rejected quantity input
            // never reaches it.
            Page.Validate();
            if (Page.IsValid)
            {
                this.UpdateSalesOrderInSession();
                this.BuildCartDetailGridView(); // update the display in case the order detail is deleted
                this.CanCheckOut();
            }
        }

        /// <summary>
        /// The SalesOrderDetailGridView_RowDeleting <see cref="GridViewDeleteEventArgs">GridViewDeleteEventArgs</see> event handler.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Instance containing the event parameters</param>
        protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // The built-in delete is cancelled because the grid is bound to a throwaway DataTable.
            // The line is removed through the cart by the row's data key, and then the usual
            // update, rebuild and validate sequence runs.
            e.Cancel = true;
            CartController.Instance.DeleteProductFromCart(PortalId, (int)this.SalesOrderDetailGridView.DataKeys[e.RowIndex].Value, UserInfo, Request.UserHostAddress);

            this.UpdateSalesOrderInSession();
            this.BuildCartDetailGridView(); // update the display in case the order detail is deleted
            this.CanCheckOut();
        }
    }
}
