/*
 * Renders a rotating product showcase. On the first request it picks products from store settings,
 * works out a price and a set of visible buttons for each, and binds one row per product to a
 * repeater. Page_Init resolves the product detail tab and the resource file before Page_Load runs.
 * Page_Load reads each showcase setting from Configuration, and a non-null value in the parent
 * module's Settings replaces it; the rotator options are kept in view state. Link URLs carry a
 * quantity placeholder, and ProductShowcaseRepeater_ItemDataBound swaps it, item by item, for
 * script that reads that item's quantity box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Modules;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard7
{
    /// <summary>
    /// Expects to sit so that Parent.Parent is a StorefrontPortalModuleBase, whose Settings
    /// override the Configuration values read in Page_Load.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {

		#region Properties

		/// <summary>
		/// Placeholder put into the product URLs as the ProductVariantQuantity value.
		/// ProductShowcaseRepeater_ItemDataBound replaces it in each link button's OnClientClick,
		/// either with script that reads the item's quantity box or with an empty string when the
		/// item has no box.
		/// </summary>
		private const string QuantityToken = "__Quantity__";

		/// <summary>
		/// Page_Load assigns these only on first load; view state keeps its values for postbacks.
		/// </summary>
		public ProductShowcaseScrollDirectionType ProductShowcaseScrollDirection { get { return (ProductShowcaseScrollDirectionType)(ViewState["ProductShowcaseScrollDirection"] ?? default(ProductShowcaseScrollDirectionType)); } set { ViewState["ProductShowcaseScrollDirection"] = value; } }
		/// <summary>
		/// Like the other properties here, the getter falls back to a default when the view state
		/// key is absent. That default is the enum default here, Unit.Empty for width and height,
		/// and 2000, 500, true and 6 for the four properties that follow.
		/// </summary>
		public ProductShowcaseDisplayEffectType ProductShowcaseDisplayEffect { get { return (ProductShowcaseDisplayEffectType)(ViewState["ProductShowcaseDisplayEffect"] ?? default(ProductShowcaseDisplayEffectType)); } set { ViewState["ProductShowcaseDisplayEffect"] = value; } }
		public Unit ProductShowcaseWidth { get { return (Unit)(ViewState["ProductShowcaseWidth"] ?? Unit.Empty); } set { ViewState["ProductShowcaseWidth"] = value; } }
		public Unit ProductShowcaseHeight { get { return (Unit)(ViewState["ProductShowcaseHeight"] ?? Unit.Empty); } set { ViewState["ProductShowcaseHeight"] = value; } }
		public int ProductShowcaseFrameDuration { get { return (int)(ViewState["ProductShowcaseFrameDuration"] ?? 2000); } set { ViewState["ProductShowcaseFrameDuration"] = value; } }
		public int ProductShowcaseScrollDuration { get { return (int)(ViewState["ProductShowcaseScrollDuration"] ?? 500); } set { ViewState["ProductShowcaseScrollDuration"] = value; } }
		public bool ProductShowcaseWrapFrames { get { return (bool)(ViewState["ProductShowcaseWrapFrames"] ?? true); } set { ViewState["ProductShowcaseWrapFrames"] = value; } }
		public int ProductShowcaseVisibleMaxItems { get { return (int)(ViewState["ProductShowcaseVisibleMaxItems"] ?? 6); } set { ViewState["ProductShowcaseVisibleMaxItems"] = value; } }

		#endregion

		#region Fields

		private global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;
        private int productDetailTabID;

		/// <summary>
		/// Page_Load adds or strips a direction class on this panel to match the scroll direction.
		/// </summary>
		protected Panel ProductShowcaseRotatorPanel;
		/// <summary>
		/// Bound once, on the first load, to the DataTable built in Page_Load. Its items are
		/// expected to hold the controls that ProductShowcaseRepeater_ItemDataBound looks up.
		/// </summary>
		protected Repeater ProductShowcaseRepeater;

		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs before Page_Load, so productDetailTabID and LocalResourceFile are ready by the time
		/// links and localized text are built.
		/// </summary>
		private void Page_Init(object sender, EventArgs e)
        {
            ModuleController mc = new ModuleController();
            // The localized default tab that hosts the product detail module definition. Every
            // product link whose product has an empty ProductDetailUrl goes to this tab.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // Points the resource file at this control's own file name. With no ID, the file name
            // is appended. Otherwise every occurrence of ID is replaced: LocalResourceFile
            // "x/App_LocalResources/Showcase1" with ID "Showcase1" and control file "Display.ascx"
            // becomes "x/App_LocalResources/Display.ascx".
            LocalResourceFile = (ID == null) ? String.Concat(LocalResourceFile, System.IO.Path.GetFileName(AppRelativeVirtualPath)) : LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));

        }

		/// <summary>
		/// On a postback only the script is registered. Product selection, pricing and binding
		/// happen on the first request alone, and the view-state properties keep their values for
		/// later requests.
		/// </summary>
		private void Page_Load(Object sender, EventArgs e)
		{
            // This sits outside the IsPostBack check, so util.js is registered on postbacks too.
            ClientResourceManager.RegisterScript(Page, ResolveUrl("~/js/util.js"));

			if (!IsPostBack)
			{
				List<Product> products;
				ProductController productController;
                GalleryController galleryController;
                CategoryController categoryController;
                ProductCategoryController productCategoryController;

                products = new List<Product>();
                productController = new ProductController();
                galleryController = new GalleryController();
                categoryController = new CategoryController();
                productCategoryController = new ProductCategoryController();

                // Enum.ToObject does not check that the number is a defined member. An undefined
                // value matches none of the mode branches below, so products stays empty and the
                // repeater gets no rows.
                ProductShowcaseModeType showcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), Configuration.ProductShowcaseShowcaseMode);
			    // The cast throws InvalidCastException unless the control sits two levels below a
			    // StorefrontPortalModuleBase. That module's Settings hold per-module overrides as
			    // strings.
			    StorefrontPortalModuleBase parentModule = (StorefrontPortalModuleBase)Parent.Parent;

			    // Every override below follows this pattern: a key that is present replaces the
			    // Configuration value, and its string must parse, or int.Parse (or Unit.Parse)
			    // throws.
			    if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode] != null)
			    {
			        showcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof (ProductShowcaseModeType), int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode]));
			    }

			    // Only the Featured, Latest, Oldest and Random modes apply this limit;
			    // CategoryFeatured and CustomSelection take every matching product.
			    int productShowcaseMaxItems = Configuration.ProductShowcaseMaxItems;
			    if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems] != null)
			    {
			        productShowcaseMaxItems = int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems]);
			    }

			    // Collects the products of each listed category, in category order and then in the
			    // order each category returns them. Only published products inside their start and
			    // stop window are kept, and no max-item limit is applied.
			    if (showcaseMode == ProductShowcaseModeType.CategoryFeatured)
				{
					List<int> customCategoryIDs = new List<int>();

					// The lists are pipe-separated IDs, so "3|7|12" gives 3, 7 and 12. Each
					// segment must parse as an int, so an empty segment, as in "3||7", throws.
					if (!String.IsNullOrEmpty(Configuration.ProductShowcaseCustomCategoryIDList))
					{
						foreach (string customCategoryID in Configuration.ProductShowcaseCustomCategoryIDList.Split('|'))
						{
							customCategoryIDs.Add(int.Parse(customCategoryID));
						}
					}

                    // A module setting replaces the configured list entirely rather than adding to
                    // it, hence the Clear.
                    if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList] != null)
                    {
                        customCategoryIDs.Clear();
                        foreach (string customCategoryID in ((string) parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList]).Split('|'))
                        {
                            customCategoryIDs.Add(int.Parse(customCategoryID));
                        }
                    }

                    // Only categories returned by GetCachedPublicSortedCategories are used, so a
                    // listed ID missing from that list adds nothing. The order follows that sorted
                    // list, not the ID list.
                    foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category category in categoryController.GetCachedPublicSortedCategories(PortalId).Where(c => customCategoryIDs.Contains(c.CategoryID)))
                    {
                        // A null StartDate or StopDate leaves that side of the window open. Both
                        // bounds are inclusive and are compared with the current UTC time.
                        products.AddRange(productCategoryController.GetProductsByCategory(category.CategoryID).Where(p => (p.StartDate == null || p.StartDate <= DateTime.UtcNow) && (p.StopDate == null || p.StopDate >= DateTime.UtcNow) && p.Published == true));
                    }
				}
				else if (showcaseMode == ProductShowcaseModeType.CustomSelection)
				{
					List<int> customProductIDs = new List<int>();

					if (!String.IsNullOrEmpty(Configuration.ProductShowcaseCustomProductIDList))
					{
						foreach (string customProductID in Configuration.ProductShowcaseCustomProductIDList.Split('|'))
						{
							customProductIDs.Add(int.Parse(customProductID));
						}
					}

                    if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList] != null)
                    {
                        customProductIDs.Clear();
                        foreach (string customProductID in ((string) parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList]).Split('|'))
                        {
                            customProductIDs.Add(int.Parse(customProductID));
                        }
                    }

					// The order comes from DisplayOrder, not from the position in the ID list. IDs
					// that are not among the active published products are dropped without notice.
					products = productController.GetActivePublishedProducts(PortalId).Where(p => customProductIDs.Contains(p.ProductID)).OrderBy(p => p.DisplayOrder).ToList();
				}
				else if (showcaseMode == ProductShowcaseModeType.Featured)
				{
					// Featured products in DisplayOrder, cut to the limit. A limit of zero or less
					// yields no products.
					products = productController.GetActivePublishedProducts(PortalId).Where(p => p.Featured == true).OrderBy(p => p.DisplayOrder).Take(productShowcaseMaxItems).ToList();
				}
				else if (showcaseMode == ProductShowcaseModeType.Latest)
				{
					// Newest CreateDate first; the Oldest branch below uses the reverse order.
					products = productController.GetActivePublishedProducts(PortalId).OrderByDescending(p => p.CreateDate).Take(productShowcaseMaxItems).ToList();
				}
				else if (showcaseMode == ProductShowcaseModeType.Oldest)
				{
					products = productController.GetActivePublishedProducts(PortalId).OrderBy(p => p.CreateDate).Take(productShowcaseMaxItems).ToList();
				}
				else if(showcaseMode == ProductShowcaseModeType.Random)
				{
                    // A fresh seed on each first load gives each visitor a different product
                    // order.
                    int seed = new Random().Next();
				    // The key ~(id & seed) & (id | seed) equals id XOR seed, which gives a
				    // permutation fixed by the seed. With seed 6, IDs 1, 2, 3 and 4 give keys 7,
				    // 4, 5 and 2, so the order is 4, 2, 3, 1. Next() is never negative, so
				    // positive IDs give non-negative keys.
				    products = productController.GetActivePublishedProducts(PortalId).OrderBy(p => ~(p.ProductID & seed) & (p.ProductID | seed)).Take(productShowcaseMaxItems).ToList();
				}

                ProductShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), Configuration.ProductShowcaseDisplayEffect);
				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect] != null)
				{
					ProductShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect]));
				}

				ProductShowcaseScrollDirectionType productShowcaseScrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), Configuration.ProductShowcaseScrollDirection);
				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection] != null)
				{
					productShowcaseScrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection]));
				}

				// Kept in view state; the panel class below is set from the local copy.
				ProductShowcaseScrollDirection = productShowcaseScrollDirection;

				// Right adds the marker class. Any other direction strips it, which also removes
				// it if the markup declared it. Because this runs only on the first load, the
				// class is appended once.
				if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.Right)
				{
					ProductShowcaseRotatorPanel.CssClass += " rotator-direction-right";
				}
				else
				{
				    ProductShowcaseRotatorPanel.CssClass = ProductShowcaseRotatorPanel.CssClass.Replace(" rotator-direction-right", "");
				}

				// Scroll duration, frame duration and visible item count use the same override
				// pattern and are stored in view state for the rotator.
				ProductShowcaseScrollDuration = Configuration.ProductShowcaseScrollDuration;
				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration] != null)
				{
					ProductShowcaseScrollDuration = int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration]);
				}
        
				ProductShowcaseFrameDuration = Configuration.ProductShowcaseFrameDuration;
				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration] != null)
				{
					ProductShowcaseFrameDuration = int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration]);
				}

				ProductShowcaseVisibleMaxItems = Configuration.ProductShowcaseVisibleMaxItems;
				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseVisibleMaxItems] != null)
				{
					ProductShowcaseVisibleMaxItems = int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseVisibleMaxItems]);
				}

				ProductShowcaseWrapFrames = Configuration.ProductShowcaseWrapFrames;
				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames] != null)
				{
					// The setting is stored as a number: "0" gives false, and any other integer,
					// such as "1" or "2", gives true. Non-numeric text throws before the
					// conversion.
					ProductShowcaseWrapFrames = System.Convert.ToBoolean(int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames]));
				}

				// The configured width is used only when it is non-empty; otherwise the width
				// stays Unit.Empty. Unit.Parse accepts strings such as "300px" or "50%". A module
				// setting still wins when present, and height works the same way.
				if (!String.IsNullOrEmpty(Configuration.ProductShowcaseWidth))
				{
					ProductShowcaseWidth = Unit.Parse(Configuration.ProductShowcaseWidth);
				}

				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth] != null)
				{
					ProductShowcaseWidth = Unit.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth]);
				}

				if (!String.IsNullOrEmpty(Configuration.ProductShowcaseHeight))
				{

					ProductShowcaseHeight = Unit.Parse(Configuration.ProductShowcaseHeight);
				}

				if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight] != null)
				{
					ProductShowcaseHeight = Unit.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight]);
				}

				// Holds one row per product that passes both availability checks below. Columns
				// added without a type hold strings, and any column that no branch sets stays
				// DBNull.
				DataTable data = new DataTable();
				data.Columns.Add("ProductVariantID", typeof(int));
				data.Columns.Add("Name");
				data.Columns.Add("PriceAmount", typeof(decimal));
				data.Columns.Add("ShortDescription");
				data.Columns.Add("ProductURL");
				data.Columns.Add("ProductImageURL");
				data.Columns.Add("ProductImageAlternateText");
				data.Columns.Add("ProductImageVisible", typeof(bool));
				data.Columns.Add("ProductImageWidth", typeof(Unit));
				data.Columns.Add("SeeDetailsNavigateURL");
				data.Columns.Add("ProductDefaultRating", typeof(decimal));
				data.Columns.Add("ProductOverallHasRating", typeof(bool));
				data.Columns.Add("IsPromotion", typeof(bool));
				data.Columns.Add("PriceText");
				data.Columns.Add("PriceCurrency");
                data.Columns.Add("AddToCartText");
                data.Columns.Add("OriginalPriceVisible", typeof(bool));
				data.Columns.Add("OriginalPriceText");
				data.Columns.Add("RecurringInterval");
				data.Columns.Add("RecurringIntervalVisible", typeof(bool));
                data.Columns.Add("AddToCartToolTipText");
                data.Columns.Add("BuyNowText");
                data.Columns.Add("BuyNowEmptyInventory", typeof(bool));
                data.Columns.Add("BuyNowToolTipText");
                data.Columns.Add("QuantityInputVisible", typeof(bool));
                data.Columns.Add("BuyNowQuantityInputMinValue", typeof(double));
                data.Columns.Add("BuyNowQuantityInputVisible", typeof(bool));
                data.Columns.Add("QuantityInputMinValue");
                data.Columns.Add("QuantityInputMaxValue");
                data.Columns.Add("SeeDetailsVisible", typeof(bool));
				data.Columns.Add("AddToCartVisible", typeof(bool));
				data.Columns.Add("BuyNowVisible", typeof(bool));
                data.Columns.Add("AddToWishListVisible", typeof(bool));
                data.Columns.Add("AddToQuoteVisible", typeof(bool));
                data.Columns.Add("ProductImageHyperLink");
                data.Columns.Add("AddToCartNavigateURL");
                data.Columns.Add("AddToWishListNavigateURL");
                data.Columns.Add("BuyNowNavigateURL");
                data.Columns.Add("AddToQuoteNavigateURL");

                SalesPromotionController salesPromotionController = new SalesPromotionController();

                TaxClassController taxClassController = new TaxClassController();
				ProductVariantController productVariantController = new ProductVariantController();
                ProductComponentController productComponentController = new ProductComponentController();
                ProductPartController productPartController = new ProductPartController();
                IEnumerable<Product> productView = products;
                // Fetches the thumbnail-format default galleries for all selected products in one
                // call; each product's gallery is matched later by ProductID.
                IEnumerable<Gallery> galleryView = galleryController.GetDefaultGalleriesByProducts(productView.Select(c => c.ProductID).ToList(), GalleryFormatType.ProductsThumbnail);
                ProductReviewController productReviewController = new ProductReviewController();
                IEnumerable<Product> productView0 = products;
                // Average ratings keyed by ProductID; a product without reviews has no entry.
                Dictionary<int, double> averageOverallRatings = productReviewController.GetProductAverageOverallRatings(productView0.Select(c => c.ProductID).ToList());
                // The default country is used for the tax estimates made when prices are shown
                // including tax.
                string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;
                Dictionary<int, ProductVariant> validVariantLookup;
                ILookup<int, ProductVariant> variants;

                // When host caching is enabled the variant list comes from the cache; otherwise it
                // is queried. Both paths produce a lookup from ProductID to that product's active
                // published variants.
                if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                {
                    IEnumerable<Product> productView1 = products;
                    List<ProductVariant> cachedProductVariants = productVariantController.GetCachedActivePublishedProductVariants(productView1.Select(c => c.ProductID).ToList(), PortalId);
                    variants = cachedProductVariants.ToLookup(pv => pv.ProductID);
                }
                else
                {
                    IEnumerable<Product> productView2 = products;
                    variants = productVariantController.GetActivePublishedProductVariants(productView2.Select(c => c.ProductID).ToList()).ToLookup(pv => pv.ProductID);
                }

                // Maps each product to its first variant, in lookup order, that is available for
                // purchase to this user and address; the break keeps that first match. A product
                // with no such variant gets no entry and therefore no row.
                validVariantLookup = new Dictionary<int, ProductVariant>();

                foreach (Product p in products)
				{

                    // A product with no active published variants yields an empty sequence here,
                    // so the loop body never runs for it.
                    foreach (ProductVariant pv in variants[p.ProductID])
                    {
                        if (productVariantController.IsAvailableForPurchase(pv, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            validVariantLookup[p.ProductID] = pv;
                            break;
                        }
                    }

                }

                // Components of any variant fetched above, keyed by ProductVariantID. The cache
                // switch works as it does for variants.
                ILookup<int, ProductComponent> productComponentLookup;
                if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                {
                    List<ProductComponent> allProductComponents = productComponentController.GetCachedActiveProductComponents(PortalId);
                    productComponentLookup = allProductComponents.Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
                }
                else
                {
                    IQueryable<ProductComponent> allProductComponents = productComponentController.GetActiveProductComponents(PortalId);
                    productComponentLookup = allProductComponents.Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
                }

                // Parts that are selected and have a positive DefaultQuantity, keyed by
                // ProductComponentID across the whole portal. The indexer later picks out the
                // parts of the current variant's components.
                ILookup<int, ProductPart> productPartLookup;
                if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                {
                    List<ProductPart> allProductParts = productPartController.GetCachedActiveProductParts(PortalId);
                    productPartLookup = allProductParts.Where(pp => (pp.Selected == true) && (pp.DefaultQuantity > 0)).ToLookup(pp => pp.ProductComponentID);
                }
                else
                {
                    IQueryable<ProductPart> allProductParts = productPartController.GetActiveProductParts(PortalId);
                    productPartLookup = allProductParts.Where(pp => (pp.Selected == true) && (pp.DefaultQuantity > 0)).ToLookup(pp => pp.ProductComponentID);
                }

                foreach (Product product in products)
				{
					// Both the product and its chosen variant must pass, or the product is left
					// out of the table.
					if (productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
					{
                        ProductVariant variant;
                        if (validVariantLookup.TryGetValue(product.ProductID, out variant))
                        {
                            DataRow dataRow = data.NewRow();
                            dataRow["ProductVariantID"] = variant.ProductVariantID;
                            dataRow["Name"] = product.Name.GetValue();
                            dataRow["ShortDescription"] = product.Name.GetValue();

                            // Takes this product's first default gallery. With none, the image is
                            // hidden and the URL and alternate-text columns stay DBNull, while the
                            // width is set either way.
                            Gallery productGallery = galleryView.Where(g => g.ProductID == product.ProductID).FirstOrDefault();
                            dataRow["ProductImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                            if (productGallery != null)
                            {
                                // Builds an app-relative path: folder "G/", PortalId 0 and file
                                // "a.jpg" give "~/G/0/a.jpg".
                                dataRow["ProductImageURL"] = String.Concat("~/", Configuration.GalleryRepositoryFolder, PortalId, '/', productGallery.MediaFile.GetValue());
                                dataRow["ProductImageAlternateText"] = productGallery.AlternateText.GetValue();
                                dataRow["ProductImageVisible"] = true;
                            }
                            else
                            {
                                dataRow["ProductImageVisible"] = false;
                            }

                            List<string> queryStringParameters = new List<string>();
                            // The product ID value comes from Util.OptimizeQueryValue with the
                            // UrlName, or with the Name when UrlName is empty, and is then
                            // URL-encoded. Every link built for this row shares these base
                            // parameters.
                            queryStringParameters.Add(String.Concat(Global.QueryStringKeys.ProductID, "=", ((UserControl)this).Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue()))));
                            if (category != null)
                            {
                                queryStringParameters.Add(String.Concat(Global.QueryStringKeys.CategoryID, "=", ((UserControl)this).Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), String.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue()))));
                            }

                            // An empty ProductDetailUrl sends the link to the default detail tab.
                            // Otherwise the value is parsed as a tab ID and localized, so
                            // non-numeric text throws FormatException.
                            dataRow["ProductURL"] = Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, queryStringParameters.ToArray());
                            dataRow["ProductImageHyperLink"] = Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, queryStringParameters.ToArray());
                            dataRow["SeeDetailsNavigateURL"] = dataRow["ProductURL"];

                            // An ILookup indexer returns an empty sequence for a missing key, so a
                            // variant without components contributes no parts.
                            List<ProductComponent> productComponentViewOptions = productComponentLookup[variant.ProductVariantID].ToList();

                            List<ProductPart> productParts = new List<ProductPart>();
                            productComponentViewOptions.ForEach(delegate(ProductComponent productComponent)
                            {
                                productParts.AddRange(productPartLookup[productComponent.ProductComponentID]);
                            });

                            // Combine receives the default parts before pricing. The price
                            // calculations and tax estimates below all run before any combined
                            // price is read.
                            variant.Combine(productParts);

                            CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                            productParts.ForEach(delegate(ProductPart productPart)
                            {
                                // Each part is priced for its own quantity times the variant's
                                // default quantity, so a part quantity of 2 with a default of 3 is
                                // calculated for 6.
                                CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                            });

                            // Tax is estimated for the variant and for each distinct combined
                            // variant only in the tax-inclusive display mode. In the other mode
                            // every ternary below picks the amounts without tax.
                            if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                            {
                                taxClassController.EstimateProductTax(product, variant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.FrontEnd);

                                variant.CombinedProductVariants.Distinct().ToList().ForEach(delegate(ProductVariant combinedVariant)
                                {
                                    taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.FrontEnd);
                                });

                            }

                            if ((Configuration.ProductReviewsActive) && (product.AllowProductReview))
                            {
                                dataRow["ProductOverallHasRating"] = true;
                                // System.Math.Round uses banker's rounding, so 3.5 gives 4 and 2.5 gives
                                // 2. A product with no reviews gets 0.
                                dataRow["ProductDefaultRating"] = (averageOverallRatings.Where(pr => pr.Key == product.ProductID).Any()) ? ((int)(System.Math.Round(averageOverallRatings.Where(pr => pr.Key == product.ProductID).FirstOrDefault().Value))) : 0;
                            }
                            else
                            {
                                dataRow["ProductOverallHasRating"] = false;
                                dataRow["ProductDefaultRating"] = 0;
                            }

                            // A promotion price fills PriceText and PriceAmount from the
                            // promotion. Without one, PriceAmount takes the regular combined price
                            // and PriceText is empty. OriginalPriceText always gets the regular
                            // combined price.
                            if (variant.CombinedPromotionPrice != null)
                            {
                                dataRow["IsPromotion"] = true;
                                dataRow["PriceText"] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value);
                                dataRow["PriceCurrency"] = "";
                                dataRow["PriceAmount"] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? variant.CombinedPromotionPriceWithTax.Value : variant.CombinedPromotionPrice.Value;
                            }
                            else
                            {
                                dataRow["IsPromotion"] = false;
                                dataRow["PriceText"] = "";
                                dataRow["PriceCurrency"] = "";
                                dataRow["PriceAmount"] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? variant.CombinedPriceWithTax : variant.CombinedPrice;
                            }

                            dataRow["OriginalPriceVisible"] = true;
                            dataRow["OriginalPriceText"] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice);

                            // An interval of 0 means no recurrence. For 1 the count passed to the
                            // format is empty, and for 3 it is "3". The interval type name comes
                            // from its own resource file.
                            if (variant.RecurringInterval == 0)
                            {
                                dataRow["RecurringInterval"] = "";
                            }
                            else
                            {
                                dataRow["RecurringInterval"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (variant.RecurringInterval == 1) ? "" : variant.RecurringInterval.ToString(), Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                            }

                            dataRow["AddToCartText"] = dataRow["AddToCartToolTipText"];
                            // A variant's own PriceText replaces the formatted price and turns off
                            // the promotion flag, the currency and the recurring text.
                            if (!string.IsNullOrEmpty(variant.PriceText.GetValue()))
                            {
                                dataRow["OriginalPriceText"] = variant.PriceText.GetValue();
                                dataRow["PriceCurrency"] = string.Empty;
                                dataRow["IsPromotion"] = false;
                                dataRow["RecurringInterval"] = "";
                            }

                            // Defaults for the quantity columns; the orderable branch below may
                            // change them.
                            dataRow["BuyNowQuantityInputVisible"] = true;
                            dataRow["BuyNowQuantityInputMinValue"] = 1;
                            dataRow["QuantityInputMinValue"] = string.Empty;
                            dataRow["QuantityInputMaxValue"] = string.Empty;
                            // Ordering straight from the showcase needs internet ordering, no
                            // dynamic form on either the product or the variant, and unit-based
                            // inventory. Failing any of these, the else branch hides every button
                            // and the quantity box.
                            if ((product.AllowInternetOrder) && new Code(product.DynamicFormCode).Type == CodeType.None &&
                                new Code(variant.DynamicFormCode).Type == CodeType.None && variant.InventoryUnitType == (int)InventoryUnitType.Unit)
                            {
                                dataRow["QuantityInputVisible"] = true;
                                dataRow["SeeDetailsVisible"] = false;

                                // SalesType Both shows the cart and buy-now buttons; any other
                                // type shows wish list and quote instead. The inventory check
                                // below either repeats this choice or hides all four.
                                if (variant.SalesType == (int)SalesType.Both)
                                {
                                    dataRow["AddToCartVisible"] = true;
                                    dataRow["BuyNowVisible"] = true;
                                    dataRow["AddToWishListVisible"] = false;
                                    dataRow["AddToQuoteVisible"] = false;
                                }
                                else
                                {
                                    dataRow["AddToCartVisible"] = false;
                                    dataRow["BuyNowVisible"] = false;
                                    dataRow["AddToWishListVisible"] = true;
                                    dataRow["AddToQuoteVisible"] = true;
                                }

                                // The quantity token is added to the shared parameter list before
                                // that list is copied, so both URL families below carry it.
                                queryStringParameters.Add(String.Concat(Global.QueryStringKeys.ProductVariantQuantity, "=", QuantityToken));

                                // ToList makes a copy, so the buy-now page action does not leak
                                // into the wish-list parameters.
                                List<string> addToCartBuyNowParameters = queryStringParameters.ToList();
                                addToCartBuyNowParameters.Add(String.Concat(Global.QueryStringKeys.PageAction, "=", Global.QueryStringValues.PageActionBuyNow));

                                // When this setting is on, the current raw URL, URL-encoded, is
                                // added as ReturnUrl to the cart and buy-now links only.
                                if (Configuration.ProductShowcaseAddToCartInPlace)
                                {
                                    addToCartBuyNowParameters.Add(String.Concat(Global.QueryStringKeys.ReturnUrl, "=", ((UserControl)this).Server.UrlEncode(((UserControl)this).Request.RawUrl)));
                                }

                                dataRow["AddToCartNavigateURL"] = Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, addToCartBuyNowParameters.ToArray());
                                // Add to cart and buy now share one URL with the buy-now page
                                // action; wish list and quote share another.
                                dataRow["BuyNowNavigateURL"] = dataRow["AddToCartNavigateURL"];

                                List<string> addToWishListQuoteParamters = queryStringParameters.ToList();
                                addToWishListQuoteParamters.Add(String.Concat(Global.QueryStringKeys.PageAction, "=", Global.QueryStringValues.PageActionAddToWishList));
                                dataRow["AddToWishListNavigateURL"] = Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, addToWishListQuoteParamters.ToArray());
                                dataRow["AddToQuoteNavigateURL"] = dataRow["AddToWishListNavigateURL"];

                                // MinOrderQuantity sets both minimum columns. MaxOrderQuantity
                                // sets only the string maximum, which a known inventory limit
                                // later replaces.
                                if (variant.MinOrderQuantity != null)
                                {
                                    dataRow["QuantityInputMinValue"] = variant.MinOrderQuantity.Value.ToString();
                                    dataRow["BuyNowQuantityInputMinValue"] = variant.MinOrderQuantity.Value;
                                }

                                if (variant.MaxOrderQuantity != null)
                                {
                                    dataRow["QuantityInputMaxValue"] = variant.MaxOrderQuantity.Value.ToString();
                                }

                                // When the minimum and maximum are equal only one quantity can be
                                // ordered, so the buy-now quantity box is hidden.
                                if ((variant.MinOrderQuantity != null) && (variant.MaxOrderQuantity == variant.MinOrderQuantity))
                                {
                                    dataRow["BuyNowQuantityInputVisible"] = false;
                                }
                                else
                                {
                                    dataRow["BuyNowQuantityInputVisible"] = true;
                                }

                                // A variant without its own inventory takes its limit from its
                                // parts. Each part whose inventory is tracked and whose empty
                                // behavior is not Allow allows floor(inventory / (part
                                // MinOrderQuantity, or 1)) purchases, and the smallest value wins.
                                // Parts with 10 in stock and a minimum of 3 (3 purchases) and 7 in
                                // stock with no minimum (7) give 3. If no part qualifies the limit
                                // stays null, meaning unlimited.
                                int? variantMaxQuantity = variant.Inventory;
                                if (variantMaxQuantity == null)
                                {
                                    foreach (ProductPart productPart in productParts)
                                    {
                                        if ((productPart.ProductVariant.Inventory != null) && (productPart.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehaviorType.Allow))
                                        {
                                            int productPartMinOrderQuantity = productPart.MinOrderQuantity ?? 1;
                                            int productPartPurchaseCount = (int)System.Math.Floor(((double)productPart.ProductVariant.Inventory) / productPartMinOrderQuantity);
                                            if (variantMaxQuantity != null)
                                            {

                                                if (productPartPurchaseCount < variantMaxQuantity)
                                                {
                                                    variantMaxQuantity = productPartPurchaseCount;
                                                }

                                            }
                                            else
                                            {
                                                variantMaxQuantity = productPartPurchaseCount;
                                            }
                                        }
                                    }
                                }

                                // The limit is compared with the default quantity, not with
                                // MinOrderQuantity. A limit of 2 against a default of 5 falls to
                                // the last branch and hides all four buttons.
                                int variantMinQuantity = variant.DefaultQuantity;

                                if (variantMaxQuantity == null)
                                {
                                    if (variant.SalesType == (int)SalesType.Both)
                                    {
                                        dataRow["AddToCartVisible"] = true;
                                        dataRow["BuyNowVisible"] = true;
                                        dataRow["AddToWishListVisible"] = false;
                                        dataRow["AddToQuoteVisible"] = false;
                                    }
                                    else
                                    {
                                        dataRow["AddToCartVisible"] = false;
                                        dataRow["BuyNowVisible"] = false;
                                        dataRow["AddToWishListVisible"] = true;
                                        dataRow["AddToQuoteVisible"] = true;
                                    }
                                }
                                else if (variantMaxQuantity >= variantMinQuantity)
                                {
                                    if (variant.SalesType == (int)SalesType.Both)
                                    {
                                        dataRow["AddToCartVisible"] = true;
                                        dataRow["BuyNowVisible"] = true;
                                        dataRow["AddToWishListVisible"] = false;
                                        dataRow["AddToQuoteVisible"] = false;
                                    }
                                    else
                                    {
                                        dataRow["AddToCartVisible"] = false;
                                        dataRow["BuyNowVisible"] = false;
                                        dataRow["AddToWishListVisible"] = true;
                                        dataRow["AddToQuoteVisible"] = true;
                                    }

                                    // A known limit that is at least the default quantity becomes
                                    // the quantity box maximum, replacing any MaxOrderQuantity
                                    // value.
                                    dataRow["QuantityInputMaxValue"] = variantMaxQuantity.Value.ToString();

                                }
                                else
                                {
                                    dataRow["AddToCartVisible"] = false;
                                    dataRow["BuyNowVisible"] = false;
                                    dataRow["AddToWishListVisible"] = false;
                                    dataRow["AddToQuoteVisible"] = false;
                                }

                                // A final availability check for this variant hides all four
                                // buttons when it fails.
                                if (!productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
                                {
                                    dataRow["AddToCartVisible"] = false;
                                    dataRow["BuyNowVisible"] = false;
                                    dataRow["AddToWishListVisible"] = false;
                                    dataRow["AddToQuoteVisible"] = false;
                                }
                            }
                            else
                            {
                                dataRow["AddToCartVisible"] = false;
                                dataRow["BuyNowVisible"] = false;
                                dataRow["AddToWishListVisible"] = false;
                                dataRow["AddToQuoteVisible"] = false;
                                dataRow["QuantityInputVisible"] = false;
                            }

                            // These casts need every listed column to have been set in both
                            // branches above; a DBNull would throw InvalidCastException. Each flag
                            // is also ANDed with the product's own switch and the showcase
                            // configuration switch. The wish list follows the add-to-cart
                            // switches, and the quote follows the buy-now switches.
                            dataRow["OriginalPriceVisible"] = (((bool)dataRow["OriginalPriceVisible"]) && (product.ShowPrice) && (Configuration.ProductShowcasePriceShow));
                            dataRow["IsPromotion"] = (((bool)dataRow["IsPromotion"]) && (product.ShowPrice) && (Configuration.ProductShowcasePriceShow));
                            dataRow["QuantityInputVisible"] = (((bool)dataRow["QuantityInputVisible"]) && (product.ShowQuantity) && (Configuration.ProductShowcaseQuantityShow));
                            // See details ignores the value set above and depends only on the
                            // product and configuration switches.
                            dataRow["SeeDetailsVisible"] = ((product.ShowSeeDetails) && (Configuration.ProductShowcaseSeeDetailsShow));
                            dataRow["AddToCartVisible"] = (((bool)dataRow["AddToCartVisible"]) && (product.ShowAddToCart) && (Configuration.ProductShowcaseAddToCartShow));
                            dataRow["BuyNowVisible"] = (((bool)dataRow["BuyNowVisible"]) && (product.ShowBuyNow) && (Configuration.ProductShowcaseBuyNowShow));
                            dataRow["AddToWishListVisible"] = (((bool)dataRow["AddToWishListVisible"]) && (product.ShowAddToCart) && (Configuration.ProductShowcaseAddToCartShow));
                            dataRow["AddToQuoteVisible"] = (((bool)dataRow["AddToQuoteVisible"]) && (product.ShowBuyNow) && (Configuration.ProductShowcaseBuyNowShow));

                            data.Rows.Add(dataRow);
                        }
                    }
				}

				// Bound only on the first load; postbacks skip this whole block.
				ProductShowcaseRepeater.DataSource = data;
				ProductShowcaseRepeater.DataBind();

			}
		}

		/// <summary>
		/// Runs for each bound item. The four link buttons are used without null checks, so each
		/// item must contain them; the quantity text box is optional.
		/// </summary>
		protected void ProductShowcaseRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			LinkButton productBuyNowLinkButton = (LinkButton)e.Item.FindControl("BuyNowLinkButton");
			LinkButton productAddToCartLinkButton = (LinkButton)e.Item.FindControl("AddToCartLinkButton");
            LinkButton productAddToWishListLinkButton = (LinkButton)e.Item.FindControl("AddToWishListLinkButton");
            LinkButton productAddToQuoteLinkButton = (LinkButton)e.Item.FindControl("AddToQuoteLinkButton");
			DnnNumericTextBox productBuyNowQuantityTextBox = (DnnNumericTextBox)e.Item.FindControl("BuyNowQuantityTextBox");

			if (productBuyNowQuantityTextBox != null)
			{
				// The ClientID of the item's text box is known only per item, so the token becomes
				// script such as "$('#abc').val()" that reads the entered quantity when the link
				// is clicked. The same replacement is made in all four buttons.
				productBuyNowLinkButton.OnClientClick = productBuyNowLinkButton.OnClientClick.Replace(QuantityToken, String.Concat("$('#", productBuyNowQuantityTextBox.ClientID, "').val()"));
				productAddToCartLinkButton.OnClientClick = productAddToCartLinkButton.OnClientClick.Replace(QuantityToken, String.Concat("$('#", productBuyNowQuantityTextBox.ClientID, "').val()"));
                productAddToWishListLinkButton.OnClientClick = productAddToWishListLinkButton.OnClientClick.Replace(QuantityToken, String.Concat("$('#", productBuyNowQuantityTextBox.ClientID, "').val()"));
                productAddToQuoteLinkButton.OnClientClick = productAddToQuoteLinkButton.OnClientClick.Replace(QuantityToken, String.Concat("$('#", productBuyNowQuantityTextBox.ClientID, "').val()"));
			}
			else
			{
				// Without a quantity box the token is removed, leaving an empty quantity value
				// wherever it stood in the click script.
				productBuyNowLinkButton.OnClientClick = productBuyNowLinkButton.OnClientClick.Replace(QuantityToken, "");
                productAddToCartLinkButton.OnClientClick = productAddToCartLinkButton.OnClientClick.Replace(QuantityToken, "");
                productAddToWishListLinkButton.OnClientClick = productAddToWishListLinkButton.OnClientClick.Replace(QuantityToken, "");
                productAddToQuoteLinkButton.OnClientClick = productAddToQuoteLinkButton.OnClientClick.Replace(QuantityToken, "");
			}

		}
        #endregion

    }
}
