/*
 * Builds the related-products list on a product detail page. It loads the active published
 * products related to the shared `product` field, then fetches their average ratings, default
 * galleries and variants in batches, so there is no query per product. A first pass keeps, for
 * each related product, the first variant that is available for purchase. A second pass turns each
 * purchasable product that has such a variant into a `DataTable` row. Each row holds the image,
 * the detail link, the promotion and tax-aware prices, the rating and the recurring-interval text.
 * The rows are sorted by display order and bound to `RelatedProductListView`, and the panel is
 * shown or hidden depending on whether any rows were produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;

using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard9
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// When `product` is null the method returns without touching `RelatedProductPanel`, so the
        /// panel keeps whatever visibility it already had.
        /// </summary>
        private void BindRelatedProductList()
        {
            if (product != null)
            {
                RelatedProductGalleryImageWidth = Configuration.GalleryProductsThumbnailWidth;

                ProductController productController = new ProductController();
                // `ToList` materializes the related products once, so the several `Select`
                // projections and both loops below read the same list without querying again.
                var relatedProducts = productController.GetActivePublishedRelatedProductsByProduct(product.ProductID).ToList();

                // create data table
                DataTable dataTable = new DataTable();

                dataTable.Columns.Add("ModuleID");
                // `DisplayOrder` is typed as `int` so the later sort is numeric (2 before 10);
                // columns added without a type are string columns.
                dataTable.Columns.Add("DisplayOrder", typeof(int));
                dataTable.Columns.Add("Price", typeof(decimal));
                dataTable.Columns.Add("Name");
                dataTable.Columns.Add("PageTitle");
                dataTable.Columns.Add("AlternateText");
                dataTable.Columns.Add("GalleryImageUrl");
                // `HasGallery` is an untyped (string) column, so the booleans assigned to it are
                // stored as text.
                dataTable.Columns.Add("HasGallery");
                dataTable.Columns.Add("ProductDetailUrl");
                dataTable.Columns.Add("ShortDescription");
                dataTable.Columns.Add("FormattedPrice");
                dataTable.Columns.Add("PromotionPriceExists");
                dataTable.Columns.Add("DisplayPromotionPrice");
                dataTable.Columns.Add("TrueDisplayPrice");
                dataTable.Columns.Add("PriceRecurringInterval");
                dataTable.Columns.Add("AllowRatings");
                dataTable.Columns.Add("AverageRating");
                dataTable.Columns.Add("IsRatedByCurrentUser");
                dataTable.Columns.Add("RatedByCurrentUserRatingValue");

                SalesPromotionController salesPromotionController = new SalesPromotionController();
                ProductReviewController productReviewController = new ProductReviewController();

                // Average ratings are fetched once for every related product ID and are matched
                // later by `Key` against each product's ID.
                var productAverageRatings = productReviewController.GetProductAverageOverallRatings(relatedProducts.Select(p => p.ProductID).ToList());

                GalleryController galleryController = new GalleryController();
                // Default galleries for all related products come back in one list and are matched
                // to products later through each gallery's `ParentKey`.
                var galleries = galleryController.GetDefaultGalleriesByProducts(relatedProducts.Select(p => p.ProductID).ToList(), GalleryFormatType.ProductImageMedium);

                ProductVariantController productVariantController = new ProductVariantController();
                // If the host performance setting is `NoCaching`, variants are read directly;
                // otherwise the cached call scoped to `PortalId` is used. Either way `ToLookup`
                // groups them by `ProductID`, and indexing a lookup with an absent key gives an
                // empty sequence rather than an error.
                var productVariantsByProducts = DotNetNuke.Entities.Host.Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching
                    ? productVariantController.GetActivePublishedProductVariants(relatedProducts.Select(p => p.ProductID).ToList()).ToLookup(p => p.ProductID)
                    : productVariantController.GetCachedActivePublishedProductVariants(relatedProducts.Select(p => p.ProductID).ToList(), PortalId).ToLookup(p => p.ProductID);

                // find the first available published product variant
                Dictionary<int, ProductVariant> availableProductVariantLookup = new Dictionary<int, ProductVariant>();

                // For each product, the loop keeps the first variant (in lookup order) that passes
                // `IsAvailableForPurchase` and stops there. A product with no such variant gets no
                // dictionary entry and is therefore left out of the table.
                foreach (Product relatedProduct in relatedProducts)
                {
                    foreach (ProductVariant v in productVariantsByProducts[relatedProduct.ProductID])
                    {
                        // find variant on hand
                        if (productVariantController.IsAvailableForPurchase(v, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            // product variant exists for the product
                            availableProductVariantLookup[relatedProduct.ProductID] = v;
                            break;
                        }
                    }
                }

                // The second pass applies the product-level purchase check, so a product is listed
                // only when both the product and one of its variants pass.
                foreach (Product relatedProduct in relatedProducts)
                {
                    // check permission
                    if (!productController.IsAvailableForPurchase(relatedProduct, null, UserInfo, Request.UserHostAddress, PortalId))
                        continue;

                    ProductVariant productVariant = null;

                    // product variant exists for the product
                    if (availableProductVariantLookup.TryGetValue(relatedProduct.ProductID, out productVariant))
                    {
                        DataRow drNew = dataTable.NewRow();
                        drNew["ModuleID"] = ModuleId;
                        drNew["DisplayOrder"] = relatedProduct.DisplayOrder;
                        drNew["Name"] = ContentLocale.GetValue(relatedProduct.Name);

                        // This is a linear search over all galleries. Each `ParentKey` is
                        // localized and compared as text with the product ID, so product 42
                        // matches a gallery whose `ParentKey` is "42", and the first match wins.
                        Gallery gallery = galleries.Where(g => ContentLocale.GetValue(g.ParentKey) == relatedProduct.ProductID.ToString()).FirstOrDefault();

                        if (gallery != null)
                        {
                            drNew["GalleryImageUrl"] = "~/Imagehandler.ashx?PortalId=" + PortalId + "&file=" + ContentLocale.GetValue(gallery.MediaFile);
                            drNew["AlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                            drNew["HasGallery"] = true;
                        }
                        else
                        {
                            // Without a gallery, `GalleryImageUrl` and `AlternateText` stay
                            // `DBNull` in the row.
                            drNew["HasGallery"] = false;
                        }

                        List<string> args = new List<string>();
                        // The query argument pairs the `ProductID` key with
                        // `Util.OptimizeQueryValue` applied to the product ID and the localized
                        // `UrlName`, falling back to the localized `Name` when `UrlName` is empty.
                        // The whole value is URL-encoded.
                        args.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(relatedProduct.ProductID.ToString(),
                            string.IsNullOrEmpty(ContentLocale.GetValue(relatedProduct.UrlName)) ? ContentLocale.GetValue(relatedProduct.Name) : ContentLocale.GetValue(relatedProduct.UrlName))));

                        // The product's `ProductDetailUrl` holds a tab ID as text. When it is
                        // empty the module's `productDetailTabID` is used; otherwise it goes
                        // through `int.Parse`, which throws on non-numeric text, and is then
                        // mapped to the localized tab for this portal.
                        drNew["ProductDetailUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(relatedProduct.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(relatedProduct.ProductDetailUrl), PortalId), null, args.ToArray());
                        drNew["ShortDescription"] = ContentLocale.GetValue(relatedProduct.Summary);

                        int quantity = productVariant.DefaultQuantity; // start with the default quantity

                        // The promotion is calculated for the variant's default quantity before
                        // the pricing block below reads the variant's promotion fields.
                        salesPromotionController.CalculateProductPromotion(productVariant, quantity, null, null, null, PortalId, UserInfo, Request.UserHostAddress);

                        // Tax is estimated only in inclusive-tax mode, using the portal's default
                        // country ISO alpha-2 code. That is the same mode in which the
                        // `PriceWithTax` and `PromotionPriceWithTax` values are read below.
                        if (Configuration.GeneralPriceDisplayMode == Constants.PriceDisplayMode.InclusiveTax)
                        {
                            TaxClassController taxController = new TaxClassController();
                            taxController.EstimateProductTax(relatedProduct, productVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Web);
                        }

                        // rating

                        if (Configuration.ProductReviewsActive && relatedProduct.AllowProductReview)
                        {
                            // The rating lookup searches the averages by product ID. Because
                            // `AverageRating` is a string column, the rounded value is stored as
                            // text.
                            drNew["AllowRatings"] = true;
                            // System.Math.Round uses banker's rounding by default, so 3.5 becomes 4 but
                            // 2.5 becomes 2. A product with no entry in the ratings shows 0.
                            drNew["AverageRating"] = productAverageRatings.Where(p => p.Key == relatedProduct.ProductID).Any() ?
                                System.Math.Round(productAverageRatings.Where(p => p.Key == relatedProduct.ProductID).FirstOrDefault().Value) // rounds value
                                : 0;
                        }
                        else
                        {
                            drNew["AllowRatings"] = false;
                            // A rating of 0 is stored when reviews are disabled in the
                            // configuration or not allowed for this product.
                            drNew["AverageRating"] = 0;
                        }

                        // pricing
                        if (productVariant.PromotionPrice.HasValue)
                        {
                            drNew["PromotionPriceExists"] = true;
                            // In this method `DisplayPromotionPrice` always carries the same value
                            // as `PromotionPriceExists`.
                            drNew["DisplayPromotionPrice"] = true;
                            // In inclusive-tax mode `PromotionPriceWithTax` is unwrapped with
                            // `.Value`, so this branch expects it to be set whenever
                            // `PromotionPrice` is.
                            drNew["TrueDisplayPrice"] = Configuration.GeneralPriceDisplayMode == Constants.PriceDisplayMode.InclusiveTax
                                ? productVariant.PromotionPriceWithTax.Value
                                : productVariant.PromotionPrice.Value;
                        }
                        else
                        {
                            // Without a promotion TrueDisplayPrice falls back to the regular price,
                            // with or without tax according to the display mode.
                            drNew["PromotionPriceExists"] = false;
                            drNew["DisplayPromotionPrice"] = false;
                            drNew["TrueDisplayPrice"] = Configuration.GeneralPriceDisplayMode == Constants.PriceDisplayMode.InclusiveTax
                                ? productVariant.PriceWithTax
                                : productVariant.Price;
                        }

                        // FormattedPrice is the regular price (struck through beside a promotion).
                        drNew["FormattedPrice"] = Configuration.GeneralPriceDisplayMode == Constants.PriceDisplayMode.InclusiveTax
                            ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.Price, productVariant.PriceWithTax)
                            : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.Price);

                        // A recurring interval of 0 means a one-off price, so no interval text is
                        // shown.
                        if (productVariant.RecurringInterval == 0)
                        {
                            drNew["PriceRecurringInterval"] = "";
                        }
                        else
                        {
                            // The shared format string gets the interval count and the localized
                            // interval-type name. The count is left blank when it is 1; for
                            // example, an interval of 3 passes "3", while an interval of 1 passes
                            // "".
                            drNew["PriceRecurringInterval"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                                    productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(),
                                    Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                        }
                        // `PageTitle` reuses the localized summary already stored in
                        // `ShortDescription`.
                        drNew["PageTitle"] = drNew["ShortDescription"];

                        dataTable.Rows.Add(drNew);
                    }
                }

                if (dataTable.Rows.Count > 0)
                {
                    // Sorting the `DefaultView` takes effect because binding a `DataTable`
                    // enumerates its default view.
                    dataTable.DefaultView.Sort = "DisplayOrder";
                    RelatedProductListView.DataSource = dataTable;
                    RelatedProductListView.DataBind();

                    RelatedProductPanel.Visible = true;
                }
                else
                {
                    // When no product qualifies, the panel is hidden and the list view is not
                    // data-bound at all.
                    RelatedProductPanel.Visible = false;
                }
            }
        }
    }
}
