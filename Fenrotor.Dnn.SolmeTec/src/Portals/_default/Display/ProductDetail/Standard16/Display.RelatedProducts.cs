/*
 * Builds and binds the related-products list shown on a product detail page, as one partial piece
 * of the Display module. RelatedProductBinding loads the current product's active published
 * related products, fetches their ratings, default galleries and variants in bulk, then writes one
 * DataTable row per product that passes the purchase checks. Each row carries the name, link,
 * image, rating and price texts, adjusted for the portal's price display mode, promotions, custom
 * price text and the product's ShowPrice flag. The table is sorted by display order and bound to
 * RelatedProductListView, and RelatedProductPanel is shown only when at least one row exists.
 */
#region Using Directives

using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Reads the page's product, productController, productVariantController,
        /// salesPromotionController and productDetailTabID, so these must be set before it runs.
        /// </summary>
        private void RelatedProductBinding()
        {
            // Any GeneralPriceDisplayMode other than this value takes the branches that use the
            // variant's net Price and PromotionPrice instead of the with-tax fields.
            const int PriceDisplayModeIncludingTax = 2;

            // With no current product nothing is queried and RelatedProductPanel's visibility is
            // left unchanged.
            if (product != null)
            {
                // Copies the thumbnail width from configuration into
                // RelatedProductGalleryImageWidth before binding.
                RelatedProductGalleryImageWidth = Configuration.GalleryProductsThumbnailWidth;

                List<Business.Fenrotor.SolmeTec.Product> products = productController.GetActivePublishedRelatedProductsByProduct(product.ProductID).ToList();
                // Columns added without a type are strings, so the booleans and decimals assigned
                // to them later are stored as their text form, such as "True". DisplayOrder is
                // typed int so the final sort is numeric.
                var relatedProductTable = new DataTable();
                relatedProductTable.Columns.Add(Resources.Name);
                relatedProductTable.Columns.Add(Resources.DisplayOrder, typeof(int));
                relatedProductTable.Columns.Add(Resources.Price, typeof(decimal));
                relatedProductTable.Columns.Add(Resources.Thumbnail);
                relatedProductTable.Columns.Add(Resources.ProductLinkUrl);
                relatedProductTable.Columns.Add(Resources.HasImage);
                relatedProductTable.Columns.Add(Resources.ImageSrc);
                relatedProductTable.Columns.Add(Resources.ImageAlternateText);
                relatedProductTable.Columns.Add(Resources.RelatedProductUrl);
                relatedProductTable.Columns.Add(Resources.ProductReviewCount, typeof(decimal));
                relatedProductTable.Columns.Add(Resources.HasProductReviewCount);
                relatedProductTable.Columns.Add(Resources.PromotionPrice);
                relatedProductTable.Columns.Add(Resources.FormattedPromotionPrice);
                relatedProductTable.Columns.Add(Resources.PromotionPriceText);
                relatedProductTable.Columns.Add(Resources.HasPromotionPrice);
                relatedProductTable.Columns.Add(Resources.FormattedPrice);
                relatedProductTable.Columns.Add(Resources.RecurringBillingText);
                relatedProductTable.Columns.Add(Resources.FormattedPricingText);

                var productReviewController = new ProductReviewController();
                // The ratings, galleries and variants are fetched once for all related product
                // IDs, which keeps the per-product loop below free of further queries.
                Dictionary<int, double> productAverageRatings = productReviewController.GetProductAverageOverallRatings(products.Select(x => x.ProductID).ToList());
                var galleryController = new GalleryController();
                List<Gallery> galleries = galleryController.GetDefaultGalleriesByProducts(products.Select(x => x.ProductID).ToList(), GalleryFormatType.MediumMedium);

                // When the host's performance setting allows caching, the cached, portal-scoped
                // variant query is used; otherwise the direct query runs. Either result is grouped
                // by ProductID.
                ILookup<int, ProductVariant> productVariants = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching
                                                                   ? productVariantController.GetCachedActivePublishedProductVariants(products.Select(x => x.ProductID).ToList(), PortalId).ToLookup(row => row.ProductID)
                                                                   : productVariantController.GetActivePublishedProductVariants(products.Select(x => x.ProductID).ToList()).ToLookup(row => row.ProductID);
                // Maps each product to its default variant: the first variant, in the order
                // returned, that is available for purchase for the current user and address.
                // Indexing an ILookup with an unknown key gives an empty sequence, so a product
                // without variants gets no entry.
                var productDefaultVariants = new Dictionary<int, ProductVariant>();
                foreach (Business.Fenrotor.SolmeTec.Product entityProduct in products)
                {
                    foreach (ProductVariant productVariant in productVariants[entityProduct.ProductID])
                    {
                        if (productVariantController.IsAvailableForPurchase(productVariant, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            productDefaultVariants[entityProduct.ProductID] = productVariant;
                            break;
                        }
                    }
                }

                foreach (Business.Fenrotor.SolmeTec.Product entityProduct in products)
                {
                    // A product needs both a product-level purchase check and a default variant
                    // from the map above to get a row; others are skipped, so the table can hold
                    // fewer rows than products.
                    if (productController.IsAvailableForPurchase(entityProduct, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        ProductVariant productVariant;
                        if (productDefaultVariants.TryGetValue(entityProduct.ProductID, out productVariant))
                        {
                            DataRow row = relatedProductTable.NewRow();
                            row[Resources.Name] = ContentLocale.GetValue(entityProduct.Name);
                            row[Resources.DisplayOrder] = entityProduct.DisplayOrder;
                            row[Resources.Thumbnail] = ContentLocale.GetValue(entityProduct.Name);

                            // Only the first gallery matching the product is used; without one,
                            // HasImage is false and the image source and alternate text stay
                            // unset.
                            Gallery defaultGallery = galleries.Where(x => x.ProductID == entityProduct.ProductID).FirstOrDefault();
                            if (defaultGallery != null)
                            {
                                row[Resources.ImageSrc] = "DesktopModules/SolmeTec/Fenrotor.Dnn.SolmeTec/Handler/GalleryMediumMedium.ashx?EcommerceID=" + PortalId + "&GalleryID=" + ContentLocale.GetValue(defaultGallery.MediaFile);
                                row[Resources.ImageAlternateText] = ContentLocale.GetValue(defaultGallery.AlternateText);
                                row[Resources.HasImage] = true;
                            }
                            else
                            {
                                row[Resources.HasImage] = false;
                            }

                            var relatedProductQueryStrings = new List<string>();
                            // The product ID query value is built from the ID and the localized
                            // UrlName, falling back to the localized Name when UrlName is empty,
                            // then URL-encoded.
                            relatedProductQueryStrings.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(entityProduct.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(entityProduct.UrlName))
                                                                                                                                                           ? ContentLocale.GetValue(entityProduct.Name)
                                                                                                                                                           : ContentLocale.GetValue(entityProduct.UrlName))));

                            // An empty ProductDetailUrl links to the module's productDetailTabID.
                            // Otherwise it is parsed as a tab ID and localized for the portal, so
                            // a non-numeric value makes Int32.Parse throw.
                            row[Resources.ProductLinkUrl] = DotNetNuke.Common.Globals.NavigateURL(String.IsNullOrEmpty(entityProduct.ProductDetailUrl)
                                                                                           ? productDetailTabID
                                                                                           : Util.GetLocalizedTabID(Int32.Parse(entityProduct.ProductDetailUrl), PortalId), null, relatedProductQueryStrings.ToArray());
                            row[Resources.RelatedProductUrl] = row[Resources.ProductLinkUrl];

                            // The variant's DefaultQuantity is the quantity passed to the
                            // promotion calculation.
                            var relatedProductQuantity = productVariant.DefaultQuantity;

                            //load promotions
                            salesPromotionController.CalculateProductPromotion(productVariant, relatedProductQuantity, null, null, null, PortalId, UserInfo, Request.UserHostAddress);

                            //load taxes
                            if (Configuration.GeneralPriceDisplayMode == PriceDisplayModeIncludingTax)
                            {
                                // The tax estimate uses the portal's default country and a
                                // view-cart origin, and runs only in the including-tax mode, where
                                // the with-tax price fields are read below.
                                var taxClassController = new TaxClassController();
                                taxClassController.EstimateProductTax(entityProduct, productVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.ViewCart);
                            }

                            //load product reviews
                            if (Configuration.ProductReviewsActive && entityProduct.AllowProductReview)
                            {
                                row[Resources.HasProductReviewCount] = true;
                                // A product with no ratings gets 0. Otherwise the average is
                                // rounded with System.Math.Round's default to-even rule, so 4.6 becomes
                                // 5, 3.5 becomes 4 and 2.5 becomes 2.
                                row[Resources.ProductReviewCount] = !productAverageRatings.Any(x => x.Key == entityProduct.ProductID)
                                                                        ? 0
                                                                        : System.Math.Round(productAverageRatings.Where(x => x.Key == entityProduct.ProductID).FirstOrDefault().Value);
                            }
                            else
                            {
                                row[Resources.HasProductReviewCount] = false;
                                row[Resources.ProductReviewCount] = 0;
                            }

                            // A non-null PromotionPrice marks the variant as promoted. In the
                            // including-tax mode PromotionPriceWithTax is then read with .Value as
                            // well.
                            if (productVariant.PromotionPrice != null)
                            {
                                row[Resources.FormattedPrice] = Configuration.GeneralPriceDisplayMode == PriceDisplayModeIncludingTax
                                                                    ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.PromotionPrice.Value, productVariant.PromotionPriceWithTax.Value)
                                                                    : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.PromotionPrice.Value);

                                row[Resources.HasPromotionPrice] = true;
                                row[Resources.PromotionPriceText] = Resources.PromotionPrice;
                                // FormattedPromotionPrice receives the raw decimal, with or
                                // without tax according to the display mode, not a
                                // currency-formatted string.
                                row[Resources.FormattedPromotionPrice] = Configuration.GeneralPriceDisplayMode == PriceDisplayModeIncludingTax ? productVariant.PromotionPriceWithTax.Value : productVariant.PromotionPrice.Value;
                            }
                            else
                            {
                                row[Resources.FormattedPrice] = "";
                                row[Resources.HasPromotionPrice] = false;
                                row[Resources.PromotionPriceText] = "";
                                // Without a promotion, the same column carries the regular price,
                                // again with tax in the including-tax mode.
                                row[Resources.FormattedPromotionPrice] = Configuration.GeneralPriceDisplayMode == PriceDisplayModeIncludingTax ? productVariant.PriceWithTax : productVariant.Price;
                            }

                            // Runs for every row after the promotion branches, so FormattedPrice
                            // always ends up as the formatted regular price unless the price-text
                            // or hidden-price steps clear it.
                            row[Resources.FormattedPrice] = Configuration.GeneralPriceDisplayMode == PriceDisplayModeIncludingTax
                                                                ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.Price, productVariant.PriceWithTax)
                                                                : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.Price);

                            // An interval of 0 gives no recurring text. An interval of 1 passes an
                            // empty number to the localized format, so only the interval type name
                            // shows; an interval of 3 passes "3" alongside the localized type
                            // name.
                            row[Resources.RecurringBillingText] = productVariant.RecurringInterval == 0
                                                                      ? ""
                                                                      : String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                                                                                      productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(),
                                                                                      Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));

                            // The pricing text is copied from the recurring billing text just set.
                            row[Resources.FormattedPricingText] = row["RecurringBillingText"];

                            // A non-empty localized PriceText is written into the PromotionPrice
                            // column, and the promotion flag, promotion texts and formatted price
                            // are cleared for this row.
                            if (!String.IsNullOrEmpty(ContentLocale.GetValue(productVariant.PriceText)))
                            {
                                row[Resources.PromotionPrice] = ContentLocale.GetValue(productVariant.PriceText);
                                row[Resources.HasPromotionPrice] = false;
                                row[Resources.PromotionPriceText] = "";
                                row[Resources.FormattedPromotionPrice] = "";
                                row[Resources.FormattedPrice] = "";
                            }

                            //display price hidden
                            if (!entityProduct.ShowPrice)
                            {
                                row[Resources.PromotionPrice] = "";
                                row[Resources.FormattedPrice] = "";
                                row[Resources.FormattedPromotionPrice] = "";
                                row[Resources.FormattedPricingText] = "";
                                row[Resources.RecurringBillingText] = "";
                            }

                            relatedProductTable.Rows.Add(row);
                        }
                    }
                }

                // DefaultView.Sort orders the bound rows by DisplayOrder without reordering the
                // table's own rows, so the list view sees them sorted by that integer column.
                if (relatedProductTable.Rows.Count > 0)
                {
                    relatedProductTable.DefaultView.Sort = Resources.DisplayOrder;
                    RelatedProductListView.DataSource = relatedProductTable;
                    RelatedProductListView.DataBind();
                    RelatedProductPanel.Visible = true;
                }
                else
                {
                    // With no qualifying rows nothing is bound and the whole related-products
                    // panel is hidden.
                    RelatedProductPanel.Visible = false;
                }
            }
        }
    }
}
