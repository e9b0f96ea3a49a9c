/*
 * Runs a wish list page in two modes. With no wish list GUID in the query string it shows a search
 * panel: published wish lists matching the selected type and search text are built into a
 * DataTable kept in ViewState, so later sorts can re-sort that table without querying again. With
 * the GUID present it shows the list's header and a grid with one priced row per purchasable
 * entry, rebuilt from the data layer on every page change. Page_Init must set the product detail
 * tab before Page_Load or the row commands use it. Add-to-cart and buy-now commands redirect to
 * the product detail page with an action and a quantity in the query string.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard3
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Fields (2) 

        /// <summary>
        /// Tab ID set in Page_Init. Product links and row-command redirects use it as the target
        /// when a product has no ProductDetailUrl of its own.
        /// </summary>
        private int productDetailTabID;
        /// <summary>
        /// Shared by the detail header and the search results to look up localized country and
        /// region names before the ISO fallbacks are used.
        /// </summary>
        private ListController listController = new ListController();

        #endregion Fields 
        
        #region Methods (9) 

        /// <summary>
        /// Page_Init runs before Page_Load and before postback event handlers. This means
        /// productDetailTabID is ready when LoadWishListDetails or
        /// WishListDetailGridView_RowCommand reads it.
        /// </summary>
        private void Page_Init(Object sender, EventArgs e)
        {
            this.productDetailTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
        }

        /// <summary>
        /// Page_Load sets the resource file and localizes the grids on every request. It chooses
        /// between search mode and detail mode only on the first request.
        /// </summary>
        private void Page_Load(Object sender, EventArgs e)
        {
            // Langkey is prefix of resourcefile
            this.LocalResourceFile = (this.ID == null) ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            // Both grids are localized on every request, and only after LocalResourceFile has been
            // adjusted, because their header keys are resolved against that file.
            Localization.LocalizeGridView(ref this.WishListGridView, this.LocalResourceFile);
            Localization.LocalizeGridView(ref this.WishListDetailGridView, this.LocalResourceFile);

            // Postbacks skip this block. From then on the click, sorting, paging and row-command
            // handlers drive the page.
            if (!IsPostBack)
            {
                foreach (ListItem item in TypeRadioButtonList.Items)
                {
                    // Each radio item's Value is used as its resource key. BindWishListGrid later
                    // parses the same Value as an integer WishListType, so values must be numeric.
                    item.Text = Localization.GetString(item.Value, Global.FilePaths.LocalWishListTypeResourceFile);
                }

                // Any non-empty GUID value switches to detail mode. LoadWishListDetails then
                // parses it, and a malformed value makes the Guid constructor throw.
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListGUID]))
                {
                    this.SearchPanel.Visible = false;
                    this.WishListDetailPanel.Visible = true;
                    this.LoadWishListDetails();
                }
                else
                {
                    this.SearchPanel.Visible = true;
                    this.WishListDetailPanel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Fills the header labels and binds the detail grid. The grid gets one row per wish-list
        /// entry whose product passes the availability check and that has a variant. Nothing is
        /// cached: paging calls this again and every controller query runs once more.
        /// </summary>
        private void LoadWishListDetails()
        {
            var productController = new ProductController();
            var galleryController = new GalleryController();
            var salesPromotionController = new SalesPromotionController();
            var productVariantController = new ProductVariantController();
            var wishListDetailController = new WishListDetailController();
            var taxClassController = new TaxClassController();
            var products = new List<Product>();

            // The detail grid's templates bind to these column names. Columns given no type hold
            // strings, and any column not set for a row stays DBNull.
            var templateDt = new DataTable();
            templateDt.Columns.Add(Global.DataFieldNames.WishListDetailID, typeof(int));
            templateDt.Columns.Add(Global.DataFieldNames.ProductVariantID, typeof(int));
            templateDt.Columns.Add(Global.DataFieldNames.ProductVariantName);
            templateDt.Columns.Add(Global.DataFieldNames.ProductName);
            templateDt.Columns.Add(Global.DataFieldNames.ProductSummary);
            templateDt.Columns.Add(Global.DataFieldNames.ProductImageThumbnailWidth, typeof(Unit));
            templateDt.Columns.Add(Global.DataFieldNames.ProductImageThumbnailAlternateText);
            templateDt.Columns.Add(Global.DataFieldNames.ProductImageThumbnailUrl);
            templateDt.Columns.Add(Global.DataFieldNames.ProductOverallRating, typeof(decimal));
            templateDt.Columns.Add(Global.DataFieldNames.ProductAllowProductReview);
            templateDt.Columns.Add(Global.DataFieldNames.ShowProductOverallRating, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.ProductUrl);
            templateDt.Columns.Add(Global.DataFieldNames.PriceText);
            templateDt.Columns.Add(Global.DataFieldNames.PriceWithTaxText);
            templateDt.Columns.Add(Global.DataFieldNames.ShowPriceText, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.WithheldPriceText);
            templateDt.Columns.Add(Global.DataFieldNames.WithheldSavingsText);
            templateDt.Columns.Add(Global.DataFieldNames.ShowPriceWithheldText, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.PriceDescription);
            templateDt.Columns.Add(Global.DataFieldNames.SavingsText);
            templateDt.Columns.Add(Global.DataFieldNames.MSRPText);
            templateDt.Columns.Add(Global.DataFieldNames.ShowPriceSavings, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.ShowPriceMSRP, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.PercentSavings, typeof(double));
            templateDt.Columns.Add(Global.DataFieldNames.ShowPercentSavings, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.ProductSku);
            templateDt.Columns.Add(Global.DataFieldNames.VariantSku);
            templateDt.Columns.Add(Global.DataFieldNames.ShowPriceCallForPricing, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.RecurringInterval);
            templateDt.Columns.Add(Global.DataFieldNames.RecurringIntervalType);
            templateDt.Columns.Add(Global.DataFieldNames.ShowPriceRecurring, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.ShowAddToCart, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.ShowBuyNow, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.ShowQuantity, typeof(bool));
            templateDt.Columns.Add(Global.DataFieldNames.AddToCartUrlText);
            templateDt.Columns.Add(Global.DataFieldNames.BuyNowUrlText);
            templateDt.Columns.Add(Global.DataFieldNames.NumberOfWishes, typeof(int));
            templateDt.Columns.Add(Global.DataFieldNames.NumberOfOrderedWishes, typeof(int));
            templateDt.Columns.Add(Global.DataFieldNames.ShowProductImageThumbnail);
            templateDt.Columns.Add(Global.DataFieldNames.ShowProductSummary);
            templateDt.Columns.Add(Global.DataFieldNames.ShowPriceSavingsText);
            templateDt.Columns.Add(Global.DataFieldNames.DefaultQuantity);
            templateDt.Columns.Add(Global.DataFieldNames.MinOrderQuantity);
            templateDt.Columns.Add(Global.DataFieldNames.MaxOrderQuantity);
            templateDt.Columns.Add(Global.DataFieldNames.AllowQuantitySelection);
            templateDt.Columns.Add(Global.DataFieldNames.AllowInternetOrder);
            templateDt.Columns.Add(Global.DataFieldNames.AllowAddToCart);
            templateDt.Columns.Add(Global.DataFieldNames.AllowBuyNow);

            var wishListController = new WishListController();
            // The GUID comes straight from the query string. The braced "B" form that
            // BindWishListGrid writes into its links is accepted by this constructor.
            var wl = wishListController.GetWishList(new Guid(Request.QueryString[Global.QueryStringKeys.WishListGUID]));

            // An unknown GUID, or a list from another portal, returns early. The labels stay empty
            // and the detail grid is never bound.
            if (wl == null || wl.PortalID != this.PortalId)
            {
                return;
            }

            // Save WishList ID in session
            SessionStore.SetValue(Global.SessionKeys.WishListID + this.PortalId, wl.WishListID);

            // Materialized once, because the list is walked twice: once for the product IDs passed
            // to the ratings query, and once for the row loop.
            var wishListDetailViews = wishListDetailController.GetWishListDetailViews(wl.WishListID).ToList();
            // Keyed by ProductVariantID. Each row reads it to show how many of that variant have
            // already been ordered, and a missing key counts as 0.
            var orderedWishListDetailCount = wishListDetailController.GetOrderedWishListDetailCount(wl.WishListID);

            var productReviewController = new ProductReviewController();
            // Ratings for every listed product come back in one query. They are read later as
            // key/value pairs keyed by product ID.
            var ratings = productReviewController.GetProductAverageOverallRatings(wishListDetailViews.Select(x => x.Product.ProductID).ToList());

            // Used only by the tax estimates, which run only when prices are displayed including
            // tax.
            var defaultCountryCode = Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code;

            NameLabel.Text = Server.HtmlEncode(wl.Name);

            // Name parts are HTML-encoded because Label renders its Text unencoded.
            RegistrantLabel.Text = Server.HtmlEncode(wl.RegistrantFirstName + " " + wl.RegistrantLastName);
            
            // The second registrant is appended when either of their name parts is non-empty,
            // giving for example "Ann Lee, Bo Kim".
            if(!String.IsNullOrEmpty(wl.Registrant2FirstName) || !String.IsNullOrEmpty(wl.Registrant2LastName)) 
            {
                RegistrantLabel.Text += Server.HtmlEncode(", " + wl.Registrant2FirstName + " " + wl.Registrant2LastName);
            }

            // The custom format puts the month first. The "/" placeholder is replaced by the
            // current culture's date separator.
            EventDateLabel.Text = wl.EventDate.HasValue ? wl.EventDate.Value.ToString("MM/dd/yyyy") : "";

            // The location is built from up to three parts joined by ", ": country, region, then
            // city. Each name comes from the portal's list entries first, and the ISO lookup is
            // used only when no list entry exists.
            if (!String.IsNullOrEmpty(wl.EventCountryCode))
            {
                var li = listController.GetListEntryInfo(Global.ListNames.Country, wl.EventCountryCode);
                EventLocationLabel.Text =  li != null
                                        ? li.Text
                                        : Country.GetCountryByIsoAlpha2Code(wl.EventCountryCode).Name;
            }
            if (!String.IsNullOrEmpty(wl.EventSubdivisionCode))
            {
                // Region entries are stored under the parent key of the country list name, a colon
                // and the country code. The match is made on the entry's Value against the
                // subdivision code.
                var subdivision = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wl.EventCountryCode).Where(r => r.Value == wl.EventSubdivisionCode).FirstOrDefault();
                EventLocationLabel.Text += ", " + (subdivision != null ? subdivision.Text : Subdivision.GetSubdivisionByIsoCode(wl.EventSubdivisionCode).Name);
            }
            if (!String.IsNullOrEmpty(wl.EventCity))
            {
                EventLocationLabel.Text += ", " + Server.HtmlEncode(wl.EventCity);
            }

            // The message is first resolved for the current content locale, then encoded before
            // display.
            PersonalMessageLabel.Text = Server.HtmlEncode(ContentLocale.GetValue(wl.PersonalMessage));

            foreach (var wishListDetailView in wishListDetailViews)
            {                
                var variant = wishListDetailView.ProductVariant;
                var p = wishListDetailView.Product;

                // Entries whose product fails the purchase-availability check for this user and
                // address, or that have no variant, are dropped silently. The grid can therefore
                // show fewer rows than the wish list holds.
                if (productController.IsAvailableForPurchase(p, null, this.UserInfo, Request.UserHostAddress, this.PortalId) && variant != null)
                {
                    var dr = templateDt.NewRow();

                    dr[Global.DataFieldNames.WishListDetailID] = wishListDetailView.WishListDetail.WishListDetailID;
                    dr[Global.DataFieldNames.ProductVariantID] = variant.ProductVariantID;
                    dr[Global.DataFieldNames.ProductVariantName] = ContentLocale.GetValue(p.Name);
                    dr[Global.DataFieldNames.ProductName] = ContentLocale.GetValue(p.Name);
                    
                    // The variant's own default item gallery is preferred, and the product's
                    // default gallery is the fallback. Without either, the thumbnail is hidden.
                    var gallery = galleryController.GetDefaultGalleryByProductVariant(variant.ProductVariantID, GalleryFormatType.Item);

                    if (gallery == null)
                    {
                        gallery = galleryController.GetDefaultGalleryByProduct(p.ProductID, GalleryFormatType.Item);
                    }

                    // The width comes from configuration and is set even when no image is found.
                    dr[Global.DataFieldNames.ProductImageThumbnailWidth] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (gallery != null)
                    {
                        // The URL is made of the portals base path, the portal ID, the gallery
                        // resource folder and the localized media file name, joined with "/".
                        dr[Global.DataFieldNames.ProductImageThumbnailUrl] = Global.BaseFilePaths.Portals + PortalId + "/" + Global.FilePaths.GalleryResource + "/" + ContentLocale.GetValue(gallery.MediaFile);
                        dr[Global.DataFieldNames.ProductImageThumbnailAlternateText] = ContentLocale.GetValue(gallery.AlternateText);
                        dr[Global.DataFieldNames.ShowProductImageThumbnail] = true;
                    }
                    else
                    {
                        dr[Global.DataFieldNames.ShowProductImageThumbnail] = false;
                    }
                    var productQueryValues = new List<string>();
                    // The product ID is combined with the product's URL name, or with its name
                    // when the URL name is empty, by Util.OptimizeQueryValue. The result is
                    // URL-encoded.
                    productQueryValues.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));

                    // A non-empty ProductDetailUrl is parsed as a numeric tab ID and localized.
                    // Int32.Parse throws if it is not a number. Otherwise the tab found in
                    // Page_Init is used.
                    dr[Global.DataFieldNames.ProductUrl] = Globals.NavigateURL(String.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(Int32.Parse(p.ProductDetailUrl), this.PortalId), "", productQueryValues.ToArray());
                    dr[Global.DataFieldNames.ProductSku] = dr[Global.DataFieldNames.VariantSku];
                    // The summary is stored HTML-decoded, so the grid template decides how it is
                    // rendered.
                    dr[Global.DataFieldNames.ProductSummary] =  Server.HtmlDecode(ContentLocale.GetValue(p.Summary));
                    dr[Global.DataFieldNames.ShowProductSummary] = true;

                    // Only parts that are not deleted, are selected and have a positive default
                    // quantity are combined into the variant. The Combined* price values read
                    // below therefore include them.
                    var productParts = variant.ActiveProductComponents.SelectMany(pc => pc.ProductParts).Where(
                        pp => !pp.Deleted && pp.Selected && pp.DefaultQuantity > 0).ToList();
                    variant.Combine(productParts);

                    // The variant is calculated at its own DefaultQuantity, then each part at the
                    // part quantity multiplied by that default. For example, a part quantity of 2
                    // with a variant default of 3 calculates the part at 6. These calls must come
                    // before any Combined* value is read.
                    CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);

                    productParts.ForEach(delegate(ProductPart productPart)
                    {
                        CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                    });

                    // Tax is estimated only in the tax-inclusive display mode, for the product and
                    // for each distinct combined variant. The *WithTax values below are read only
                    // in this same mode.
                    if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                    {
                        taxClassController.EstimateProductTax(p, variant, null, null, null, this.PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web);

                        variant.CombinedProductVariants.Distinct().ToList().ForEach(
                         delegate(ProductVariant combinedVariant)
                        {
                            taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, this.PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web);
                        });
                    }

                    // A rating is shown only when reviews are active in configuration and this
                    // product allows reviews. Otherwise the row carries 0 and a hidden flag.
                    if (Configuration.ProductReviewsActive && p.AllowProductReview)
                    {
                        dr[Global.DataFieldNames.ShowProductOverallRating] = true;
                        // A product with no rating shows 0. System.Math.Round rounds halves to even, so
                        // 2.5 becomes 2 and 3.5 becomes 4.
                        dr[Global.DataFieldNames.ProductOverallRating] = !ratings.Any(pr => pr.Key == p.ProductID) ? 0 : System.Math.Round(ratings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value); // rating not found implies rating of 0
                    }
                    else
                    {
                        dr[Global.DataFieldNames.ShowProductOverallRating] = false;
                        dr[Global.DataFieldNames.ProductOverallRating] = 0;
                    }

                    // A promotion price fills the withheld-price text and sets the description to
                    // the average-price string. The flag may still be cleared later when the
                    // product hides prices.
                    if (variant.CombinedPromotionPrice.HasValue)
                    {
                        dr[Global.DataFieldNames.ShowPriceWithheldText] = true;
                        // In tax-inclusive mode both the net and the with-tax amounts are passed
                        // to FormatCurrency. In the other mode only the net amount is passed.
                        dr[Global.DataFieldNames.WithheldPriceText] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? 
                            CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) :
                            CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPromotionPrice.Value);
                        dr[Global.DataFieldNames.PriceDescription] = LocalizedStrings.AvgPrice;
                    }
                    else
                    {
                        dr[Global.DataFieldNames.ShowPriceWithheldText] = false;
                        dr[Global.DataFieldNames.WithheldPriceText] = "";
                        dr[Global.DataFieldNames.WithheldSavingsText] = "";
                    }

                    // MSRP text is filled only when the combined variant has an MSRP. Its flag is
                    // later combined with the product's ShowMSRP setting.
                    if (variant.CombinedMSRP.HasValue)
                    {
                        dr[Global.DataFieldNames.ShowPriceMSRP] = true;
                        dr[Global.DataFieldNames.MSRPText] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? 
                            CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedMSRP.Value, variant.CombinedMSRPWithTax.Value) :
                            CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedMSRP.Value);
                    }
                    else
                    {
                        dr[Global.DataFieldNames.ShowPriceMSRP] = false;
                        dr[Global.DataFieldNames.MSRPText] = "";
                    }

                    // The formatted combined price is always set here. Custom price text further
                    // down can replace it.
                    dr[Global.DataFieldNames.ShowPriceText] = true;
                    dr[Global.DataFieldNames.PriceText] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? 
                        CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) :
                        CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPrice);

                    // An interval of 0 means not recurring. An interval of 1 passes an empty
                    // count, so only the type name appears. An interval of 3 passes "3" together
                    // with the localized type name into the shared format string.
                    if (variant.RecurringInterval == 0)
                    {
                        dr[Global.DataFieldNames.RecurringInterval] = "";
                    }
                    else
                    {
                        dr[Global.DataFieldNames.RecurringInterval] = String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : variant.RecurringInterval.ToString(), Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    // Recurring and savings visibility start as copies of ShowPriceText, which is
                    // true at this point. The custom price text block can clear both.
                    dr[Global.DataFieldNames.ShowPriceRecurring] = dr[Global.DataFieldNames.ShowPriceText];

                    dr[Global.DataFieldNames.ShowPriceSavings] = dr[Global.DataFieldNames.ShowPriceText];
                    // The percentage is rounded up. A fraction of 0.125 gives Ceiling(12.5) = 13
                    // and so shows "(13%)". The tax-inclusive mode uses the with-tax amount and
                    // percentage.
                    if (variant.CombinedSavings > 0)
                    {
                        dr[Global.DataFieldNames.SavingsText] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? 
                            CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(variant.CombinedPercentSavingsWithTax * 100) + "%)" :
                            CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedSavings) + " (" + System.Math.Ceiling(variant.CombinedPercentSavings * 100) + "%)";
                        dr[Global.DataFieldNames.ShowPercentSavings] = true;
                    }
                    else
                    {
                        dr[Global.DataFieldNames.SavingsText] = "";
                        dr[Global.DataFieldNames.ShowPercentSavings] = false;
                    }

                    // Non-empty custom price text for the content locale replaces the formatted
                    // price. It also blanks the savings and MSRP text and hides the savings and
                    // recurring lines.
                    if (!String.IsNullOrEmpty(ContentLocale.GetValue(variant.PriceText)))
                    {
                        dr[Global.DataFieldNames.PriceText] = ContentLocale.GetValue(variant.PriceText);
                        dr[Global.DataFieldNames.ShowPriceText] = true;
                        dr[Global.DataFieldNames.ShowPriceSavings] = false;
                        dr[Global.DataFieldNames.SavingsText] = "";
                        dr[Global.DataFieldNames.MSRPText] = "";
                        dr[Global.DataFieldNames.ShowPriceRecurring] = false;
                    }

                    // The row starts with a default quantity of 1 and no ordering links. The
                    // ordering block below can raise the quantity to the variant's minimum.
                    dr[Global.DataFieldNames.DefaultQuantity] = 1;
                    dr[Global.DataFieldNames.ShowQuantity] = true;
                    dr[Global.DataFieldNames.AddToCartUrlText] = "";
                    dr[Global.DataFieldNames.BuyNowUrlText] = "";

                    // Ordering is offered only when internet orders are allowed, both the product
                    // and variant have no dynamic form code, and stock is counted per item.
                    if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.None && new Code(variant.DynamicFormCode).Type == CodeType.None && variant.InventoryUnitType == (byte)InventoryUnitType.Item)
                    {
                        dr[Global.DataFieldNames.AllowInternetOrder] = true;
                        dr[Global.DataFieldNames.ShowAddToCart] = true;
                        dr[Global.DataFieldNames.ShowBuyNow] = true;

                        // A minimum order quantity becomes both the row's default quantity and its
                        // lower bound.
                        if (variant.MinOrderQuantity != null)
                        {
                            dr[Global.DataFieldNames.DefaultQuantity] = variant.MinOrderQuantity.Value.ToString();
                            dr[Global.DataFieldNames.MinOrderQuantity] = variant.MinOrderQuantity.Value;
                        }

                        if (variant.MaxOrderQuantity != null)
                        {
                            // This maximum can be overwritten below by the inventory cap when
                            // stock limits the order.
                            dr[Global.DataFieldNames.MaxOrderQuantity] = variant.MaxOrderQuantity.Value.ToString();
                        }

                        // Quantity is fixed only when a minimum is set and the maximum equals it,
                        // for example min 5 and max 5. Min 5 with no maximum, or with max 10,
                        // still allows selection.
                        if (variant.MinOrderQuantity == null || (variant.MaxOrderQuantity != variant.MinOrderQuantity))
                        {
                            dr[Global.DataFieldNames.AllowQuantitySelection] = true;
                        }
                        else
                        {
                            dr[Global.DataFieldNames.AllowQuantitySelection] = false;
                        }

                        // The cap is the variant's own inventory when it has one. Otherwise it is
                        // the smallest floor(part stock / part minimum, default 1) over the parts
                        // that track stock and do not allow purchase when empty. For example,
                        // parts with stock 10 and minimum 3, and stock 7 and minimum 1, give 3 and
                        // 7, so the cap is 3.
                        var maxDerivativeProductPartInventory = variant.Inventory;

                        if (maxDerivativeProductPartInventory == null)
                        {
                            foreach (var productPart in productParts)
                            {
                                if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehaviorType.AllowPurchase)
                                {
                                    var productPartMinimumQuantity = productPart.MinOrderQuantity ?? 1;
                                    var derivativeQuantity = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / productPartMinimumQuantity);
                                    if (maxDerivativeProductPartInventory != null)
                                    {
                                        if (derivativeQuantity < maxDerivativeProductPartInventory.Value)
                                        {
                                            maxDerivativeProductPartInventory = derivativeQuantity;
                                        }
                                    }
                                    else
                                    {
                                        maxDerivativeProductPartInventory = derivativeQuantity;
                                    }
                                }
                            }
                        }

                        var variantDefaultQuantity = variant.DefaultQuantity;

                        // No cap means buying is allowed without a stock limit. A cap at or above
                        // the variant's DefaultQuantity allows buying and becomes the row's
                        // MaxOrderQuantity. For example, a cap of 3 with a default of 1 gives a
                        // maximum of "3". A smaller cap blocks both buttons.
                        if (maxDerivativeProductPartInventory == null)
                        {
                            dr[Global.DataFieldNames.AllowAddToCart] = true;
                            dr[Global.DataFieldNames.AllowBuyNow] = true;
                        }
                        else if (maxDerivativeProductPartInventory != null && maxDerivativeProductPartInventory >= variantDefaultQuantity)
                        {
                            dr[Global.DataFieldNames.AllowAddToCart] = true;
                            dr[Global.DataFieldNames.AllowBuyNow] = true;
                            dr[Global.DataFieldNames.MaxOrderQuantity] = maxDerivativeProductPartInventory.Value.ToString();
                        }
                        else
                        {
                            dr[Global.DataFieldNames.AllowAddToCart] = false;
                            dr[Global.DataFieldNames.AllowBuyNow] = false;
                        }

                        // The variant-level availability check runs last, so it can turn off both
                        // buttons even when stock allows them.
                        if (!productVariantController.IsAvailableForPurchase(variant, null, this.UserInfo, Request.UserHostAddress, this.PortalId))
                        {
                            dr[Global.DataFieldNames.AllowAddToCart] = false;
                            dr[Global.DataFieldNames.AllowBuyNow] = false;
                        }
                    }
                    else
                    {
                        // Rows that cannot be ordered online hide and disable every cart control.
                        // Their quantity bounds stay unset.
                        dr[Global.DataFieldNames.AllowInternetOrder] = false;
                        dr[Global.DataFieldNames.ShowAddToCart] = false;
                        dr[Global.DataFieldNames.ShowBuyNow] = false;
                        dr[Global.DataFieldNames.AllowAddToCart] = false;
                        dr[Global.DataFieldNames.AllowBuyNow] = false;
                    }

                    // Each flag computed above is ANDed with the product's own display switch, so
                    // a product setting can only hide an element, never show one. The savings-text
                    // flag is gated by ShowPrice.
                    dr[Global.DataFieldNames.ShowPriceSavingsText] = (bool)dr[Global.DataFieldNames.ShowPriceSavings] && p.ShowPrice;
                    dr[Global.DataFieldNames.ShowPriceWithheldText] = (bool)dr[Global.DataFieldNames.ShowPriceWithheldText] && p.ShowPrice;
                    dr[Global.DataFieldNames.ShowPercentSavings] = (bool)dr[Global.DataFieldNames.ShowPercentSavings] && p.ShowSavings;
                    dr[Global.DataFieldNames.ShowPriceMSRP] = (bool)dr[Global.DataFieldNames.ShowPriceMSRP] && p.ShowMSRP;
                    dr[Global.DataFieldNames.ShowQuantity] = (bool)dr[Global.DataFieldNames.ShowQuantity] && p.ShowQuantity;
                    dr[Global.DataFieldNames.ShowAddToCart] = (bool)dr[Global.DataFieldNames.ShowAddToCart] && p.ShowAddToCart;
                    dr[Global.DataFieldNames.ShowBuyNow] = (bool)dr[Global.DataFieldNames.ShowBuyNow] && p.ShowBuyNow;

                    // The desired quantity comes from the wish-list entry. The ordered count comes
                    // from the dictionary read earlier, with 0 when the variant has no orders.
                    dr[Global.DataFieldNames.NumberOfWishes] = wishListDetailView.WishListDetail.DesiredQuantity;

                    dr[Global.DataFieldNames.NumberOfOrderedWishes] = (!orderedWishListDetailCount.ContainsKey(wishListDetailView.WishListDetail.ProductVariantID) ? 0 : orderedWishListDetailCount[wishListDetailView.WishListDetail.ProductVariantID]);

                    templateDt.Rows.Add(dr);
                }
            }

            // The grid binds through the table's DefaultView, so this sort orders the rows by
            // product name. That order also decides which rows fall on each page.
            templateDt.DefaultView.Sort = Global.DataFieldNames.ProductName;
            this.WishListDetailGridView.DataSource = templateDt;
            this.WishListDetailGridView.DataBind();
        }

        protected void SearchLinkButton_Click(Object sender, EventArgs e)
        {
            // Results return to the first page so a new search does not open on a page index left
            // over from earlier results.
            WishListGridView.SetPageIndex(0);
            BindWishListGrid();
        }

        /// <summary>
        /// Queries the published wish lists for this portal, the selected type and the search text,
        /// and flattens each into display strings. The table is kept in ViewState, and then bound
        /// through GetWishListTable so the saved sort applies.
        /// </summary>
        private void BindWishListGrid()
        {
            var dt = new DataTable();
            dt.Columns.Add(Global.DataFieldNames.WishListName);
            dt.Columns.Add(Global.DataFieldNames.WishListUrl);
            dt.Columns.Add(Global.DataFieldNames.RegistrantName);
            dt.Columns.Add(Global.DataFieldNames.EventDate);
            dt.Columns.Add(Global.DataFieldNames.EventLocation);

            // SelectedValue is parsed as an integer and converted to WishListType. It must
            // therefore be one of the numeric radio values.
            foreach (var wl in new WishListController().GetPublishedWishListsByFilter(this.PortalId, (WishListType)Enum.ToObject(typeof(WishListType), Int32.Parse(TypeRadioButtonList.SelectedValue)), SearchTextBox.Text))
            {

                var dr = dt.NewRow();
                dr[Global.DataFieldNames.WishListName] = wl.Name;
                // Each row links back to this same tab with the GUID in braced "B" form,
                // URL-encoded. Page_Load reads it from there to open detail mode.
                dr[Global.DataFieldNames.WishListUrl] = Globals.NavigateURL(PortalSettings.ActiveTab.TabID, "", Global.QueryStringKeys.WishListGUID + "=" + Server.UrlEncode(wl.WishListGUID.ToString("B")));
                dr[Global.DataFieldNames.RegistrantName] = wl.RegistrantFirstName + " " + wl.RegistrantLastName;
                // In the results, a second registrant is appended only when their first name is
                // non-empty.
                if (!String.IsNullOrEmpty(wl.Registrant2FirstName))
                {
                    dr[Global.DataFieldNames.RegistrantName] += ", " + wl.Registrant2FirstName + " " + wl.Registrant2LastName;
                }
                dr[Global.DataFieldNames.EventDate] = wl.EventDate.HasValue ? wl.EventDate.Value.ToString("MM/dd/yyyy") : "";
                dr[Global.DataFieldNames.EventLocation] = "";
                // Builds the same country, region and city sequence as the detail header, but
                // writes it into the row's location column.
                if (!String.IsNullOrEmpty(wl.EventCountryCode))
                {
                    var li = listController.GetListEntryInfo(Global.ListNames.Country, wl.EventCountryCode);
                    dr[Global.DataFieldNames.EventLocation] = li != null
                                                      ? li.Text
                                                      : Country.GetCountryByIsoAlpha2Code(wl.EventCountryCode).Name;
                }
                if (!String.IsNullOrEmpty(wl.EventSubdivisionCode))
                {
                    var subdivision = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wl.EventCountryCode).Where(r => r.Value == wl.EventSubdivisionCode).FirstOrDefault();
                    dr[Global.DataFieldNames.EventLocation] += ", " + (subdivision != null ? subdivision.Text : Subdivision.GetSubdivisionByIsoCode(wl.EventSubdivisionCode).Name);
                }
                if (!String.IsNullOrEmpty(wl.EventCity))
                {
                    dr[Global.DataFieldNames.EventLocation] += ", " + wl.EventCity;
                }

                dt.Rows.Add(dr);
            }

            // Storing the table in ViewState lets WishListGridView_Sorting re-sort on postback
            // without querying again. It also means the whole result set travels with the page.
            ViewState[Global.DataFieldNames.WishListDataTable] = dt;
            WishListGridView.DataSource = GetWishListTable();
            WishListGridView.DataBind();
        }

        /// <summary>
        /// Nothing happens until a search has stored a table. Clicking the column already sorted
        /// flips its direction, while a new column takes the direction supplied by the event.
        /// </summary>
        protected void WishListGridView_Sorting(Object sender, GridViewSortEventArgs e)
        {
            var dt = (DataTable)ViewState[Global.DataFieldNames.WishListDataTable];

            if (dt != null)
            {
                // For example, with EventDate stored as ascending, clicking EventDate again
                // switches to descending. Clicking RegistrantName instead keeps the event's
                // direction.
                if (e.SortExpression == (string)ViewState[Global.DataFieldNames.SortExpression])
                {
                    e.SortDirection = (SortDirection)ViewState[Global.DataFieldNames.GridViewSortDirection] == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
                }
                ViewState[Global.DataFieldNames.SortExpression] = e.SortExpression;
                ViewState[Global.DataFieldNames.GridViewSortDirection] = e.SortDirection;
                WishListGridView.DataSource = GetWishListTable();
                WishListGridView.DataBind();
            }
        }

        /// <summary>
        /// Wraps the stored table in a DataView sorted by the saved expression and direction. It
        /// returns null when no search has run.
        /// </summary>
        private DataView GetWishListTable()
        {
            var dt = (DataTable)ViewState[Global.DataFieldNames.WishListDataTable];

            if (dt != null)
            {
                // On first use the sort defaults to WishListName ascending, which produces a sort
                // string like "<column> ASC". Because every column is a string, dates sort as
                // text.
                if (ViewState[Global.DataFieldNames.SortExpression] == null)
                {
                    ViewState[Global.DataFieldNames.SortExpression] = Global.DataFieldNames.WishListName;
                    ViewState[Global.DataFieldNames.GridViewSortDirection] = SortDirection.Ascending;
                }

                return new DataView(dt)
				{
					Sort = ViewState[Global.DataFieldNames.SortExpression] +
						   ((SortDirection)ViewState[Global.DataFieldNames.GridViewSortDirection] == SortDirection.Ascending ? " ASC" : " DESC")
				};
            }

            return null;
        }

        /// <summary>
        /// Clears the selection and moves to the new page. The details are then rebuilt from the
        /// data layer because the detail table is not kept between requests.
        /// </summary>
        protected void WishListDetailGridView_PageIndexChanging(Object sender, GridViewPageEventArgs e)
        {
            WishListDetailGridView.SelectedIndex = -1;
            WishListDetailGridView.PageIndex = e.NewPageIndex;

            LoadWishListDetails();
        }

        /// <summary>
        /// Handles add-to-cart and buy-now. The command argument must parse as a variant ID, and
        /// the handler redirects to that product's detail page carrying the action and the
        /// quantity.
        /// </summary>
        protected void WishListDetailGridView_RowCommand(Object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == Global.CommandNames.AddToCart || e.CommandName == Global.CommandNames.BuyNow)
            {
                var productVariant = new ProductVariantController().GetProductVariant(Int32.Parse((string)e.CommandArgument));
                var product = new ProductController().GetProduct(productVariant.ProductID);

                var productQueryValues = new List<string>();
                productQueryValues.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                if (e.CommandName == Global.CommandNames.AddToCart)
                {
                    productQueryValues.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCartFromProductDetail);
                    // With in-place add-to-cart configured, the current raw URL is passed as the
                    // return URL so the detail page can send the user back.
                    if (Configuration.WishListAddToCartInPlace)
                    {
                        productQueryValues.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
                    }
                }
                else
                {
                    productQueryValues.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.BuyNowFromProductDetail);
                }

                // The quantity box is looked up in the same container as the clicked button. If it
                // is missing, no quantity is sent, and if the control found is of another type,
                // the cast throws.
                var quantityTextBox = (DnnNumericTextBox)((Control)e.CommandSource).Parent.FindControl(Global.WebFormControlNames.Quantity);

                if (quantityTextBox != null)
                {
                    productQueryValues.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + quantityTextBox.Text);
                }

                // Uses the same tab choice as the product links in LoadWishListDetails. Passing
                // false to Redirect keeps the response from being ended at this point.
                Response.Redirect(Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(Int32.Parse(product.ProductDetailUrl), this.PortalId), "", productQueryValues.ToArray()), false);
            }
        }

        #endregion Methods
    }
}
