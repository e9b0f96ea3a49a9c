/*
 * Turns one sales order line into an "Item" XML element for message templates, holding its
 * amounts, booking dates, product data and galleries. The method reads the shared order state in
 * state (portal, sales order and controller), as well as configuration, galleryController and
 * galleryPath, so all of these must be set on the ItemLineScope before it is called. Child lines
 * go through CreateChildXml, which calls this same method, so one call builds the whole line tree
 * with the same order, portal and display mode at every level. Money is formatted through
 * CurrencyController with the order's currency culture and exchange rate.
 */
using System.Web;
using System.Xml.Linq;
using System.Linq;
using System;
using DotNetNuke.Entities.Portals;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        private sealed partial class ItemLineScope
        {
            /// <summary>
            /// Builds the "Item" element for one order line, and message templates read its child
            /// elements in the order they are written here. sod.CachedProductVariant and its
            /// CachedProduct are dereferenced without checks, so a line without them throws
            /// NullReferenceException. Texts such as names, summaries and gallery captions are
            /// localized with the order's CultureCode, not the culture of the current request, so a
            /// message matches the language the order was placed in.
            /// </summary>
            internal XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
            {
                // Booking dates are treated as UTC whatever their Kind and shown in the portal's
                // "TimeZoneInfo" zone, or the server's zone when that is unset; a null date gives
                // an empty element, and "hh:mm tt" is 12-hour, so 14:30 UTC at +01:00 prints
                // "03:30 PM". Display amounts pass both net and with-tax values only in
                // AmountIncludesTax mode, and discounts always use the net value alone.
                // PrimaryGallery falls back to the product's galleries only when the variant has
                // none, so a variant whose galleries lack format 3 gets no PrimaryGallery.
                return new XElement("Item", new object[]
            {
                    new XElement("Amount", sod.Amount),
                    new XElement("AmountWithTax", sod.AmountWithTax),
                    new XElement("BookingStartDate", sod.BookingStartDate.HasValue ? TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("TimeZoneInfo", this.state.portalID, TimeZoneInfo.Local.Id))).ToString("yyyy-MM-dd hh:mm tt") : null),
                    new XElement("BookingStopDate", sod.BookingStopDate.HasValue ? TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("TimeZoneInfo", this.state.portalID, TimeZoneInfo.Local.Id))).ToString("yyyy-MM-dd hh:mm tt") : null),
                    new XElement("CombinedAmount", sod.CombinedAmount),
                    new XElement("CombinedAmountWithTax", sod.CombinedAmountWithTax),
                    new XElement("CombinedPrice", sod.CombinedPrice),
                    new XElement("CombinedTotalAmount", sod.CombinedTotalAmount),
                    new XElement("CombinedTotalAmountWithTax", sod.CombinedTotalAmountWithTax),
                    new XElement("DisplayAmount", this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.Amount), new decimal?(sod.AmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.Amount))),
                    new XElement("DisplayCombinedAmount", this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.CombinedAmount), new decimal?(sod.CombinedAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.CombinedAmount))),
                    new XElement("DisplayCombinedDiscountAmount", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.CombinedDiscountAmount))),
                    new XElement("DisplayCombinedPrice", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.CombinedPrice)) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),
                    new XElement("DisplayCombinedTotalAmount", this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.CombinedTotalAmount), new decimal?(sod.CombinedTotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.CombinedTotalAmount))),
                    new XElement("DisplayDiscountAmount", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.DiscountAmount))),
                    new XElement("DisplayPrice", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.Price)) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),
                    new XElement("DisplayTotalAmount", this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.TotalAmount), new decimal?(sod.TotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new decimal?(sod.TotalAmount))),
                    new XElement("ExternalSKU", sod.SKU),
                    new XElement("ParentSalesOrderDetailID", sod.ParentSalesOrderDetailID),
                    new XElement("ProductName", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.ProductName, this.state.salesOrder.CultureCode)),
                    new XElement("ProductVariantName", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.ProductVariantName, this.state.salesOrder.CultureCode)),
                    new XElement("CachedProductVariant", new object[]
                    {
                        new XElement("BasePrice", sod.CachedProductVariant.BasePrice),
                        new XElement("CachedGalleries", 
                        this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Select( gallery =>
                            new XElement("Gallery", new object[]
                            {
                                new XElement("AlternateText", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                                new XElement("DisplayOrder", gallery.DisplayOrder),
                                new XElement("Family", gallery.Family),
                                new XElement("Format", gallery.Format),
                                new XElement("Height", gallery.Height),
                                new XElement("MediaType", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                                new XElement("MediaFile", this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                                new XElement("Width", gallery.Width)
                            })
                        )),
                        new XElement("InventoryUnitType", sod.CachedProductVariant.InventoryUnitType),
                        galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Count > 0 ? galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Where( g => g.Format == 3).Take(1).Select(gallery =>
                        new XElement("PrimaryGallery", new object[]
                        {
                            new XElement("AlternateText", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                            new XElement("DisplayOrder", gallery.DisplayOrder),
                            new XElement("Family", gallery.Family),
                            new XElement("Format", gallery.Format),
                            new XElement("Height", gallery.Height),
                            new XElement("MediaType", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                            new XElement("MediaFile", this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                            new XElement("Width", gallery.Width)
                        })) : galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID).Where( g => g.Format == 3).Take(1).Select(gallery => 
                        new XElement("PrimaryGallery", new object[]
                        {
                            new XElement("AlternateText", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                            new XElement("DisplayOrder", gallery.DisplayOrder),
                            new XElement("Family", gallery.Family),
                            new XElement("Format", gallery.Format),
                            new XElement("Height", gallery.Height),
                            new XElement("MediaType", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                            new XElement("MediaFile", this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                            new XElement("Width", gallery.Width)
                        })),
                        new XElement("MSRP", sod.CachedProductVariant.MSRP),
                        new XElement("Name", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.CachedProductVariant.Name, this.state.salesOrder.CultureCode)),
                        new XElement("CachedProduct", new object[]
                        {
                            new XElement("CachedGalleries",
                            this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID).Select( gallery =>
                                new XElement("Gallery", new object[]
                                {
                                    new XElement("AlternateText", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                                    new XElement("DisplayOrder", gallery.DisplayOrder),
                                    new XElement("Family", gallery.Family),
                                    new XElement("Format", gallery.Format),
                                    new XElement("Height", gallery.Height),
                                    new XElement("MediaType", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                                    new XElement("MediaFile", this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                                    new XElement("Width", gallery.Width)
                                })
                            )),
                            new XElement("Name", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, this.state.salesOrder.CultureCode)),
                            new XElement("Summary", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, this.state.salesOrder.CultureCode))
                        }),
                        new XElement("SKU", sod.CachedProductVariant.SKU),
                        new XElement("Summary", global::Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.CachedProductVariant.Summary, this.state.salesOrder.CultureCode))
                    }),
                    new XElement("Price", sod.Price),
                    new XElement("Quantity", sod.Quantity),
                    new XElement("DiscountAmount", sod.DiscountAmount),
                    new XElement("ProductVariantExtension", sod.ProductVariantExtension),
                    new XElement("ProductVariantForm", sod.DynamicFormResult),
                    new XElement("SalesOrderDetailID", sod.SalesOrderDetailID),
                    new XElement("ChildSalesOrderDetails", sod.ChildSalesOrderDetails.Select(new Func<SalesOrderDetail, XElement>(this.CreateChildXml))),
                    new XElement("ShippingStatus", sod.ShippingStatus),
                    new XElement("Status", sod.Status),
                    new XElement("TotalAmount", sod.TotalAmount),
                    new XElement("TotalAmountWithTax", sod.TotalAmountWithTax)
            });
            }
        }
    }
}
