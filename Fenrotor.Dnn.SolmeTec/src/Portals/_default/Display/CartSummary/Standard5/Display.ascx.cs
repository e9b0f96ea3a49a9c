/*
 * Shows a short summary of the current portal's shopping cart. Page_Load points the view, edit and
 * checkout links at the portal's localized cart and checkout pages, on the first request only.
 * Page_PreRender rebuilds the summary on every request from the cart's sales order set. It counts
 * the top-level line items, formats the subtotal according to the price display mode and, when the
 * portal configuration allows it, fills a DataTable with one row per top-level detail and binds it
 * to the grid. It then compares the count with the one kept in session to decide whether to show
 * the cart-modified message, and saves the new count unless the request carries a page action.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using DotNetNuke.Collections;
using DotNetNuke.Common;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Tokens;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.IO;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.CartSummary.Standard5
{
    /// <summary>
    /// A UserControl class that represents the user interface for shopping cart summary.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
        protected HyperLink ViewCartHyperLink;
        protected LabelControl SalesOrderDetailCountLabelControl;
        /// <summary>
        /// SalesOrderDetailCountLabel's text is more than display: Page_PreRender compares it with
        /// the session value and saves it back, so whatever is written here becomes the stored last
        /// count.
        /// </summary>
        protected Label SalesOrderDetailCountLabel;
        protected Label CartModifiedMessageLabel;
        protected Panel CartDetailViewPanel;
        protected GridView SalesOrderDetailGridView;
        protected Panel TotalAmountPanel;
        protected LabelControl SubTotalLabelControl;
        protected Label SubTotalLabel;
        protected Panel RewardsPointQualifiedPanel;
        protected LabelControl RewardsPointQualifiedLabelControl;
        protected Label RewardsPointQualifiedLabel;
        protected HyperLink EditCartHyperLink;
        protected HyperLink CheckoutHyperLink;
        protected Label PaymentAcceptanceMarkLabel;

        /// <summary>
        /// Evaluates when the user control is first instantiated in memory.
        /// </summary>
        /// <param name="sender">
        /// A System.Object that represents the event sender.
        /// </param>
        /// <param name="e">
        /// A System.EventArgs that represents the event data.
        /// </param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // With an ID, every occurrence of the ID in the resource path is replaced by the
            // control's file name; without one, the file name is appended. The compound assignment
            // in the second branch also assigns, so LocalResourceFile ends up set either way.
            base.LocalResourceFile = (this.ID != null) ? base.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath)) : base.LocalResourceFile += Path.GetFileName(this.AppRelativeVirtualPath);
            // Grid headers are localized from the resource file, so this must follow the path
            // change above.
            Localization.LocalizeGridView(ref SalesOrderDetailGridView, base.LocalResourceFile);

            // Links are set only on the first request, because HyperLink keeps NavigateUrl in view
            // state across postbacks.
            if (!this.IsPostBack)
            {
                this.ViewCartHyperLink.NavigateUrl = Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.Cart, true));
                // Editing and viewing the cart both go to the same cart tab.
                this.EditCartHyperLink.NavigateUrl = this.ViewCartHyperLink.NavigateUrl;
                this.CheckoutHyperLink.NavigateUrl = Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.Checkout, true));
            }
        }

        /// <summary>
        /// Evaluates when server control is about to render to its containing client browser.
        /// </summary>
        /// <param name="sender">
        /// A System.Object that represents the event sender.
        /// </param>
        /// <param name="e">
        /// A System.EventArgs that represents the event data.
        /// </param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // The cart is read in PreRender rather than Load, so changes made by postback event
            // handlers earlier in the request appear in the summary.
            var salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(base.PortalId);

            // An empty cart shows "0" and a zero subtotal, and that "0" is also what the session
            // check below compares.
            if (salesOrderSet.IsEmpty())
            {
                this.CartDetailViewPanel.Visible = false;
                this.SalesOrderDetailCountLabel.Text = "0";
                this.SubTotalLabel.Text = CurrencyController.Instance.FormatCurrency(base.PortalId, 0);
            }
            else
            {
                // Only details without a parent are counted. For example, top-level lines with
                // quantities 2 and 3, plus a child line of 1 under the first, give "5".
                this.SalesOrderDetailCountLabel.Text = salesOrderSet.SalesOrderDetails.Where(x => !x.ParentSalesOrderDetailID.HasValue).Sum(x => x.Quantity).ToString();
                // In including-tax mode both the pre-tax and with-tax amounts are passed to
                // FormatCurrency; otherwise only the pre-tax amount is.
                this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludingTAX ? CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.SubTotalAmount, salesOrderSet.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.SubTotalAmount);

                var config = new ConfigurationController().GetConfigurationByPortal(base.PortalId);

                if (config.CartSummarySalesOrderDetailShow)
                {
                    this.CartDetailViewPanel.Visible = true;

                    // Columns added without a type default to string, so values such as the
                    // boolean ImageHasValue are stored as their string form.
                    var table = new DataTable();
                    table.Columns.Add("SalesOrderDetailID");
                    table.Columns.Add("IconFile", typeof(Unit));
                    table.Columns.Add("ProductDetailUrl");
                    table.Columns.Add("ImageLinkUrl");
                    table.Columns.Add("ImageVisible", typeof(int));
                    table.Columns.Add("ImageUrl");
                    table.Columns.Add("ImageAlternateText");
                    table.Columns.Add("ImageHasValue");
                    table.Columns.Add("ProductVariantName");
                    table.Columns.Add("Price");
                    table.Columns.Add("TotalAmount");

                    var productController = new ProductController();
                    var requiredProductController = new RequiredProductController();

                    // The same parent filter as the count is used here, so grid rows match the
                    // counted lines.
                    foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails.Where(x => !x.ParentSalesOrderDetailID.HasValue))
                    {
                        var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                        var rowView = table.NewRow();
                        rowView["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                        var product = productController.GetProduct(productVariant.ProductID);

                        // Only published products get a detail URL; for other products the column
                        // stays DBNull.
                        if (product.Published)
                        {
                            var localizedDefaultModuleTabID = Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

                            // Each entry is a "key, value" pair. Its value joins the ID with the
                            // URL name, falls back to the product name when the URL name is empty,
                            // and is URL-encoded.
                            var queryStrings = new string[]
                            {
                                Global.QueryStringKeys.ProductID + ", " + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())),
                                Global.QueryStringKeys.ProductVariantID + ", " + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                            };

                            // A non-empty ProductDetailUrl is read as a tab ID with int.Parse,
                            // which throws on non-numeric text; when it is empty, the default
                            // localized product-detail tab is used.
                            rowView["ProductDetailUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? localizedDefaultModuleTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), base.PortalId), null, queryStrings);
                        }

                        // A variant-level gallery comes first; the product-level gallery is used
                        // only when the variant has none.
                        var defaultGallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.ThumbnailResized);

                        if (defaultGallery == null)
                        {
                            defaultGallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.ThumbnailResized);
                        }

                        // The thumbnail width comes from the configuration and is set whether or
                        // not an image is found.
                        rowView["IconFile"] = Unit.Pixel(config.GalleryProductsThumbnailWidth);

                        if (defaultGallery != null)
                        {
                            // The URL is built from a fixed folder, the portal ID and the media
                            // file name; for example, portal 0 with "a.jpg" ends in
                            // "Resized_W0/a.jpg".
                            rowView["ImageUrl"] = "/Fenrotor/ProductGallery/Primary/Resized_W" + base.PortalId + "/" + defaultGallery.MediaFile.GetValue();
                            rowView["ImageAlternateText"] = defaultGallery.AlternateText.GetValue();
                            rowView["ImageHasValue"] = true;
                        }
                        else
                        {
                            rowView["ImageHasValue"] = false;
                        }

                        // The variant name is appended after " - " only when it is non-empty,
                        // giving for example "Shirt - Large", or just "Shirt".
                        rowView["ProductVariantName"] = productVariant.Product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : " - " + productVariant.Name.GetValue());

                        // When a dynamic form result exists, it replaces the name entirely with
                        // one HTML div per matching descendant. Each label is the attribute value
                        // with the listed characters removed, and each value gets a leading space
                        // and a trailing comma; both are HTML-encoded.
                        if (salesOrderDetail.DynamicFormResult != null)
                        {
                            var dynamicFormProductVariantText = "";

                            foreach (var element in salesOrderDetail.DynamicFormResult.Descendants(":"))
                            {
                                var name = element.Attribute("-").Value.Replace("*", "").Replace("-", "").Replace("?", "").Replace("`", "").Replace("~", "").Replace("!", "").Replace("@", "").Replace("|", "");

                                dynamicFormProductVariantText += "<div class=\"DynamicFormProductVariantText\">" + HttpUtility.HtmlEncode(name) + ": <span>";

                                foreach (var value in element.GetValues())
                                {
                                    dynamicFormProductVariantText += " " + HttpUtility.HtmlEncode(value) + ",";
                                }

                                dynamicFormProductVariantText += "</div>";
                            }

                            rowView["ProductVariantName"] = dynamicFormProductVariantText;
                        }

                        // Price and total are filled only for lines without children; lines with
                        // children leave both columns DBNull.
                        if (salesOrderDetail.ChildSalesOrderDetails.Count == 0)
                        {
                            rowView["Price"] = CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderDetail.CombinedPrice);

                            if (productVariant.RecurringInterval > 0)
                            {
                                // An interval of 1 passes an empty string, so the suffix carries
                                // no number. An interval of 3 passes "3" along with the localized
                                // interval type name.
                                rowView["Price"] = rowView["Price"] + string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString()), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                            }

                            rowView["TotalAmount"] = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludingTAX ? CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderDetail.CombinedTotalAmount);
                        }

                        rowView["ImageVisible"] = salesOrderDetail.Quantity;

                        table.Rows.Add(rowView);
                    }

                    // When the cart holds a quoted product, the whole totals panel is hidden, so
                    // no subtotal or reward points are shown.
                    if (salesOrderSet.HasQuotedProduct)
                    {
                        this.TotalAmountPanel.Visible = false;
                    }
                    else
                    {
                        this.TotalAmountPanel.Visible = true;

                        // The subtotal text uses the same mode-dependent formatting as above.
                        this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludingTAX ? CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.SubTotalAmount, salesOrderSet.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.SubTotalAmount);

                        // The rewards panel needs both the rewards-point and reward-order flags to
                        // be true.
                        this.RewardsPointQualifiedPanel.Visible = config.RewardsPointActive && config.RewardsPointRewardOrderActive;

                        if (this.RewardsPointQualifiedPanel.Visible)
                        {
                            // CalculatePointEarnings must run before RewardsPointsQualified is
                            // read below, since the label takes its value from the set after this
                            // call.
                            new Fenrotor.Business.Fenrotor.SolmeTec.RewardsPointController().CalculatePointEarnings(salesOrderSet, base.PortalId);

                            this.RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString();
                        }
                    }

                    this.SalesOrderDetailGridView.DataSource = table;
                    this.SalesOrderDetailGridView.DataBind();
                }
                else
                {
                    // With the detail view turned off, only the grid is hidden; the count and
                    // subtotal set above still show.
                    this.CartDetailViewPanel.Visible = false;
                }
            }

            // The session key is suffixed with the portal ID, so each portal keeps its own last
            // count. The message appears only when a stored count exists and differs from the
            // current one, so a first visit never shows it.
            if (SessionStore.GetValue(Global.SessionKeys.LastCartTotalQuantity + "_" + base.PortalId) != null && (string)SessionStore.GetValue(Global.SessionKeys.LastCartTotalQuantity + "_" + base.PortalId) != this.SalesOrderDetailCountLabel.Text)
            {
                this.CartModifiedMessageLabel.Visible = true;
            }
            else
            {
                this.CartModifiedMessageLabel.Visible = false;
            }

            // The count is saved only when there is no page action query value. On requests that
            // carry one, the previous count stays in session and the modified message keeps
            // showing until a request without it.
            if (string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PageAction]))
            {
                SessionStore.SetValue(Global.SessionKeys.LastCartTotalQuantity + "_" + base.PortalId, SalesOrderDetailCountLabel.Text);
            }
        }
    }
}
