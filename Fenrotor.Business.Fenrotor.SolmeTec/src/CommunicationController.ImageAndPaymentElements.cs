/*
 * Turns an order into XML for outgoing messages. It builds one element per gallery image, one per
 * order line and one per payment, and looks up every element name in the string table by number.
 * Text fields are localized to the order's culture code. Money is formatted using the order's
 * currency culture, its exchange rate and the portal. SalesPaymentScope holds the portal, order
 * and controller that these builders share, and SalesOrderGalleryScope points to that same
 * instance through paymentScope. Every builder dereferences this shared state directly, so it must
 * be filled in before any builder is called.
 */
using System;
using System.IO.Compression;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Web.Hosting;
using System.Xml.Linq;
using System.Xml.Xsl;

using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;

using Fenrotor.Data.Linq;



namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        private sealed partial class ImageLineScope
        {
            /// <summary>
            /// Builds one gallery image element with eight children. Alternate text and media type
            /// are localized to state.salesOrder.CultureCode, while display order, family, format,
            /// height and width are written as stored. The media location is galleryPath followed
            /// by the localized media file value. A null gallery, or a state with no sales order,
            /// throws NullReferenceException.
            /// </summary>
            internal XElement CreateFirstGalleryElement(Gallery gallery)
            {
                // The media location is joined by plain string concatenation, so any separator
                // between path and file name must already be present in one of the two values; a
                // null on either side contributes an empty string rather than throwing.
                return new XElement(HiddenStrings.StringTable.GetString(527504), new object[]
                {
                    new XElement(HiddenStrings.StringTable.GetString(527522), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(527552), gallery.DisplayOrder),
                    new XElement(HiddenStrings.StringTable.GetString(527580), gallery.Family),
                    new XElement(HiddenStrings.StringTable.GetString(527596), gallery.Format),
                    new XElement(HiddenStrings.StringTable.GetString(527612), gallery.Height),
                    new XElement(HiddenStrings.StringTable.GetString(527628), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(527650), galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(527670), gallery.Width)
                });
            }

            /// <summary>
            /// Emits the same eight children from the same gallery fields as
            /// CreateFirstGalleryElement, and only the looked-up element names differ. A field
            /// added to or changed in one of the four gallery builders is not picked up by the
            /// others.
            /// </summary>
            internal XElement CreateSecondGalleryElement(Gallery gallery)
            {
                return new XElement(HiddenStrings.StringTable.GetString(527684), new object[]
                {
                    new XElement(HiddenStrings.StringTable.GetString(527728), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(527758), gallery.DisplayOrder),
                    new XElement(HiddenStrings.StringTable.GetString(527786), gallery.Family),
                    new XElement(HiddenStrings.StringTable.GetString(527802), gallery.Format),
                    new XElement(HiddenStrings.StringTable.GetString(527818), gallery.Height),
                    new XElement(HiddenStrings.StringTable.GetString(527834), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(527856), galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(527876), gallery.Width)
                });
            }

            /// <summary>
            /// Third variant of the gallery element with identical field mapping and localization;
            /// it differs from the others only in the string table numbers used for the element
            /// names.
            /// </summary>
            internal XElement CreateThirdGalleryElement(Gallery gallery)
            {
                return new XElement(HiddenStrings.StringTable.GetString(527890), new object[]
                {
                    new XElement(HiddenStrings.StringTable.GetString(527934), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(527964), gallery.DisplayOrder),
                    new XElement(HiddenStrings.StringTable.GetString(527992), gallery.Family),
                    new XElement(HiddenStrings.StringTable.GetString(528008), gallery.Format),
                    new XElement(HiddenStrings.StringTable.GetString(528024), gallery.Height),
                    new XElement(HiddenStrings.StringTable.GetString(528040), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(528062), galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(528082), gallery.Width)
                });
            }

            /// <summary>
            /// Fourth variant of the gallery element. Like the others, it reads the culture from
            /// state.salesOrder on every call, so changing the order between calls changes the
            /// language of the output.
            /// </summary>
            internal XElement CreateFourthGalleryElement(Gallery gallery)
            {
                return new XElement(HiddenStrings.StringTable.GetString(528096), new object[]
                {
                    new XElement(HiddenStrings.StringTable.GetString(528114), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(528144), gallery.DisplayOrder),
                    new XElement(HiddenStrings.StringTable.GetString(528172), gallery.Family),
                    new XElement(HiddenStrings.StringTable.GetString(528188), gallery.Format),
                    new XElement(HiddenStrings.StringTable.GetString(528204), gallery.Height),
                    new XElement(HiddenStrings.StringTable.GetString(528220), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(528242), galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(528262), gallery.Width)
                });
            }

            /// <summary>
            /// Builds one order line element. It writes raw amounts, price, quantity, discount,
            /// identifiers, extension and form result values, and also formatted currency strings
            /// for display. A nested variant element carries base price, unit type, MSRP, SKU and
            /// localized name and summary, and it holds a nested product element with the localized
            /// product name and summary. csod.CachedProductVariant and its CachedProduct are
            /// dereferenced without checks, so a line loaded without them throws.
            /// </summary>
            internal XElement CreateSalesOrderDetailElement(SalesOrderDetail csod)
            {
                // For the line amount and the total, the formatting overload is picked by the
                // price display mode. When configuration.GeneralPriceDisplayMode equals
                // AmountIncludesTax, both the net and the with-tax value are passed, for example
                // Amount and AmountWithTax. Otherwise only the net value is passed. The discount
                // is always formatted from DiscountAmount alone. The formatted price has
                // state.controller.GetRecurringDescription appended for the line's interval and
                // interval type.
                return new XElement(HiddenStrings.StringTable.GetString(528276), new object[]
                {
                    new XElement(HiddenStrings.StringTable.GetString(528312), csod.Amount),
                    new XElement(HiddenStrings.StringTable.GetString(528328), csod.AmountWithTax),
                    new XElement(HiddenStrings.StringTable.GetString(528358), (configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, csod.Amount, csod.AmountWithTax) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, csod.Amount)),
                    new XElement(HiddenStrings.StringTable.GetString(528392), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, csod.DiscountAmount)),
                    new XElement(HiddenStrings.StringTable.GetString(528442), CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, csod.Price) + state.controller.GetRecurringDescription(csod.RecurringInterval, csod.RecurringIntervalType)),
                    new XElement(HiddenStrings.StringTable.GetString(528474), (configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, csod.TotalAmount, csod.TotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(state.salesOrder.CurrencyCultureCode, state.salesOrder.ExchangeRate, state.portalID, csod.TotalAmount)),
                    new XElement(HiddenStrings.StringTable.GetString(528518), csod.SKU),
                    new XElement(HiddenStrings.StringTable.GetString(528528), csod.ParentSalesOrderDetailID),
                    new XElement(HiddenStrings.StringTable.GetString(528580), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(csod.ProductName, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(528606), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(csod.ProductVariantName, state.salesOrder.CultureCode)),
                    new XElement(HiddenStrings.StringTable.GetString(528646), new object[]
                    {
                        new XElement(HiddenStrings.StringTable.GetString(528678), csod.CachedProductVariant.BasePrice),
                        new XElement(HiddenStrings.StringTable.GetString(528700), csod.CachedProductVariant.InventoryUnitType),
                        new XElement(HiddenStrings.StringTable.GetString(528738), csod.CachedProductVariant.MSRP),
                        new XElement(HiddenStrings.StringTable.GetString(528750), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(csod.CachedProductVariant.Name, state.salesOrder.CultureCode)),
                        new XElement(HiddenStrings.StringTable.GetString(528762), new object[]
                        {
                            new XElement(HiddenStrings.StringTable.GetString(528780), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(csod.CachedProductVariant.CachedProduct.Name, state.salesOrder.CultureCode)),
                            new XElement(HiddenStrings.StringTable.GetString(528792), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(csod.CachedProductVariant.CachedProduct.Summary, state.salesOrder.CultureCode))
                        }),
                        new XElement(HiddenStrings.StringTable.GetString(528810), csod.CachedProductVariant.SKU),
                        new XElement(HiddenStrings.StringTable.GetString(528820), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(csod.CachedProductVariant.Summary, state.salesOrder.CultureCode))
                    }),
                    new XElement(HiddenStrings.StringTable.GetString(528838), csod.Price),
                    new XElement(HiddenStrings.StringTable.GetString(528852), csod.Quantity),
                    new XElement(HiddenStrings.StringTable.GetString(528872), csod.DiscountAmount),
                    new XElement(HiddenStrings.StringTable.GetString(528904), csod.ProductVariantExtension),
                    new XElement(HiddenStrings.StringTable.GetString(528954), csod.DynamicFormResult),
                    new XElement(HiddenStrings.StringTable.GetString(528992), csod.SalesOrderDetailID),
                    new XElement(HiddenStrings.StringTable.GetString(529032), csod.TotalAmount),
                    new XElement(HiddenStrings.StringTable.GetString(529058), csod.TotalAmountWithTax)
                });
            }
        }

        /// <summary>
        /// Holds the per-message state shared by the payment builder and, through paymentScope, by the order
        /// line and image builders: the portal whose currency and time zone settings apply and the
        /// order being described.
        /// </summary>
        private sealed class SalesPaymentScope
        {
            /// <summary>
            /// Portal id passed to every currency formatting call and used to read the portal's
            /// time zone setting for payment dates.
            /// </summary>
            public int portalID;

            /// <summary>
            /// Order whose culture code drives localization and whose currency culture code and
            /// exchange rate drive every formatted amount. It is read without a null check by all
            /// builders that use this scope.
            /// </summary>
            public SalesOrder salesOrder;

            /// <summary>
            /// Controller whose GetRecurringDescription supplies the interval text appended to a
            /// line's formatted price.
            /// </summary>
            public CommunicationController controller;

            /// <summary>
            /// All three fields start at their defaults: zero portal id, no order and no
            /// controller. Callers must assign them before building any element.
            /// </summary>
            public SalesPaymentScope()
            {
                eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.PDCHGAPEKIEMBJHIMEILNJOAINHCBLOFGCII();
            }

            /// <summary>
            /// Builds one payment element. Amount, card hint, gateway, payment hint, gateway
            /// response code, method, transaction type and voucher hint are written as stored. The
            /// amount is also formatted in the order's currency. The method's string form is used
            /// as the resource key for a localized method name, so renaming an enum member changes
            /// which key is looked up.
            /// </summary>
            internal XElement CreateSalesPaymentElement(SalesPayment sp)
            {
                // PaymentDate is treated as UTC whatever its stored Kind, then shifted into the
                // portal's time zone setting, falling back to the server's local zone
                // id when the portal has none. If the setting holds an id unknown to the
                // machine, FindSystemTimeZoneById throws and no element is produced.
                return new XElement(HiddenStrings.StringTable.GetString(529098), new object[]
                {
                    new XElement(HiddenStrings.StringTable.GetString(529126), sp.Amount),
                    new XElement(HiddenStrings.StringTable.GetString(529142), sp.CreditCardHint),
                    new XElement(HiddenStrings.StringTable.GetString(529174), CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, sp.Amount)),
                    new XElement(HiddenStrings.StringTable.GetString(529208), sp.PaymentGateway),
                    new XElement(HiddenStrings.StringTable.GetString(529240), TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sp.PaymentDate, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(529266), portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(529286))),
                    new XElement(HiddenStrings.StringTable.GetString(529292), sp.PaymentHint),
                    new XElement(HiddenStrings.StringTable.GetString(529318), sp.PaymentGatewayResponseCode),
                    new XElement(HiddenStrings.StringTable.GetString(529346), sp.PaymentMethod),
                    new XElement(HiddenStrings.StringTable.GetString(529376), Localization.GetString(sp.PaymentMethod.ToString(), HiddenStrings.StringTable.GetString(529414))),
                    new XElement(HiddenStrings.StringTable.GetString(529598), sp.TransactionType),
                    new XElement(HiddenStrings.StringTable.GetString(529632), sp.VoucherHint)
                });
            }
        }

        private sealed partial class SalesOrderGalleryScope
        {
            /// <summary>
            /// Configuration object held for the gallery and order line building of one message;
            /// the tax-inclusive display choice made for line amounts is read from a value of this
            /// type.
            /// </summary>
            public Configuration configuration;

            public GalleryController galleryController;

            /// <summary>
            /// Prefix for gallery media locations, joined by plain concatenation to each localized
            /// media file name.
            /// </summary>
            public string galleryPath;

            /// <summary>
            /// Points to the shared portal, order and controller state. Since SalesPaymentScope is
            /// a class, this is a reference, and later changes to its fields are seen here as well.
            /// </summary>
            public SalesPaymentScope paymentScope;

            /// <summary>
            /// Fields start unset, so configuration, galleryPath and paymentScope must be assigned
            /// before this scope is used to build elements.
            /// </summary>
            public SalesOrderGalleryScope()
            {
                eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.PDCHGAPEKIEMBJHIMEILNJOAINHCBLOFGCII();
            }
        }
    }
}
