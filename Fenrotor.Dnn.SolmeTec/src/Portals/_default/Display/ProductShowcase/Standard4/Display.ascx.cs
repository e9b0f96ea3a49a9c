/*
 * Builds a product showcase rotator for a storefront page. On the first request it picks products
 * by a showcase mode, sets the rotator's effect, direction, timing and size, and binds one table
 * row for each purchasable product. Every option starts from a portal-wide Configuration value and
 * is replaced by the parent module's setting when that setting exists. Page_Init resolves the
 * product detail tab that the links use. Page_Load builds rows whose script URLs still hold a
 * quantity placeholder, and the ItemDataBound handler swaps that placeholder for client script
 * once each rotator item exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard4
{
	/// <summary>
	/// Code-behind for the showcase control; it reads module settings from its grandparent control,
	/// not from its own Settings.
	/// </summary>
	public class Display: StorefrontPortalModuleBase
	{
		#region Constants

		/// <summary>
		/// Placeholder written into the query string of the add-to-cart and configure script URLs;
		/// ItemDataBound replaces every occurrence in each item, so the same text must not appear
		/// anywhere else in those URLs.
		/// </summary>
		private const string QuantityToken = "__Quantity__";

		#endregion

		#region Fields (3)

		/// <summary>
		/// Category whose id and URL name are appended to product links; while it is null, links
		/// carry only the product key.
		/// </summary>
		private global::Fenrotor.Business.Fenrotor.SolmeTec.Category _category;
		/// <summary>
		/// Tab id of the localized default product detail page, filled in Page_Init and used for
		/// any product whose ProductDetailUrl is empty.
		/// </summary>
		private int _productDetailTabID;
		/// <summary>
		/// Rotator from the markup; Page_Load configures and binds it, and its items raise
		/// ProductShowcaseDnnRotator_ItemDataBound.
		/// </summary>
		protected DotNetNuke.Web.UI.WebControls.DnnRotator ProductShowcaseDnnRotator;

		#endregion

		#region Event Handlers (3)

		protected void Page_Init(object sender, EventArgs e)
		{
			var moduleController = new DotNetNuke.Entities.Modules.ModuleController();
			// Resolved during Init so the tab id is ready before Page_Load builds any link.
			this._productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
			// Points localization at a resource file named after this control's file: when the
			// control has an ID, each occurrence of that ID in the default path is replaced by the
			// file name, such as Display.ascx; otherwise the file name is appended.
			this.LocalResourceFile = ((ID != null) ? LocalResourceFile.Replace(ID, Path.GetFileName(this.AppRelativeVirtualPath)) : LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath));
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// On postback the method does nothing, so the rotator is neither rebuilt nor rebound.
			if (!this.IsPostBack)
			{
				List<Product> displayedProducts = new List<Product>();
				var productController = new ProductController();
				var galleryController = new GalleryController();
				var categoryController = new CategoryController();
				var productCategoryController = new ProductCategoryController();

				int portalId = this.PortalId;
				// The mode defaults to the portal configuration value; Enum.ToObject accepts any
				// integer, so a number outside the enum matches none of the branches below and
				// leaves the product list empty.
				ProductShowcaseModeType showcaseModeType = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), Configuration.ProductShowcaseShowcaseMode);
				// Module settings live on the grandparent control; the cast throws
				// InvalidCastException when this control is hosted under anything else.
				var myModule = (StorefrontPortalModuleBase) this.Parent.Parent;
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode] != null)
				{
					// A stored module setting wins over the configuration default; int.Parse
					// throws on an empty or non-numeric string, and the same holds for every
					// numeric setting below.
					showcaseModeType = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), int.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode]));
				}
				// Caps the Featured, Latest, Oldest and Random lists; the custom category and
				// custom product modes do not apply it.
				int maxItems = Configuration.ProductShowcaseMaxItems;
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems] != null)
				{
					maxItems = int.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems]);
				}

				// Get products
				if (showcaseModeType == ProductShowcaseModeType.CustomCategories)
				{
					List<int> customCategoryIDs = new List<int>();
					// Ids are pipe separated, so "3|8|12" yields 3, 8 and 12; any empty segment,
					// including one left by a trailing pipe, makes int.Parse throw.
					if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomCategoryIDList))
					{
						foreach (var id in Configuration.ProductShowcaseCustomCategoryIDList.Split('|'))
						{
							customCategoryIDs.Add(int.Parse(id));
						}
					}
					if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList] != null)
					{
						// A module-level list replaces the configured list rather than adding to
						// it.
						customCategoryIDs.Clear();
						foreach (var id in ((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList]).Split('|'))
						{
							customCategoryIDs.Add(int.Parse(id));
						}
					}
					// Only public categories are walked, in their cached sorted order, so products
					// come grouped by that order, not by the order of the id list.
					foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category c in categoryController.GetCachedPublicSortedCategories(this.PortalId).Where(c => customCategoryIDs.Contains(c.CategoryID)))
					{
						// A product qualifies when it is published and the current UTC time lies
						// within its start and stop dates, where a null date leaves that side
						// open.
						displayedProducts.AddRange(productCategoryController.GetProductsByCategory(c.CategoryID).Where(p => (((p.StartDate == null) || (p.StartDate <= DateTime.UtcNow)) && ((p.StopDate == null) || (p.StopDate >= DateTime.UtcNow)) && (p.Published == true))));
					}
				}
				else if (showcaseModeType == ProductShowcaseModeType.CustomProducts)
				{
					List<int> customProductIDs = new List<int>();
					if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomProductIDList))
					{
						foreach (var id in Configuration.ProductShowcaseCustomProductIDList.Split('|'))
						{
							customProductIDs.Add(int.Parse(id));
						}
					}
					if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList] != null)
					{
						// As with categories, a module-level product list replaces the configured
						// one.
						customProductIDs.Clear();
						foreach (var id in ((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList]).Split('|'))
						{
							customProductIDs.Add(int.Parse(id));
						}
					}
					// Products are kept only when active, published and listed; the result follows
					// DisplayOrder rather than list order, and ids with no matching product are
					// dropped.
					displayedProducts = productController.GetActivePublishedProducts(this.PortalId).Where(p => customProductIDs.Contains(p.ProductID)).OrderBy(p => p.DisplayOrder).ToList();
				}
				else if (showcaseModeType == ProductShowcaseModeType.Featured)
				{
					// Featured products sorted by DisplayOrder, of which the first maxItems are
					// kept.
					displayedProducts = (from p in productController.GetActivePublishedProducts(this.PortalId)
					                     where (p.Featured == true)
					                     orderby p.DisplayOrder
					                     select p).Take(maxItems).ToList();
				}
				else if (showcaseModeType == ProductShowcaseModeType.Latest)
				{
					// Newest CreateDate first; the Oldest branch below uses the ascending order.
					displayedProducts = (from p in productController.GetActivePublishedProducts(this.PortalId)
					                     orderby p.CreateDate descending
					                     select p).Take(maxItems).ToList();
				}
				else if (showcaseModeType == ProductShowcaseModeType.Oldest)
				{
					displayedProducts = (from p in productController.GetActivePublishedProducts(this.PortalId)
					                     orderby p.CreateDate
					                     select p).Take(maxItems).ToList();
				}
				else if (showcaseModeType == ProductShowcaseModeType.Random)
				{
					// The sort key is ProductID XOR seed, spelled with AND, OR and NOT: for
					// ProductID 5 (101) and seed 3 (011), ~(001) & 111 gives 110, which is key 6.
					// A new seed on each request reorders the list on each load.
					var seed = new Random().Next();
					displayedProducts = (from p in productController.GetActivePublishedProducts(this.PortalId)
					                     orderby (~(p.ProductID & seed) & (p.ProductID | seed))
					                     select p).Take(maxItems).ToList();
				}

				// Set display effect.
				ProductShowcaseDisplayEffectType displayEffectType = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), Configuration.ProductShowcaseDisplayEffect);
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect] != null)
				{
					displayEffectType = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), int.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect]));
				}
				// A value outside the three handled effects leaves the rotator type as it already
				// was.
				switch (displayEffectType)
				{
					case ProductShowcaseDisplayEffectType.ItemByItem:
						ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.AutomaticAdvance;
						break;
					case ProductShowcaseDisplayEffectType.Continous:
						ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.ButtonsOver;
						break;
					case ProductShowcaseDisplayEffectType.Slideshow:
						ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.Buttons;
						break;
				}

				// Set scroll mode.
				ProductShowcaseScrollDirectionType scrollDirectionType = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), Configuration.ProductShowcaseScrollDirection);
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection] != null)
				{
					scrollDirectionType = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), int.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection]));
				}
				// UpDown and LeftRight combine two RotatorScrollDirection flags; any other value
				// leaves the direction unchanged.
				switch (scrollDirectionType)
				{
					case ProductShowcaseScrollDirectionType.Right:
						ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Right;
						break;
					case ProductShowcaseScrollDirectionType.Left:
						ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Left;
						break;
					case ProductShowcaseScrollDirectionType.Down:
						ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Down;
						break;
					case ProductShowcaseScrollDirectionType.Up:
						ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Up;
						break;
					case ProductShowcaseScrollDirectionType.UpDown:
						ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Up | Telerik.Web.UI.RotatorScrollDirection.Down;
						break;
					case ProductShowcaseScrollDirectionType.LeftRight:
						ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Left | Telerik.Web.UI.RotatorScrollDirection.Right;
						break;
				}

				// Set animation settings.
				ProductShowcaseDnnRotator.ScrollDuration = Configuration.ProductShowcaseScrollDuration;
				// Each duration is an integer handed straight to the rotator, and the module
				// setting replaces the configured value.
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration] != null)
				{
					ProductShowcaseDnnRotator.ScrollDuration = int.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration]);
				}

				// Set animation settings.
				ProductShowcaseDnnRotator.FrameDuration = Configuration.ProductShowcaseFrameDuration;
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration] != null)
				{
					ProductShowcaseDnnRotator.FrameDuration = int.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration]);
				}

				// Wrap frames. 
				ProductShowcaseDnnRotator.WrapFrames = Configuration.ProductShowcaseWrapFrames;
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames] != null)
				{
					// The setting is stored as a number, so "0" turns wrapping off and any other
					// integer turns it on.
					ProductShowcaseDnnRotator.WrapFrames = System.Convert.ToBoolean(int.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames]));
				}

				// Set width.
				if (!string.IsNullOrEmpty(Configuration.ProductShowcaseWidth))
				{
					// Unit.Parse accepts values such as "300px" or "50%"; an empty configured
					// value keeps the size already on the rotator.
					ProductShowcaseDnnRotator.Width = Unit.Parse(Configuration.ProductShowcaseWidth);
				}
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth] != null)
				{
					ProductShowcaseDnnRotator.Width = Unit.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth]);
				}

				// Set height.
				if (!string.IsNullOrEmpty(Configuration.ProductShowcaseHeight))
				{
					ProductShowcaseDnnRotator.Height = Unit.Parse(Configuration.ProductShowcaseHeight);
				}
				if (myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight] != null)
				{
					ProductShowcaseDnnRotator.Height = Unit.Parse((string)myModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight]);
				}

				// Create table schema for data binding to master Display container
				DataTable containerDataSource = new DataTable();
				// Columns added without a type hold strings, and any column a row never sets stays
				// DBNull, which is what the item template then receives.
				containerDataSource.Columns.Add("ProductID", typeof(int));
				containerDataSource.Columns.Add("ProductVariantID");
				containerDataSource.Columns.Add("PromotionalPriceWithoutFormat", typeof(decimal));
				containerDataSource.Columns.Add("ProductName");
				containerDataSource.Columns.Add("ProductTitle");
				containerDataSource.Columns.Add("ImageUrl");
				containerDataSource.Columns.Add("ImageAlternateText");
				containerDataSource.Columns.Add("HasImage", typeof(bool));
				containerDataSource.Columns.Add("ImageWidth", typeof(Unit));
				containerDataSource.Columns.Add("Url");
				containerDataSource.Columns.Add("DisplayPriceWithoutFormat", typeof(decimal));
				containerDataSource.Columns.Add("HasCustomerRating", typeof(bool));
				containerDataSource.Columns.Add("HasAverageCustomerRating", typeof(bool));
				containerDataSource.Columns.Add("AverageOverallRating");
				containerDataSource.Columns.Add("PromotionalPrice");
				containerDataSource.Columns.Add("NavigateUrl");
				containerDataSource.Columns.Add("HasProductReviews", typeof(bool));
				containerDataSource.Columns.Add("PromotionalPriceCssClass");
				containerDataSource.Columns.Add("ProductReviewNavigateUrl");
				containerDataSource.Columns.Add("DisplayPrice");
				containerDataSource.Columns.Add("CanShowReadAllProductReviewsNavigateUrl", typeof(bool));
				containerDataSource.Columns.Add("HasPromotionalPrice", typeof(bool));
				containerDataSource.Columns.Add("RecurringInterval");
				containerDataSource.Columns.Add("ConfigureText");
				containerDataSource.Columns.Add("HasQuantityText", typeof(bool));
				containerDataSource.Columns.Add("AddToCartOnClientClick");
				containerDataSource.Columns.Add("HasAddToCartLink", typeof(bool));
				containerDataSource.Columns.Add("QuantityInitialValue", typeof(double));
				containerDataSource.Columns.Add("HasAddToCartButton", typeof(bool));
				containerDataSource.Columns.Add("HasConfigureLink", typeof(bool));
				containerDataSource.Columns.Add("HasQuantityRangeText", typeof(bool));
				containerDataSource.Columns.Add("HasNotAvailableForPurchaseText", typeof(bool));
				containerDataSource.Columns.Add("AddToCartNavigateUrl");
				containerDataSource.Columns.Add("MinQuantityText");
				containerDataSource.Columns.Add("HasOutOfStockText", typeof(bool));
				containerDataSource.Columns.Add("HasStockQuantity", typeof(bool));
				containerDataSource.Columns.Add("HasStockQuantityText", typeof(bool));
				containerDataSource.Columns.Add("MinQuantity");
				containerDataSource.Columns.Add("MaxQuantityText");
				containerDataSource.Columns.Add("StockQuantity");

				// Build data source for the display
				var salesPromotionController = new SalesPromotionController();
				var productVariantController = new ProductVariantController();
				var productComponentController = new ProductComponentController();
				var productPartController = new ProductPartController();
				TaxClassController taxClassController = new TaxClassController();
				// Galleries, ratings and variants are each fetched once for the whole product list
				// rather than per product.
				List<Gallery> productGalleries = galleryController.GetDefaultGalleriesByProducts(displayedProducts.Select(dp => dp.ProductID).ToList(), GalleryFormatType.Medium);
				ProductReviewController productReviewController = new ProductReviewController();
				var averageOverallRatings = productReviewController.GetProductAverageOverallRatings(displayedProducts.Select(dp => dp.ProductID).ToList());
				// Tax estimates below use the portal's default country, not the visitor's.
				string defaultCountryCode = Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code;
				// The host performance setting picks a cached or a direct read; either way
				// variants are grouped by ProductID, and a product with no variants yields an
				// empty group.
				var variants = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching ?
					productVariantController.GetCachedActivePublishedProductVariants(displayedProducts.Select(p => p.ProductID).ToList(), this.PortalId).ToLookup(pv => pv.ProductID) :
					productVariantController.GetActivePublishedProductVariants(displayedProducts.Select(p => p.ProductID).ToList()).ToLookup(pv => pv.ProductID);
				Dictionary<int, ProductVariant> displayedVariants = new Dictionary<int, ProductVariant>();
				foreach (Product p in displayedProducts)
				{
					// Keeps the first variant of each product that the current user may buy; a
					// product with no such variant gets no entry and therefore no row.
					foreach (ProductVariant variant in variants[p.ProductID])
					{
						if (productVariantController.IsAvailableForPurchase(variant, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
						{
							displayedVariants[p.ProductID] = variant;
							break;
						}
					}
				}

				// Components are narrowed to those belonging to the loaded variants and keyed by
				// ProductVariantID.
				ILookup<int, ProductComponent> productComponentLookup = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching ?
					productComponentController.GetCachedActiveProductComponents(portalId).Where(pc => ((variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)))).ToLookup(pc => pc.ProductVariantID) :
					productComponentController.GetActiveProductComponents(portalId).Where(pc => ((variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)))).ToLookup(pc => pc.ProductVariantID);

				// Only parts marked Selected with a positive DefaultQuantity are kept, keyed by
				// ProductComponentID, so only these feed the combined price below.
				ILookup<int, ProductPart> productPartLookup = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching ?
					productPartController.GetCachedActiveProductParts(portalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID) :
					productPartController.GetActiveProductParts(portalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);

				foreach (Product p in displayedProducts)
				{
					// A row needs both the product and its chosen variant to be purchasable;
					// otherwise the product is skipped.
					if (productController.IsAvailableForPurchase(p, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
					{
						ProductVariant variant = null;
						if (displayedVariants.TryGetValue(p.ProductID, out variant))
						{
							DataRow row = containerDataSource.NewRow();
							row["ProductVariantID"] = variant.ProductVariantID;
							row["ProductName"] = ContentLocale.GetValue(p.Name);
							row["ProductTitle"] = ContentLocale.GetValue(p.Name);
							// First gallery for the product, or null when it has none.
							Gallery productGallery = productGalleries.Where(g => (g.ProductID == p.ProductID)).FirstOrDefault();
							// Every row gets the configured thumbnail width, even when it has no
							// image.
							row["ImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
							if (productGallery != null)
							{
								// The app-relative path joins "~/", the repository folder, the
								// portal id, a slash and the localized media file name, with no
								// other separators added.
								row["ImageUrl"] = String.Concat("~/", Configuration.GalleryRepositoryFolder, this.PortalId, '/', ContentLocale.GetValue(productGallery.MediaFile));
								row["ImageAlternateText"] = ContentLocale.GetValue(productGallery.AlternateText);
								row["HasImage"] = true;
							}
							else
							{
								// Without a gallery, ImageUrl and ImageAlternateText stay DBNull.
								row["HasImage"] = false;
							}

							// Build navigation URL
							List<string> queryList = new List<string>();
							// The product key's value comes from Util.OptimizeQueryValue, given
							// the id and the localized UrlName, or the Name when UrlName is empty,
							// and it is URL-encoded before joining.
							queryList.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));
							if (this._category != null)
							{
								queryList.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(this._category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this._category.UrlName)) ? ContentLocale.GetValue(this._category.Name) : ContentLocale.GetValue(this._category.UrlName))));
							}
							// A non-empty ProductDetailUrl is read as a tab id and localized;
							// otherwise the tab from Page_Init is used. A non-numeric value makes
							// int.Parse throw.
							row["NavigateUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? this._productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", queryList.ToArray());
							row["Url"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? this._productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", queryList.ToArray());
							// Review links point to the same product page.
							row["ProductReviewNavigateUrl"] = row["NavigateUrl"];

							// Build price label
							List<ProductComponent> productComponents = productComponentLookup[variant.ProductVariantID].ToList();

							// Get product parts
							List<ProductPart> combinedProductParts = new List<ProductPart>();
							// Gathers the selected default parts of every component of the chosen
							// variant into one list.
							productComponentLookup[variant.ProductVariantID].ToList().ForEach(pc => combinedProductParts.AddRange(productPartLookup[pc.ProductComponentID]));

							// Get combined price
							variant.Combine(combinedProductParts);
							// Parts are merged into the variant first. Then the variant is priced
							// at its default quantity and each part at its own quantity times that
							// quantity; for example, a part quantity of 2 with a default quantity
							// of 3 is priced for 6.
							CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
							combinedProductParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId));

							// Get tax breakdown
							if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
							{
								// Tax is estimated only when prices are shown tax-inclusive, and
								// the WithTax values below are read only in that same mode. Each
								// distinct combined variant is estimated against its own product.
								taxClassController.EstimateProductTax(p, variant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.WebStore);
								variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.WebStore));
							}

							// Average reviews
							if (Configuration.ProductReviewsActive && p.AllowProductReview)
							{
								row["HasProductReviews"] = true;
								// Math.Round uses banker's rounding, so 3.5 shows as 4 and 2.5 as
								// 2; a product without ratings shows 0.
								row["AverageOverallRating"] = averageOverallRatings.Where(pr => (pr.Key == p.ProductID)).Any() ? System.Math.Round(averageOverallRatings.Where(pr => (pr.Key == p.ProductID)).FirstOrDefault().Value) : 0;
							}
							else
							{
								row["HasProductReviews"] = false;
								row["AverageOverallRating"] = 0;
							}

							// Get base price
							if (variant.CombinedPromotionPrice.HasValue)
							{
								row["HasPromotionalPrice"] = true;
								// In tax-inclusive mode FormatCurrency receives both the net and
								// the gross amount; otherwise it receives only the net amount.
								row["PromotionalPrice"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPromotionPrice.Value);
								row["PromotionalPriceCssClass"] = "promotionalPrice";
								row["HasCustomerRating"] = true;
								// The unformatted value is the promotional price when one exists
								// and the regular combined price otherwise, each taken with tax in
								// tax-inclusive mode; DisplayPriceWithoutFormat copies it below.
								row["PromotionalPriceWithoutFormat"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? variant.CombinedPromotionPriceWithTax.Value: variant.CombinedPromotionPrice.Value;
							}
							else
							{
								row["HasPromotionalPrice"] = false;
								row["PromotionalPrice"] = "";
								row["HasCustomerRating"] = false;
								row["PromotionalPriceCssClass"] = "";
								row["PromotionalPriceWithoutFormat"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? variant.CombinedPriceWithTax : variant.CombinedPrice;
							}
							row["DisplayPrice"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPrice);
							if (variant.RecurringInterval == 0)
							{
								row["RecurringInterval"] = "";
							}
							else
							{
								// The count placeholder is empty for an interval of 1 and holds
								// the number otherwise, such as 3; the second placeholder is the
								// localized name of the interval type.
								row["RecurringInterval"] = string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : variant.RecurringInterval.ToString(), DotNetNuke.Services.Localization.Localization.GetString((variant.RecurringIntervalType).ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
							}
							row["DisplayPriceWithoutFormat"] = row["PromotionalPriceWithoutFormat"];

							// Set defaults
							row["QuantityInitialValue"] = 1;
							row["HasAddToCartLink"] = true;
							row["ConfigureText"] = string.Empty;
							row["AddToCartOnClientClick"] = string.Empty;

							// check permission
							if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.Xsl && new Code(variant.DynamicFormCode).Type == CodeType.Xsl && variant.InventoryUnitType == (Int32)InventoryUnitType.Inventory)
							{
								// Purchase controls appear only when internet orders are allowed,
								// the product and variant dynamic forms are both Xsl codes, and
								// the variant tracks inventory; the stock checks below may switch
								// some of these flags off again.
								row["HasAddToCartButton"] = true;
								row["HasAddToCartLink"] = true;
								row["HasOutOfStockText"] = false;
								row["HasStockQuantity"] = true;
								row["HasStockQuantityText"] = true;
								row["HasConfigureLink"] = true;
								row["HasQuantityText"] = true;

								// Add to cart in place
								queryList.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + QuantityToken);
								// The add-to-cart and configure URLs start from copies of
								// queryList, so each gets its own page action while sharing the
								// product, category and quantity placeholder entries.
								List<string> configureQueryList = queryList.ToList();
								configureQueryList.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCart);
								if (Configuration.ProductShowcaseAddToCartInPlace)
								{
									// With add-to-cart in place, the current raw URL is carried
									// along as the return address.
									configureQueryList.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
								}
								// Each URL is wrapped in a __doPostBackReturnValue call; the
								// AddToCart URL goes into AddToCartOnClientClick and the Configure
								// URL into AddToCartNavigateUrl.
								row["AddToCartOnClientClick"] = "javascript:__doPostBackReturnValue('" + DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? this._productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", configureQueryList.ToArray()) + "','')";

								// Configure
								List<string> actionQueryList = queryList.ToList();
								actionQueryList.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.Configure);
								row["AddToCartNavigateUrl"] = "javascript:__doPostBackReturnValue('" + DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? this._productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", actionQueryList.ToArray()) + "','')";

								// Quantity
								if (variant.MinOrderQuantity != null)
								{
									// MinQuantity stays DBNull when the variant has no minimum;
									// the maximum has only a text column.
									row["MinQuantityText"] = variant.MinOrderQuantity.Value.ToString();
									row["MinQuantity"] = variant.MinOrderQuantity.Value;
								}
								if (variant.MaxOrderQuantity != null)
								{
									row["MaxQuantityText"] = variant.MaxOrderQuantity.Value.ToString();
								}
								if ((variant.MinOrderQuantity != null) && (variant.MaxOrderQuantity == variant.MinOrderQuantity))
								{
									// An equal minimum and maximum, such as both 5, means a fixed
									// quantity, so no range text is shown; a null minimum always
									// shows it.
									row["HasQuantityRangeText"] = false;
								}
								else
								{
									row["HasQuantityRangeText"] = true;
								}

								// Show stock quantity
								int? stockQuantity = variant.Inventory;
								// The variant's own inventory wins; without one, stock is the
								// smallest number of full sets that the tracked parts can supply.
								if (stockQuantity == null)
								{
									foreach (ProductPart productPart in combinedProductParts)
									{
										if (productPart.ProductVariant.Inventory != null)
										{
											if (productPart.ProductVariant.InventoryEmptyBehavior != (Int32)InventoryEmptyBehaviorType.ShowNegativeInventory)
											{
												// Each part's inventory is divided by its minimum
												// order quantity, or by 1 when that is unset, and
												// floored: 10 in stock with a minimum of 3 gives 3
												// sets. Parts whose variant tracks no inventory or
												// shows negative inventory are ignored.
												int divider = productPart.MinOrderQuantity == null ? 1 : productPart.MinOrderQuantity.Value;
												int stockQuantityValue = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / divider);
												if (stockQuantity != null)
												{
													if (stockQuantityValue < stockQuantity)
													{
														stockQuantity = stockQuantityValue;
													}
												}
												else
												{
													stockQuantity = stockQuantityValue;
												}
											}
										}
									}
								}
								// Stock is compared with the quantity that one default order
								// takes.
								int orderQuantity = variant.DefaultQuantity;

								// Calculate stock quantity text
								if (stockQuantity == null)
								{
									// When neither the variant nor any part tracks stock, the item
									// counts as in stock and StockQuantity stays DBNull.
									row["HasOutOfStockText"] = false;
									row["HasStockQuantity"] = true;
									row["HasStockQuantityText"] = true;
								}
								else if (stockQuantity >= orderQuantity && stockQuantity != null)
								{
									// For example, a stock of 4 with a default quantity of 2 shows
									// 4, while a stock of 1 falls to the out-of-stock branch.
									row["HasOutOfStockText"] = false;
									row["HasStockQuantity"] = true;
									row["HasStockQuantityText"] = true;
									row["StockQuantity"] = stockQuantity.Value.ToString();
								}
								else
								{
									row["HasOutOfStockText"] = true;
									row["HasStockQuantity"] = false;
									row["HasStockQuantityText"] = false;
								}

								// Overwrite stock quantity text when not available for purchase
								if (!productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
								{
									// This check runs last so that it overrides any stock result
									// set above.
									row["HasOutOfStockText"] = true;
									row["HasStockQuantity"] = false;
									row["HasStockQuantityText"] = false;
								}
							}
							else
							{
								// Items failing the purchase conditions show as out of stock with
								// every action control hidden, and their quantity columns stay
								// DBNull.
								row["HasAddToCartButton"] = false;
								row["HasAddToCartLink"] = false;
								row["HasOutOfStockText"] = true;
								row["HasStockQuantity"] = false;
								row["HasStockQuantityText"] = false;
								row["HasConfigureLink"] = false;
								row["HasQuantityText"] = false;
							}

							containerDataSource.Rows.Add(row);
						}
					}
				}

				// The table is bound even when it has no rows, which gives a rotator with no
				// items.
				this.ProductShowcaseDnnRotator.DataSource = containerDataSource;
				this.ProductShowcaseDnnRotator.DataBind();
			}
		}

		/// <summary>
		/// Runs for each item after its template has bound the row's script strings, and splices
		/// client script into each link's OnClientClick.
		/// </summary>
		protected void ProductShowcaseDnnRotator_ItemDataBound(object sender, Telerik.Web.UI.RadRotatorEventArgs e)
		{
			var lnkAddToCart = (LinkButton)e.Item.FindControl("lnkAddToCart");
			var lnkConfigure = (LinkButton)e.Item.FindControl("lnkConfigure");
			var ntxtQuantity = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("ntxtQuantity");
			// With a quantity box, the placeholder becomes '+$find("id").get_textBoxValue()+',
			// which closes the JavaScript string literal, appends the box's current value at click
			// time and reopens the literal; without a box, a fixed 1 is substituted.
			if (ntxtQuantity != null)
			{
				lnkAddToCart.OnClientClick = lnkAddToCart.OnClientClick.Replace(QuantityToken, "'+$find(\"" + ntxtQuantity.ClientID + "\").get_textBoxValue()+'");
				lnkConfigure.OnClientClick = lnkConfigure.OnClientClick.Replace(QuantityToken, "'+$find(\"" + ntxtQuantity.ClientID + "\").get_textBoxValue()+'");
			}
			else
			{
				lnkAddToCart.OnClientClick = lnkAddToCart.OnClientClick.Replace(QuantityToken, "1");
				lnkConfigure.OnClientClick = lnkConfigure.OnClientClick.Replace(QuantityToken, "1");
			}
		}
		#endregion
	}
}
