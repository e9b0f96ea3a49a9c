/*
 * Shows the shopping cart of the current portal in a grid and lets the shopper change quantities,
 * remove lines, empty the cart or go on to checkout. On first load Page_Load picks the
 * continue-shopping link, BindCart builds an in-memory DataTable from the cart's sales order and
 * binds it to the grid, and ValidateCart shows any validation messages and hides the checkout
 * button. Postback handlers send grid edits back through UpdateCart before binding and validating
 * again. The grid rows and their DataKeys must come from the last bind so that quantities map to
 * the right order lines. The cart itself is reached through CartController.Instance, keyed by
 * PortalId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Data;
using System.Data.SqlTypes;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Telerik.Web.UI;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard10
{
    /// <summary>
    /// Code-behind for the cart control; ASP.NET wires the protected fields below to the server
    /// controls with the same IDs in the markup.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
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
        protected Panel RewardsPointQualifiedPanel;
        protected DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;
        protected Label RewardsPointQualifiedLabel;
        protected Label EmptyCartLabel;
        protected HyperLink ContinueShoppingHyperLink;
        protected LinkButton ResetCartLinkButton;
        protected LinkButton CheckoutLinkButton;

        #region "Event Handlers"

        private void Page_Load(object sender, EventArgs e)
        {
            // Points the resource file at this control's own file name. When ID is null the file
            // name is appended; otherwise the ID inside the path is swapped for it, so a path
            // ending in the control ID ends in "Display.ascx" instead.
            LocalResourceFile = this.ID == null ? LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));

            // Runs on every request, postbacks included, so the grid headers are localized before
            // any handler binds data.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref this.SalesOrderDetailGridView, this.LocalResourceFile);
            // Only the first render chooses the link and binds here; on postbacks the handlers
            // bind again themselves.
            if (!IsPostBack)
            {
                // The setting works as a mode. "_lastvisitedproduct" and "_lastvisitedproductlist"
                // use the URL held in session when one is present. A value of digits only, such as
                // "57", is a tab ID localized for the portal. Anything else, including an empty
                // setting or a missing session value, falls back to the default product list tab.
                if (Configuration.CartContinueShoppingNavigateUrl == "_lastvisitedproduct" && !string.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage);
                }
                else if (Configuration.CartContinueShoppingNavigateUrl == "_lastvisitedproductlist" && !string.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
                }
                else if (!string.IsNullOrEmpty(Configuration.CartContinueShoppingNavigateUrl) && System.Text.RegularExpressions.Regex.Match(Configuration.CartContinueShoppingNavigateUrl, "^[0-9]+$").Success)
                {
                    ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.CartContinueShoppingNavigateUrl), PortalId));
                }
                else
                {
                    ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true));
                }

                // BindCart must run before ValidateCart: BindCart makes CheckoutLinkButton visible
                // for a non-empty cart, and ValidateCart may then hide it. In the reverse order
                // the button would show again.
                BindCart();
                ValidateCart();
            }
        }

        #region ControlEvents
        protected void ResetCartLinkButton_Click(object sender, EventArgs e)
        {
            // The redirect passes false so the response is not ended by a thread abort; the
            // reloaded page takes the first-load path and binds the emptied cart.
            CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), false);
        }

        protected void CheckoutLinkButton_Click(object sender, EventArgs e)
        {
            // Quantities typed into the grid are saved first so that validation judges the cart
            // the shopper sees. On failure the page re-renders with the messages, and ValidateCart
            // has already hidden checkout.
            UpdateCart();

            if (!ValidateCart())
            {
                return;
            }

            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs the page validators first; nothing is saved or bound again unless every
            // validator passes.
            Page.Validate();
            if (Page.IsValid)
            {
                UpdateCart();
                BindCart();
                ValidateCart();
            }
        }

        protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // Cancels the grid's own delete so the line is removed only through the cart
            // controller. The row's data key is parsed as an int, then the cart is bound and
            // validated again.
            e.Cancel = true;
            CartController.Instance.DeleteProductFromCart(PortalId, int.Parse(this.SalesOrderDetailGridView.DataKeys[e.RowIndex].Value.ToString()), UserInfo, Request.UserHostAddress);
            BindCart();
            ValidateCart();
        }
        #endregion
        #endregion

        #region "Methods"
        /// <summary>
        /// Rebuilds the grid source on every call: one DataTable row per top-level order line, plus
        /// the totals, the order-level form data and the rewards panel. The table is bound even
        /// when it is empty, so no stale rows stay in the grid.
        /// </summary>
        private void BindCart()
        {
            // Columns added without a type hold strings; the typed ones match how the grid binds
            // them.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("SalesOrderDetailID");
            dataTable.Columns.Add("GalleryThumbnailWidth", typeof(Unit));
            dataTable.Columns.Add("GalleryFormattedMediaFile");
            dataTable.Columns.Add("GalleryAlternateText");
            dataTable.Columns.Add("HasGallery", typeof(int));
            dataTable.Columns.Add("FormattedName");
            dataTable.Columns.Add("NavigateUrl");
            dataTable.Columns.Add("DynamicFormData");
            dataTable.Columns.Add("Bundle");
            dataTable.Columns.Add("Note");
            dataTable.Columns.Add("Quantity", typeof(double));
            dataTable.Columns.Add("OrderLocked", typeof(bool));
            dataTable.Columns.Add("FormattedCombinedPrice");

            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            // A null order and an order with no lines both count as empty: the empty label shows
            // and the detail panel and checkout are hidden.
            if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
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

                // The controllers are created once per bind and reused for every row.
                ProductController productController = new ProductController();
                RequiredProductController requiredProductController = new RequiredProductController();
                // Only lines without a parent become rows; child lines appear inside their parent
                // row's Bundle column.
                foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails.Where(c => c.ParentSalesOrderDetailID == null))
                {
                    // Each line looks up its variant, then the product through the variant's
                    // ProductID.
                    var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                    DataRow dataRow = dataTable.NewRow();

                    dataRow["SalesOrderDetailId"] = salesOrderDetail.SalesOrderDetailID;

                    var product = productController.GetProduct(productVariant.ProductID);
                    // Unpublished products get no NavigateUrl, so that cell stays DBNull.
                    if (product.Published)
                    {
                        // Each query value pairs an ID with a URL name through
                        // Util.OptimizeQueryValue; an empty product UrlName falls back to the
                        // localized Name.
                        string[] parameters = new string[] {
                            Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                            Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                        };

                        // A non-empty ProductDetailUrl holds a tab ID and is parsed with
                        // int.Parse; an empty one uses the default product-detail tab.
                        dataRow["NavigateUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, parameters);
                    }

                    // The variant's thumbnail gallery is preferred, with the product's as
                    // fallback. If neither exists, HasGallery is false and the image columns stay
                    // empty.
                    Gallery defaultGallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Thumbnail);

                    if (defaultGallery == null)
                    {
                        defaultGallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Thumbnail);
                    }

                    dataRow["GalleryThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (defaultGallery != null)
                    {
                        // App-relative path from portal and file name; for example, portal 0 and
                        // "a.jpg" give "~/Gallery/P/0/T/a.jpg".
                        dataRow["GalleryFormattedMediaFile"] = "~/Gallery/P/" + PortalId + "/T/" + ContentLocale.GetValue(defaultGallery.MediaFile);
                        dataRow["GalleryAlternateText"] = ContentLocale.GetValue(defaultGallery.AlternateText);
                        dataRow["HasGallery"] = true;
                    }
                    else
                    {
                        dataRow["HasGallery"] = false;
                    }

                    dataRow["FormattedName"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : " (" + ContentLocale.GetValue(productVariant.Name));

                    #region "Dynamic Form Data"
                    // Each DynamicFormResult element becomes a bold name with a colon, followed by
                    // each of its values in a span, all HTML-encoded.
                    if (salesOrderDetail.DynamicFormResult != null)
                    {
                        string formData = String.Empty;
                        foreach (XElement xElementDynamicFormResult in salesOrderDetail.DynamicFormResult.Descendants("DynamicFormResult"))
                        {
                            // Every element must carry a name attribute, or Value throws. The
                            // entity-like tokens are turned into symbols or dropped before
                            // HtmlEncode, so a name "A&times;B" shows as "A×B" and not as raw
                            // entity text.
                            string formattedDynamicFormResultName = xElementDynamicFormResult.Attribute("name").Value.Replace("&colon;", ":").Replace("&times;", "×").Replace("&reg;", "®").Replace("&trade;", "™").Replace("&copy;", "©").Replace("&quot;", String.Empty).Replace("&lt;", String.Empty).Replace("&gt;", String.Empty);
                            formData += "<strong>" + HttpUtility.HtmlEncode(formattedDynamicFormResultName) + ":</strong> ";
                            foreach (string strValue in xElementDynamicFormResult.GetValues())
                            {
                                formData += "<span>" + HttpUtility.HtmlEncode(strValue) + "</span> ";
                            }
                        }

                        dataRow["DynamicFormData"] = formData;
                    }
                    #endregion "Dynamic Form Data"
                    #region "Bundle"
                    // Each child line adds two list items: its name with the variant name, then
                    // its PartQuantity.
                    if (salesOrderDetail.SalesOrderDetails.Count > 0)
                    {
                        string bundle = String.Empty;
                        foreach (SalesOrderDetail bundleSalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                        {
                            bundle += "<li>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(bundleSalesOrderDetail.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(bundleSalesOrderDetail.ProductVariantName)) ? "" : " (" + ContentLocale.GetValue(bundleSalesOrderDetail.ProductVariantName))) + "</li>";
                            bundle += "<li>" + HttpUtility.HtmlEncode(bundleSalesOrderDetail.PartQuantity) + "</li>";
                        }
                        dataRow["Bundle"] = bundle;
                    }
                    #endregion "Bundle"

                    dataRow["FormattedCombinedPrice"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);
                    // For recurring variants the shared format gets the interval count and the
                    // localized interval-type name. An interval of 1 passes an empty string, while
                    // 3 passes 3.
                    if (productVariant.RecurringInterval > 0)
                    {
                        dataRow["FormattedCombinedPrice"] += String.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : (object)productVariant.RecurringInterval, DotNetNuke.Services.Localization.Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    // True when any line of the whole order, child lines included, lists this
                    // line's variant as a required product. Together with OrderLocked it sets the
                    // row's OrderLocked column. This costs one lookup per order line for every
                    // row.
                    bool hasRequiresProduct = false;
                    foreach (SalesOrderDetail checkSalesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        var requiredProducts = requiredProductController.GetRequiredProductsByProductVariant(checkSalesOrderDetail.ProductVariantID);
                        if (requiredProducts.Where(rp => rp.RequiredProductVariantID == salesOrderDetail.ProductVariantID).Any())
                        {
                            hasRequiresProduct = true;
                            break;
                        }
                    }

                    dataRow["Quantity"] = salesOrderDetail.Quantity;
                    dataRow["OrderLocked"] = salesOrder.OrderLocked || hasRequiresProduct;
                    // Uses the tax-inclusive formatting overload only in AmountIncludesTax mode;
                    // otherwise it shows the amount without tax.
                    dataRow["FormattedCombinedPrice"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);

                    dataTable.Rows.Add(dataRow);
                }

                // Cleared first so earlier text does not remain when the order has no form result.
                CheckoutDynamicFormResultLiteral.Text = string.Empty;
                if (salesOrder.DynamicFormResult != null)
                {
                    string formData = String.Empty;
                    foreach (XElement xElementDynamicFormResult in salesOrder.DynamicFormResult.Descendants("DynamicFormResult"))
                    {
                        string formattedDynamicFormResultName = xElementDynamicFormResult.Attribute("name").Value.Replace("&colon;", ":").Replace("&times;", "×").Replace("&reg;", "®").Replace("&trade;", "™").Replace("&copy;", "©").Replace("&quot;", String.Empty).Replace("&lt;", String.Empty).Replace("&gt;", String.Empty);
                        formData += "<strong>" + HttpUtility.HtmlEncode(formattedDynamicFormResultName) + ":</strong> ";
                        foreach (string strValue in xElementDynamicFormResult.GetValues())
                        {
                            formData += "<span>" + HttpUtility.HtmlEncode(strValue) + "</span> ";
                        }
                    }

                    CheckoutDynamicFormResultLiteral.Text = formData;
                }

                // Only the subtotal follows the price display mode; taxes and total are always
                // formatted as single amounts.
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);

                // Shown only when both rewards settings are on. CalculatePointEarnings must run on
                // the order before RewardsPointsQualified is read.
                RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
                if (RewardsPointQualifiedPanel.Visible)
                {
                    new RewardsPointController().CalculatePointEarnings(salesOrder, PortalId);
                    RewardsPointQualifiedLabel.Text = salesOrder.RewardsPointsQualified.ToString();
                }
            }

            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind();
        }

        /// <summary>
        /// Fetches the order again and returns true when there is none. Any validation results are
        /// joined with "&lt;br/&gt;" into one red module message, checkout is hidden, and false is
        /// returned. Each failing call adds another message control.
        /// </summary>
        private bool ValidateCart()
        {
            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            if (salesOrder != null)
            {
                List<ValidationResult> validationResults = new SalesOrderController().Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                if (validationResults.Count > 0)
                {

                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, String.Join("<br/>", validationResults.Select(c => c.GetMessage()).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    CheckoutLinkButton.Visible = false;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects a quantity for every data row and sends them all, together with the payments
        /// held in session, to the cart controller in one call.
        /// </summary>
        private void UpdateCart()
        {
            List<SalesPayment> salesPaymentList = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
            
            Dictionary<int, int> quantities = new Dictionary<int, int>();
            foreach (GridViewRow gridViewRow in SalesOrderDetailGridView.Rows)
            {
                if (gridViewRow.RowType == DataControlRowType.DataRow)
                {
                    // DataKeys is indexed by the row's DataItemIndex.
                    int dataKeyPrimaryKeyValue = System.Convert.ToInt32(SalesOrderDetailGridView.DataKeys[gridViewRow.DataItemIndex].Value);
                    // Convert.ToInt32 turns an empty box (null Value) into 0 and rounds halves to
                    // even, so 2.5 gives 2 and 3.5 gives 4. A repeated key keeps the last value.
                    quantities[dataKeyPrimaryKeyValue] = System.Convert.ToInt32(((RadNumericTextBox)gridViewRow.FindControl("QuantityRadNumericTextBox")).Value);
                }
            }

            CartController.Instance.UpdateProductFromCart(PortalId, quantities, salesPaymentList, this.UserInfo, Request.UserHostAddress);
        }

        #endregion //#region "Methods"
    }
}
