/*
 * Fills the product detail view for one product and one of its variants. It sets up, in order: the
 * main and detailed gallery images and their thumbnail lists, the comparison checkbox, and the
 * booking date pickers. It then builds component models and hands them to OnLoadView, binds the
 * list of required products, works out a stock count, and picks which purchase buttons show. Last
 * come the wish list button and menu, and a final pass that can only hide tiles. The method reads
 * class state (displayGalleries, detailedGalleries, productComparisonTabID, manageWishListTabID
 * and several controllers). The order of its steps decides which visibility wins.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Fenrotor.Dnn;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Web;
using Newtonsoft.Json;
using Math = System.Math;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Button visibility is decided in stages. The stock check sets the buttons on or off. The
        /// required-product check and the AllowInternetOrder check can then only turn them off, and
        /// the masking at the end ANDs them with the product and configuration flags. Moving a step
        /// after the masking would let it show a tile the flags meant to hide.
        /// </summary>
        private void LoadView(Product product, ProductVariant productVariant)
        {
            // The link starts hidden, so it stays hidden when displayGalleries is empty.
            DisplayGalleryHyperLink.Visible = false;


            #region Galleries
            if (displayGalleries.Count > 0)
            {
                DisplayGalleryHyperLink.Visible = true;
                // The first display gallery entry is the main image. Its path is ProductImages +
                // PortalId + "/" + the value ContentLocale.GetValue returns for the media file.
                DisplayGalleryHyperLink.ImageUrl = Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ProductImages + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGalleries[0].MediaFile);
                DisplayGalleryHyperLink.ToolTip = Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGalleries[0].AlternateText);
                DisplayGalleryHyperLink.Attributes["rel"] = "gallery";

                // The link target comes from the first detailedGalleries entry whose ProductID
                // matches this product. When none matches, NavigateUrl is not set here.
                var gallery = detailedGalleries.Where(d => d.ProductID == product.ProductID).FirstOrDefault();
                if (gallery != null)
                {
                    DisplayGalleryHyperLink.NavigateUrl = Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ProductImages + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile);
                }

                // The thumbnail strip is built only when there are two or more entries, because a
                // single image is already shown by the main link.
                if (displayGalleries.Count > 1)
                {
                    var displayTileGalleryDataTable = new DataTable();
                    displayTileGalleryDataTable.Columns.Add("DisplayTileGalleryImageUrl");
                    displayTileGalleryDataTable.Columns.Add("DisplayTileGalleryScript");
                    displayTileGalleryDataTable.Columns.Add("DisplayTileGalleryAlternateText");

                    // Each display gallery entry becomes one row, in list order, so the thumbnails
                    // keep the order of the list.
                    for (var i = 0; i < displayGalleries.Count; i++)
                    {
                        var displayGallery = displayGalleries[i];

                        var dataRow = displayTileGalleryDataTable.NewRow();
                        // productImageUrl is the resolved full-size path handed to the client
                        // script. The thumbnail column below goes through the image handler
                        // instead.
                        var productImageUrl = ResolveUrl(Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ProductImages + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.MediaFile));
                        // Builds a handler query with the tile width from
                        // GalleryProductsTileWidth, the integer of CacheFilePersistenceLevel.Long,
                        // the portal ID and the URL-encoded media file name. The encoding keeps a
                        // name that holds spaces or "&" from breaking the query.
                        dataRow["DisplayTileGalleryImageUrl"] = Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ImageHandler + "?" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.Width + "=" +
                            Configuration.GalleryProductsTileWidth + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CacheLevel + "=" +
                            (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.CacheFilePersistenceLevel.Long + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PortalID + "=" +
                            PortalId + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.MediaFile + "=" +
                            HttpUtility.UrlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.MediaFile));
                        // The alternate text goes through JavaScriptStringEncode, so a quote in
                        // the text cannot end the single-quoted script literal. The image URL is
                        // inserted as it is.
                        dataRow["DisplayTileGalleryScript"] = "return fChangeDisplayGalleryImage('" + DisplayGalleryHyperLink.ClientID + "', '" + productImageUrl + "', '" + HttpUtility.JavaScriptStringEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.AlternateText)) + "');";

                        // The lookup matches on product.ProductID and not on the loop index, so
                        // every row gets the same detailed gallery entry.
                        var detailedGallery = detailedGalleries.Where(d => d.ProductID == product.ProductID).FirstOrDefault();
                        if (detailedGallery != null)
                        {
                            // When a matching detailed entry exists, calls are appended to the row
                            // script that point both the main link and the detailed image at that
                            // entry's file.
                            dataRow["DisplayTileGalleryScript"] += ("fChangeDisplayGalleryUrl('" + ResolveUrl(Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ProductImages) + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.MediaFile) + "');");
                            dataRow["DisplayTileGalleryScript"] += ("return fChangeDetailedGalleryImage('" + DetailedGalleryImage.ClientID + "', '" + ResolveUrl(Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ProductImages + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.MediaFile)) + "');");
                        }

                        // The alternate text is stored unencoded in its own column for the
                        // template to bind.
                        dataRow["DisplayTileGalleryAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(displayGallery.AlternateText);
                        displayTileGalleryDataTable.Rows.Add(dataRow);
                    }

                    DisplayTileGalleryListView.DataSource = displayTileGalleryDataTable;
                    DisplayTileGalleryListView.DataBind();
                }
            }

            // The placeholder is set before the count check, so the detailed image always has a
            // source even when detailedGalleries is empty. This method assigns it no other
            // ImageUrl.
            DetailedGalleryImage.ImageUrl = Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.Images + "NoImageAvailable.png";
            if (detailedGalleries.Count > 0)
            {
                // As with the display strip, detailed thumbnails are built only for two or more
                // entries.
                if (detailedGalleries.Count > 1)
                {
                    var detailedTileGalleryDataTable = new DataTable();
                    detailedTileGalleryDataTable.Columns.Add("DetailedTileGalleryImageUrl");
                    detailedTileGalleryDataTable.Columns.Add("DetailedTileGalleryScript");
                    detailedTileGalleryDataTable.Columns.Add("DetailedTileGalleryAlternateText");

                    for (var i = 0; i < detailedGalleries.Count; i++)
                    {
                        var detailedGallery = detailedGalleries[i];

                        var dataRow = detailedTileGalleryDataTable.NewRow();
                        var productImageUrl = ResolveUrl(Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ProductImages + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.MediaFile));
                        dataRow["DetailedTileGalleryImageUrl"] = Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ImageHandler + "?" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.Width + "=" +
                            Configuration.GalleryProductsTileWidth + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CacheLevel + "=" +
                            (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.CacheFilePersistenceLevel.Long + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PortalID + "=" +
                            PortalId + "&" + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.MediaFile + "=" +
                            HttpUtility.UrlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.MediaFile));
                        // Each detailed thumbnail's script swaps the detailed image to its own
                        // full-size file and alternate text, with the same script encoding as the
                        // display rows.
                        dataRow["DetailedTileGalleryScript"] = "return fChangeDetailedGalleryImage('" + DetailedGalleryImage.ClientID + "', '" + productImageUrl + "', '" + HttpUtility.JavaScriptStringEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.AlternateText)) + "');";
                        dataRow["DetailedTileGalleryAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGallery.AlternateText);
                        detailedTileGalleryDataTable.Rows.Add(dataRow);
                    }

                    DetailedTileGalleryListView.DataSource = detailedTileGalleryDataTable;
                    DetailedTileGalleryListView.DataBind();
                }

                // Replaces the plain "gallery" rel set earlier with a grouped name that
                // DetailedGalleryImage also gets, so both carry the same group. The rev attribute
                // holds a script pointing the detailed image at the first detailed file.
                DisplayGalleryHyperLink.Attributes["rel"] = "gallery[productDetailImages]";
                DisplayGalleryHyperLink.Attributes["rev"] = "fChangeDetailedGalleryImage('" + DetailedGalleryImage.ClientID + "', '" + ResolveUrl(Fenrotor.Dnn.SolmeTec.Global.DirectoryPaths.ProductImages + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGalleries[0].MediaFile)) + "', '')";

                // force this to show zoom.
                if (Request.UserAgent != null && Request.UserAgent.Contains("iPhone"))
                {
                    // All three branches set the same value, so every user agent, including a null
                    // one, ends with the link shown as inline-block.
                    DisplayGalleryHyperLink.Style["display"] = "inline-block";
                }
                else if (Request.UserAgent != null && Request.UserAgent.Contains("Opera"))
                {
                    DisplayGalleryHyperLink.Style["display"] = "inline-block";
                }
                else
                {
                    DisplayGalleryHyperLink.Style["display"] = "inline-block";
                }

                // The alternate text and tooltip both come from the first detailed entry.
                DetailedGalleryImage.AlternateText = Fenrotor.Data.Dnn.ContentLocale.GetValue(detailedGalleries[0].AlternateText);
                DetailedGalleryImage.ToolTip = DetailedGalleryImage.AlternateText;
                DetailedGalleryImage.Attributes["rel"] = "gallery[productDetailImages]";
            }
            #endregion

            #region Comparison

            // Comparison is hidden when the feature is off in configuration, when no comparison
            // tab is set (ID 0), or when the variant disallows comparison. Any one of these is
            // enough.
            if (!Configuration.ProductComparisonActive || productComparisonTabID == 0 || !productVariant.AllowProductComparison)
            {
                ProductComparisonPanel.Visible = false;
            }
            else
            {
                ProductComparisonPanel.Visible = true;

                // The session key has the portal ID appended, e.g. the key + "_3", so each portal
                // keeps its own comparison list. When nothing is stored yet the value is null and
                // the box stays unchecked.
                var productComparisonList = (List<Int32>)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList + "_" + PortalId);
                ProductComparisonCheckBox.Checked = productComparisonList != null && productComparisonList.Contains(productVariant.ProductVariantID);

                // The click handler returns whatever fCompareProductVariant returns, given the
                // variant ID as a number literal.
                ProductComparisonCheckBox.Attributes["onclick"] = "return fCompareProductVariant(" + productVariant.ProductVariantID + ");";
                ProductComparisonHyperLink.NavigateUrl = Globals.NavigateURL(productComparisonTabID);
            }

            #endregion

            #region Booking
            // Booking is hidden by default and shown for any inventory unit type other than
            // Genrec.
            ProductBookingPanel.Visible = false;
            if (productVariant.InventoryUnitType != (int)Fenrotor.Data.Linq.Enumerations.Inventories.Stock.Genrec)
            {
                ProductBookingPanel.Visible = true;

                // Both bounds are UTC. With no stored values the range runs from today's UTC date
                // to one day plus two years later. ConvertTimeFromUtc throws ArgumentException if
                // a stored date has Local kind.
                DateTime minDate = productVariant.MinBookingDate ?? DateTime.UtcNow.Date;
                DateTime maxDate = productVariant.MaxBookingDate ?? minDate.AddDays(1).AddYears(2);
                BookingStartDateDnnDateTimePicker.MinDate = TimeZoneInfo.ConvertTimeFromUtc(minDate, PortalSettings.TimeZone);
                BookingStartDateDnnDateTimePicker.MaxDate = TimeZoneInfo.ConvertTimeFromUtc(maxDate, PortalSettings.TimeZone);
                // The stop picker gets exactly the same allowed range as the start picker.
                BookingStopDateDnnDateTimePicker.MinDate = BookingStartDateDnnDateTimePicker.MinDate;
                BookingStopDateDnnDateTimePicker.MaxDate = BookingStartDateDnnDateTimePicker.MaxDate;

                // Time-of-day limits apply to the time views only when the variant defines them.
                // Otherwise the picker's own defaults remain.
                if (productVariant.MinBookingTime != null)
                {
                    BookingStartDateDnnDateTimePicker.TimeView.StartTime = (TimeSpan)productVariant.MinBookingTime;
                    BookingStopDateDnnDateTimePicker.TimeView.StartTime = (TimeSpan)productVariant.MinBookingTime;
                }
                if (productVariant.MaxBookingTime != null)
                {
                    BookingStartDateDnnDateTimePicker.TimeView.EndTime = (TimeSpan)productVariant.MaxBookingTime;
                    BookingStopDateDnnDateTimePicker.TimeView.EndTime = (TimeSpan)productVariant.MaxBookingTime;
                }

                // Exclusion dates are requested for the same UTC range. Each is converted to
                // portal time and disabled in both pickers with the BookingExclusion class. The
                // same RadCalendarDay object is added to both calendars.
                List<DateTime> bookingExclusionDates = productVariantController.GetBookingExclusionDates(productVariant, minDate, maxDate);
                for (int i = 0; i < bookingExclusionDates.Count; i++)
                {
                    var specialDay = new RadCalendarDay();
                    specialDay.Date = TimeZoneInfo.ConvertTimeFromUtc(bookingExclusionDates[i], PortalSettings.TimeZone);
                    specialDay.IsDisabled = true;
                    specialDay.IsSelectable = false;
                    specialDay.ItemStyle.CssClass = "BookingExclusion";
                    BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                    BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                }

                // Unavailable dates are handled like exclusions, but with the BookingUnavailable
                // CSS class so they can be styled apart.
                List<DateTime> bookingUnavailableDates = productVariantController.GetBookingUnavailableDates(productVariant, minDate, maxDate);
                for (int i = 0; i < bookingUnavailableDates.Count; i++)
                {
                    var specialDay = new RadCalendarDay();
                    specialDay.Date = TimeZoneInfo.ConvertTimeFromUtc(bookingUnavailableDates[i], PortalSettings.TimeZone);
                    specialDay.IsDisabled = true;
                    specialDay.IsSelectable = false;
                    specialDay.ItemStyle.CssClass = "BookingUnavailable";
                    BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                    BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                }

                // Per-minute booking shows the time popup and a format with 12-hour time and an
                // AM/PM designator, so a time can be picked as well as a date.
                if (productVariant.InventoryUnitType == (int)Fenrotor.Data.Linq.Enumerations.Inventories.Stock.BookingByMinute)
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = true;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = true;

                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy hh:mm tt";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy hh:mm tt";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "Start date and time";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "Stop date and time";
                }
                else if (productVariant.InventoryUnitType == (int)Fenrotor.Data.Linq.Enumerations.Inventories.Stock.BookingByDay)
                {
                    // Per-day booking hides the time popup and uses a date-only format. No extra
                    // days are disabled beyond exclusions and unavailable dates.
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;

                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "Start date";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "Stop date";
                }
                else if (productVariant.InventoryUnitType == (int)Fenrotor.Data.Linq.Enumerations.Inventories.Stock.BookingByWeek)
                {
                    // Per-week booking disables every day except Sunday, so only Sundays can be
                    // chosen as start or stop. Over the default range of about two years that is
                    // roughly 626 disabled days in each picker.
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;

                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "Start week";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "Stop week";

                    // The walk is day by day in portal time and includes the last day. The upper
                    // bound is converted again on each pass.
                    for (var dayOfWeek = TimeZoneInfo.ConvertTimeFromUtc(minDate, PortalSettings.TimeZone); dayOfWeek <= TimeZoneInfo.ConvertTimeFromUtc(maxDate, PortalSettings.TimeZone); dayOfWeek = dayOfWeek.AddDays(1))
                    {
                        if (dayOfWeek.DayOfWeek != DayOfWeek.Sunday)
                        {
                            var specialDay = new RadCalendarDay();
                            specialDay.Date = dayOfWeek;
                            specialDay.IsDisabled = true;
                            specialDay.IsSelectable = false;
                            specialDay.ItemStyle.CssClass = "BookingDisabled";
                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                        }
                    }
                }
                else if (productVariant.InventoryUnitType == (int)Fenrotor.Data.Linq.Enumerations.Inventories.Stock.BookingByMonth)
                {
                    // Per-month booking leaves only the first day of each month selectable.
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;

                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "Start month";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "Stop month";

                    for (var dayOfMonth = TimeZoneInfo.ConvertTimeFromUtc(minDate, PortalSettings.TimeZone); dayOfMonth <= TimeZoneInfo.ConvertTimeFromUtc(maxDate, PortalSettings.TimeZone); dayOfMonth = dayOfMonth.AddDays(1))
                    {
                        // Every day whose day-of-month is not 1 is disabled. For example, in a
                        // 30-day month, days 2 through 30 are disabled and only day 1 stays.
                        if (dayOfMonth.Day != 1)
                        {
                            var specialDay = new RadCalendarDay();
                            specialDay.Date = dayOfMonth;
                            specialDay.IsDisabled = true;
                            specialDay.IsSelectable = false;
                            specialDay.ItemStyle.CssClass = "BookingDisabled";
                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                        }
                    }
                }
                else
                {
                    // Any other non-Genrec unit type falls here and is treated as yearly: only 1
                    // January stays selectable in the range.
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;

                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "dd MMM yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "Start year";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "Stop year";

                    for (var dayOfYear = TimeZoneInfo.ConvertTimeFromUtc(minDate, PortalSettings.TimeZone); dayOfYear <= TimeZoneInfo.ConvertTimeFromUtc(maxDate, PortalSettings.TimeZone); dayOfYear = dayOfYear.AddDays(1))
                    {
                        // The empty branch keeps 1 January enabled. Every other date is disabled
                        // in the else branch.
                        if (dayOfYear.Month == 1 && dayOfYear.Day == 1)
                        {
                        }
                        else
                        {
                            var specialDay = new RadCalendarDay();
                            specialDay.Date = dayOfYear;
                            specialDay.IsDisabled = true;
                            specialDay.IsSelectable = false;
                            specialDay.ItemStyle.CssClass = "BookingDisabled";
                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(specialDay);
                        }
                    }
                }
            }
            #endregion Booking

            #region ProductComponents
            // Components are hidden by default and shown whenever the variant has any active
            // component, even one that produces no model below.
            ProductComponentPanel.Visible = false;
            var productComponentModels = new List<ProductComponentModel>();
            // Components are ordered by DisplayOrder. This same list is walked again by the
            // inventory section further down.
            var productComponents = productComponentController.GetActiveProductComponentsByProductVariant(productVariant.ProductVariantID).OrderBy(x => x.DisplayOrder).ToList();
            if (productComponents.Count > 0)
            {
                ProductComponentPanel.Visible = true;
                foreach (var productComponent in productComponents)
                {
                    // Components of type Included produce no model, but they are still walked by
                    // the stock calculation later.
                    if(productComponent.ComponentType != (int)Fenrotor.Data.Linq.Enumerations.Products.Construction.Included)
                    {
                        var productCompenentModel = new ProductComponentModel().MapProductComponent(productComponent);
                        var productParts = productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID).OrderBy(x => x.DisplayOrder);
                        foreach (var productPart in productParts)
                        {
                            var productPartModel = new ProductPartModel().MapProductPart(productPart);
                            // Price display mode 2 passes both the pre-tax and the with-tax
                            // selling price to FormatCurrency. Any other mode formats the pre-tax
                            // price only.
                            productPartModel.SellingPriceLabel = (Configuration.GeneralPriceDisplayMode == 2) ? CurrencyController.Instance.FormatCurrency(PortalId, productPart.ProductVariant.SellingPrice, productPart.ProductVariant.SellingPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productPart.ProductVariant.SellingPrice);
                            productPartModel.Selected = productPart.Selected;
                            // The part model starts with the part's default quantity and its
                            // Selected flag. Parts are added in DisplayOrder.
                            productPartModel.ProductPart.Quantity = productPart.DefaultQuantity;
                            productCompenentModel.ProductPartModels.Add(productPartModel);
                        }
                        productComponentModels.Add(productCompenentModel);
                    }
                }
            }

            // Overridable Method
            OnLoadView(product, productVariant, productComponentModels);
            #endregion ProductComponents

            #region RequiredProducts
            // Required products are hidden by default and shown when the variant has at least one
            // active, published required variant.
            RequiredProductPanel.Visible = false;
            var requiredProductVariants = productVariantController.GetActivePublishedRequiredProductVariantsByProductVariant(productVariant.ProductVariantID).ToList();
            if (requiredProductVariants.Count > 0)
            {
                RequiredProductPanel.Visible = true;

                var requiredProductsDataTable = new DataTable();
                requiredProductsDataTable.Columns.Add("RequiredProductLabelText");
                requiredProductsDataTable.Columns.Add("RequiredProductPriceText");
                foreach (var requiredProductVariant in requiredProductVariants)
                {
                    // CalculateProduct runs on each required variant, with its own default
                    // quantity, before that same object's price fields are read below.
                    CartController.Instance.CalculateProduct(requiredProductVariant, null, requiredProductVariant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);

                    var requiredProduct = productController.GetProduct(requiredProductVariant.ProductID);
                    if (Configuration.GeneralPriceDisplayMode == 2)
                    {
                        // The tax estimate is only needed in display mode 2, where the with-tax
                        // prices are shown. It uses the ISO alpha-2 code of the portal's default
                        // country.
                        new TaxClassController().EstimateProductTax(requiredProduct, requiredProductVariant, null, null, null, PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, SalesOrderOriginType.OnlineStore);
                    }
                    var dataRow = requiredProductsDataTable.NewRow();
                    // The label is the product name, plus " - " and the variant name when that
                    // name is not empty. For example, "Tent" and "Large" give "Tent - Large", and
                    // "Tent" with no variant name stays "Tent".
                    dataRow["RequiredProductLabelText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(requiredProduct.Name) + (String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(requiredProductVariant.Name)) ? "" : (" - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(requiredProductVariant.Name)));
                    // A promotion price, when set, is shown in place of the regular price.
                    if (requiredProductVariant.PromotionPrice != null)
                    {
                        dataRow["RequiredProductPriceText"] = ((Configuration.GeneralPriceDisplayMode == 2) ? CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.PromotionPrice.Value, requiredProductVariant.PromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.PromotionPrice.Value));
                    }
                    else
                    {
                        dataRow["RequiredProductPriceText"] = ((Configuration.GeneralPriceDisplayMode == 2) ? CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.Price, requiredProductVariant.PriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.Price));
                    }

                    // A non-empty PriceText replaces whatever formatted price was chosen above, so
                    // custom text always wins.
                    if (!String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(requiredProductVariant.PriceText)))
                    {
                        dataRow["RequiredProductPriceText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(requiredProductVariant.PriceText);
                    }
                    requiredProductsDataTable.Rows.Add(dataRow);
                }

                RequiredProductListView.DataSource = requiredProductsDataTable;
                RequiredProductListView.DataBind();
            }
            #endregion RequiredProducts

            #region Inventory
            // A null inventory means the variant's stock is not tracked. In that case a count is
            // derived from its component parts.
            var inventory = productVariant.Inventory;
            if (inventory == null)
            {
                foreach (var productComponent in productComponents)
                {
                    var productParts = productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID);
                    foreach (var productPart in productParts)
                    {
                        // Only parts with tracked stock that stop selling when empty limit the
                        // count. If no part qualifies, inventory stays null and the variant is
                        // treated as unlimited below.
                        if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != ProductInventoryEmptyBehaviorType.ContinueSelling)
                        {
                            // Each qualifying part allows floor(part stock / min order quantity)
                            // units, and the smallest result wins. For example, a part with stock
                            // 7 and min order 3 allows 2, and one with stock 10 and no min order
                            // allows 10, so inventory becomes 2.
                            int minOrderQuantity = (productPart.MinOrderQuantity != null) ? (int)productPart.MinOrderQuantity : 1;
                            int compositeInventory = (int)System.Math.Floor(((decimal)productPart.ProductVariant.Inventory / (decimal)minOrderQuantity));
                            if (inventory != null)
                            {
                                if (compositeInventory < inventory)
                                {
                                    inventory = compositeInventory;
                                }
                            }
                            else
                            {
                                inventory = compositeInventory;
                            }
                        }
                    }
                }
            }

            // The stock count is shown as plain text whenever a count exists, own or derived. The
            // masking at the end can still hide the panel.
            if (inventory != null)
            {
                InventoryPanel.Visible = true;
                InventoryLabel.Text = inventory + "";
                InventoryLabel.ToolTip = InventoryLabel.Text;
            }
            else
            {
                InventoryPanel.Visible = false;
            }
            #endregion Inventory

            // The variant's default quantity is the amount a tracked stock count must cover for
            // the buttons to stay on.
            int defaultQuantity = productVariant.DefaultQuantity;
            // Buttons stay on when stock is not tracked, and also when the empty behaviour is
            // ContinueSelling. In those cases the stock count does not hide them here.
            if ((inventory == null) || (productVariant.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.ContinueSelling))
            {
                // Unlimited
                if (productVariant.SalesType == (int)Fenrotor.Data.Linq.Enumerations.Products.Sales.For)
                {
                    // SalesType For means normal selling, with cart and buy-now buttons. Any other
                    // sales type shows the quote buttons instead.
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
            else if ((inventory >= defaultQuantity))
            {
                // Within Inventory
                if (productVariant.SalesType == (int)Fenrotor.Data.Linq.Enumerations.Products.Sales.For)
                {
                    // Stock covers the default quantity, so the same sales-type choice applies.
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
                // The quantity validator is capped at the stock count. For example, stock 5 with
                // default quantity 2 shows the buttons and allows up to 5.
                QuantityRangeValidator.MaximumValue = inventory + "";
            }
            else
            {
                // Exceeds Inventory
                AddToCartLinkButton.Visible = false;
                // Reached when tracked stock is below the default quantity, e.g. stock 1 with
                // default 2. All four buttons hide and the sold-out label shows.
                BuyNowLinkButton.Visible = false;
                AddToQuoteLinkButton.Visible = false;
                QuoteNowLinkButton.Visible = false;
                SoldOutLabel.Visible = true;
            }

            // Required variants are checked for their own stock. The first one whose tracked
            // inventory cannot cover its default quantity hides every button and shows sold out.
            // Setting the maximum equal to the minimum locks the quantity. Untracked required
            // variants are skipped.
            foreach (var requiredProductVariant in requiredProductVariants)
            {
                // defaultQuantity is reused here to hold each required variant's own default, not
                // the main variant's.
                defaultQuantity = requiredProductVariant.DefaultQuantity;
                if (requiredProductVariant.Inventory != null)
                {
                    if (requiredProductVariant.Inventory < defaultQuantity)
                    {
                        AddToCartLinkButton.Visible = false;
                        BuyNowLinkButton.Visible = false;
                        AddToQuoteLinkButton.Visible = false;
                        QuoteNowLinkButton.Visible = false;
                        SoldOutLabel.Visible = true;
                        QuantityRangeValidator.MaximumValue = QuantityRangeValidator.MinimumValue;

                        // The loop stops at the first short required variant, because the buttons
                        // are already off.
                        break;
                    }
                }
            }

            // A product not open to internet orders loses the quantity panel and all four buttons,
            // whatever the stock checks decided.
            if (!product.AllowInternetOrder)
            {
                QuantityPanel.Visible = false;
                AddToCartLinkButton.Visible = false;
                BuyNowLinkButton.Visible = false;
                AddToQuoteLinkButton.Visible = false;
                QuoteNowLinkButton.Visible = false;
            }


            // The update button is hidden only when the quantity box is not visible and the
            // variant's dynamic form code has type Bidding.
            if (!QuantityDnnNumericTextBox.Visible && new Code(productVariant.DynamicFormCode).Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.Bidding)
            {
                UpdateLinkButton.Visible = false;
            }

            // LoadAddToPanel runs after all button decisions and before the masking at the end.
            // Anything it makes visible on these tiles is still filtered there.
            LoadAddToPanel();

            #region WishList
            // The button needs a positive wish list tab ID. Its text is reset from resources on
            // every call, so the list name appended below is never added twice.
            AddToWishListLinkButton.Visible = manageWishListTabID > 0;
            AddToWishListLinkButton.Text = DotNetNuke.Services.Localization.Localization.GetString("AddToWishList.Text", LocalResourceFile);
            // Populate context menu.
            if ((manageWishListTabID > 0) && Request.IsAuthenticated)
            {
                // Counts wish lists as they are read, so the first one can be treated apart.
                int wishListCount = 0;
                // Clearing first keeps a repeated load from duplicating menu items.
                AddToWishListDnnContextMenu.Items.Clear();

                var wishListController = new WishListController();
                // Lists are sorted by name, so the alphabetically first list is bound to the
                // button and the rest go to the menu.
                var wishLists = wishListController.GetWishListsByUser(UserId).OrderBy(x => x.Name).ToList();

                // This default click URL has no WishListID, so it is what runs when the user has
                // no wish lists. The product segment uses UrlName, or Name when UrlName is empty,
                // and the quantity in the query is 0.
                AddToWishListLinkButton.OnClientClick = "return fAddToWishList(" + QuantityDnnNumericTextBox.ClientID + ", '" + Globals.NavigateURL("", new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.AddToWishList, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "=0" }) + "');";

                foreach (var wishList in wishLists)
                {
                    // The pre-increment makes the first list read count as 1.
                    if ((++wishListCount) == 1)
                    {
                        if (!String.IsNullOrEmpty(wishList.Name))
                        {
                            // Names longer than 10 characters are cut to 7 plus "...". For
                            // example, "Birthday Gifts" becomes "Birthda...", and a name of 10
                            // characters or fewer is kept whole.
                            AddToWishListLinkButton.Text += " " + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name);
                        }

                        // The first list replaces the default click script with one that carries
                        // its WishListID.
                        AddToWishListLinkButton.OnClientClick = "return fAddToWishList(" + QuantityDnnNumericTextBox.ClientID + ", '" + Globals.NavigateURL("", new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.AddToWishList, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=" + wishList.WishListID, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "=0" }) + "');";
                    }
                    else
                    {
                        // Every list after the first becomes a context menu item with the same
                        // truncation rule applied to its name.
                        RadMenuItem contextMenuItem = new RadMenuItem(DotNetNuke.Services.Localization.Localization.GetString("AddToWishListItem.Text", LocalResourceFile) + " " + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name));
                        // The script is placed in NavigateUrl as a "javascript:" address, so the
                        // menu item runs it as its link target.
                        contextMenuItem.NavigateUrl = "javascript:fAddToWishList(" + QuantityDnnNumericTextBox.ClientID + ", '" + Globals.NavigateURL("", new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.AddToWishList, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=" + wishList.WishListID, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "=0" }) + "');";
                        // Menu items follow the name order of the sorted list.
                        AddToWishListDnnContextMenu.Items.Add(contextMenuItem);
                    }
                }
                // A last item is added after all lists. It goes to the wish list management tab
                // with WishListID=-2.
                AddToWishListDnnContextMenu.Items.Add(new RadMenuItem(DotNetNuke.Services.Localization.Localization.GetString("AddToWishListNew.Text", LocalResourceFile), Globals.NavigateURL(manageWishListTabID, "", new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.WishListID + "=-2" })));
            }
            else
            {
                // Anonymous users, or a missing wish list tab, get the same URL as the no-list
                // case above, with no WishListID.
                AddToWishListLinkButton.OnClientClick = "return fAddToWishList(" + QuantityDnnNumericTextBox.ClientID + ", '" + Globals.NavigateURL("", new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.AddToWishList, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "=0" }) + "');";
            }
            #endregion WishList

            // Tile controling show hide forced due to dependencies.
            InventoryPanel.Visible = InventoryPanel.Visible && product.ShowInventory && Configuration.ProductDetailInventoryShow;
            // Each tile's current visibility is ANDed with a product flag and a configuration
            // flag, so this pass can hide a tile but never show one.
            SKUPanel.Visible = SKUPanel.Visible && product.ShowSKU && Configuration.ProductDetailSKUShow;
            // The MSRP tile needs both the product's ShowMSRP flag and the configuration flag.
            MSRPPricePanel.Visible = MSRPPricePanel.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
            // The price and sale price tiles both depend on the same ShowPrice flags.
            PricePanel.Visible = PricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
            SalePricePanel.Visible = SalePricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
            // Savings and reward points each have their own product and configuration pair.
            SavingsPanel.Visible = SavingsPanel.Visible && product.ShowSavings && Configuration.ProductDetailSavingsShow;
            RewardsPointRewardPanel.Visible = RewardsPointRewardPanel.Visible && product.ShowRewardPoints && Configuration.ProductDetailRewardPointsShow;
            // The quantity tile may already be hidden by the AllowInternetOrder check, and stays
            // hidden.
            QuantityPanel.Visible = QuantityPanel.Visible && product.ShowQuantity && Configuration.ProductDetailQuantityShow;
            // Cart and buy-now keep whatever the stock and order checks left, filtered again here.
            AddToCartLinkButton.Visible = AddToCartLinkButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
            BuyNowLinkButton.Visible = BuyNowLinkButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;
            // The quote buttons reuse the add-to-cart and buy-now flags; they have no flags of
            // their own.
            AddToQuoteLinkButton.Visible = AddToQuoteLinkButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
            QuoteNowLinkButton.Visible = QuoteNowLinkButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;
            // The wish list button also keeps the positive-tab-ID requirement set earlier.
            AddToWishListLinkButton.Visible = AddToWishListLinkButton.Visible && product.ShowAddToWishList && Configuration.ProductDetailAddToWishListShow;
            // The update button may already be hidden by the bidding check above.
            UpdateLinkButton.Visible = UpdateLinkButton.Visible && product.ShowUpdate && Configuration.ProductDetailUpdateShow;
            // Social share is filtered by its own product and configuration pair.
            SocialSharePanel.Visible = SocialSharePanel.Visible && product.ShowSocialShare && Configuration.ProductDetailSocialShareShow;
        }
    }
}
