/*
 * Renders a sales order line and its child lines as PascalCase XML. Each stored amount is paired
 * with a currency-formatted display string, product and variant text is localized, and the
 * variant's and product's gallery media are listed. The method runs inside DisplayLineScope and
 * takes the portal id, order, order controller, configuration, gallery controller and gallery path
 * from that scope. Those must be set before the first call, and every recursive call shares them
 * unchanged. Each XElement is built eagerly, so all lookups and formatting happen during the call
 * itself.
 */
#region Usings

using System;
using System.Linq;
using DotNetNuke.Entities.Portals;

using Fenrotor.Business.Fenrotor;
using Fenrotor.Data.Dnn;


#endregion

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class CommunicationController
	{
		private sealed partial class DisplayLineScope
		{
			#region Private Methods

			/// <summary>
			/// Builds the XML for one order line, recursing into each child line so the nested
			/// SalesOrderDetails element mirrors the parent/child tree. Recursion depth equals the
			/// nesting depth of child lines; ChildSalesOrderDetails must be non-null (an empty
			/// collection yields an empty SalesOrderDetails element). The gallery lookups run once
			/// per element that uses them, so a single line calls
			/// GetCachedGalleriesByProductVariant up to three times and GetCachedGalleriesByProduct
			/// up to twice.
			/// </summary>
			internal System.Xml.Linq.XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
			{
				// SpecifyKind marks the stored booking date as UTC without moving it. ConvertTime
				// on a DateTime then returns a DateTime in the zone named by the portal's
				// TimeZoneId setting, falling back to the server's local zone id. The result
				// carries no offset, and ToString() uses the current thread culture's general
				// pattern, so the text varies with the culture running the call. For instance,
				// 14:00 with a UTC+2 portal zone is written as 16:00 with no zone marker. A null
				// date gives an empty element, and an unknown zone id makes FindSystemTimeZoneById
				// throw.
				return new System.Xml.Linq.XElement("SalesOrderDetail",
					new System.Xml.Linq.XElement("Amount", sod.Amount),
					new System.Xml.Linq.XElement("AmountWithTax", sod.AmountWithTax),
					new System.Xml.Linq.XElement("BookingStartDate", sod.BookingStartDate.HasValue ? TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("TimeZoneId", state.portalID, TimeZoneInfo.Local.Id))).ToString() : null),
					new System.Xml.Linq.XElement("BookingStopDate", sod.BookingStopDate.HasValue ? TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("TimeZoneId", state.portalID, TimeZoneInfo.Local.Id))).ToString() : null),
					new System.Xml.Linq.XElement("CombinedAmount", sod.CombinedAmount),
					new System.Xml.Linq.XElement("CombinedAmountWithTax", sod.CombinedAmountWithTax),
					new System.Xml.Linq.XElement("CombinedPrice", sod.CombinedPrice),
					new System.Xml.Linq.XElement("CombinedTotalAmount", sod.CombinedTotalAmount),
					new System.Xml.Linq.XElement("CombinedTotalAmountWithTax", sod.CombinedTotalAmountWithTax),
					new System.Xml.Linq.XElement("CombinedSubTotalIamountDisplay", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount)),
					new System.Xml.Linq.XElement("CombinedSubTotalIamountWithTaxDisplay", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount)),
					new System.Xml.Linq.XElement("CombinedDiscountAmountDisplay", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedDiscountAmount)),
					new System.Xml.Linq.XElement("CombinedPriceDisplay", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedPrice) + (state.orderController.GetRecurringText(sod.RecurringInterval, sod.RecurringIntervalType))),
					new System.Xml.Linq.XElement("CombinedTotalAmountDisplay", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount)),
					new System.Xml.Linq.XElement("DiscountAmountDisplay", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.DiscountAmount)),
					new System.Xml.Linq.XElement("PriceDisplay", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Price) + (state.orderController.GetRecurringText(sod.RecurringInterval, sod.RecurringIntervalType))),
					new System.Xml.Linq.XElement("TotalAmountDisplay", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount, sod.TotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount)),
					new System.Xml.Linq.XElement("SKU", sod.SKU),
					new System.Xml.Linq.XElement("ParentSalesOrderDetailID", sod.ParentSalesOrderDetailID),
					new System.Xml.Linq.XElement("ProductName", ContentLocale.GetValue(sod.ProductName, state.salesOrder.CultureCode)),
					new System.Xml.Linq.XElement("ProductVariantName", ContentLocale.GetValue(sod.ProductVariantName, state.salesOrder.CultureCode)),
					new System.Xml.Linq.XElement("ProductVariant",
						new System.Xml.Linq.XElement("BasePrice", sod.CachedProductVariant.BasePrice),
						new System.Xml.Linq.XElement("Gallery", this.galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Select(gallery =>
							new System.Xml.Linq.XElement("Gallery",
								new System.Xml.Linq.XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
								new System.Xml.Linq.XElement("DisplayOrder", gallery.DisplayOrder),
								new System.Xml.Linq.XElement("Family", gallery.Family),
								new System.Xml.Linq.XElement("Format", gallery.Format),
								new System.Xml.Linq.XElement("Height", gallery.Height),
								new System.Xml.Linq.XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
								new System.Xml.Linq.XElement("MediaFile", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
								new System.Xml.Linq.XElement("Width", gallery.Width)))),
						new System.Xml.Linq.XElement("InventoryUnitType", sod.CachedProductVariant.InventoryUnitType),
						this.galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Count > 0 ?
							(from g in this.galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID)
							 where g.Format == 3
							 select g).Take(1).Select(gallery =>
							 new System.Xml.Linq.XElement("ExpandedGallery",
													 new System.Xml.Linq.XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
													 new System.Xml.Linq.XElement("DisplayOrder", gallery.DisplayOrder),
													 new System.Xml.Linq.XElement("Family", gallery.Family),
													 new System.Xml.Linq.XElement("Format", gallery.Format),
													 new System.Xml.Linq.XElement("Height", gallery.Height),
													 new System.Xml.Linq.XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
													 new System.Xml.Linq.XElement("MediaFile", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
													 new System.Xml.Linq.XElement("Width", gallery.Width)))
								:
								(from g in this.galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID)
								 where g.Format == 3
								 select g).Take(1).Select(gallery =>
							 new System.Xml.Linq.XElement("ExpandedGallery",
													 new System.Xml.Linq.XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
													 new System.Xml.Linq.XElement("DisplayOrder", gallery.DisplayOrder),
													 new System.Xml.Linq.XElement("Family", gallery.Family),
													 new System.Xml.Linq.XElement("Format", gallery.Format),
													 new System.Xml.Linq.XElement("Height", gallery.Height),
													 new System.Xml.Linq.XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
													 new System.Xml.Linq.XElement("MediaFile", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
													 new System.Xml.Linq.XElement("Width", gallery.Width))),
						new System.Xml.Linq.XElement("MSRP", sod.CachedProductVariant.MSRP),
						new System.Xml.Linq.XElement("Name", ContentLocale.GetValue(sod.CachedProductVariant.Name, state.salesOrder.CultureCode)),
						new System.Xml.Linq.XElement("Product",
							new System.Xml.Linq.XElement("Gallery", this.galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID).Select(gallery =>
								new System.Xml.Linq.XElement("Gallery",
									new System.Xml.Linq.XElement("AlternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
									new System.Xml.Linq.XElement("DisplayOrder", gallery.DisplayOrder),
									new System.Xml.Linq.XElement("Family", gallery.Family),
									new System.Xml.Linq.XElement("Format", gallery.Format),
									new System.Xml.Linq.XElement("Height", gallery.Height),
									new System.Xml.Linq.XElement("MediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
									new System.Xml.Linq.XElement("MediaFile", this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
									new System.Xml.Linq.XElement("Width", gallery.Width)))),
							new System.Xml.Linq.XElement("Name", ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, state.salesOrder.CultureCode)),
							new System.Xml.Linq.XElement("Summary", ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, state.salesOrder.CultureCode))),
						new System.Xml.Linq.XElement("SKU", sod.CachedProductVariant.SKU),
						new System.Xml.Linq.XElement("Summary", ContentLocale.GetValue(sod.CachedProductVariant.Summary, state.salesOrder.CultureCode))),
					new System.Xml.Linq.XElement("Price", sod.Price),
					new System.Xml.Linq.XElement("Quantity", sod.Quantity),
					new System.Xml.Linq.XElement("DiscountAmount", sod.DiscountAmount),
					new System.Xml.Linq.XElement("ProductVariantExtension", sod.ProductVariantExtension),
					new System.Xml.Linq.XElement("DynamicFormResult", sod.DynamicFormResult),
					new System.Xml.Linq.XElement("SalesOrderDetailID", sod.SalesOrderDetailID),
					new System.Xml.Linq.XElement("SalesOrderDetails", from child in sod.ChildSalesOrderDetails select this.CreateSalesOrderDetailXml(child)),
					new System.Xml.Linq.XElement("ShippingStatus", sod.ShippingStatus),
					new System.Xml.Linq.XElement("Status", sod.Status),
					new System.Xml.Linq.XElement("TotalAmount", sod.TotalAmount),
					new System.Xml.Linq.XElement("TotalAmountWithTax", sod.TotalAmountWithTax));
			}

			#endregion
		}
	}
}
