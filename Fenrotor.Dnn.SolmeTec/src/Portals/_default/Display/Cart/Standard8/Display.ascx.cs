/*
 * Code-behind for a shopping cart page. It renders the portal's current sales order as a grid of
 * top-level lines, each with a link, an image, form answers and bundle parts, and it shows
 * subtotal, tax and total. Page_Load localizes the page, picks the continue-shopping link on first
 * load, then runs BindGrid followed by ValidateCart. Quantity changes, deletions and checkout
 * write to the cart through CartController and then rebind or redirect. ValidateCart must run
 * after BindGrid, because BindGrid shows the checkout button whenever lines exist and ValidateCart
 * may hide it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;
using Telerik.Web.UI;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard8
{
    public class Display : StorefrontPortalModuleBase
    {
        #region Controls

        protected System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;
        protected System.Web.UI.WebControls.Panel CartDetailViewPanel;
        protected System.Web.UI.WebControls.Label ViewCartSectionLabel;
        /// <summary>
        /// Each row's data key holds the SalesOrderDetailID, which is read back when a row is
        /// deleted and when quantities are saved.
        /// </summary>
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
        /// <summary>
        /// Shown by BindGrid when the cart has lines, and hidden again by ValidateCart when
        /// validation fails.
        /// </summary>
        protected DnnRadButton CheckoutDnnRadButton;
        /// <summary>
        /// Holds the joined validation messages written by ValidateCart.
        /// </summary>
        protected System.Web.UI.WebControls.Label SummaryLabel;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Page_Load(object sender, EventArgs e)
        {
            // The label keeps its text across postbacks, so clearing it here means only messages
            // produced by this request are shown.
            SummaryLabel.Text = string.Empty;
            // Points the resource file at this control's .ascx file name. With no control ID the
            // name is appended to the path; otherwise the ID inside the path is replaced by the
            // name.
            LocalResourceFile = this.ID == null
                                    ? LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath)
                                    : LocalResourceFile.Replace(this.ID,
                                                                System.IO.Path.GetFileName(AppRelativeVirtualPath));

            // Grid headers are localized on every request, before any binding.
            Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            // Postbacks skip this block because the event handlers below rebind and revalidate
            // themselves.
            if (!IsPostBack)
            {
                // Choices are tried in order: the last viewed detail page from session, the last
                // viewed list page from session, a numeric tab ID, then the default product list
                // tab. For example, "LastViewedProductDetailPage" with nothing in session is not
                // all digits, so it falls through to the product list tab.
                if (Configuration.CartContinueShoppingNavigateUrl == "LastViewedProductDetailPage" && !string.IsNullOrEmpty((string)SessionStore.GetValue(SessionKeys.LastViewedProductDetailPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(SessionKeys.LastViewedProductDetailPage);
                }
                else if (Configuration.CartContinueShoppingNavigateUrl == "LastViewedProductListPage" && !string.IsNullOrEmpty((string)(SessionStore.GetValue(SessionKeys.LastViewedProductListPage))))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(SessionKeys.LastViewedProductListPage);
                }
                else if (!string.IsNullOrEmpty(Configuration.CartContinueShoppingNavigateUrl) && Regex.Match(Configuration.CartContinueShoppingNavigateUrl, @"^(\d+)$").Success)
                {
                    // The regex admits only digits, so a setting such as "57" is parsed to tab 57
                    // and localized for the portal.
                    ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.CartContinueShoppingNavigateUrl), PortalId));
                }
                else
                {
                    ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.ProductList, true));
                }

                // BindGrid must come first so that ValidateCart's hiding of the checkout button is
                // not undone.
                BindGrid();
                ValidateCart();
            }
        }

        /// <summary>
        /// Handles the Click event of the CheckoutDnnRadButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void CheckoutDnnRadButton_Click(object sender, EventArgs e)
        {
            // Quantities typed into the grid are saved before validation, so the check sees the
            // edited values.
            UpdateSaveCart();

            // On failure ValidateCart has already filled SummaryLabel and hidden the button, so
            // the user stays on the cart.
            if (!ValidateCart())
            {
                return;
            }

            // Passing false lets the current request finish instead of aborting the thread.
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the SalesOrderDetailGridView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If any validator on the page fails, nothing is saved or rebound.
            Page.Validate();

            if (Page.IsValid)
            {
                UpdateSaveCart();
                BindGrid();
                ValidateCart();
            }
        }

        /// <summary>
        /// Handles the RowDeleting event of the SalesOrderDetailGridView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.GridViewDeleteEventArgs"/> instance containing the event data.</param>
        protected void SalesOrderDetailGridView_RowDeleting(object sender, System.Web.UI.WebControls.GridViewDeleteEventArgs e)
        {
            // Cancels the grid's own delete so the line is removed only through CartController,
            // after which the grid is rebuilt from the cart.
            e.Cancel = true;

            // The row's data key is cast to the int SalesOrderDetailID that identifies the cart
            // line.
            CartController.Instance.DeleteProductFromCart(PortalId, (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value, UserInfo, Request.UserHostAddress);

            BindGrid();
            ValidateCart();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds a DataTable with one row per top-level order line and binds it to the grid. It
        /// also toggles the empty-cart and checkout controls and fills the order-level form results
        /// and totals.
        /// </summary>
        private void BindGrid()
        {
            // The table is bound even when the cart is empty, so the grid is cleared rather than
            // left with old rows.
            DataTable dataTable = new DataTable();

            dataTable.Columns.Add("SalesOrderDetailID", typeof(int));
            dataTable.Columns.Add("ImageVisibleUnit", typeof(Unit));
            dataTable.Columns.Add("ProductDetailUrl");
            dataTable.Columns.Add("GalleryImageSrc");
            dataTable.Columns.Add("GalleryImageVisible", typeof(int));
            dataTable.Columns.Add("GalleryAlternateText");
            dataTable.Columns.Add("Label");
            dataTable.Columns.Add("ResultSetHtml");
            dataTable.Columns.Add("BundleDetailsHtml");
            dataTable.Columns.Add("SellingPriceFormatted");
            dataTable.Columns.Add("Quantity", typeof(double));
            dataTable.Columns.Add("PartTotalAmountFormatted");

            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            // For a missing or empty order only the visibility flags change; totals and form
            // results are left untouched.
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

                // Only lines without a parent become rows. Child lines are bundle parts and appear
                // inside their parent's BundleDetailsHtml.
                foreach (SalesOrderDetail salesOrderDetail in
                    salesOrder.SalesOrderDetails.Where(c => c.ParentSalesOrderDetailID == null))
                {
                    ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;
                    Product product = productController.GetProduct(productVariant.ProductID);

                    // For an unpublished product ProductDetailUrl stays empty, so the row gets no
                    // detail link.
                    if (product.Published)
                    {
                        // Build product detail hyperlink
                        var navigateUrlParams = new[]
                            {
                                QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(),
                                    (string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName))
                                    ? ContentLocale.GetValue(product.Name)
                                    : ContentLocale.GetValue(product.UrlName)))),
                                QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                            };
                        // A product-specific ProductDetailUrl is parsed as a tab ID; when it is
                        // empty the portal's default product detail tab is used.
                        dataRow["ProductDetailUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, navigateUrlParams);
                    }

                    // The variant's icon gallery is preferred, with the product's icon gallery as
                    // the fallback.
                    var gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Icon);
                    if (gallery == null)
                    {
                        gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Icon);
                    }

                    // The thumbnail width is set on every row, even when no image is found.
                    dataRow["ImageVisibleUnit"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (gallery != null)
                    {
                        // The image is served through the module's handler, using the portal ID
                        // and the media file path under the default images folder.
                        dataRow["GalleryImageSrc"] = "~/DesktopModules/Fenrotor_Dnn_SolmeTec/ImageHandler.ashx?PortalID=" + PortalId + "&Src=" + Global.FilePaths.PortalImagesDefaultFolder + ContentLocale.GetValue(gallery.MediaFile);
                        dataRow["GalleryAlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                        dataRow["GalleryImageVisible"] = true;
                    }
                    else
                    {
                        dataRow["GalleryImageVisible"] = false;
                    }

                    // Example: product "Shirt" with variant "Blue" gives "Shirt: Blue"; an empty
                    // variant name gives just "Shirt".
                    dataRow["Label"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : ": " + ContentLocale.GetValue(productVariant.Name));

                    if (salesOrderDetail.DynamicFormResult != null)
                    {
                        string resultSetHtml = string.Empty;

                        foreach (XElement resultPropertyXElement in salesOrderDetail.DynamicFormResult.Descendants("resultProperty"))
                        {
                            // Entity forms are turned back into characters, including the forms
                            // without a leading ampersand. The name is then HTML-encoded again
                            // below, so for example a &quot;b&quot; displays as a "b".
                            string formItemName = resultPropertyXElement.Attribute("formItemName").Value
                                                                        .Replace("&quot;", "\"")
                                                                        .Replace("quot;", "\"")
                                                                        .Replace("&amp;", "&")
                                                                        .Replace("amp;", "&")
                                                                        .Replace("&lt;", "<")
                                                                        .Replace("lt;", "<")
                                                                        .Replace("&gt;", ">")
                                                                        .Replace("gt;", ">");
                            resultSetHtml += "<p><strong>" + HttpUtility.HtmlEncode(formItemName) + ":</strong> ";

                            // Each value of the property is encoded and placed in its own div
                            // under the item name.
                            foreach (string resultSetTextValue in resultPropertyXElement.GetValues())
                            {
                                resultSetHtml += "<div>" + HttpUtility.HtmlEncode(resultSetTextValue) + "</div>";
                            }
                        }

                        dataRow["ResultSetHtml"] = resultSetHtml;
                    }

                    // Each bundle part produces two list items: its name (with the variant name
                    // when present) and its part quantity followed by "x".
                    if (salesOrderDetail.SalesOrderDetails.Count > 0)
                    {
                        string bundleDetailsHtml = string.Empty;

                        foreach (SalesOrderDetail bundleSalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                        {
                            bundleDetailsHtml = bundleDetailsHtml + "<li>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(bundleSalesOrderDetail.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(bundleSalesOrderDetail.ProductVariantName)) ? "" : ": " + ContentLocale.GetValue(bundleSalesOrderDetail.ProductVariantName))) + "</li>";
                            bundleDetailsHtml = bundleDetailsHtml + "<li>" + HttpUtility.HtmlEncode(bundleSalesOrderDetail.PartQuantity) + " x</li>";
                        }

                        dataRow["BundleDetailsHtml"] = bundleDetailsHtml;
                    }

                    // CombinedPrice is formatted in the portal's currency; recurring text may be
                    // appended next.
                    dataRow["SellingPriceFormatted"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

                    // An interval of 1 passes an empty count to the format string, while an
                    // interval of 3 passes "3". The interval type is localized from its own
                    // resource file.
                    if (productVariant.RecurringInterval > 0)
                    {
                        DataRow row = dataRow;
                        row["SellingPriceFormatted"] = row["SellingPriceFormatted"] + string.Format(Localization.GetString(LocalizedStrings.Format_RecurringInterval, FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    dataRow["Quantity"] = salesOrderDetail.Quantity;
                    // In tax-inclusive display mode both the net and the taxed totals are handed
                    // to the formatter; otherwise only the net total is.
                    dataRow["PartTotalAmountFormatted"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax
                                                            ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax)
                                                            : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);
                    dataTable.Rows.Add(dataRow);
                }

                // Set Checkout Dynamic Form Results
                CheckoutDynamicFormResultLiteral.Text = string.Empty;

                {
                    // Order-level form answers use the same markup as the line-level ones. The
                    // literal is cleared just above, so an order without answers shows nothing.
                    if (salesOrder.DynamicFormResult != null)
                    {
                        string resultSetHtml = string.Empty;

                        foreach (XElement resultPropertyXElement in salesOrder.DynamicFormResult.Descendants("resultProperty"))
                        {
                            string formItemName = resultPropertyXElement.Attribute("formItemName").Value
                                                                        .Replace("&quot;", "\"")
                                                                        .Replace("quot;", "\"")
                                                                        .Replace("&amp;", "&")
                                                                        .Replace("amp;", "&")
                                                                        .Replace("&lt;", "<")
                                                                        .Replace("lt;", "<")
                                                                        .Replace("&gt;", ">")
                                                                        .Replace("gt;", ">");
                            resultSetHtml += "<p><strong>" + HttpUtility.HtmlEncode(formItemName) + ":</strong> ";

                            foreach (string resultSetTextValue in resultPropertyXElement.GetValues())
                            {
                                resultSetHtml += "<div>" + HttpUtility.HtmlEncode(resultSetTextValue) + "</div>";
                            }
                        }

                        CheckoutDynamicFormResultLiteral.Text = resultSetHtml;
                    }

                    // The subtotal follows the same tax display rule as the line totals, while
                    // taxes and total are always formatted as a single amount.
                    SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax
                                            ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax)
                                            : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
                    TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
                    TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
                }
            }

            // Binding runs in both branches, so an empty cart binds an empty table.
            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind();
        }

        /// <summary>
        /// Re-reads the cart and runs order validation. A missing cart counts as valid. When any
        /// results come back, their messages are joined one per line into SummaryLabel, checkout is
        /// hidden, and false is returned.
        /// </summary>
        private bool ValidateCart()
        {
            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            if (salesOrder != null)
            {
                List<ValidationResult> validationResults = new SalesOrderController().Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                if (validationResults.Count > 0)
                {
                    // Each ValidationResult supplies its own message text.
                    SummaryLabel.Text = string.Join(Environment.NewLine, validationResults.Select(c => c.GetMessage()).ToArray());
                    CheckoutDnnRadButton.Visible = false;

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the quantity entered on every grid data row, keyed by SalesOrderDetailID, and
        /// sends the whole set, with the session's payments, to CartController in one update.
        /// </summary>
        private void UpdateSaveCart()
        {
            // Payments from the session are passed along with the quantities to the cart update.
            List<SalesPayment> salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            Dictionary<int, int> salesOrderDetailIDQuantityDictionary = new Dictionary<int, int>();

            foreach (GridViewRow gridViewRow in SalesOrderDetailGridView.Rows)
            {
                if (gridViewRow.RowType == DataControlRowType.DataRow)
                {
                    // DataItemIndex selects the data key that belongs to this row's bound item.
                    int salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[gridViewRow.DataItemIndex].Value;

                    // The numeric box's value is converted to int, and the dictionary indexer lets
                    // a repeated ID overwrite the earlier entry. An empty box gives 0, and 2.5
                    // rounds to 2 under Convert's round-half-to-even rule.
                    salesOrderDetailIDQuantityDictionary[salesOrderDetailID] = System.Convert.ToInt32(((RadNumericTextBox)(DnnNumericTextBox)gridViewRow.FindControl("SalesOrderDetailQuantityTextBox")).Value);
                }
            }

            // One call applies every collected quantity to the stored cart.
            CartController.Instance.UpdateProductFromCart(PortalId, salesOrderDetailIDQuantityDictionary, salesPayments, UserInfo, Request.UserHostAddress);
        }
        #endregion
    }
}
