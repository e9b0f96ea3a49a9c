/*
 * Builds the analytics.js e-commerce commands for one sales order as one script string. The
 * commands run in a fixed order: load the ecommerce plugin, add the transaction totals, add one
 * item per top-level order line, then send. Every string value is JavaScript-escaped, and every
 * amount is written with two decimals in the invariant culture, so the output does not depend on
 * the server culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;

using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The Google Analytics (analytics.js) e-commerce script of a placed order, for the
    /// confirmation page; it expects the page's ga tracker to be loaded.
    /// </summary>
    public static class GoogleAnalytics
    {
        public static string GetConfirmationTrackingScript(SalesOrder salesOrder, int portalID)
        {
            Configuration configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            // Falls back to the numeric SalesOrderID when the order has no number, so ID 1042
            // gives '1042'; the same id links every item to the transaction.
            string id = String.IsNullOrEmpty(salesOrder.SalesOrderNumber) ? salesOrder.SalesOrderID.ToString(CultureInfo.InvariantCulture) : salesOrder.SalesOrderNumber;

            StringBuilder script = new StringBuilder();
            script.Append("ga('require', 'ecommerce');");
            script.AppendFormat("ga('ecommerce:addTransaction', {{ 'id': '{0}', 'affiliation': '{1}', 'revenue': '{2}', 'shipping': '{3}', 'tax': '{4}', 'currency': '{5}' }});",
                Js(id), Js(configuration != null ? configuration.GeneralStoreName : null), Amount(salesOrder.TotalAmount), Amount(salesOrder.TotalShippingAmount),
                Amount(salesOrder.TotalTaxAmount), Js(CurrencyCode(salesOrder.CurrencyCultureCode)));

            // Only lines with no parent line that are not marked deleted become items, so child
            // lines are left out.
            foreach (SalesOrderDetail detail in salesOrder.SalesOrderDetails.Where(d => !d.ParentSalesOrderDetailID.HasValue && d.Status != Global.SalesOrderDetailStatus.Deleted))
            {
                script.AppendFormat("ga('ecommerce:addItem', {{ 'id': '{0}', 'name': '{1}', 'sku': '{2}', 'price': '{3}', 'quantity': '{4}' }});",
                    Js(id), Js(ContentLocale.GetValue(detail.ProductName, salesOrder.CultureCode)), Js(detail.SKU), Amount(detail.Price), detail.Quantity);
            }

            script.Append("ga('ecommerce:send');");
            return script.ToString();
        }

        private static string Amount(decimal amount)
        {
            // For example, 12.5 gives '12.50' and 1234.567 gives '1234.57'.
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string CurrencyCode(string cultureCode)
        {
            try
            {
                // A specific culture such as en-US yields USD. A neutral or unknown culture makes
                // GetCultureInfo or RegionInfo throw an ArgumentException
                // (CultureNotFoundException derives from it), which gives an empty currency.
                return String.IsNullOrEmpty(cultureCode) ? "" : new RegionInfo(CultureInfo.GetCultureInfo(cultureCode).Name).ISOCurrencySymbol;
            }
            catch (ArgumentException)
            {
                return "";
            }
        }

        private static string Js(string value)
        {
            // Escapes without adding quotes, because the format strings already wrap each value in
            // single quotes; null becomes an empty string.
            return HttpUtility.JavaScriptStringEncode(value ?? "");
        }
    }
}
