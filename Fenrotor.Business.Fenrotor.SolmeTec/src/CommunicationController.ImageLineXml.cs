#region Using Directives

using System;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Entities.Portals;
using Fenrotor.Data.Dnn;

#endregion

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class CommunicationController
	{
		private sealed partial class ImageLineScope
		{
			/// <summary>
			/// Builds the XML element for one order line, read from the line itself, the enclosing
			/// sales order in state, and the settings in configuration. Every child element is created during
			/// this one call. XElement walks each Select projection as it is passed in, so gallery
			/// queries and child-line conversion run now, not when the XML is later read. A null
			/// nullable value, such as a missing booking date or parent line id, gives an empty
			/// element, not a missing one. That keeps the element set the same for every line.
			/// sod.CachedProductVariant and its CachedProduct are dereferenced with no null check,
			/// so a line without a cached variant throws here.
			/// </summary>
			internal XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
			{
				// Booking start and stop dates are first marked as UTC with SpecifyKind. Without
				// this, ConvertTime would read an Unspecified value as server local time and shift
				// it twice. They are then converted to the time zone id held in the portal
				// setting, falling back to the server's local zone id.
				// FindSystemTimeZoneById throws when the id is not a known system zone, so a bad
				// setting fails the whole element, not just the date.
				return new XElement(HiddenStrings.StringTable.GetString(526048),
					new XElement(HiddenStrings.StringTable.GetString(526084), sod.Amount),
					new XElement(HiddenStrings.StringTable.GetString(526100), sod.AmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(526130),
						sod.BookingStartDate.HasValue
							? TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc),
								TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(526166), state.portalID, TimeZoneInfo.Local.Id)))
								.ToString(HiddenStrings.StringTable.GetString(526186))
							: null),
					new XElement(HiddenStrings.StringTable.GetString(526192),
						sod.BookingStopDate.HasValue
							? TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc),
								TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(526226), state.portalID, TimeZoneInfo.Local.Id)))
								.ToString(HiddenStrings.StringTable.GetString(526246))
							: null),
					new XElement(HiddenStrings.StringTable.GetString(526252), sod.CombinedAmount),
					new XElement(HiddenStrings.StringTable.GetString(526284), sod.CombinedAmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(526330), sod.CombinedPrice),
					new XElement(HiddenStrings.StringTable.GetString(526360), sod.CombinedTotalAmount),
					new XElement(HiddenStrings.StringTable.GetString(526402), sod.CombinedTotalAmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(526458),
						configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax
							? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Amount, sod.AmountWithTax)
							: CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Amount)),
					new XElement(HiddenStrings.StringTable.GetString(526492),
						configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax
							? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax)
							: CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount)),
					new XElement(HiddenStrings.StringTable.GetString(526542),
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedDiscountAmount)),
					new XElement(HiddenStrings.StringTable.GetString(526608),
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedPrice)
						+ state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),
					new XElement(HiddenStrings.StringTable.GetString(526656),
						configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax
							? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax)
							: CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount)),
					new XElement(HiddenStrings.StringTable.GetString(526716),
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.DiscountAmount)),
					new XElement(HiddenStrings.StringTable.GetString(526766),
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Price)
						+ state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType)),
					new XElement(HiddenStrings.StringTable.GetString(526798),
						configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax
							? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount, sod.TotalAmountWithTax)
							: CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount)),
					new XElement(HiddenStrings.StringTable.GetString(526842), sod.SKU),
					new XElement(HiddenStrings.StringTable.GetString(526852), sod.ParentSalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(526904), ContentLocale.GetValue(sod.ProductName, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(526930), ContentLocale.GetValue(sod.ProductVariantName, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(526970),
						new XElement(HiddenStrings.StringTable.GetString(527002), sod.CachedProductVariant.BasePrice),
						new XElement(HiddenStrings.StringTable.GetString(527024),
							galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Select((Gallery gallery) =>
								new XElement(HiddenStrings.StringTable.GetString(527504),
									new XElement(HiddenStrings.StringTable.GetString(527522), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(527552), gallery.DisplayOrder),
									new XElement(HiddenStrings.StringTable.GetString(527580), gallery.Family),
									new XElement(HiddenStrings.StringTable.GetString(527596), gallery.Format),
									new XElement(HiddenStrings.StringTable.GetString(527612), gallery.Height),
									new XElement(HiddenStrings.StringTable.GetString(527628), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(527650), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(527670), gallery.Width)))),
						new XElement(HiddenStrings.StringTable.GetString(527046), sod.CachedProductVariant.InventoryUnitType),
						galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Count > 0
							? galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Where((Gallery g) => g.Format == 3).Take(1).Select((Gallery gallery) =>
								new XElement(HiddenStrings.StringTable.GetString(527684),
									new XElement(HiddenStrings.StringTable.GetString(527728), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(527758), gallery.DisplayOrder),
									new XElement(HiddenStrings.StringTable.GetString(527786), gallery.Family),
									new XElement(HiddenStrings.StringTable.GetString(527802), gallery.Format),
									new XElement(HiddenStrings.StringTable.GetString(527818), gallery.Height),
									new XElement(HiddenStrings.StringTable.GetString(527834), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(527856), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(527876), gallery.Width)))
							: galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID).Where((Gallery g) => g.Format == 3).Take(1).Select((Gallery gallery) =>
								new XElement(HiddenStrings.StringTable.GetString(527890),
									new XElement(HiddenStrings.StringTable.GetString(527934), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(527964), gallery.DisplayOrder),
									new XElement(HiddenStrings.StringTable.GetString(527992), gallery.Family),
									new XElement(HiddenStrings.StringTable.GetString(528008), gallery.Format),
									new XElement(HiddenStrings.StringTable.GetString(528024), gallery.Height),
									new XElement(HiddenStrings.StringTable.GetString(528040), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(528062), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
									new XElement(HiddenStrings.StringTable.GetString(528082), gallery.Width))),
						new XElement(HiddenStrings.StringTable.GetString(527084), sod.CachedProductVariant.MSRP),
						new XElement(HiddenStrings.StringTable.GetString(527096), ContentLocale.GetValue(sod.CachedProductVariant.Name, state.salesOrder.CultureCode)),
						new XElement(HiddenStrings.StringTable.GetString(527108),
							new XElement(HiddenStrings.StringTable.GetString(527126),
								galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID).Select((Gallery gallery) =>
									new XElement(HiddenStrings.StringTable.GetString(528096),
										new XElement(HiddenStrings.StringTable.GetString(528114), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
										new XElement(HiddenStrings.StringTable.GetString(528144), gallery.DisplayOrder),
										new XElement(HiddenStrings.StringTable.GetString(528172), gallery.Family),
										new XElement(HiddenStrings.StringTable.GetString(528188), gallery.Format),
										new XElement(HiddenStrings.StringTable.GetString(528204), gallery.Height),
										new XElement(HiddenStrings.StringTable.GetString(528220), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
										new XElement(HiddenStrings.StringTable.GetString(528242), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
										new XElement(HiddenStrings.StringTable.GetString(528262), gallery.Width)))),
							new XElement(HiddenStrings.StringTable.GetString(527148), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(527160), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, state.salesOrder.CultureCode))),
						new XElement(HiddenStrings.StringTable.GetString(527178), sod.CachedProductVariant.SKU),
						new XElement(HiddenStrings.StringTable.GetString(527188), ContentLocale.GetValue(sod.CachedProductVariant.Summary, state.salesOrder.CultureCode))),
					new XElement(HiddenStrings.StringTable.GetString(527206), sod.Price),
					new XElement(HiddenStrings.StringTable.GetString(527220), sod.Quantity),
					new XElement(HiddenStrings.StringTable.GetString(527240), sod.DiscountAmount),
					new XElement(HiddenStrings.StringTable.GetString(527272), sod.ProductVariantExtension),
					new XElement(HiddenStrings.StringTable.GetString(527322), sod.DynamicFormResult),
					new XElement(HiddenStrings.StringTable.GetString(527360), sod.SalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(527400), sod.ChildSalesOrderDetails.Select(new Func<SalesOrderDetail, XElement>(CreateSalesOrderDetailElement))),
					new XElement(HiddenStrings.StringTable.GetString(527438), sod.TotalAmount),
					new XElement(HiddenStrings.StringTable.GetString(527464), sod.TotalAmountWithTax));
			}
		}
	}
}
