using DotNetNuke.Entities.Portals;
 using System;
using System.Linq;
using System.Xml.Linq;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class CommunicationController
	{
		private sealed partial class dl
		{
			/// <summary>
			/// Builds the XML block for one order line and, by calling itself for each entry in
			/// ChildSalesOrderDetails, nests every child line built the same way. Recursion stops
			/// only where a line has no children, so a cycle in parent and child links would never
			/// end. The numbered lookups give the element names and the date format; their values
			/// are not spelled out here, so any template reading this block depends on them staying
			/// the same.
			/// </summary>
			internal XElement ayb(SalesOrderDetail sod)
			{
				return new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500424), new object[]
				{
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500460), sod.Amount),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500476), sod.AmountWithTax),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500506), (object)((!sod.BookingStartDate.HasValue) ? null : TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500542), this.aya.portalID, TimeZoneInfo.Local.Id))).ToString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500562)))),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500568), (object)((!sod.BookingStopDate.HasValue) ? null : TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500602), this.aya.portalID, TimeZoneInfo.Local.Id))).ToString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500622)))),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500628), sod.CombinedAmount),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500660), sod.CombinedAmountWithTax),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500706), sod.CombinedPrice),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500736), sod.CombinedTotalAmount),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500778), sod.CombinedTotalAmountWithTax),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500834), (this.cfg.GeneralPriceDisplayMode == 2) ? CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.Amount, sod.AmountWithTax) : CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.Amount)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500868), (this.cfg.GeneralPriceDisplayMode == 2) ? CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.CombinedAmount, sod.CombinedAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.CombinedAmount)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500918), CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.CombinedDiscountAmount)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(500984), (object)(CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.CombinedPrice) + this.aya.axy.DCDLMHKLJKLNKHFNMGJNNHIDABDDAMFNIOJH(sod.RecurringInterval, sod.RecurringIntervalType))),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501032), (this.cfg.GeneralPriceDisplayMode == 2) ? CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.CombinedTotalAmount)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501092), CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.DiscountAmount)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501142), (object)(CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.Price) + this.aya.axy.DCDLMHKLJKLNKHFNMGJNNHIDABDDAMFNIOJH(sod.RecurringInterval, sod.RecurringIntervalType))),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501174), (this.cfg.GeneralPriceDisplayMode == 2) ? CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.TotalAmount, sod.TotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.aya.salesOrder.CurrencyCultureCode, this.aya.salesOrder.ExchangeRate, this.aya.portalID, sod.TotalAmount)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501218), sod.SKU),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501228), sod.ParentSalesOrderDetailID),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501280), ContentLocale.GetValue(sod.ProductName, this.aya.salesOrder.CultureCode)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501306), ContentLocale.GetValue(sod.ProductVariantName, this.aya.salesOrder.CultureCode)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501346), new object[]
					{
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501378), sod.CachedProductVariant.BasePrice),
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501400), from gallery in this.galleryController.GetCachedGalleriesByProductVariant(this.aya.portalID, sod.ProductVariantID)
						select new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501928), new object[]
						{
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501946), ContentLocale.GetValue(gallery.AlternateText, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501976), gallery.DisplayOrder),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502004), gallery.Family),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502020), gallery.Format),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502036), gallery.Height),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502052), ContentLocale.GetValue(gallery.MediaType, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502074), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502094), gallery.Width)
						})),
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501422), sod.CachedProductVariant.InventoryUnitType),
						this.galleryController.GetCachedGalleriesByProductVariant(this.aya.portalID, sod.ProductVariantID).Count > 0 ? from gallery in (from g in this.galleryController.GetCachedGalleriesByProductVariant(this.aya.portalID, sod.ProductVariantID)
						where g.Format == 3
						select g).Take(1)
						select new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502108), new object[]
						{
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502152), ContentLocale.GetValue(gallery.AlternateText, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502182), gallery.DisplayOrder),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502210), gallery.Family),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502226), gallery.Format),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502242), gallery.Height),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502258), ContentLocale.GetValue(gallery.MediaType, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502280), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502300), gallery.Width)
						}) : from gallery in (from g in this.galleryController.GetCachedGalleriesByProduct(this.aya.portalID, sod.CachedProductVariant.ProductID)
						where g.Format == 3
						select g).Take(1)
						select new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502314), new object[]
						{
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502358), ContentLocale.GetValue(gallery.AlternateText, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502388), gallery.DisplayOrder),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502416), gallery.Family),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502432), gallery.Format),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502448), gallery.Height),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502464), ContentLocale.GetValue(gallery.MediaType, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502486), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502506), gallery.Width)
						}),
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501460), sod.CachedProductVariant.MSRP),
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501472), ContentLocale.GetValue(sod.CachedProductVariant.Name, this.aya.salesOrder.CultureCode)),
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501484), new object[]
						{
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501502), from gallery in this.galleryController.GetCachedGalleriesByProduct(this.aya.portalID, sod.CachedProductVariant.ProductID)
							select new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502520), new object[]
							{
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502538), ContentLocale.GetValue(gallery.AlternateText, this.aya.salesOrder.CultureCode)),
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502568), gallery.DisplayOrder),
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502596), gallery.Family),
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502612), gallery.Format),
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502628), gallery.Height),
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502644), ContentLocale.GetValue(gallery.MediaType, this.aya.salesOrder.CultureCode)),
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502666), this.galleryPath + ContentLocale.GetValue(gallery.MediaFile, this.aya.salesOrder.CultureCode)),
								new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(502686), gallery.Width)
							})),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501524), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Name, this.aya.salesOrder.CultureCode)),
							new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501536), ContentLocale.GetValue(sod.CachedProductVariant.CachedProduct.Summary, this.aya.salesOrder.CultureCode))
						}),
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501554), sod.CachedProductVariant.SKU),
						new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501564), ContentLocale.GetValue(sod.CachedProductVariant.Summary, this.aya.salesOrder.CultureCode))
					}),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501582), sod.Price),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501596), sod.Quantity),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501616), sod.DiscountAmount),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501648), sod.ProductVariantExtension),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501698), sod.DynamicFormResult),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501736), sod.SalesOrderDetailID),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501776), from sodc in sod.ChildSalesOrderDetails
					select this.ayb(sodc)),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501814), sod.ShippingStatus),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501846), sod.Status),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501862), sod.TotalAmount),
					new XElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.ODGIHOPHNEKGMPEDHJEHBNLGIBDEOHKDLCGM(501888), sod.TotalAmountWithTax)
				});
			}
		}
	}
}
