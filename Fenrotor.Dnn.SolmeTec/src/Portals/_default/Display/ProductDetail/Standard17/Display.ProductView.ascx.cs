/*
 * Fills a product detail view for one product and one of its variants, section by section. It
 * covers the gallery thumbnails and main image, the comparison checkbox, the booking date pickers
 * with their disabled days, and the component models handed to ProductDetailHandler. It then
 * covers the required-product price list, the stock-driven choice between cart, quote and sold-out
 * controls, and the wish list button and menu. The method reads class fields it does not set:
 * displayGalleries, detailedGalleries, productComparisonTabID, manageWishListTabID and several
 * controllers. Order matters: every stock and required-product check runs before the final
 * show-settings block, which only ANDs each control's current visibility with the product and
 * configuration flags, so it can hide controls but never reveal one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;

using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Permissions;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

using Telerik.Web.UI;

using Stream = System.IO.Stream;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard17
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Methods

        /// <summary>
        /// Builds every part of the detail view in a fixed order; later sections overwrite the
        /// button visibility set by earlier ones, so moving a block changes which rule wins.
        /// </summary>
        private void BindProductDetail(Product product, ProductVariant productVariant)
        {
            #region Display Galleries
            // Hidden by default and shown only when at least one display gallery exists, so an
            // empty displayGalleries list leaves no thumbnail link at all.
            DisplayGalleryHyperLink.Visible = false;
            if (displayGalleries.Count > 0)
            {
                DisplayGalleryHyperLink.Visible = true;
                // The thumbnail comes from the first display gallery, built as PortalsDefault,
                // then the portal id, then ThumbnailsPath, then the localized media file name;
                // with PortalId 3 the id 3 sits between the two path constants.
                DisplayGalleryHyperLink.ImageUrl = PortalsDefault + base.PortalId + ThumbnailsPath + Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGalleries[0].MediaFile);
                DisplayGalleryHyperLink.ToolTip = Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGalleries[0].AlternateText);
                DisplayGalleryHyperLink.Attributes["rel"] = "shadowbox";
                
                // Takes the first featured detailed gallery; when none is featured, NavigateUrl is
                // left unset rather than pointing at a thumbnail.
                Fenrotor.Business.Fenrotor.SolmeTec.Gallery gallery = detailedGalleries.Where(x => x.Featured).FirstOrDefault();
                if (gallery != null)
                {
                    DisplayGalleryHyperLink.NavigateUrl = PortalsDefault + base.PortalId + ImagesPath + Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile);
                }
                // The tile list is bound only for two or more display galleries; with exactly one,
                // the single hyperlink above is the whole gallery.
                if (displayGalleries.Count > 1)
                {
                    // Each row is filled under these four column names, one row per gallery in
                    // list order.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("DisplayGalleryImageUrl");
                    dt.Columns.Add("DisplayGalleryHyperLinkNavigateUrl");
                    dt.Columns.Add("DetailedGalleryImageUrl");
                    dt.Columns.Add("DisplayGalleryImageAlternateText");
                    for (int i = 0; i < displayGalleries.Count; i++)
                    {
                        Fenrotor.Business.Fenrotor.SolmeTec.Gallery displayGallery = displayGalleries[i];
                        DataRow dr = dt.NewRow();
                        string fileDisplayImageName = ResolveUrl(PortalsDefault + base.PortalId + ThumbnailsPath + Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.MediaFile));
                        // Tile image URL goes through the display handler with width, cache level,
                        // portal id and URL-encoded media file; the separators are written as
                        // "&amp;" because the string ends up inside HTML markup.
                        dr["DisplayGalleryImageUrl"] = ResolveUrl(PortalsDefault + base.PortalId + DisplayHandlerPath) + "?" + Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth + "&amp;" + Global.QueryStringKeys.CacheLevel + "=" + ((int)CacheLevel.Menu) + "&amp;" + Global.QueryStringKeys.PortalID + "=" + base.PortalId + "&amp;" + Global.QueryStringKeys.MediaFile + "=" + HttpUtility.UrlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.MediaFile));

                        // Clicking a tile calls mpuacse8mj2yiefdhs8c with the display hyperlink's
                        // client id, the resolved thumbnail path and the alt text;
                        // JavaScriptStringEncode escapes quotes so an alt text like "Men's" cannot
                        // close the single-quoted literal early.
                        dr["DisplayGalleryHyperLinkNavigateUrl"] = "javascript:mpuacse8mj2yiefdhs8c('" + DisplayGalleryHyperLink.ClientID + "' ,'" + fileDisplayImageName + "' ,'" + HttpUtility.JavaScriptStringEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.AlternateText)) + "')";

                        // The same featured detailed gallery is looked up on every pass, so every
                        // row gets the same detailed value; with no featured gallery the column
                        // stays empty.
                        Fenrotor.Business.Fenrotor.SolmeTec.Gallery detailedGallery = detailedGalleries.Where(x => x.Featured).FirstOrDefault();
                        if (detailedGallery != null)
                        {
                            // A new row's cell holds DBNull, whose string form is empty, so the
                            // stored value has the shape
                            // "|handlerUrl|DetailedGalleryImageClientId".
                            dr["DetailedGalleryImageUrl"] = dr["DetailedGalleryImageUrl"] + "|" + ResolveUrl(PortalsDefault + base.PortalId + DisplayHandlerPath) + "?" + Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth + "&amp;" + Global.QueryStringKeys.PortalID + "=" + base.PortalId + "&amp;" + Global.QueryStringKeys.MediaFile + "=" + HttpUtility.UrlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.MediaFile)) + "|" + DetailedGalleryImage.ClientID;
                        }
                        dr["DisplayGalleryImageAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.AlternateText);

                        dt.Rows.Add(dr);
                    }

                    DisplayTileGalleryListView.DataSource = dt;
                    DisplayTileGalleryListView.DataBind();
                }
            }
            // Placeholder image used when there are no detailed galleries; it is replaced below as
            // soon as one exists.
            DetailedGalleryImage.ImageUrl = PortalsDefault + base.PortalId + ImagesPath + "NoImage.jpg";
            if (detailedGalleries.Count > 0)
            {
                // Second tile list for the full-size images, again bound only for two or more
                // entries; its rows leave DetailedGalleryImageUrl empty.
                if (detailedGalleries.Count > 1)
                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("DisplayGalleryImageUrl");
                    dt.Columns.Add("DisplayGalleryHyperLinkNavigateUrl");
                    dt.Columns.Add("DetailedGalleryImageUrl");
                    dt.Columns.Add("DisplayGalleryImageAlternateText");
                    for (int i = 0; i < detailedGalleries.Count; i++)
                    {
                        Fenrotor.Business.Fenrotor.SolmeTec.Gallery detailedGallery = detailedGalleries[i];
                        
                        DataRow dr = dt.NewRow();
                        // Uses ImagesPath rather than ThumbnailsPath, so clicking a detailed tile
                        // swaps the full-size file into DetailedGalleryImage.
                        string fileDetailedImageName = ResolveUrl(PortalsDefault + base.PortalId + ImagesPath + Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.MediaFile));
                        dr["DisplayGalleryImageUrl"] = ResolveUrl(PortalsDefault + base.PortalId + DisplayHandlerPath) + "?" + Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth + "&amp;" + Global.QueryStringKeys.CacheLevel + "=" + ((int)CacheLevel.Menu) + "&amp;" + Global.QueryStringKeys.PortalID + "=" + base.PortalId + "&amp;" + Global.QueryStringKeys.MediaFile + "=" + HttpUtility.UrlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.MediaFile));
                        // Unlike the display tiles, these links target DetailedGalleryImage's
                        // client id, so the main image is swapped in place.
                        dr["DisplayGalleryHyperLinkNavigateUrl"] = "javascript:mpuacse8mj2yiefdhs8c('" + DetailedGalleryImage.ClientID + "' ,'" + fileDetailedImageName + "' ,'" + HttpUtility.JavaScriptStringEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.AlternateText)) + "')";
             
                        dr["DisplayGalleryImageAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.AlternateText);

                        dt.Rows.Add(dr);
                    }

                    DetailedTileGalleryListView.DataSource = dt;
                    DetailedTileGalleryListView.DataBind();
                }

                // Hovering the display hyperlink swaps the first detailed image into
                // DetailedGalleryImage; this attribute is set even when the hyperlink was hidden
                // above.
                DisplayGalleryHyperLink.Attributes["onmouseover"] = "mpuacse8mj2yiefdhs8c('" + DetailedGalleryImage.ClientID + "'," +

                    "'" + ResolveUrl(PortalsDefault + base.PortalId + ImagesPath + Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGalleries[0].MediaFile)) + "') ";

                // A null user agent is treated as empty and falls through to 45px; agents
                // containing "KHTML" or "Firefox" both get 55px.
                if ((Request.UserAgent ?? "").Contains("KHTML"))
                {
                    DisplayGalleryHyperLink.Style["padding-bottom"] = "55px";
                }
                else if ((Request.UserAgent ?? "").Contains("Firefox"))
                {
                    DisplayGalleryHyperLink.Style["padding-bottom"] = "55px";
                }
                else
                {
                    DisplayGalleryHyperLink.Style["padding-bottom"] = "45px";
                }

                // The main image always starts as the first detailed gallery, and its tooltip
                // mirrors the alt text.
                DetailedGalleryImage.ImageUrl = PortalsDefault + base.PortalId + ImagesPath + Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGalleries[0].MediaFile);
                DetailedGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGalleries[0].AlternateText);
                DetailedGalleryImage.ToolTip = DetailedGalleryImage.AlternateText;
                // Returning false from onclick cancels the browser's default click action on the
                // image.
                DetailedGalleryImage.Attributes["onclick"] = "return false;";
            }
            #endregion

            #region Product Comparison
            // Any one of three conditions hides the comparison panel: the feature is off in
            // configuration, no comparison tab is set (id 0), or the variant opts out.
            if (!Configuration.ProductComparisonActive || productComparisonTabID == 0 || productVariant.AllowProductComparison == false)
            {
                ProductComparisonPanel.Visible = false;
            }
            else
            {
                ProductComparisonPanel.Visible = true;
                // The comparison list is kept in session per portal by appending the portal id to
                // the key; a missing list (null) leaves the checkbox unchecked.
                List<int> productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + base.PortalId);
                ProductComparisonCheckBox.Checked = productComparisonList != null && productComparisonList.Contains(productVariant.ProductVariantID);
                // Toggling happens client side through TagService.ToggleProduct with the variant
                // id, not through a postback.
                ProductComparisonCheckBox.Attributes["onclick"] = "TagService.ToggleProduct(" + productVariant.ProductVariantID + ");";
                ProductComparisonHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(productComparisonTabID);
            }
            #endregion

            #region Product Booking
            //reset
            ProductBookingPanel.Visible = false;

            // Booking pickers appear only for variants whose inventory unit type is not None.
            if (productVariant.InventoryUnitType != (int)ProductInventoryUnitType.None)
            {
                //show booking
                ProductBookingPanel.Visible = true;
                
                //set min and max
                DateTime minBookingDate = productVariant.MinBookingDate ?? DateTime.UtcNow.Date;
                // Without stored bounds the range runs from today's UTC date to one day plus two
                // years after the minimum; a minimum of day D gives a maximum of D + 1 day + 2
                // years.
                DateTime maxBookingDate = productVariant.MaxBookingDate ?? minBookingDate.AddDays(1).AddYears(2);

                // Bounds are kept in UTC and shown in the portal's time zone, so both ends shift
                // by the portal's offset.
                BookingStartDateDnnDateTimePicker.MinDate = TimeZoneInfo.ConvertTimeFromUtc(minBookingDate, base.PortalSettings.TimeZone);
                BookingStartDateDnnDateTimePicker.MaxDate = TimeZoneInfo.ConvertTimeFromUtc(maxBookingDate, base.PortalSettings.TimeZone);

                // The stop picker shares the start picker's range, so a stop date can fall
                // anywhere in the same window.
                BookingStopDateDnnDateTimePicker.MinDate = BookingStartDateDnnDateTimePicker.MinDate;
                BookingStopDateDnnDateTimePicker.MaxDate = BookingStartDateDnnDateTimePicker.MaxDate;

                // Time-of-day limits are applied only when the variant defines them; otherwise the
                // pickers keep their own defaults.
                if (productVariant.MinBookingTime.HasValue) 
                {
                    BookingStartDateDnnDateTimePicker.TimeView.StartTime = productVariant.MinBookingTime.Value;
                    BookingStopDateDnnDateTimePicker.TimeView.StartTime = productVariant.MinBookingTime.Value;
                }

                if (productVariant.MaxBookingTime.HasValue) 
                {
                    BookingStartDateDnnDateTimePicker.TimeView.EndTime = productVariant.MaxBookingTime.Value;
                    BookingStopDateDnnDateTimePicker.TimeView.EndTime = productVariant.MaxBookingTime.Value;
                }
                
                //show exclusions if existed
                foreach (DateTime bookingDate in productVariantController.GetBookingExclusionDates(productVariant, minBookingDate, maxBookingDate))
                {
                    // Each exclusion date becomes a disabled, unselectable calendar day styled
                    // ProductVariantBookingExclusion; the same day object is added to both
                    // pickers.
                    RadCalendarDay calendarDay = new RadCalendarDay();
                    calendarDay.Date = TimeZoneInfo.ConvertTimeFromUtc(bookingDate, base.PortalSettings.TimeZone);
                    calendarDay.IsDisabled = true;
                    calendarDay.IsSelectable = false;
                    calendarDay.ItemStyle.CssClass = "ProductVariantBookingExclusion";

                    BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                    BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                }

                //show unavailable dates if existed
                foreach (DateTime bookingDate in productVariantController.GetBookingUnavailableDates(productVariant, minBookingDate, maxBookingDate))
                {
                    // Unavailable dates get the same treatment as exclusions but a different CSS
                    // class, so the two can be styled apart.
                    RadCalendarDay calendarDay = new RadCalendarDay();
                    calendarDay.Date = TimeZoneInfo.ConvertTimeFromUtc(bookingDate, base.PortalSettings.TimeZone);
                    calendarDay.IsDisabled = true;
                    calendarDay.IsSelectable = false;
                    calendarDay.ItemStyle.CssClass = "ProductVariantBookingUnavailable";

                    BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                    BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                }

                //customized for inventory unit types
                //Hours
                if (productVariant.InventoryUnitType == (int)ProductInventoryUnitType.TimeSlot)
                {
                    // TimeSlot bookings show the time popup and a date-and-time format with hour,
                    // minutes and AM/PM, and use the date-time empty messages.
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = true;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = true;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy h:mm tt";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy h:mm tt";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStartDateTimeLabel.Text", base.LocalResourceFile);
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStopDateTimeLabel.Text", base.LocalResourceFile);
                }
                //Days
                else if (productVariant.InventoryUnitType == (int)ProductInventoryUnitType.Period)
                {
                    // Period bookings hide the time popup and use a date-only format.
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStartDateLabel.Text", base.LocalResourceFile);
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStopDateLabel.Text", base.LocalResourceFile);

                }
                //Weeks
                else if (productVariant.InventoryUnitType == (int)ProductInventoryUnitType.Week)
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStartDateLabel.Text", base.LocalResourceFile);
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStopDateLabel.Text", base.LocalResourceFile);

                    // Walks every day of the window in portal time and disables each day whose
                    // DayOfWeek is not 0 (Sunday), so only Sundays can be picked; a 14-day window
                    // leaves exactly two selectable days.
                    for (DateTime bookingDate = TimeZoneInfo.ConvertTimeFromUtc(minBookingDate, base.PortalSettings.TimeZone); bookingDate <= TimeZoneInfo.ConvertTimeFromUtc(maxBookingDate, base.PortalSettings.TimeZone); bookingDate = bookingDate.AddDays(1))
                    {
                        //start of the week
                        if (bookingDate.DayOfWeek != 0)
                        {
                            RadCalendarDay calendarDay = new RadCalendarDay();
                            calendarDay.Date = bookingDate;
                            calendarDay.IsDisabled = true;
                            calendarDay.IsSelectable = false;
                            calendarDay.ItemStyle.CssClass = "ProductVariantBookingBoundary";

                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                        }
                    }
                }
                //Months
                else if (productVariant.InventoryUnitType == (int)ProductInventoryUnitType.Month)
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStartDateLabel.Text", base.LocalResourceFile);
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStopDateLabel.Text", base.LocalResourceFile);

                    // Disables every day except the first of each month; a window from the 15th of
                    // one month to the 14th three months later leaves three selectable days.
                    for (DateTime bookingDate = TimeZoneInfo.ConvertTimeFromUtc(minBookingDate, base.PortalSettings.TimeZone); bookingDate <= TimeZoneInfo.ConvertTimeFromUtc(maxBookingDate, base.PortalSettings.TimeZone); bookingDate = bookingDate.AddDays(1))
                    {
                        //start of the month
                        if (bookingDate.Day != 1)
                        {
                            RadCalendarDay calendarDay = new RadCalendarDay();
                            calendarDay.Date = bookingDate;
                            calendarDay.IsDisabled = true;
                            calendarDay.IsSelectable = false;
                            calendarDay.ItemStyle.CssClass = "ProductVariantBookingBoundary";

                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                        }
                    }
                }
                //Years
                else
                {
                    // Any unit type not matched above lands in this branch, not only Year.
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "ddd, MMM dd, yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStartDateLabel.Text", base.LocalResourceFile);
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = Localization.GetString("SelectStopDateLabel.Text", base.LocalResourceFile);

                    // Only January 1 stays selectable, because a day is disabled when either its
                    // month is not 1 or its day is not 1.
                    for (DateTime bookingDate = TimeZoneInfo.ConvertTimeFromUtc(minBookingDate, base.PortalSettings.TimeZone); bookingDate <= TimeZoneInfo.ConvertTimeFromUtc(maxBookingDate, base.PortalSettings.TimeZone); bookingDate = bookingDate.AddDays(1))
                    {
                        //start of the year
                        if (bookingDate.Month != 1 || bookingDate.Day != 1)
                        {
                            RadCalendarDay calendarDay = new RadCalendarDay();
                            calendarDay.Date = bookingDate;
                            calendarDay.IsDisabled = true;
                            calendarDay.IsSelectable = false;
                            calendarDay.ItemStyle.CssClass = "ProductVariantBookingBoundary";

                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                        }
                    }
                }
            }
            #endregion

            #region Product Component

            // Components are hidden by default and shown when the variant has at least one active
            // component.
            ProductComponentPanel.Visible = false;

            List<ProductComponentModel> productComponentModels = new List<ProductComponentModel>();
            // Active components are ordered by DisplayOrder; this list is reused later by the
            // inventory calculation.
            var productComponents = productComponentController.GetActiveProductComponentsByProductVariant(productVariant.ProductVariantID).OrderBy(z => z.DisplayOrder).ToList();
            if (productComponents.Count > 0)
            {
                //at least one component
                ProductComponentPanel.Visible = true;

                foreach (var productComponent in productComponents) 
                {
                    // SelectOne components still make the panel visible but are left out of the
                    // models handed to ProductDetailHandler.
                    if (productComponent.ComponentType != (int)Fenrotor.Business.Fenrotor.SolmeTec.ProductComponentType.SelectOne)
                    {
                        ProductComponentModel productComponentModel = new ProductComponentModel(productComponent);

                        foreach (var productPart in productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID).OrderBy(z => z.DisplayOrder))
                        {
                            ProductPartModel productPartModel = new ProductPartModel(productPart);
                            // In tax-included mode the part price is formatted from both the
                            // selling price and the price with tax; otherwise only the selling
                            // price is formatted.
                            productPartModel.SellingPriceLabel = (Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.PriceDisplayMode.TaxIncluded) ? CurrencyController.Instance.FormatCurrency(base.PortalId, productPart.ProductVariant.SellingPrice, productPart.ProductVariant.SellingPriceWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, productPart.ProductVariant.SellingPrice);
                            productPartModel.Selected = productPart.Selected;
                            // The part's quantity starts at its default quantity and is set on the
                            // ProductPart held by the model.
                            productPartModel.ProductPart.Quantity = productPart.DefaultQuantity;

                            productComponentModel.ProductPartModels.Add(productPartModel);
                        }

                        productComponentModels.Add(productComponentModel);
                    }
                }
            }
            // Called even when the model list is empty, after all non-SelectOne components and
            // their parts are built.
            ProductDetailHandler(product, productVariant, productComponentModels);
            #endregion

            #region Required Product
            RequiredProductPanel.Visible = false;
            // Only active, published required variants of this variant are listed; the same list
            // drives the sold-out check further down.
            List<ProductVariant> productVariants = productVariantController.GetActivePublishedRequiredProductVariantsByProductVariant(productVariant.ProductVariantID).ToList();
            if (productVariants.Count > 0)
            {
                //at least one required product
                RequiredProductPanel.Visible = true;

                DataTable dt = new DataTable();
                dt.Columns.Add("RequiredProductNameLabelText");
                dt.Columns.Add("RequiredProductPriceLabelText");

                foreach (ProductVariant productVAR in productVariants)
                {

                    // Each required variant is passed to CalculateProduct with its default
                    // quantity and the current user and host address before its price fields are
                    // read.
                    CartController.Instance.CalculateProduct(productVAR, null, productVAR.DefaultQuantity, null, null, null, base.UserInfo, Request.UserHostAddress, base.PortalId);

                    //productBase
                    Product productBase = productController.GetProduct(productVAR.ProductID);

                    if (Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.PriceDisplayMode.TaxIncluded)
                    {
                        TaxClassController taxClassController = new TaxClassController();
                        // Tax is estimated only in tax-included mode, for the portal's default
                        // country by its two-letter ISO code and an online order origin.
                        taxClassController.EstimateProductTax(productBase, productVAR, null, null, null, base.PortalId, Global.GetDefaultCountry(base.PortalId).IsoAlpha2Code, base.UserInfo, SalesOrderOriginType.Online);
                    }

                    DataRow dr = dt.NewRow();
                    // The product name is followed by a line break and the variant name only when
                    // the variant name is non-empty; the text carries raw HTML markup.
                    dr["RequiredProductNameLabelText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productBase.Name) + (string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(productVAR.Name)) ? "" : "<br />"+Fenrotor.Data.Dnn.ContentLocale.GetValue(productVAR.Name));
                    // A promotion price, when present, is shown in place of the regular price,
                    // with its taxed value in tax-included mode.
                    if (productVAR.PromotionPrice.HasValue)
                    {
                        dr["RequiredProductPriceLabelText"] = (Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.PriceDisplayMode.TaxIncluded) ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(base.PortalId, productVAR.PromotionPrice.Value, productVAR.PromotionPriceWithTax.Value) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(base.PortalId, productVAR.PromotionPrice.Value);
                    }
                    else
                    {
                        dr["RequiredProductPriceLabelText"] = (Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.PriceDisplayMode.TaxIncluded) ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(base.PortalId, productVAR.Price, productVAR.PriceWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(base.PortalId, productVAR.Price);
                    }

                    // A localized PriceText, when non-empty, replaces whatever price string was
                    // just formatted.
                    if (!string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(productVAR.PriceText)))
                    {
                        dr["RequiredProductPriceLabelText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVAR.PriceText);
                    }

                    dt.Rows.Add(dr);
                }

                RequiredProductListView.DataSource = dt;
                RequiredProductListView.DataBind();
            }
            #endregion

            #region Inventory, Quantity, Add To Cart, Buy Now
            

            //default to null
            int? inventory = productVariant.Inventory;

            //user inventory when inmentory on ProductVariant ws null & component existance
            if (!inventory.HasValue)
            {
                //we need to calculate bottleneck from component
                foreach (var productComponent in productComponents) 
                {
                    // This loop also covers SelectOne components, because it walks the unfiltered
                    // component list, not the models.
                    foreach (var productPart in productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID))
                    {
                        // Parts with no stock figure, or parts whose empty behavior is
                        // ContinueSelling, are skipped. If every part is skipped, inventory stays
                        // null and the bundle is treated as unlimited.
                        if (productPart.ProductVariant.Inventory.HasValue && productPart.ProductVariant.InventoryEmptyBehavior != ProductInventoryEmptyBehaviorType.ContinueSelling)
                        {
                            //fixed to min order qty of product part
                            int minOrderQuantity = productPart.MinOrderQuantity.HasValue ? productPart.MinOrderQuantity.Value : 1;

                            // Stock is counted in whole minimum-order lots: 25 in stock with a
                            // minimum of 4 gives floor(6.25) = 6 bundles; a part with no minimum
                            // counts single units.
                            int inventoryAlt = (int)System.Math.Floor(System.Convert.ToDecimal(productPart.ProductVariant.Inventory.Value) / minOrderQuantity);

                            // Keeps the smallest count seen, so parts yielding 6 and 10 bundles
                            // cap the product at 6.
                            if (inventory.HasValue)
                            {
                                if (inventoryAlt < inventory.Value)
                                {
                                    inventory = inventoryAlt;
                                }
                            }
                            else
                            {
                                inventory = inventoryAlt;
                            }
                        }
                    }
                }
            }

            //set from calculation
            if (inventory.HasValue)
            {
                // The panel shows the computed figure whether it came from the variant itself or
                // from the part bottleneck.
                InventoryPanel.Visible = true; InventoryLabel.Text = inventory.Value.ToString(); InventoryLabel.ToolTip = InventoryLabel.Text;
            }
            else
            {
                InventoryPanel.Visible = false;
            }

            //default to 1, from control item
            int quantity = productVariant.DefaultQuantity;
            
            //some conditions below

            //1 - no inventory, sell normally, even item is existed in cart
            if (!inventory.HasValue || productVariant.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.ContinueSelling)
            {
                // SalesOrder variants get cart and buy buttons; any other sales type gets the
                // quote buttons instead.
                if (productVariant.SalesType == (int)ProductSalesType.SalesOrder)
                {
                    AddToCartLinkButton.Visible = true;
                    BuyNowLinkButton.Visible = true;
                    AddToQuoteLinkButton.Visible = false;
                    QuoteNowLinkButton.Visible = false;

                }
                else 
                {
                    AddToCartLinkButton.Visible = false;
                    BuyNowLinkButton.Visible = false;
                    AddToQuoteLinkButton.Visible = true;
                    QuoteNowLinkButton.Visible = true;

                }
                SoldOutLabel.Visible = false;

            }
            //2 - we have inventory and show buy button based on inventory with default quantity
            else if (inventory.HasValue && inventory.Value >= quantity)
            {
                // Stock covers at least the default quantity, so the same sales-type choice
                // applies as for unlimited stock.
                if (productVariant.SalesType == (int)ProductSalesType.SalesOrder)
                {
                    AddToCartLinkButton.Visible = true;
                    BuyNowLinkButton.Visible = true;
                    AddToQuoteLinkButton.Visible = false;
                    QuoteNowLinkButton.Visible = false;

                }
                else
                {
                    AddToCartLinkButton.Visible = false;
                    BuyNowLinkButton.Visible = false;
                    AddToQuoteLinkButton.Visible = true;
                    QuoteNowLinkButton.Visible = true;

                }
                // The range validator's maximum is then capped at the available stock.
                SoldOutLabel.Visible = false;

                //3 - we override maximum value and min value in quantity range validator based on bottleneck
                QuantityRangeValidator.MaximumValue = inventory.Value.ToString();
            }
            //4 - out of stock

            else
            {
                
                // Reached only when stock is tracked, the variant does not continue selling when
                // empty, and stock is below the default quantity; with 2 in stock and a default of
                // 3, all four buttons hide and sold out shows.
                AddToCartLinkButton.Visible = false;
                BuyNowLinkButton.Visible = false;
                AddToQuoteLinkButton.Visible = false;
                QuoteNowLinkButton.Visible = false;

                SoldOutLabel.Visible = true;
               
            }

            //if one item required product sold out, we dont show
            foreach (ProductVariant productVAR in productVariants)
            {

                // A required variant with tracked stock below its own default quantity hides all
                // purchase buttons, shows sold out, and sets the validator maximum equal to its
                // minimum; the loop stops at the first such variant. Its InventoryEmptyBehavior is
                // not consulted.
                int requiredItemQuantity = productVAR.DefaultQuantity;
               
                
                //check item quantity is existed, item in the cart and quantity
                if (productVAR.Inventory.HasValue)
                {
                    if (productVAR.Inventory.Value < requiredItemQuantity)
                    {
                        AddToCartLinkButton.Visible = false;
                        BuyNowLinkButton.Visible = false;
                        AddToQuoteLinkButton.Visible = false;
                        QuoteNowLinkButton.Visible = false;
                        SoldOutLabel.Visible = true;

                        //set quantity maximum value
                        QuantityRangeValidator.MaximumValue = QuantityRangeValidator.MinimumValue;
                        break;
                    }
                }

                

            }
            
           
            //5 - suppress quantity when setting disable buy
            if (!product.AllowInternetOrder)
            {
                // Disabling internet orders hides the quantity panel and all four buttons but
                // leaves SoldOutLabel as the earlier checks set it.
                QuantityPanel.Visible = false;
                AddToCartLinkButton.Visible = false;
                BuyNowLinkButton.Visible = false;
                AddToQuoteLinkButton.Visible = false;
                QuoteNowLinkButton.Visible = false;
            }

            //6 - overide quantity based on code
            if (!QuantityDnnNumericTextBox.Visible && new Code(productVariant.DynamicFormCode).Type == CodeType.QuantityMinimum)
            {
                // The quantity box's visibility is read as it stands at this point; the update
                // button is hidden only when the box is hidden and the variant's dynamic form code
                // is of type QuantityMinimum.
                UpdateLinkButton.Visible = false;
            }
            #endregion

            // Runs before the wish list section below, which then sets the button's text and
            // client script.
            AddToWishlistHandler();

            #region Add To Wish List
            // The button shows only when a manage-wish-list tab is configured (id greater than 0);
            // the text is reset here so the list name appended below does not pile up.
            AddToWishListLinkButton.Visible = manageWishListTabID > 0;
            AddToWishListLinkButton.Text = Localization.GetString("AddToWishListLinkButton.Text", base.LocalResourceFile);
            if (manageWishListTabID > 0 && Request.IsAuthenticated)
            {
                int wishListIndex = 0;
                AddToWishListDnnContextMenu.Items.Clear();
                List<global::Fenrotor.Business.Fenrotor.SolmeTec.WishList> wishLists = new WishListController().GetWishListsByUser(base.UserId).OrderBy(x => x.Name).ToList();
                // Default script with no wish list id; it stays in place only when the user has no
                // wish lists, since the first list overwrites it.
                AddToWishListLinkButton.OnClientClick = "return pblovibjtyy9f9qu5ske('" + QuantityDnnNumericTextBox.ClientID + "','" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Global.QueryStringKeys.PageAction + "=" + ((int)PageAction.Display), Global.QueryStringKeys.ProductVariantQuantity) + "');";

                foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList in wishLists)
                {
                    // Lists are sorted by name and the first becomes the button's own target;
                    // names over 10 characters are cut to 7 plus "...", so "Holiday Gifts 2" shows
                    // as "Holiday...", while a 10-character name is kept whole.
                    if ((++wishListIndex) == 1)
                    {
                        if (!String.IsNullOrEmpty(wishList.Name))
                        {
                            AddToWishListLinkButton.Text += " " + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name);
                        }

                        // Same target as the default script but with WishListID added, so the
                        // click adds the product to this first list.
                        AddToWishListLinkButton.OnClientClick = "return pblovibjtyy9f9qu5ske('" + QuantityDnnNumericTextBox.ClientID 
                            + "','" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID 
                            + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) 
                            ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) 
                            : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" 
                            + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                            Global.QueryStringKeys.PageAction + "=" + ((int)PageAction.Display),
                            Global.QueryStringKeys.WishListID + "=" + wishList.WishListID,
                            Global.QueryStringKeys.ProductVariantQuantity) + "');";
                    }
                    else
                    {
                        // Every list after the first becomes a context menu item, truncated with
                        // the same 10/7 rule and prefixed by the localized menu text.
                        RadMenuItem menuItem = new RadMenuItem(Localization.GetString("MenuItemText.Text", base.LocalResourceFile)
                            + "" + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name)
                            + "");

                        // Menu items use a javascript: URL without "return", unlike the button's
                        // OnClientClick.
                        menuItem.NavigateUrl = "javascript:pblovibjtyy9f9qu5ske('" + QuantityDnnNumericTextBox.ClientID 
                            + "','" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID 
                            + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) 
                            ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) 
                            : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" 
                            + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Global.QueryStringKeys.PageAction + "=" + ((int)PageAction.Display) 
                            , Global.QueryStringKeys.WishListID + "=" + wishList.WishListID, Global.QueryStringKeys.ProductVariantQuantity) + "');";
                        AddToWishListDnnContextMenu.Items.Add(menuItem);
                    }
                }
                // A manage entry is always appended last, pointing at the manage tab with an empty
                // WishListID value.
                AddToWishListDnnContextMenu.Items.Add(new Telerik.Web.UI.RadMenuItem(Localization.GetString("ManageWishListRadMenuItem.Text", base.LocalResourceFile), DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, "", Global.QueryStringKeys.WishListID + "=")));
            }
            else
            {
                // Anonymous users, or portals without a manage tab, get the default script with no
                // wish list id and no menu.
                AddToWishListLinkButton.OnClientClick = "return pblovibjtyy9f9qu5ske('" + QuantityDnnNumericTextBox.ClientID + "','" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Global.QueryStringKeys.PageAction + "=" + ((int)PageAction.Display), Global.QueryStringKeys.ProductVariantQuantity) + "');";
            }
            #endregion

            #region Show Settings
            // Each flag is ANDed with the current visibility, the product setting and the
            // configuration setting, so a control hidden by any earlier rule stays hidden.
            InventoryPanel.Visible = InventoryPanel.Visible && product.ShowInventory && Configuration.ProductDetailInventoryShow;
            SKUPanel.Visible = SKUPanel.Visible && product.ShowSKU && Configuration.ProductDetailSKUShow;
            MSRPPricePanel.Visible = MSRPPricePanel.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
            PricePanel.Visible = PricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
            // The sale price panel follows the regular price flags, not a flag of its own.
            SalePricePanel.Visible = SalePricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
            SavingsPanel.Visible = SavingsPanel.Visible && product.ShowSavings && Configuration.ProductDetailSavingsShow;
            RewardsPointRewardPanel.Visible = RewardsPointRewardPanel.Visible && product.ShowRewardPoints && Configuration.ProductDetailRewardPointsShow;
            QuantityPanel.Visible = QuantityPanel.Visible && product.ShowQuantity && Configuration.ProductDetailQuantityShow;
            AddToCartLinkButton.Visible = AddToCartLinkButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
            BuyNowLinkButton.Visible = BuyNowLinkButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;

            // The quote buttons reuse the add-to-cart and buy-now flags, so turning those off also
            // hides quoting.
            AddToQuoteLinkButton.Visible = AddToQuoteLinkButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
            QuoteNowLinkButton.Visible = QuoteNowLinkButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;


            // The wish list button still ends up hidden after this line if manageWishListTabID set
            // it invisible earlier.
            AddToWishListLinkButton.Visible = AddToWishListLinkButton.Visible && product.ShowAddToWishList && Configuration.ProductDetailAddToWishListShow;
            UpdateLinkButton.Visible = UpdateLinkButton.Visible && product.ShowUpdate && Configuration.ProductDetailUpdateShow;
            SocialSharePanel.Visible = SocialSharePanel.Visible && product.ShowSocialShare && Configuration.ProductDetailSocialShareShow;
            #endregion
        }
        #endregion
    }
}
