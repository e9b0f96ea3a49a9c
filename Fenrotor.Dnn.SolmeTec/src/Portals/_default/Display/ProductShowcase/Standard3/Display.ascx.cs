/*
 * Builds a rotating product showcase for a storefront page: it picks products, turns each one into
 * a row of display values, and binds those rows to a rotator control. Page_Init resolves the
 * product detail tab and the resource file, and runs before Page_Load. On first load only,
 * Page_Load reads each showcase setting from Configuration and lets the enclosing module's
 * settings override it. It then selects products by showcase mode and fetches variants,
 * components, parts, images and ratings in batches for the whole set. For each purchasable product
 * it prices its first purchasable variant and fills a DataTable row with titles, prices, links and
 * add-to-cart state. ProductShowcaseDnnRotator_ItemDataBound later rewrites the client-side click
 * scripts built here, so the two methods must agree on the exact script text.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard3
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Data.Dnn;
    using ComponentModel = Fenrotor.ComponentModel;
    using Shipping = Fenrotor.Shipping;
    using Util = Fenrotor.Dnn.Util;

    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Placeholder put into add-to-cart and view URLs in place of a quantity. Browser script
        /// swaps it for the quantity box's value on click. The same text is matched verbatim in
        /// ProductShowcaseDnnRotator_ItemDataBound, so both places must change together.
        /// </summary>
        private const string QuantityToken = "__Quantity__";
        /// <summary>
        /// When not null, each product link also carries this category's ID and URL name in its
        /// query string.
        /// </summary>
        private global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;
        /// <summary>
        /// Default product detail tab, resolved in Page_Init. Links use it for any product whose
        /// ProductDetailUrl is empty.
        /// </summary>
        private int productDetailTabID;

        /// <summary>
        /// Rotator that Page_Load configures and binds to the product rows. Each rotator item then
        /// passes through ProductShowcaseDnnRotator_ItemDataBound.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnRotator ProductShowcaseDnnRotator;

        /// <summary>
        /// Runs before Page_Load, so productDetailTabID is already set when Page_Load builds the
        /// product links.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            var moduleController = new global::DotNetNuke.Entities.Modules.ModuleController();
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // Points LocalResourceFile at this control's own file name. With no ID the file name
            // is appended. Otherwise the first occurrence of the ID inside the current path is
            // replaced by the file name.
            LocalResourceFile = (ID == null) ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));
        }

        /// <summary>
        /// Builds and binds the rows only on the initial request. Postbacks skip this method, so
        /// the rotator keeps whatever it was given then.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            if (this.IsPostBack == false)
            {
                var products = new List<Product>();
                var productController = new ProductController();

                var galleryController = new GalleryController();
                var categoryController = new CategoryController();
                var productCategoryController = new ProductCategoryController();

                // Each setting below follows one pattern: a default comes from Configuration, and
                // a value in the parent module's settings replaces it. Setting values are stored
                // as strings and parsed, so a non-numeric value makes int.Parse throw.
                var productShowcaseShowcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), Configuration.ProductShowcaseShowcaseMode);
                // The control must sit exactly two levels under a StorefrontPortalModuleBase.
                // Otherwise this cast throws and nothing renders.
                var portalSettingsModule = (StorefrontPortalModuleBase)this.Parent.Parent;

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode] != null)
                {
                    productShowcaseShowcaseMode = (ProductShowcaseModeType)Enum.ToObject(typeof(ProductShowcaseModeType), int.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseShowcaseMode]));
                }

                // Limits the Featured, Newest, Oldest and Random modes through Take. The custom
                // category and custom product modes ignore it.
                var productShowcaseMaxItems = Configuration.ProductShowcaseMaxItems;

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems] != null)
                {
                    productShowcaseMaxItems = int.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseMaxItems]);
                }

                // Custom Categories
                if (productShowcaseShowcaseMode == ProductShowcaseModeType.CustomCategories)
                {
                    // IDs arrive as a pipe-separated string, for example "4|9|12", which becomes
                    // [4, 9, 12]. Every piece must parse as an int, so a stray empty piece such as
                    // "4||9" makes int.Parse throw.
                    var customCategoryIDs = new List<int>();

                    if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomCategoryIDList))
                    {
                        foreach (var customCategoryId in Configuration.ProductShowcaseCustomCategoryIDList.Split('|'))
                        {
                            customCategoryIDs.Add(int.Parse(customCategoryId));
                        }
                    }

                    // A module-level list replaces the configured list entirely rather than
                    // merging with it, hence the Clear first.
                    if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList] != null)
                    {
                        customCategoryIDs.Clear();

                        foreach (var customCategoryId in ((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomCategoryIDList]).Split('|'))
                        {
                            customCategoryIDs.Add(int.Parse(customCategoryId));
                        }
                    }

                    // Categories come in the order GetCachedPublicSortedCategories returns, not
                    // the order of the ID list. Only categories that call returns can contribute.
                    // Nothing here removes a product that belongs to two chosen categories, so it
                    // is added once per category.
                    foreach (var c in categoryController.GetCachedPublicSortedCategories(PortalId).Where(c => customCategoryIDs.Contains(c.CategoryID)))
                    {
                        // Keeps products inside their schedule and published. A null StartDate or
                        // StopDate leaves that end open. For example, StartDate yesterday with
                        // StopDate null passes, while StopDate yesterday fails.
                        products.AddRange(productCategoryController.GetProductsByCategory(c.CategoryID).Where(p => (p.StartDate == null || p.StartDate <= DateTime.UtcNow) && (p.StopDate == null || p.StopDate >= DateTime.UtcNow) && p.Published == true));
                    }
                }

                // Custom Products
                else if (productShowcaseShowcaseMode == ProductShowcaseModeType.CustomProducts)
                {
                    var customProductIDs = new List<int>();

                    if (!string.IsNullOrEmpty(Configuration.ProductShowcaseCustomProductIDList))
                    {
                        foreach (var customProductID in Configuration.ProductShowcaseCustomProductIDList.Split('|'))
                        {
                            customProductIDs.Add(int.Parse(customProductID));
                        }
                    }

                    if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList] != null)
                    {
                        customProductIDs.Clear();

                        foreach (var customProductID in ((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseCustomProductIDList]).Split('|'))
                        {
                            customProductIDs.Add(int.Parse(customProductID));
                        }
                    }

                    // Custom products are sorted by DisplayOrder, not by their position in the ID
                    // list. An ID that matches no active published product is silently skipped.
                    products = productController.GetActivePublishedProducts(PortalId).Where(p => customProductIDs.Contains(p.ProductID)).OrderBy(p => p.DisplayOrder).ToList();
                }

                // Featured
                else if (productShowcaseShowcaseMode == ProductShowcaseModeType.Featured)
                {
                    // Featured products in DisplayOrder, cut to the first productShowcaseMaxItems.
                    // A limit of 0 or less yields an empty list.
                    products = productController.GetActivePublishedProducts(PortalId).Where(p => p.Featured == true).OrderBy(p => p.DisplayOrder).Take(productShowcaseMaxItems).ToList();
                }

                // Newest
                else if (productShowcaseShowcaseMode == ProductShowcaseModeType.Newest)
                {
                    products = productController.GetActivePublishedProducts(PortalId).OrderByDescending(p => p.CreateDate).Take(productShowcaseMaxItems).ToList();
                }

                // Oldest
                else if (productShowcaseShowcaseMode == ProductShowcaseModeType.Oldest)
                {
                    products = productController.GetActivePublishedProducts(PortalId).OrderBy(p => p.CreateDate).Take(productShowcaseMaxItems).ToList();
                }

                // Random
                else if (productShowcaseShowcaseMode == ProductShowcaseModeType.Random)
                {
                    // A fresh seed per request gives a different order on each page load.
                    int seed = new Random().Next();

                    // The key ~(id & seed) & (id | seed) equals id XOR seed, so products sort by
                    // their ID scrambled with the seed. For example, id 5 (101) and seed 3 (011)
                    // give (111 & ~001) = 110, which is 6, the same as 5 ^ 3. The sort is
                    // deterministic for a given seed, and the first productShowcaseMaxItems are
                    // kept.
                    products = productController.GetActivePublishedProducts(PortalId).OrderBy(p => ~(p.ProductID & seed) & (p.ProductID | seed)).Take(productShowcaseMaxItems).ToList();
                }

                var productShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), Configuration.ProductShowcaseDisplayEffect);

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect] != null)
                {
                    productShowcaseDisplayEffect = (ProductShowcaseDisplayEffectType)Enum.ToObject(typeof(ProductShowcaseDisplayEffectType), int.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseDisplayEffect]));
                }

                // Enum values without a case leave RotatorType as the control already had it. The
                // same holds for unmatched scroll directions below.
                switch (productShowcaseDisplayEffect)
                {
                    case ProductShowcaseDisplayEffectType.ButtonsOver:
                        ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.ButtonsOver;
                        break;
                    case ProductShowcaseDisplayEffectType.SlideShow:
                        ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.SlideShow;
                        break;
                    case ProductShowcaseDisplayEffectType.Buttons:
                        ProductShowcaseDnnRotator.RotatorType = Telerik.Web.UI.RotatorType.Buttons;
                        break;
                }

                var productShowcaseScrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), Configuration.ProductShowcaseScrollDirection);

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection] != null)
                {
                    productShowcaseScrollDirection = (ProductShowcaseScrollDirectionType)Enum.ToObject(typeof(ProductShowcaseScrollDirectionType), int.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDirection]));
                }

                if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.Left)
                {
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Left;
                }

                else if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.Right)
                {
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Right;
                }

                else if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.Up)
                {
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Up;
                }

                else if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.Down)
                {
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Down;
                }

                else if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.LeftRight)
                {
                    // The two-way directions combine the flag values, so the rotator may scroll
                    // both ways along one axis.
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Left | Telerik.Web.UI.RotatorScrollDirection.Right;
                }

                else if (productShowcaseScrollDirection == ProductShowcaseScrollDirectionType.UpDown)
                {
                    ProductShowcaseDnnRotator.ScrollDirection = Telerik.Web.UI.RotatorScrollDirection.Up | Telerik.Web.UI.RotatorScrollDirection.Down;
                }

                // The duration values are passed to the rotator as plain integers, with no unit
                // conversion.
                ProductShowcaseDnnRotator.ScrollDuration = Configuration.ProductShowcaseScrollDuration;

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration] != null)
                {
                    ProductShowcaseDnnRotator.ScrollDuration = int.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseScrollDuration]);
                }

                ProductShowcaseDnnRotator.FrameDuration = Configuration.ProductShowcaseFrameDuration;

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration] != null)
                {
                    ProductShowcaseDnnRotator.FrameDuration = int.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseFrameDuration]);
                }

                ProductShowcaseDnnRotator.WrapFrames = Configuration.ProductShowcaseWrapFrames;

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames] != null)
                {
                    // The module setting stores the flag as an integer string. "0" gives false and
                    // any other number gives true, so "1" and "2" both enable wrapping.
                    ProductShowcaseDnnRotator.WrapFrames = System.Convert.ToBoolean(int.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWrapFrames]));
                }

                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseWidth))
                {
                    // Unit.Parse accepts strings such as "300px" or "50%". An empty configured
                    // value leaves the size as the control had it. A module setting, when present,
                    // wins over either.
                    ProductShowcaseDnnRotator.Width = System.Web.UI.WebControls.Unit.Parse(Configuration.ProductShowcaseWidth);
                }

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth] != null)
                {
                    ProductShowcaseDnnRotator.Width = System.Web.UI.WebControls.Unit.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseWidth]);
                }

                if (!string.IsNullOrEmpty(Configuration.ProductShowcaseHeight))
                {
                    ProductShowcaseDnnRotator.Height = System.Web.UI.WebControls.Unit.Parse(Configuration.ProductShowcaseHeight);
                }

                if (portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight] != null)
                {
                    ProductShowcaseDnnRotator.Height = System.Web.UI.WebControls.Unit.Parse((string)portalSettingsModule.Settings[Global.ModuleSettingKeys.ProductShowcaseHeight]);
                }

                // One row per product, holding every display value the rotator items bind to.
                // Columns added without a type hold strings, and columns never assigned for a row
                // stay DBNull.
                var productItems = new DataTable();

                productItems.Columns.Add(ProductShowcaseItem.Choice.Variant, typeof(int));

                productItems.Columns.Add(ProductShowcaseItem.Choice.Title);
                productItems.Columns.Add(ProductShowcaseItem.Choice.AmountTotal, typeof(decimal));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Title_CssText);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Title_Link);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Image1_Url);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Image1_AlternateText);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Image1_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Image1_Width, typeof(System.Web.UI.WebControls.Unit));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Image1_NavigateUrl);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Descriptions_Collection_ResourceKeys, typeof(decimal));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Stars_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Stars_Required_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Image1_CssLink);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Image1_CssImage);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Description);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Description_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Description_CssText);
                productItems.Columns.Add(ProductShowcaseItem.Choice.OldDescription);
                productItems.Columns.Add(ProductShowcaseItem.Choice.OldDescription_CssText);
                productItems.Columns.Add(ProductShowcaseItem.Choice.OldDescription_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.NewDescription_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.NewDescription);
                productItems.Columns.Add(ProductShowcaseItem.Choice.MinQuantity);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Quantity_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.MaxQuantity);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Quantity_Enabled, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Stars, typeof(double));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Quantity_Required_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.AddToCart_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.AddToCart_Enabled, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.AddToCart_Required_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Quantity_Text);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Quantity_ClientId);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Button1_Visible, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.NewDescriptions_Collection_ResourceKeys, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.NewDescriptions_Collection_XmlText, typeof(bool));
                productItems.Columns.Add(ProductShowcaseItem.Choice.Quantity_CssText);
                productItems.Columns.Add(ProductShowcaseItem.Choice.AddToCart_LinkUrl);
                productItems.Columns.Add(ProductShowcaseItem.Choice.Button1_NavigateUrl);

                var salesPromotionController = new SalesPromotionController();
                var productVariantController = new ProductVariantController();
                var productComponentController = new ProductComponentController();
                var productPartController = new ProductPartController();
                var taxClassController = new TaxClassController();

                // Galleries, ratings and variants are fetched once for the whole product list. The
                // loop below then picks each product's entries out of these in-memory results
                // rather than calling back per product.
                var galleries = galleryController.GetDefaultGalleriesByProducts(products.Select(p => p.ProductID).ToList(), GalleryFormatType.Thumbnail);
                var productAverageRatings = new ProductReviewController().GetProductAverageOverallRatings(products.Select(p => p.ProductID).ToList());
                var defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

                // Get all active published product variants
                ILookup<int, ProductVariant> variants;
                // When the host turns caching off, the uncached controller call is used. Otherwise
                // the cached one, which also takes the portal ID, is used. The component and part
                // lookups below follow the same rule.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    variants = productVariantController.GetCachedActivePublishedProductVariants(products.Select(p => p.ProductID).ToList(), PortalId).ToLookup(pv => pv.ProductID);
                }
                else
                {
                    variants = productVariantController.GetActivePublishedProductVariants(products.Select(p => p.ProductID).ToList()).ToLookup(pv => pv.ProductID);
                }

                // Pick the first purchasable variant of each product
                var productVariantLookup = new Dictionary<int, ProductVariant>();
                // Stores the first variant, in lookup order, that IsAvailableForPurchase accepts.
                // A product with no such variant gets no entry and later produces no row.
                foreach (var product in products)
                {
                    foreach (var productVariant in variants[product.ProductID])
                    {
                        if (productVariantController.IsAvailableForPurchase(productVariant, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            productVariantLookup[product.ProductID] = productVariant;
                            break;
                        }
                    }
                }

                // Get all active product components
                ILookup<int, ProductComponent> productPartsLookup;
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    // Keeps only components belonging to variants of the selected products,
                    // grouped by variant ID, so each row can find its variant's components
                    // directly.
                    productPartsLookup = productComponentController.GetCachedActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
                }
                else
                {
                    productPartsLookup = productComponentController.GetActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);
                }


                // Get all active product part options
                ILookup<int, ProductPart> productPartLookup;
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    // Keeps only parts marked Selected with a positive DefaultQuantity, which are
                    // the parts a bundle includes by default. They are grouped by component ID.
                    productPartLookup = productPartController.GetCachedActiveProductParts(PortalId).Where(c => c.Selected && c.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);
                }
                else
                {
                    productPartLookup = productPartController.GetActiveProductParts(PortalId).Where(c => c.Selected && c.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);
                }
                    

                foreach (var p in products)
                {
                    // A product needs both this product-level check and a purchasable variant from
                    // productVariantLookup before it gets a row. Failing either one drops it
                    // silently.
                    if (productController.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        var variant = default(ProductVariant);
                        if (productVariantLookup.TryGetValue(p.ProductID, out variant))
                        {
                            var productItemRow = productItems.NewRow();

                            productItemRow[ProductShowcaseItem.Choice.Variant] = variant.ProductVariantID;
                            productItemRow[ProductShowcaseItem.Choice.Title] = ContentLocale.GetValue(p.Name);
                            // Title_CssText is filled with the same localized name as Title.
                            productItemRow[ProductShowcaseItem.Choice.Title_CssText] = ContentLocale.GetValue(p.Name);
                            var productImage = galleries.Where(g => g.ProductID == p.ProductID).FirstOrDefault();

                            // The thumbnail width is set even when there is no image, taken from
                            // the configured gallery thumbnail width in pixels.
                            productItemRow[ProductShowcaseItem.Choice.Image1_Width] = System.Web.UI.WebControls.Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                            if (productImage != null)
                            {
                                // The URL is the application path, then /Portals/ with the portal
                                // ID, then the localized media file. For example, an empty
                                // application path, portal 0 and "Images/a.jpg" give
                                // "/Portals/0/Images/a.jpg".
                                productItemRow[ProductShowcaseItem.Choice.Image1_Url] = DotNetNuke.Common.Globals.ApplicationPath + "/Portals/" + PortalId + "/" + ContentLocale.GetValue(productImage.MediaFile);
                                productItemRow[ProductShowcaseItem.Choice.Image1_AlternateText] = ContentLocale.GetValue(productImage.AlternateText);
                                productItemRow[ProductShowcaseItem.Choice.Image1_Visible] = true;
                            }
                            else
                            {
                                productItemRow[ProductShowcaseItem.Choice.Image1_Visible] = false;
                            }

                            // The product ID query value is built with Util.OptimizeQueryValue
                            // from the ID and the localized URL name. If the URL name is empty the
                            // localized product name is used instead, and the result is
                            // URL-encoded.
                            var productIdQuery = new List<string>() { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName))) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))) };

                            if (category != null)
                            {
                                productIdQuery.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName))) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
                            }

                            // A non-empty ProductDetailUrl is read as a tab ID and localized with
                            // Util.GetLocalizedTabID, so it must hold an integer or int.Parse
                            // throws. Otherwise the default detail tab from Page_Init is used.
                            productItemRow[ProductShowcaseItem.Choice.Image1_NavigateUrl] = DotNetNuke.Common.Globals.NavigateURL((string.IsNullOrEmpty(p.ProductDetailUrl)) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", productIdQuery.ToArray());


                            // Wraps the same detail URL in an empty anchor for the CSS-styled
                            // image link. The CSS image copies Image1_Url, so it stays DBNull when
                            // there is no image.
                            productItemRow[ProductShowcaseItem.Choice.Image1_CssLink] = "<a href=\"" + DotNetNuke.Common.Globals.NavigateURL((string.IsNullOrEmpty(p.ProductDetailUrl)) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", productIdQuery.ToArray()) + "\"></a>";
                            productItemRow[ProductShowcaseItem.Choice.Image1_CssImage] = productItemRow[ProductShowcaseItem.Choice.Image1_Url];

                            var productComponents = productPartsLookup[variant.ProductVariantID].ToList();

                            var tempProductParts = new List<ProductPart>();
                            // Gathers the default parts of every component of this variant and
                            // passes them to variant.Combine. The Combined* prices read further
                            // down are read only after this and the price and tax calculations
                            // that follow.
                            productPartsLookup[variant.ProductVariantID].ToList().ForEach(productComponent => tempProductParts.AddRange(productPartLookup[productComponent.ProductComponentID]));
                            variant.Combine(tempProductParts);

                            // Calculate variant prices
                            CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null,   null, null, UserInfo, Request.UserHostAddress, PortalId);



                            // Each part is priced at its own quantity times the variant's default
                            // quantity. For example, a part quantity of 2 and a default quantity
                            // of 3 price 6 units.
                            tempProductParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

                            // Tax is estimated only when prices are shown including tax. Distinct
                            // prevents the same combined variant instance from being estimated
                            // twice.
                            if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                            {
                                taxClassController.EstimateProductTax(p, variant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web);
                                variant.CombinedProductVariants.Distinct().ToList().ForEach(
                                    combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web));
                            }

                            // Product Rating
                            if (Configuration.ProductReviewsActive && p.AllowProductReview)
                            {
                                productItemRow[ProductShowcaseItem.Choice.Stars_Visible] = true;

                                // The average rating is rounded to whole stars. For example, 3.6
                                // shows 4. System.Math.Round rounds halves to even, so 2.5 shows 2.
                                // Products without reviews show 0.
                                productItemRow[ProductShowcaseItem.Choice.Stars] = (productAverageRatings.Where(pr => pr.Key == p.ProductID).Any()) ? System.Math.Round(productAverageRatings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
                            }
                            else
                            {
                                productItemRow[ProductShowcaseItem.Choice.Stars_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.Stars] = 0;
                            }

                            // Product (Promotion)
                            if (variant.CombinedPromotionPrice != null)
                            {
                                productItemRow[ProductShowcaseItem.Choice.Description_Visible] = true;
                                productItemRow[ProductShowcaseItem.Choice.Description] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value);

                                productItemRow[ProductShowcaseItem.Choice.OldDescription_Visible] = true;
                                productItemRow[ProductShowcaseItem.Choice.NewDescription_Visible] = true;

                                // AmountTotal holds the raw decimal that is shown, with tax in
                                // tax-inclusive mode and the promotion price when one exists.
                                productItemRow[ProductShowcaseItem.Choice.AmountTotal] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? variant.CombinedPromotionPriceWithTax.Value : variant.CombinedPromotionPrice.Value;
                            }

                            // Product
                            else
                            {
                                productItemRow[ProductShowcaseItem.Choice.Description_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.Description] = string.Empty;
                                productItemRow[ProductShowcaseItem.Choice.OldDescription_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.NewDescription_Visible] = false;

                                productItemRow[ProductShowcaseItem.Choice.AmountTotal] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? variant.CombinedPriceWithTax : variant.CombinedPrice;
                            }

                            // Price
                            productItemRow[ProductShowcaseItem.Choice.OldDescription] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice);

                            // Recurring Interval
                            if (variant.RecurringInterval == 0)
                            {
                                productItemRow[ProductShowcaseItem.Choice.NewDescription] = "";
                            }
                            else
                            {
                                // An interval of 1 passes an empty count, so only the localized
                                // interval type fills the format. For example, an interval of 3
                                // passes 3 together with the type's localized name.
                                productItemRow[ProductShowcaseItem.Choice.NewDescription] = string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (variant.RecurringInterval == 1) ? "" : (object)variant.RecurringInterval, DotNetNuke.Services.Localization.Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                            }

                            productItemRow[ProductShowcaseItem.Choice.OldDescription_CssText] = productItemRow[ProductShowcaseItem.Choice.Description_CssText];

                            // Defaults to 1 and is replaced by the variant's MinOrderQuantity when
                            // add-to-cart applies and that value is set.
                            productItemRow[ProductShowcaseItem.Choice.MinQuantity] = 1;

                            productItemRow[ProductShowcaseItem.Choice.Quantity_Visible] = true;
                            productItemRow[ProductShowcaseItem.Choice.Quantity_ClientId] = string.Empty;
                            productItemRow[ProductShowcaseItem.Choice.Quantity_CssText] = string.Empty;

                            // Add To Cart
                            if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.Client && new Code(variant.DynamicFormCode).Type == CodeType.Client && variant.InventoryUnitType == Global.ProductInventoryUnitTypes.Regular)
                            {
                                productItemRow[ProductShowcaseItem.Choice.AddToCart_Visible] = true;
                                productItemRow[ProductShowcaseItem.Choice.AddToCart_Enabled] = true;
                                productItemRow[ProductShowcaseItem.Choice.AddToCart_Required_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.Quantity_Visible] = true;
                                productItemRow[ProductShowcaseItem.Choice.Quantity_Enabled] = true;
                                productItemRow[ProductShowcaseItem.Choice.Quantity_Required_Visible] = true;
                                productItemRow[ProductShowcaseItem.Choice.Button1_Visible] = true;

                                // Appended to productIdQuery itself, so both the add-to-cart and
                                // the view URLs built below carry the quantity placeholder.
                                productIdQuery.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + QuantityToken);
                                // ToList copies the list, so adding the AddToCart page action here
                                // leaves productIdQuery untouched for the view URL.
                                var productValues2 = productIdQuery.ToList();
                                productValues2.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActionKeys.AddToCart);

                                // With in-place add-to-cart, the current raw URL is sent as the
                                // return URL so the buyer comes back to this page.
                                if (Configuration.ProductShowcaseAddToCartInPlace == true)
                                {
                                    productValues2.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
                                }

                                // Browser script that navigates to the add-to-cart URL after
                                // replacing QuantityToken. The quantity comes from the element
                                // whose id is the clicked element's id with "AddToCart" changed to
                                // "Quantity". ProductShowcaseDnnRotator_ItemDataBound searches for
                                // this exact substring, so its text must not drift.
                                productItemRow[ProductShowcaseItem.Choice.AddToCart_LinkUrl] = "javascript:window.location=\"" + DotNetNuke.Common.Globals.NavigateURL((string.IsNullOrEmpty(p.ProductDetailUrl)) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", productValues2.ToArray()) + "\".replace(/" + QuantityToken + "/gi, document.getElementById(this.id.replace(/AddToCart/gi, \"Quantity\")).value)";

                                var productValues3 = productIdQuery.ToList();
                                productValues3.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActionKeys.ViewProduct);
                                // Same pattern for the view action, finding the quantity box by
                                // changing "Button1" to "Quantity" in the element id.
                                productItemRow[ProductShowcaseItem.Choice.Button1_NavigateUrl] = "javascript:window.location=\"" + DotNetNuke.Common.Globals.NavigateURL((string.IsNullOrEmpty(p.ProductDetailUrl)) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", productValues3.ToArray()) + "\".replace(/" + QuantityToken + "/gi, document.getElementById(this.id.replace(/Button1/gi, \"Quantity\")).value)";

                                if (variant.MinOrderQuantity != null)
                                {
                                    // The quantity box starts at the minimum order quantity, and
                                    // the minimum is raised to match.
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Text] = variant.MinOrderQuantity.Value.ToString();
                                    productItemRow[ProductShowcaseItem.Choice.MinQuantity] = variant.MinOrderQuantity.Value;
                                }

                                if (variant.MaxOrderQuantity != null)
                                {
                                    productItemRow[ProductShowcaseItem.Choice.MaxQuantity] = variant.MaxOrderQuantity.Value.ToString();
                                }


                                // Button1 is hidden only when both limits are set and equal, for
                                // example min 2 and max 2. In every other case it stays visible.
                                if ((variant.MinOrderQuantity == null) || (variant.MaxOrderQuantity != variant.MinOrderQuantity))
                                {
                                    productItemRow[ProductShowcaseItem.Choice.Button1_Visible] = true;
                                }

                                else
                                {
                                    productItemRow[ProductShowcaseItem.Choice.Button1_Visible] = false;
                                }

                                // Inventory

                                var inventory = variant.Inventory;

                                // For Bundles, get lowest inventory of included parts so we can set the max allowed order quantity
                                if (inventory == null)
                                {
                                    foreach (var tempProductPart in tempProductParts)
                                    {
                                        // Parts whose variant has no inventory figure, or whose
                                        // InventoryEmptyBehavior is 3, do not limit the bundle.
                                        if (tempProductPart.ProductVariant.Inventory != null && tempProductPart.ProductVariant.InventoryEmptyBehavior != 3)
                                        {
                                            var productPart_MinOrderQuantity = tempProductPart.MinOrderQuantity ?? 1;
                                            // The number of bundles a part allows is its variant's
                                            // inventory divided by its minimum order quantity,
                                            // rounded down, with a missing minimum counting as 1.
                                            // For example, inventory 10 with a minimum of 3 allows
                                            // 3.
                                            int newInventory = (int)System.Math.Floor((double)tempProductPart.ProductVariant.Inventory.Value / productPart_MinOrderQuantity);

                                            // Keeps the smallest count across parts. For example,
                                            // parts allowing 3 and 7 leave inventory at 3.
                                            if (inventory != null && newInventory < inventory)
                                            {
                                                inventory = newInventory;
                                            }
                                            else if (inventory == null)
                                            {
                                                inventory = newInventory;
                                            }
                                        }
                                    }
                                }


                                int variant_DefaultQuantity = variant.DefaultQuantity;

                                // A null inventory after the bundle pass means no limit is known,
                                // so quantity stays enabled and no maximum is set from stock.
                                if (inventory == null)
                                {
                                    productItemRow[ProductShowcaseItem.Choice.AddToCart_Required_Visible] = false;
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Enabled] = true;
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Required_Visible] = true;
                                }
                                else if (inventory != null && inventory >= variant_DefaultQuantity)
                                {
                                    productItemRow[ProductShowcaseItem.Choice.AddToCart_Required_Visible] = false;
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Enabled] = true;
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Required_Visible] = true;
                                    productItemRow[ProductShowcaseItem.Choice.MaxQuantity] = Math.Min(inventory.Value, variant.MaxOrderQuantity ?? inventory.Value).ToString();
                                }

                                else
                                {
                                    productItemRow[ProductShowcaseItem.Choice.AddToCart_Required_Visible] = true;
                                    productItemRow[ProductShowcaseItem.Choice.AddToCart_Enabled] = false;
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Enabled] = false;
                                }

                                // Availability
                                if (!productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
                                {
                                    productItemRow[ProductShowcaseItem.Choice.AddToCart_Enabled] = true;
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Enabled] = false;
                                    productItemRow[ProductShowcaseItem.Choice.Quantity_Required_Visible] = false;
                                }
                            }
                            else
                            {
                                // When add-to-cart is not offered, the buttons and quantity box
                                // are hidden.
                                productItemRow[ProductShowcaseItem.Choice.AddToCart_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.AddToCart_Required_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.AddToCart_Enabled] = true;
                                productItemRow[ProductShowcaseItem.Choice.Button1_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.Quantity_Enabled] = false;
                                productItemRow[ProductShowcaseItem.Choice.Quantity_Visible] = false;
                                productItemRow[ProductShowcaseItem.Choice.Quantity_Required_Visible] = false;
                            }

                            // Rows are added only for products that passed both availability
                            // checks and have a chosen variant.
                            productItems.Rows.Add(productItemRow);
                        }
                    }
                }

                // The finished table is bound once, and each item then raises
                // ProductShowcaseDnnRotator_ItemDataBound.
                ProductShowcaseDnnRotator.DataSource = productItems;
                ProductShowcaseDnnRotator.DataBind();
            }
        }

        /// <summary>
        /// Rewrites each item's click scripts to match the controls it actually contains. With a
        /// quantity box, the id-derived lookup becomes a direct lookup by the box's rendered
        /// ClientID. Without one, the whole .replace call is removed, so QuantityToken stays in the
        /// URL as literal text. The search strings must equal the script text built in Page_Load
        /// character for character, or Replace changes nothing.
        /// </summary>
        protected void ProductShowcaseDnnRotator_ItemDataBound(object sender, Telerik.Web.UI.RadRotatorEventArgs e)
        {
            // Add To Cart
            var productShowcaseItem_AddToCart = (DotNetNuke.Web.UI.WebControls.DnnRadButton)e.Item.FindControl("ProductShowcaseItem_AddToCart");
            var productShowcaseItem_Button1 = (DotNetNuke.Web.UI.WebControls.DnnRadButton)e.Item.FindControl("ProductShowcaseItem_Button1");
            var productShowcaseItem_Quantity = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("ProductShowcaseItem_Quantity");

            // The quantity box is the deciding control. The AddToCart and Button1 buttons are used
            // without a null check in both branches.
            if (productShowcaseItem_Quantity != null)
            {
                productShowcaseItem_AddToCart.OnClientClicking = productShowcaseItem_AddToCart.OnClientClicking.Replace("document.getElementById(this.id.replace(/AddToCart/gi, \"Quantity\")).value", "document.getElementById('" + productShowcaseItem_Quantity.ClientID + "').value");
                productShowcaseItem_Button1.OnClientClicking = productShowcaseItem_Button1.OnClientClicking.Replace("document.getElementById(this.id.replace(/Button1/gi, \"Quantity\")).value", "document.getElementById('" + productShowcaseItem_Quantity.ClientID + "').value");
            }

            else
            {
                // Removes the placeholder swap because there is no box to read a quantity from.
                productShowcaseItem_AddToCart.OnClientClicking = productShowcaseItem_AddToCart.OnClientClicking.Replace(".replace(/" + QuantityToken + "/gi, document.getElementById(this.id.replace(/AddToCart/gi, \"Quantity\")).value)", string.Empty);
                productShowcaseItem_Button1.OnClientClicking = productShowcaseItem_Button1.OnClientClicking.Replace(".replace(/" + QuantityToken + "/gi, document.getElementById(this.id.replace(/Button1/gi, \"Quantity\")).value)", string.Empty);
            }
        }
    }
}
