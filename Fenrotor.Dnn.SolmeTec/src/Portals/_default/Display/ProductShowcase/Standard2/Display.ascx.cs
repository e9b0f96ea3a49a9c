/*
 * Builds a rotating product showcase: on the first (non-postback) load it picks products by a
 * showcase mode, configures a Telerik rotator, and binds the rotator to a DataTable with one row
 * per product it can display. Each setting is first read from the storefront Configuration and
 * then replaced by the enclosing module's Settings whenever that key is present. For each chosen
 * product, the first purchasable variant is combined with its preselected parts, priced,
 * optionally taxed, and turned into prices, rating, quantity limits, visibility flags and links.
 * Page_Init must run first, because it resolves the product detail tab that the links use. After
 * binding, the ItemDataBound handler writes each item's quantity box client ID into that item's
 * button scripts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard2
{
    public class Display : StorefrontPortalModuleBase
    {
        private global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;
        /// <summary>
        /// Tab that hosts the product detail module; every product link built in Page_Load falls
        /// back to it when the product has no ProductDetailUrl of its own.
        /// </summary>
        private int productDetailTabID;

        /// <summary>
        /// Rotator declared in the control's markup; Page_Load sets its type, direction, timing,
        /// size and data, and binding it raises ProductShowcaseDnnRotator_ItemDataBound once per
        /// item.
        /// </summary>
        protected DnnRotator ProductShowcaseDnnRotator;

        private void Page_Init(object sender, EventArgs e)
        {
            ModuleController controller = new ModuleController();

            // Resolved during Init so that it is already set when Page_Load builds the product
            // links.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // Points local resources at this control's own file name. With an ID of "Display1" and
            // a path ending in "Display.ascx", the "Display1" part of the resource path becomes
            // "Display.ascx"; with no ID, the file name is appended instead.
            this.LocalResourceFile = (this.ID == null) ? this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Product queries, rotator settings and data binding happen only on the first request;
            // on a postback this handler does nothing.
            if (!IsPostBack)
            {
                List<Product> products = new List<Product>();
                ProductController productController = new ProductController();
                GalleryController galleryController = new GalleryController();
                CategoryController categoryController = new CategoryController();
                ProductCategoryController productCategoryController = new ProductCategoryController();

                // Enum.ToObject does not validate, so a stored number that matches no
                // ProductShowcaseModeType member matches none of the branches below and leaves the
                // product list empty.
                ProductShowcaseModeType showcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), Configuration.ProductShowcaseShowcaseMode);
                // The control must sit two levels below a StorefrontPortalModuleBase, since that
                // module's Settings supply every override below; any other parent makes this cast
                // throw InvalidCastException.
                StorefrontPortalModuleBase parentModule = (StorefrontPortalModuleBase)this.Parent.Parent;

                // Module settings are stored as strings, so each override is parsed with
                // int.Parse, and a non-numeric value throws FormatException instead of falling
                // back to the Configuration value.
                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode] != null)
                    showcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode]));

                // The limit is applied only in the Featured, Newest, Oldest and Random modes; the
                // category and ID-list modes return every match.
                int maxItemsToDisplay = Configuration.ProductShowcaseMaxItems;

                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems] != null)
                    maxItemsToDisplay = int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems]);

                // Category mode collects products from a chosen set of categories, keeping only
                // products that are published and inside their start/stop window.
                if (showcaseMode == ProductShowcaseModeType.ProductCategory)
                {
                    List<int> customCategoryIDs = new List<int>();

                    // IDs are pipe-separated, so "3|7|12" gives [3, 7, 12]. Every segment must be
                    // an integer, so an empty segment (as in "3||7" or a trailing "|") makes
                    // int.Parse throw.
                    if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomCategoryIDList))
                        foreach (string id in Configuration.ProductShowcaseCustomCategoryIDList.Split('|'))
                            customCategoryIDs.Add(int.Parse(id));

                    if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList] != null)
                    {
                        // The module's list replaces the configured list entirely; the two are
                        // never merged.
                        customCategoryIDs.Clear();

                        foreach (string id in ((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList]).Split('|'))
                            customCategoryIDs.Add(int.Parse(id));
                    }

                    // Only IDs that match one of the portal's public categories count, and
                    // products follow that category order. A null start or stop date means no
                    // limit on that side. A product in two selected categories is added once per
                    // category and produces two rows.
                    foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category c in categoryController.GetCachedPublicSortedCategories(this.PortalId).Where(c => customCategoryIDs.Contains(c.CategoryID)))
                        products.AddRange(productCategoryController.GetProductsByCategory(c.CategoryID).Where(p => (p.StartDate == null || p.StartDate <= DateTime.UtcNow) && (p.StopDate == null || p.StopDate >= DateTime.UtcNow) && p.Published == true));
                }
                else if (showcaseMode == ProductShowcaseModeType.ProductIDList)
                {
                    List<int> customProductIDs = new List<Int32>();

                    if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomProductIDList))
                        foreach (string id in Configuration.ProductShowcaseCustomProductIDList.Split('|'))
                            customProductIDs.Add(int.Parse(id));

                    if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList] != null)
                    {
                        customProductIDs.Clear();

                        foreach (string id in ((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList]).Split('|'))
                            customProductIDs.Add(int.Parse(id));
                    }

                    // Unknown IDs are simply skipped, and the result is ordered by DisplayOrder
                    // rather than by its position in the ID list.
                    products = productController.GetActivePublishedProducts(PortalId).Where(p => customProductIDs.Contains(p.ProductID)).OrderBy(p => p.DisplayOrder).ToList();
                }
                else if (showcaseMode == ProductShowcaseModeType.Featured)
                    products = productController.GetActivePublishedProducts(this.PortalId).Where(p => p.Featured == true).OrderBy(p => p.DisplayOrder).Take(maxItemsToDisplay).ToList();
                else if (showcaseMode == ProductShowcaseModeType.Newest)
                    products = productController.GetActivePublishedProducts(this.PortalId).OrderByDescending(p => p.CreateDate).Take(maxItemsToDisplay).ToList();
                else if (showcaseMode == ProductShowcaseModeType.Oldest)
                    products = productController.GetActivePublishedProducts(this.PortalId).OrderBy(p => p.CreateDate).Take(maxItemsToDisplay).ToList();
                else if (showcaseMode == ProductShowcaseModeType.Random)
                {
                    int seed = new Random().Next(); // use this to get different lists of random products on every page load
                    // The key ~(a & b) & (a | b) is the bitwise XOR of the product ID and the
                    // seed; for example, ID 5 (101) with seed 3 (011) gives 110, which is 6. A new
                    // seed on each load reshuffles the order while keeping one stable key per
                    // product during the sort.
                    products = productController.GetActivePublishedProducts(this.PortalId).OrderBy(p => ~(p.ProductID & seed) & (p.ProductID | seed)).Take(maxItemsToDisplay).ToList();
                }

                // Same default-then-override pattern as the mode, using the
                // ProductShowcaseDisplayEffectType numbering.
                ProductShowcaseDisplayEffectType displayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), Configuration.ProductShowcaseDisplayEffect);

                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect] != null)
                    displayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect]));

                // Any effect other than these three leaves RotatorType as declared in the markup.
                switch (displayEffect)
                {
                    case ProductShowcaseDisplayEffectType.ButtonsOver:
                        ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.ButtonsOver;
                        break;
                    case ProductShowcaseDisplayEffectType.FromCode:
                        ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.FromCode;
                        break;
                    case ProductShowcaseDisplayEffectType.Buttons:
                        ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.Buttons;
                        break;
                }

                ProductShowcaseScrollDirectionType scrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), Configuration.ProductShowcaseScrollDirection);

                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection] != null)
                    scrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection]));

                // Horizontal and Vertical combine two RotatorScrollDirection flags so the rotator
                // can move both ways along one axis; an unmatched value leaves the markup's
                // direction in place.
                if (scrollDirection == ProductShowcaseScrollDirectionType.Left)
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Left;
                else if (scrollDirection == ProductShowcaseScrollDirectionType.Right)
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Right;
                else if (scrollDirection == ProductShowcaseScrollDirectionType.Up)
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Up;
                else if (scrollDirection == ProductShowcaseScrollDirectionType.Down)
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Down;
                else if (scrollDirection == ProductShowcaseScrollDirectionType.Horizontal)
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Left | Telerik.Web.UI.RotatorScrollDirection.Right;
                else if (scrollDirection == ProductShowcaseScrollDirectionType.Vertical)
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Up | Telerik.Web.UI.RotatorScrollDirection.Down;

                // ScrollDuration and FrameDuration are plain integers passed to the rotator
                // unchanged; a module setting replaces the configured value.
                ProductShowcaseDnnRotator.ScrollDuration = Configuration.ProductShowcaseScrollDuration;

                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration] != null)
                    ProductShowcaseDnnRotator.ScrollDuration = int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration]);

                ProductShowcaseDnnRotator.FrameDuration = Configuration.ProductShowcaseFrameDuration;

                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration] != null)
                    ProductShowcaseDnnRotator.FrameDuration = int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration]);

                ProductShowcaseDnnRotator.WrapFrames = Configuration.ProductShowcaseWrapFrames;

                // The setting is stored as a number string, so "0" gives false and any other
                // integer, such as "1", gives true.
                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames] != null)
                    ProductShowcaseDnnRotator.WrapFrames = System.Convert.ToBoolean(int.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames]));

                // An empty configured size leaves the markup's size in place. Unit.Parse accepts
                // values such as "400px" or "50%", and treats a bare "400" as pixels.
                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseWidth))
                    ProductShowcaseDnnRotator.Width = Unit.Parse(Configuration.ProductShowcaseWidth);

                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth] != null)
                    ProductShowcaseDnnRotator.Width = Unit.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth]);

                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseHeight))
                    ProductShowcaseDnnRotator.Height = Unit.Parse(Configuration.ProductShowcaseHeight);

                if (parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight] != null)
                    ProductShowcaseDnnRotator.Height = Unit.Parse((string)parentModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight]);

                // Populate Data Table for Rotator
                DataTable dt = new DataTable();
                // Columns added without a type hold strings, so QuantityMin and QuantityMax can
                // carry "N/A" as well as numbers, and AddToCartPostBackUrl and ViewOptionsUrl hold
                // finished URLs.
                dt.Columns.Add("ProductVariantID", typeof(int));
                dt.Columns.Add("ProductName");
                dt.Columns.Add("Price", typeof(decimal));
                dt.Columns.Add("ImageText");
                dt.Columns.Add("ProductDetailUrl");
                dt.Columns.Add("ImageUrl");
                dt.Columns.Add("ImageAlternateText");
                dt.Columns.Add("ShowProductImage", typeof(bool));
                dt.Columns.Add("ImageWidth", typeof(Unit));
                dt.Columns.Add("ImageNavigateUrl");
                dt.Columns.Add("AverageRating", typeof(decimal));
                dt.Columns.Add("ShowRating", typeof(bool));
                dt.Columns.Add("ShowPromotion", typeof(bool));
                dt.Columns.Add("ShowRecurringPromotionPrice");
                dt.Columns.Add("PromotionText");
                dt.Columns.Add("RecurringList");
                dt.Columns.Add("ShowList", typeof(bool));
                dt.Columns.Add("PriceText");
                dt.Columns.Add("RecurringListText");
                dt.Columns.Add("ListPriceText");
                dt.Columns.Add("ShowRecurringListPrice", typeof(bool));
                dt.Columns.Add("ShowSecondaryMedia", typeof(bool));
                dt.Columns.Add("SecondaryMediaThumbnailUrl");
                dt.Columns.Add("RecurringPromotionText");
                dt.Columns.Add("ShowRatingStars", typeof(bool));
                dt.Columns.Add("RatingStarsCssClass");
                dt.Columns.Add("ShowDetails", typeof(bool));
                dt.Columns.Add("QuantityValue", typeof(double));
                dt.Columns.Add("QuantityClass", typeof(bool));
                dt.Columns.Add("ShowViewOptions", typeof(bool));
                dt.Columns.Add("ShowProductComponents", typeof(bool));
                dt.Columns.Add("QuantityShow", typeof(bool));
                dt.Columns.Add("QuantityMin");
                dt.Columns.Add("QuantityMax");
                dt.Columns.Add("ShowAddToCart", typeof(bool));
                dt.Columns.Add("QuantityVisible", typeof(bool));
                dt.Columns.Add("AddToCartPostBackUrl");
                dt.Columns.Add("ViewOptionsUrl");

                // Controllers shared by the lookups and the per-product loop below.
                SalesPromotionController promotionController = new SalesPromotionController();
                ProductVariantController variantController = new ProductVariantController();
                ProductComponentController componentController = new ProductComponentController();
                ProductPartController partController = new ProductPartController();

                TaxClassController taxClassController = new TaxClassController();

                // Country used for every tax estimate below when prices are shown with tax
                // included.
                string defaultCountryCode = Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code;

                // Sorting and limiting products based on the showcase mode is handled by the method used to retrieve products.
                // Primary product variants (i.e. the variant that the product/item is initially displayed with) are retrieved for the Products
                // and a dictionary constructed for quick Variant lookups when displaying the data - as some operations (like Adding to Cart) need
                // access to the variant.
                var defaultGalleries = galleryController.GetDefaultGalleriesByProducts(products.Select(c => c.ProductID).ToList(), GalleryFormatType.Thumbnail);
                // Average overall rating per product ID for the same list; products with no entry
                // are rated 0 later.
                var reviews = new ProductReviewController().GetProductAverageOverallRatings(products.Select(c => c.ProductID).ToList());

                ILookup<int, ProductVariant> variants;

                // Host performance settings choose between the cached and uncached variant
                // queries; both give every active published variant of the listed products,
                // grouped by product ID.
                if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                    variants = variantController.GetCachedActivePublishedProductVariants(products.Select(c => c.ProductID).ToList(), PortalId).ToLookup(c => c.ProductID);
                else
                    variants = variantController.GetActivePublishedProductVariants(products.Select(c => c.ProductID).ToList()).ToLookup(c => c.ProductID);

                // Maps product ID to the variant that product is shown with; products with no
                // purchasable variant never get an entry.
                Dictionary<int, ProductVariant> selectedVariants = new Dictionary<int, ProductVariant>();

                foreach (var p in products)
                    foreach (var v in variants[p.ProductID])
                        if (variantController.IsAvailableForPurchase(v, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            // The first variant in lookup order that the current user can buy
                            // wins; break stops the search so later variants cannot replace it.
                            selectedVariants[p.ProductID] = v;
                            break;
                        }

                // This lookup is used to get all the components for all the product variants chosen for each
                // product in the grid/menu when displaying options
                ILookup<int, ProductComponent> componentLookup;

                // Keeps the portal's active components that belong to any fetched variant, not
                // just the selected ones, grouped by variant ID for the loop below.
                if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                    componentLookup = componentController.GetCachedActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
                else
                    componentLookup = componentController.GetActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);

                ILookup<int, ProductPart> productPartLookup;

                // Only parts that are preselected and have a positive default quantity are kept,
                // grouped by component, so optional or zero-quantity parts add nothing to the
                // price.
                if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                    productPartLookup = partController.GetCachedActiveProductParts(PortalId).Where(pp => pp.Selected == true && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);
                else
                    productPartLookup = partController.GetActiveProductParts(PortalId).Where(pp => pp.Selected == true && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);

                // Builds one row per product; products skipped here leave no row, so the rotator
                // can show fewer items than the list held.
                foreach (Product p in products)
                {
                    // Only display products that are both available for purchase and at least one variant is as well
                    if (!productController.IsAvailableForPurchase(p, null, this.UserInfo, Request.UserHostAddress, PortalId))
                        continue;

                    // Products with no purchasable variant in selectedVariants are skipped here as
                    // well.
                    ProductVariant selectedVariant = null;

                    if (!selectedVariants.TryGetValue(p.ProductID, out selectedVariant))
                        continue;

                    DataRow dtr = dt.NewRow();
                    dtr["ProductVariantID"] = selectedVariant.ProductVariantID;
                    // Name and image caption share the same localized product name.
                    dtr["ProductName"] = dtr["ImageText"] = ContentLocale.GetValue(p.Name);
                    // First thumbnail gallery found for this product, or null when it has none.
                    Gallery defaultGallery = defaultGalleries.Where(g => g.ProductID == p.ProductID).FirstOrDefault();
                    dtr["ImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (defaultGallery != null)
                    {
                        // With a repository folder of "Images/", portal 3 and media file "x.jpg",
                        // this gives "~/Images/3/x.jpg".
                        dtr["ImageUrl"] = String.Concat("~/", Configuration.GalleryRepositoryFolder, this.PortalId, '/', ContentLocale.GetValue(defaultGallery.MediaFile));
                        dtr["ImageAlternateText"] = ContentLocale.GetValue(defaultGallery.AlternateText);
                        dtr["ShowProductImage"] = true;
                    }
                    else
                        dtr["ShowProductImage"] = false;

                    List<string> navigateUrlKeys = new List<string>();
                    // The product key holds the product ID plus its localized URL name, or the
                    // localized name when no URL name is set, and is URL-encoded for the query
                    // string.
                    navigateUrlKeys.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));

                    if (this.category != null)
                        navigateUrlKeys.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(this.category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.category.UrlName)) ? ContentLocale.GetValue(this.category.Name) : ContentLocale.GetValue(this.category.UrlName))));

                    // A non-empty ProductDetailUrl must hold an integer tab ID, which is localized
                    // for the portal; otherwise the default detail tab from Page_Init is used.
                    // int.Parse throws on any other text.
                    dtr["ProductDetailUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), this.PortalId), "", navigateUrlKeys.ToArray());
                    // The image links to the same detail page as the name.
                    dtr["ImageNavigateUrl"] = dtr["ProductDetailUrl"];

                    var components = componentLookup[selectedVariant.ProductVariantID].ToList();

                    List<ProductPart> productParts = new List<ProductPart>();
                    // Collects the preselected parts of every component on the selected variant.
                    components.ForEach(c => productParts.AddRange(productPartLookup[c.ProductComponentID]));

                    // Attaches the collected parts to the variant; the Combined* values read
                    // further down belong to this combined variant.
                    selectedVariant.Combine(productParts);

                    // The variant is priced at its own default quantity.
                    CartController.Instance.CalculateProduct(selectedVariant, null, selectedVariant.DefaultQuantity, null, null, null, this.UserInfo, Request.UserHostAddress, this.PortalId);

                    productParts.ForEach(productPart =>
                    {
                        // Each part is priced at its quantity times the variant's default
                        // quantity; a part quantity of 2 with a default quantity of 3 is priced as
                        // 6.
                        CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * selectedVariant.DefaultQuantity, null, null, null, this.UserInfo, Request.UserHostAddress, this.PortalId);
                    });

                    // Update to calculated prices including variants and product options
                    if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                    {
                        // Tax is estimated only when prices are displayed tax-inclusive, first for
                        // the main product and variant.
                        taxClassController.EstimateProductTax(p, selectedVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Web);

                        // Distinct ensures a variant that appears more than once among the
                        // combined variants is estimated once.
                        selectedVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant =>
                            taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Web)
                        );
                    }

                    // Display ratings
                    if (Configuration.ProductReviewsActive == true && p.AllowProductReview == true)
                    {
                        dtr["ShowRating"] = true;
                        // Math.Round uses banker's rounding, so an average of 3.5 becomes 4 and
                        // 2.5 becomes 2; a product with no reviews shows 0.
                        dtr["AverageRating"] = reviews.Any(r => r.Key == p.ProductID) ? System.Math.Round(reviews.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
                    }
                    else
                    {
                        dtr["ShowRating"] = false;
                        dtr["AverageRating"] = 0;
                    }

                    // Display Promotion Prices if a Promotion is in effect
                    if (selectedVariant.CombinedPromotionPrice != null)
                    {
                        // A promotion makes Price the promotional amount (with tax when prices
                        // include tax) and turns on the list display next to it.
                        dtr["ShowPromotion"] = true;
                        dtr["PromotionText"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, selectedVariant.CombinedPromotionPrice.Value, selectedVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, selectedVariant.CombinedPromotionPrice.Value);
                        dtr["ShowList"] = true;
                        dtr["ShowRecurringPromotionPrice"] = true;
                        dtr["Price"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? selectedVariant.CombinedPromotionPriceWithTax.Value : selectedVariant.CombinedPromotionPrice.Value;
                    }
                    else
                    {
                        dtr["ShowPromotion"] = false;
                        dtr["PromotionText"] = "";
                        dtr["ShowList"] = false;
                        dtr["ShowRecurringPromotionPrice"] = false;
                        // Without a promotion, Price is the combined regular price, with or
                        // without tax according to the display mode.
                        dtr["Price"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? selectedVariant.CombinedPriceWithTax : selectedVariant.CombinedPrice;
                    }

                    // PriceText is always the regular combined price, so while a promotion runs it
                    // carries the price that the promotion replaces.
                    dtr["PriceText"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, selectedVariant.CombinedPrice, selectedVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, selectedVariant.CombinedPrice);

                    // An interval of 0 means the variant does not recur.
                    if (selectedVariant.RecurringInterval == 0)
                        dtr["RecurringListText"] = string.Empty;
                    else
                        dtr["RecurringListText"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), selectedVariant.RecurringInterval == 1 ? string.Empty : (object)selectedVariant.RecurringInterval, Localization.GetString(selectedVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));

                    dtr["RecurringList"] = dtr["RecurringListText"];
                    // Defaults for products that cannot be ordered here: quantity 1 and no limits
                    // shown.
                    dtr["QuantityValue"] = 1;
                    dtr["QuantityClass"] = true;
                    dtr["QuantityMin"] = "N/A";
                    dtr["QuantityMax"] = "N/A";

                    // Ordering controls appear only when internet orders are allowed, both product
                    // and variant dynamic form codes are of type ProductVariant, and the variant
                    // uses regular inventory units.
                    if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.ProductVariant && new Code(selectedVariant.DynamicFormCode).Type == CodeType.ProductVariant && selectedVariant.InventoryUnitType == Global.ProductInventoryUnitTypes.Regular)
                    {
                        dtr["ShowDetails"] = true;
                        dtr["ShowViewOptions"] = true;
                        dtr["ShowAddToCart"] = true;
                        dtr["QuantityVisible"] = true;
                        dtr["ShowProductComponents"] = true;
                        dtr["QuantityShow"] = true;

                        // The quantity value is a literal "{0}" in both URLs built below; it is
                        // added before the copies so both carry it.
                        navigateUrlKeys.Add(Global.QueryStringKeys.ProductVariantQuantity + "={0}");
                        // Copies keep the add-to-cart and view-options page actions out of each
                        // other's query keys.
                        List<string> navigateUrlKeysViewDetails = navigateUrlKeys.ToList();
                        navigateUrlKeysViewDetails.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCart);

                        // With in-place add to cart, the current raw URL is passed as the return
                        // address.
                        if (Configuration.ProductShowcaseAddToCartInPlace)
                            navigateUrlKeysViewDetails.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));

                        dtr["AddToCartPostBackUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), this.PortalId), "", navigateUrlKeysViewDetails.ToArray());

                        List<string> navigateUrlKeysViewInCart = navigateUrlKeys.ToList();
                        navigateUrlKeysViewInCart.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.ViewCart);

                        // This URL carries the ViewCart page action.
                        dtr["ViewOptionsUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), this.PortalId), "", navigateUrlKeysViewInCart.ToArray());

                        // A minimum order quantity becomes both the shown minimum and the starting
                        // quantity.
                        if (selectedVariant.MinOrderQuantity != null)
                        {
                            dtr["QuantityMin"] = selectedVariant.MinOrderQuantity.Value.ToString();
                            dtr["QuantityValue"] = selectedVariant.MinOrderQuantity.Value;
                        }

                        if (selectedVariant.MaxOrderQuantity != null)
                            dtr["QuantityMax"] = selectedVariant.MaxOrderQuantity.Value.ToString();

                        // QuantityClass is false only when minimum and maximum are equal, such as
                        // 5 and 5. A minimum with no maximum, or no minimum at all, leaves it
                        // true.
                        if (selectedVariant.MinOrderQuantity != null)
                        {
                            if (selectedVariant.MaxOrderQuantity == selectedVariant.MinOrderQuantity)
                                dtr["QuantityClass"] = false;
                            else
                                dtr["QuantityClass"] = true;
                        }
                        else
                            dtr["QuantityClass"] = true;

                        // A variant with its own inventory uses it directly. Otherwise, buildable
                        // units come from the tracked parts: each part yields its stock divided by
                        // its minimum order quantity (or 1), rounded down, and the smallest yield
                        // wins.
                        int? productInventory = selectedVariant.Inventory;

                        if (productInventory == null)
                            foreach (ProductPart pp in productParts)
                                if (pp.ProductVariant.Inventory != null && pp.ProductVariant.InventoryEmptyBehavior != 3)
                                {
                                    int unit = pp.MinOrderQuantity == null ? 1 : pp.MinOrderQuantity.Value;
                                    // A part with 10 in stock and a minimum of 3 yields 3 units;
                                    // with a second part holding 7 and no minimum, the product can
                                    // supply 3.
                                    int subInventory = (int)System.Math.Floor((double)pp.ProductVariant.Inventory.Value / unit);

                                    if (productInventory != null)
                                    {
                                        if (subInventory < productInventory)
                                            productInventory = subInventory;
                                    }
                                    else
                                        productInventory = subInventory;
                                }

                        int defaultQuantity = selectedVariant.DefaultQuantity;

                        // A null inventory means nothing is tracked, so ordering is not limited.
                        if (productInventory == null)
                        {
                            dtr["ShowAddToCart"] = true;
                            dtr["QuantityVisible"] = true;
                        }
                        else if (productInventory != null && productInventory >= defaultQuantity)
                        {
                            dtr["ShowAddToCart"] = true;
                            dtr["QuantityVisible"] = true;
                            // The inventory count replaces any MaxOrderQuantity shown, so the
                            // quantity box cannot exceed stock.
                            dtr["QuantityMax"] = productInventory.Value.ToString();
                        }
                        else
                        {
                            // Stock below the default quantity hides ordering; for example, 3
                            // units against a default quantity of 5.
                            dtr["ShowAddToCart"] = false;
                            dtr["QuantityVisible"] = false;
                        }

                        // Purchase availability of the variant is checked again, and it hides the
                        // controls whatever the inventory says.
                        if (!variantController.IsAvailableForPurchase(selectedVariant, null, this.UserInfo, Request.UserHostAddress, PortalId))
                        {
                            dtr["ShowAddToCart"] = false;
                            dtr["QuantityVisible"] = false;
                        }
                    }
                    else
                    {
                        // Products that cannot be ordered from the showcase show only their name,
                        // image, price and rating fields.
                        dtr["ShowDetails"] = false;
                        dtr["ShowViewOptions"] = false;
                        dtr["ShowAddToCart"] = false;
                        dtr["QuantityVisible"] = false;
                        dtr["ShowProductComponents"] = false;
                        dtr["QuantityShow"] = false;
                    }

                    // Rows are added in product order, and the rotator shows them in that order.
                    dt.Rows.Add(dtr);
                }

                // Binding raises ProductShowcaseDnnRotator_ItemDataBound for each item, which
                // completes the button scripts.
                ProductShowcaseDnnRotator.DataSource = dt;
                ProductShowcaseDnnRotator.DataBind();
            }
        }

        /// <summary>
        /// Placeholder in the buttons' OnClientClicking script that marks where the quantity box
        /// reference goes.
        /// </summary>
        private const string QuantityToken = "__Quantity__";

        /// <summary>
        /// Looks up both buttons and the quantity box inside the bound item. When the box exists,
        /// it replaces the token in both buttons' click scripts with a $find call for that item's
        /// box, so each button reads its own quantity. When the box is missing, it strips the token
        /// out. Both buttons must exist in every item and must have a click script, since Replace
        /// is called on each.
        /// </summary>
        protected void ProductShowcaseDnnRotator_ItemDataBound(object sender, RadRotatorEventArgs e)
        {
            DnnRadButton dnnRadButton = e.Item.FindControl("ProductShowcaseDnnRadButtonAddToCart") as DnnRadButton;
            DnnRadButton showViewOptionsDnnRadButton = e.Item.FindControl("ProductShowcaseDnnRadButtonViewOptions") as DnnRadButton;
            DnnNumericTextBox dnnNumericTextBox = e.Item.FindControl("ProductShowcaseDnnNumericTextBoxQuantity") as DnnNumericTextBox;

            if (dnnNumericTextBox != null)
            {
                // The client ID is unique to this item, so items never read one another's quantity
                // box.
                dnnRadButton.OnClientClicking = dnnRadButton.OnClientClicking.Replace(QuantityToken, "$find('" + dnnNumericTextBox.ClientID + "')");
                showViewOptionsDnnRadButton.OnClientClicking = showViewOptionsDnnRadButton.OnClientClicking.Replace(QuantityToken, "$find('" + dnnNumericTextBox.ClientID + "')");
            }
            else
            {
                // With no quantity box, the token becomes an empty string, so the scripts receive
                // no box reference.
                dnnRadButton.OnClientClicking = dnnRadButton.OnClientClicking.Replace(QuantityToken, "");
                showViewOptionsDnnRadButton.OnClientClicking = showViewOptionsDnnRadButton.OnClientClicking.Replace(QuantityToken, "");
            }
        }
    }
}
