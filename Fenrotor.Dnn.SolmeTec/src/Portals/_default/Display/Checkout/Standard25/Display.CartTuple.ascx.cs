/*
 * Flattens a sales order into a tuple of plain strings and an ID for a JSON parameter set: the
 * seller's name, the order ID, its product names and its shipping choices with formatted rates.
 */
using DotNetNuke.Common.Lists;
using DotNetNuke.UI.Skins;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using ListItem = System.Web.UI.WebControls.ListItem;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Names are localized through ContentLocale.GetValue. The seller name is an empty string
        /// when SellerID has no value, so Seller is read only when an ID is set.
        /// </summary>
        private Tuple<string, int, IEnumerable<Tuple<string>>, IEnumerable<Tuple<string, string>>> ConvertSalesOrderToJsonParamset(SalesOrder so)
        {
            // The Select projections are lazy, so entries are built from the order only when
            // enumerated. EstimatedRate must have a value, and so must EstimatedRateWithTax in
            // display mode 2, or .Value throws. Each shipping value is "orderID/methodID": order
            // 1042 with method 7 gives "1042/7".
            return new Tuple<string, int, IEnumerable<Tuple<string>>, IEnumerable<Tuple<string, string>>>(
                so.SellerID.HasValue ? Fenrotor.Data.Dnn.ContentLocale.GetValue(so.Seller.Name) : "",
                so.SalesOrderID,
                so.SalesOrderDetails.Select(sod => new Tuple<string>(
                    Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.ProductName)
                )),
                so.AvailableShippingMethods.Select(sm => new Tuple<string, string>(
                    Fenrotor.Data.Dnn.ContentLocale.GetValue(sm.Name) + " - " + (Configuration.GeneralPriceDisplayMode == 2 ? // price with and without tax
                        CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value, sm.EstimatedRateWithTax.Value) : // format price without and with tax
                        CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value)), // only format price without tax
                    so.SalesOrderID + "/" + sm.ShippingMethodID
                ))
            );
        }
    }
}
