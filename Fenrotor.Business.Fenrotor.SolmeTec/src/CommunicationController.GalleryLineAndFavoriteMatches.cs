/*
 * Turns gallery records and sales order lines into XML elements, and matches saved favorites
 * against a product variant. Text values go through ContentLocale for the sales order's
 * CultureCode. Money values are formatted by CurrencyController using the order's currency
 * culture, exchange rate and portal. The gallery and order-line builders read shared scope state:
 * state, galleryPath and configuration. The two small scope classes each hold one product variant,
 * and their MatchesProduct method serves as a Favorite predicate.
 */
using System;
using System.Data.Linq;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using Fenrotor;
using Fenrotor.Data;
using Fenrotor.Data.Dnn;
namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class CommunicationController
	{
		private sealed partial class GalleryLineScope
		{
			/// <summary>
			/// Builds one gallery element with eight children in this order: alternate text,
			/// display order, family, format, height, media type, media path and width. Only
			/// alternate text, media type and media file are localized; the numeric and descriptive
			/// fields are written as raw values.
			/// </summary>
			internal XElement CreateFirstGalleryElement(Gallery gallery)
			{
				// The media path child joins galleryPath and the localized file name with plain
				// concatenation and no separator. For example, "/img/" plus "a.png" gives
				// "/img/a.png", but "/img" plus "a.png" gives "/imga.png".
				return new XElement(HiddenStrings.StringTable.GetString(534868), new object[]
				{
					new XElement(HiddenStrings.StringTable.GetString(534886), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(534916), gallery.DisplayOrder),
					new XElement(HiddenStrings.StringTable.GetString(534944), gallery.Family),
					new XElement(HiddenStrings.StringTable.GetString(534960), gallery.Format),
					new XElement(HiddenStrings.StringTable.GetString(534976), gallery.Height),
					new XElement(HiddenStrings.StringTable.GetString(534992), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535014), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535034), gallery.Width)
				});
			}

			/// <summary>
			/// Same fields and localization as CreateFirstGalleryElement, under a different set of element names. Keep
			/// the child lists of CreateFirstGalleryElement to CreateFourthGalleryElement in step when you add or reorder fields.
			/// </summary>
			internal XElement CreateSecondGalleryElement(Gallery gallery)
			{
				return new XElement(HiddenStrings.StringTable.GetString(535048), new object[]
				{
					new XElement(HiddenStrings.StringTable.GetString(535092), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535122), gallery.DisplayOrder),
					new XElement(HiddenStrings.StringTable.GetString(535150), gallery.Family),
					new XElement(HiddenStrings.StringTable.GetString(535166), gallery.Format),
					new XElement(HiddenStrings.StringTable.GetString(535182), gallery.Height),
					new XElement(HiddenStrings.StringTable.GetString(535198), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535220), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535240), gallery.Width)
				});
			}

			/// <summary>
			/// Same as CreateFirstGalleryElement and CreateSecondGalleryElement, with its own element names. The field order must follow the
			/// other gallery builders.
			/// </summary>
			internal XElement CreateThirdGalleryElement(Gallery gallery)
			{
				return new XElement(HiddenStrings.StringTable.GetString(535254), new object[]
				{
					new XElement(HiddenStrings.StringTable.GetString(535298), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535328), gallery.DisplayOrder),
					new XElement(HiddenStrings.StringTable.GetString(535356), gallery.Family),
					new XElement(HiddenStrings.StringTable.GetString(535372), gallery.Format),
					new XElement(HiddenStrings.StringTable.GetString(535388), gallery.Height),
					new XElement(HiddenStrings.StringTable.GetString(535404), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535426), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535446), gallery.Width)
				});
			}

			/// <summary>
			/// This is the fourth builder with the same eight children. Only the element names,
			/// which come from the string table, differ from the other three.
			/// </summary>
			internal XElement CreateFourthGalleryElement(Gallery gallery)
			{
				// DisplayOrder, Height and Width are passed as raw values, so XElement writes
				// their default string form rather than a formatted one.
				return new XElement(HiddenStrings.StringTable.GetString(535460), new object[]
				{
					new XElement(HiddenStrings.StringTable.GetString(535478), ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535508), gallery.DisplayOrder),
					new XElement(HiddenStrings.StringTable.GetString(535536), gallery.Family),
					new XElement(HiddenStrings.StringTable.GetString(535552), gallery.Format),
					new XElement(HiddenStrings.StringTable.GetString(535568), gallery.Height),
					new XElement(HiddenStrings.StringTable.GetString(535584), ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535606), galleryPath + ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535626), gallery.Width)
				});
			}

			/// <summary>
			/// Builds the element for one order line. It carries raw amounts and formatted display
			/// strings side by side, localized product and variant names, and a nested element
			/// describing the cached variant and its product.
			/// </summary>
			internal XElement CreateSalesOrderDetailElement(SalesOrderDetail csod)
			{
				// The two display amounts, amount and total, depend on
				// configuration.GeneralPriceDisplayMode. When that is AmountIncludesTax,
				// FormatCurrency gets both the net and the with-tax value; otherwise it gets only
				// the net value. Discount and price are always formatted from one value, and the
				// price string gets the recurring description for the interval appended. The
				// nested block reads csod.CachedProductVariant and its CachedProduct, so both must
				// be loaded before the call or it throws NullReferenceException.
				return new XElement(HiddenStrings.StringTable.GetString(535640), new object[]
				{
					new XElement(HiddenStrings.StringTable.GetString(535676), csod.Amount),
					new XElement(HiddenStrings.StringTable.GetString(535692), csod.AmountWithTax),
					new XElement(HiddenStrings.StringTable.GetString(535722), configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, new decimal?(csod.Amount), new decimal?(csod.AmountWithTax)) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, new decimal?(csod.Amount))),
					new XElement(HiddenStrings.StringTable.GetString(535756), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, new decimal?(csod.DiscountAmount))),
					new XElement(HiddenStrings.StringTable.GetString(535806), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, new decimal?(csod.Price)) + state.controller.GetRecurringDescription(csod.RecurringInterval, csod.RecurringIntervalType)),
					new XElement(HiddenStrings.StringTable.GetString(535838), configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, new decimal?(csod.TotalAmount), new decimal?(csod.TotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, new decimal?(csod.TotalAmount))),
					new XElement(HiddenStrings.StringTable.GetString(535882), csod.SKU),
					new XElement(HiddenStrings.StringTable.GetString(535892), csod.ParentSalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(535944), ContentLocale.GetValue(csod.ProductName, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(535970), ContentLocale.GetValue(csod.ProductVariantName, state.salesOrder.CultureCode)),
					new XElement(HiddenStrings.StringTable.GetString(536010), new object[]
					{
						new XElement(HiddenStrings.StringTable.GetString(536042), csod.CachedProductVariant.BasePrice),
						new XElement(HiddenStrings.StringTable.GetString(536064), csod.CachedProductVariant.InventoryUnitType),
						new XElement(HiddenStrings.StringTable.GetString(536102), csod.CachedProductVariant.MSRP),
						new XElement(HiddenStrings.StringTable.GetString(536114), ContentLocale.GetValue(csod.CachedProductVariant.Name, state.salesOrder.CultureCode)),
						new XElement(HiddenStrings.StringTable.GetString(536126), new object[]
						{
							new XElement(HiddenStrings.StringTable.GetString(536144), ContentLocale.GetValue(csod.CachedProductVariant.CachedProduct.Name, state.salesOrder.CultureCode)),
							new XElement(HiddenStrings.StringTable.GetString(536156), ContentLocale.GetValue(csod.CachedProductVariant.CachedProduct.Summary, state.salesOrder.CultureCode))
						}),
						new XElement(HiddenStrings.StringTable.GetString(536174), csod.CachedProductVariant.SKU),
						new XElement(HiddenStrings.StringTable.GetString(536184), ContentLocale.GetValue(csod.CachedProductVariant.Summary, state.salesOrder.CultureCode))
					}),
					new XElement(HiddenStrings.StringTable.GetString(536202), csod.Price),
					new XElement(HiddenStrings.StringTable.GetString(536216), csod.Quantity),
					new XElement(HiddenStrings.StringTable.GetString(536236), csod.DiscountAmount),
					new XElement(HiddenStrings.StringTable.GetString(536268), csod.ProductVariantExtension),
					new XElement(HiddenStrings.StringTable.GetString(536318), csod.DynamicFormResult),
					new XElement(HiddenStrings.StringTable.GetString(536356), csod.SalesOrderDetailID),
					new XElement(HiddenStrings.StringTable.GetString(536396), csod.ShippingStatus),
					new XElement(HiddenStrings.StringTable.GetString(536428), csod.Status),
					new XElement(HiddenStrings.StringTable.GetString(536444), csod.TotalAmount),
					new XElement(HiddenStrings.StringTable.GetString(536470), csod.TotalAmountWithTax)
				});
			}
		}

		/// <summary>
		/// Holds the captured variant for a favorites lookup. The predicate field can cache the predicate so it is
		/// built once per instance.
		/// </summary>
		private sealed class FavoriteMatchScope
		{
			/// <summary>
			/// This is the variant whose ProductID favorites are compared against. It must be set
			/// before MatchesProduct runs, because the method dereferences it.
			/// </summary>
			public ProductVariant productVariant;

			/// <summary>
			/// The constructor does not set this field, so it stays null until a caller assigns it.
			/// </summary>
			public Func<Favorite, bool> predicate;

			public FavoriteMatchScope()
			{
				eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.PDCHGAPEKIEMBJHIMEILNJOAINHCBLOFGCII();
			}

			/// <summary>
			/// Compares only ProductID, not the variant itself, so a favorite saved for any variant
			/// of the same product counts as a match. The signature fits Func&lt;Favorite,
			/// bool&gt;, so it can be used as a filter over a set of favorites.
			/// </summary>
			internal bool MatchesProduct(Favorite f)
			{
				// For example, with a variant of product 42, a favorite with ProductID 42 returns
				// true and one with ProductID 7 returns false. A null favorite throws.
				return f.ProductID == productVariant.ProductID;
			}
		}

		/// <summary>
		/// Same shape as FavoriteMatchScope, with its own captured variant and cached predicate.
		/// </summary>
		private sealed class SecondFavoriteMatchScope
		{
			/// <summary>
			/// This variant supplies the ProductID for MatchesProduct and must be assigned before
			/// that method is called.
			/// </summary>
			public ProductVariant productVariant;

			/// <summary>
			/// The constructor leaves this field null until a caller assigns it.
			/// </summary>
			public Func<Favorite, bool> predicate;

			public SecondFavoriteMatchScope()
			{
				eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.PDCHGAPEKIEMBJHIMEILNJOAINHCBLOFGCII();
			}

			/// <summary>
			/// Same rule as FavoriteMatchScope.MatchesProduct: a favorite matches on ProductID, so every variant of a saved
			/// product counts. productVariant must be set first.
			/// </summary>
			internal bool MatchesProduct(Favorite f)
			{
				// For example, with a variant of product 15, favorites whose ProductID is 15
				// return true, whichever variant they were saved from.
				return f.ProductID == productVariant.ProductID;
			}
		}
	}
}
