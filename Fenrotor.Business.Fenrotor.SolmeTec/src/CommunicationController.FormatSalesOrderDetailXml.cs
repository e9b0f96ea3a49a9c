/*
 * Builds one XML element describing a single sales order line for the order communication export,
 * reading from the line itself, its parent order, the store configuration and the gallery and
 * booking controllers. Each amount appears twice: once as a raw value and once as a currency
 * string formatted with the order's culture code and exchange rate. Localized texts are resolved
 * with the order's CultureCode. Gallery entries take their URL from galleryPath followed by the
 * media file name. Child lines are formatted recursively by the same method with the same
 * arguments, so the XML nests as deeply as the lines do.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Mail;
using Fenrotor.Data.Dnn;
using System;
using System.Linq;
using Fenrotor.IO;
using Fenrotor;
using Fenrotor.Text;
using System.Xml.Linq;
using System.Net.Mail;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Contains methods for messaging your customers, such as sending an order confirmation e-mail.
    /// </summary>
    public partial class CommunicationController
    {
        #region Methods
        /// <summary>
        /// Formats the sales order detail element for communication export.
        /// </summary>
        /// <param name="salesOrderDetail">The sales order detail object to format.</param>
        /// <param name="portalID">The portal ID.</param>
        /// <param name="salesOrder">The parent sales order.</param>
        /// <param name="configuration">The store configuration.</param>
        /// <param name="galleryController">The gallery controller used to look up galleries.</param>
        /// <param name="galleryPath">The base path of gallery media files.</param>
        /// <param name="bookingController">The booking controller used to describe recurring durations.</param>
        /// <returns>The formatted SalesOrderDetail element.</returns>
        private XElement FormatSalesOrderDetailXml(SalesOrderDetail salesOrderDetail, int portalID, SalesOrder salesOrder, Configuration configuration, GalleryController galleryController, string galleryPath, BookingController bookingController)
        {
            // Booking dates are read as UTC and converted into the time zone named by the portal's
            // UserTimeZoneId setting, falling back to the server's local zone id; for example,
            // 14:00 UTC in a +02:00 zone is written 16:00:00+02:00, and a null date gives an empty
            // element. In IncludesTaxes mode the display totals pass both the amount and the taxed
            // amount to FormatCurrency; in other modes they pass only the amount. Both display
            // prices append the duration text for the recurring interval. OGImage holds at most
            // one OriginalImage gallery, drawn from the variant's galleries if it has any,
            // otherwise from the product's.
            return new XElement("SalesOrderDetail"
                , new XElement("Amount", salesOrderDetail.Amount)
                , new XElement("AmountWithTax", salesOrderDetail.AmountWithTax)
                , new XElement("BookingStartDate", (salesOrderDetail.BookingStartDate == null ? (object)null : TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind((DateTime)salesOrderDetail.BookingStartDate, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(PortalKey.UserTimeZoneId.ToString(), portalID, TimeZoneInfo.Local.Id))).ToString("yyyy-MM-ddTHH:mm:sszzz")))
                , new XElement("BookingStopDate", (salesOrderDetail.BookingStopDate == null ? (object)null : TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind((DateTime)salesOrderDetail.BookingStopDate, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(PortalKey.UserTimeZoneId.ToString(), portalID, TimeZoneInfo.Local.Id))).ToString("yyyy-MM-ddTHH:mm:sszzz")))
                , new XElement("CombinedAmount", salesOrderDetail.CombinedAmount)
                , new XElement("CombinedAmountWithTax", salesOrderDetail.CombinedAmountWithTax)
                , new XElement("CombinedPrice", salesOrderDetail.CombinedPrice)
                , new XElement("CombinedTotalAmount", salesOrderDetail.CombinedTotalAmount)
                , new XElement("CombinedTotalAmountWithTax", salesOrderDetail.CombinedTotalAmountWithTax)
                , new XElement("CombinedDisplayAmount", (configuration.GeneralPriceDisplayMode == (int)global::Fenrotor.Data.Linq.GeneralPriceDisplayMode.IncludesTaxes ? CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedAmount, salesOrderDetail.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedAmount)))
                , new XElement("CombinedDisplayAmountWithTax", (configuration.GeneralPriceDisplayMode == (int)global::Fenrotor.Data.Linq.GeneralPriceDisplayMode.IncludesTaxes ? CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedAmount, salesOrderDetail.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedAmount)))
                , new XElement("CombinedDisplayDiscountAmount", CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedDiscountAmount))
                , new XElement("CombinedDisplayPrice", CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedPrice) + bookingController.GetDurationDescription(salesOrderDetail.RecurringInterval, salesOrderDetail.RecurringIntervalType))
                , new XElement("CombinedDisplayTotalAmount", (configuration.GeneralPriceDisplayMode == (int)global::Fenrotor.Data.Linq.GeneralPriceDisplayMode.IncludesTaxes ? CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.CombinedTotalAmount)))
                , new XElement("DisplayDiscountAmount", CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.DiscountAmount))
                , new XElement("DisplayPrice", CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.Price) + bookingController.GetDurationDescription(salesOrderDetail.RecurringInterval, salesOrderDetail.RecurringIntervalType))
                , new XElement("DisplayTotalAmount", (configuration.GeneralPriceDisplayMode == (int)global::Fenrotor.Data.Linq.GeneralPriceDisplayMode.IncludesTaxes ? CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.TotalAmount, salesOrderDetail.TotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, salesOrderDetail.TotalAmount)))
                , new XElement("SKU", salesOrderDetail.SKU)
                , new XElement("ParentSalesOrderDetailID", salesOrderDetail.ParentSalesOrderDetailID)
                , new XElement("ProductName", salesOrderDetail.ProductName.GetValue(salesOrder.CultureCode))
                , new XElement("ProductVariantName", salesOrderDetail.ProductVariantName.GetValue(salesOrder.CultureCode))
                , new XElement("CachedProductVariant"
                    , new XElement("BasePrice", salesOrderDetail.CachedProductVariant.BasePrice)
                    , new XElement("Galleries", from gallery in galleryController.GetCachedGalleriesByProductVariant(portalID, salesOrderDetail.ProductVariantID)
                                                select new XElement("Gallery"
                                                                , new XElement("AlternateText", gallery.AlternateText.GetValue(salesOrder.CultureCode))
                                                                , new XElement("DisplayOrder", gallery.DisplayOrder)
                                                                , new XElement("Family", gallery.Family)
                                                                , new XElement("Format", gallery.Format)
                                                                , new XElement("Height", gallery.Height)
                                                                , new XElement("MediaType", gallery.MediaType.GetValue(salesOrder.CultureCode))
                                                                , new XElement("URL", (galleryPath + gallery.MediaFile.GetValue(salesOrder.CultureCode)))
                                                                , new XElement("Width", gallery.Width)
                                                )
                    )
                    , new XElement("InventoryUnitType", salesOrderDetail.CachedProductVariant.InventoryUnitType)
                    , (galleryController.GetCachedGalleriesByProductVariant(portalID, salesOrderDetail.ProductVariantID).Count > 0 ? from gallery in galleryController.GetCachedGalleriesByProductVariant(portalID, salesOrderDetail.ProductVariantID).Where(g => g.Format == (int)global::Fenrotor.Data.Linq.GalleryFormat.OriginalImage).Take(1)
                                                                                                                                       select new XElement("OGImage"
                                                                                     , new XElement("AlternateText", gallery.AlternateText.GetValue(salesOrder.CultureCode))
                                                                                     , new XElement("DisplayOrder", gallery.DisplayOrder)
                                                                                     , new XElement("Family", gallery.Family)
                                                                                     , new XElement("Format", gallery.Format)
                                                                                     , new XElement("Height", gallery.Height)
                                                                                     , new XElement("MediaType", gallery.MediaType.GetValue(salesOrder.CultureCode))
                                                                                     , new XElement("URL", (galleryPath + gallery.MediaFile.GetValue(salesOrder.CultureCode)))
                                                                                     , new XElement("Width", gallery.Width)
                                                            ) : from gallery in galleryController.GetCachedGalleriesByProduct(portalID, salesOrderDetail.CachedProductVariant.ProductID).Where(g => g.Format == (int)global::Fenrotor.Data.Linq.GalleryFormat.OriginalImage).Take(1)
                                                                select new XElement("OGImage"
                                                                                     , new XElement("AlternateText", gallery.AlternateText.GetValue(salesOrder.CultureCode))
                                                                                     , new XElement("DisplayOrder", gallery.DisplayOrder)
                                                                                     , new XElement("Family", gallery.Family)
                                                                                     , new XElement("Format", gallery.Format)
                                                                                     , new XElement("Height", gallery.Height)
                                                                                     , new XElement("MediaType", gallery.MediaType.GetValue(salesOrder.CultureCode))
                                                                                     , new XElement("URL", (galleryPath + gallery.MediaFile.GetValue(salesOrder.CultureCode)))
                                                                                     , new XElement("Width", gallery.Width)
                                                            )
                    )
                    , new XElement("MSRP", salesOrderDetail.CachedProductVariant.MSRP)
                    , new XElement("Name", salesOrderDetail.CachedProductVariant.Name.GetValue(salesOrder.CultureCode))
                    , new XElement("CachedProduct"
                        , new XElement("Galleries", from gallery in galleryController.GetCachedGalleriesByProduct(portalID, salesOrderDetail.CachedProductVariant.ProductID)
                                                    select new XElement("Gallery"
                                                                    , new XElement("AlternateText", gallery.AlternateText.GetValue(salesOrder.CultureCode))
                                                                    , new XElement("DisplayOrder", gallery.DisplayOrder)
                                                                    , new XElement("Family", gallery.Family)
                                                                    , new XElement("Format", gallery.Format)
                                                                    , new XElement("Height", gallery.Height)
                                                                    , new XElement("MediaType", gallery.MediaType.GetValue(salesOrder.CultureCode))
                                                                    , new XElement("URL", (galleryPath + gallery.MediaFile.GetValue(salesOrder.CultureCode)))
                                                                    , new XElement("Width", gallery.Width)
                                                    )
                        )
                        , new XElement("Name", salesOrderDetail.CachedProductVariant.CachedProduct.Name.GetValue(salesOrder.CultureCode))
                        , new XElement("Summary", salesOrderDetail.CachedProductVariant.CachedProduct.Summary.GetValue(salesOrder.CultureCode))
                    )
                    , new XElement("SKU", salesOrderDetail.CachedProductVariant.SKU)
                    , new XElement("Summary", salesOrderDetail.CachedProductVariant.Summary.GetValue(salesOrder.CultureCode))
                )
                , new XElement("Price", salesOrderDetail.Price)
                , new XElement("Quantity", salesOrderDetail.Quantity)
                , new XElement("DiscountAmount", salesOrderDetail.DiscountAmount)
                , new XElement("ProductVariantExtension", salesOrderDetail.ProductVariantExtension)
                , new XElement("DynamicFormResult", salesOrderDetail.DynamicFormResult)
                , new XElement("SalesOrderDetailID", salesOrderDetail.SalesOrderDetailID)
                , new XElement("ChildSalesOrderDetails", from child in salesOrderDetail.ChildSalesOrderDetails
                                                         select this.FormatSalesOrderDetailXml(child, portalID, salesOrder, configuration, galleryController, galleryPath, bookingController))
                , new XElement("ShippingStatus", salesOrderDetail.ShippingStatus)
                , new XElement("Status", salesOrderDetail.Status)
                , new XElement("TotalAmount", salesOrderDetail.TotalAmount)
                , new XElement("TotalAmountWithTax", salesOrderDetail.TotalAmountWithTax)
            );
        }
        #endregion
    }
}
