/*
 * Turns a sales order line and its child lines into a camel-cased XML tree that mixes raw values,
 * currency-formatted display strings, localized product text and gallery media. The single method
 * reads shared per-order state from its enclosing scope object: state for the portal, order and
 * controller, plus configuration, galleryController and galleryPath. That scope must be filled
 * before the first call, and it stays the same while the recursion walks the child lines. Every
 * child element is built when the XElement constructor runs, so all gallery lookups and formatting
 * happen during the call, not when the XML is later written out.
 */
namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	using DotNetNuke.Entities.Portals;
	using global::Fenrotor.Data.Dnn;
	using System;
	using System.Linq;
	using System.Xml.Linq;

	public partial class CommunicationController
	{
		private sealed partial class CamelCaseLineScope
		{
			/// <summary>
			/// Builds one "salesOrderDetail" element for an order line and calls itself for every
			/// child line, so the nested "salesOrderDetails" element goes as deep as the line tree
			/// does. Text is localized to the order's culture code, and prices are formatted with
			/// the order's currency culture and exchange rate, not the visitor's.
			/// </summary>
			internal XElement GetSalesOrderDetailXml(SalesOrderDetail sod)
			{
				// SpecifyKind relabels the stored booking date as UTC without shifting the clock.
				// The cast then gives an offset of zero, and ConvertTime moves the value into the
				// zone named by the portal's DefaultTimeZoneId setting, or into the server's local
				// zone when that setting is absent. For example, 14:00 stored with a portal zone
				// at UTC+2 becomes 16:00, printed with the current thread culture's full "F"
				// pattern. An unknown zone id makes FindSystemTimeZoneById throw, and a null date
				// leaves an empty element.
				return new XElement("salesOrderDetail"
					, new XElement("amount", sod.Amount)
					, new XElement("amountWithTax", sod.AmountWithTax)
					, new XElement("bookingStartDate", sod.BookingStartDate == null ? null : TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("DefaultTimeZoneId", state.portalID, TimeZoneInfo.Local.Id))).ToString("F"))
					, new XElement("bookingStopDate", sod.BookingStopDate == null ? null : TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting("DefaultTimeZoneId", state.portalID, TimeZoneInfo.Local.Id))).ToString("F"))
					, new XElement("combinedAmount", sod.CombinedAmount)
					, new XElement("combinedAmountWithTax", sod.CombinedAmountWithTax)
					, new XElement("combinedPrice", sod.CombinedPrice)
					, new XElement("combinedTotalAmount", sod.CombinedTotalAmount)
					, new XElement("combinedTotalAmountWithTax", sod.CombinedTotalAmountWithTax)
					, new XElement("combinedUnitTotalAmount", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Amount, sod.AmountWithTax) :
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Amount))
					, new XElement("combinedUnitTotalAmountWithDiscount", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax) :
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedAmount))
					, new XElement("combinedDiscountAmount", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedDiscountAmount))
					, new XElement("combinedUnitPrice", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedPrice) + state.controller.GetRecurringSuffix(sod.RecurringInterval, sod.RecurringIntervalType))
					, new XElement("combinedTotalAmount", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) :
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.CombinedTotalAmount))
					, new XElement("discountAmount", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.DiscountAmount))
					, new XElement("unitPrice", CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.Price) + state.controller.GetRecurringSuffix(sod.RecurringInterval, sod.RecurringIntervalType))
					, new XElement("totalAmount", configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ?
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount, sod.TotalAmountWithTax) :
						CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, sod.TotalAmount))
					, new XElement("sku", sod.SKU)
					, new XElement("parentSalesOrderDetailID", sod.ParentSalesOrderDetailID)
					, new XElement("productName", ContentLocale.GetValue(sod.ProductName, state.salesOrder.CultureCode))
					, new XElement("productVariantName", ContentLocale.GetValue(sod.ProductVariantName, state.salesOrder.CultureCode))
					, new XElement("productVariant"
						, new XElement("basePrice", sod.CachedProductVariant.BasePrice)
						, new XElement("galleries", from gallery in galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID) select
							new XElement("gallery"
							, new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode))
							, new XElement("displayOrder", gallery.DisplayOrder)
							, new XElement("family", gallery.Family)
							, new XElement("format", gallery.Format)
							, new XElement("height", gallery.Height)
							, new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode))
							, new XElement("mediaFile", String.Concat(galleryPath, ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)))
							, new XElement("width", gallery.Width)))
						, new XElement("inventoryUnitType", sod.CachedProductVariant.InventoryUnitType)
						, galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Count > 0 ?
						(from gallery in galleryController.GetCachedGalleriesByProductVariant(state.portalID, sod.ProductVariantID).Where(g => g.Format == (byte)Gallery.MediaFormat.StillImage).Take(1) select
							new XElement("image"
							, new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode))
							, new XElement("displayOrder", gallery.DisplayOrder)
							, new XElement("family", gallery.Family)
							, new XElement("format", gallery.Format)
							, new XElement("height", gallery.Height)
							, new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode))
							, new XElement("mediaFile", String.Concat(galleryPath, ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)))
							, new XElement("width", gallery.Width)))
						: (from gallery in galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID).Where(g => g.Format == (byte)Gallery.MediaFormat.StillImage).Take(1) select
							new XElement("image"
							, new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode))
							, new XElement("displayOrder", gallery.DisplayOrder)
							, new XElement("family", gallery.Family)
							, new XElement("format", gallery.Format)
							, new XElement("height", gallery.Height)
							, new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode))
							, new XElement("mediaFile", String.Concat(galleryPath, ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)))
							, new XElement("width", gallery.Width)))
						, new XElement("msrp", sod.CachedProductVariant.MSRP)
						, new XElement("name", ContentLocale.GetValue(sod.CachedProductVariant.Name, state.salesOrder.CultureCode))
						, new XElement("product"
							, new XElement("galleries", from gallery in galleryController.GetCachedGalleriesByProduct(state.portalID, sod.CachedProductVariant.ProductID) select
								new XElement("gallery"
								, new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode))
								, new XElement("displayOrder", gallery.DisplayOrder)
								, new XElement("family", gallery.Family)
								, new XElement("format", gallery.Format)
								, new XElement("height", gallery.Height)
								, new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode))
								, new XElement("mediaFile", String.Concat(galleryPath, ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)))
								, new XElement("width", gallery.Width)))
							, new XElement("name", ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, state.salesOrder.CultureCode))
							, new XElement("summary", ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, state.salesOrder.CultureCode))
							)
						, new XElement("sku", sod.CachedProductVariant.SKU)
						, new XElement("summary", ContentLocale.GetValue(sod.CachedProductVariant.Summary, state.salesOrder.CultureCode))
						)
					, new XElement("unitPrice", sod.Price)
					, new XElement("quantity", sod.Quantity)
					, new XElement("discountAmount", sod.DiscountAmount)
					, new XElement("productVariantExtension", sod.ProductVariantExtension)
					, new XElement("dynamicFormResult", sod.DynamicFormResult)
					, new XElement("salesOrderDetailID", sod.SalesOrderDetailID)
					, new XElement("salesOrderDetails", from c in sod.ChildSalesOrderDetails select GetSalesOrderDetailXml(c))
					, new XElement("shippingStatus", sod.ShippingStatus)
					, new XElement("status", sod.Status)
					, new XElement("totalAmount", sod.TotalAmount)
					, new XElement("totalAmountWithTax", sod.TotalAmountWithTax));
			}
		}
	}
}
