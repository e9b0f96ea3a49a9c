/*
 * Builds the XML element for one sales order line using LINQ method syntax. Its figures come from
 * the line itself, the order and portal id held in state, the price display mode in configuration,
 * and images from galleryController, whose media file names are prefixed with galleryPath. Child
 * lines are not built here. Each entry in ChildSalesOrderDetails is passed to CreateChildXml, and
 * the results fill the child-lines element. The depth of nesting therefore depends on that method
 * and not on this one.
 */
using System;
using System.Linq;
using DotNetNuke.Entities.Portals;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        private sealed partial class WrappedLineScope
        {
            /// <summary>
            /// Builds the XML element for one sales order line, including its child lines, from the
            /// line's own values, the order held in state and the display settings in configuration. Element
            /// names come from the string table lookup, so every name shown in messages depends on
            /// that table and not on the member names here. The result mixes raw numeric values and
            /// currency-formatted text: each raw amount sits beside a formatted counterpart, so a
            /// template can use either without redoing the conversion. The method assumes
            /// sod.CachedProductVariant and its CachedProduct are loaded; it reads them without a
            /// null check, so a line with no cached variant throws a NullReferenceException instead
            /// of yielding a partial element.
            /// </summary>
            internal System.Xml.Linq.XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
            {
                // Two fields of a line are only dates in the element. When a booking date is null,
                // the element gets null content and is written as an empty element. The time zone
                // is read from the portal setting separately for each date on every line. The
                // first-image element is chosen in two steps. If the variant has any galleries at
                // all, only the variant's galleries are searched for the first with Format 3. Only
                // when the variant has none are the product's galleries searched instead. For
                // example, a variant with two images of formats 1 and 2 takes the variant branch,
                // finds no match and emits no first-image element, and the product's images are
                // never checked. The XElement constructor enumerates the Select and Where queries
                // at once, so gallery and child lookups run while the element is being built.
                return new System.Xml.Linq.XElement(
                    HiddenStrings.StringTable.GetString(511542),
                    new object[]
                    {
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511578), sod.Amount),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511594), sod.AmountWithTax),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511624),

                            sod.BookingStartDate == null ? null :
                                TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(511660), state.portalID, TimeZoneInfo.Local.Id)))
                                    .ToString(HiddenStrings.StringTable.GetString(511680))),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511686),

                            sod.BookingStopDate == null ? null :
                                TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(511720), state.portalID, TimeZoneInfo.Local.Id)))
                                    .ToString(HiddenStrings.StringTable.GetString(511740))),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511746), sod.CombinedAmount),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511778), sod.CombinedAmountWithTax),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511824), sod.CombinedPrice),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511854), sod.CombinedTotalAmount),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511896), sod.CombinedTotalAmountWithTax),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511952),

                            configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
                                CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.Amount,
                                    sod.AmountWithTax)
                                : CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.Amount)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(511986),

                            configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
                                CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.CombinedAmount,
                                    sod.CombinedAmountWithTax)
                                : CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.CombinedAmount)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512036), CurrencyController.Instance.FormatCurrency(
                            state.salesOrder.CurrencyCultureCode,
                            state.salesOrder.ExchangeRate,
                            state.portalID,
                            sod.CombinedDiscountAmount)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512102), CurrencyController.Instance.FormatCurrency(
                            state.salesOrder.CurrencyCultureCode,
                            state.salesOrder.ExchangeRate,
                            state.portalID,
                            sod.CombinedPrice) + state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512150),

                            configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
                                CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.CombinedTotalAmount,
                                    sod.CombinedTotalAmountWithTax)
                                : CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.CombinedTotalAmount)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512210), CurrencyController.Instance.FormatCurrency(
                            state.salesOrder.CurrencyCultureCode,
                            state.salesOrder.ExchangeRate,
                            state.portalID,
                            sod.DiscountAmount)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512260), CurrencyController.Instance.FormatCurrency(
                            state.salesOrder.CurrencyCultureCode,
                            state.salesOrder.ExchangeRate,
                            state.portalID,
                            sod.Price) + state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512292),

                            configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
                                CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.TotalAmount,
                                    sod.TotalAmountWithTax)
                                : CurrencyController.Instance.FormatCurrency(
                                    state.salesOrder.CurrencyCultureCode,
                                    state.salesOrder.ExchangeRate,
                                    state.portalID,
                                    sod.TotalAmount)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512336), sod.SKU),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512346), sod.ParentSalesOrderDetailID),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512398), ContentLocale.GetValue(
                            sod.ProductName,
                            state.salesOrder.CultureCode)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512424), ContentLocale.GetValue(
                            sod.ProductVariantName,
                            state.salesOrder.CultureCode)),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512464),
                            new object[]
                            {
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512496), sod.CachedProductVariant.BasePrice),

                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512518),
                                    galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID)
                                        .Select(gallery => new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513046),
                                            new object[]
                                            {
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513064), ContentLocale.GetValue(
                                                    gallery.AlternateText,
                                                    state.salesOrder.CultureCode)),
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513094), gallery.DisplayOrder),
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513122), gallery.Family),
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513138), gallery.Format),
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513154), gallery.Height),
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513170), ContentLocale.GetValue(
                                                    gallery.MediaType,
                                                    state.salesOrder.CultureCode)),
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513192), galleryPath + ContentLocale.GetValue(
                                                    gallery.MediaFile,
                                                    state.salesOrder.CultureCode)),
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513212), gallery.Width)
                                            }))),

                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512540), sod.CachedProductVariant.InventoryUnitType),

                                (galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Count > 0 ?
                                    galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID)
                                        .Where(
                                            g =>
                                                (g.Format == 3)
                                            )
                                        .Take(1)
                                        .Select(
                                            gallery =>
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513226),
                                                    new object[]
                                                    {
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513270), ContentLocale.GetValue(
                                                            gallery.AlternateText,
                                                            state.salesOrder.CultureCode)),
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513300), gallery.DisplayOrder),
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513328), gallery.Family),
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513344), gallery.Format),
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513360), gallery.Height),
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513376), ContentLocale.GetValue(
                                                            gallery.MediaType,
                                                            state.salesOrder.CultureCode)),
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513398), galleryPath + ContentLocale.GetValue(
                                                            gallery.MediaFile,
                                                            state.salesOrder.CultureCode)),
                                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513418), gallery.Width)
                                                    }))
                                        :
                                        galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID)
                                            .Where(
                                                g =>
                                                    (g.Format == 3)
                                                )
                                            .Take(1)
                                            .Select(
                                                gallery =>
                                                    new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513432),
                                                        new object[]
                                                        {
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513476), ContentLocale.GetValue(
                                                                gallery.AlternateText,
                                                                state.salesOrder.CultureCode)),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513506), gallery.DisplayOrder),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513534), gallery.Family),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513550), gallery.Format),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513566), gallery.Height),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513582), ContentLocale.GetValue(
                                                                gallery.MediaType,
                                                                state.salesOrder.CultureCode)),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513604), galleryPath + ContentLocale.GetValue(
                                                                gallery.MediaFile,
                                                                state.salesOrder.CultureCode)),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513624), gallery.Width)
                                                        }))),

                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512578), sod.CachedProductVariant.MSRP),

                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512590), ContentLocale.GetValue(
                                    sod.CachedProductVariant.Name,
                                    state.salesOrder.CultureCode)),

                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512602),
                                    new object[]
                                    {
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512620),
                                            galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID)
                                                .Select(gallery =>
                                                    new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513638),
                                                        new object[]
                                                        {
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513656), ContentLocale.GetValue(
                                                                gallery.AlternateText,
                                                                state.salesOrder.CultureCode)),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513686), gallery.DisplayOrder),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513714), gallery.Family),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513730), gallery.Format),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513746), gallery.Height),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513762), ContentLocale.GetValue(
                                                                gallery.MediaType,
                                                                state.salesOrder.CultureCode)),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513784), galleryPath + ContentLocale.GetValue(
                                                                gallery.MediaFile,
                                                                state.salesOrder.CultureCode)),
                                                            new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513804), gallery.Width)
                                                        }))),

                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512642), ContentLocale.GetValue(
                                            sod.CachedProductVariant.CachedProduct.Name,
                                            state.salesOrder.CultureCode)),

                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512654), ContentLocale.GetValue(
                                            sod.CachedProductVariant.CachedProduct.Summary,
                                            state.salesOrder.CultureCode))
                                    }),

                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512672), sod.CachedProductVariant.SKU),
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512682), ContentLocale.GetValue(
                                    sod.CachedProductVariant.Summary,
                                    state.salesOrder.CultureCode))
                            }),

                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512700), sod.Price),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512714), sod.Quantity),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512734), sod.DiscountAmount),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512766), sod.ProductVariantExtension),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512816), sod.DynamicFormResult),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512854), sod.SalesOrderDetailID),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512894),
                            sod.ChildSalesOrderDetails
                                .Select(CreateChildXml)),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512932), sod.ShippingStatus),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512964), sod.Status),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(512980), sod.TotalAmount),
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(513006), sod.TotalAmountWithTax)
                    });
            }
        }
    }
}
