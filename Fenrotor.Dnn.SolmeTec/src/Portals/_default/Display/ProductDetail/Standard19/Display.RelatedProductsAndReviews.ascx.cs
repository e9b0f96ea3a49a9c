/*
 * Fills two data-bound lists on a product detail page for the `product` field: related products,
 * with image, link, review rating and a price shaped by promotion, tax mode and display flags, and
 * the product's approved reviews with their rounded average rating. Both loaders do nothing when
 * `product` is null and read the page's `PortalId`, `UserInfo` and `Request` for availability and
 * pricing checks. For each related product, the promotion calculation and optional tax estimate
 * run before the variant's promotion and tax prices are read. The add-to-quote button runs the
 * add-to-cart handler.
 */
using DotNetNuke.Application;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
	{
		#region Private Methods

		/// <summary>
		/// Adds one row per related product that passes the product-level availability check and
		/// has at least one variant that passes its own check. Binds the rows and shows the panel
		/// only when some row exists. When `product` is null, panel visibility is left untouched.
		/// </summary>
		private void LoadRelatedProducts()
		{
			if (product != null)
			{
				// Thumbnail width for the related gallery comes from configuration, not from the
				// images themselves.
				RelatedProductGalleryImageWidth = Configuration.GalleryProductsThumbnailWidth;

				List<Product> relatedProductList =
					productController.GetActivePublishedRelatedProductsByProduct(product.ProductID).ToList();

				// Create DataTable & All the columns
				DataTable productDataTable = new DataTable();

				// Columns added without a type default to string, so flags and formatted prices
				// are stored as text. Only ProductDisplayOrder, Price and ProductReviewRating are
				// numeric.
				productDataTable.Columns.Add(Global.DataFieldNames.ProductName); // [0]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductDisplayOrder, typeof(int)); // [1]
				productDataTable.Columns.Add(Global.DataFieldNames.Price, typeof(decimal)); // [2]
				productDataTable.Columns.Add(Global.DataFieldNames.PriceText); // [3]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductAlternateTextImage); // [4]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductImage); // [5]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductTeaserUrl); // [6]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductDetailUrl); // [7]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductReviewRatingGreaterThanZero); // [8]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductReviewRating, typeof(decimal)); // [9]
				productDataTable.Columns.Add(Global.DataFieldNames.ProductThumbnailImageThere); // [10]
				productDataTable.Columns.Add(Global.DataFieldNames.PriceActionType); // [11]
				productDataTable.Columns.Add(Global.DataFieldNames.PricePlus); // [12]
				productDataTable.Columns.Add(Global.DataFieldNames.PriceFormatted); // [13]
				productDataTable.Columns.Add(Global.DataFieldNames.RecurringInterval); // [14]
				productDataTable.Columns.Add(Global.DataFieldNames.StrikeoutPriceFormatted); // [15]
				productDataTable.Columns.Add(Global.DataFieldNames.StrikeoutPriceGreaterThanZero); // [16]
				productDataTable.Columns.Add(Global.DataFieldNames.StrikeoutPricePlus); // [17]

				// Create the Product Review Rating List
				Dictionary<int, double> productReviewRatingList =
						new ProductReviewController().GetProductAverageOverallRatings(relatedProductList.Select(p => p.ProductID).ToList());

				// Fetches galleries for all related products in one call. Each row picks its own
				// gallery by ProductID further down.
				List<Gallery> galleryList =
					new GalleryController().GetDefaultGalleriesByProducts(
					relatedProductList.Select(p => p.ProductID).ToList(), GalleryFormatType.Main);

				// Create the product view list
				Dictionary<int, ProductVariant> activePublishedProductViewList = new Dictionary<int, ProductVariant>();

				// Keeps the first variant of each product that is available for purchase; the
				// break stops at that variant. Products with no such variant get no dictionary
				// entry and are skipped by the TryGetValue below.
				foreach (Product product in relatedProductList)
				{
					foreach (ProductVariant pView in productVariantController.GetCachedActivePublishedProductVariantsByProduct(PortalId, product.ProductID))
					{
						if (productVariantController.IsAvailableForPurchase(pView, null, UserInfo, Request.UserHostAddress, PortalId))
						{
							activePublishedProductViewList[product.ProductID] = pView;
							break;
						}
					}
				}

				foreach (Product p in relatedProductList)
				{
					// A separate availability check on the product itself; both this check and a
					// cached variant are needed before a row is built.
					if (productController.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId))
					{
						ProductVariant productView = null;
						if (activePublishedProductViewList.TryGetValue(p.ProductID, out productView))
						{
							DataRow productViewRow = productDataTable.NewRow();

							productViewRow[Global.DataFieldNames.ProductName] = ContentLocale.GetValue(p.Name);
							productViewRow[Global.DataFieldNames.ProductDisplayOrder] = p.DisplayOrder;
							// Alternate text starts as the product name and is replaced by the
							// gallery's own alternate text when a gallery exists.
							productViewRow[Global.DataFieldNames.ProductAlternateTextImage] = ContentLocale.GetValue(p.Name);

							// If several galleries share the ProductID, only the first is used.
							Gallery gallery =
								galleryList.Where(g => g.ProductID == p.ProductID).FirstOrDefault();

							if (gallery != null)
							{
								// Path is root + portal id + "/" + gallery directory + file. For
								// example, root "/S/", portal 0, directory "P/" and file "a.jpg"
								// give "/S/0/P/a.jpg".
								productViewRow[Global.DataFieldNames.ProductImage] = Configuration.StorefrontRootDirectory + PortalId + "/" + Configuration.GalleryProductsDirectory + ContentLocale.GetValue(gallery.MediaFile);
								productViewRow[Global.DataFieldNames.ProductAlternateTextImage] = ContentLocale.GetValue(gallery.AlternateText);
								productViewRow[Global.DataFieldNames.ProductThumbnailImageThere] = true;
							}
							else
							{
								productViewRow[Global.DataFieldNames.ProductThumbnailImageThere] = false;
							}

							#region Product Url & Related

							List<string> urlParameters = new List<string>();

							// The query value is built from the id plus the localized UrlName,
							// falling back to the localized Name when UrlName is empty. It is
							// URL-encoded before joining.
							urlParameters.Add(Global.QueryStringKeys.ProductID + "="
								+ Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue
									(p.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));

							// Uses the page's productDetailTabID unless the product sets
							// ProductDetailUrl. That value must be a numeric tab id, since
							// int.Parse throws on anything else, and it is mapped to the localized
							// tab.
							productViewRow[Global.DataFieldNames.ProductTeaserUrl]
								= Globals.NavigateURL(
								String.IsNullOrEmpty(p.ProductDetailUrl) ?
									productDetailTabID : Fenrotor.Dnn.Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId),
								"", urlParameters.ToArray());

							// The teaser and detail links always hold the same URL.
							productViewRow[Global.DataFieldNames.ProductDetailUrl] = productViewRow[Global.DataFieldNames.ProductTeaserUrl];

							#endregion

							// The variant's default quantity is the quantity the promotion is
							// calculated for.
							int purchaseQuantity = productView.DefaultQuantity;

							salesPromotionController.CalculateProductPromotion(productView, purchaseQuantity, null, null, null, PortalId, UserInfo, Request.UserHostAddress);

							// Tax is estimated only when prices are shown tax-inclusive, using the
							// portal's default country code and a Transaction origin.
							if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
							{
								new TaxClassController().EstimateProductTax(p, productView, null, null, null, PortalId,
									Global.GetDefaultCountry(PortalId).IsoAlpha2Code,
									Request.UserHostAddress, UserInfo, SalesOrderOriginType.Transaction);
							}

							if (Configuration.ProductReviewsActive && p.AllowProductReview)
							{
								productViewRow[Global.DataFieldNames.ProductReviewRatingGreaterThanZero] = true;
								// Looks up this product's average and rounds it with Math.Round's
								// default to-even rule, so 4.6 gives 5 and 4.5 gives 4. A product
								// with no entry gets 0. The flag is true whenever reviews are
								// enabled here, even when the stored rating is 0.
								productViewRow[Global.DataFieldNames.ProductReviewRating] = productReviewRatingList.Where(r => r.Key == p.ProductID).Any() ? System.Math.Round(System.Convert.ToDouble(productReviewRatingList.Where(r => r.Key == p.ProductID).FirstOrDefault().Value)) : 0;
							}
							else
							{
								productViewRow[Global.DataFieldNames.ProductReviewRatingGreaterThanZero] = false;
								productViewRow[Global.DataFieldNames.ProductReviewRating] = 0;
							}

							// With a promotion, Price holds the promotion amount and the strikeout
							// fields show the regular price formatted. PriceFormatted below shows
							// the promotion price.
							if (productView.PromotionPrice != null)
							{
								// Strikeout shows the regular price. In tax-inclusive mode both
								// the net and the tax-inclusive amounts are passed to the
								// formatter.
								productViewRow[Global.DataFieldNames.StrikeoutPriceFormatted] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ?
									CurrencyController.Instance.FormatCurrency(PortalId, (decimal)productView.Price, (decimal)productView.PriceWithTax) :
									CurrencyController.Instance.FormatCurrency(PortalId, (decimal)productView.Price);

								productViewRow[Global.DataFieldNames.StrikeoutPriceGreaterThanZero] = true;
								// The marker is the shared currency string with "strike" appended.
								productViewRow[Global.DataFieldNames.StrikeoutPricePlus] = Global.LocalizedStrings.Currency + "strike";

								productViewRow[Global.DataFieldNames.Price] =
									(Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? (decimal)productView.PromotionPriceWithTax : (decimal)productView.PromotionPrice);
							}
							else
							{
								productViewRow[Global.DataFieldNames.StrikeoutPriceFormatted] = "";
								productViewRow[Global.DataFieldNames.StrikeoutPriceGreaterThanZero] = false;
								productViewRow[Global.DataFieldNames.StrikeoutPricePlus] = "";

								// Without a promotion, Price holds the regular amount, net or
								// tax-inclusive according to the display mode.
								productViewRow[Global.DataFieldNames.Price] =
									(Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? (decimal)productView.PriceWithTax : (decimal)productView.Price);
							}

							// The ?? falls back to the regular price when there is no promotion,
							// so this matches the amount stored in Price.
							productViewRow[Global.DataFieldNames.PriceFormatted] =
								(Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ?
									CurrencyController.Instance.FormatCurrency(PortalId, (decimal)(productView.PromotionPrice ?? productView.Price), (decimal)(productView.PromotionPriceWithTax ?? productView.PriceWithTax)) :
									CurrencyController.Instance.FormatCurrency(PortalId, (decimal)(productView.PromotionPrice ?? productView.Price)));

							// Interval 0 means not recurring. For interval 1 the count argument is
							// an empty string; for 3 it is 3. The interval type name is localized
							// from its own resource file.
							if (productView.RecurringInterval == 0)
							{
								productViewRow[Global.DataFieldNames.RecurringInterval] = "";
							}
							else
							{
								productViewRow[Global.DataFieldNames.RecurringInterval] =
									String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
									productView.RecurringInterval == 1 ? "" : (object)productView.RecurringInterval, Localization.GetString(productView.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
							}

							// Defaults to the numeric price. It is replaced by the String marker
							// when the variant carries price text.
							productViewRow[Global.DataFieldNames.PriceActionType] = productViewRow[Global.DataFieldNames.Price];

							// Localized price text replaces the formatted price, the strikeout and
							// the recurring interval.
							if (!String.IsNullOrEmpty(ContentLocale.GetValue(productView.PriceText)))
							{
								productViewRow[Global.DataFieldNames.PriceText] = ContentLocale.GetValue(productView.PriceText);
								productViewRow[Global.DataFieldNames.PriceActionType] = Global.PriceActionTypes.String;
								productViewRow[Global.DataFieldNames.PriceFormatted] = "";
								productViewRow[Global.DataFieldNames.StrikeoutPriceFormatted] = "";
								productViewRow[Global.DataFieldNames.RecurringInterval] = "";
							}

							// Runs after the price-text override, so hiding the price wins over
							// it. The numeric Price column and the strikeout flag keep their
							// values.
							if (!p.ShowPrice)
							{
								productViewRow[Global.DataFieldNames.PriceText] = "";
								productViewRow[Global.DataFieldNames.PriceActionType] = "";
								productViewRow[Global.DataFieldNames.PriceFormatted] = "";
								productViewRow[Global.DataFieldNames.StrikeoutPriceFormatted] = "";
								productViewRow[Global.DataFieldNames.RecurringInterval] = "";
							}

							productDataTable.Rows.Add(productViewRow);
						}
					}
				}

				// Set the view
				if (productDataTable.Rows.Count > 0)
				{
					// The sort is set on DefaultView, which is what binding a DataTable lists, so
					// rows appear by name rather than by display order.
					productDataTable.DefaultView.Sort = Global.DataFieldNames.ProductName + " ASC";
					RelatedProductListView.DataSource = productDataTable;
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
		/// Lists only approved reviews, with the date converted to the portal's time zone and a
		/// reviewer name, then sets the average rating control.
		/// </summary>
		private void LoadProductReviews()
		{
			if (product != null)
			{
				ProductReviewController productReviewController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductReviewController();

				// Create DataTable & All the columns
				DataTable productReviewDataTable = new DataTable();

				productReviewDataTable.Columns.Add(Global.DataFieldNames.ProductReviewRating, typeof(decimal)); // [0]
				productReviewDataTable.Columns.Add(Global.DataFieldNames.ProductReviewDate); // [1]
				productReviewDataTable.Columns.Add(Global.DataFieldNames.ProductReviewByWhom); // [2]
				productReviewDataTable.Columns.Add(Global.DataFieldNames.ProductReviewTitle); // [3]
				productReviewDataTable.Columns.Add(Global.DataFieldNames.ProductReviewComment); // [4]

				IQueryable<ProductReview> qProductReviewList = productReviewController.GetProductReviewsByProduct(product.ProductID);
				// The Approved filter is applied to the IQueryable before the list is
				// materialized.
				List<ProductReview> productReviewList = qProductReviewList.Where(r => r.Approved).ToList();

				foreach (ProductReview productReview in productReviewList)
				{
					DataRow productReviewRow = productReviewDataTable.NewRow();

					productReviewRow[Global.DataFieldNames.ProductReviewRating] = productReview.OverallRating;
					// CreateDate is treated as UTC and shown in MM/dd/yyyy form in the portal's
					// time zone.
					productReviewRow[Global.DataFieldNames.ProductReviewDate] = TimeZoneInfo.ConvertTimeFromUtc(productReview.CreateDate, PortalSettings.TimeZone).ToString("MM/dd/yyyy");

					if (productReview.UserID != null)
					{
						// For a linked user, the display name is used. It falls back to the stored
						// first and last name when no user is found for that id.
						DotNetNuke.Entities.Users.UserInfo reviewUser = DotNetNuke.Entities.Users.UserController.GetUserById(PortalId, productReview.UserID.Value);
						productReviewRow[Global.DataFieldNames.ProductReviewByWhom] = reviewUser != null ? reviewUser.DisplayName : productReview.FirstName + " " + productReview.LastName;
					}
					else
					{
						productReviewRow[Global.DataFieldNames.ProductReviewByWhom] = productReview.FirstName + " " + productReview.LastName;
					}

					productReviewRow[Global.DataFieldNames.ProductReviewTitle] = ContentLocale.GetValue(productReview.Title);

					// The comment is HTML-encoded before "\r\n" becomes "<br />", so only that tag
					// is live markup. A lone "\n" is left as is, and a null comment becomes "".
					productReviewRow[Global.DataFieldNames.ProductReviewComment] =
						ContentLocale.GetValue(productReview.Comment) == null ? "" : Server.HtmlEncode(ContentLocale.GetValue(productReview.Comment)).Replace("\r\n", "<br />");

					productReviewDataTable.Rows.Add(productReviewRow);
				}

				// Binds even when there are no approved reviews, so an empty table still replaces
				// any earlier list.
				ProductReviewListView.DataSource = productReviewDataTable;
				ProductReviewListView.DataBind();

				// Update the Prdouct Average Overall Rating
				if (productReviewList.Count() > 0)
				{
					// Each rating is cast to int before averaging, then rounded to even. For
					// example, 4, 5 and 5 average 4.67 and give 5, while 4 and 5 average 4.5 and
					// give 4.
					ProductReviewAverageOverallRatingDnnRating.Value = (int)System.Math.Round(productReviewList.Select(pr => (int)pr.OverallRating).Average());
				}
				else
				{
					ProductReviewAverageOverallRatingDnnRating.Value = 0;
				}
			}
		}

		#endregion

		#region Event Handlers

		#region Product Detail Standard Actions

		/// <summary>
		/// The quote button passes its own sender and arguments straight to the add-to-cart
		/// handler.
		/// </summary>
		protected void AddToQuoteLinkButton_Click(object sender, EventArgs e)
		{
			AddToCartLinkButton_Click(sender, e);
		}

		#endregion
	
        #endregion
		
	}
}
