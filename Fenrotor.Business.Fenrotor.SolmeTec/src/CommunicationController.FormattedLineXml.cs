/*
 * Turns one sales order line into a nested XElement built in a single expression. Each raw amount
 * is paired with a currency-formatted string, and the cached variant, its galleries, an optional
 * Model3D element and the parent product are nested inside. All context comes from the enclosing
 * scope. this.state supplies the portal id, the sales order and the controller used for
 * recurring-interval text, while this.configuration, this.galleryController and this.galleryPath
 * control price display and media paths. Sequences passed as element content are enumerated while
 * the parent XElement is constructed, so every gallery lookup and every child line is processed
 * before the method returns.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        private sealed partial class FormattedLineScope
        {
            /// <summary>
            /// Builds the XML for one order line and its children; prices are formatted in the
            /// order's currency culture and exchange rate, and localized text uses the order's
            /// culture code. Requires sod.CachedProductVariant and its CachedProduct to be
            /// non-null, since their members are read without checks.
            /// </summary>
            internal XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
            {
                // Booking dates are stored as UTC, so they are tagged Utc and converted to the
                // portal's "TimeZoneId" setting, falling back to the server's local zone id.
                // An empty element is written when a date has no value. Example: a stored 2:00
                // with a portal zone of UTC+2 is written as 04:00:00.000, without an offset. When
                // GeneralPriceDisplayMode is 2, the formatter receives both the net and the
                // with-tax amount, otherwise only the net amount. Discount and unit price fields
                // always get the net value only. Price and CombinedPrice have the recurring
                // interval text appended after the currency string. Child lines are built through
                // CreateChildXml, so the element nesting depends on that method.
                return new XElement("SalesOrderDetail", new XElement("Amount", sod.Amount), new XElement("AmountWithTax", sod.AmountWithTax), new XElement("BookingStartDate", sod.BookingStartDate.HasValue ? TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("TimeZoneId", this.state.portalID, TimeZoneInfo.Local.Id))).ToString("yyyy-MM-ddTHH:mm:ss.fff") : null), new XElement("BookingStopDate", sod.BookingStopDate.HasValue ? TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("TimeZoneId", this.state.portalID, TimeZoneInfo.Local.Id))).ToString("yyyy-MM-ddTHH:mm:ss.fff") : null), new XElement("CombinedAmount", sod.CombinedAmount), new XElement("CombinedAmountWithTax", sod.CombinedAmountWithTax), new XElement("CombinedPrice", sod.CombinedPrice), new XElement("CombinedTotalAmount", sod.CombinedTotalAmount), new XElement("CombinedTotalAmountWithTax", sod.CombinedTotalAmountWithTax), new XElement("AmountFormatted", (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Amount, sod.AmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Amount)), new XElement("CombinedAmountFormatted", (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedAmount)), new XElement("CombinedDiscountAmountFormatted", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedDiscountAmount)), new XElement("CombinedPriceFormatted", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedPrice) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)), new XElement("CombinedTotalAmountFormatted", (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedTotalAmount)), new XElement("DiscountAmountFormatted", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.DiscountAmount)), new XElement("PriceFormatted", CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Price) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)), new XElement("TotalAmountFormatted", (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.TotalAmount, sod.TotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.TotalAmount)), new XElement("SKU", sod.SKU), new XElement("ParentSalesOrderDetailID", sod.ParentSalesOrderDetailID), new XElement("ProductName", ContentLocale.GetValue(sod.ProductName, this.state.salesOrder.CultureCode)), new XElement("ProductVariantName", ContentLocale.GetValue(sod.ProductVariantName, this.state.salesOrder.CultureCode)), new XElement("ProductVariant", new object[]
                {
                    new XElement("BasePrice", sod.CachedProductVariant.BasePrice),
                    new XElement("Galleries", from gallery in this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID)
                        select gallery into gallery
                        select new XElement("Gallery", new object[]
                        {
                            new XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                            new XElement("DisplayOrder", gallery.DisplayOrder),
                            new XElement("Family", gallery.Family),
                            new XElement("Format", gallery.Format),
                            new XElement("Height", gallery.Height),
                            new XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                            new XElement("Path", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                            new XElement("Width", gallery.Width)
                        })),
                    new XElement("InventoryUnitType", sod.CachedProductVariant.InventoryUnitType),
                    (this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Count > 0) ? ((from g in this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID)
                     where g.Format == 3
                     select g).Take(1).Select(delegate (Gallery gallery)
                        {
                            // A variant with any galleries takes its 3D model only from its own
                            // galleries (Format 3), even if none of them is a model. The product's
                            // galleries are used only when the variant has no galleries at all.
                            // Take(1) writes at most one Model3D element, and none is written when
                            // no match exists.
                            XElement result;
                            // Each Model3D element carries the same eight children, in the same
                            // order, as a Gallery element in the Galleries list. Path is plain
                            // string concatenation with no separator added, so galleryPath must
                            // already end with any separator the file name needs: a galleryPath of
                            // "/media/" and a localized MediaFile of "m.glb" give "/media/m.glb",
                            // while "/media" would give "/mediam.glb". AlternateText, MediaType
                            // and MediaFile are localized with the order's CultureCode;
                            // DisplayOrder, Family, Format, Height and Width are written as
                            // stored.
                            result = new XElement("Model3D", new object[]
                                    {
                                        new XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                                        new XElement("DisplayOrder", gallery.DisplayOrder),
                                        new XElement("Family", gallery.Family),
                                        new XElement("Format", gallery.Format),
                                        new XElement("Height", gallery.Height),
                                        new XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                                        new XElement("Path", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                                        new XElement("Width", gallery.Width)
                                    });
                            // The delegate's result becomes the only item of a sequence of zero or
                            // one elements. Both branches of the conditional are such sequences,
                            // and XElement flattens whichever is chosen into the ProductVariant
                            // children, so Model3D, when present, sits between InventoryUnitType
                            // and MSRP. The variant gallery lookup is called three times for one
                            // line: once for the Galleries list, once for the Count test and once
                            // for this search. Each call's result is used on its own.
                            return result;
                        })) : ((from g in this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID)
                                where g.Format == 3
                                select g).Take(1).Select(delegate (Gallery gallery)
                                {
                                    // This is the fallback branch, searching the parent product's
                                    // galleries for the first Format 3 item. The element shape
                                    // must match the variant branch so templates can read Model3D
                                    // the same way.
                                    XElement result;
                                    // Worked cases: a variant whose galleries have formats 1 and 2
                                    // has Count 2, so the variant branch runs, Where finds nothing
                                    // and no Model3D is written, even if the product has a Format
                                    // 3 gallery. A variant with no galleries, whose product has
                                    // galleries with formats 1, 3 and 3, takes this branch. Where
                                    // keeps both Format 3 items, and Take(1) writes only the first
                                    // in the order the controller returns them. This branch reads
                                    // sod.CachedProductVariant.ProductID, the same id used for the
                                    // Product Galleries list below.
                                    result = new XElement("Model3D", new object[]
                                    {
                                        new XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                                        new XElement("DisplayOrder", gallery.DisplayOrder),
                                        new XElement("Family", gallery.Family),
                                        new XElement("Format", gallery.Format),
                                        new XElement("Height", gallery.Height),
                                        new XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                                        new XElement("Path", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                                        new XElement("Width", gallery.Width)
                                    });
                                    // After ProductVariant, the line's own fields follow. Price,
                                    // Quantity, DiscountAmount, ProductVariantExtension,
                                    // DynamicFormResult and SalesOrderDetailID are written raw.
                                    // ChildSalesOrderDetails then holds one element per child in
                                    // collection order, so a line with no children gets an empty
                                    // ChildSalesOrderDetails element. ShippingStatus, Status,
                                    // TotalAmount and TotalAmountWithTax come last. The Product
                                    // element lists every product gallery with no format filter
                                    // and reads CachedProduct.Name and Summary, so a variant whose
                                    // CachedProduct is null throws there and no element is
                                    // returned for the line.
                                    return result;
                                })),
                    new XElement("MSRP", sod.CachedProductVariant.MSRP),
                    new XElement("Name", ContentLocale.GetValue(sod.CachedProductVariant.Name, this.state.salesOrder.CultureCode)),
                    new XElement("Product", new object[]
                    {
                        new XElement("Galleries", from gallery in this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID)
                            select gallery into gallery
                            select new XElement("Gallery", new object[]
                            {
                                new XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                                new XElement("DisplayOrder", gallery.DisplayOrder),
                                new XElement("Family", gallery.Family),
                                new XElement("Format", gallery.Format),
                                new XElement("Height", gallery.Height),
                                new XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                                new XElement("Path", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
                                new XElement("Width", gallery.Width)
                            })),
                        new XElement("Name", ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, this.state.salesOrder.CultureCode)),
                        new XElement("Summary", ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, this.state.salesOrder.CultureCode))
                    }),
                    new XElement("SKU", sod.CachedProductVariant.SKU),
                    new XElement("Summary", ContentLocale.GetValue(sod.CachedProductVariant.Summary, this.state.salesOrder.CultureCode))
                }), new XElement("Price", sod.Price), new XElement("Quantity", sod.Quantity), new XElement("DiscountAmount", sod.DiscountAmount), new XElement("ProductVariantExtension", sod.ProductVariantExtension), new XElement("DynamicFormResult", sod.DynamicFormResult), new XElement("SalesOrderDetailID", sod.SalesOrderDetailID), new XElement("ChildSalesOrderDetails", from s in sod.ChildSalesOrderDetails
                            select this.CreateChildXml(s)), new XElement("ShippingStatus", sod.ShippingStatus), new XElement("Status", sod.Status), new XElement("TotalAmount", sod.TotalAmount), new XElement("TotalAmountWithTax", sod.TotalAmountWithTax));
            }
        }
    }
}
