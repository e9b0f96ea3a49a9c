/*
 * Builds the product showcase (rotator) for a storefront module page. On the first request,
 * Page_Load picks products by a showcase mode and resolves each display setting, starting from the
 * store Configuration and replacing it with the parent module's Settings entry when one exists. It
 * then loads galleries, ratings, variants, components and parts in bulk and prices each product's
 * default variant. It writes one DataTable row per purchasable product and binds the table to the
 * repeater. Page_Init must run first so productDetailTabID is ready for the links, and
 * ProductShowcaseRepeater_ItemDataBound later fills in the quantity placeholder that the buttons'
 * click scripts carry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Localization;
using Fenrotor.Dnn;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard5
{
    /// <summary>
    /// Page_Load casts Parent.Parent to StorefrontPortalModuleBase to read its module Settings, so
    /// this control must sit exactly two levels below such a module.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
        #region Constants

        /// <summary>
        /// Placeholder for the quantity value. Page_Load writes it into the cart and buy-now query
        /// strings. ProductShowcaseRepeater_ItemDataBound replaces it in the buttons'
        /// OnClientClick, either with a script expression that reads the quantity box or with an
        /// empty string.
        /// </summary>
        private const string QuantityToken = "__Quantity__";

        #endregion

        #region Variables

        /// <summary>
        /// These properties are stored in ViewState, so values set on the first request are still
        /// there on postbacks, when Page_Load stops early. When nothing has been stored, the
        /// getters fall back to the enum default, Unit.Empty, 2000, 500, true and 6.
        /// </summary>
        public ProductShowcaseScrollDirectionType ProductShowcaseScrollDirection { get { return (ProductShowcaseScrollDirectionType)(ViewState["ProductShowcaseScrollDirection"] ?? default(ProductShowcaseScrollDirectionType)); } set { ViewState["ProductShowcaseScrollDirection"] = value; } }
        public ProductShowcaseDisplayEffectType ProductShowcaseDisplayEffect { get { return (ProductShowcaseDisplayEffectType)(ViewState["ProductShowcaseDisplayEffect"] ?? default(ProductShowcaseDisplayEffectType)); } set { ViewState["ProductShowcaseDisplayEffect"] = value; } }
        public Unit ProductShowcaseWidth { get { return (Unit)(ViewState["ProductShowcaseWidth"] ?? Unit.Empty); } set { ViewState["ProductShowcaseWidth"] = value; } }
        public Unit ProductShowcaseHeight { get { return (Unit)(ViewState["ProductShowcaseHeight"] ?? Unit.Empty); } set { ViewState["ProductShowcaseHeight"] = value; } }
        /// <summary>
        /// The frame and scroll durations are plain integers. Page_Load copies them from
        /// Configuration or from the module settings without any range check.
        /// </summary>
        public int ProductShowcaseFrameDuration { get { return (int)(ViewState["ProductShowcaseFrameDuration"] ?? 2000); } set { ViewState["ProductShowcaseFrameDuration"] = value; } }
        public int ProductShowcaseScrollDuration { get { return (int)(ViewState["ProductShowcaseScrollDuration"] ?? 500); } set { ViewState["ProductShowcaseScrollDuration"] = value; } }
        public bool ProductShowcaseWrapFrames { get { return (bool)(ViewState["ProductShowcaseWrapFrames"] ?? true); } set { ViewState["ProductShowcaseWrapFrames"] = value; } }
        /// <summary>
        /// Fallback of 6 visible items applies only until Page_Load stores the configured value.
        /// </summary>
        public int ProductShowcaseVisibleMaxItems { get { return (int)(ViewState["ProductShowcaseVisibleMaxItems"] ?? 6); } set { ViewState["ProductShowcaseVisibleMaxItems"] = value; } }
        /// <summary>
        /// When not null, each product link also gets a CategoryID query item built from this
        /// category's ID and URL name.
        /// </summary>
        global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;
        /// <summary>
        /// Tab used for product links when a product has no ProductDetailUrl of its own. It is set
        /// in Page_Init, which runs before Page_Load builds the links.
        /// </summary>
        int productDetailTabID;

        protected Panel ProductShowcaseRotatorPanel;
        protected Repeater ProductShowcaseRepeater;

        #endregion

        #region Events

        private void Page_Init(object sender, EventArgs e)
        {
            ModuleController mc = new ModuleController();
            // Looks up the localized tab that hosts the default ProductDetail module for this
            // portal.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            // Points resource lookups at this control's file name, taken from
            // AppRelativeVirtualPath. Without an ID the file name is appended. With an ID, every
            // occurrence of the ID in the path is replaced by the file name.
            LocalResourceFile = (ID == null) ? LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // The script is registered before the postback check, so it is included on every
            // request.
            ClientResourceManager.RegisterScript(Page, ResolveUrl("Display.js"));
            // Product selection, setting resolution and binding run only on the first request.
            if (IsPostBack)
                return;
            List<Product> products = new List<Product>();
            ProductController pc = new ProductController();
            GalleryController gc = new GalleryController();
            CategoryController cc = new CategoryController();
            ProductCategoryController pcc = new ProductCategoryController();
            // Enum.ToObject accepts any integer. A value that matches none of the mode branches
            // below leaves products empty, so the repeater binds zero rows.
            ProductShowcaseModeType mode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), Configuration.ProductShowcaseShowcaseMode);
            StorefrontPortalModuleBase moduleParent = (StorefrontPortalModuleBase)Parent.Parent;

            // A module-level value replaces the store-wide mode. It must be a numeric string,
            // because int.Parse throws otherwise.
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode] != null)
                mode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode]));

            // maxItems caps only the promoted, latest, oldest and random modes. The category and
            // product-list modes are not capped.
            int maxItems = Configuration.ProductShowcaseMaxItems;
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems] != null)
                maxItems = int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems]);

            // Category mode gathers the products of each listed category that are currently within
            // their start/stop window and published.
            if (mode == ProductShowcaseModeType.StandardCategory)
            {
                // IDs are '|'-separated, so "3|7" becomes [3, 7]. Each segment must parse as an
                // integer.
                List<int> customCategoryIDs = new List<int>();
                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomCategoryIDList))
                {
                    foreach (string str in Configuration.ProductShowcaseCustomCategoryIDList.Split('|'))
                        customCategoryIDs.Add(int.Parse(str));
                }
                var settings = moduleParent.Settings;
                if (settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList] != null)
                {
                    // A module list replaces the configured list entirely rather than adding to
                    // it.
                    customCategoryIDs.Clear();
                    foreach (string str in ((string)settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList]).Split('|'))
                        customCategoryIDs.Add(int.Parse(str));
                }
                // Categories are visited in cached sort order and their products are appended one
                // category at a time. A product found in two listed categories is added twice. The
                // start/stop test uses UtcNow, and a null date on either side means no limit on
                // that side.
                foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category ct in cc.GetCachedPublicSortedCategories(PortalId).Where(c => customCategoryIDs.Contains(c.CategoryID)))
                    products.AddRange(pcc.GetProductsByCategory(ct.CategoryID).Where(p => (p.StartDate == null || p.StartDate <= DateTime.UtcNow) && (p.StopDate == null || p.StopDate >= DateTime.UtcNow) && p.Published == true));
            }
            else if (mode == ProductShowcaseModeType.StandardProduct)
            {
                // Product-list mode uses the same '|' format and the same rule that a module list
                // replaces the configured one.
                List<int> customProductIDs = new List<int>();
                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomProductIDList))
                {
                    foreach (string str in Configuration.ProductShowcaseCustomProductIDList.Split('|'))
                        customProductIDs.Add(int.Parse(str));
                }
                var settings = moduleParent.Settings;
                if (settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList] != null)
                {
                    customProductIDs.Clear();
                    foreach (string str in ((string)settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList]).Split('|'))
                        customProductIDs.Add(int.Parse(str));
                }
                // Results follow DisplayOrder, not the order of the ID list, and are not capped by
                // maxItems.
                products = pc.GetActivePublishedProducts(PortalId).Where(p => customProductIDs.Contains(p.ProductID)).OrderBy(p => p.DisplayOrder).ToList();
            }
            else if (mode == ProductShowcaseModeType.PromotedProduct)
            {
                // Featured products by DisplayOrder, cut to maxItems.
                products = pc.GetActivePublishedProducts(PortalId).Where(p => p.Featured == true).OrderBy(p => p.DisplayOrder).Take(maxItems).ToList();
            }
            else if (mode == ProductShowcaseModeType.LastestProduct)
            {
                // Newest CreateDate first, cut to maxItems.
                products = pc.GetActivePublishedProducts(PortalId).OrderByDescending(p => p.CreateDate).Take(maxItems).ToList();
            }
            else if (mode == ProductShowcaseModeType.OldestProduct)
            {
                // Oldest CreateDate first, cut to maxItems.
                products = pc.GetActivePublishedProducts(PortalId).OrderBy(p => p.CreateDate).Take(maxItems).ToList();
            }
            else if (mode == ProductShowcaseModeType.RandomProduct)
            {
                // One seed per request.
                var seed = new Random().Next();
                // XOR with the seed reorders IDs in a way that changes with each request. For
                // example, with seed 5, IDs 1, 2 and 3 map to keys 4, 7 and 6, giving the order 1,
                // 3, 2.
                products = pc.GetActivePublishedProducts(PortalId).OrderBy(p => p.ProductID ^ seed).Take(maxItems).ToList();
            }
            // Same pattern as the mode: start from Configuration, then override from the module
            // setting.
            ProductShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), Configuration.ProductShowcaseDisplayEffect);
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect] != null)
                ProductShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect]));

            var scrollDir = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), Configuration.ProductShowcaseScrollDirection);
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection] != null)
                scrollDir = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection]));
            // The direction is stored in ViewState so it survives postbacks. The local copy drives
            // the CSS choice just below.
            ProductShowcaseScrollDirection = scrollDir;
            // A showcase that does not rotate gets the frames class appended. Any other direction
            // strips the class, but only in the " name" form with a leading space.
            if (scrollDir == ProductShowcaseScrollDirectionType.NoRotating)
                ProductShowcaseRotatorPanel.CssClass += " fenrotor-module-display-productshowcase-frames";
            else
                ProductShowcaseRotatorPanel.CssClass = ProductShowcaseRotatorPanel.CssClass.Replace(" fenrotor-module-display-productshowcase-frames", "");

            ProductShowcaseScrollDuration = Configuration.ProductShowcaseScrollDuration;
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration] != null)
                ProductShowcaseScrollDuration = int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration]);

            ProductShowcaseFrameDuration = Configuration.ProductShowcaseFrameDuration;
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration] != null)
                ProductShowcaseFrameDuration = int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration]);

            ProductShowcaseVisibleMaxItems = Configuration.ProductShowcaseVisibleMaxItems;
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseVisibleMaxItems] != null)
                ProductShowcaseVisibleMaxItems = int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseVisibleMaxItems]);

            ProductShowcaseWrapFrames = Configuration.ProductShowcaseWrapFrames;
            // The module stores the wrap flag as an integer string. Any nonzero value such as "1"
            // becomes true, and "0" becomes false.
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames] != null)
                ProductShowcaseWrapFrames = System.Convert.ToBoolean(int.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames]));

            // The configured size is used only when non-empty, so otherwise it stays Unit.Empty.
            // Unit.Parse takes strings like "300px" or "50%", and a bare number such as "300" is
            // read as pixels.
            if (!string.IsNullOrEmpty(Configuration.ProductShowcaseWidth))
                ProductShowcaseWidth = Unit.Parse(Configuration.ProductShowcaseWidth);
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth] != null)
                ProductShowcaseWidth = Unit.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth]);

            if (!string.IsNullOrEmpty(Configuration.ProductShowcaseHeight))
                ProductShowcaseHeight = Unit.Parse(Configuration.ProductShowcaseHeight);
            if (moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight] != null)
                ProductShowcaseHeight = Unit.Parse((string)moduleParent.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight]);
#region View Product Data View - Start

            // Row schema for the repeater. Columns added without a type hold strings.
            DataTable dtViewProductDataView = new DataTable();
            dtViewProductDataView.Columns.Add("ProductVariantID", typeof(int));
            dtViewProductDataView.Columns.Add("ProductName");
            dtViewProductDataView.Columns.Add("Price", typeof(decimal));
            dtViewProductDataView.Columns.Add("ProductName1");
            dtViewProductDataView.Columns.Add("ProductDetailsPage");
            dtViewProductDataView.Columns.Add("GalleryImage");
            dtViewProductDataView.Columns.Add("GalleryImageAlt");
            dtViewProductDataView.Columns.Add("HasGalleryMedia", typeof(bool));
            dtViewProductDataView.Columns.Add("ThumbnailSize", typeof(Unit));
            dtViewProductDataView.Columns.Add("ProductDetailImageUrl");
            dtViewProductDataView.Columns.Add("ReviewScore", typeof(decimal));
            dtViewProductDataView.Columns.Add("HasReview", typeof(bool));
            dtViewProductDataView.Columns.Add("HasPromotion", typeof(bool));
            dtViewProductDataView.Columns.Add("PromotionPrice");
            dtViewProductDataView.Columns.Add("PromotionImage");
            dtViewProductDataView.Columns.Add("TrialPeriodPrice");
            dtViewProductDataView.Columns.Add("HasPromotionImage", typeof(bool));
            dtViewProductDataView.Columns.Add("FormattedPrice");
            dtViewProductDataView.Columns.Add("FormattedRecurringInterval");
            dtViewProductDataView.Columns.Add("ProductDescription");
            dtViewProductDataView.Columns.Add("CanBuyNow", typeof(bool));
            dtViewProductDataView.Columns.Add("IsAvailableForPurchase", typeof(bool));
            dtViewProductDataView.Columns.Add("LimitedQuantity");
            dtViewProductDataView.Columns.Add("MaxQuantityLimit");
            dtViewProductDataView.Columns.Add("IsTrialPeriod", typeof(bool));
            dtViewProductDataView.Columns.Add("ProductVariantDescription");
            dtViewProductDataView.Columns.Add("IsLimitedQuantity", typeof(bool));
            dtViewProductDataView.Columns.Add("Qty", typeof(double));
            dtViewProductDataView.Columns.Add("BasePrice", typeof(bool));
            dtViewProductDataView.Columns.Add("HasInventory", typeof(bool));
            dtViewProductDataView.Columns.Add("HasPromotedVariantPrompt", typeof(bool));
            dtViewProductDataView.Columns.Add("HasPriceAdjustment", typeof(bool));
            dtViewProductDataView.Columns.Add("MinOrderQuantity");
            dtViewProductDataView.Columns.Add("MaxOrderQuantity");
            dtViewProductDataView.Columns.Add("HasSeeDetails", typeof(bool));
            dtViewProductDataView.Columns.Add("AllowProductCompare", typeof(bool));
            dtViewProductDataView.Columns.Add("IsSetUpFee", typeof(bool));
            dtViewProductDataView.Columns.Add("ProductStockList");
            dtViewProductDataView.Columns.Add("AddToCartUrl");
            dtViewProductDataView.Columns.Add("BuyNowUrl");
            #endregion
            SalesPromotionController spc = new SalesPromotionController();
            ProductVariantController pvc = new ProductVariantController();
            ProductComponentController prc = new ProductComponentController();
            ProductPartController ppc = new ProductPartController();
            TaxClassController taxClassController = new TaxClassController();
            // Galleries, ratings and variants are fetched once for all selected product IDs
            // instead of once per product.
            List<Gallery> galleries = gc.GetDefaultGalleriesByProducts(products.Select(c => c.ProductID).ToList(), GalleryFormatType.Products);
            // Average ratings are keyed by product ID and read when the ReviewScore column is
            // filled.
            var productRatings = new ProductReviewController().GetProductAverageOverallRatings(products.Select(c => c.ProductID).ToList());
            // Default country used for every tax estimate below.
            String defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;
            // Variants come from the cache unless the host performance setting is NoCaching.
            // Grouping them by ProductID lets a product with no variants get an empty sequence
            // instead of an error.
            var variants = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching ? pvc.GetCachedActivePublishedProductVariants(products.Select(c => c.ProductID).ToList(),
                                                                                                                                 PortalId).ToLookup(pv => pv.ProductID) :
                                                                                      pvc.GetActivePublishedProductVariants(products.Select(c => c.ProductID).ToList()).ToLookup(pv => pv.ProductID);
            // Maps each product to its first variant, in lookup order, that passes
            // IsAvailableForPurchase for this user and address. Products with no such variant get
            // no entry and no row.
            Dictionary<int, ProductVariant> defaultVariant = new Dictionary<int, ProductVariant>();
            foreach (Product p in products)
            {
                foreach (ProductVariant pv in variants[p.ProductID])
                {
                    if (pvc.IsAvailableForPurchase(pv, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        defaultVariant[p.ProductID] = pv;
                        break;
                    }
                }
            }
            // Active components of any loaded variant, grouped by variant ID. As with variants,
            // the cached source is used unless caching is off.
            var productComponents = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
                                          ? prc.GetCachedActiveProductComponents(PortalId).Where(
                                              c => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(c.ProductVariantID)).
                                                ToLookup(c => c.ProductVariantID)
                                          : prc.GetActiveProductComponents(PortalId).Where(
                                              c => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(c.ProductVariantID)).
                                                ToLookup(c => c.ProductVariantID);
            // Only parts that are selected and have a positive default quantity, grouped by
            // component ID, take part in pricing and stock.
            var ppLookup = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching ? ppc.GetCachedActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID) : ppc.GetActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);

            foreach (Product p in products)
            {
                // A row needs both the product and one of its variants to be available for
                // purchase.
                if (pc.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId))
                {
                    ProductVariant variant = null;
                    if (defaultVariant.TryGetValue(p.ProductID, out variant))
                    {
                        DataRow dr = dtViewProductDataView.NewRow();
                        dr["ProductVariantID"] = variant.ProductVariantID;
                        // Both name columns hold the same localized product name.
                        dr["ProductName"] = ContentLocale.GetValue(p.Name);
                        dr["ProductName1"] = ContentLocale.GetValue(p.Name);
                        Gallery gallery = galleries.Where(g => g.ProductID == p.ProductID).FirstOrDefault();
                        // Every row gets the configured thumbnail width in pixels, whether or not
                        // it has a gallery image.
                        dr["ThumbnailSize"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                        if (gallery != null)
                        {
                            // The image path is the portal home directory, then the portal ID,
                            // then the storefront and gallery folder suffixes, then the localized
                            // media file name.
                            dr["GalleryImage"] = PortalSettings.HomeDirectory + PortalId +
                                                      Global.StorefrontDataFolderPathSuffix +
                                                      Global.GalleryFolderPathSuffix + ContentLocale.GetValue(gallery.MediaFile);
                            dr["GalleryImageAlt"] = ContentLocale.GetValue(gallery.AlternateText);
                            dr["HasGalleryMedia"] = true;
                        }
                        else
                            dr["HasGalleryMedia"] = false;

                        List<string> queryStringItems = new List<string>();
                        // The product query value is built from the ID plus the localized UrlName,
                        // falling back to the localized Name when UrlName is empty, and is then
                        // URL-encoded.
                        queryStringItems.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));
                        if (category != null)
                            queryStringItems.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
                        // ProductDetailUrl holds a tab ID as text, which is parsed and localized.
                        // When it is empty, the default product detail tab is used. The same
                        // choice is repeated for every link built in this method.
                        dr["ProductDetailsPage"] = Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID :
                                                                               Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", queryStringItems.ToArray());
                        // Holds an HTML fragment that opens a link to the product's #Availability
                        // anchor and an inner span. The text and the closing tags are not added
                        // here.
                        dr["ProductStockList"] = "<a href=\"" + Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID :
                                                                                               Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", queryStringItems.ToArray()) +
                                                      "#Availability\" class=\"stockLink\"><span>";
                        dr["ProductDetailImageUrl"] = dr["ProductDetailsPage"];
                        // Determine effective price based on product components
                        List<ProductPart> productParts = new List<ProductPart>();

                        // Collects the parts of every component of the default variant into one
                        // flat list.
                        productComponents[variant.ProductVariantID].ToList().ForEach(productComponent => productParts.AddRange(ppLookup[productComponent.ProductComponentID]));

                        // The parts are combined into the variant before any price is calculated.
                        // The Combined* price fields and CombinedProductVariants read later come
                        // from this variant.
                        variant.Combine(productParts);

                        // The variant is priced at its own DefaultQuantity.
                        CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);

                        // Each part is priced at its quantity times the variant's default
                        // quantity. For example, a part quantity of 2 with a default quantity of 3
                        // prices 6 units.
                        productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

                        // Estimate Tax
                        if (Configuration.GeneralPriceDisplayMode == System.Convert.ToInt32(PriceDisplayModeType.ExclusiveTax))
                        {
                            // Tax is estimated only in exclusive-tax display mode. It covers the
                            // main variant and each distinct combined variant, using the default
                            // country.
                            taxClassController.EstimateProductTax(p, variant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web);
                            variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web));
                        }

                        // Populate Columns
                        if (Configuration.ProductReviewsActive && p.AllowProductReview)
                        {
                            dr["HasReview"] = true;
                            // A product with no rating entry scores 0. Math.Round uses banker's
                            // rounding, so 3.5 becomes 4 and 2.5 becomes 2.
                            dr["ReviewScore"] = productRatings.ContainsKey(p.ProductID) ? System.Math.Round(productRatings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
                        }
                        else
                        {
                            dr["HasReview"] = false;
                            dr["ReviewScore"] = 0;
                        }
                        // A promotion sets Price to the promotional amount, including tax in
                        // exclusive-tax mode. FormattedPrice below still shows the regular
                        // combined price.
                        if (variant.CombinedPromotionPrice != null)
                        {
                            dr["HasPromotion"] = true;
                            // In exclusive-tax mode FormatCurrency gets both the net and the
                            // tax-inclusive amount. Otherwise it gets the net amount only.
                            dr["PromotionPrice"] = Configuration.GeneralPriceDisplayMode == System.Convert.ToInt32(PriceDisplayModeType.ExclusiveTax) ? CurrencyController.Instance.FormatCurrency(PortalId, (decimal?)variant.CombinedPromotionPrice.Value, (decimal?)variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, (decimal?)variant.CombinedPromotionPrice.Value);
                            dr["HasPromotionImage"] = true;
                            dr["PromotionImage"] = "Images/ProductPromotion.gif";
                            dr["Price"] = Configuration.GeneralPriceDisplayMode == System.Convert.ToInt32(PriceDisplayModeType.ExclusiveTax) ? variant.CombinedPromotionPriceWithTax.Value : variant.CombinedPromotionPrice.Value;
                        }
                        else
                        {
                            dr["HasPromotion"] = false;
                            dr["PromotionPrice"] = "";
                            dr["HasPromotionImage"] = false;
                            dr["PromotionImage"] = "";
                            // Without a promotion, Price is the combined price, including tax in
                            // exclusive-tax mode.
                            dr["Price"] = Configuration.GeneralPriceDisplayMode == System.Convert.ToInt32(PriceDisplayModeType.ExclusiveTax) ? variant.CombinedPriceWithTax : variant.CombinedPrice;
                        }
                        dr["FormattedPrice"] = Configuration.GeneralPriceDisplayMode == System.Convert.ToInt32(PriceDisplayModeType.ExclusiveTax) ? CurrencyController.Instance.FormatCurrency(PortalId, (decimal?)variant.CombinedPrice, (decimal?)variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, (decimal?)variant.CombinedPrice);
                        // An interval of 0 means no recurrence, so the text is left empty. An
                        // interval of 1 passes an empty string, so only the localized interval
                        // type name fills the format. An interval of 3 passes the number 3.
                        if (variant.RecurringInterval == 0)
                            dr["FormattedRecurringInterval"] = "";
                        else
                            dr["FormattedRecurringInterval"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : (object)variant.RecurringInterval, Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                        // The trial column simply repeats the recurring-interval text.
                        dr["TrialPeriodPrice"] = dr["FormattedRecurringInterval"];
                        // Defaults used when the product cannot be ordered directly. The
                        // direct-order branch overrides them.
                        dr["Qty"] = 1;
                        dr["HasInventory"] = true;
                        dr["MinOrderQuantity"] = "Images/ProdImage.gif";
                        dr["MaxOrderQuantity"] = "";

                        // Direct ordering from the showcase requires internet ordering to be
                        // allowed, no dynamic form code on either the product or the variant, and
                        // the regular inventory unit type.
                        if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.None && new Code(variant.DynamicFormCode).Type == CodeType.None && variant.InventoryUnitType == Global.ProductInventoryUnitTypes.Regular)
                        {
                            dr["IsLimitedQuantity"] = true;
                            dr["BasePrice"] = true;
                            dr["HasSeeDetails"] = false;
                            dr["CanBuyNow"] = true;
                            dr["IsAvailableForPurchase"] = true;
                            dr["HasPromotedVariantPrompt"] = true;
                            dr["HasPriceAdjustment"] = true;
                            // The quantity placeholder goes into the shared query items, so both
                            // the cart URL and the buy-now URL built from copies of the list carry
                            // it.
                            queryStringItems.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + QuantityToken);
                            List<string> addToCartQueryStringItems = queryStringItems.ToList();
                            addToCartQueryStringItems.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddItem);
                            if (Configuration.ProductShowcaseAddToCartInPlace)
                                addToCartQueryStringItems.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
                            dr["AddToCartUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID :
                                                                                   Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", addToCartQueryStringItems.ToArray()) + "#fenrotor-product-action-data";
                            List<string> buyNowQueryStringItems = queryStringItems.ToList();
                            buyNowQueryStringItems.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.BuyNow);
                            dr["BuyNowUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID :
                                                                                    Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", buyNowQueryStringItems.ToArray()) + "#fenrotor-product-action-data";
                            // A minimum order quantity also becomes the starting quantity.
                            if (variant.MinOrderQuantity != null)
                            {
                                dr["MinOrderQuantity"] = variant.MinOrderQuantity.ToString();
                                dr["Qty"] = variant.MinOrderQuantity;
                            }
                            if (variant.MaxOrderQuantity != null)
                                dr["MaxOrderQuantity"] = variant.MaxOrderQuantity.ToString();
                            // BasePrice is false only when the minimum and maximum are both set
                            // and equal. For example, min 5 and max 5 give false, min 1 and max 10
                            // give true, and neither set gives true.
                            if (variant.MinOrderQuantity != null || variant.MaxOrderQuantity != null)
                            {
                                if (variant.MaxOrderQuantity == variant.MinOrderQuantity && (variant.MaxOrderQuantity != null && variant.MinOrderQuantity != null))
                                    dr["BasePrice"] = false;
                                else
                                    dr["BasePrice"] = true;
                            }
                            else
                                dr["BasePrice"] = true;

                            // When the variant tracks no inventory of its own, stock is taken from
                            // its parts. Only parts whose variant has inventory and an
                            // inventory-empty behavior other than NoControl count.
                            int? inventory = variant.Inventory;
                            if (inventory == null)
                            {
                                foreach (ProductPart productPart in productParts)
                                {
                                    if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != InventoryEmptyBehaviorType.NoControl)
                                    {
                                        int minQuantity = productPart.MinOrderQuantity != null ? productPart.MinOrderQuantity.Value : 1;
                                        // Each part can limit stock to its inventory divided by
                                        // its minimum order quantity, rounded down. For example,
                                        // inventory 25 with a minimum of 4 gives System.Math.Floor(6.25)
                                        // = 6. A part with no minimum counts as 1 per unit.
                                        int quantity = (int)System.Math.Floor(productPart.ProductVariant.Inventory.Value / System.Convert.ToDecimal(minQuantity));
                                        // The smallest per-part figure wins. For example, parts
                                        // allowing 6 and 4 give 4.
                                        if (inventory != null)
                                        {
                                            if (quantity < inventory)
                                                inventory = quantity;
                                        }
                                        else
                                            inventory = quantity;
                                    }
                                }
                            }

                            int defaultQuantity = variant.DefaultQuantity;

                            // Null inventory means no stock limit, so buying stays open.
                            if (inventory == null)
                            {
                                dr["CanBuyNow"] = true;
                                dr["IsAvailableForPurchase"] = true;
                            }
                            else if (inventory != null && inventory >= defaultQuantity)
                            {
                                dr["CanBuyNow"] = true;
                                dr["IsAvailableForPurchase"] = true;
                                dr["MaxOrderQuantity"] = inventory.Value.ToString();
                            }
                            else
                            {
                                dr["CanBuyNow"] = false;
                                dr["IsAvailableForPurchase"] = false;
                            }

                            // The variant availability check is applied last, so it can close
                            // buying even when stock allows it.
                            if (!pvc.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
                            {
                                dr["CanBuyNow"] = false;
                                dr["IsAvailableForPurchase"] = false;
                            }
                        }
                        else
                        {
                            // Products that cannot be ordered directly get no quantity,
                            // price-adjustment or buy controls.
                            dr["IsLimitedQuantity"] = false;
                            dr["BasePrice"] = false;
                            dr["CanBuyNow"] = false;
                            dr["IsAvailableForPurchase"] = false;
                            dr["HasPromotedVariantPrompt"] = false;
                            dr["HasPriceAdjustment"] = false;
                        }
                        // Price details are hidden when either the product or the showcase setting
                        // turns prices off.
                        if (!p.ShowPrice || !Configuration.ProductShowcasePriceShow)
                        {
                            dr["FormattedPrice"] = "";
                            dr["HasPromotion"] = false;
                            dr["PromotionPrice"] = "";
                            // The chained assignment clears both the promotion image and the
                            // recurring-interval text.
                            dr["PromotionImage"] = dr["FormattedRecurringInterval"] = "";
                            dr["TrialPeriodPrice"] = "";
                        }
                        // Quantity-related controls are hidden when either the product or the
                        // showcase setting turns quantity off.
                        if (!p.ShowQuantity || !Configuration.ProductShowcaseQuantityShow)
                        {
                            dr["IsLimitedQuantity"] = false;
                            dr["BasePrice"] = false;
                            dr["HasPromotedVariantPrompt"] = false;
                            dr["HasPriceAdjustment"] = false;
                        }
                        // Each button flag combines the computed availability with the product's
                        // own switch and the showcase switch.
                        dr["HasSeeDetails"] = p.ShowSeeDetails && Configuration.ProductShowcaseSeeDetailsShow;
                        dr["CanBuyNow"] = (bool)dr["CanBuyNow"] && p.ShowAddToCart && Configuration.ProductShowcaseAddToCartShow;
                        dr["IsAvailableForPurchase"] = (bool)dr["IsAvailableForPurchase"] && p.ShowBuyNow && Configuration.ProductShowcaseBuyNowShow;
                        dtViewProductDataView.Rows.Add(dr);
                    }
                }
            }
            // Products skipped above add no row, so an empty selection binds an empty table.
            ProductShowcaseRepeater.DataSource = dtViewProductDataView;
            ProductShowcaseRepeater.DataBind();
        }

        /// <summary>
        /// Runs for each repeater item and resolves the quantity placeholder in the two buttons'
        /// client-click scripts.
        /// </summary>
        protected void ProductShowcaseRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            LinkButton btnAddToCart = (LinkButton)e.Item.FindControl("btnAddToCart");
            LinkButton btnBuyNow = (LinkButton)e.Item.FindControl("btnBuyNow");
            DotNetNuke.Web.UI.WebControls.DnnNumericTextBox tbQuantity = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("tbQuantity");
            if (tbQuantity != null)
            {
                // The placeholder sits inside a double-quoted script string. Replacing it with
                // "+document.getElementById("id").value+" closes the string, adds the box's
                // current value at click time, and reopens the string. For example,
                // Quantity=__Quantity__ becomes Quantity="+document.getElementById("x").value+".
                btnAddToCart.OnClientClick = btnAddToCart.OnClientClick.Replace(QuantityToken, "\"+document.getElementById(\"" + tbQuantity.ClientID + "\").value+\"");
                btnBuyNow.OnClientClick = btnBuyNow.OnClientClick.Replace(QuantityToken, "\"+document.getElementById(\"" + tbQuantity.ClientID + "\").value+\"");
            }
            else
            {
                // Without a quantity box, the placeholder is removed, leaving the quantity value
                // empty.
                btnAddToCart.OnClientClick = btnAddToCart.OnClientClick.Replace(QuantityToken, "");
                btnBuyNow.OnClientClick = btnBuyNow.OnClientClick.Replace(QuantityToken, "");
            }
        }
        #endregion
    }
}
