/*
 * Turns one sales order line into an XML element that nests the line's amounts, formatted prices,
 * localized names, product variant, product and gallery images, and then its child lines. The
 * method reads shared fields of the enclosing scope: state, which holds the portal id, the sales
 * order and the controller; configuration, which holds the price display mode; galleryController;
 * and galleryPath. These fields must be set before the first call. Each child line is built by
 * this same method, so a single call on a top-level line produces the element for its whole
 * subtree.
 */
using DotNetNuke.Entities.Portals;
 using System;
using System.Linq;
using System.Xml.Linq;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class CommunicationController
	{
		private sealed partial class SelfNestingLineScope
		{
			/// <summary>
			/// Builds the XML block for one order line and, by calling itself for each entry in
			/// ChildSalesOrderDetails, nests every child line built the same way. Recursion stops
			/// only where a line has no children, so a cycle in parent and child links would never
			/// end. The numbered lookups give the element names and the date format; their values
			/// are not spelled out here, so any template reading this block depends on them staying
			/// the same.
			/// </summary>
			internal XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
			{
				// Localized text such as names, summaries, alternate text and media types goes
				// through ContentLocale.GetValue with the order's CultureCode. Currency text uses
				// the order's currency culture and exchange rate. When the display mode is
				// AmountIncludesTax, FormatCurrency is given both the net and the tax-inclusive
				// amount; in any other mode it gets only the net amount. The formatted Price and
				// CombinedPrice also get the recurring description appended. Variant galleries are
				// fetched from the cache up to three times per line, so each fetch must return the
				// same list for the image elements to agree.
				return new XElement(HiddenStrings.StringTable.GetString(500424), new object[]
				{
					new XElement(HiddenStrings.StringTable.GetString(500460), sod.Amount),
					new XElement(HiddenStrings.StringTable.GetString(500476), sod.AmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(500506), ((!sod.BookingStartDate.HasValue) ? null : TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(500542), this.state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(500562)))),
					new XElement(HiddenStrings.StringTable.GetString(500568), ((!sod.BookingStopDate.HasValue) ? null : TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(500602), this.state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(500622)))),
					new XElement(HiddenStrings.StringTable.GetString(500628), sod.CombinedAmount),
					new XElement(HiddenStrings.StringTable.GetString(500660), sod.CombinedAmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(500706), sod.CombinedPrice),
					new XElement(HiddenStrings.StringTable.GetString(500736), sod.CombinedTotalAmount),
					new XElement(HiddenStrings.StringTable.GetString(500778), sod.CombinedTotalAmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(500834), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Amount, sod.AmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Amount)),
					new XElement(HiddenStrings.StringTable.GetString(500868), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedAmount)),
					new XElement(HiddenStrings.StringTable.GetString(500918), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedDiscountAmount)),
					new XElement(HiddenStrings.StringTable.GetString(500984), (CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedPrice) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType))),
					new XElement(HiddenStrings.StringTable.GetString(501032), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.CombinedTotalAmount)),
					new XElement(HiddenStrings.StringTable.GetString(501092), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.DiscountAmount)),
					new XElement(HiddenStrings.StringTable.GetString(501142), (CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.Price) + this.state.controller.GetRecurringDescription(sod.RecurringInterval, sod.RecurringIntervalType))),
					new XElement(HiddenStrings.StringTable.GetString(501174), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.TotalAmount, sod.TotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, sod.TotalAmount)),
					new XElement(HiddenStrings.StringTable.GetString(501218), sod.SKU),
					new XElement(HiddenStrings.StringTable.GetString(501228), sod.ParentSalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(501280), ContentLocale.GetValue(sod.ProductName, this.state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(501306), ContentLocale.GetValue(sod.ProductVariantName, this.state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(501346), new object[]
					{
						new XElement(HiddenStrings.StringTable.GetString(501378), sod.CachedProductVariant.BasePrice),
						new XElement(HiddenStrings.StringTable.GetString(501400), from gallery in this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID)
						select new XElement(HiddenStrings.StringTable.GetString(501928), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(501946), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(501976), gallery.DisplayOrder),
							new XElement(HiddenStrings.StringTable.GetString(502004), gallery.Family),
							new XElement(HiddenStrings.StringTable.GetString(502020), gallery.Format),
							new XElement(HiddenStrings.StringTable.GetString(502036), gallery.Height),
							new XElement(HiddenStrings.StringTable.GetString(502052), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502074), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502094), gallery.Width)
						})),
						new XElement(HiddenStrings.StringTable.GetString(501422), sod.CachedProductVariant.InventoryUnitType),
						this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID).Count > 0 ? from gallery in (from g in this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, sod.ProductVariantID)
						where g.Format == 3
						select g).Take(1)
						select new XElement(HiddenStrings.StringTable.GetString(502108), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(502152), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502182), gallery.DisplayOrder),
							new XElement(HiddenStrings.StringTable.GetString(502210), gallery.Family),
							new XElement(HiddenStrings.StringTable.GetString(502226), gallery.Format),
							new XElement(HiddenStrings.StringTable.GetString(502242), gallery.Height),
							new XElement(HiddenStrings.StringTable.GetString(502258), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502280), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502300), gallery.Width)
						}) : from gallery in (from g in this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID)
						where g.Format == 3
						select g).Take(1)
						select new XElement(HiddenStrings.StringTable.GetString(502314), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(502358), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502388), gallery.DisplayOrder),
							new XElement(HiddenStrings.StringTable.GetString(502416), gallery.Family),
							new XElement(HiddenStrings.StringTable.GetString(502432), gallery.Format),
							new XElement(HiddenStrings.StringTable.GetString(502448), gallery.Height),
							new XElement(HiddenStrings.StringTable.GetString(502464), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502486), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(502506), gallery.Width)
						}),
						new XElement(HiddenStrings.StringTable.GetString(501460), sod.CachedProductVariant.MSRP),
						new XElement(HiddenStrings.StringTable.GetString(501472), ContentLocale.GetValue(sod.CachedProductVariant.Name, this.state.salesOrder.CultureCode)),
						new XElement(HiddenStrings.StringTable.GetString(501484), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(501502), from gallery in this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, sod.CachedProductVariant.ProductID)
							select new XElement(HiddenStrings.StringTable.GetString(502520), new object[]
							{
								new XElement(HiddenStrings.StringTable.GetString(502538), ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
								new XElement(HiddenStrings.StringTable.GetString(502568), gallery.DisplayOrder),
								new XElement(HiddenStrings.StringTable.GetString(502596), gallery.Family),
								new XElement(HiddenStrings.StringTable.GetString(502612), gallery.Format),
								new XElement(HiddenStrings.StringTable.GetString(502628), gallery.Height),
								new XElement(HiddenStrings.StringTable.GetString(502644), ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
								new XElement(HiddenStrings.StringTable.GetString(502666), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode)),
								new XElement(HiddenStrings.StringTable.GetString(502686), gallery.Width)
							})),
							new XElement(HiddenStrings.StringTable.GetString(501524), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, this.state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(501536), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, this.state.salesOrder.CultureCode))
						}),
						new XElement(HiddenStrings.StringTable.GetString(501554), sod.CachedProductVariant.SKU),
						new XElement(HiddenStrings.StringTable.GetString(501564), ContentLocale.GetValue(sod.CachedProductVariant.Summary, this.state.salesOrder.CultureCode))
					}),
					new XElement(HiddenStrings.StringTable.GetString(501582), sod.Price),
					new XElement(HiddenStrings.StringTable.GetString(501596), sod.Quantity),
					new XElement(HiddenStrings.StringTable.GetString(501616), sod.DiscountAmount),
					new XElement(HiddenStrings.StringTable.GetString(501648), sod.ProductVariantExtension),
					new XElement(HiddenStrings.StringTable.GetString(501698), sod.DynamicFormResult),
					new XElement(HiddenStrings.StringTable.GetString(501736), sod.SalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(501776), from sodc in sod.ChildSalesOrderDetails
					select this.CreateSalesOrderDetailXml(sodc)),
					new XElement(HiddenStrings.StringTable.GetString(501814), sod.ShippingStatus),
					new XElement(HiddenStrings.StringTable.GetString(501846), sod.Status),
					new XElement(HiddenStrings.StringTable.GetString(501862), sod.TotalAmount),
					new XElement(HiddenStrings.StringTable.GetString(501888), sod.TotalAmountWithTax)
				});
			}
		}
	}
}
