/*
 * Builds LINQ to XML elements that describe a sales order's line items, gallery media and
 * payments. Text is localized to the order's CultureCode, and money is formatted with the order's
 * currency culture, exchange rate and portal. The item builders reach the order, portal and
 * controller through paymentScope, so that object and its fields must be set before any builder
 * runs. Each builder creates a fresh element from the object passed in and changes no shared
 * state.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using DotNetNuke.Instrumentation;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Users;
using Fenrotor.Data.Dnn;
using System.Runtime.CompilerServices;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class CommunicationController
	{
        private sealed partial class OrderPurchasedItemScope
        {
            internal XElement CreateFirstGalleryElement(Gallery gallery)
            {
                // Alternate text, media type and media file are localized to the order's culture,
                // and the other values are written as they are. The media file is joined to
                // galleryPath by plain string concatenation with no separator added, so "/media/"
                // plus "a.jpg" gives "/media/a.jpg". galleryPath and paymentScope.salesOrder must
                // be non-null when this runs.
                return new XElement("gallery", new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, paymentScope.salesOrder.CultureCode)), new XElement("displayOrder", gallery.DisplayOrder), new XElement("family", gallery.Family), new XElement("format", gallery.Format), new XElement("height", gallery.Height), new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, paymentScope.salesOrder.CultureCode)), new XElement("mediaFile", galleryPath + ContentLocale.GetValue(gallery.MediaFile, paymentScope.salesOrder.CultureCode)), new XElement("width", gallery.Width));
            }

            internal XElement CreateSecondGalleryElement(Gallery gallery)
            {
                // Builds a gallery element with the same children, order and localization as
                // CreateFirstGalleryElement.
                return new XElement("gallery", new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, paymentScope.salesOrder.CultureCode)), new XElement("displayOrder", gallery.DisplayOrder), new XElement("family", gallery.Family), new XElement("format", gallery.Format), new XElement("height", gallery.Height), new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, paymentScope.salesOrder.CultureCode)), new XElement("mediaFile", galleryPath + ContentLocale.GetValue(gallery.MediaFile, paymentScope.salesOrder.CultureCode)), new XElement("width", gallery.Width));
            }

            internal XElement CreateThirdGalleryElement(Gallery gallery)
            {
                // Builds a gallery element with the same children, order and localization as
                // CreateFirstGalleryElement.
                return new XElement("gallery", new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, paymentScope.salesOrder.CultureCode)), new XElement("displayOrder", gallery.DisplayOrder), new XElement("family", gallery.Family), new XElement("format", gallery.Format), new XElement("height", gallery.Height), new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, paymentScope.salesOrder.CultureCode)), new XElement("mediaFile", galleryPath + ContentLocale.GetValue(gallery.MediaFile, paymentScope.salesOrder.CultureCode)), new XElement("width", gallery.Width));
            }

            internal XElement CreateFourthGalleryElement(Gallery gallery)
            {
                // Builds a gallery element with the same children, order and localization as
                // CreateFirstGalleryElement.
                return new XElement("gallery", new XElement("alternateText", ContentLocale.GetValue(gallery.AlternateText, paymentScope.salesOrder.CultureCode)), new XElement("displayOrder", gallery.DisplayOrder), new XElement("family", gallery.Family), new XElement("format", gallery.Format), new XElement("height", gallery.Height), new XElement("mediaType", ContentLocale.GetValue(gallery.MediaType, paymentScope.salesOrder.CultureCode)), new XElement("mediaFile", galleryPath + ContentLocale.GetValue(gallery.MediaFile, paymentScope.salesOrder.CultureCode)), new XElement("width", gallery.Width));
            }

            internal XElement CreateSalesOrderDetailElement(SalesOrderDetail csod)
            {
                // Writes each raw amount next to a formatted "F" copy. For AmountF and
                // totalAmountF, the display mode picks the FormatCurrency call. When it is
                // AmountIncludesTax, both the net and with-tax values are passed. Otherwise only
                // the net value is passed. priceF adds the controller's billing statement for the
                // recurring interval and type to the formatted price. The element name "AmountF"
                // starts with a capital letter, and XML names are case-sensitive, so templates
                // must match it exactly. CachedProductVariant and its CachedProduct are
                // dereferenced directly, so a null in either one throws a NullReferenceException.
                return new XElement("salesOrderDetail", new XElement("amount", csod.Amount), new XElement("amountWithTax", csod.AmountWithTax), new XElement("AmountF", (configuration.GeneralPriceDisplayMode != (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(paymentScope.salesOrder.CurrencyCultureCode, paymentScope.salesOrder.ExchangeRate, paymentScope.portalID, csod.Amount) : CurrencyController.Instance.FormatCurrency(paymentScope.salesOrder.CurrencyCultureCode, paymentScope.salesOrder.ExchangeRate, paymentScope.portalID, csod.Amount, csod.AmountWithTax)), new XElement("discountAmountF", CurrencyController.Instance.FormatCurrency(paymentScope.salesOrder.CurrencyCultureCode, paymentScope.salesOrder.ExchangeRate, paymentScope.portalID, csod.DiscountAmount)), new XElement("priceF", CurrencyController.Instance.FormatCurrency(paymentScope.salesOrder.CurrencyCultureCode, paymentScope.salesOrder.ExchangeRate, paymentScope.portalID, csod.Price) + paymentScope.controller.GetBillingStatement(csod.RecurringInterval, csod.RecurringIntervalType)), new XElement("totalAmountF", (configuration.GeneralPriceDisplayMode != (byte)Configuration.PriceDisplayMode.AmountIncludesTax) ? CurrencyController.Instance.FormatCurrency(paymentScope.salesOrder.CurrencyCultureCode, paymentScope.salesOrder.ExchangeRate, paymentScope.portalID, csod.TotalAmount) : CurrencyController.Instance.FormatCurrency(paymentScope.salesOrder.CurrencyCultureCode, paymentScope.salesOrder.ExchangeRate, paymentScope.portalID, csod.TotalAmount, csod.TotalAmountWithTax)), new XElement("sku", csod.SKU), new XElement("parentSalesOrderDetailId", csod.ParentSalesOrderDetailID), new XElement("productName", ContentLocale.GetValue(csod.ProductName, paymentScope.salesOrder.CultureCode)), new XElement("productVariantName", ContentLocale.GetValue(csod.ProductVariantName, paymentScope.salesOrder.CultureCode)), new XElement("cachedProductVariant", new XElement("basePrice", csod.CachedProductVariant.BasePrice), new XElement("inventoryUnitType", csod.CachedProductVariant.InventoryUnitType), new XElement("MSRP", csod.CachedProductVariant.MSRP), new XElement("name", ContentLocale.GetValue(csod.CachedProductVariant.Name, paymentScope.salesOrder.CultureCode)), new XElement("cachedProduct", new XElement("name", ContentLocale.GetValue(csod.CachedProductVariant.CachedProduct.Name, paymentScope.salesOrder.CultureCode)), new XElement("summary", ContentLocale.GetValue(csod.CachedProductVariant.CachedProduct.Summary, paymentScope.salesOrder.CultureCode))), new XElement("sku", csod.CachedProductVariant.SKU), new XElement("summary", ContentLocale.GetValue(csod.CachedProductVariant.Summary, paymentScope.salesOrder.CultureCode))), new XElement("price", csod.Price), new XElement("quantity", csod.Quantity), new XElement("discountAmount", csod.DiscountAmount), new XElement("productVariantExtension", csod.ProductVariantExtension), new XElement("dynamicFormResult", csod.DynamicFormResult), new XElement("salesOrderDetailId", csod.SalesOrderDetailID), new XElement("shippingStatus", csod.ShippingStatus), new XElement("status", csod.Status), new XElement("totalAmount", csod.TotalAmount), new XElement("totalAmountWithTax", csod.TotalAmountWithTax));
            }
        }

        /// <summary>
        /// Holds the portal, order and controller that the other scopes use. It also turns a single
        /// payment into XML, using the portal's time zone setting for the payment date.
        /// </summary>
        private sealed class OrderPurchasedPaymentScope
        {
            /// <summary>
            /// Passed to FormatCurrency and used to read the portal's "TimeZone" setting.
            /// </summary>
            public int portalID;
            /// <summary>
            /// Supplies the currency culture code and exchange rate for every formatted amount, and
            /// the CultureCode that the item scope uses for localized text.
            /// </summary>
            public SalesOrder salesOrder;
            /// <summary>
            /// Gives access to paymentMethodResourceFile, the resource source used to localize the payment method name.
            /// </summary>
            public CommunicationController controller;

            /// <summary>
            /// paymentMethodF uses the enum name of PaymentMethod as a resource key in the
            /// controller's payment method resource file. The raw paymentMethod value is written as
            /// well, so a template can use either one. The amount is formatted with this scope's
            /// order and portal, so portalID, salesOrder and controller must all be set before this
            /// is called.
            /// </summary>
            internal XElement CreateSalesPaymentElement(SalesPayment sp)
            {
                // The stored payment date is treated as UTC whatever its Kind, then shown in the
                // portal's "TimeZone" setting. If that setting is missing, the server's local
                // zone id is used instead. FindSystemTimeZoneById throws if the stored
                // id is unknown, which stops the whole element. "zzz" writes the zone offset, for
                // example "+01:00", after the literal text UTC. "HH" is the 24-hour clock.
                return new XElement("salesPayment", new XElement("amount", sp.Amount), new XElement("creditCardHint", sp.CreditCardHint), new XElement("amountF", CurrencyController.Instance.FormatCurrency(salesOrder.CurrencyCultureCode, salesOrder.ExchangeRate, portalID, sp.Amount)), new XElement("paymentGateway", sp.PaymentGateway), new XElement("paymentDate", TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sp.PaymentDate, DateTimeKind.Utc)), TimeZoneInfo.FindSystemTimeZoneById(DotNetNuke.Entities.Portals.PortalController.GetPortalSetting("TimeZone", portalID, TimeZoneInfo.Local.Id))).ToString("yyyy-MM-dd HH:mm:ss \"UTC\"zzz")), new XElement("paymentHint", sp.PaymentHint), new XElement("paymentGatewayResponseCode", sp.PaymentGatewayResponseCode), new XElement("paymentMethod", sp.PaymentMethod), new XElement("paymentMethodF", DotNetNuke.Services.Localization.Localization.GetString(sp.PaymentMethod.ToString(), controller.paymentMethodResourceFile)), new XElement("transactionType", sp.TransactionType), new XElement("voucherHint", sp.VoucherHint));
            }
        }

        private sealed partial class OrderPurchasedGalleryScope
        {
            /// <summary>
            /// Its GeneralPriceDisplayMode decides whether line amounts are formatted with tax
            /// included.
            /// </summary>
            public Configuration configuration;
            public GalleryController galleryController;
            /// <summary>
            /// Prefix joined to each localized media file name. It is used as it is, so it must
            /// already end with any separator it needs.
            /// </summary>
            public string galleryPath;
            /// <summary>
            /// Link to the shared order data: portal id, sales order and controller. The builders
            /// above dereference it without a null check.
            /// </summary>
            public OrderPurchasedPaymentScope paymentScope;
        }
    }
}
