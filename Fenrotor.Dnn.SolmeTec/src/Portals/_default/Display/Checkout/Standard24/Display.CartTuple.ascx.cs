/*
 * Packs a sales order into a tuple for the checkout display: the seller name, the order ID, the
 * product name of each order line, and a label and key for each available shipping method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Both sequences are lazy LINQ queries, so they read the order, the configuration and the
        /// currency formatting only when enumerated, and again on every enumeration.
        /// </summary>
        private Tuple<string, int, IEnumerable<Tuple<string>>, IEnumerable<Tuple<string, string>>> prepareCart(SalesOrder so)
        {
            // The seller name is empty when SellerID has no value. Each shipping label is "name:
            // price", using the price with tax only in PriceInclTax mode. Each key joins the order
            // and method IDs, so order 42 and method 7 give "42_7".
            return new Tuple<string, int, IEnumerable<Tuple<string>>, IEnumerable<Tuple<string, string>>>(
					so.SellerID.HasValue ? so.Seller.Name.GetValue() : string.Empty,
                    so.SalesOrderID,
                    from sod in so.SalesOrderDetails
                    select new Tuple<string>(
                        sod.ProductName.GetValue()),
                    from sm in so.AvailableShippingMethods
                    select new Tuple<string, string>(
                        string.Concat(
                            ContentLocale.GetValue(sm.Name),
                            ": ",
                            Configuration.GeneralPriceDisplayMode == GeneralPriceDisplayMode.PriceInclTax
                                ? CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value, sm.EstimatedRateWithTax.Value)
                                : CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value)),
                        string.Concat(
                            so.SalesOrderID,
                            "_",
                            sm.ShippingMethodID)));
        }
    }
}
