/*
 * A DotNetNuke user control that lets visitors search the current portal's published wish lists
 * and open one list to see its items with prices, ratings, inventory and order buttons. Page_Load
 * picks a mode on the first request: if the wish-list GUID query-string key is present it shows
 * the detail panel and calls BindWishListDetail, and otherwise it shows the search panel. A search
 * fills a DataTable that is kept in ViewState under "WishListDataSource".
 * GetSortedWishListGridViewData and the sorting handler re-sort that table by a column and
 * direction, also kept in ViewState, without querying again. A detail-grid row command redirects
 * to the product detail tab with a page action, the entered quantity and, if configured, a return
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Services.Localization;
using Fenrotor.Globalization;
using System.IO;
using Fenrotor.Data.Dnn;
using DotNetNuke.Common;
using Telerik.Web.UI;
using DotNetNuke.Web.UI.WebControls;
using System.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard1
{
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Tab ID of the default product detail page, resolved in Page_Init. Item links and the
        /// row-command redirect use it when a product has no ProductDetailUrl of its own.
        /// </summary>
        private int productDetailTabID;
        /// <summary>
        /// Shared by both bind methods to look up the country and region list entries that supply
        /// the event location text.
        /// </summary>
        private DotNetNuke.Common.Lists.ListController listController = new DotNetNuke.Common.Lists.ListController();

        /// <summary>
        /// Controls declared in the matching .ascx markup; ASP.NET assigns each field by its
        /// control ID.
        /// </summary>
        protected System.Web.UI.WebControls.Panel SearchPanel;
        protected DotNetNuke.UI.UserControls.LabelControl TypeLabelControl;
        protected System.Web.UI.WebControls.RadioButtonList TypeRadioButtonList;
        protected DotNetNuke.UI.UserControls.LabelControl SearchLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator SearchRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox SearchTextBox;
        protected System.Web.UI.WebControls.LinkButton SearchLinkButton;
        protected System.Web.UI.WebControls.GridView WishListGridView;
        protected System.Web.UI.WebControls.Panel WishListDetailPanel;
        protected System.Web.UI.WebControls.Label NameLabel;
        protected System.Web.UI.WebControls.Label PersonalMessageLabel;
        protected DotNetNuke.UI.UserControls.LabelControl RegistrantLabelControl;
        protected System.Web.UI.WebControls.Label RegistrantLabel;
        protected DotNetNuke.UI.UserControls.LabelControl EventDateLabelControl;
        protected System.Web.UI.WebControls.Label EventDateLabel;
        protected DotNetNuke.UI.UserControls.LabelControl EventLocationLabelControl;
        protected System.Web.UI.WebControls.Label EventLocationLabel;
        protected System.Web.UI.WebControls.GridView WishListDetailGridView;

        /// <summary>
        /// Runs before Page_Load, so the tab ID is ready for the detail binding that Page_Load may
        /// start and for later postback handlers.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Points the resource file at this control's own .ascx name. With no control ID, the
            // file name from the virtual path (for example Display.ascx) is appended to the path.
            // Otherwise the ID segment of the path is replaced with that name. The grid
            // localization and the GetString calls that use LocalResourceFile below depend on this
            // running first.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            // Header localization runs on every request, postbacks included, because the grid
            // columns are not localized by anything else here.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref WishListGridView, this.LocalResourceFile);
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref WishListDetailGridView, this.LocalResourceFile);

            // On postbacks the radio text and panel visibility come back from view state, so this
            // setup runs only on the first request.
            if (!this.IsPostBack)
            {
                foreach (ListItem li in TypeRadioButtonList.Items)
                {
                    // Each option's Value serves as the resource key for its text and, in
                    // BindWishListGrid, as the integer parsed into WishListType.
                    li.Text = Localization.GetString(li.Value, Global.FilePaths.LocalWishListTypeResourceFile);
                }

                // A non-empty wish-list GUID in the query string selects detail mode, which is the
                // case for the links built in BindWishListGrid.
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListGUID]))
                {
                    SearchPanel.Visible = false;
                    WishListDetailPanel.Visible = true;

                    // The detail grid is bound here and again on each page change. The data is
                    // rebuilt from the query string every time rather than kept in view state.
                    BindWishListDetail();
                }
                else
                {
                    SearchPanel.Visible = true;
                    WishListDetailPanel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Builds one DataTable row of display strings and flags for each item the visitor can buy,
        /// and binds the detail grid to it. It needs the GUID query-string value to parse as a
        /// Guid, otherwise the Guid constructor throws. The labels above the grid are filled from
        /// the same wish list.
        /// </summary>
        private void BindWishListDetail()
        {
            Fenrotor.Business.Fenrotor.SolmeTec.Product product;
            Fenrotor.Business.Fenrotor.SolmeTec.Gallery gallery;
            Fenrotor.Business.Fenrotor.SolmeTec.ProductController productController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController();
            Fenrotor.Business.Fenrotor.SolmeTec.GalleryController galleryController = new Fenrotor.Business.Fenrotor.SolmeTec.GalleryController();
            Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController productVariantController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController();
            Fenrotor.Business.Fenrotor.SolmeTec.WishListDetailController wishListDetailController = new Fenrotor.Business.Fenrotor.SolmeTec.WishListDetailController();
            Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController taxClassController = new Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController();

            // Columns added without a type hold strings, so flags such as ShowImage or AllowOrder
            // are stored as the text "True" or "False".
            DataTable ds = new DataTable();
            ds.Columns.Add("WishListDetailID", typeof(int));
            ds.Columns.Add("ProductVariantID", typeof(int));
            ds.Columns.Add("Name");
            ds.Columns.Add("AlternateText");
            ds.Columns.Add("ItemURL");
            ds.Columns.Add("ImageSrc");
            ds.Columns.Add("ImageAlternateText");
            ds.Columns.Add("ShowImage");
            ds.Columns.Add("ThumbnailWidth", typeof(Unit));
            ds.Columns.Add("ImageURL");
            ds.Columns.Add("AverageOverallRating", typeof(decimal));
            ds.Columns.Add("ShowAverageOverallRating");
            ds.Columns.Add("ShowSalesPromotion");
            ds.Columns.Add("ShowPriceInCart");
            ds.Columns.Add("SalesPriceText");
            ds.Columns.Add("RecurringBillingInfoText");
            ds.Columns.Add("ShowSalesPrice");
            ds.Columns.Add("PriceText");
            ds.Columns.Add("ShortDescription");
            ds.Columns.Add("SavingsText");
            ds.Columns.Add("ShowSavingsText");
            ds.Columns.Add("ShowMSRP");
            ds.Columns.Add("MSRPText");
            ds.Columns.Add("ShowRecurringBillingInfo");
            ds.Columns.Add("ShowMSRPInCart");
            ds.Columns.Add("RecurringInterval");
            ds.Columns.Add("ShowAllowOrder");
            ds.Columns.Add("MinPurchaseQuantity", typeof(double));
            ds.Columns.Add("ShowMinMaxOrderQuantities");
            ds.Columns.Add("ShowAllowBackOrder");
            ds.Columns.Add("ShowInventoryIcon");
            ds.Columns.Add("ShowInventoryMessage");
            ds.Columns.Add("MinPurchaseQuantityText");
            ds.Columns.Add("MaxPurchaseQuantityText");
            ds.Columns.Add("DesiredQuantity", typeof(double));
            ds.Columns.Add("OrderedQuantity");
            ds.Columns.Add("AllowOrder");
            ds.Columns.Add("AllowBackOrder");

            // Nothing is bound when no list matches the GUID or the list belongs to another
            // portal. In that case the labels and grid stay empty.
            Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = new Fenrotor.Business.Fenrotor.SolmeTec.WishListController().GetWishList(new Guid(Request.QueryString[Global.QueryStringKeys.WishListGUID]));
            if (wishList == null || wishList.PortalID != this.PortalId)
            {
                return;
            }

            // The key has the portal ID appended, so each portal keeps its own current wish-list
            // ID in the session.
            SessionStore.SetValue(Global.SessionKeys.WishListID + this.PortalId.ToString(), wishList.WishListID);

            // The views are materialized once because they are enumerated twice, once for the
            // rating lookup and once for the row loop.
            List<Fenrotor.Business.Fenrotor.SolmeTec.WishListDetailView> wishListDetails = wishListDetailController.GetWishListDetailViews(wishList.WishListID).ToList();
            Dictionary<int, int> orderedWishListDetailCount = wishListDetailController.GetOrderedWishListDetailCount(wishList.WishListID);
            // Ratings for all products in the list are fetched in one call, keyed by product ID.
            // Products without reviews have no entry.
            Dictionary<int, double> productAverageOverallRatings = new Fenrotor.Business.Fenrotor.SolmeTec.ProductReviewController().GetProductAverageOverallRatings(wishListDetails.Select(p => p.Product.ProductID).ToList());

            // Country code passed to tax estimation when prices are shown including tax.
            string defaultCountryCode = Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code;

            NameLabel.Text = wishList.Name;
            RegistrantLabel.Text = wishList.RegistrantFirstName + " " + wishList.RegistrantLastName;

            // A second registrant is appended with the localized conjunction when either of their
            // names is set, for example "Ann Lee and Bo Kim" if the resource text is "and".
            if (!string.IsNullOrEmpty(wishList.Registrant2FirstName) || !string.IsNullOrEmpty(wishList.Registrant2LastName))
            {
                RegistrantLabel.Text = RegistrantLabel.Text + " " + Localization.GetString("Conjunction_And.Text", this.LocalResourceFile) + ' ' + wishList.Registrant2FirstName + " " + wishList.Registrant2LastName;
            }

            // The date pattern comes from the shared resource file. A list without an event date
            // shows an empty label.
            EventDateLabel.Text = wishList.EventDate.HasValue ? wishList.EventDate.Value.ToString(Localization.GetString("DateFormat", Global.FilePaths.LocalSharedResourceFile)) : "";

            // The location text is built as country--region--city. Each part prefers the portal's
            // list entry and falls back to the globalization tables. If the country is empty but a
            // region is set, the text begins with "--".
            if (!string.IsNullOrEmpty(wishList.EventCountryCode))
            {
                DotNetNuke.Common.Lists.ListEntryInfo countryListEntry = listController.GetListEntryInfo(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country, wishList.EventCountryCode);
                EventLocationLabel.Text = countryListEntry == null ? Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(wishList.EventCountryCode).Name : countryListEntry.Text;
            }

            if (!string.IsNullOrEmpty(wishList.EventSubdivisionCode))
            {
                // Region entries are filtered by a parent key made of the Country list name, the
                // delimiter and the event country code, and then matched on the region code.
                DotNetNuke.Common.Lists.ListEntryInfo subdivisionListEntry = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + Global.ListNames.Delimiter + wishList.EventCountryCode).Where(r => r.Value == wishList.EventSubdivisionCode).FirstOrDefault();
                EventLocationLabel.Text = EventLocationLabel.Text + "--" + (subdivisionListEntry == null ? Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(wishList.EventSubdivisionCode).Name : subdivisionListEntry.Text);
            }

            if (!string.IsNullOrEmpty(wishList.EventCity))
            {
                EventLocationLabel.Text = EventLocationLabel.Text + "--" + wishList.EventCity;
            }

            // The localized message is HTML-encoded because a Label writes its Text into the page
            // as is.
            PersonalMessageLabel.Text = Server.HtmlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(wishList.PersonalMessage));

            foreach (WishListDetailView wishListDetail in wishListDetails)
            {
                Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant productVariant = wishListDetail.ProductVariant;
                product = wishListDetail.Product;

                // Items whose product isn't available to this user, address and portal, or that
                // have no variant, get no row. The grid can therefore show fewer items than the
                // list holds.
                if (productController.IsAvailableForPurchase(product, null, this.UserInfo, Request.UserHostAddress, this.PortalId) && productVariant != null)
                {
                    DataRow dr = ds.NewRow();
                    dr["WishListDetailID"] = wishListDetail.WishListDetail.WishListDetailID;
                    dr["ProductVariantID"] = productVariant.ProductVariantID;
                    dr["Name"] = ContentLocale.GetValue(product.Name);
                    dr["AlternateText"] = ContentLocale.GetValue(product.Name);

                    // The variant's own small gallery image is preferred, and the product's
                    // default small image is used when the variant has none.
                    gallery = galleryController.GetDefaultGalleryByProductVariant(productVariant.ProductVariantID, GalleryFormatType.Small);

                    if (gallery == null)
                    {
                        gallery = galleryController.GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Small);
                    }

                    dr["ThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                    if (gallery != null)
                    {
                        // Images are served from the portal's folder,
                        // ~/Data/Sites/{portalId}/images/, followed by the localized media file
                        // name.
                        dr["ImageSrc"] = "~/Data/Sites/" + this.PortalId + "/images/" + ContentLocale.GetValue(gallery.MediaFile);
                        dr["ImageAlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                        dr["ShowImage"] = true;
                    }
                    else
                    {
                        dr["ShowImage"] = false;
                    }

                    List<string> navUrlQueryStrings = new List<string>();
                    // The ProductID query value is built from the product ID together with its URL
                    // name, or its name when the URL name is empty. It is then URL-encoded.
                    navUrlQueryStrings.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                    // A set ProductDetailUrl holds a tab ID as text. It is parsed with int.Parse
                    // and localized, and the default product detail tab is used when it is empty.
                    dr["ItemURL"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), string.Empty, navUrlQueryStrings.ToArray());
                    dr["ImageURL"] = dr["ItemURL"];
                    // The summary is HTML-decoded so the template can render the stored markup.
                    dr["ShortDescription"] = Server.HtmlDecode(ContentLocale.GetValue(product.Summary));

                    // Only parts of active components that are not deleted, are selected and have
                    // a positive default quantity are combined into the variant. The Combined
                    // prices read below therefore cover the default bundle.
                    var productComponentParts = productVariant.ActiveProductComponents.SelectMany(c => c.ProductParts).Where(p => !p.Deleted && p.Selected && p.DefaultQuantity > 0);
                    var productParts = productComponentParts.ToList();
                    productVariant.Combine(productParts);

                    // The variant is priced at its default quantity. Each part is priced at its
                    // own quantity times that default, for example part quantity 2 with default 3
                    // gives 6. These calls run before any Combined price or savings is read below.
                    Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateProduct(productVariant, null, productVariant.DefaultQuantity, null, null, null, this.UserInfo, Request.UserHostAddress, PortalId);
                    productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * productVariant.DefaultQuantity, null, null, null, this.UserInfo, Request.UserHostAddress, PortalId));

                    // Tax is estimated only in include-tax mode, for the product and for each
                    // distinct combined variant. That is the only mode whose branches below read
                    // the WithTax values.
                    if (Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.IncludeTax)
                    {
                        // Estimate Tax
                        taxClassController.EstimateProductTax(product, productVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Customer);

                        // Estimate Tax by Combined Bundled Option Product Variants
                        productVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Customer));
                    }

                    // Product Reviews
                    if (Configuration.ProductReviewsActive && product.AllowProductReview)
                    {
                        // The average is rounded with Math.Round, which rounds halves to even, so
                        // 4.5 becomes 4 and 3.5 becomes 4. A product with no entry in the ratings
                        // shows 0.
                        dr["ShowAverageOverallRating"] = true;
                        dr["AverageOverallRating"] = productAverageOverallRatings.Where(pr => pr.Key == product.ProductID).Any() ? System.Math.Round(productAverageOverallRatings.Where(pr => pr.Key == product.ProductID).FirstOrDefault().Value) : 0;
                    }
                    else
                    {
                        // Reviews are off in configuration or not allowed for this product, so the
                        // rating is hidden and zeroed.
                        dr["ShowAverageOverallRating"] = false;
                        dr["AverageOverallRating"] = 0;
                    }

                    // Sales Promotions (and applicable pricing display)
                    if (productVariant.CombinedPromotionPrice.HasValue)
                    {
                        // A promotion price also turns on the sale-price and in-cart price flags.
                        // Without one all three are off and the text is empty.
                        dr["ShowSalesPromotion"] = true;

                        // In include-tax mode the two-argument FormatCurrency receives both the
                        // net and the with-tax amount.
                        dr["SalesPriceText"] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.IncludeTax
                            ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value)
                            : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPromotionPrice.Value);

                        dr["ShowSalesPrice"] = true;
                        dr["ShowPriceInCart"] = true;
                    }
                    else
                    {
                        dr["ShowSalesPromotion"] = false;
                        dr["SalesPriceText"] = "";
                        dr["ShowSalesPrice"] = false;
                        dr["ShowPriceInCart"] = false;
                    }

                    // Base MSRP
                    if (productVariant.CombinedMSRP.HasValue)
                    {
                        // The MSRP text and its in-cart flag are shown only when the combined MSRP
                        // has a value.
                        dr["ShowMSRP"] = true;
                        dr["MSRPText"] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.IncludeTax
                            ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedMSRP.Value, productVariant.CombinedMSRPWithTax.Value)
                            : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedMSRP.Value);
                        dr["ShowMSRPInCart"] = true;
                    }
                    else
                    {
                        dr["ShowMSRP"] = false;
                        dr["MSRPText"] = "";
                        dr["ShowMSRPInCart"] = false;
                    }

                    // "Base Price"
                    dr["PriceText"] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.IncludeTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPrice);

                    // Recurring Billing Intervals
                    if (productVariant.RecurringInterval == 0)
                    {
                        // An interval of 0 means the variant is not billed on a recurring basis,
                        // so no billing text is shown.
                        dr["RecurringInterval"] = "";
                    }
                    else
                    {
                        // The shared format receives the count as an empty string when the
                        // interval is 1 and as the number otherwise, for example 3. It also
                        // receives the interval type name, localized from its own resource file.
                        // The cast to object lets both branches of the conditional share a type.
                        dr["RecurringInterval"] = string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : (object)productVariant.RecurringInterval, Localization.GetString(productVariant.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    // The billing info text and its show flag both copy the interval text built
                    // above.
                    dr["RecurringBillingInfoText"] = dr["RecurringInterval"];

                    dr["ShowRecurringBillingInfo"] = dr["RecurringInterval"];


                    // Base Savings
                    if (productVariant.CombinedSavings > 0)
                    {
                        // The percentage is rounded up, so a combined savings fraction of 0.123
                        // becomes 12.3 and then displays as 13%.
                        dr["SavingsText"] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.IncludeTax
                            ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(productVariant.CombinedPercentSavingsWithTax * 100) + "%)"
                            : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedSavings) + " (" + System.Math.Ceiling(productVariant.CombinedPercentSavings * 100) + "%)";

                        dr["ShowSavingsText"] = true;
                    }
                    else
                    {
                        dr["SavingsText"] = "";
                        dr["ShowSavingsText"] = false;
                    }

                    // Defaults are a minimum of 1, blank min and max texts, and the min/max
                    // display turned on. The order branch below may override any of them.
                    dr["MinPurchaseQuantity"] = 1;
                    dr["ShowMinMaxOrderQuantities"] = true;
                    dr["MinPurchaseQuantityText"] = "";
                    dr["MaxPurchaseQuantityText"] = "";

                    // Simple Add to Cart/Allow Order
                    if (product.AllowInternetOrder
                        && new Code(product.DynamicFormCode).Type == CodeType.Unset
                        && new Code(productVariant.DynamicFormCode).Type == CodeType.Unset
                        && productVariant.InventoryUnitType == ((int)InventoryUnitType.Unit))
                    {
                        // Reached only when the product allows internet orders, neither the
                        // product nor the variant has a dynamic form code, and the variant's
                        // inventory unit type is Unit.
                        dr["ShowAllowOrder"] = true;
                        dr["ShowAllowBackOrder"] = true;
                        dr["AllowOrder"] = true;
                        dr["AllowBackOrder"] = true;
                        dr["ShowInventoryIcon"] = true;
                        dr["ShowInventoryMessage"] = true;

                        // A variant minimum replaces the default minimum of 1 and is also shown as
                        // text.
                        if (productVariant.MinOrderQuantity.HasValue)
                        {
                            dr["MinPurchaseQuantityText"] = productVariant.MinOrderQuantity.Value.ToString();
                            dr["MinPurchaseQuantity"] = productVariant.MinOrderQuantity.Value;
                        }

                        if (productVariant.MaxOrderQuantity.HasValue) { dr["MaxPurchaseQuantityText"] = productVariant.MaxOrderQuantity.Value.ToString(); }

                        // The min/max display is hidden when both limits are set and equal, for
                        // example 5 and 5, because the quantity is then fixed.
                        dr["ShowMinMaxOrderQuantities"] = (productVariant.MinOrderQuantity.HasValue && productVariant.MaxOrderQuantity == productVariant.MinOrderQuantity) ? false : true;

                        // A variant without its own inventory count takes one from its bundled
                        // parts below. The count stays null when none of them tracks inventory.
                        int? inventory = productVariant.Inventory;

                        if (!inventory.HasValue)
                        {
                            foreach (ProductPart productPart in productParts)
                            {
                                // Parts are skipped when they have no inventory count or their
                                // empty behavior is AllowOnDetailPageOnly.
                                if (productPart.ProductVariant.Inventory.HasValue && productPart.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehavior.AllowOnDetailPageOnly)
                                {
                                    int minPurchaseQuantity = productPart.MinOrderQuantity.HasValue ? productPart.MinOrderQuantity.Value : 1;
                                    // Each counted part limits the bundle to floor(inventory /
                                    // part minimum), and the smallest limit across parts wins. For
                                    // example, parts with 10 in stock and minimum 3, and 7 in
                                    // stock and minimum 1, give 3 and 7, so the inventory is 3.
                                    int availablePurchaseQuantity = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / minPurchaseQuantity);

                                    if (inventory.HasValue)
                                    {
                                        if (availablePurchaseQuantity < inventory.Value) { inventory = availablePurchaseQuantity; }
                                    }
                                    else
                                    {
                                        inventory = availablePurchaseQuantity;
                                    }
                                }
                            }
                        }

                        // Stock is compared against the variant's default quantity, the quantity
                        // the prices above were calculated for.
                        int defaultQuantity = productVariant.DefaultQuantity;

                        if (!inventory.HasValue)
                        {
                            // An untracked inventory never blocks ordering.
                            dr["AllowOrder"] = true;
                            dr["AllowBackOrder"] = true;
                        }
                        else if (inventory.HasValue && inventory.Value >= defaultQuantity)
                        {
                            // When stock covers the default quantity, the stock count replaces any
                            // maximum order quantity as the displayed maximum.
                            dr["AllowOrder"] = true;
                            dr["AllowBackOrder"] = true;
                            dr["MaxPurchaseQuantityText"] = inventory.Value.ToString();
                        }
                        else
                        {
                            // Stock below the default quantity, for example 2 against a default of
                            // 3, disables both order and back-order.
                            dr["AllowOrder"] = false;
                            dr["AllowBackOrder"] = false;
                        }

                        // The variant-level availability check runs last, so it can switch off
                        // ordering even when stock allows it.
                        if (!productVariantController.IsAvailableForPurchase(productVariant, null, this.UserInfo, Request.UserHostAddress, this.PortalId))
                        {
                            dr["AllowOrder"] = false;
                            dr["AllowBackOrder"] = false;
                        }
                    }
                    else
                    {
                        // Items that fail the simple-order conditions show no order buttons and no
                        // inventory indicators.
                        dr["ShowAllowOrder"] = false;
                        dr["ShowAllowBackOrder"] = false;
                        dr["AllowOrder"] = false;
                        dr["AllowBackOrder"] = false;
                        dr["ShowInventoryIcon"] = false;
                        dr["ShowInventoryMessage"] = false;
                    }

                    dr["DesiredQuantity"] = wishListDetail.WishListDetail.DesiredQuantity;
                    // The count of units already ordered is looked up by variant ID and is 0 when
                    // the variant has no orders.
                    dr["OrderedQuantity"] = orderedWishListDetailCount.ContainsKey(wishListDetail.WishListDetail.ProductVariantID) ? orderedWishListDetailCount[wishListDetail.WishListDetail.ProductVariantID] : 0;

                    ds.Rows.Add(dr);
                }
            }

            // Binding a DataTable uses its DefaultView, so the items with the highest desired
            // quantity are listed first.
            ds.DefaultView.Sort = "DesiredQuantity DESC";
            WishListDetailGridView.DataSource = ds;
            WishListDetailGridView.DataBind();
        }

        /// <summary>
        /// A new search starts on the first page before the results are bound.
        /// </summary>
        protected void SearchLinkButton_Click(object sender, System.EventArgs e)
        {
            WishListGridView.SetPageIndex(0);
            BindWishListGrid();
        }

        /// <summary>
        /// Builds the search results from the portal's published wish lists, filtered by the
        /// selected type and the search text. The table is stored in ViewState, and the grid is
        /// bound through the sorted view.
        /// </summary>
        private void BindWishListGrid()
        {
            DataTable ds = new DataTable();
            ds.Columns.Add("Name");
            ds.Columns.Add("URL");
            ds.Columns.Add("Registrant");
            ds.Columns.Add("EventDate");
            ds.Columns.Add("EventLocation");
            DataRow dr;
            string[] navUrlQueryStrings;

            // An option must be selected, because its value is parsed with int.Parse and converted
            // to WishListType.
            foreach (Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList in new WishListController().GetPublishedWishListsByFilter(this.PortalId, (WishListType)Enum.ToObject(typeof(WishListType), int.Parse(TypeRadioButtonList.SelectedValue)), SearchTextBox.Text))
            {
                dr = ds.NewRow();
                dr["Name"] = wishList.Name;

                // Each result links back to the current tab with the list's GUID, which makes
                // Page_Load open the detail panel.
                navUrlQueryStrings = new string[] { Global.QueryStringKeys.WishListGUID + "=" + Server.UrlEncode(wishList.WishListGUID.ToString()) };
                dr["URL"] = DotNetNuke.Common.Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, string.Empty, navUrlQueryStrings);

                dr["Registrant"] = wishList.RegistrantFirstName + " " + wishList.RegistrantLastName;

                // Here the second registrant is added only when their first name is set.
                if (!string.IsNullOrEmpty(wishList.Registrant2FirstName))
                {
                    dr["Registrant"] = dr["Registrant"] + " " + Localization.GetString("Conjunction_And.Text", this.LocalResourceFile) + ' ' + wishList.Registrant2FirstName + " " + wishList.Registrant2LastName;
                }

                dr["EventDate"] = wishList.EventDate.HasValue ? wishList.EventDate.Value.ToString(Localization.GetString("DateFormat", Global.FilePaths.LocalSharedResourceFile)) : "";
                dr["EventLocation"] = "";

                if (!string.IsNullOrEmpty(wishList.EventCountryCode))
                {
                    DotNetNuke.Common.Lists.ListEntryInfo countryListEntry2 = listController.GetListEntryInfo(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country, wishList.EventCountryCode);
                    dr["EventLocation"] = countryListEntry2 == null ? Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(wishList.EventCountryCode).Name : countryListEntry2.Text;
                }

                if (!string.IsNullOrEmpty(wishList.EventSubdivisionCode))
                {
                    DotNetNuke.Common.Lists.ListEntryInfo subdivisionListEntry = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Delimiter + wishList.EventCountryCode).Where(r => r.Value == wishList.EventSubdivisionCode).FirstOrDefault();
                    dr["EventLocation"] = dr["EventLocation"] + "--" + (subdivisionListEntry == null ? Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(wishList.EventSubdivisionCode).Name : subdivisionListEntry.Text);
                }

                if (!string.IsNullOrEmpty(wishList.EventCity))
                {
                    dr["EventLocation"] = dr["EventLocation"] + "--" + wishList.EventCity;
                }

                ds.Rows.Add(dr);
            }

            // The table is kept in ViewState so later sorting postbacks can re-sort it without
            // running the query again.
            this.ViewState["WishListDataSource"] = ds;
            WishListGridView.DataSource = GetSortedWishListGridViewData();
            WishListGridView.DataBind();
        }

        /// <summary>
        /// Clicking the column that is already sorted flips the stored direction, so Name ascending
        /// becomes Name descending. A new column takes the direction carried by the event. Nothing
        /// happens before any search has been made.
        /// </summary>
        protected void WishListGridView_Sorting(object sender, GridViewSortEventArgs e)
        {
            DataTable dt = (DataTable)this.ViewState["WishListDataSource"];

            if (dt != null)
            {
                if (e.SortExpression == (string)this.ViewState["SortedWishListGridViewColumn"])
                {
                    // The stored direction is read here only after a column has been stored, and
                    // GetSortedWishListGridViewData always stores both together.
                    e.SortDirection = ((SortDirection)this.ViewState["SortWishListGridViewDirection"] == SortDirection.Descending ? SortDirection.Ascending : SortDirection.Descending);
                }

                this.ViewState["SortedWishListGridViewColumn"] = e.SortExpression;
                this.ViewState["SortWishListGridViewDirection"] = e.SortDirection;

                WishListGridView.DataSource = GetSortedWishListGridViewData();
                WishListGridView.DataBind();
            }
        }

        /// <summary>
        /// Returns a view of the stored search results sorted by the saved column and direction, or
        /// null when no search has been made. The first call sets the sort to Name ascending.
        /// </summary>
        private DataView GetSortedWishListGridViewData()
        {
            DataTable dt = (DataTable)this.ViewState["WishListDataSource"];

            if (dt != null)
            {
                if (this.ViewState["SortedWishListGridViewColumn"] == null)
                {
                    this.ViewState["SortedWishListGridViewColumn"] = "Name";
                    this.ViewState["SortWishListGridViewDirection"] = SortDirection.Ascending;
                }

                DataView dw = new DataView(dt);
                // The sort string is the column name plus " ASC" or " DESC", for example
                // "EventDate DESC".
                dw.Sort = this.ViewState["SortedWishListGridViewColumn"] + ((SortDirection)this.ViewState["SortWishListGridViewDirection"] == SortDirection.Ascending ? " ASC" : " DESC");

                return dw;
            }

            return null;
        }

        /// <summary>
        /// The selection is cleared and the new page index is applied before rebinding, because
        /// BindWishListDetail rebuilds every row.
        /// </summary>
        protected void WishListDetailGridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            WishListDetailGridView.SelectedIndex = -1;
            WishListDetailGridView.PageIndex = e.NewPageIndex;

            BindWishListDetail();
        }

        /// <summary>
        /// Handles the AddToCart and OrderNow buttons. CommandArgument carries the product variant
        /// ID as a string, and the product is loaded from that variant. The visitor is sent to the
        /// product detail page with the action to perform.
        /// </summary>
        protected void WishListDetailGridView_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "AddToCart" || e.CommandName == "OrderNow")
            {
                Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant productVariant = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController().GetProductVariant(int.Parse((string)e.CommandArgument));
                Fenrotor.Business.Fenrotor.SolmeTec.Product product = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController().GetProduct(productVariant.ProductID);

                List<string> navUrlQueryStrings = new List<string>();
                navUrlQueryStrings.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                if (e.CommandName == "AddToCart")
                {
                    // The page action enum is passed in the query string as its integer value.
                    navUrlQueryStrings.Add(Global.QueryStringKeys.PageAction + "=" + System.Convert.ToInt32(PageAction.AddToCart));

                    if (Configuration.WishListAddToCartInPlace)
                    {
                        // A return URL pointing back to this page is added only when wish-list
                        // add-to-cart in place is turned on.
                        navUrlQueryStrings.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
                    }
                }
                else
                {
                    navUrlQueryStrings.Add(Global.QueryStringKeys.PageAction + "=" + System.Convert.ToInt32(PageAction.OrderNow));
                }

                // The quantity box is searched for in the same container as the clicked button.
                // Without it, no quantity is put in the query string.
                DotNetNuke.Web.UI.WebControls.DnnNumericTextBox quantityTextBox = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)((Control)e.CommandSource).Parent.FindControl("QuantityTextBox");

                if (quantityTextBox != null)
                {
                    navUrlQueryStrings.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + ((RadInputControl)quantityTextBox).Text);
                }

                // The target tab is chosen the same way as for the item links. With endResponse
                // false, the rest of the page lifecycle still runs after the redirect header is
                // set.
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), string.Empty, navUrlQueryStrings.ToArray()), false);
            }
        }
    }
}
