/*
 * Builds the product detail view for one product variant, including gallery images and thumbnail
 * strips, the comparison checkbox, booking date pickers, component parts, required add-on
 * products, the stock figure, the purchase buttons and the wish-list menu. BindProductDetail reads
 * gallery lists, controller instances and tab IDs held as members of the partial class, and it
 * writes its results into page controls. The order of its steps matters. The stock figure is
 * settled before the buttons are chosen, and required products can then hide those buttons again.
 * The last block ANDs each control's visibility with product and portal settings, so it only ever
 * narrows what the earlier steps decided.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.XPath;
using DotNetNuke.Common;
using DotNetNuke.UI.Utilities;
using Telerik.Web.UI;
using Telerik.Web.UI.Calendar;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec.Models.WebForms;
using Fenrotor.Globalization;
using Fenrotor.Xml.Xsl;
using Configuration = Fenrotor.Business.Fenrotor.SolmeTec.Configuration;
using Localization = DotNetNuke.Services.Localization.Localization;
using Task = System.Threading.Tasks.Task;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Internal Mehtods
        /// <summary>
        /// Fills every detail control for the given product and variant. The gallery steps read the
        /// members displayGalleries and detailedGalleries, which must already be loaded. Many later
        /// steps set a Visible flag that a following step may clear again. Example: a buy button
        /// shown by the stock check can be hidden by a required product or by AllowInternetOrder,
        /// and hidden again by the final settings gate.
        /// </summary>
        void BindProductDetail(Product product, ProductVariant productVariant)
        {
            // The gallery link starts hidden and is shown only when at least one display image
            // exists. With an empty display list, the thumbnail strip below is not bound either.
            DisplayGalleryHyperLink.Visible = false;
            if (displayGalleries.Count > 0)
            {
                DisplayGalleryHyperLink.Visible = true;
                // The first display image is the one shown at first. Its tooltip is its alternate
                // text, and the rel value groups it with the detailed image for the prettyPhoto
                // viewer.
                DisplayGalleryHyperLink.ImageUrl = "~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?portalid=" + PortalId + "&mediafile=" + displayGalleries[0].MediaFile.GetValue();
                DisplayGalleryHyperLink.ToolTip = displayGalleries[0].AlternateText.GetValue();
                DisplayGalleryHyperLink.Attributes["rel"] = "prettyPhoto[g]";
                // The link target is the first gallery of Detailed type, which is not matched by
                // GalleryID to the display image. If there is none, NavigateUrl stays unset.
                Gallery detailedGallery = detailedGalleries.Where(i => i.GalleryType == GalleryType.Detailed).FirstOrDefault();
                if (detailedGallery != null)
                    DisplayGalleryHyperLink.NavigateUrl = "~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?portalid=" + PortalId + "&mediafile=" + detailedGallery.MediaFile.GetValue();
                // A thumbnail strip is only worth building when there is more than one display
                // image; with exactly one, the main image is all the visitor sees.
                if (displayGalleries.Count > 1)
                {
                    // The table has the three columns that the list view template binds: the
                    // thumbnail Url, the ImageFunction script run when a tile is clicked, and
                    // AlternateText.
                    DataTable galleryDataTable = new DataTable();
                    galleryDataTable.Columns.Add("Url");
                    galleryDataTable.Columns.Add("ImageFunction");
                    galleryDataTable.Columns.Add("AlternateText");
                    for (int i = 0; i < displayGalleries.Count; i++)
                    {
                        var displayGallery = displayGalleries[i];
                        var galleryRow = galleryDataTable.NewRow();
                        var detailedImageUrl = ResolveUrl("~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?portalid=" + PortalId + "&mediafile=" + displayGallery.MediaFile.GetValue());
                        // Thumbnails ask the media handler for an image scaled to the configured
                        // tile width, with a public cache level, and the media file name is
                        // URL-encoded here. The full-size URL built just above is not scaled.
                        galleryRow["Url"] = ResolveUrl(@"~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?" + Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth + "&" + Global.QueryStringKeys.CacheLevel + "=" + (int)CacheLevel.Public + "&" + Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.MediaFile + "=" + HttpUtility.UrlEncode(displayGallery.MediaFile.GetValue()));
                        // Clicking a tile swaps the main gallery link image to this entry's
                        // full-size file. The alternate text is JavaScript-encoded because it sits
                        // inside a quoted script argument.
                        galleryRow["ImageFunction"] = "changeProductImage('" + DisplayGalleryHyperLink.ClientID + "', '" + detailedImageUrl + "', '" + HttpUtility.JavaScriptStringEncode(displayGallery.AlternateText.GetValue()) + "');";
                        // When a detailed gallery shares this display gallery's GalleryID, a
                        // second changeProductImage call is appended, so one click updates both
                        // the display link and the detailed image.
                        var detailedGallery2 = detailedGalleries.Where(g => g.GalleryType == GalleryType.Detailed && g.GalleryID == displayGallery.GalleryID).FirstOrDefault();
                        if (detailedGallery2 != null)
                        {
                            galleryRow["ImageFunction"] = galleryRow["ImageFunction"] + "changeProductImage('" + DetailedGalleryImage.ClientID + "', '" + ResolveUrl("~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?portalid=" + PortalId + "&mediafile=" + detailedGallery2.MediaFile.GetValue()) + "');";
                        }
                        // The raw alternate text goes into the bound column for the tile's own
                        // markup, unlike the encoded copy inside the script.
                        galleryRow["AlternateText"] = displayGallery.AlternateText.GetValue();
                        galleryDataTable.Rows.Add(galleryRow);
                    }
                    DisplayTileGalleryListView.DataSource = galleryDataTable;
                    DisplayTileGalleryListView.DataBind();
                }
            }

            // The detailed image starts on the portal's no-image placeholder.
            DetailedGalleryImage.ImageUrl = "~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?portalid=" + PortalId + "&mediafile=DefaultImages/no-image.png";
            if (detailedGalleries.Count > 0)
            {
                // The detailed thumbnail strip follows the same rule as the display one: it is
                // built only for two or more detailed galleries. Each tile targets only
                // DetailedGalleryImage.
                if (detailedGalleries.Count > 1)
                {
                    DataTable galleryDataTable = new DataTable();
                    galleryDataTable.Columns.Add("Url");
                    galleryDataTable.Columns.Add("ImageFunction");
                    galleryDataTable.Columns.Add("AlternateText");
                    for (int i = 0; i < detailedGalleries.Count; i++)
                    {
                        var gallery = detailedGalleries[i];
                        var galleryRow = galleryDataTable.NewRow();
                        var detailedImageUrl = ResolveUrl("~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?portalid=" + PortalId + "&mediafile=" + gallery.MediaFile.GetValue());
                        galleryRow["Url"] = ResolveUrl(@"~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?" + Global.QueryStringKeys.Width + "=" + Configuration.GalleryProductsTileWidth + "&" + Global.QueryStringKeys.CacheLevel + "=" + (int)CacheLevel.Public + "&" + Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.MediaFile + "=" + HttpUtility.UrlEncode(gallery.MediaFile.GetValue()));
                        galleryRow["ImageFunction"] = "changeProductImage('" + DetailedGalleryImage.ClientID + "', '" + detailedImageUrl + "', '" + HttpUtility.JavaScriptStringEncode(gallery.AlternateText.GetValue()) + "');";
                        galleryRow["AlternateText"] = gallery.AlternateText.GetValue();
                        galleryDataTable.Rows.Add(galleryRow);
                    }
                    DetailedTileGalleryListView.DataSource = galleryDataTable;
                    DetailedTileGalleryListView.DataBind();
                }
                // Clicking the display link loads the first detailed image into
                // DetailedGalleryImage. The trailing return false stops the browser from following
                // NavigateUrl, so the link only navigates when script does not run.
                DisplayGalleryHyperLink.Attributes["onclick"] = "changeProductImage('" + DetailedGalleryImage.ClientID + "', '" + ResolveUrl("~/DesktopModules/Fenrotor/API/Internal/File/GetMedia.ashx?portalid=" + PortalId + "&mediafile=" + detailedGalleries[0].MediaFile.GetValue()) + "');return false;";
                // The link's height is chosen by a plain substring test on the user agent. iPhone
                // is tested first, so an agent string containing both words gets 280px. Every
                // other agent gets only a minimum height of 267px.
                if (Request.UserAgent.Contains("iPhone"))
                {
                    DisplayGalleryHyperLink.Style["height"] = "280px";
                }
                else if (Request.UserAgent.Contains("iPad"))
                {
                    DisplayGalleryHyperLink.Style["height"] = "560px";
                }
                else
                {
                    DisplayGalleryHyperLink.Style["min-height"] = "267px";
                }
                // The detailed image takes the first detailed gallery's alternate text as both its
                // alt text and its tooltip.
                DetailedGalleryImage.AlternateText = detailedGalleries[0].AlternateText.GetValue();
                DetailedGalleryImage.ToolTip = DetailedGalleryImage.AlternateText;
                DetailedGalleryImage.Attributes["rel"] = "prettyPhoto[g]";
            }

            // Comparison is offered only when three things hold: the feature is switched on, a
            // comparison page is configured (tab ID not 0), and this variant allows comparison.
            if (Configuration.ProductComparisonActive && productComparisonTabID != 0 && productVariant.AllowProductComparison)
            {
                ProductComparisonPanel.Visible = true;
                // The comparison list lives in session state under a key with PortalId appended,
                // so each portal keeps its own list.
                var productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);
                // With no list in the session yet, the checkbox starts unchecked. Otherwise it
                // reflects whether this variant's ID is already in the list.
                ProductComparisonCheckBox.Checked = productComparisonList != null && productComparisonList.Contains(productVariant.ProductVariantID);
                ProductComparisonCheckBox.Attributes["onclick"] = "productComparisonCheckboxClicked('" + productVariant.ProductVariantID + "');";
                ProductComparisonHyperLink.NavigateUrl = Globals.NavigateURL(productComparisonTabID);
            }
            else
            {
                ProductComparisonPanel.Visible = false;
            }

            ProductBookingPanel.Visible = false;
            // Any inventory unit other than Quantity counts as a bookable time unit, so the
            // booking panel appears for minutes, hours, days, weeks, months and any other such
            // unit.
            if (productVariant.InventoryUnitType != InventoryUnitType.Quantity)
            {
                ProductBookingPanel.Visible = true;
                // Missing bounds get defaults. The start defaults to today's UTC date, and the
                // stop defaults to one day plus two years after the start. Example: with neither
                // bound set, a visitor can pick from today up to two years and one day ahead.
                var startDate = productVariant.MinBookingDate ?? DateTime.UtcNow.Date;
                var stopDate = productVariant.MaxBookingDate ?? startDate.AddDays(1).AddYears(2);
                // The bounds are held in UTC and shown in the portal's time zone. Both pickers
                // share one range, so a stop date can never be set outside the range allowed for
                // the start.
                BookingStartDateDnnDateTimePicker.MinDate = TimeZoneInfo.ConvertTimeFromUtc(startDate, PortalSettings.TimeZone);
                BookingStartDateDnnDateTimePicker.MaxDate = TimeZoneInfo.ConvertTimeFromUtc(stopDate, PortalSettings.TimeZone);
                BookingStopDateDnnDateTimePicker.MinDate = BookingStartDateDnnDateTimePicker.MinDate;
                BookingStopDateDnnDateTimePicker.MaxDate = BookingStartDateDnnDateTimePicker.MaxDate;
                // The time window is applied only when the variant defines it; otherwise the
                // picker's own default time view range stays.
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
                // The controller returns blocked dates within the booking range. Each one becomes
                // a disabled, unselectable special day, and the same RadCalendarDay object is
                // added to both pickers.
                foreach (var exclusionDate in productVariantController.GetBookingExclusionDates(productVariant, startDate, stopDate))
                {
                    var calendarDay = new RadCalendarDay();
                    calendarDay.Date = TimeZoneInfo.ConvertTimeFromUtc(exclusionDate, PortalSettings.TimeZone);
                    calendarDay.IsDisabled = true;
                    calendarDay.IsSelectable = false;
                    calendarDay.ItemStyle.CssClass = "exclusion-date";
                    BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                    BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                }
                // Unavailable dates are treated exactly like exclusion dates, including the same
                // exclusion-date CSS class, so the calendar shows no difference between the two.
                foreach (var unavailableDate in productVariantController.GetBookingUnavailableDates(productVariant, startDate, stopDate))
                {
                    var calendarDay = new RadCalendarDay();
                    calendarDay.Date = TimeZoneInfo.ConvertTimeFromUtc(unavailableDate, PortalSettings.TimeZone);
                    calendarDay.IsDisabled = true;
                    calendarDay.IsSelectable = false;
                    calendarDay.ItemStyle.CssClass = "exclusion-date";
                    BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                    BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                }
                // The date format follows the booking unit. Only the minute unit shows the time
                // popup; coarser units pick whole hours, days or weeks, months or years. Weeks run
                // from Sunday, so only Sundays can be picked for them.
                if (productVariant.InventoryUnitType == InventoryUnitType.Minute)
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = true;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = true;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM-dd HH:mm";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM-dd HH:mm";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM-dd hh:mm";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM-dd hh:mm";
                }
                else if (productVariant.InventoryUnitType == InventoryUnitType.Hour)
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM-dd HH:00";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM-dd HH:00";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM-dd hh:00";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM-dd hh:00";
                }
                else if (productVariant.InventoryUnitType == InventoryUnitType.Day || productVariant.InventoryUnitType == InventoryUnitType.Week)
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM-dd";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM-dd";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM-dd";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM-dd";
                    // The loop walks every local day from start to stop. For the Day unit it adds
                    // nothing, so every day in the range stays selectable. For Week, each day that
                    // is not a Sunday is disabled.
                    for (var calendarDate = TimeZoneInfo.ConvertTimeFromUtc(startDate, PortalSettings.TimeZone); calendarDate <= TimeZoneInfo.ConvertTimeFromUtc(stopDate, PortalSettings.TimeZone); calendarDate = calendarDate.AddDays(1))
                    {
                        if (productVariant.InventoryUnitType == InventoryUnitType.Week && calendarDate.DayOfWeek != DayOfWeek.Sunday)
                        {
                            var calendarDay = new RadCalendarDay();
                            calendarDay.Date = calendarDate;
                            calendarDay.IsDisabled = true;
                            calendarDay.IsSelectable = false;
                            calendarDay.ItemStyle.CssClass = "non-working-day";
                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                        }
                    }
                }
                else if (productVariant.InventoryUnitType == InventoryUnitType.Month)
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "yyyy-MM";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy-MM";
                    // For the Month unit, only the 1st of each month stays selectable. Example:
                    // from the 10th of one month to the 5th of a later month, only the 1st of each
                    // month between them can be picked.
                    for (var calendarDate = TimeZoneInfo.ConvertTimeFromUtc(startDate, PortalSettings.TimeZone); calendarDate <= TimeZoneInfo.ConvertTimeFromUtc(stopDate, PortalSettings.TimeZone); calendarDate = calendarDate.AddDays(1))
                    {
                        if (calendarDate.Day != 1)
                        {
                            var calendarDay = new RadCalendarDay();
                            calendarDay.Date = calendarDate;
                            calendarDay.IsDisabled = true;
                            calendarDay.IsSelectable = false;
                            calendarDay.ItemStyle.CssClass = "non-working-day";
                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                        }
                    }
                }
                else
                {
                    BookingStartDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStopDateDnnDateTimePicker.TimePopupButton.Visible = false;
                    BookingStartDateDnnDateTimePicker.DateInput.DateFormat = "yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.DateFormat = "yyyy";
                    BookingStartDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy";
                    BookingStopDateDnnDateTimePicker.DateInput.EmptyMessage = "yyyy";
                    for (var calendarDate = TimeZoneInfo.ConvertTimeFromUtc(startDate, PortalSettings.TimeZone); calendarDate <= TimeZoneInfo.ConvertTimeFromUtc(stopDate, PortalSettings.TimeZone); calendarDate = calendarDate.AddDays(1))
                    {
                        if (calendarDate.Month != 1 || calendarDate.Day != 1)
                        {
                            var calendarDay = new RadCalendarDay();
                            calendarDay.Date = calendarDate;
                            calendarDay.IsDisabled = true;
                            calendarDay.IsSelectable = false;
                            calendarDay.ItemStyle.CssClass = "non-working-day";
                            BookingStartDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                            BookingStopDateDnnDateTimePicker.Calendar.SpecialDays.Add(calendarDay);
                        }
                    }
                }
            }

            ProductComponentPanel.Visible = false;
            // Components are read in DisplayOrder. Components of RequireOne type are skipped when
            // the models are built. The panel still shows if the variant has any active component
            // at all, including RequireOne ones.
            List<ProductComponentModel> productComponentModels = new List<ProductComponentModel>();
            var productComponents = productComponentController.GetActiveProductComponentsByProductVariant(productVariant.ProductVariantID).OrderBy(i => i.DisplayOrder).ToList();
            if (productComponents.Count > 0)
            {
                ProductComponentPanel.Visible = true;
                foreach (var productComponent in productComponents)
                {
                    if (productComponent.ComponentType != ProductComponentType.RequireOne)
                    {
                        var productComponentModel = new ProductComponentModel().MapProductComponent(productComponent);
                        var productParts = productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID).OrderBy(i => i.DisplayOrder);
                        foreach (var productPart in productParts)
                        {
                            var productPartModel = new ProductPartModel().MapProductPart(productPart);
                            // Each part's price label includes tax only when prices are configured
                            // to include all tax. In that case FormatCurrency receives both the
                            // net and the taxed selling price.
                            productPartModel.SellingPriceLabel = Configuration.GeneralPriceDisplayMode == GeneralPriceDisplayMode.PricesIncludeAllTax ? CurrencyController.Instance.FormatCurrency(PortalId, productPart.ProductVariant.SellingPrice, productPart.ProductVariant.SellingPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productPart.ProductVariant.SellingPrice);
                            productPartModel.Selected = productPart.Selected;
                            // A part's quantity starts at its DefaultQuantity, and its selected
                            // state comes from the stored part.
                            productPartModel.ProductPart.Quantity = productPart.DefaultQuantity;
                            productComponentModel.ProductPartModels.Add(productPartModel);
                        }
                        productComponentModels.Add(productComponentModel);
                    }
                }
            }
            // The component models built above, without any RequireOne components, are passed on
            // together with the product and variant.
            GetProductParts(product, productVariant, productComponentModels);

            RequiredProductPanel.Visible = false;
            // Only active, published required variants are listed. The table reuses the name
            // galleryDataTable but holds Title and Value columns for RequiredProductListView.
            var requiredProductVariants = productVariantController.GetActivePublishedRequiredProductVariantsByProductVariant(productVariant.ProductVariantID).ToList();
            if (requiredProductVariants.Count > 0)
            {
                RequiredProductPanel.Visible = true;
                DataTable galleryDataTable = new DataTable();
                galleryDataTable.Columns.Add("Title");
                galleryDataTable.Columns.Add("Value");
                foreach (var requiredProductVariant in requiredProductVariants)
                {
                    // CalculateProduct runs for the required variant at its default quantity
                    // before any of its prices are read below.
                    CartController.Instance.CalculateProduct(requiredProductVariant, quantity: requiredProductVariant.DefaultQuantity, userInfo: base.UserInfo, userHostAddress: Request.UserHostAddress, portalID: PortalId);
                    var requiredProduct = productController.GetProduct(requiredProductVariant.ProductID);
                    // The tax estimate runs only when prices are shown with tax. It uses the
                    // portal's default country and the visitor's host address, with no cart,
                    // address or order details.
                    if (Configuration.GeneralPriceDisplayMode == GeneralPriceDisplayMode.PricesIncludeAllTax)
                    {
                        (new TaxClassController()).EstimateProductTax(requiredProduct, requiredProductVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, base.UserInfo, SalesOrderOriginType.Storefront);
                    }
                    var productRow = galleryDataTable.NewRow();
                    // The title is the product name, followed by the variant name after a space
                    // when the variant has one.
                    productRow["Title"] = requiredProduct.Name.GetValue() + (string.IsNullOrEmpty(requiredProductVariant.Name.GetValue()) ? "" : " " + requiredProductVariant.Name.GetValue());
                    // A promotion price takes precedence over the regular price. With
                    // tax-inclusive display, PromotionPriceWithTax is read with .Value, so it must
                    // be set whenever PromotionPrice is.
                    if (requiredProductVariant.PromotionPrice.HasValue)
                    {
                        productRow["Value"] = Configuration.GeneralPriceDisplayMode == GeneralPriceDisplayMode.PricesIncludeAllTax ? CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.PromotionPrice.Value, requiredProductVariant.PromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.PromotionPrice.Value);
                    }
                    else
                    {
                        productRow["Value"] = Configuration.GeneralPriceDisplayMode == GeneralPriceDisplayMode.PricesIncludeAllTax ? CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.Price, requiredProductVariant.PriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, requiredProductVariant.Price);
                    }
                    // Any non-empty PriceText replaces the numeric price entirely.
                    if (!string.IsNullOrEmpty(requiredProductVariant.PriceText.GetValue()))
                    {
                        productRow["Value"] = requiredProductVariant.PriceText.GetValue();
                    }
                    galleryDataTable.Rows.Add(productRow);
                }
                RequiredProductListView.DataSource = galleryDataTable;
                RequiredProductListView.DataBind();
            }

            // A variant with its own stock count uses that count. Without one, the count is
            // derived from the component parts as the number of whole bundles the tracked parts
            // can supply.
            var inventory = productVariant.Inventory;
            if (!inventory.HasValue)
            {
                // This loop covers every active component, including the RequireOne ones left out
                // of the models above, and every active part, in the order the controller returns
                // them.
                foreach (var productComponent in productComponents)
                {
                    var productParts = productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID);
                    foreach (var productPart in productParts)
                    {
                        // Parts with ContinueSelling are left out of the bundle minimum, and so
                        // are parts without a stock count.
                        if (productPart.ProductVariant.Inventory.HasValue && productPart.ProductVariant.InventoryEmptyBehavior != ProductInventoryEmptyBehaviorType.ContinueSelling)
                        {
                            // A part without a minimum order quantity counts as needing 1 per
                            // bundle.
                            var minqty = productPart.MinOrderQuantity.HasValue ? productPart.MinOrderQuantity.Value : 1;
                            // Each part can supply floor(stock / minimum) bundles, and the
                            // smallest of these becomes the bundle's stock. Example: part A with
                            // 25 in stock and a minimum of 4 gives 6. Part B with 7 in stock and a
                            // minimum of 1 gives 7. The bundle then shows 6.
                            var partInventory = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / minqty);
                            if (inventory.HasValue)
                            {
                                if (partInventory < inventory.Value)
                                {
                                    inventory = partInventory;
                                }
                            }
                            else
                            {
                                inventory = partInventory;
                            }
                        }
                    }
                }
            }
            // The stock panel shows only when a count is known, either the variant's own or one
            // derived from parts. The final settings gate can still hide it.
            if (inventory.HasValue)
            {
                InventoryPanel.Visible = true;
                InventoryLabel.Text = inventory.Value.ToString();
                InventoryLabel.ToolTip = InventoryLabel.Text;
            }
            else
            {
                InventoryPanel.Visible = false;
            }

            // The default quantity is the amount the stock check compares against.
            int quantity = productVariant.DefaultQuantity;
            // An untracked stock level, or the ContinueSelling setting, keeps ordering open at any
            // quantity. No upper bound is set on the quantity validator in this branch.
            if (!inventory.HasValue || productVariant.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.ContinueSelling)
            {
                if (productVariant.SalesType == SalesType.PhysicalProduct)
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
            else if (inventory.HasValue && inventory.Value >= quantity)
            {
                // Physical products get cart and buy-now buttons. Any other sales type gets quote
                // buttons instead.
                if (productVariant.SalesType == SalesType.PhysicalProduct)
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
                QuantityRangeValidator.MaximumValue = inventory.Value.ToString();
            }
            else
            {
                AddToCartLinkButton.Visible = false;
                BuyNowLinkButton.Visible = false;
                AddToQuoteLinkButton.Visible = false;
                QuoteNowLinkButton.Visible = false;
                SoldOutLabel.Visible = true;
            }

            // Each required variant with a tracked stock count is checked against its own default
            // quantity. The first one that falls short marks the product as sold out, even if its
            // own stock check passed, and the loop stops there.
            foreach (var requiredProductVariant in requiredProductVariants)
            {
                quantity = requiredProductVariant.DefaultQuantity;
                if (requiredProductVariant.Inventory.HasValue)
                {
                    if (requiredProductVariant.Inventory.Value < quantity)
                    {
                        AddToCartLinkButton.Visible = false;
                        BuyNowLinkButton.Visible = false;
                        AddToQuoteLinkButton.Visible = false;
                        QuoteNowLinkButton.Visible = false;
                        SoldOutLabel.Visible = true;
                        // Setting the maximum equal to the minimum narrows the quantity validator
                        // to a single value.
                        QuantityRangeValidator.MaximumValue = QuantityRangeValidator.MinimumValue;
                        break;
                    }
                }
            }

            // When internet ordering is off, the quantity panel and all four order buttons are
            // hidden, whatever the stock checks decided.
            if (!product.AllowInternetOrder)
            {
                QuantityPanel.Visible = false;
                AddToCartLinkButton.Visible = false;
                BuyNowLinkButton.Visible = false;
                AddToQuoteLinkButton.Visible = false;
                QuoteNowLinkButton.Visible = false;
            }

            // The update button is hidden only when the quantity box is already hidden and the
            // variant's dynamic form code is of server type.
            if (QuantityDnnNumericTextBox.Visible == false && new DynamicFormCode(productVariant.DynamicFormCode).Type == CodeType.Server)
            {
                UpdateLinkButton.Visible = false;
            }

            // SetAvailability is called here, after the order buttons have been chosen and before
            // the wish-list setup.
            SetAvailability();

            // The wish-list button appears only when a wish-list management page is configured.
            // Its text starts from the localized resource and may have the first list's name
            // appended below.
            AddToWishListLinkButton.Visible = manageWishListTabID > 0;
            AddToWishListLinkButton.Text = Localization.GetString("AddToWishList", LocalResourceFile);
            if (manageWishListTabID > 0 && Request.IsAuthenticated)
            {
                int wishListCount = 0;
                AddToWishListDnnContextMenu.Items.Clear();
                var wishLists = new WishListController().GetWishListsByUser(UserId).OrderBy(i => i.Name).ToList();
                // The client script builds the target URL on the server, but the quantity
                // parameter's value ends the script string and adds encodeURIComponent of the
                // quantity box's current value. The quantity is therefore read when the button is
                // clicked, not when the page is built.
                AddToWishListLinkButton.OnClientClick = "addProductToWishList('" + QuantityDnnNumericTextBox.ClientID + "', '" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Global.QueryStringKeys.PageAction + "=" + (int)ProductPageAction.AddToWishList, Global.QueryStringKeys.ProductVariantQuantity + "=' + encodeURIComponent(document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value) + '") + "');return false;";
                foreach (var wishList in new WishListController().GetWishListsByUser(UserId).OrderBy(i => i.Name))
                {
                    // Lists are taken in name order. The first list becomes the main button's
                    // target and has its ID added to the URL, replacing the generic handler set
                    // just above. Every later list becomes a context-menu item.
                    if (++wishListCount == 1)
                    {
                        if (!string.IsNullOrEmpty(wishList.Name))
                        {
                            // Names longer than 10 characters are cut to their first 7 plus "...".
                            // Example: "Christmas list" (14 characters) becomes "Christm...". An
                            // empty first name leaves the button text unchanged.
                            AddToWishListLinkButton.Text += " (" + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name) + ")";
                        }
                        AddToWishListLinkButton.OnClientClick = "addProductToWishList('" + QuantityDnnNumericTextBox.ClientID + "', '" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Global.QueryStringKeys.PageAction + "=" + (int)ProductPageAction.AddToWishList, Global.QueryStringKeys.WishListID + "=" + wishList.WishListID, Global.QueryStringKeys.ProductVariantQuantity + "=' + encodeURIComponent(document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value) + '") + "');return false;";
                    }
                    else
                    {
                        var menuItem = new RadMenuItem(Localization.GetString("WishListContextMenu", LocalResourceFile) + " " + (wishList.Name.Length > 10 ? wishList.Name.Substring(0, 7) + "..." : wishList.Name) + ")");
                        // Menu items run the same script through a javascript: URL, each carrying
                        // its own WishListID, but without return false, since no postback button
                        // is involved.
                        menuItem.NavigateUrl = "javascript:addProductToWishList('" + QuantityDnnNumericTextBox.ClientID + "', '" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Global.QueryStringKeys.PageAction + "=" + (int)ProductPageAction.AddToWishList, Global.QueryStringKeys.WishListID + "=" + wishList.WishListID, Global.QueryStringKeys.ProductVariantQuantity + "=' + encodeURIComponent(document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value) + '") + "');";
                        AddToWishListDnnContextMenu.Items.Add(menuItem);
                    }
                }
                // The menu always ends with an item linking to the wish-list management page, even
                // when the user has no lists.
                AddToWishListDnnContextMenu.Items.Add(new RadMenuItem(Localization.GetString("ManageWishListContextMenu", LocalResourceFile), DotNetNuke.Common.Globals.NavigateURL(manageWishListTabID, "", Global.QueryStringKeys.WishListID + "=" + "1")));
            }
            else
            {
                // Anonymous visitors, and portals without a management page, get the generic
                // handler with no WishListID.
                AddToWishListLinkButton.OnClientClick = "addProductToWishList('" + QuantityDnnNumericTextBox.ClientID + "', '" + DotNetNuke.Common.Globals.NavigateURL("", Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())), Global.QueryStringKeys.PageAction + "=" + (int)ProductPageAction.AddToWishList, Global.QueryStringKeys.ProductVariantQuantity + "=' + encodeURIComponent(document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value) + '") + "');return false;";
            }

            // This final gate must stay last. Each control stays visible only if earlier steps
            // left it visible and both the product's own flag and the portal setting allow it, so
            // it can hide but never show a control. The quote buttons reuse the add-to-cart and
            // buy-now flags, and the sale price uses the general price flags.
            InventoryPanel.Visible = InventoryPanel.Visible && product.ShowInventory && Configuration.ProductDetailInventoryShow;
            SKUPanel.Visible = SKUPanel.Visible && product.ShowSKU && Configuration.ProductDetailSKUShow;
            MSRPPricePanel.Visible = MSRPPricePanel.Visible && product.ShowMSRP && Configuration.ProductDetailMSRPShow;
            PricePanel.Visible = PricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
            SalePricePanel.Visible = SalePricePanel.Visible && product.ShowPrice && Configuration.ProductDetailPriceShow;
            SavingsPanel.Visible = SavingsPanel.Visible && product.ShowSavings && Configuration.ProductDetailSavingsShow;
            RewardsPointRewardPanel.Visible = RewardsPointRewardPanel.Visible && product.ShowRewardPoints && Configuration.ProductDetailRewardPointsShow;
            QuantityPanel.Visible = QuantityPanel.Visible && product.ShowQuantity && Configuration.ProductDetailQuantityShow;
            AddToCartLinkButton.Visible = AddToCartLinkButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
            BuyNowLinkButton.Visible = BuyNowLinkButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;
            AddToQuoteLinkButton.Visible = AddToQuoteLinkButton.Visible && product.ShowAddToCart && Configuration.ProductDetailAddToCartShow;
            QuoteNowLinkButton.Visible = QuoteNowLinkButton.Visible && product.ShowBuyNow && Configuration.ProductDetailBuyNowShow;
            AddToWishListLinkButton.Visible = AddToWishListLinkButton.Visible && product.ShowAddToWishList && Configuration.ProductDetailAddToWishListShow;
            UpdateLinkButton.Visible = UpdateLinkButton.Visible && product.ShowUpdate && Configuration.ProductDetailUpdateShow;
            SocialSharePanel.Visible = SocialSharePanel.Visible && product.ShowSocialShare && Configuration.ProductDetailSocialShareShow;
        }

        #endregion
    }
}
