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
                // below, such as c.CreateChildXml for the child lines, so they read the same values as the
                // outer code.
                CommunicationController.LineHolder c = new CommunicationController.LineHolder();
                c.scope = this;
                c.sod = sod;
                // Booking dates are taken as UTC whatever Kind they were loaded with, then shown
                // in the portal's time zone from a portal setting, or the server's local
                // zone id if the setting is absent. FindSystemTimeZoneById throws when the
                // stored id is not a zone known to the machine, so a bad setting fails the whole
                // line, not just the date. Example: a stored 14:00 with a zone two hours ahead of
                // UTC is written as 16:00 in the shown format string. A missing date gives null
                // content, which LINQ to XML writes as an empty element, so the element is always
                // present. The zone setting is read again for the stop date, so both dates always
                // use the same zone only if the setting does not change between the two reads.
                return new XElement((XName)HiddenStrings.StringTable.GetString(518636), new object[33]
                {
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518672), (object) c.sod.Amount),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518688), (object) c.sod.AmountWithTax),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518718), (object) (c.sod.BookingStartDate.HasValue ? TimeZoneInfo.ConvertTime((DateTimeOffset) DateTime.SpecifyKind(c.sod.BookingStartDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(518754), this.state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(518774)) : (string) null)),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518780), (object) (c.sod.BookingStopDate.HasValue ? TimeZoneInfo.ConvertTime((DateTimeOffset) DateTime.SpecifyKind(c.sod.BookingStopDate.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(PortalController.GetPortalSetting(HiddenStrings.StringTable.GetString(518814), this.state.portalID, TimeZoneInfo.Local.Id))).ToString(HiddenStrings.StringTable.GetString(518834)) : (string) null)),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518840), (object) c.sod.CombinedAmount),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518872), (object) c.sod.CombinedAmountWithTax),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518918), (object) c.sod.CombinedPrice),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518948), (object) c.sod.CombinedTotalAmount),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(518990), (object) c.sod.CombinedTotalAmountWithTax),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519046), (object) (this.cfg.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.Amount), new Decimal?(c.sod.AmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.Amount)))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519080), (object) (this.cfg.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.CombinedAmount), new Decimal?(c.sod.CombinedAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.CombinedAmount)))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519130), (object) CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.CombinedDiscountAmount))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519196), (object) (CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.CombinedPrice)) + this.state.controller.GetRecurringDescription(c.sod.RecurringInterval, c.sod.RecurringIntervalType))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519244), (object) (this.cfg.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.CombinedTotalAmount), new Decimal?(c.sod.CombinedTotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.CombinedTotalAmount)))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519304), (object) CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.DiscountAmount))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519354), (object) (CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.Price)) + this.state.controller.GetRecurringDescription(c.sod.RecurringInterval, c.sod.RecurringIntervalType))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519386), (object) (this.cfg.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.TotalAmount), new Decimal?(c.sod.TotalAmountWithTax)) : CurrencyController.Instance.FormatCurrency(this.state.salesOrder.CurrencyCultureCode, this.state.salesOrder.ExchangeRate, this.state.portalID, new Decimal?(c.sod.TotalAmount)))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519430), (object) c.sod.SKU),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519440), (object) c.sod.ParentSalesOrderDetailID),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519492), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(c.sod.ProductName, this.state.salesOrder.CultureCode)),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519518), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(c.sod.ProductVariantName, this.state.salesOrder.CultureCode)),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519558), new object[9]
            {
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519590), (object) c.sod.CachedProductVariant.BasePrice),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519612), (object) this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, c.sod.ProductVariantID).Select<Gallery, XElement>((Func<Gallery, XElement>) (gallery => new XElement((XName) HiddenStrings.StringTable.GetString(520140), new object[8]
              {
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520158), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520188), (object) gallery.DisplayOrder),
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520216), (object) gallery.Family),
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520232), (object) gallery.Format),
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520248), (object) gallery.Height),
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520264), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520286), (object) (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(520306), (object) gallery.Width)
              })))),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519634), (object) c.sod.CachedProductVariant.InventoryUnitType),
      this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, c.sod.ProductVariantID).Count > 0 ? (object) Enumerable.Select<Gallery, XElement>(Enumerable.Take<Gallery>(Enumerable.Where<Gallery>((IEnumerable<Gallery>) this.galleryController.GetCachedGalleriesByProductVariant(this.state.portalID, c.sod.ProductVariantID), (Func<Gallery, bool>) (g => g.Format == 3)), 1), (Func<Gallery, XElement>) (gallery => new XElement((XName) HiddenStrings.StringTable.GetString(520320), new object[8]
      {
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520364), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520394), (object) gallery.DisplayOrder),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520422), (object) gallery.Family),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520438), (object) gallery.Format),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520454), (object) gallery.Height),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520470), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520492), (object) (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520512), (object) gallery.Width)
      }))) : (object) Enumerable.Select<Gallery, XElement>(Enumerable.Take<Gallery>(Enumerable.Where<Gallery>((IEnumerable<Gallery>) this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, c.sod.CachedProductVariant.ProductID), (Func<Gallery, bool>) (g => g.Format == 3)), 1), (Func<Gallery, XElement>) (gallery => new XElement((XName) HiddenStrings.StringTable.GetString(520526), new object[8]
      {
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520570), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520600), (object) gallery.DisplayOrder),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520628), (object) gallery.Family),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520644), (object) gallery.Format),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520660), (object) gallery.Height),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520676), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520698), (object) (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520718), (object) gallery.Width)
      }))),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519672), (object) c.sod.CachedProductVariant.MSRP),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519684), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(c.sod.CachedProductVariant.Name, this.state.salesOrder.CultureCode)),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519696), new object[3]
              {
                (object) new XElement((XName) HiddenStrings.StringTable.GetString(519714), (object) this.galleryController.GetCachedGalleriesByProduct(this.state.portalID, c.sod.CachedProductVariant.ProductID).Select(new Func<Gallery, XElement>((Gallery gallery) => {
                    // Every product gallery is listed here in the controller's order, with no
                    // format filter, unlike the single image element above.
                    return new XElement((XName)HiddenStrings.StringTable.GetString(520732), new object[8]
                    {
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520750), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText, this.state.salesOrder.CultureCode)),
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520780), (object) gallery.DisplayOrder),
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520808), (object) gallery.Family),
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520824), (object) gallery.Format),
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520840), (object) gallery.Height),
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520856), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaType, this.state.salesOrder.CultureCode)),
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520878), (object) (this.galleryPath + global::Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile, this.state.salesOrder.CultureCode))),
                        (object) new XElement((XName) HiddenStrings.StringTable.GetString(520898), (object) gallery.Width)
                    });
                }))),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519736), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(c.sod.CachedProductVariant.CachedProduct.Name, this.state.salesOrder.CultureCode)),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519748), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(c.sod.CachedProductVariant.CachedProduct.Summary, this.state.salesOrder.CultureCode))
              }),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519766), (object) c.sod.CachedProductVariant.SKU),
              (object) new XElement((XName) HiddenStrings.StringTable.GetString(519776), (object) global::Fenrotor.Data.Dnn.ContentLocale.GetValue(c.sod.CachedProductVariant.Summary, this.state.salesOrder.CultureCode))
            }),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519794), (object) c.sod.Price),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519808), (object) c.sod.Quantity),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519828), (object) c.sod.DiscountAmount),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519860), (object) c.sod.ProductVariantExtension),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519910), (object) c.sod.DynamicFormResult),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519948), (object) c.sod.SalesOrderDetailID),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(519988), (object) Enumerable.Select<SalesOrderDetail, XElement>((IEnumerable<SalesOrderDetail>) c.sod.ChildSalesOrderDetails, new Func<SalesOrderDetail, XElement>(c.CreateChildXml))),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(520026), (object) c.sod.ShippingStatus),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(520058), (object) c.sod.Status),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(520074), (object) c.sod.TotalAmount),
            (object) new XElement((XName) HiddenStrings.StringTable.GetString(520100), (object) c.sod.TotalAmountWithTax)
                });
            }
        }
    }
}
