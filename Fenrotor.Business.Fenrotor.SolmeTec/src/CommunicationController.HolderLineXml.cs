/*
 * Builds the XML element for one sales order line with the same fields, nesting and gallery
 * branches as FormattedLineScope.CreateSalesOrderDetailXml. Every element name here is read from
 * HiddenStrings.StringTable.GetString by a numeric id, so the written names depend entirely on
 * that table. Context comes from this.state (portal id, sales order, controller),
 * this.configuration, this.galleryController and this.galleryPath. The line itself is carried in a
 * LineHolder, whose CreateChildXml builds each child element. The tree is assembled in one
 * expression, and its sequences are enumerated as each XElement is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        private sealed partial class HolderLineScope
        {
            /// <summary>
            /// Builds one XML element for a single order line, including its product and variant
            /// details and, recursively, its child lines. The portal, the sales order and the
            /// display mode are read from the surrounding instance, so they must be set before this
            /// is called.
            /// </summary>
            internal XElement CreateSalesOrderDetailXml(SalesOrderDetail sod)
            {
                // The state holder carries this instance and the line into the delegates created
                // below, such as holder.CreateChildXml for the child lines, so they read the same values as the
                // outer code.
                CommunicationController.LineHolder holder = new CommunicationController.LineHolder();
                // The holder must be filled before the return expression runs, because
                // holder.CreateChildXml is bound as the Select delegate for the child lines. That
                // delegate runs while the ChildSalesOrderDetails element is being constructed,
                // inside this same call. Setting scope lets the holder reach the same scope as the
                // parent line. C# rejects an array initializer whose item count differs from its
                // stated size, so adding or removing a field means updating the matching 33, 9, 3
                // or 8 below.
                holder.scope = this;
                // Every line field below is read through holder.sod, not the parameter, so the
                // holder's line must be set before the return. sod is not checked for null, so a
                // null line throws NullReferenceException at the first read of holder.sod.Amount.
                // The gallery lambdas capture this rather than the holder and read only gallery
                // data and the order's CultureCode. In the 3D-model conditional both branches are
                // cast to object, yet XElement still treats the value as a sequence at run time
                // and writes zero or one element, as in FormattedLineScope.
                holder.sod = sod;
                // Booking dates are taken as UTC whatever Kind they were loaded with, then shown
                // in the portal's time zone from a portal setting, or the server's local
                // zone id if the setting is absent. FindSystemTimeZoneById throws when the
                // stored id is not a zone known to the machine, so a bad setting fails the whole
                // line, not just the date. Example: a stored 14:00 with a zone two hours ahead of
                // UTC is written as 16:00 in the shown format string. A missing date gives null
                // content, which LINQ to XML writes as an empty element, so the element is always
                // present. The zone setting is read again for the stop date, so both dates always
                // use the same zone only if the setting does not change between the two reads.
                return new XElement(HiddenStrings.StringTable.GetString(518636), new object[33]
                {
            new XElement(HiddenStrings.StringTable.GetString(518672), holder.sod.Amount),
            new XElement(HiddenStrings.StringTable.GetString(518688), holder.sod.AmountWithTax),
            new XElement(HiddenStrings.StringTable.GetString(518718), (holder.sod.BookingStartDate.HasValue ? TimeZoneInfo.ConvertTime((DateTimeOffset) DateTime.SpecifyKind(holder.sod.BookingStartDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(518754), this.state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(518774)) : (string) null)),
            new XElement(HiddenStrings.StringTable.GetString(518780), (holder.sod.BookingStopDate.HasValue ? TimeZoneInfo.ConvertTime((DateTimeOffset) DateTime.SpecifyKind(holder.sod.BookingStopDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(518814), this.state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(518834)) : (string) null)),
            new XElement(HiddenStrings.StringTable.GetString(518840), holder.sod.CombinedAmount),
            new XElement(HiddenStrings.StringTable.GetString(518872), holder.sod.CombinedAmountWithTax),
            new XElement(HiddenStrings.StringTable.GetString(518918), holder.sod.CombinedPrice),
            new XElement(HiddenStrings.StringTable.GetString(518948), holder.sod.CombinedTotalAmount),
            new XElement(HiddenStrings.StringTable.GetString(518990), holder.sod.CombinedTotalAmountWithTax),
            new XElement(HiddenStrings.StringTable.GetString(519046), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.Amount), new Decimal?(holder.sod.AmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.Amount)))),
            new XElement(HiddenStrings.StringTable.GetString(519080), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.CombinedAmount), new Decimal?(holder.sod.CombinedAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.CombinedAmount)))),
            new XElement(HiddenStrings.StringTable.GetString(519130), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.CombinedDiscountAmount))),
            new XElement(HiddenStrings.StringTable.GetString(519196), (CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.CombinedPrice)) + this.state.controller.GetRecurringDescription(holder.sod.RecurringInterval, holder.sod.RecurringIntervalType))),
            new XElement(HiddenStrings.StringTable.GetString(519244), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.CombinedTotalAmount), new Decimal?(holder.sod.CombinedTotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.CombinedTotalAmount)))),
            new XElement(HiddenStrings.StringTable.GetString(519304), CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.DiscountAmount))),
            new XElement(HiddenStrings.StringTable.GetString(519354), (CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.Price)) + this.state.controller.GetRecurringDescription(holder.sod.RecurringInterval, holder.sod.RecurringIntervalType))),
            new XElement(HiddenStrings.StringTable.GetString(519386), (this.configuration.GeneralPriceDisplayMode == (byte)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.TotalAmount), new Decimal?(holder.sod.TotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(holder.sod.TotalAmount)))),
            new XElement(HiddenStrings.StringTable.GetString(519430), holder.sod.SKU),
            new XElement(HiddenStrings.StringTable.GetString(519440), holder.sod.ParentSalesOrderDetailID),
            new XElement(HiddenStrings.StringTable.GetString(519492), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(holder.sod.ProductName, this.state.salesOrder.CultureCode)),
            new XElement(HiddenStrings.StringTable.GetString(519518), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(holder.sod.ProductVariantName, this.state.salesOrder.CultureCode)),
            new XElement(HiddenStrings.StringTable.GetString(519558), new object[9]
            {
              new XElement(HiddenStrings.StringTable.GetString(519590), holder.sod.CachedProductVariant.BasePrice),
              new XElement(HiddenStrings.StringTable.GetString(519612), this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, holder.sod.ProductVariantID).Select<Gallery, XElement>((Func<Gallery, XElement>) (gallery => new XElement(HiddenStrings.StringTable.GetString(520140), new object[8]
              {
                new XElement(HiddenStrings.StringTable.GetString(520158), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                new XElement(HiddenStrings.StringTable.GetString(520188), gallery.DisplayOrder),
                new XElement(HiddenStrings.StringTable.GetString(520216), gallery.Family),
                new XElement(HiddenStrings.StringTable.GetString(520232), gallery.Format),
                new XElement(HiddenStrings.StringTable.GetString(520248), gallery.Height),
                new XElement(HiddenStrings.StringTable.GetString(520264), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                new XElement(HiddenStrings.StringTable.GetString(520286), (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
                new XElement(HiddenStrings.StringTable.GetString(520306), gallery.Width)
              })))),
              new XElement(HiddenStrings.StringTable.GetString(519634), holder.sod.CachedProductVariant.InventoryUnitType),
      this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, holder.sod.ProductVariantID).Count > 0 ? (object) Enumerable.Select<Gallery, XElement>(Enumerable.Take<Gallery>(Enumerable.Where<Gallery>((IEnumerable<Gallery>) this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, holder.sod.ProductVariantID), (Func<Gallery, bool>) (g => g.Format == 3)), 1), (Func<Gallery, XElement>) (gallery => new XElement(HiddenStrings.StringTable.GetString(520320), new object[8]
      {
        new XElement(HiddenStrings.StringTable.GetString(520364), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
        new XElement(HiddenStrings.StringTable.GetString(520394), gallery.DisplayOrder),
        new XElement(HiddenStrings.StringTable.GetString(520422), gallery.Family),
        new XElement(HiddenStrings.StringTable.GetString(520438), gallery.Format),
        new XElement(HiddenStrings.StringTable.GetString(520454), gallery.Height),
        new XElement(HiddenStrings.StringTable.GetString(520470), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
        new XElement(HiddenStrings.StringTable.GetString(520492), (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
        new XElement(HiddenStrings.StringTable.GetString(520512), gallery.Width)
      }))) : (object) Enumerable.Select<Gallery, XElement>(Enumerable.Take<Gallery>(Enumerable.Where<Gallery>((IEnumerable<Gallery>) this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, holder.sod.CachedProductVariant.ProductID), (Func<Gallery, bool>) (g => g.Format == 3)), 1), (Func<Gallery, XElement>) (gallery => new XElement(HiddenStrings.StringTable.GetString(520526), new object[8]
      {
        new XElement(HiddenStrings.StringTable.GetString(520570), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
        new XElement(HiddenStrings.StringTable.GetString(520600), gallery.DisplayOrder),
        new XElement(HiddenStrings.StringTable.GetString(520628), gallery.Family),
        new XElement(HiddenStrings.StringTable.GetString(520644), gallery.Format),
        new XElement(HiddenStrings.StringTable.GetString(520660), gallery.Height),
        new XElement(HiddenStrings.StringTable.GetString(520676), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
        new XElement(HiddenStrings.StringTable.GetString(520698), (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
        new XElement(HiddenStrings.StringTable.GetString(520718), gallery.Width)
      }))),
              new XElement(HiddenStrings.StringTable.GetString(519672), holder.sod.CachedProductVariant.MSRP),
              new XElement(HiddenStrings.StringTable.GetString(519684), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(holder.sod.CachedProductVariant.Name, this.state.salesOrder.CultureCode)),
              new XElement(HiddenStrings.StringTable.GetString(519696), new object[3]
              {
                new XElement(HiddenStrings.StringTable.GetString(519714), this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, holder.sod.CachedProductVariant.ProductID).Select(new Func<Gallery, XElement>((Gallery gallery) => {
                    // Every product gallery is listed here in the controller's order, with no
                    // format filter, unlike the single image element above.
                    return new XElement(HiddenStrings.StringTable.GetString(520732), new object[8]
                    {
                        new XElement(HiddenStrings.StringTable.GetString(520750), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                        new XElement(HiddenStrings.StringTable.GetString(520780), gallery.DisplayOrder),
                        new XElement(HiddenStrings.StringTable.GetString(520808), gallery.Family),
                        new XElement(HiddenStrings.StringTable.GetString(520824), gallery.Format),
                        new XElement(HiddenStrings.StringTable.GetString(520840), gallery.Height),
                        new XElement(HiddenStrings.StringTable.GetString(520856), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                        new XElement(HiddenStrings.StringTable.GetString(520878), (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
                        new XElement(HiddenStrings.StringTable.GetString(520898), gallery.Width)
                    });
                }))),
              new XElement(HiddenStrings.StringTable.GetString(519736), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(holder.sod.CachedProductVariant.CachedProduct.Name, this.state.salesOrder.CultureCode)),
              new XElement(HiddenStrings.StringTable.GetString(519748), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(holder.sod.CachedProductVariant.CachedProduct.Summary, this.state.salesOrder.CultureCode))
              }),
              new XElement(HiddenStrings.StringTable.GetString(519766), holder.sod.CachedProductVariant.SKU),
              new XElement(HiddenStrings.StringTable.GetString(519776), global::Fenrotor.Data.Dnn.ContentLocale.GetValue(holder.sod.CachedProductVariant.Summary, this.state.salesOrder.CultureCode))
            }),
            new XElement(HiddenStrings.StringTable.GetString(519794), holder.sod.Price),
            new XElement(HiddenStrings.StringTable.GetString(519808), holder.sod.Quantity),
            new XElement(HiddenStrings.StringTable.GetString(519828), holder.sod.DiscountAmount),
            new XElement(HiddenStrings.StringTable.GetString(519860), holder.sod.ProductVariantExtension),
            new XElement(HiddenStrings.StringTable.GetString(519910), holder.sod.DynamicFormResult),
            new XElement(HiddenStrings.StringTable.GetString(519948), holder.sod.SalesOrderDetailID),
            new XElement(HiddenStrings.StringTable.GetString(519988), Enumerable.Select<SalesOrderDetail, XElement>((IEnumerable<SalesOrderDetail>) holder.sod.ChildSalesOrderDetails, new Func<SalesOrderDetail, XElement>(holder.CreateChildXml))),
            new XElement(HiddenStrings.StringTable.GetString(520026), holder.sod.ShippingStatus),
            new XElement(HiddenStrings.StringTable.GetString(520058), holder.sod.Status),
            new XElement(HiddenStrings.StringTable.GetString(520074), holder.sod.TotalAmount),
            new XElement(HiddenStrings.StringTable.GetString(520100), holder.sod.TotalAmountWithTax)
                });
            }
        }
    }
}
