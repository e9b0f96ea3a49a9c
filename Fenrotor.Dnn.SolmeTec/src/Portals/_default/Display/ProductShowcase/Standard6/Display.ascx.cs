/*
 * Builds the product rotator for a storefront page: on the first request it picks products, reads
 * display settings and fills a repeater with one ready-to-render row per product, and on postbacks
 * it only re-registers the script and lets view state restore everything. Page_Init resolves the
 * product detail page and the resource file, then Page_Load chooses products by showcase mode and
 * loads their galleries, ratings, variants, components and parts in batches. It then prices each
 * product through the cart and tax controllers and turns stock, price and visibility rules into
 * flags and URLs in a DataTable. ProductShowcaseRepeater_ItemDataBound runs after that binding and
 * swaps the quantity placeholder in each row's button scripts for the value typed on the client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;

using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.Web.UI.WebControls;

using Fenrotor.Data.Dnn;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard6
{
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// These defaults only last until Page_Load overwrites them on the first request. On
        /// postbacks the settings block is skipped, so view state gives back the values it set.
        /// </summary>
        public Display()
        {
            ProductShowcaseWidth = Unit.Empty;
            ProductShowcaseHeight = Unit.Empty;
            ProductShowcaseFrameDuration = 2000;
            ProductShowcaseScrollDuration = 500;
            ProductShowcaseWrapFrames = true;
            ProductShowcaseVisibleMaxItems = 6;
        }

        /// <summary>
        /// Placeholder put into the add-to-cart and buy-now URLs while rows are built, and replaced
        /// per item in ProductShowcaseRepeater_ItemDataBound once the quantity text box's client ID
        /// is known.
        /// </summary>
        private const string QuantityToken = "__Quantity__";

        /// <summary>
        /// Each showcase setting lives in ViewState so it survives postbacks, when Page_Load skips
        /// recomputing it; an unset entry reads back as the enum default, Unit.Empty, 0 or false.
        /// </summary>
        public ProductShowcaseScrollDirectionType ProductShowcaseScrollDirection { get { return (ProductShowcaseScrollDirectionType)(ViewState["ProductShowcaseScrollDirection"] ?? default(ProductShowcaseScrollDirectionType)); } set { ViewState["ProductShowcaseScrollDirection"] = value; } }
        public ProductShowcaseDisplayEffectType ProductShowcaseDisplayEffect { get { return (ProductShowcaseDisplayEffectType)(ViewState["ProductShowcaseDisplayEffect"] ?? default(ProductShowcaseDisplayEffectType)); } set { ViewState["ProductShowcaseDisplayEffect"] = value; } }
        public Unit ProductShowcaseWidth { get { return (Unit)(ViewState["ProductShowcaseWidth"] ?? Unit.Empty); } set { ViewState["ProductShowcaseWidth"] = value; } }
        public Unit ProductShowcaseHeight { get { return (Unit)(ViewState["ProductShowcaseHeight"] ?? Unit.Empty); } set { ViewState["ProductShowcaseHeight"] = value; } }
        public int ProductShowcaseFrameDuration { get { return (int)(ViewState["ProductShowcaseFrameDuration"] ?? 0); } set { ViewState["ProductShowcaseFrameDuration"] = value; } }
        public int ProductShowcaseScrollDuration { get { return (int)(ViewState["ProductShowcaseScrollDuration"] ?? 0); } set { ViewState["ProductShowcaseScrollDuration"] = value; } }
        public bool ProductShowcaseWrapFrames { get { return (bool)(ViewState["ProductShowcaseWrapFrames"] ?? false); } set { ViewState["ProductShowcaseWrapFrames"] = value; } }
        public int ProductShowcaseVisibleMaxItems { get { return (int)(ViewState["ProductShowcaseVisibleMaxItems"] ?? 0); } set { ViewState["ProductShowcaseVisibleMaxItems"] = value; } }

        /// <summary>
        /// When set, the details links of every row also carry a category ID query value.
        /// </summary>
        private global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;
        /// <summary>
        /// Tab ID of the localized default product detail page, resolved in Page_Init and used for
        /// every link whose product has no ProductDetailUrl of its own.
        /// </summary>
        private int productDetailTabID;

        /// <summary>
        /// Controls declared in the markup; the panel's CSS class is adjusted for random scroll
        /// layout and the repeater receives the built rows.
        /// </summary>
        protected Panel ProductShowcaseRotatorPanel;
        protected Repeater ProductShowcaseRepeater;

        private void Page_Init(object sender, EventArgs e)
        {
            ModuleController moduleController = new ModuleController();

            // Resolved on every request, before Page_Load, because all row URLs built later depend
            // on it.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // Points the resource file at this control's own file name: with no ID the file name
            // is appended to the folder path, otherwise the ID inside the path is replaced by that
            // name.
            LocalResourceFile = ID == null ? LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Registered on every request, postbacks included, so the rotator script is present
            // whenever the page renders.
            DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript(Page, ResolveUrl("../ProductShowcase.min.js"));

            // All data work happens only on the first request; on postbacks the repeater and
            // settings come back from view state.
            if (!IsPostBack)
            {
                List<Product> products = new List<Product>();

                ProductController productController = new ProductController();
                GalleryController galleryController = new GalleryController();

                #region Build data source

                CategoryController categoryController = new CategoryController();
                ProductCategoryController productCategoryController = new ProductCategoryController();

                // Showcase mode starts from the shared configuration and is replaced by the module
                // setting when that setting exists; settings are stored as strings, so int.Parse
                // throws on a non-numeric value.
                ProductShowcaseModeType productShowcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), Configuration.ProductShowcaseShowcaseMode);
                // The module settings are read from the control two levels up, which must be a
                // StorefrontPortalModuleBase or the cast throws.
                StorefrontPortalModuleBase portal = (StorefrontPortalModuleBase)Parent.Parent; if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode] != null) { productShowcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode])); }

                // Used by the Featured, Latest, Oldest and Random modes; the two custom modes
                // ignore it.
                int productShowcaseMaxItems = Configuration.ProductShowcaseMaxItems;
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems] != null)
                { productShowcaseMaxItems = int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems]); }

                // Custom takes products from chosen categories, CustomProducts from chosen product
                // IDs, Featured keeps featured products by display order, Latest and Oldest sort
                // by creation date, and Random shuffles; a mode matching none of these leaves the
                // list empty and binds no rows.
                if (productShowcaseMode == ProductShowcaseModeType.Custom)
                {
                    List<int> customCategoryIDs = new List<int>();

                    // IDs are separated by '|', so "3|7" gives categories 3 and 7; an empty
                    // configured list leaves no IDs unless the module setting supplies some.
                    if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomCategoryIDList))
                    {
                        foreach (string id in Configuration.ProductShowcaseCustomCategoryIDList.Split('|'))
                        { customCategoryIDs.Add(int.Parse(id)); }
                    }

                    if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList] != null)
                    {
                        // A module setting replaces the configured list entirely instead of adding
                        // to it.
                        customCategoryIDs.Clear();
                        foreach (string id in ((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList]).Split('|'))
                        { customCategoryIDs.Add(int.Parse(id)); }
                    }

                    // Each matching category adds its products that are published and inside their
                    // start and stop dates in UTC, so a product in two chosen categories is added
                    // once per category.
                    foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category c in categoryController.GetCachedPublicSortedCategories(PortalId).Where(c => customCategoryIDs.Contains(c.CategoryID)))
                    { products.AddRange(productCategoryController.GetProductsByCategory(c.CategoryID).Where(p => (p.StartDate == null || p.StartDate <= DateTime.UtcNow) && (p.StopDate == null || p.StopDate >= DateTime.UtcNow) && p.Published == true)); }
                }
                else if (productShowcaseMode == ProductShowcaseModeType.CustomProducts)
                {
                    List<int> customProductIDs = new List<int>();

                    if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomProductIDList))
                    {
                        foreach (string id in Configuration.ProductShowcaseCustomProductIDList.Split('|'))
                        { customProductIDs.Add(int.Parse(id)); }
                    }

                    if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList] != null)
                    {
                        customProductIDs.Clear();
                        // Same replace-not-merge rule as for category IDs; each piece must parse
                        // as an integer.
                        foreach (string id in ((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList]).Split('|'))
                        { customProductIDs.Add(int.Parse(id)); }
                    }

                    // Only active published products of the portal are kept, sorted by display
                    // order; IDs not found among them are dropped silently.
                    products = productController.GetActivePublishedProducts(PortalId).Where(p => customProductIDs.Contains(p.ProductID)).OrderBy(p => p.DisplayOrder).ToList<Product>();
                }
                else if (productShowcaseMode == ProductShowcaseModeType.Featured)
                { products = productController.GetActivePublishedProducts(PortalId).Where(p => p.Featured == true).OrderBy(p => p.DisplayOrder).Take(productShowcaseMaxItems).ToList<Product>(); }
                else if (productShowcaseMode == ProductShowcaseModeType.Latest)
                { products = productController.GetActivePublishedProducts(PortalId).OrderByDescending(p => p.CreateDate).Take(productShowcaseMaxItems).ToList<Product>(); }
                else if (productShowcaseMode == ProductShowcaseModeType.Oldest)
                { products = productController.GetActivePublishedProducts(PortalId).OrderBy(p => p.CreateDate).Take(productShowcaseMaxItems).ToList<Product>(); }
                else if (productShowcaseMode == ProductShowcaseModeType.Random)
                {
                    int seed = new Random().Next();
                    // The sort key equals ProductID XOR seed, so order changes with each new seed;
                    // for example ID 5 (binary 101) with seed 3 (011) sorts by 6 (110).
                    products = productController.GetActivePublishedProducts(PortalId).OrderBy(p => ~(p.ProductID & seed) & (p.ProductID | seed)).Take(productShowcaseMaxItems).ToList<Product>();
                }

                // Stored in view state for the markup and script; the same
                // config-then-module-setting override applies to each setting below.
                ProductShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), Configuration.ProductShowcaseDisplayEffect);
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect] != null) { ProductShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect])); }

                ProductShowcaseScrollDirectionType productShowcaseScrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), Configuration.ProductShowcaseScrollDirection);
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection] != null) { productShowcaseScrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection])); }
                // Kept in a local as well, because the CSS decision below needs the resolved
                // value.
                ProductShowcaseScrollDirection = productShowcaseScrollDirection;

                // Random direction adds a layout class to the rotator panel; any other direction
                // strips that class name, leaving the rest of the class string as it was.
                if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.Random)
                { ProductShowcaseRotatorPanel.CssClass += " cFenrotor_Display_ProductShowcaseRotatorPanel_RandomLayout"; }
                else { ProductShowcaseRotatorPanel.CssClass = ProductShowcaseRotatorPanel.CssClass.Replace("cFenrotor_Display_ProductShowcaseRotatorPanel_RandomLayout", ""); }

                ProductShowcaseScrollDuration = Configuration.ProductShowcaseScrollDuration;
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration] != null) { ProductShowcaseScrollDuration = int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration]); }

                ProductShowcaseFrameDuration = Configuration.ProductShowcaseFrameDuration;
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration] != null) { ProductShowcaseFrameDuration = int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration]); }

                ProductShowcaseVisibleMaxItems = Configuration.ProductShowcaseVisibleMaxItems;
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseVisibleMaxItems] != null) { ProductShowcaseVisibleMaxItems = int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseVisibleMaxItems]); }

                ProductShowcaseWrapFrames = Configuration.ProductShowcaseWrapFrames;
                // The setting holds an integer string: "0" gives false and any other integer gives
                // true.
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames] != null) { ProductShowcaseWrapFrames = System.Convert.ToBoolean(int.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames])); }

                // Width and height stay Unit.Empty unless the configuration or module setting
                // gives a value; Unit.Parse accepts forms such as "300px" or "50%" and throws on
                // anything else.
                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseWidth)) { ProductShowcaseWidth = Unit.Parse(Configuration.ProductShowcaseWidth); }
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth] != null) { ProductShowcaseWidth = Unit.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth]); }

                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseHeight)) { ProductShowcaseHeight = Unit.Parse(Configuration.ProductShowcaseHeight); }
                if (portal.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight] != null) { ProductShowcaseHeight = Unit.Parse((string)portal.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight]); }

                // One row per shown product, with every value the template needs precomputed;
                // columns added without a type hold strings.
                DataTable productDataSource = new DataTable();
                productDataSource.Columns.Add("ProductVariantID", typeof(int));
                productDataSource.Columns.Add("ProductName");
                productDataSource.Columns.Add("ActualPromotionPrice", typeof(decimal));
                productDataSource.Columns.Add("ImageUrl");
                productDataSource.Columns.Add("DetailsPageUrl");
                productDataSource.Columns.Add("ImageAlternateText");
                productDataSource.Columns.Add("ImageVirtualPath");
                productDataSource.Columns.Add("ImageHasValue", typeof(bool));
                productDataSource.Columns.Add("ImageWidth", typeof(Unit));
                productDataSource.Columns.Add("ProductTellAFriendPostBackUrl");
                productDataSource.Columns.Add("AverageOverallRatingRounded", typeof(decimal));
                productDataSource.Columns.Add("ProductReviewsActiveAndAllowProductReview", typeof(bool));
                productDataSource.Columns.Add("HasPromotionPrice", typeof(bool));
                productDataSource.Columns.Add("FormattedPromotionPrice");
                productDataSource.Columns.Add("PromotionPriceText");
                productDataSource.Columns.Add("ProductVariantPriceText");
                productDataSource.Columns.Add("HasPrice", typeof(bool));
                productDataSource.Columns.Add("FormattedPrice");
                productDataSource.Columns.Add("FormattedRecurringInterval");
                productDataSource.Columns.Add("ProductBuyNowButtonHasValue", typeof(bool));
                productDataSource.Columns.Add("AverageOverallRatingValue");
                productDataSource.Columns.Add("StockStatusOutOfStockText");
                productDataSource.Columns.Add("StockAvailabilityInStockHasValue", typeof(bool));
                productDataSource.Columns.Add("StockAvailabilityInStockText");
                productDataSource.Columns.Add("ProductQuantityHasValue", typeof(bool));
                productDataSource.Columns.Add("ProductQuantityDefaultValue", typeof(double));
                productDataSource.Columns.Add("ProductQuantityTextBoxRangeValidatorEnabled", typeof(bool));
                productDataSource.Columns.Add("ProductQuantityTextBoxMinValue");
                productDataSource.Columns.Add("ProductQuantityTextBoxMaxValue");
                productDataSource.Columns.Add("StockStatusOutOfStockHasValue", typeof(bool));
                productDataSource.Columns.Add("ProductAddToCartButtonHasValue", typeof(bool));
                productDataSource.Columns.Add("ProductSeeDetailsHasValue", typeof(bool));
                productDataSource.Columns.Add("PriceDetailsPageUrl");
                productDataSource.Columns.Add("ProductAddToCartPostBackUrl");
                productDataSource.Columns.Add("ProductBuyNowPostBackUrl");

                SalesPromotionController salesPromotionController = new SalesPromotionController();

                ProductVariantController productVariantController = new ProductVariantController();
                ProductComponentController productComponentController = new ProductComponentController();
                ProductPartController productPartController = new ProductPartController();

                TaxClassController taxClassController = new TaxClassController();

                // Galleries and ratings are fetched once for the whole product list rather than
                // per product.
                List<Gallery> defaultGalleries = galleryController.GetDefaultGalleriesByProducts(products.Select(c => c.ProductID).ToList<int>(), GalleryFormatType.Product);
                ProductReviewController productReviewController = new ProductReviewController();
                Dictionary<int, double> averageOverallRatings = productReviewController.GetProductAverageOverallRatings(products.Select(c => c.ProductID).ToList<int>());
                // Country used for every tax estimate below.
                string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

                ILookup<int, ProductVariant> variants;

                // The cached variant query is used unless the host has caching turned off; both
                // paths are grouped by product ID.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                { variants = productVariantController.GetCachedActivePublishedProductVariants(products.Select(c => c.ProductID).ToList<int>(), PortalId).ToLookup(c => c.ProductID); }
                else
                { variants = productVariantController.GetActivePublishedProductVariants(products.Select(c => c.ProductID).ToList<int>()).ToLookup(c => c.ProductID); }

                // A product's default variant is the first of its variants, in lookup order, that
                // the current user may buy; products with no such variant never get a row.
                Dictionary<int, ProductVariant> defaultProductVariants = new Dictionary<int, ProductVariant>();
                foreach (Product product in products)
                {
                    foreach (ProductVariant productVariant in variants[product.ProductID])
                    {
                        if (productVariantController.IsAvailableForPurchase(productVariant, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            defaultProductVariants[product.ProductID] = productVariant;
                            break;
                        }
                    }
                }

                ILookup<int, ProductComponent> productComponentLookup;
                // Keeps only components of the variants loaded above, keyed by variant ID, so each
                // row can find its components directly.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                { productComponentLookup = productComponentController.GetCachedActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(c => c.ProductVariantID); }
                else
                { productComponentLookup = productComponentController.GetActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(c => c.ProductVariantID); }

                ILookup<int, ProductPart> productPartLookup;
                // Only parts that are selected and have a positive default quantity count toward
                // price and stock, keyed by component ID.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                { productPartLookup = productPartController.GetCachedActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(c => c.ProductComponentID); }
                else
                { productPartLookup = productPartController.GetActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(c => c.ProductComponentID); }

                foreach (Product product in products)
                {
                    // The product must be purchasable by the current user and address, and must
                    // have a default variant, before a row is created.
                    if (productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        ProductVariant variant;
                        if (!defaultProductVariants.TryGetValue(product.ProductID, out variant)) { continue; }

                        DataRow row = productDataSource.NewRow();

                        row["ProductVariantID"] = variant.ProductVariantID;
                        // The product name doubles as the image alternate text until a gallery
                        // provides its own.
                        row["ProductName"] = ContentLocale.GetValue(product.Name);

                        row["ImageAlternateText"] = ContentLocale.GetValue(product.Name);

                        Gallery defaultGallery = defaultGalleries.Where(g => g.ProductID == product.ProductID).FirstOrDefault();
                        // Thumbnail width comes from configuration and is set whether or not the
                        // product has an image.
                        row["ImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                        if (defaultGallery != null)
                        {
                            // Path is the gallery folder followed by the portal ID and the media
                            // file, all under the application root.
                            row["ImageUrl"] = String.Concat("~/", Configuration.GalleryRepositoryFolder, PortalId, '/', ContentLocale.GetValue(defaultGallery.MediaFile));
                            row["ImageAlternateText"] = ContentLocale.GetValue(defaultGallery.AlternateText);
                            row["ImageHasValue"] = true;
                        }
                        else { row["ImageHasValue"] = false; }

                        List<string> queryStrings = new List<string>();
                        // Each ID value is combined with the URL name, or with the product name
                        // when the URL name is empty, then URL-encoded.
                        queryStrings.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                        if (category != null) { queryStrings.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName)))); }

                        // A non-empty ProductDetailUrl holds a tab ID and sends the link to that
                        // product's own page; otherwise the default detail tab is used.
                        row["DetailsPageUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, queryStrings.ToArray());

                        // Points at the cart display with a return URL to the product page's price
                        // details anchor.
                        row["PriceDetailsPageUrl"] = "MID=Sessions_Cart_Display&ReturnTabID=-1&ReturnUrl=" + Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, queryStrings.ToArray()) + "#PriceDetails";

                        row["ProductTellAFriendPostBackUrl"] = row["DetailsPageUrl"];

                        List<ProductComponent> pc = productComponentLookup[variant.ProductVariantID].ToList<ProductComponent>();

                        List<ProductPart> productParts = new List<ProductPart>();
                        // Gathers every default part under every component of the chosen variant;
                        // a variant with no components gets no parts.
                        productComponentLookup[variant.ProductVariantID].ToList<ProductComponent>().ForEach(productComponent => productParts.AddRange(productPartLookup[productComponent.ProductComponentID]));

                        // Combining must come before pricing so the combined prices read below
                        // include the parts.
                        variant.Combine(productParts);

                        // The variant is priced at its default quantity, and each part at its own
                        // quantity times that default, e.g. a part quantity of 2 with a default
                        // quantity of 3 is priced for 6.
                        CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);

                        productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

                        // Tax is estimated only when prices are shown with tax, for the variant
                        // and once for each distinct combined variant.
                        if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.UseTaxPrices)
                        {
                            taxClassController.EstimateProductTax(product, variant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web);
                            variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web));
                        }

                        if (Configuration.ProductReviewsActive && product.AllowProductReview)
                        {
                            row["ProductReviewsActiveAndAllowProductReview"] = true;

                            // FirstOrDefault on the dictionary yields a pair with Value 0 when the
                            // product has no ratings, so unrated products show 0. System.Math.Round uses
                            // banker's rounding: 3.5 becomes 4, but 2.5 becomes 2.
                            row["AverageOverallRatingRounded"] = System.Math.Round(averageOverallRatings.Where(pr => pr.Key == product.ProductID).FirstOrDefault().Value);
                        }
                        else
                        {
                            row["ProductReviewsActiveAndAllowProductReview"] = false;
                            // Rating rounding only matters when reviews are on and allowed for the
                            // product; otherwise the row gets 0.
                            row["AverageOverallRatingRounded"] = 0;
                        }

                        // With a promotion, the shown and actual prices use the promotion price,
                        // with tax in tax mode; without one the actual price falls back to the
                        // regular combined price.
                        if (variant.CombinedPromotionPrice.HasValue)
                        {
                            row["HasPromotionPrice"] = true;
                            row["FormattedPromotionPrice"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.UseTaxPrices ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value);
                            row["PromotionPriceText"] = "";
                            row["ActualPromotionPrice"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.UseTaxPrices ? variant.CombinedPromotionPriceWithTax.Value : variant.CombinedPromotionPrice.Value;
                        }
                        else
                        {
                            row["HasPromotionPrice"] = false;
                            row["FormattedPromotionPrice"] = "";
                            row["PromotionPriceText"] = "";
                            row["ActualPromotionPrice"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.UseTaxPrices ? variant.CombinedPriceWithTax : variant.CombinedPrice;
                        }

                        row["HasPrice"] = true;
                        // Price is formatted with its taxed amount only in tax mode.
                        row["FormattedPrice"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.UseTaxPrices ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice);
                        // An interval of 1 passes an empty count to the format string, so the text
                        // shows just the interval type; larger intervals pass the number, and 0
                        // gives no interval text.
                        if (variant.RecurringInterval == 0) { row["FormattedRecurringInterval"] = ""; } else { row["FormattedRecurringInterval"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : (object)variant.RecurringInterval, Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile)); }
                        row["ProductVariantPriceText"] = row["FormattedRecurringInterval"];
                        // A localized price text, when present, replaces the formatted price and
                        // hides the promotion and interval texts.
                        if (!string.IsNullOrEmpty(ContentLocale.GetValue(variant.PriceText)))
                        {
                            row["FormattedPrice"] = ContentLocale.GetValue(variant.PriceText);
                            row["PromotionPriceText"] = "";
                            row["HasPromotionPrice"] = false;
                            row["FormattedRecurringInterval"] = "";
                        }

                        // Defaults for the quantity box: start at 1, allow 1 to int.MaxValue,
                        // validation on; order limits and stock can narrow these below.
                        row["ProductQuantityDefaultValue"] = 1;
                        row["ProductQuantityTextBoxRangeValidatorEnabled"] = true;
                        row["ProductQuantityTextBoxMinValue"] = 1;
                        row["ProductQuantityTextBoxMaxValue"] = int.MaxValue;

                        // Quantity input and cart buttons are offered only for products that allow
                        // internet orders, whose product and variant form codes are internal and
                        // whose variant is counted in discrete units.
                        if (product.AllowInternetOrder
                            && new Code(product.DynamicFormCode).Type == CodeType.Internal
                            && new Code(variant.DynamicFormCode).Type == CodeType.Internal
                            && variant.InventoryUnitType == (int)InventoryUnitType.Discrete)
                        {
                            row["ProductQuantityHasValue"] = true;
                            row["StockStatusOutOfStockHasValue"] = false;

                            row["ProductAddToCartButtonHasValue"] = true;
                            row["ProductBuyNowButtonHasValue"] = true;

                            // Added after the details URL was built, so only the cart and buy-now
                            // URLs carry the quantity placeholder.
                            queryStrings.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + QuantityToken);

                            // Copies let the two buttons share the base query values while each
                            // adds its own page action.
                            List<string> cartAddQueryStrings = queryStrings.ToList();
                            cartAddQueryStrings.Add(Global.QueryStringKeys.PageAction + "=" + (int)PageActionType.CartAdd);
                            if (Configuration.ProductShowcaseAddToCartInPlace) { cartAddQueryStrings.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl)); }
                            // The URL becomes a client postback script; the quantity placeholder
                            // inside it is swapped during item binding.
                            row["ProductAddToCartPostBackUrl"] = "javascript:__doPostBack('" + Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, cartAddQueryStrings.ToArray()) + "', '')";

                            List<string> cartBuyNowQueryStrings = queryStrings.ToList();
                            cartBuyNowQueryStrings.Add(Global.QueryStringKeys.PageAction + "=" + (int)PageActionType.CartBuyNow);
                            row["ProductBuyNowPostBackUrl"] = "javascript:__doPostBack('" + Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, cartBuyNowQueryStrings.ToArray()) + "', '')";

                            if (variant.MinOrderQuantity != null) { row["ProductQuantityTextBoxMinValue"] = variant.MinOrderQuantity.Value.ToString(); row["ProductQuantityDefaultValue"] = variant.MinOrderQuantity.Value; }
                            if (variant.MaxOrderQuantity != null) { row["ProductQuantityTextBoxMaxValue"] = variant.MaxOrderQuantity.Value.ToString(); }

                            // When minimum and maximum order quantities are equal the range
                            // validator is turned off, e.g. min 5 and max 5 leaves a single
                            // allowed quantity.
                            if (variant.MinOrderQuantity != null && variant.MaxOrderQuantity == variant.MinOrderQuantity) { row["ProductQuantityTextBoxRangeValidatorEnabled"] = false; }
                            else { row["ProductQuantityTextBoxRangeValidatorEnabled"] = true; }

                            // Stock comes from the variant; if it has none, the most limiting part
                            // sets it.
                            int? availableProductQuantityInventory = variant.Inventory;

                            if (availableProductQuantityInventory == null)
                            {
                                foreach (ProductPart p in productParts)
                                {
                                    if (p.ProductVariant.Inventory != null && p.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehaviorType.NoControl)
                                    {
                                        // Each controlled part allows inventory divided by its
                                        // minimum order quantity, rounded down: 10 in stock with a
                                        // minimum of 3 allows 3; the smallest result over all
                                        // parts wins.
                                        int minOrderQuantity = p.MinOrderQuantity == null ? 1 : (int)p.MinOrderQuantity;
                                        int availableQuantity = (int)System.Math.Floor(((decimal)p.ProductVariant.Inventory / minOrderQuantity));
                                        if (availableProductQuantityInventory != null) { if (availableQuantity < availableProductQuantityInventory) { availableProductQuantityInventory = availableQuantity; } }
                                        else { availableProductQuantityInventory = availableQuantity; }
                                    }
                                }
                            }

                            // Stock is compared against the variant's default order quantity.
                            int orderQuantity = int.Parse(variant.DefaultQuantity.ToString());

                            // No known stock leaves both buttons on; enough stock keeps them and
                            // lowers the quantity maximum to the stock when that is smaller than
                            // the order maximum; too little stock hides both.
                            if (availableProductQuantityInventory == null)
                            {
                                row["ProductAddToCartButtonHasValue"] = true;
                                row["ProductBuyNowButtonHasValue"] = true;
                            }
                            else if (availableProductQuantityInventory != null && availableProductQuantityInventory >= orderQuantity)
                            {
                                row["ProductAddToCartButtonHasValue"] = true;
                                row["ProductBuyNowButtonHasValue"] = true;
                                if (variant.MaxOrderQuantity == null || availableProductQuantityInventory < variant.MaxOrderQuantity) { row["ProductQuantityTextBoxMaxValue"] = availableProductQuantityInventory.ToString(); }
                            }
                            else
                            {
                                row["ProductAddToCartButtonHasValue"] = false;
                                row["ProductBuyNowButtonHasValue"] = false;
                            }

                            // A final purchase check on the variant turns both buttons off
                            // regardless of the stock result.
                            if (!productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
                            {
                                row["ProductAddToCartButtonHasValue"] = false;
                                row["ProductBuyNowButtonHasValue"] = false;
                            }
                        }
                        else
                        {
                            row["ProductQuantityHasValue"] = false;
                            row["ProductAddToCartButtonHasValue"] = false;
                            row["ProductBuyNowButtonHasValue"] = false;
                        }

                        // Every flag ends as its computed value ANDed with the product's own show
                        // flag and the showcase's configuration switch, so either can hide an
                        // element.
                        row["HasPrice"] = (bool)row["HasPrice"] && product.ShowPrice && Configuration.ProductShowcasePriceShow;
                        row["HasPromotionPrice"] = (bool)row["HasPromotionPrice"] && product.ShowPrice && Configuration.ProductShowcasePriceShow;
                        row["ProductQuantityHasValue"] = (bool)row["ProductQuantityHasValue"] && product.ShowQuantity && Configuration.ProductShowcaseQuantityShow;
                        row["ProductSeeDetailsHasValue"] = product.ShowSeeDetails && Configuration.ProductShowcaseSeeDetailsShow;
                        row["ProductAddToCartButtonHasValue"] = (bool)row["ProductAddToCartButtonHasValue"] && product.ShowAddToCart && Configuration.ProductShowcaseAddToCartShow;
                        row["ProductBuyNowButtonHasValue"] = (bool)row["ProductBuyNowButtonHasValue"] && product.ShowBuyNow && Configuration.ProductShowcaseBuyNowShow;

                        productDataSource.Rows.Add(row);
                    }
                }

                // Binding raises ProductShowcaseRepeater_ItemDataBound once per row.
                ProductShowcaseRepeater.DataSource = productDataSource;
                ProductShowcaseRepeater.DataBind();

                #endregion
            }
        }

        /// <summary>
        /// Completes each item's button scripts once the controls exist and their client IDs are
        /// known.
        /// </summary>
        protected void ProductShowcaseRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            LinkButton productShowcaseAddToCartPseudoButton = (LinkButton)e.Item.FindControl("ProductShowcaseAddToCartPseudoButton");
            LinkButton productBuyNowPseudoButton = (LinkButton)e.Item.FindControl("ProductShowcaseBuyNowPseudoButton");
            DnnNumericTextBox productQuantityTextBox = (DnnNumericTextBox)e.Item.FindControl("ProductShowcaseQuantityTextBox");

            if (productQuantityTextBox != null)
            {
                // The replacement closes the quoted URL, appends the text box's current
                // client-side value and reopens the quote, so the quantity is read at click time.
                productShowcaseAddToCartPseudoButton.OnClientClick = productShowcaseAddToCartPseudoButton.OnClientClick.Replace(QuantityToken, "' + $('#" + productQuantityTextBox.ClientID + "').val() + '");

                productBuyNowPseudoButton.OnClientClick = productBuyNowPseudoButton.OnClientClick.Replace(QuantityToken, "' + $('#" + productQuantityTextBox.ClientID + "').val() + '");
            }
            else
            {
                // Without a quantity box the placeholder is removed, leaving the quantity key in
                // the URL with an empty value.
                productShowcaseAddToCartPseudoButton.OnClientClick = productShowcaseAddToCartPseudoButton.OnClientClick.Replace(QuantityToken, "");

                productBuyNowPseudoButton.OnClientClick = productBuyNowPseudoButton.OnClientClick.Replace(QuantityToken, "");
            }
        }
    }
}
