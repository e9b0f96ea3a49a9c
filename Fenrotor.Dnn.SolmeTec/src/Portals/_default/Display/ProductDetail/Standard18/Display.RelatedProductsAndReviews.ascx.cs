/*
 * Fills the product detail page's related-products list and its customer reviews list, each by
 * building an in-memory DataTable whose columns match the names the list templates bind to and
 * then data-binding it. Both binding methods do nothing while the page's product is null, and both
 * read shared page state such as the product, the portal, the current user, the request address
 * and the configuration. Related products are fetched once, their ratings and default galleries
 * are loaded in one batch each, and per-row pricing comes from a chosen default variant. The quote
 * button's click handler reuses the add-to-cart handler.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.EventQueue;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using ProductController = Fenrotor.Business.Fenrotor.SolmeTec.ProductController;
using ProductReview = Fenrotor.Business.Fenrotor.SolmeTec.ProductReview;
using ProductReviewController = Fenrotor.Business.Fenrotor.SolmeTec.ProductReviewController;
using SalesPromotionController = Fenrotor.Business.Fenrotor.SolmeTec.SalesPromotionController;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Methods

        /// <summary>
        /// Builds one row per related product that is active, published, purchasable and has a
        /// purchasable variant, then sorts, binds and shows the panel, or hides it when no row
        /// qualifies.
        /// </summary>
        private void BindRelatedProductListView()
        {
            if (product != null)
            {
                // Sets the thumbnail width from configuration before the list is bound.
                RelatedProductGalleryImageWidth = Configuration.GalleryProductsThumbnailWidth;

                // Materialized once because the product list is enumerated several times below.
                List<Product> activePublishedRelatedProducts = productController.GetActivePublishedRelatedProductsByProduct(product.ProductID).ToList();
                DataTable relatedProductsTable = new DataTable();
                relatedProductsTable.Columns.Add("Name");
                relatedProductsTable.Columns.Add("DisplayOrder", typeof(int));
                relatedProductsTable.Columns.Add("PriceNumeric", typeof(decimal));
                relatedProductsTable.Columns.Add("ProductImageAlternateText");
                relatedProductsTable.Columns.Add("NavigateUrl");
                relatedProductsTable.Columns.Add("ProductImageUrl");
                relatedProductsTable.Columns.Add("AlternateText");
                relatedProductsTable.Columns.Add("HasProductImage");
                relatedProductsTable.Columns.Add("Url");
                relatedProductsTable.Columns.Add("OverallRating", typeof(decimal));
                relatedProductsTable.Columns.Add("AllowProductReview");
                relatedProductsTable.Columns.Add("PromotionPrice");
                relatedProductsTable.Columns.Add("PriceCssClass");
                relatedProductsTable.Columns.Add("Value");
                relatedProductsTable.Columns.Add("HasPromotion");
                relatedProductsTable.Columns.Add("PriceFormatted");
                relatedProductsTable.Columns.Add("Interval");
                relatedProductsTable.Columns.Add("PriceText");

                // Loads average ratings for all related products in one call instead of one query
                // per product.
                Dictionary<int, double> productRatings = new ProductReviewController().GetProductAverageOverallRatings(activePublishedRelatedProducts.Select(p => p.ProductID).ToList());

                // Loads default galleries for all related products in one call, in the extra-small
                // image format.
                List<Gallery> galleries = new GalleryController().GetDefaultGalleriesByProducts(activePublishedRelatedProducts.Select(p => p.ProductID).ToList(), GalleryFormatType.ExtraSmall);

                // Maps product ID to the first variant of that product that is available for
                // purchase. The break keeps the first match in the order the variant list returns.
                // Products with no such variant get no entry and are skipped when rows are built.
                Dictionary<int, ProductVariant> defaultProductVariant = new Dictionary<int, ProductVariant>();
                foreach (Product activePublishedRelatedProduct in activePublishedRelatedProducts)
                {
                    foreach (ProductVariant productVariant in productVariantController.GetCachedActivePublishedProductVariantsByProduct(PortalSettings.PortalId, activePublishedRelatedProduct.ProductID))
                    {
                        if (productVariantController.IsAvailableForPurchase(productVariant, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            defaultProductVariant[activePublishedRelatedProduct.ProductID] = productVariant;
                            break;
                        }
                    }
                }

                foreach (Product p in activePublishedRelatedProducts)
                {
                    // Products must pass both this product-level purchase check and the
                    // variant-level check above.
                    if (productController.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        ProductVariant pv = null;
                        if (defaultProductVariant.TryGetValue(p.ProductID, out pv))
                        {
                            DataRow dr = relatedProductsTable.NewRow();
                            dr["Name"] = ContentLocale.GetValue(p.Name);
                            // DisplayOrder is the primary sort key applied once all rows exist.
                            dr["DisplayOrder"] = p.DisplayOrder;
                            dr["ProductImageAlternateText"] = ContentLocale.GetValue(p.Name);

                            // Takes the first gallery for this product. A product without one gets
                            // HasProductImage false and empty image fields.
                            Gallery firstActiveGallery = galleries.Where(g => g.ProductID == p.ProductID).FirstOrDefault();
                            if (firstActiveGallery != null)
                            {
                                // The image URL points to the image handler with the portal ID and
                                // the localized media file name as query values.
                                dr["ProductImageUrl"] = "DesktopModules/Fenrotor.Dnn.SolmeTec/Providers/ImageProviders/DnnResourceFilePackageImageProvider/GetImage.ashx?PortalID=" + PortalId.ToString() + "&MediaFile=" + ContentLocale.GetValue(firstActiveGallery.MediaFile);
                                dr["AlternateText"] = ContentLocale.GetValue(firstActiveGallery.AlternateText);
                                dr["HasProductImage"] = true;
                            }
                            else
                            {
                                dr["HasProductImage"] = false;
                            }

                            List<string> prms = new List<string>();
                            // The product ID value is built from the ID plus the localized URL
                            // name, falling back to the localized product name when the URL name
                            // is empty, and is then URL-encoded.
                            prms.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));
                            // A product with no ProductDetailUrl links to the page's default
                            // detail tab. Otherwise the value is parsed as a tab ID and localized,
                            // and int.Parse throws if it is not numeric.
                            dr["Url"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", prms.ToArray());
                            dr["NavigateUrl"] = dr["Url"];

                            //***************************************************************************************************************
                            // Calculate markdown for rule
                            //***************************************************************************************************************

                            int qty = pv.DefaultQuantity;

                            // Runs for the variant's default quantity, before the price block
                            // below reads the variant's promotion fields.
                            salesPromotionController.CalculateProductPromotion(pv, qty, null, null, null, PortalId, UserInfo, Request.UserHostAddress);


                            //***************************************************************************************************************
                            // Estimate taxes for pricing calculations for those users wanting to display product prices with tax included
                            //***************************************************************************************************************
                            if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax)
                            {
                                // Runs only in tax-inclusive display mode, the only mode in which
                                // the WithTax fields are read below.
                                new TaxClassController().EstimateProductTax(p, pv, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, SalesOrderOriginType.ShoppingCart);
                            }

                            //*****************************************************************
                            // Product reviews
                            //*****************************************************************
                            if (Configuration.ProductReviewsActive && p.AllowProductReview)
                            {
                                // The rating column is set only when reviews are active globally
                                // and allowed for this product. Otherwise the row shows rating 0
                                // with reviews off.
                                dr["AllowProductReview"] = true;
                                // Products missing from the ratings dictionary show 0. System.Math.Round
                                // rounds halves to even, so 2.5 shows 2 and 3.5 shows 4.
                                dr["OverallRating"] = productRatings.Any(pr => pr.Key == p.ProductID) ? System.Math.Round(productRatings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
                            }
                            else
                            {
                                dr["AllowProductReview"] = false;
                                dr["OverallRating"] = 0;
                            }


                            //*****************************************************************
                            // Unit price
                            //*****************************************************************
                            if (pv.PromotionPrice != null)
                            {
                                // With a promotion, PromotionPrice holds the formatted promotional
                                // price and PriceNumeric uses it. In tax-inclusive mode both use
                                // the tax-inclusive amounts.
                                dr["PromotionPrice"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, pv.PromotionPrice.Value, pv.PromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, pv.PromotionPrice.Value);
                                dr["HasPromotion"] = true;
                                dr["PriceCssClass"] = "DnnFormItemPriceValueOld";
                                dr["PriceNumeric"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? pv.PromotionPriceWithTax.Value : pv.PromotionPrice.Value;
                            }
                            else
                            {
                                dr["PromotionPrice"] = "";
                                dr["HasPromotion"] = false;
                                dr["PriceCssClass"] = "";
                                // Without a promotion, PriceNumeric is the regular price,
                                // tax-inclusive when that display mode is on.
                                dr["PriceNumeric"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? pv.PriceWithTax : pv.Price;
                            }

                            // PriceFormatted is always the regular price, even when a promotion
                            // exists.
                            dr["PriceFormatted"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, pv.Price, pv.PriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, pv.Price);

                            if (pv.RecurringInterval == 0)
                            {
                                dr["Interval"] = "";
                            }
                            else
                            {
                                // Fills the shared recurring-interval format with a count and a
                                // localized interval type name. An interval of 1 passes an empty
                                // count, and an interval of 3 passes "3".
                                dr["Interval"] = string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), pv.RecurringInterval == 1 ? "" : pv.RecurringInterval.ToString(), DotNetNuke.Services.Localization.Localization.GetString(pv.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                            }
                            // Value mirrors Interval so templates binding either column show the
                            // same text.
                            dr["Value"] = dr["Interval"];

                            // A non-empty localized price text replaces the formatted price and
                            // clears the promotion and interval texts. PriceNumeric and
                            // HasPromotion are left as they were.
                            if (!string.IsNullOrEmpty(ContentLocale.GetValue(pv.PriceText)))
                            {
                                dr["PriceFormatted"] = ContentLocale.GetValue(pv.PriceText);
                                dr["PriceCssClass"] = "DnnFormItemPriceText";
                                dr["PromotionPrice"] = "";
                                dr["Interval"] = "";
                                dr["Value"] = "";
                            }


                            // Checked after the price-text override, so hiding the price wins over
                            // price text. Numeric and flag columns stay set.
                            if (p.ShowPrice == false)
                            {
                                dr["PriceFormatted"] = "";
                                dr["PriceCssClass"] = "";
                                dr["PromotionPrice"] = "";
                                dr["Interval"] = "";
                                dr["Value"] = "";
                            }

                            relatedProductsTable.Rows.Add(dr);
                        }
                    }
                }

                if (relatedProductsTable.Rows.Count > 0)
                {
                    // The list binds through the table's DefaultView, so this sort applies to the
                    // rows shown. Equal display orders are ordered by name.
                    relatedProductsTable.DefaultView.Sort = "DisplayOrder ASC, Name ASC";
                    RelatedProductListView.DataSource = relatedProductsTable;
                    RelatedProductListView.DataBind();

                    RelatedProductPanel.Visible = true;
                }
                else
                {
                    RelatedProductPanel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Lists the product's approved reviews and sets the average rating control from those same
        /// reviews.
        /// </summary>
        private void BindProductReviewListView()
        {
            if (product != null)
            {
                ProductReviewController productReviewController = new ProductReviewController();

                DataTable productReviews = new DataTable();
                productReviews.Columns.Add("OverallRating", typeof(decimal));
                productReviews.Columns.Add("CreateDateFormatted");
                productReviews.Columns.Add("Submitter");
                productReviews.Columns.Add("Title");
                productReviews.Columns.Add("CommentWithLineBreaks");

                IQueryable<ProductReview> productReviewsIQueryable = productReviewController.GetProductReviewsByProduct(product.ProductID);

                // Despite its name, this list holds only reviews whose Approved flag is true. The
                // rows and the average below both use it.
                List<ProductReview> notApprovedProductReviewsIQueryable = productReviewsIQueryable.Where(pr => pr.Approved).ToList();

                foreach (ProductReview productReview in notApprovedProductReviewsIQueryable)
                {
                    DataRow newDataRow = productReviews.NewRow();
                    newDataRow["OverallRating"] = productReview.OverallRating;
                    // CreateDate is converted from UTC to the portal's time zone and shown with
                    // the "d" short-date pattern of the current culture.
                    newDataRow["CreateDateFormatted"] = TimeZoneInfo.ConvertTimeFromUtc(productReview.CreateDate, PortalSettings.TimeZone).ToString("d");

                    if (productReview.UserID != null)
                    {
                        UserInfo reviewUser = UserController.GetUserById(PortalId, productReview.UserID.Value);
                        // Shows the account's display name. If the user ID no longer resolves to a
                        // user, it falls back to the first and last names stored on the review.
                        newDataRow["Submitter"] = reviewUser != null ? reviewUser.DisplayName : productReview.FirstName + " " + productReview.LastName;
                    }
                    else
                    {
                        newDataRow["Submitter"] = productReview.FirstName + " " + productReview.LastName;
                    }

                    newDataRow["Title"] = ContentLocale.GetValue(productReview.Title);
                    // The comment is HTML-encoded before "\r\n" becomes a line-break tag, so that
                    // tag is the only markup added. Lone "\n" breaks stay unconverted. A null
                    // comment becomes empty.
                    newDataRow["CommentWithLineBreaks"] = ContentLocale.GetValue(productReview.Comment) == null ? "" : Server.HtmlEncode(ContentLocale.GetValue(productReview.Comment)).Replace("\r\n", "<br />");

                    productReviews.Rows.Add(newDataRow);
                }

                // Binding runs even with no rows, so the list is cleared rather than left stale.
                ProductReviewListView.DataSource = productReviews;
                ProductReviewListView.DataBind();

                if (notApprovedProductReviewsIQueryable.Count() > 0)
                {
                    // Averages the approved ratings and rounds half to even, so ratings 4 and 5
                    // average 4.5 and show 4. The value is passed through a string to get a
                    // decimal.
                    ProductReviewAverageOverallRatingDnnRating.Value = decimal.Parse(System.Math.Round(notApprovedProductReviewsIQueryable.Select(pr => pr.OverallRating).Average()).ToString());
                }
                else
                {
                    // With no approved reviews, the average control shows 0.
                    ProductReviewAverageOverallRatingDnnRating.Value = 0;
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Adding to a quote reuses the add-to-cart path with the same sender and arguments.
        /// </summary>
        protected void AddToQuoteLinkButton_Click(object sender, System.EventArgs e)
        {
            AddToCartLinkButton_Click(sender, e);
        }
        #endregion
    }
}
