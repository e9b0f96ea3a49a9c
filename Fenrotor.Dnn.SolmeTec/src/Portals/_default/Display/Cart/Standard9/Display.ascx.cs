/*
 * Shows the storefront shopping cart, lets the shopper change quantities or remove lines, and
 * starts checkout. On the first request, Page_Load chooses a target for the continue-shopping
 * link, then builds the grid and validates the order. Every postback handler follows the same
 * order: it writes changes to the cart through CartController, rebuilds the grid from a fresh read
 * of the cart, and runs validation again. Quantities are read from the rows bound on the previous
 * render, so they must be saved before the grid is rebound. Validation must follow the rebuild,
 * because the rebuild shows the checkout button and validation may hide it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

using DotNetNuke.Common;
using Fenrotor.Xml.Linq;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using System.Web.UI;
using DotNetNuke.Common.Utilities;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard9
{
	/// <summary>
	/// Cart page control. It keeps no cart state of its own; every refresh and every validation
	/// reads the sales order again from CartController for the current portal.
	/// </summary>
	public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Holds the red error message that ValidateSalesOrder adds when the cart fails validation.
        /// </summary>
        protected PlaceHolder MessagePlaceHolder;
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected Panel CartDetailViewPanel;
        protected Label ViewCartSectionLabel;
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected Label TotalLabel;
        protected Label EmptyCartLabel;
        protected HyperLink ContinueShoppingHyperLink;
        /// <summary>
        /// Shown by RefreshSalesOrderDetailGridView when the cart has lines, and hidden again by
        /// ValidateSalesOrder when validation returns any result.
        /// </summary>
        protected LinkButton CheckoutLinkButton;

        public Display()
        {
        }
        private void Page_Load(object sender, EventArgs e)
        {
            // Builds the resource file path from the file name of the control's virtual path. When
            // the control has no ID, the file name is appended; otherwise the ID inside the path
            // is replaced by it. For example, an ID of "Cart1" in the path becomes "Display.ascx".
            LocalResourceFile = ID == null ?
                LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath) :
                LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));

            // Grid headers are localized on every request, so this call must come after the
            // resource file path has been set.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            // Postbacks skip this block and rely on the event handlers below to refresh and
            // validate.
            if(!IsPostBack)
            {
                // The configured value picks the link source. Each session-based option is used
                // only if the session holds a non-empty URL; otherwise control falls through to
                // the later branches.
                if(Configuration.CartContinueShoppingNavigateUrl == Fenrotor.Business.Fenrotor.SolmeTec.Global.NavigateUrlOptions.LastViewedProductDetail
                    && !string.IsNullOrEmpty((string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage);
                }
                else if(Configuration.CartContinueShoppingNavigateUrl == Fenrotor.Business.Fenrotor.SolmeTec.Global.NavigateUrlOptions.LastViewedProductListPage
                    && !string.IsNullOrEmpty((string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage);
                }
                else if(!string.IsNullOrEmpty(Configuration.CartContinueShoppingNavigateUrl) && System.Text.RegularExpressions.Regex.Match(Configuration.CartContinueShoppingNavigateUrl, @"^[1-9]\d*$").Success)
                {
                    // The regex accepts only positive integers with no leading zero. "42" is
                    // treated as a tab id, while "0" or "042" fall through to the default product
                    // list tab.
                    ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.CartContinueShoppingNavigateUrl), PortalId));
                }
                else
                {
                    // Fallback for an empty or non-numeric setting, or when the chosen session
                    // value is missing.
                    ContinueShoppingHyperLink.NavigateUrl = Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList));
                }

                // Refresh runs before validation so that validation can hide the checkout button
                // that the refresh has just made visible.
                RefreshSalesOrderDetailGridView();

                ValidateSalesOrder();
            }
        }

        /// <summary>
        /// Rebuilds the grid from a new DataTable, toggles the empty-cart and detail views, and
        /// fills the subtotal, tax and total labels. It rebinds even when the cart is empty, so any
        /// old rows are cleared.
        /// </summary>
        private void RefreshSalesOrderDetailGridView()
        {
            // The table starts out empty, so an empty cart still binds a grid with zero rows.
            System.Data.DataTable dataTable = new DataTable();

            dataTable.Columns.Add(@"SalesOrderDetailID", typeof(int));
            dataTable.Columns.Add(@"GalleryWidth", typeof(Unit));
            dataTable.Columns.Add(@"GalleryUrl");
            dataTable.Columns.Add(@"GalleryAlternateText");
            dataTable.Columns.Add(@"HasGallery", typeof(int));
            dataTable.Columns.Add(@"DetailNavigateUrl");
            dataTable.Columns.Add(@"Description");
            dataTable.Columns.Add(@"DynamicFormResult");
            dataTable.Columns.Add(@"Pack");
            dataTable.Columns.Add(@"Price");
            dataTable.Columns.Add(@"Quantity", typeof(double));
            dataTable.Columns.Add(@"Total");

            var salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            // A null order and an order with no lines are handled the same way, as an empty cart.
            if(salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
            {
                EmptyCartLabel.Visible = true;
                CartDetailViewPanel.Visible = false;
                CheckoutLinkButton.Visible = false;
            }
            else
            {
                EmptyCartLabel.Visible = false;
                CartDetailViewPanel.Visible = true;
                CheckoutLinkButton.Visible = true;

                ProductController productController = new ProductController();

                // Only top-level lines get a grid row. Lines that have a parent ID are shown
                // inside their parent's Pack column further down.
                foreach(var salesOrderDetail in salesOrder.SalesOrderDetails.Where(x => !x.ParentSalesOrderDetailID.HasValue))
                {
                    // The variant and product are looked up separately for each line, and the
                    // product lookup depends on the variant's ProductID.
                    var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                    DataRow dataRow = dataTable.NewRow();

                    dataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                    var product = productController.GetProduct(productVariant.ProductID);

                    // Unpublished products get no detail link, so their DetailNavigateUrl cell
                    // stays null.
                    if(product.Published)
                    {
                        // Each query value pairs the id with a URL name. The product uses its
                        // localized UrlName, or its localized Name when UrlName is empty.
                        string[] parameters = {
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                        };

                        // A non-empty ProductDetailUrl is parsed as a tab id. Otherwise the link
                        // goes to the default product detail module's tab.
                        dataRow["DetailNavigateUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), (string)null, parameters);
                    }

                    // Looks for a thumbnail on the variant first and falls back to the product's
                    // default thumbnail.
                    var gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Thumbnail);

                    if(gallery == null)
                        gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Thumbnail);

                    // The width is set even when there is no image, so every row has the column.
                    dataRow["GalleryWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if(gallery != null)
                    {
                        // The image is served through the module's image handler, with the portal
                        // id and the localized media file path in the query string.
                        dataRow["GalleryUrl"] = "~/DesktopModules/SolmeTec/Image.ashx?PortalID=" + PortalId + "&imagepath=" + ContentLocale.GetValue(gallery.MediaFile);
                        dataRow["GalleryAlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                        dataRow["HasGallery"] = true;
                    }
                    else
                    {
                        dataRow["HasGallery"] = false;
                    }

                    // The variant name is added after a line break only when its localized value
                    // is non-empty.
                    dataRow["Description"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : "<br />" + ContentLocale.GetValue(productVariant.Name));

                    if(salesOrderDetail.DynamicFormResult != null)
                    {
                        string dynamicFormResult = "";

                        // Each dynamicControl element becomes a heading with its name and then one
                        // div for each value. The name has its bracket prefix stripped, so
                        // "attribute[Color]" becomes "Color" and "property[Weight]" becomes
                        // "Weight".
                        foreach(XElement xElement in salesOrderDetail.DynamicFormResult.Descendants(@"dynamicControl"))
                        {
                            string name = xElement.Attribute("name").Value.Replace("attribute[", "").Replace("property[", "").Replace("seller-attribute[", "").Replace("variant-property[", "").Replace("service-attribute[", "").Replace("sales-order-detail-attribute[", "").Replace("sales-order-detail-property[", "").Replace("]", "");

                            dynamicFormResult += "<h5>" + HttpUtility.HtmlEncode(name) + "</h5>";

                            foreach(string value in XUtil.GetValues(xElement))
                            {
                                dynamicFormResult += "<div>" + HttpUtility.HtmlEncode(value) + " </div>";
                            }
                        }

                        dataRow["DynamicFormResult"] = dynamicFormResult;
                    }

                    // For a pack, each child line adds two divs: its product and variant names,
                    // then its part quantity followed by "Unit/s".
                    if(salesOrderDetail.SalesOrderDetails.Count > 0)
                    {
                        string productPack = "";

                        foreach(var subsalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                        {
                            productPack += "<div>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(subsalesOrderDetail.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(subsalesOrderDetail.ProductVariantName)) ? "" : "<br />" + ContentLocale.GetValue(subsalesOrderDetail.ProductVariantName))) + "</div>";
                            productPack += "<div>" + HttpUtility.HtmlEncode(subsalesOrderDetail.PartQuantity) + " Unit/s" + "</div>";
                        }

                        dataRow["Pack"] = productPack;
                    }

                    // Uses the combined price of the line, which is then extended below when the
                    // variant recurs.
                    dataRow["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

                    // For a recurring variant, the first format argument is empty when the
                    // interval is 1 and the count otherwise, for example "3". The second argument
                    // is the localized name of the interval type.
                    if(productVariant.RecurringInterval > 0)
                    {
                        dataRow["Price"] += string.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), DotNetNuke.Services.Localization.Localization.GetString(productVariant.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    dataRow["Quantity"] = salesOrderDetail.Quantity;

                    // When prices are shown with tax included, the two-amount overload receives
                    // both the net and the taxed total; otherwise only the net total is formatted.
                    dataRow["Total"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax
                                           ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax)
                                           : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);

                    dataTable.Rows.Add(dataRow);
                }

                // Cleared first so that a refresh on an order without an order-level form result
                // does not keep the previous text.
                CheckoutDynamicFormResultLiteral.Text = "";

                // The order-level form result is rendered the same way as each line's form result
                // above.
                if(salesOrder.DynamicFormResult != null)
                {
                    string dynamicFormResult = "";

                    foreach(XElement xElement in salesOrder.DynamicFormResult.Descendants(@"dynamicControl"))
                    {
                        string name = xElement.Attribute("name").Value.Replace("attribute[", "").Replace("property[", "").Replace("seller-attribute[", "").Replace("variant-property[", "").Replace("service-attribute[", "").Replace("sales-order-detail-attribute[", "").Replace("sales-order-detail-property[", "").Replace("]", "");

                        dynamicFormResult += "<h5>" + HttpUtility.HtmlEncode(name) + "</h5>";

                        foreach(string value in XUtil.GetValues(xElement))
                        {
                            dynamicFormResult += "<div>" + HttpUtility.HtmlEncode(value) + " </div>";
                        }
                    }

                    CheckoutDynamicFormResultLiteral.Text = dynamicFormResult;
                }

                // The subtotal follows the same tax display rule as the line totals. The tax and
                // total labels each format a single amount.
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax
                                         ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax)
                                         : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);

                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
            }

            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind();
        }

        /// <summary>
        /// Validate current cart if does not have valid data, return false
        /// </summary>
        private bool ValidateSalesOrder()
        {
            // Reads the cart again instead of reusing what the refresh read, so it sees any update
            // made just before the call.
            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            if(salesOrder != null)
            {
                // Any returned result counts as a failure. All messages are joined with newlines
                // into one red module message.
                List<ValidationResult> validationResults = new SalesOrderController().Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                if(validationResults.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(Environment.NewLine, validationResults.Select(c => c.GetMessage()) .ToArray()), ModuleMessage.ModuleMessageType.RedError));

                    CheckoutLinkButton.Visible = false;

                    return false;
                }
            }

            // A missing cart is treated as valid.
            return true;
        }

        /// <summary>
        /// Collects the quantity typed in each grid row, keyed by sales order detail id, and sends
        /// them all to CartController in one call, together with the session's sales payments.
        /// </summary>
        private void UpdateProductFromCart()
        {
            var salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            Dictionary<int, int> updateSalesOrderDetailQuantities = new Dictionary<int, int>();

            // Works on the rows restored from the posted-back grid, so it must run before any
            // rebind replaces them.
            foreach(GridViewRow gridViewRow in SalesOrderDetailGridView.Rows)
            {
                if(gridViewRow.RowType == DataControlRowType.DataRow)
                {
                    // The key comes from the grid's DataKeys at the row's data item index. If a
                    // key repeats, the later row's quantity overwrites the earlier one in the
                    // dictionary.
                    var key = (int)SalesOrderDetailGridView.DataKeys[gridViewRow.DataItemIndex].Value;

                    updateSalesOrderDetailQuantities[key] = System.Convert.ToInt32(((DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)gridViewRow.FindControl("QuantityTextBox")).Value);
                }
            }

            CartController.Instance.UpdateProductFromCart(PortalId, updateSalesOrderDetailQuantities, salesPayments, UserInfo, Request.UserHostAddress);
        }

        /// <summary>
        /// Saves the edited quantities first so that validation checks the updated cart. The
        /// redirect to the checkout tab happens only when validation passes; on failure the page
        /// stays with the error shown.
        /// </summary>
        protected void CheckoutLinkButton_Click(object sender, EventArgs e)
        {
            UpdateProductFromCart();            

            if(!ValidateSalesOrder())
            {
                return;
            }

            // Passing false to Redirect leaves the current request running instead of ending it.
            Response.Redirect(Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Row selection is used as the trigger for updating quantities. Cart changes are made only
        /// when the page validators pass.
        /// </summary>
        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            Page.Validate();

            if(Page.IsValid)
            {
                UpdateProductFromCart();

                RefreshSalesOrderDetailGridView();
                
                ValidateSalesOrder();
            }
        }

        /// <summary>
        /// The grid has no bound data source to delete from, so the built-in delete is cancelled.
        /// The line is removed through CartController using the data key at the row index, then the
        /// grid is rebuilt and the order validated again.
        /// </summary>
        protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            e.Cancel = true;

            CartController.Instance.DeleteProductFromCart(PortalId, (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value, UserInfo, Request.UserHostAddress);

            RefreshSalesOrderDetailGridView();
            
            ValidateSalesOrder();
        }
    }
}
