/*
 * Shows public wish lists in two modes chosen by the query string: a search form whose results
 * grid links to each list, and a detail view of one list's products with prices, ratings, stock
 * and purchase buttons. Page_Load picks the mode on the first request; SearchLinkButton_Click
 * fills the results through BindWishLists, which keeps its table in ViewState so
 * WishListGridView_Sorting can re-sort it through SortDataView without querying again.
 * DisplayWishList rebuilds the detail table from the wish list GUID in the query string on each
 * call, including paging. The row commands redirect to the product detail page with an add-to-cart
 * or buy-now action.
 */
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard4
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Page events

        /// <summary>
        /// Tab that product links and purchase redirects fall back to when a product has no
        /// ProductDetailUrl of its own; it is set in Page_Init, before any handler reads it.
        /// </summary>
        private int productDetailTabID;
        /// <summary>
        /// Used to turn event country and region codes into display names; created once in the
        /// constructor and shared by DisplayWishList and BindWishLists.
        /// </summary>
        DotNetNuke.Common.Lists.ListController listController;

        /// <summary>
        /// SearchPanel and its controls serve the search mode; WishListDetailPanel with its labels
        /// and WishListDetailGridView serve the detail mode, and Page_Load shows only one of the
        /// two panels.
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
        /// Handles Page.Init event.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            // Resolves the localized tab that hosts the default product detail module for this
            // portal.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
        }

        /// <summary>
        /// Handles Page.Load event.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Points the resource file at this control's own file name. With no ID the file name
            // is appended to the base path; otherwise the ID inside the path is replaced by it, so
            // a path ending in "Display" with a file named "Display.ascx" ends in "Display.ascx".
            LocalResourceFile = (ID == null ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath)));

            // Runs after the resource file path is fixed, so the grid headers are read from the
            // adjusted file.
            Localization.LocalizeGridView(ref WishListGridView, LocalResourceFile);
            Localization.LocalizeGridView(ref WishListDetailGridView, LocalResourceFile);

            // Only the first request sets labels and picks the panel; on postbacks panel
            // visibility and grid contents come back from view state.
            if (!IsPostBack)
            {
                foreach (System.Web.UI.WebControls.ListItem listItem in TypeRadioButtonList.Items)
                {
                    // Each option's value is also its resource key in the wish list type resource
                    // file.
                    listItem.Text = Localization.GetString(listItem.Value, Global.FilePaths.LocalWishListTypeResourceFile);
                }

                // A GUID in the query string means a link from the results grid (or elsewhere)
                // asked for one list, so the detail view is shown in place of the search form.
                if (!(String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.WishListGUID])))
                {
                    SearchPanel.Visible = false;
                    WishListDetailPanel.Visible = true;
                    DisplayWishList();
                }
                else
                {
                    SearchPanel.Visible = true;
                    WishListDetailPanel.Visible = false;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates the list controller before any page event runs, so both binding methods can use
        /// it.
        /// </summary>
        public Display()
        {
            listController = new DotNetNuke.Common.Lists.ListController();
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Re-sorts the stored search results; nothing happens before a search has stored a table
        /// in ViewState.
        /// </summary>
        protected void WishListGridView_Sorting(object sender, GridViewSortEventArgs e)
        {
            DataTable dt = ViewState[Global.DataColumns.DataTable] as DataTable;

            if (dt != null)
            {
                // Clicking the column that is already sorted flips the stored direction: Name
                // ascending clicked again becomes Name descending, and a third click goes back to
                // ascending. A new column keeps the direction the grid supplies.
                if (e.SortExpression == ViewState[Global.DataColumns.SortExpression] as string)
                {
                    e.SortDirection = ((SortDirection)ViewState[Global.DataColumns.SortDirection] == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending);
                }

                // The chosen column and direction are saved before sorting because SortDataView
                // reads them from ViewState, not from the event.
                ViewState[Global.DataColumns.SortExpression] = e.SortExpression;
                ViewState[Global.DataColumns.SortDirection] = e.SortDirection;

                WishListGridView.DataSource = SortDataView();
                WishListGridView.DataBind();
            }
        }

        /// <summary>
        /// Handles WishListDetail GridView.PageIndexChanging event.
        /// </summary>
        protected void WishListDetailGridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The detail grid keeps no data source across postbacks, so after moving to the new
            // page the whole list is rebuilt from the query string GUID.
            WishListDetailGridView.SelectedIndex = -1;
            WishListDetailGridView.PageIndex = e.NewPageIndex;
            DisplayWishList();
        }

        /// <summary>
        /// Handles WishListDetail GridView.RowCommand event to redirect to add to cart or buy now.
        /// </summary>
        protected void WishListDetailGridView_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Only the four purchase commands are handled; any other command name is ignored.
            if (e.CommandName == Global.CommandNames.Add_To_Cart ||
                e.CommandName == Global.CommandNames.Add_To_Cart_And_Update_Wish_List ||
                e.CommandName == Global.CommandNames.Buy_Now ||
                e.CommandName == Global.CommandNames.Buy_Now_With_Amazon)
            {
                // The command argument carries the product variant ID as text; int.Parse throws if
                // it is not a number.
                ProductVariant productVariant = new ProductVariantController().GetProductVariant(int.Parse((string)e.CommandArgument));
                Product product = new ProductController().GetProduct(productVariant.ProductID);

                List<string> urlParams = new List<string>();
                // The product ID parameter is built from the ID and the localized URL name,
                // falling back to the product name when the URL name is empty, then URL-encoded.
                urlParams.Add(Global.QueryStringKeys.ProductID + Global.QueryStringValueDelimiter + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                // Both add-to-cart commands send the same AddToCart action; both buy-now commands
                // send BuyNow.
                if (e.CommandName == Global.CommandNames.Add_To_Cart || e.CommandName == Global.CommandNames.Add_To_Cart_And_Update_Wish_List)
                {
                    urlParams.Add(Global.QueryStringKeys.PageAction + Global.QueryStringValueDelimiter + Global.PageActionValues.AddToCart);
                    // When add-to-cart in place is configured, the current raw URL goes along as
                    // the return address so the shopper can come back to this wish list.
                    if (Configuration.WishListAddToCartInPlace)
                    {
                        urlParams.Add(Global.QueryStringKeys.ReturnUrl + Global.QueryStringValueDelimiter + Server.UrlEncode(Request.RawUrl));
                    }
                }
                else
                {
                    urlParams.Add(Global.QueryStringKeys.PageAction + Global.QueryStringValueDelimiter + Global.PageActionValues.BuyNow);
                }

                // The quantity box is looked up among the controls that share the clicked button's
                // parent; when it is not found, no quantity parameter is sent.
                DnnNumericTextBox dnnNumericTextBox = ((DnnNumericTextBox)((Control)e.CommandSource).Parent.FindControl(Global.ControlNames.ProductVariantQuantity));
                if (dnnNumericTextBox != null)
                {
                    urlParams.Add(Global.QueryStringKeys.ProductVariantQuantity + Global.QueryStringValueDelimiter + dnnNumericTextBox.Text);
                }
                // The target tab is the product's own ProductDetailUrl parsed as a tab ID and
                // localized, or the default product detail tab otherwise. Passing false keeps the
                // response from ending here, so the rest of the page life cycle still runs.
                Response.Redirect(Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, urlParams.ToArray()), false);
            }
        }
        /// <summary>
        /// Handles SearchLinkButton LinkButton.Click event to search WishLists.
        /// </summary>
        protected void SearchLinkButton_Click(object sender, EventArgs e)
        {
            // Going back to page 0 keeps a new, possibly shorter, result set from being shown at a
            // page index past its end.
            WishListGridView.SetPageIndex(0);
            BindWishLists();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Displays the selected WishList and associated WishListDetails.
        /// </summary>
        private void DisplayWishList()
        {
            // Controllers are created per call and used only inside this method.
            ProductController productController = new ProductController();
            GalleryController galleryController = new GalleryController();
            ProductVariantController productVariantController = new ProductVariantController();
            WishListDetailController wishListDetailController = new WishListDetailController();
            TaxClassController taxClassController = new TaxClassController();

            // Row shape for WishListDetailGridView; the column names must match the bindings in
            // the grid template. Columns without a type hold strings.
            DataTable dt = new DataTable();
            dt.Columns.Add(Global.DataColumns.WishListDetailID, typeof(int));
            dt.Columns.Add(Global.DataColumns.ProductVariantID, typeof(int));
            dt.Columns.Add(Global.DataColumns.ProductVariantName);
            dt.Columns.Add(Global.DataColumns.ProductName);
            dt.Columns.Add(Global.DataColumns.ProductVariantDetailUrl);
            dt.Columns.Add(Global.DataColumns.ProductVariantGalleryUrl);
            dt.Columns.Add(Global.DataColumns.ProductVariantGalleryAlternateText);
            dt.Columns.Add(Global.DataColumns.IsProductVariantGalleryExists);
            dt.Columns.Add(Global.DataColumns.ProductVariantGalleryWidth, typeof(Unit));
            dt.Columns.Add(Global.DataColumns.ProductVariantAttributes);
            dt.Columns.Add(Global.DataColumns.ProductVariantOverallRating, typeof(decimal));
            dt.Columns.Add(Global.DataColumns.ShowRating);
            dt.Columns.Add(Global.DataColumns.ProductVariantShowRating, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantIsOnSale, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantPrice);
            dt.Columns.Add(Global.DataColumns.ProductVariantRetailPrice);
            dt.Columns.Add(Global.DataColumns.ProductVariantSalesIntervalType);
            dt.Columns.Add(Global.DataColumns.ProductVariantIsShowPrice, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantFormattedPrice);
            dt.Columns.Add(Global.DataColumns.ProductVariantFormattedRecurringBillingPeriod);
            dt.Columns.Add(Global.DataColumns.ProductVariantSavings);
            dt.Columns.Add(Global.DataColumns.ProductVariantPercentSavings, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantIsShowMSRP, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantFormattedRetailPrice);
            dt.Columns.Add(Global.DataColumns.ProductVariantFormattedSalesIntervalType);
            dt.Columns.Add(Global.DataColumns.ProductVariantDescription);
            dt.Columns.Add(Global.DataColumns.ProductVariantIsInStock, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantQuantityDefault, typeof(double));
            dt.Columns.Add(Global.DataColumns.ProductVariantIsQuantityBetweenMinMaxOrEqualsMin);
            dt.Columns.Add(Global.DataColumns.ProductVariantMinQuantity);
            dt.Columns.Add(Global.DataColumns.ProductVariantMaxQuantity);
            dt.Columns.Add(Global.DataColumns.ProductVariantDesiredQuantity, typeof(double));
            dt.Columns.Add(Global.DataColumns.WishListDetailQuantityPurchased);
            dt.Columns.Add(Global.DataColumns.ProductVariantIsShowAddToCart, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantIsShowBuyNow, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantIsAddToCartVisible, typeof(bool));
            dt.Columns.Add(Global.DataColumns.ProductVariantIsBuyNowVisible, typeof(bool));

            // new Guid throws a FormatException when the query value is not a valid GUID.
            Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = new WishListController().GetWishList(new Guid(Request.QueryString[Global.QueryStringKeys.WishListGUID]));

            // A missing list or one from another portal leaves the labels and grid unbound and
            // shows an empty detail panel.
            if (wishList == null || wishList.PortalID != PortalId) return;

            // The key carries the portal ID, so each portal keeps its own last viewed wish list ID
            // in the session.
            SessionStore.SetValue(Global.SessionKeys.WishListID + "_" + PortalId, wishList.WishListID);

            // Materialized once because it is enumerated twice: for the rating lookup and for the
            // row loop.
            List<WishListDetailView> wishListDetailViews = wishListDetailController.GetWishListDetailViews(wishList.WishListID).ToList();

            // Counts are keyed by product variant ID and give the purchased quantity shown on each
            // row.
            Dictionary<int, int> orderedQuantities = wishListDetailController.GetOrderedWishListDetailCount(wishList.WishListID);

            // Average ratings for all products in the list are fetched in one call, keyed by
            // product ID.
            Dictionary<int, double> productOverallRatings = new ProductReviewController().GetProductAverageOverallRatings(wishListDetailViews.Select(c => c.Product.ProductID).ToList());

            // Country used for tax estimates when prices are shown with tax.
            string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

            // All user-entered text is HTML-encoded before it reaches the labels.
            NameLabel.Text = Server.HtmlEncode(wishList.Name);
            RegistrantLabel.Text = Server.HtmlEncode(wishList.RegistrantFirstName + " " + wishList.RegistrantLastName);
            // The second registrant is appended when either of their names is present, giving for
            // example "Ann Lee & Bo Kim".
            if (!String.IsNullOrEmpty(wishList.Registrant2FirstName) || !String.IsNullOrEmpty(wishList.Registrant2LastName))
            {
                RegistrantLabel.Text += Server.HtmlEncode(" & " + wishList.Registrant2FirstName + " " + wishList.Registrant2LastName);
            }
            // A missing event date shows an empty label.
            EventDateLabel.Text = wishList.EventDate == null ? "" : ((DateTime)(wishList.EventDate)).ToString(Global.DateFormatString);
            if (!String.IsNullOrEmpty(wishList.EventCountryCode))
            {
                // The portal's country list entry text is preferred; the global country table
                // supplies the name when the portal list has no entry for the code.
                DotNetNuke.Common.Lists.ListEntryInfo listEntry = listController.GetListEntryInfo(Global.ListNames.Country, wishList.EventCountryCode);
                EventLocationLabel.Text = Server.HtmlEncode(listEntry == null ? Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(wishList.EventCountryCode).Name : listEntry.Text);
            }
            if (!String.IsNullOrEmpty(wishList.EventSubdivisionCode))
            {
                // Regions are stored under a parent key made of the country list name, the
                // hierarchy delimiter and the country code, so the subdivision is found only
                // within the event's country.
                IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> subdivisions = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + Global.ListHierarchyDelimiter + wishList.EventCountryCode);
                DotNetNuke.Common.Lists.ListEntryInfo listEntry = subdivisions.Where(r => r.Value == wishList.EventSubdivisionCode).FirstOrDefault();
                // Each location part after the first is prefixed by the comma separator, building
                // country, region, city in that order.
                EventLocationLabel.Text += Server.HtmlEncode(Global.Separators.Comma + (listEntry == null ? Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(wishList.EventSubdivisionCode).Name : listEntry.Text));
            }
            if (!String.IsNullOrEmpty(wishList.EventCity))
            {
                EventLocationLabel.Text += Server.HtmlEncode(Global.Separators.Comma + wishList.EventCity);
            }
            PersonalMessageLabel.Text = Server.HtmlEncode(ContentLocale.GetValue(wishList.PersonalMessage));

            foreach (WishListDetailView item in wishListDetailViews)
            {
                ProductVariant variant = item.ProductVariant;
                Product p = item.Product;

                // Products not available for purchase to this user and address, and details with
                // no variant, get no row, so they disappear from the grid rather than show as
                // unavailable.
                if (productController.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId) && variant != null)
                {
                    DataRow dr = dt.NewRow();
                    dr[Global.DataColumns.WishListDetailID] = item.WishListDetail.WishListDetailID;
                    dr[Global.DataColumns.ProductVariantID] = variant.ProductVariantID;
                    dr[Global.DataColumns.ProductVariantName] = ContentLocale.GetValue(p.Name);
                    dr[Global.DataColumns.ProductName] = ContentLocale.GetValue(p.Name);
                    // The variant's own thumbnail wins; the product thumbnail is the fallback, and
                    // with neither the row flags the image as missing.
                    Gallery defaultGallery = galleryController.GetDefaultGalleryByProductVariant(variant.ProductVariantID, GalleryFormatType.ProductThumbnailImage);
                    if (defaultGallery == null)
                    {
                        defaultGallery = galleryController.GetDefaultGalleryByProduct(p.ProductID, GalleryFormatType.ProductThumbnailImage);
                    }
                    // The width is set for every row, with or without an image.
                    dr[Global.DataColumns.ProductVariantGalleryWidth] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                    if (defaultGallery != null)
                    {
                        // The image goes through the storefront image handler with a path under
                        // this portal's gallery folder.
                        dr[Global.DataColumns.ProductVariantGalleryUrl] = StorefrontImageHandlerURL + "path=Portals/" + PortalId + "/Modules/Galleries/" + ContentLocale.GetValue(defaultGallery.MediaFile);
                        dr[Global.DataColumns.ProductVariantGalleryAlternateText] = ContentLocale.GetValue(defaultGallery.AlternateText);
                        dr[Global.DataColumns.IsProductVariantGalleryExists] = true;
                    }
                    else
                    {
                        dr[Global.DataColumns.IsProductVariantGalleryExists] = false;
                    }
                    // Same product ID parameter as the purchase redirect, so the detail link and
                    // the buttons land on the same product page.
                    List<string> urlParams = new List<string>();
                    urlParams.Add(Global.QueryStringKeys.ProductID + Global.QueryStringValueDelimiter + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));

                    dr[Global.DataColumns.ProductVariantDetailUrl] = Globals.NavigateURL(String.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), PortalId), null, urlParams.ToArray());
                    // The attributes column carries the same detail URL as the product link.
                    dr[Global.DataColumns.ProductVariantAttributes] = dr[Global.DataColumns.ProductVariantDetailUrl];
                    dr[Global.DataColumns.ProductVariantDescription] = Server.HtmlDecode(ContentLocale.GetValue(p.Summary));
                    dr[Global.DataColumns.ProductVariantShowRating] = true;

                    // Only parts that are active, not deleted, selected and with a positive
                    // default quantity are bundled into the variant's price.
                    List<ProductPart> productParts = variant.ActiveProductComponents.SelectMany(c => c.ProductParts).Where(c => !c.Deleted && c.Selected && c.DefaultQuantity > 0).ToList();

                    // Combining must happen before pricing, because the combined price, savings
                    // and MSRP read below depend on the parts.
                    variant.Combine(productParts);
                    CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                    // Each part is priced at its own quantity times the variant's default
                    // quantity: a part of quantity 2 under a variant default of 3 is priced for 6.
                    productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

                    // Display mode 2 is the only mode in which tax is estimated and the with-tax
                    // amounts are passed to FormatCurrency; every price column below checks the
                    // same value.
                    if (Configuration.GeneralPriceDisplayMode == 2)
                    {
                        taxClassController.EstimateProductTax(p, variant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Storefront);
                        // Distinct keeps a combined variant listed more than once from being
                        // estimated more than once.
                        variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Storefront));
                    }

                    // Ratings show only when reviews are active for the store and allowed for this
                    // product; otherwise the rating column is 0 and hidden.
                    if (Configuration.ProductReviewsActive && p.AllowProductReview)
                    {
                        dr[Global.DataColumns.ShowRating] = true;
                        // Products with no rating entry show 0. System.Math.Round on a double rounds
                        // halves to even, so 3.5 shows 4 and 2.5 shows 2.
                        dr[Global.DataColumns.ProductVariantOverallRating] = (productOverallRatings.Where(pr => pr.Key == p.ProductID).Any()) ? System.Math.Round(productOverallRatings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
                    }
                    else
                    {
                        dr[Global.DataColumns.ShowRating] = false;
                        dr[Global.DataColumns.ProductVariantOverallRating] = 0;
                    }

                    // On promotion the price column shows the promotion price and the retail
                    // column the normal combined price wrapped in strike tags.
                    if (variant.CombinedPromotionPrice != null)
                    {
                        dr[Global.DataColumns.ProductVariantIsOnSale] = true;
                        dr[Global.DataColumns.ProductVariantPrice] = (Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value));
                        dr[Global.DataColumns.ProductVariantRetailPrice] = "<strike>" + (Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice)) + "</strike>";
                    }
                    else
                    {
                        dr[Global.DataColumns.ProductVariantIsOnSale] = false;
                        dr[Global.DataColumns.ProductVariantPrice] = "";
                        dr[Global.DataColumns.ProductVariantRetailPrice] = "";
                    }
                    // MSRP shows only when the combined variant has one.
                    if (variant.CombinedMSRP != null)
                    {
                        dr[Global.DataColumns.ProductVariantIsShowMSRP] = true;
                        dr[Global.DataColumns.ProductVariantFormattedRetailPrice] = (Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value, variant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value));
                    }
                    else
                    {
                        dr[Global.DataColumns.ProductVariantIsShowMSRP] = false;
                        dr[Global.DataColumns.ProductVariantFormattedRetailPrice] = "";
                    }
                    dr[Global.DataColumns.ProductVariantIsShowPrice] = true;
                    // The formatted price is always filled; later steps may replace it with the
                    // product's price text.
                    dr[Global.DataColumns.ProductVariantFormattedPrice] = (Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice));
                    if (variant.RecurringInterval == 0) // One-time
                    {
                        dr[Global.DataColumns.ProductVariantFormattedRecurringBillingPeriod] = "";
                    }
                    else
                    {
                        // An interval of 1 passes an empty string in place of the count, so only
                        // the localized interval type fills the format; an interval of 3 passes
                        // the number 3.
                        dr[Global.DataColumns.ProductVariantFormattedRecurringBillingPeriod] = String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : (Object)variant.RecurringInterval, Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }
                    // Both interval columns copy the billing period text, empty for one-time
                    // sales.
                    dr[Global.DataColumns.ProductVariantSalesIntervalType] = dr[Global.DataColumns.ProductVariantFormattedRecurringBillingPeriod];
                    dr[Global.DataColumns.ProductVariantFormattedSalesIntervalType] = dr[Global.DataColumns.ProductVariantFormattedRecurringBillingPeriod];
                    // The percentage is rounded up: 0.123 becomes 12.3 and shows as 13, written
                    // between the open and close parenthesis separators after the amount.
                    if (variant.CombinedSavings > 0)
                    {
                        if (Configuration.GeneralPriceDisplayMode == 2)
                        {
                            dr[Global.DataColumns.ProductVariantSavings] = CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavingsWithTax) + Global.Separators.SpaceOpenParanthesis + System.Math.Ceiling(variant.CombinedPercentSavingsWithTax * 100) + Global.Separators.PercentageClosedParanthesis;
                        }
                        else
                        {
                            dr[Global.DataColumns.ProductVariantSavings] = CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavings) + Global.Separators.SpaceOpenParanthesis + System.Math.Ceiling(variant.CombinedPercentSavings * 100) + Global.Separators.PercentageClosedParanthesis;
                        }
                        dr[Global.DataColumns.ProductVariantPercentSavings] = true;
                    }
                    else
                    {
                        dr[Global.DataColumns.ProductVariantSavings] = "";
                        dr[Global.DataColumns.ProductVariantPercentSavings] = false;
                    }

                    // Custom price text replaces the numeric price and turns off the sale price
                    // and savings for the row.
                    if (!string.IsNullOrEmpty(ContentLocale.GetValue(variant.PriceText)))
                    {
                        dr[Global.DataColumns.ProductVariantFormattedPrice] = ContentLocale.GetValue(variant.PriceText);
                        // The retail price column receives the price text CSS class name in this
                        // case.
                        dr[Global.DataColumns.ProductVariantRetailPrice] = Global.CssClassNames.PriceText;
                        dr[Global.DataColumns.ProductVariantIsOnSale] = false;
                        dr[Global.DataColumns.ProductVariantPrice] = "";
                        dr[Global.DataColumns.ProductVariantSavings] = "";
                        dr[Global.DataColumns.ProductVariantPercentSavings] = false;
                    }

                    // Defaults for rows that skip the stock branch below; that branch overwrites
                    // them when the product can be ordered online.
                    dr[Global.DataColumns.ProductVariantQuantityDefault] = 1;
                    dr[Global.DataColumns.ProductVariantIsQuantityBetweenMinMaxOrEqualsMin] = true;
                    dr[Global.DataColumns.ProductVariantMinQuantity] = Global.CheckBoxValues.False;
                    dr[Global.DataColumns.ProductVariantMaxQuantity] = Global.CheckBoxValues.True;

                    // Online purchase requires internet ordering, both the product and the variant
                    // dynamic form code to be of type NewNonSerialized, and inventory counted in
                    // units. Every other row is shown as not in stock with all four button flags
                    // off.
                    if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.NewNonSerialized && new Code(variant.DynamicFormCode).Type == CodeType.NewNonSerialized && variant.InventoryUnitType == (int)InventoryUnitType.Unit)
                    {
                        dr[Global.DataColumns.ProductVariantIsInStock] = true;
                        // The two flag pairs are set opposite to each other: one-time sales turn
                        // on the ShowAddToCart and ShowBuyNow pair, any other sales type the
                        // Visible pair.
                        if (variant.SalesType == (int)SalesType.OneTime)
                        {
                            dr[Global.DataColumns.ProductVariantIsShowAddToCart] = true;
                            dr[Global.DataColumns.ProductVariantIsShowBuyNow] = true;
                            dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = false;
                            dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = false;
                        }
                        else
                        {
                            dr[Global.DataColumns.ProductVariantIsShowAddToCart] = false;
                            dr[Global.DataColumns.ProductVariantIsShowBuyNow] = false;
                            dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = true;
                            dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = true;
                        }

                        // A minimum order quantity becomes both the lower bound and the starting
                        // quantity.
                        if (variant.MinOrderQuantity != null)
                        {
                            dr[Global.DataColumns.ProductVariantMinQuantity] = variant.MinOrderQuantity.ToString();
                            dr[Global.DataColumns.ProductVariantQuantityDefault] = variant.MinOrderQuantity;
                        }

                        if (variant.MaxOrderQuantity != null)
                        {
                            dr[Global.DataColumns.ProductVariantMaxQuantity] = variant.MaxOrderQuantity.ToString();
                        }

                        // False only when minimum and maximum are both set and equal, for example
                        // both 5; a missing minimum or differing bounds give true.
                        if (variant.MinOrderQuantity != variant.MaxOrderQuantity || variant.MinOrderQuantity == null)
                        {
                            dr[Global.DataColumns.ProductVariantIsQuantityBetweenMinMaxOrEqualsMin] = true;
                        }
                        else
                        {
                            dr[Global.DataColumns.ProductVariantIsQuantityBetweenMinMaxOrEqualsMin] = false;
                        }
                        
                        // Without inventory of its own, the variant takes the smallest number of
                        // bundles its parts can supply. Parts that do not track inventory or that
                        // let customers order when empty are skipped. A part with 10 in stock and
                        // a minimum of 3 gives 3, one with 7 and no minimum gives 7, so the result
                        // is 3. With no qualifying part the inventory stays null and is treated as
                        // unlimited.
                        int? inventory = variant.Inventory;
                        if (inventory == null)
                        {
                            foreach (ProductPart productPart in productParts)
                            {
                                if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehavior.LetCustomerOrder)
                                {
                                    int inventoryDivisor = (productPart.MinOrderQuantity == null ? 1 : (int)productPart.MinOrderQuantity);
                                    int productPartInventory = (int)System.Math.Floor((double)(productPart.ProductVariant.Inventory) / inventoryDivisor);
                                    if (inventory == null || productPartInventory < inventory)
                                    {
                                        inventory = productPartInventory;
                                    }
                                }
                            }
                        }

                        // Stock is checked against the variant's default quantity, not against the
                        // minimum order quantity set as the row default above.
                        int quantityDefault = variant.DefaultQuantity;
                        // Untracked stock sets the buttons by sales type and leaves the maximum
                        // quantity as it was.
                        if (inventory == null)
                        {
                            if (variant.SalesType == (int)SalesType.OneTime)
                            {
                                dr[Global.DataColumns.ProductVariantIsShowAddToCart] = true;
                                dr[Global.DataColumns.ProductVariantIsShowBuyNow] = true;
                                dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = false;
                                dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = false;
                            }
                            else
                            {
                                dr[Global.DataColumns.ProductVariantIsShowAddToCart] = false;
                                dr[Global.DataColumns.ProductVariantIsShowBuyNow] = false;
                                dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = true;
                                dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = true;
                            }
                        }
                        else if (inventory != null && inventory >= quantityDefault)
                        {
                            if (variant.SalesType == (int)SalesType.OneTime)
                            {
                                dr[Global.DataColumns.ProductVariantIsShowAddToCart] = true;
                                dr[Global.DataColumns.ProductVariantIsShowBuyNow] = true;
                                dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = false;
                                dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = false;
                            }
                            else
                            {
                                dr[Global.DataColumns.ProductVariantIsShowAddToCart] = false;
                                dr[Global.DataColumns.ProductVariantIsShowBuyNow] = false;
                                dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = true;
                                dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = true;
                            }
                            dr[Global.DataColumns.ProductVariantMaxQuantity] = inventory.ToString();
                        }
                        else
                        {
                            // Stock below the default quantity hides every purchase button.
                            dr[Global.DataColumns.ProductVariantIsShowAddToCart] = false;
                            dr[Global.DataColumns.ProductVariantIsShowBuyNow] = false;
                            dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = false;
                            dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = false;
                        }

                        // The variant-level availability check comes last, so it can hide buttons
                        // that the stock rules turned on.
                        if (!productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
                        {
                            dr[Global.DataColumns.ProductVariantIsShowAddToCart] = false;
                            dr[Global.DataColumns.ProductVariantIsShowBuyNow] = false;
                            dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = false;
                            dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = false;
                        }
                    }
                    else
                    {
                        dr[Global.DataColumns.ProductVariantIsInStock] = false;
                        dr[Global.DataColumns.ProductVariantIsShowAddToCart] = false;
                        dr[Global.DataColumns.ProductVariantIsShowBuyNow] = false;
                        dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = false;
                        dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = false;
                    }
                    // Each display flag is combined with the product's own show setting; an unset
                    // cell reads as false. ProductVariantIsShowPrice is always true before this
                    // point, so it ends up equal to ShowPrice.
                    dr[Global.DataColumns.ProductVariantIsShowPrice] = (dr[Global.DataColumns.ProductVariantIsShowPrice] as bool? ?? false) && p.ShowPrice;
                    dr[Global.DataColumns.ProductVariantIsOnSale] = (dr[Global.DataColumns.ProductVariantIsOnSale] as bool? ?? false) && p.ShowPrice;
                    dr[Global.DataColumns.ProductVariantPercentSavings] = (dr[Global.DataColumns.ProductVariantPercentSavings] as bool? ?? false) && p.ShowSavings;
                    dr[Global.DataColumns.ProductVariantIsShowMSRP] = (dr[Global.DataColumns.ProductVariantIsShowMSRP] as bool? ?? false) && p.ShowMSRP;
                    dr[Global.DataColumns.ProductVariantIsInStock] = (dr[Global.DataColumns.ProductVariantIsInStock] as bool? ?? false) && p.ShowQuantity;
                    dr[Global.DataColumns.ProductVariantIsShowAddToCart] = (dr[Global.DataColumns.ProductVariantIsShowAddToCart] as bool? ?? false) && p.ShowAddToCart;
                    dr[Global.DataColumns.ProductVariantIsShowBuyNow] = (dr[Global.DataColumns.ProductVariantIsShowBuyNow] as bool? ?? false) && p.ShowBuyNow;
                    dr[Global.DataColumns.ProductVariantIsAddToCartVisible] = (dr[Global.DataColumns.ProductVariantIsAddToCartVisible] as bool? ?? false) && p.ShowAddToCart;
                    dr[Global.DataColumns.ProductVariantIsBuyNowVisible] = (dr[Global.DataColumns.ProductVariantIsBuyNowVisible] as bool? ?? false) && p.ShowBuyNow;

                    // Desired and purchased quantities let the grid show how much of the request
                    // is still open.
                    dr[Global.DataColumns.ProductVariantDesiredQuantity] = item.WishListDetail.DesiredQuantity;
                    // Variants never ordered from this list show 0 purchased.
                    dr[Global.DataColumns.WishListDetailQuantityPurchased] = (orderedQuantities.ContainsKey(item.WishListDetail.ProductVariantID) ? orderedQuantities[item.WishListDetail.ProductVariantID] : 0);

                    dt.Rows.Add(dr);
                }
            }

            // Binding a DataTable binds its default view, so this sort by name applies to the
            // grid.
            dt.DefaultView.Sort = Global.DataColumns.ProductVariantNameSortByName;

            WishListDetailGridView.DataSource = dt;
            WishListDetailGridView.DataBind();
        }

        /// <summary>
        /// Populate WishList GridView.
        /// </summary>
        private void BindWishLists()
        {
            // Row shape for WishListGridView; Name is also the column SortDataView sorts by by
            // default.
            DataTable dt = new DataTable();

            dt.Columns.Add(Global.DataColumns.Name);
            dt.Columns.Add(Global.DataColumns.WishList);
            dt.Columns.Add(Global.DataColumns.Registrants);
            dt.Columns.Add(Global.DataColumns.EventDate);
            dt.Columns.Add(Global.DataColumns.EventLocation);

            // Only published lists of the chosen type in this portal that match the search text
            // are returned. int.Parse throws if no type is selected, since the selected value is
            // then empty.
            foreach (Fenrotor.Business.Fenrotor.SolmeTec.WishList item in new WishListController().GetPublishedWishListsByFilter(PortalId, (WishListType)Enum.ToObject(typeof(WishListType), int.Parse(TypeRadioButtonList.SelectedValue)), SearchTextBox.Text))
            {
                DataRow dr = dt.NewRow();

                dr[Global.DataColumns.Name] = item.Name;

                // The GUID is formatted with the configured format string and URL-encoded, and the
                // link returns to this same tab, where Page_Load switches to the detail view.
                string[] urlParams =
                {
                    Global.QueryStringKeys.WishListGUID + Global.QueryStringValueDelimiter + Server.UrlEncode(item.WishListGUID.ToString(Global.DataFormatStrings.UniversallyUniqueIdentifier))
                };
                dr[Global.DataColumns.WishList] = Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, urlParams);

                dr[Global.DataColumns.Registrants] = item.RegistrantFirstName + " " + item.RegistrantLastName;
                // Here the second registrant is added only when their first name is set, and the
                // text is not HTML-encoded.
                if (!String.IsNullOrEmpty(item.Registrant2FirstName))
                {
                    dr[Global.DataColumns.Registrants] += " & " + item.Registrant2FirstName + " " + item.Registrant2LastName;
                }

                dr[Global.DataColumns.EventDate] = item.EventDate == null ? "" : ((DateTime)(item.EventDate)).ToString(Global.DateFormatString);

                // Starts empty so the comma-joined parts below can be appended even when no
                // country is set.
                dr[Global.DataColumns.EventLocation] = "";
                if (!String.IsNullOrEmpty(item.EventCountryCode))
                {
                    DotNetNuke.Common.Lists.ListEntryInfo listEntry = listController.GetListEntryInfo(Global.ListNames.Country, item.EventCountryCode);
                    dr[Global.DataColumns.EventLocation] = (listEntry == null ? Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(item.EventCountryCode).Name : listEntry.Text);
                }
                if (!String.IsNullOrEmpty(item.EventSubdivisionCode))
                {
                    IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> subdivisions = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + Global.ListHierarchyDelimiter + item.EventCountryCode);
                    DotNetNuke.Common.Lists.ListEntryInfo listEntry = subdivisions.Where(r => r.Value == item.EventSubdivisionCode).FirstOrDefault();
                    // Region names are looked up within the event country, as in DisplayWishList,
                    // and prefixed with the comma separator.
                    dr[Global.DataColumns.EventLocation] += Global.Separators.Comma + (listEntry == null ? Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(item.EventSubdivisionCode).Name : listEntry.Text);
                }
                if (!String.IsNullOrEmpty(item.EventCity))
                {
                    dr[Global.DataColumns.EventLocation] += Global.Separators.Comma + item.EventCity;
                }

                dt.Rows.Add(dr);
            }

            // Keeping the table in ViewState lets later sorting postbacks re-sort it without
            // searching again; it also sends the whole table to the browser and back with each
            // request.
            ViewState[Global.DataColumns.DataTable] = dt;

            // Binding goes through SortDataView so a new search keeps the column and direction
            // last chosen.
            WishListGridView.DataSource = SortDataView();
            WishListGridView.DataBind();
        }

        /// <summary>
        /// Returns a Sorted Data View from WishList GridView.
        /// </summary>
        private DataView SortDataView()
        {
            DataTable dt = ViewState[Global.DataColumns.DataTable] as DataTable;

            if (dt != null)
            {
                // The first call with no saved sort sets Name ascending, so the direction read
                // below is never missing.
                if (ViewState[Global.DataColumns.SortExpression] == null)
                {
                    ViewState[Global.DataColumns.SortExpression] = Global.DataColumns.Name;
                    ViewState[Global.DataColumns.SortDirection] = SortDirection.Ascending;
                }

                DataView dataView = new DataView(dt);
                // The sort string is the column name followed by the ascending or descending
                // suffix, for example Name and Ascending give Name plus the ascending suffix.
                dataView.Sort = ViewState[Global.DataColumns.SortExpression].ToString() + ((int)ViewState[Global.DataColumns.SortDirection] == (int)SortDirection.Ascending ? Global.SortDirections.Ascending : Global.SortDirections.Descending);
                return dataView;
            }

            return null;
        }
        #endregion
    }
}
