/*
 * Turns one order line into an XML element whose names come from HiddenStrings.StringTable. The
 * line's own amounts, booking times, names, status and IDs come first. A block for its product
 * variant, its product and their gallery images follows, and then its child lines through
 * CreateChildXml. The scope supplies the order, portal and controller through state, and its
 * configuration, galleryController and galleryPath fields are read throughout. Raw amounts stand
 * beside formatted money strings, so templates can choose either.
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
        private sealed partial class QualifiedLineScope
        {
            /// <summary>
            /// Builds one order line as an XML element; child lines are nested through CreateChildXml, so the
            /// tree is as deep as the line hierarchy. Every text is resolved in the order's
            /// CultureCode and every money string uses the order's currency culture and exchange
            /// rate, so the output matches what the buyer saw when ordering, not the current shop
            /// defaults. sod.CachedProductVariant and its CachedProduct are dereferenced without a
            /// check, so a line whose variant or product cannot be loaded throws here rather than
            /// producing a partial element.
            /// </summary>
            internal System.Xml.Linq.XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
            {
                // Booking dates are taken as UTC and converted to the time zone named by the
                // portal setting, defaulting to the server's local zone; a missing date gives an
                // empty element. In AmountIncludesTax mode, the formatted amount, combined amount
                // and totals pass both the net and with-tax values; discount strings always use
                // the net figure. Price strings get the recurring description appended. For the
                // single image: if the variant has galleries, the first with Format equal to 3 is
                // used. A variant whose galleries are all other formats gets no image element,
                // because the product's galleries are then not tried.
                return new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(496718),
                    new object[]
                    {
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(496754), sod.Amount), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(496770), sod.AmountWithTax), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(496800), sod.BookingStartDate.HasValue ? System.TimeZoneInfo.ConvertTime(new System.DateTimeOffset(System.DateTime.SpecifyKind(sod.BookingStartDate.Value, System.DateTimeKind.Utc)), System.TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(496836), this.state.portalID, System.TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(496856)) : null), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(496862), sod.BookingStopDate.HasValue ? System.TimeZoneInfo.ConvertTime(new System.DateTimeOffset(System.DateTime.SpecifyKind(sod.BookingStopDate.Value, System.DateTimeKind.Utc)), System.TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(496896), this.state.portalID, System.TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(496916)) : null), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(496922), sod.CombinedAmount), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(496954), sod.CombinedAmountWithTax), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497000), sod.CombinedPrice), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497030), sod.CombinedTotalAmount), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497072), sod.CombinedTotalAmountWithTax), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497128), this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Amount, sod.AmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Amount)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497162), this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedAmount)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497212), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedDiscountAmount)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497278), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedPrice) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497326), this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedTotalAmount)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497386), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.DiscountAmount)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497436), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Price) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497468), this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.TotalAmount, sod.TotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.TotalAmount)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497512), sod.SKU), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497522), sod.ParentSalesOrderDetailID), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497574), ContentLocale.GetValue(sod.ProductName, this.state.salesOrder.CultureCode)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497600), ContentLocale.GetValue(sod.ProductVariantName, this.state.salesOrder.CultureCode)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497640),
                            new object[]
                            {
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497672), sod.CachedProductVariant.BasePrice), 
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497694), this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Select(gallery => new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498222),
                                    new object[]
                                    {
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498240), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498270), gallery.DisplayOrder), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498298), gallery.Family), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498314), gallery.Format), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498330), gallery.Height), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498346), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498368), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498388), gallery.Width)
                                    }))), 
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497716), sod.CachedProductVariant.InventoryUnitType), 
                                this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Count > 0 ? this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Where(g => g.Format == 3).Take(1).Select(gallery => new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498402),
                                    new object[]
                                    {
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498446), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498476), gallery.DisplayOrder), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498504), gallery.Family), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498520), gallery.Format), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498536), gallery.Height), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498552), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498574), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498594), gallery.Width)
                                    })) : this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID).Where(g => g.Format == 3).Take(1).Select(gallery => new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498608),
                                    new object[]
                                    {
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498652), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498682), gallery.DisplayOrder), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498710), gallery.Family), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498726), gallery.Format), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498742), gallery.Height), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498758), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498780), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498800), gallery.Width)
                                    })), 
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497754), sod.CachedProductVariant.MSRP), 
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497766), ContentLocale.GetValue(sod.CachedProductVariant.Name, this.state.salesOrder.CultureCode)), 
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497778),
                                    new object[]
                                    {
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497796), this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID).Select(gallery => new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498814),
                                            new object[]
                                            {
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498832), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)), 
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498862), gallery.DisplayOrder), 
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498890), gallery.Family), 
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498906), gallery.Format), 
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498922), gallery.Height), 
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498938), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)), 
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498960), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)), 
                                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498980), gallery.Width)
                                            }))), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497818), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, this.state.salesOrder.CultureCode)), 
                                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497830), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, this.state.salesOrder.CultureCode))
                                    }), 
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497848), sod.CachedProductVariant.SKU), 
                                new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497858), ContentLocale.GetValue(sod.CachedProductVariant.Summary, this.state.salesOrder.CultureCode))
                            }), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497876), sod.Price), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497890), sod.Quantity), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497910), sod.DiscountAmount), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497942), sod.ProductVariantExtension), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(497992), sod.DynamicFormResult), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498030), sod.SalesOrderDetailID), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498070), sod.ChildSalesOrderDetails.Select(this.CreateChildXml)), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498108), sod.ShippingStatus), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498140), sod.Status), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498156), sod.TotalAmount), 
                        new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(498182), sod.TotalAmountWithTax)
                    });
            }
        }
    }
}
