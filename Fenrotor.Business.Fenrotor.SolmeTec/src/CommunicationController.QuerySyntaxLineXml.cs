/*
 * Turns one sales order line into an XML element that holds its raw amounts, its formatted amounts
 * and a nested block for the product variant and its product, including their image gallery
 * entries. The nested scope reads shared state to do this: the portal id, the order's culture
 * code, currency culture and exchange rate, the controller, the configured price display mode, the
 * gallery controller and the gallery path. Child lines are built by handing each one to
 * CreateChildXml, so a line's whole tree comes out in one call.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>Specifies the communication controller.</summary>
    public partial class CommunicationController
    {
        #region Nested Types

        private sealed partial class QuerySyntaxLineScope
        {
            /// <summary>
            /// Each formatted total passes the with-tax value as an extra argument only when the
            /// price display mode is AmountIncludesTax, while the discount strings are always
            /// formatted from the net figure alone. Price strings get the recurring description
            /// appended. Text fields are localized to the order's culture. The single-image element
            /// comes from the variant's galleries when the variant has any, else from the
            /// product's. Either way it keeps at most one entry with Format 3, so a variant with
            /// galleries but none in Format 3 yields no image element.
            /// </summary>
            internal XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
            {
                // Booking start and stop dates are stored without a reliable kind, so SpecifyKind
                // forces them to UTC before conversion. Without it, a value of Unspecified or
                // Local kind would be shifted by the server's own offset first. The target zone id
                // comes from the portal setting and falls back to the server's local zone
                // id. FindSystemTimeZoneById throws if the id is not a known zone, and that
                // exception stops the whole line element from being built. For example, a stored
                // 14:00 read as UTC and shown in a zone at UTC+2 becomes 16:00 with offset +02:00
                // before it is formatted. A missing date passes null, which leaves the element
                // empty rather than dropping it.
                return new XElement(HiddenStrings.StringTable.GetString(507836), new object[]
				{
					new XElement(HiddenStrings.StringTable.GetString(507872), sod.Amount),
					new XElement(HiddenStrings.StringTable.GetString(507888), sod.AmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(507918), sod.BookingStartDate.HasValue ? TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(507954), state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(507974)) : null),
					new XElement(HiddenStrings.StringTable.GetString(507980), sod.BookingStopDate.HasValue ? TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(508014), state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(508034)) : null),
					new XElement(HiddenStrings.StringTable.GetString(508040), sod.CombinedAmount),
					new XElement(HiddenStrings.StringTable.GetString(508072), sod.CombinedAmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(508118), sod.CombinedPrice),
					new XElement(HiddenStrings.StringTable.GetString(508148), sod.CombinedTotalAmount),
					new XElement(HiddenStrings.StringTable.GetString(508190), sod.CombinedTotalAmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(508246), (configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Amount, new decimal?(sod.AmountWithTax)) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Amount)),
					new XElement(HiddenStrings.StringTable.GetString(508280), (configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount, new decimal?(sod.CombinedAmountWithTax)) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount)),
					new XElement(HiddenStrings.StringTable.GetString(508330), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedDiscountAmount)),
					new XElement(HiddenStrings.StringTable.GetString(508396), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedPrice) + state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),
					new XElement(HiddenStrings.StringTable.GetString(508444), (configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount, new decimal?(sod.CombinedTotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount)),
					new XElement(HiddenStrings.StringTable.GetString(508504), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.DiscountAmount)),
					new XElement(HiddenStrings.StringTable.GetString(508554), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Price) + state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),
					new XElement(HiddenStrings.StringTable.GetString(508586), (configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount, new decimal?(sod.TotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount)),
					new XElement(HiddenStrings.StringTable.GetString(508630), sod.SKU),
					new XElement(HiddenStrings.StringTable.GetString(508640), sod.ParentSalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(508692), ContentLocale.GetValue(sod.ProductName, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(508718), ContentLocale.GetValue(sod.ProductVariantName, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(508758), new object[]
					{
						new XElement(HiddenStrings.StringTable.GetString(508790), sod.CachedProductVariant.BasePrice),
						new XElement(HiddenStrings.StringTable.GetString(508812), from gallery in galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID)
						select new XElement(HiddenStrings.StringTable.GetString(509340), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(509358), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509388), gallery.DisplayOrder),
							new XElement(HiddenStrings.StringTable.GetString(509416), gallery.Family),
							new XElement(HiddenStrings.StringTable.GetString(509432), gallery.Format),
							new XElement(HiddenStrings.StringTable.GetString(509448), gallery.Height),
							new XElement(HiddenStrings.StringTable.GetString(509464), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509486), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509506), gallery.Width)
						})),
						new XElement(HiddenStrings.StringTable.GetString(508834), sod.CachedProductVariant.InventoryUnitType),
						(galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Count > 0) ? from gallery in (from g in galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID)
						where g.Format == 3
						select g).Take(1)
						select new XElement(HiddenStrings.StringTable.GetString(509520), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(509564), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509594), gallery.DisplayOrder),
							new XElement(HiddenStrings.StringTable.GetString(509622), gallery.Family),
							new XElement(HiddenStrings.StringTable.GetString(509638), gallery.Format),
							new XElement(HiddenStrings.StringTable.GetString(509654), gallery.Height),
							new XElement(HiddenStrings.StringTable.GetString(509670), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509692), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509712), gallery.Width)
						}) : from gallery in (from g in galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID)
						where g.Format == 3
						select g).Take(1)
						select new XElement(HiddenStrings.StringTable.GetString(509726), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(509770), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509800), gallery.DisplayOrder),
							new XElement(HiddenStrings.StringTable.GetString(509828), gallery.Family),
							new XElement(HiddenStrings.StringTable.GetString(509844), gallery.Format),
							new XElement(HiddenStrings.StringTable.GetString(509860), gallery.Height),
							new XElement(HiddenStrings.StringTable.GetString(509876), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509898), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(509918), gallery.Width)
						}),
						new XElement(HiddenStrings.StringTable.GetString(508872), sod.CachedProductVariant.MSRP),
						new XElement(HiddenStrings.StringTable.GetString(508884), ContentLocale.GetValue(sod.CachedProductVariant.Name, state.salesOrder.CultureCode)),
						new XElement(HiddenStrings.StringTable.GetString(508896), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(508914), from gallery in galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID)
							select new XElement(HiddenStrings.StringTable.GetString(509932), new object[]
							{
								new XElement(HiddenStrings.StringTable.GetString(509950), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
								new XElement(HiddenStrings.StringTable.GetString(509980), gallery.DisplayOrder),
								new XElement(HiddenStrings.StringTable.GetString(510008), gallery.Family),
								new XElement(HiddenStrings.StringTable.GetString(510024), gallery.Format),
								new XElement(HiddenStrings.StringTable.GetString(510040), gallery.Height),
								new XElement(HiddenStrings.StringTable.GetString(510056), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
								new XElement(HiddenStrings.StringTable.GetString(510078), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
								new XElement(HiddenStrings.StringTable.GetString(510098), gallery.Width)
							})),
							new XElement(HiddenStrings.StringTable.GetString(508936), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(508948), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, state.salesOrder.CultureCode))
						}),
						new XElement(HiddenStrings.StringTable.GetString(508966), sod.CachedProductVariant.SKU),
						new XElement(HiddenStrings.StringTable.GetString(508976), ContentLocale.GetValue(sod.CachedProductVariant.Summary, state.salesOrder.CultureCode))
					}),
					new XElement(HiddenStrings.StringTable.GetString(508994), sod.Price),
					new XElement(HiddenStrings.StringTable.GetString(509008), sod.Quantity),
					new XElement(HiddenStrings.StringTable.GetString(509028), sod.DiscountAmount),
					new XElement(HiddenStrings.StringTable.GetString(509060), sod.ProductVariantExtension),
					new XElement(HiddenStrings.StringTable.GetString(509110), sod.DynamicFormResult),
					new XElement(HiddenStrings.StringTable.GetString(509148), sod.SalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(509188), from sod2 in sod.ChildSalesOrderDetails
					select this.CreateChildXml(sod2)),
					new XElement(HiddenStrings.StringTable.GetString(509226), sod.ShippingStatus),
					new XElement(HiddenStrings.StringTable.GetString(509258), sod.Status),
					new XElement(HiddenStrings.StringTable.GetString(509274), sod.TotalAmount),
					new XElement(HiddenStrings.StringTable.GetString(509300), sod.TotalAmountWithTax)
                });
            }
        }

		#endregion Nested Types
    }
}
