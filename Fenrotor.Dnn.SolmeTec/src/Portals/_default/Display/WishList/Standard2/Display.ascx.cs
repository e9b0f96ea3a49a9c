/*
 * A DNN storefront user control for finding public wish lists and showing one list's items.
 * Without a wish list GUID in the query string, the search panel is shown: SearchLinkButton_Click
 * runs GetWishLists, which fills a table of matches and keeps it in ViewState, and GetWishListSort
 * and WishListGridView_Sorting re-sort that stored table on later postbacks. With a GUID,
 * GetWishListDetails loads that list and builds one grid row per purchasable item, with prices,
 * tax, star rating, stock and quantity limits. WishListDetailGridView_PageIndexChanging rebuilds
 * those rows from the query string. WishListDetailGridView_RowCommand sends the shopper to the
 * product detail tab to view or buy an item. productDetailTabID is set in Page_Init and must be
 * set before either path builds product links.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard2
{
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Tab used for product links when a product has no ProductDetailUrl of its own; filled in
        /// Page_Init and read by GetWishListDetails and WishListDetailGridView_RowCommand.
        /// </summary>
        private int productDetailTabID;
        /// <summary>
        /// One ListController is shared by the country and region name lookups in both
        /// GetWishListDetails and GetWishLists.
        /// </summary>
        private ListController listController;

        /// <summary>
        /// Controls declared in the markup. SearchPanel and WishListDetailPanel are shown one at a
        /// time, so only one of the two grids is in use on a given page view.
        /// </summary>
        protected Panel SearchPanel;
        protected LabelControl TypeLabelControl;
        protected RadioButtonList TypeRadioButtonList;
        protected LabelControl SearchLabelControl;
        protected RequiredFieldValidator SearchRequiredFieldValidator;
        protected TextBox SearchTextBox;
        protected LinkButton SearchLinkButton;
        protected GridView WishListGridView;
        protected Panel WishListDetailPanel;
        protected Label NameLabel;
        protected Label PersonalMessageLabel;
        protected LabelControl RegistrantLabelControl;
        protected Label RegistrantLabel;
        protected LabelControl EventDateLabelControl;
        protected Label EventDateLabel;
        protected LabelControl EventLocationLabelControl;
        protected Label EventLocationLabel;
        protected GridView WishListDetailGridView;

        public Display()
            : base()
        {
            listController = new ListController();
        }

        private void Page_Init(object sender, EventArgs e)
        {
            // Resolves the localized default product detail tab for this portal in the init stage,
            // so the value is ready before Page_Load and the postback event handlers build URLs
            // with it.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // localize controls
            LocalResourceFile = ID == null ? LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
            // Both grids get localized header text from the resource file name just worked out
            // above, so that name has to be set first.
            Localization.LocalizeGridView(ref WishListGridView, LocalResourceFile);
            Localization.LocalizeGridView(ref WishListDetailGridView, LocalResourceFile);

            // Radio item texts and panel visibility are set only on the first request. On
            // postbacks the controls keep their state, and event handlers such as paging and
            // sorting rebind the grids.
            if (!IsPostBack)
            {
                foreach (ListItem li in TypeRadioButtonList.Items)
                {
                    // The value of each radio item is used as its resource key, so the item values
                    // in the markup must match keys in the wish list type resource file.
                    li.Text = Localization.GetString(li.Value, Global.FilePaths.LocalWishListTypeResourceFile);
                }

                // A GUID in the query string switches the control to the detail view. The search
                // results link to this same tab with that key, so following a result comes back
                // here.
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListGUID]))
                {
                    SearchPanel.Visible = false;
                    WishListDetailPanel.Visible = true;
                    GetWishListDetails();
                }
                else
                {
                    SearchPanel.Visible = true;
                    WishListDetailPanel.Visible = false;
                }

            }
        }        

        /// <summary>
        /// Builds the detail grid from scratch on every call, because nothing about the rows is
        /// kept in ViewState. Columns added without a type hold strings, so the true and false
        /// flags are stored as the text "True" and "False". Only Unit, decimal and double are set
        /// as explicit types.
        /// </summary>
        private void GetWishListDetails()
        {
            ProductController productController = new ProductController();
            GalleryController galleryController = new GalleryController();
            SalesPromotionController salesPromotionController = new SalesPromotionController();
            ProductVariantController productVariantController = new ProductVariantController();
            WishListDetailController wishListDetailController = new WishListDetailController();
            TaxClassController taxClassController = new TaxClassController();

            List<Product> products = new List<Product>();

            DataTable dt = new DataTable();
            dt.Columns.Add("WishListDetailID", typeof(int));
            dt.Columns.Add("ProductVariantID", typeof(int));
            dt.Columns.Add("Name");
            dt.Columns.Add("LocalizedName");
            dt.Columns.Add("Url");
            dt.Columns.Add("DefaultImageSrc");
            dt.Columns.Add("DefaultImageAltText");
            dt.Columns.Add("HasDefaultImageFlag");
            dt.Columns.Add("DefaultImageWidth", typeof(Unit));
            dt.Columns.Add("ProductDetailUrl");
            dt.Columns.Add("StarRating", typeof(decimal));
            dt.Columns.Add("ShowStarRating");
            dt.Columns.Add("IsPromotionPrice");
            dt.Columns.Add("CombinedPromotionPrice");
            dt.Columns.Add("PromotionPriceText");
            dt.Columns.Add("FromPriceText");
            dt.Columns.Add("ShowCombinedPromotionPrice");
            dt.Columns.Add("CombinedPrice");
            dt.Columns.Add("Summary");
            dt.Columns.Add("SavingsText");
            dt.Columns.Add("HasSavings");
            dt.Columns.Add("IsMSRP");
            dt.Columns.Add("CombinedMSRP");
            dt.Columns.Add("FromCombinedPriceText");
            dt.Columns.Add("ShowCombinedMSRP");
            dt.Columns.Add("ScheduleText");
            dt.Columns.Add("IsSelectable");
            dt.Columns.Add("QuantityRange", typeof(double));
            dt.Columns.Add("HasQuantity");
            dt.Columns.Add("IsMaxOrderQuantity");
            dt.Columns.Add("HasOutOfStockText");
            dt.Columns.Add("IsOutOfStock");
            dt.Columns.Add("MinOrderQuantity");
            dt.Columns.Add("MaxOrderQuantity");
            dt.Columns.Add("Quantity", typeof(double));
            dt.Columns.Add("IsRecurringPayment");
            dt.Columns.Add("IsVariantAvailable");
            dt.Columns.Add("HasInventory");

            // The query string value must parse as a GUID: new Guid throws on a malformed string.
            // A missing list, or a list from another portal, returns before anything is bound. In
            // that case the labels and grid stay empty.
            Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = new WishListController().GetWishList(new Guid(Request.QueryString[Global.QueryStringKeys.WishListGUID]));
            if (wishList == null || wishList.PortalID != PortalId) { return; }

            // The key includes the portal ID, so one session can hold a different current wish
            // list for each portal.
            SessionStore.SetValue(Global.SessionKeys.WishListID + PortalId, wishList.WishListID);

            List<WishListDetailView> wishListDetailViews = wishListDetailController.GetWishListDetailViews(wishList.WishListID).ToList();
            // This dictionary is keyed by ProductVariantID, and is read that way when the row is
            // filled below. The rating dictionary on the next line is keyed by ProductID.
            Dictionary<int, int> orderedWishListDetailCounts = wishListDetailController.GetOrderedWishListDetailCount(wishList.WishListID);
            Dictionary<int, double> averageOverallRatings = new ProductReviewController().GetProductAverageOverallRatings(wishListDetailViews.Select(msi => msi.Product.ProductID).ToList());
            string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

            NameLabel.Text = Server.HtmlEncode(wishList.Name);
            // Names are HTML-encoded before the "<br />" is added, so the break renders as markup
            // while the names show as plain text.
            RegistrantLabel.Text = Server.HtmlEncode(wishList.RegistrantFirstName + " " + wishList.RegistrantLastName);
            // A second registrant line is added when either the first or the last name is present.
            // With only a last name, the line starts with a space.
            if (!string.IsNullOrEmpty(wishList.Registrant2FirstName) || !string.IsNullOrEmpty(wishList.Registrant2LastName))
            {
                RegistrantLabel.Text += "<br />" + Server.HtmlEncode(wishList.Registrant2FirstName + " " + wishList.Registrant2LastName);
            }
            // "d" is the short date pattern of the current culture, so the date's look follows the
            // request's culture.
            EventDateLabel.Text = wishList.EventDate == null ? "" : wishList.EventDate.Value.ToString("d");

            if (!string.IsNullOrEmpty(wishList.EventCountryCode))
            {
                // Country and region names come from the DNN list entries first. When no entry
                // exists, they fall back to the built-in ISO country and subdivision data. The
                // parts are joined with ", " in the order country, region, city.
                ListEntryInfo listEntryInfo = listController.GetListEntryInfo(Global.ListNames.Country, wishList.EventCountryCode);
                EventLocationLabel.Text = Server.HtmlEncode(listEntryInfo == null ? Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(wishList.EventCountryCode).Name : listEntryInfo.Text);
            }
            if (!string.IsNullOrEmpty(wishList.EventSubdivisionCode))
            {
                // Regions are stored as children of their country, under a parent key made of the
                // country list name, a colon and the country code. The region whose Value equals
                // the subdivision code is picked.
                ListEntryInfo listEntryInfo = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wishList.EventCountryCode).Where(r => r.Value == wishList.EventSubdivisionCode).FirstOrDefault();
                EventLocationLabel.Text += ", " + Server.HtmlEncode(listEntryInfo == null ? Subdivision.GetSubdivisionByIsoCode(wishList.EventSubdivisionCode).Name : listEntryInfo.Text);
            }
            if (!string.IsNullOrEmpty(wishList.EventCity))
            {
                EventLocationLabel.Text += ", " + Server.HtmlEncode(wishList.EventCity);
            }

            PersonalMessageLabel.Text = Server.HtmlEncode(wishList.PersonalMessage.GetValue());

            foreach (WishListDetailView wishListDetailView in wishListDetailViews)
            {
                Product p = wishListDetailView.Product;
                ProductVariant variant = wishListDetailView.ProductVariant;

                // Items whose product is not available to this user, host address and portal, or
                // that have no variant, are skipped without a row. The grid can therefore show
                // fewer items than the list holds.
                if (productController.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId) && variant != null)
                {
                    DataRow dr = dt.NewRow();
                    dr["WishListDetailID"] = wishListDetailView.WishListDetail.WishListDetailID;
                    dr["ProductVariantID"] = variant.ProductVariantID;
                    dr["Name"] = p.Name.GetValue();
                    dr["LocalizedName"] = p.Name.GetValue();

                    Gallery defaultImage = galleryController.GetDefaultGalleryByProductVariant(variant.ProductVariantID, GalleryFormatType.ProductBigThumbnail);
                    // The variant's own big thumbnail is preferred, and the product's default is
                    // used only when the variant has none. The width is set in both cases, even
                    // when HasDefaultImageFlag ends up false.
                    if (defaultImage == null) { defaultImage = galleryController.GetDefaultGalleryByProduct(p.ProductID, GalleryFormatType.ProductBigThumbnail); }
                    dr["DefaultImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (defaultImage != null)
                    {
                        dr["DefaultImageSrc"] = Configuration.GalleryFolderPath + PortalId + "/image/" + defaultImage.MediaFile.GetValue();
                        dr["DefaultImageAltText"] = defaultImage.AlternateText.GetValue();
                        dr["HasDefaultImageFlag"] = true;
                    }
                    else
                    {
                        dr["HasDefaultImageFlag"] = false;
                    }

                    List<string> param = new List<string>();
                    // The product ID is combined with the URL name, or with the product name when
                    // no URL name is set, before encoding. WishListDetailGridView_RowCommand
                    // builds the same parameter in the same way.
                    param.Add(Global.QueryStringKeys.ProductID + "=" + (Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(p.UrlName.GetValue()) ? p.Name.GetValue() : p.UrlName.GetValue()))));
                    // A product's ProductDetailUrl holds a tab ID as text and is parsed as an int
                    // and localized. Without one, the portal's default product detail tab from
                    // Page_Init is used.
                    dr["Url"] = Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", param.ToArray());

                    dr["ProductDetailUrl"] = dr["Url"];
                    // The summary is HTML-decoded, so markup stored in it reaches the page as
                    // markup.
                    dr["Summary"] = Server.HtmlDecode(p.Summary.GetValue());


                    // Only parts that are not deleted, are selected and have a positive default
                    // quantity are bundled with the variant.
                    List<ProductPart> productParts = variant
                        .ActiveProductComponents
                        .SelectMany(productComponent => productComponent.ProductParts)
                        .Where(c => !c.Deleted && c.Selected && c.DefaultQuantity > 0).ToList();

                    // Combine runs before the price calculations and tax estimates below. The
                    // Combined* price and savings values are read only after all of these steps.
                    variant.Combine(productParts);

                    CartController.Instance.CalculateProduct(
                        productVariant: variant,
                        quantity: variant.DefaultQuantity,
                        userInfo: UserInfo,
                        userHostAddress: Request.UserHostAddress,
                        portalID: PortalId);

                    // Each part is priced at its own quantity multiplied by the variant's default
                    // quantity. For example, a part with Quantity 2 in a variant whose
                    // DefaultQuantity is 3 is priced for 6 units.
                    productParts.ForEach(productPart => Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateProduct(
                        productVariant: productPart.ProductVariant,
                        productPart: productPart,
                        quantity: productPart.Quantity * variant.DefaultQuantity,
                        userInfo: UserInfo,
                        userHostAddress: Request.UserHostAddress,
                        portalID: PortalId));

                    // Tax is estimated only when prices are shown with tax. The *WithTax values
                    // used in the formatting below are read only under that same setting.
                    if (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayOption.DisplayPriceWithTax)
                    {
                        // estimate tax for each product
                        taxClassController.EstimateProductTax(p, variant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Online);
                        // Distinct keeps a variant that appears more than once among the combined
                        // variants from having its tax estimated more than once.
                        variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Online));
                    }

                    // reviews
                    if (Configuration.ProductReviewsActive && p.AllowProductReview)
                    {
                        dr["ShowStarRating"] = true;
                        // System.Math.Round on a double rounds halves to even, so 2.5 gives 2 and 3.5
                        // gives 4. A product with no ratings gets 0.
                        dr["StarRating"] = averageOverallRatings.Where(pr => pr.Key == p.ProductID).Any() ? System.Math.Round(averageOverallRatings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
                    }
                    else
                    {
                        dr["ShowStarRating"] = false;
                        dr["StarRating"] = 0;
                    }

                    // sale prices
                    if (variant.CombinedPromotionPrice != null)
                    {
                        dr["IsPromotionPrice"] = true;
                        // A null CombinedPromotionPrice means there is no sale price. With tax
                        // display on, the two-amount FormatCurrency overload is given both the net
                        // and the taxed figure.
                        dr["CombinedPromotionPrice"] = (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayOption.DisplayPriceWithTax ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value));
                        dr["ShowCombinedPromotionPrice"] = true;
                        dr["PromotionPriceText"] = Localization.GetString(Global.LocalizedStrings.SalesPriceText.ToString(), Global.FilePaths.LocalSharedResourceFile);
                    }
                    else
                    {
                        dr["IsPromotionPrice"] = false;
                        dr["CombinedPromotionPrice"] = "";
                        dr["ShowCombinedPromotionPrice"] = false;
                        dr["PromotionPriceText"] = "";
                    }

                    // msrp/regular prices
                    if (variant.CombinedMSRP != null)
                    {
                        dr["IsMSRP"] = true;
                        dr["CombinedMSRP"] = (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayOption.DisplayPriceWithTax ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value, variant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value));
                        dr["ShowCombinedMSRP"] = true;
                    }
                    else
                    {
                        dr["IsMSRP"] = false;
                        dr["CombinedMSRP"] = "";
                        dr["ShowCombinedMSRP"] = false;
                    }

                    // Price
                    dr["CombinedPrice"] = (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayOption.DisplayPriceWithTax ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice));
                    if (variant.RecurringInterval == 0)
                    {
                        dr["ScheduleText"] = "";
                    }
                    else
                    {
                        // Interval 0 means not recurring. An interval of 1 leaves the count out of
                        // the format, while 3 passes "3" along with the localized interval type
                        // name. Both "from" texts below reuse this schedule text.
                        dr["ScheduleText"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : variant.RecurringInterval.ToString(), Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }
                    dr["FromPriceText"] = dr["ScheduleText"];
                    dr["FromCombinedPriceText"] = dr["ScheduleText"];

                    // Savings
                    if (variant.CombinedSavings > 0)
                    {
                        if (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayOption.DisplayPriceWithTax)
                        {
                            // The percentage is rounded up: a saving of 0.123 becomes 12.3, and
                            // Ceiling shows it as 13%.
                            dr["SavingsText"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling((variant.CombinedPercentSavingsWithTax * 100)) + "%)";
                        }
                        else
                        {
                            dr["SavingsText"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavings) + " (" + System.Math.Ceiling((variant.CombinedPercentSavings * 100)) + "%)";
                        }
                        dr["HasSavings"] = true;
                    }
                    else
                    {
                        dr["SavingsText"] = "";
                        dr["HasSavings"] = false;
                    }

                    // Text
                    if (!string.IsNullOrEmpty(variant.PriceText.GetValue()))
                    {
                        dr["CombinedPrice"] = variant.PriceText.GetValue();
                        dr["IsMSRP"] = false;
                        dr["IsPromotionPrice"] = false;
                        dr["PromotionPriceText"] = "";
                        dr["ShowCombinedPromotionPrice"] = false;
                        dr["SavingsText"] = "";
                        dr["HasSavings"] = false;
                    }

                    // Quantity options
                    dr["QuantityRange"] = 1;
                    dr["HasQuantity"] = true;
                    dr["MinOrderQuantity"] = "1";
                    // These defaults hold for rows that are not selectable. "2147483647" is
                    // int.MaxValue, meaning no upper limit.
                    dr["MaxOrderQuantity"] = "2147483647";

                    // A row can be ordered here only when internet orders are allowed, neither the
                    // product nor the variant has a dynamic form code, and the variant uses the
                    // regular inventory unit type. Otherwise, every ordering flag is set to false.
                    if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.None && new Code(variant.DynamicFormCode).Type == CodeType.None && variant.InventoryUnitType == Global.ProductInventoryUnitTypes.Regular)
                    {
                        dr["IsSelectable"] = true;
                        dr["HasQuantity"] = true;
                        dr["IsVariantAvailable"] = true;
                        dr["HasInventory"] = true;
                        dr["HasOutOfStockText"] = true;
                        dr["IsOutOfStock"] = true;

                        if (variant.MinOrderQuantity != null)
                        {
                            dr["MinOrderQuantity"] = variant.MinOrderQuantity.Value.ToString();
                            dr["QuantityRange"] = variant.MinOrderQuantity.Value;
                        }

                        if (variant.MaxOrderQuantity != null) { dr["MaxOrderQuantity"] = variant.MaxOrderQuantity.Value.ToString(); }
                        // The flag is false only when both limits are set and equal. With min 5
                        // and max 5 it is false. With min 5 and no max it is true.
                        if (variant.MinOrderQuantity != null && variant.MaxOrderQuantity == variant.MinOrderQuantity) { dr["IsMaxOrderQuantity"] = false; }
                        else { dr["IsMaxOrderQuantity"] = true; }

                        // The variant's own inventory is used when it has one, and then the parts
                        // are not checked at all.
                        int? cartQuantity = variant.Inventory;
                        if (cartQuantity == null)
                        {
                            foreach (ProductPart productPart in productParts)
                            {
                                // Parts whose variant has no inventory value, or whose
                                // InventoryEmptyBehavior is 3, do not limit the quantity.
                                if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != 3)
                                {
                                    int partQuantity = productPart.MinOrderQuantity == null ? 1 : productPart.MinOrderQuantity.Value;
                                    // How many bundles this part can supply: inventory 10 with a
                                    // part minimum of 3 gives floor(10/3) = 3. The smallest such
                                    // figure across the parts wins. If another part gives 4,
                                    // cartQuantity stays 3.
                                    int availableQuantity = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / partQuantity);
                                    if (cartQuantity == null || availableQuantity < cartQuantity.Value)
                                    {
                                        cartQuantity = availableQuantity;
                                    }
                                }
                            }
                        }

                        int childQuantity = variant.DefaultQuantity;
                        // A null stock means no inventory limit was found, so the item stays
                        // available and the max order quantity is left as set above.
                        if (cartQuantity == null)
                        {
                            dr["IsVariantAvailable"] = true;
                            dr["HasInventory"] = true;
                        }
                        else if (cartQuantity != null && cartQuantity.Value >= childQuantity)
                        {
                            dr["IsVariantAvailable"] = true;
                            dr["HasInventory"] = true;
                            // The stock figure replaces the variant's max order quantity. For
                            // example, with stock 3 and a default quantity of 1, the max becomes
                            // "3".
                            dr["MaxOrderQuantity"] = cartQuantity.Value.ToString();
                        }
                        else
                        {
                            dr["IsVariantAvailable"] = false;
                            dr["HasInventory"] = false;
                        }

                        // A variant that fails the purchase check is marked unavailable even when
                        // the stock above was enough.
                        if (!productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            dr["IsVariantAvailable"] = false;
                            dr["HasInventory"] = false;
                        }
                    }
                    else
                    {
                        dr["IsSelectable"] = false;
                        dr["HasQuantity"] = false;
                        dr["IsVariantAvailable"] = false;
                        dr["HasInventory"] = false;
                        dr["HasOutOfStockText"] = false;
                        dr["IsOutOfStock"] = false;
                    }

                    // other
                    dr["Quantity"] = wishListDetailView.WishListDetail.DesiredQuantity;
                    // Holds the count from GetOrderedWishListDetailCount for this row's variant,
                    // or 0 when the variant has no entry.
                    dr["IsRecurringPayment"] = orderedWishListDetailCounts.ContainsKey(wishListDetailView.WishListDetail.ProductVariantID) ? orderedWishListDetailCounts[wishListDetailView.WishListDetail.ProductVariantID] : 0;

                    dt.Rows.Add(dr);
                }
            }

            // Binding a DataTable uses its DefaultView, so this sort applies to the grid.
            // HasInventory holds text, so "False" rows sort ahead of "True" rows, then by variant
            // ID and name.
            dt.DefaultView.Sort = "HasInventory, ProductVariantID, Name";
            WishListDetailGridView.DataSource = dt;
            WishListDetailGridView.DataBind();
        }

        protected void SearchLinkButton_Click(object sender, EventArgs e)
        {
            // Moves the results grid back to the first page before rebinding, so a new search does
            // not open on a page index from an earlier result set.
            WishListGridView.SetPageIndex(0);
            GetWishLists();
        }

        /// <summary>
        /// Builds the search results table and stores it in ViewState, so that sorting postbacks
        /// can reorder it without querying again. Location text is built the same way as in
        /// GetWishListDetails.
        /// </summary>
        private void GetWishLists()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Url");
            dt.Columns.Add("Registrant");
            dt.Columns.Add("EventDate");
            dt.Columns.Add("Location");

            // The selected radio value is parsed as the integer of a WishListType, so a type must
            // be selected before searching.
            foreach (Fenrotor.Business.Fenrotor.SolmeTec.WishList wl in new WishListController().GetPublishedWishListsByFilter(PortalId, (WishListType)Enum.ToObject(typeof(WishListType), int.Parse(TypeRadioButtonList.SelectedValue)), SearchTextBox.Text))
            {
                DataRow dr = dt.NewRow();
                dr["Name"] = wl.Name;
                // The "N" format writes the GUID as 32 hex digits without hyphens. The detail path
                // reads it back with new Guid, which accepts that form.
                string[] param = { Global.QueryStringKeys.WishListGUID + "=" + (Server.UrlEncode(wl.WishListGUID.ToString("N"))) };
                // The link points back to the current tab, so the detail view opens in this same
                // control.
                dr["Url"] = Globals.NavigateURL(PortalSettings.ActiveTab.TabID, "", param);
                dr["Registrant"] = Server.HtmlEncode(wl.RegistrantFirstName + " " + wl.RegistrantLastName);
                // Unlike the detail view, a second registrant is added here only when the first
                // name is present.
                if (!string.IsNullOrEmpty(wl.Registrant2FirstName))
                {
                    dr["Registrant"] += "<br />" + Server.HtmlEncode(wl.Registrant2FirstName + " " + wl.Registrant2LastName);
                }
                dr["EventDate"] = wl.EventDate == null ? "" : wl.EventDate.Value.ToString("d");
                dr["Location"] = "";
                if (!string.IsNullOrEmpty(wl.EventCountryCode))
                {
                    ListEntryInfo listEntryInfo = listController.GetListEntryInfo(Global.ListNames.Country, wl.EventCountryCode);
                    dr["Location"] = Server.HtmlEncode(listEntryInfo == null ? Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(wl.EventCountryCode).Name : listEntryInfo.Text);
                }
                if (!string.IsNullOrEmpty(wl.EventSubdivisionCode))
                {
                    ListEntryInfo listEntryInfo = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wl.EventCountryCode).Where(r => r.Value == wl.EventSubdivisionCode).FirstOrDefault();
                    dr["Location"] += ", " + Server.HtmlEncode(listEntryInfo == null ? Subdivision.GetSubdivisionByIsoCode(wl.EventSubdivisionCode).Name : listEntryInfo.Text);
                }
                if (!string.IsNullOrEmpty(wl.EventCity))
                {
                    dr["Location"] += ", " + Server.HtmlEncode(wl.EventCity);
                }
                dt.Rows.Add(dr);
            }
            ViewState["WishList"] = dt;
            WishListGridView.DataSource = GetWishListSort();
            WishListGridView.DataBind();
        }

        protected void WishListGridView_Sorting(object sender, GridViewSortEventArgs e)
        {
            // Sorting works only after a search has stored the table. Without it, the event is
            // ignored.
            DataTable dt = (DataTable)ViewState["WishList"];
            if (dt != null)
            {
                // Clicking the current sort column again reverses the stored direction, while a
                // new column keeps the direction the grid passed in.
                if (e.SortExpression == (string)ViewState["SortExpression"])
                {
                    e.SortDirection = ((SortDirection)ViewState["SortDirection"] == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending);
                }
                ViewState["SortExpression"] = e.SortExpression;
                ViewState["SortDirection"] = e.SortDirection;
                WishListGridView.DataSource = GetWishListSort();
                WishListGridView.DataBind();
            }
        }

        /// <summary>
        /// Returns a sorted view of the stored search table, or null when no search has been run.
        /// The first call sets the default sort to Name ascending, so the sorting handler can
        /// always read a stored expression and direction after a search.
        /// </summary>
        private DataView GetWishListSort()
        {
            DataTable dt = (DataTable)ViewState["WishList"];
            if (dt != null)
            {
                if (ViewState["SortExpression"] == null)
                {
                    ViewState["SortExpression"] = "Name";
                    ViewState["SortDirection"] = SortDirection.Ascending;
                }
                DataView dataView = new DataView(dt);
                // SortDirection.Ascending has the value 0, so any other value sorts descending.
                dataView.Sort = ViewState["SortExpression"].ToString() + ((int)ViewState["SortDirection"] == 0 ? " ASC" : " DESC");
                return dataView;
            }
            return null;
        }

        protected void WishListDetailGridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The table is not cached, so changing pages rebuilds every row from the GUID still in
            // the query string.
            WishListDetailGridView.SelectedIndex = -1;
            WishListDetailGridView.PageIndex = e.NewPageIndex;
            GetWishListDetails();
        }

        protected void WishListDetailGridView_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "Buy" || e.CommandName == "Details")
            {
                // The command argument must be a variant ID as text. int.Parse throws on anything
                // else.
                ProductVariant variant = new ProductVariantController().GetProductVariant(int.Parse((string)e.CommandArgument));
                Product p = new ProductController().GetProduct(variant.ProductID);
                List<string> param = new List<string>();
                param.Add(Global.QueryStringKeys.ProductID + "=" + (Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(p.UrlName.GetValue()) ? p.Name.GetValue() : p.UrlName.GetValue()))));
                if (e.CommandName == "Buy")
                {
                    // "Buy" asks the product page to add the item to the cart directly. When the
                    // setting for adding in place is on, the current URL is passed along so the
                    // product page has it as a return address.
                    param.Add(Global.QueryStringKeys.PageAction + "=" + Global.CommonPageActions.DirectAddToCart);
                    if (Configuration.WishListAddToCartInPlace)
                    {
                        param.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
                    }
                }
                else
                {
                    param.Add(Global.QueryStringKeys.PageAction + "=" + Global.CommonPageActions.ShowProductDetails);
                }

                // The quantity box is looked up in the same container as the button that fired the
                // command. If the row template has no such control, no quantity is passed.
                DnnNumericTextBox quantityTextBox = (DnnNumericTextBox)((Control)e.CommandSource).Parent.FindControl("QuantityTextBox");
                if (quantityTextBox != null)
                {
                    param.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + quantityTextBox.Text);
                }
                // Passing false for endResponse lets the rest of the page lifecycle finish instead
                // of ending the request with a thread abort.
                Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), "", param.ToArray()), false);
            }
        }
    }
}
