using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout
{
    /// <summary>
    /// What the checkout templates (Display/Checkout/StandardN) do alike.
    /// </summary>
    internal static class CheckoutTemplate
    {
        /// <summary>
        /// Fills the list again with bind, keeping the entry chosen (when none is, the fallback
        /// one) where it is still offered.
        /// </summary>
        public static void RebindKeepingSelection(ListControl list, Action bind, string fallback = null)
        {
            string selected = list.SelectedValue;
            if (selected == "" && fallback != null)
                selected = fallback;
            bind();
            if (list.Items.FindByValue(selected) != null)
                list.SelectedValue = selected;
        }

        /// <summary>
        /// The order's billing address for the review step: name, company, street, postal code and
        /// city, subdivision, country, email and phone, one a line (HTML), empty ones left out.
        /// </summary>
        public static string BillingAddressHtml(SalesOrder salesOrder)
        {
            return FormatAddress(salesOrder.BillingFirstName + " " + salesOrder.BillingLastName, salesOrder.BillingCompany, salesOrder.BillingStreet, salesOrder.BillingPostalCode + " " + salesOrder.BillingCity, salesOrder.BillingSubdivisionCode, salesOrder.BillingCountryCode, salesOrder.BillingEmail, salesOrder.BillingPhone);
        }

        /// <summary>
        /// The order's shipping address, laid out as BillingAddressHtml.
        /// </summary>
        public static string ShippingAddressHtml(SalesOrder salesOrder)
        {
            return FormatAddress(salesOrder.ShippingFirstName + " " + salesOrder.ShippingLastName, salesOrder.ShippingCompany, salesOrder.ShippingStreet, salesOrder.ShippingPostalCode + " " + salesOrder.ShippingCity, salesOrder.ShippingSubdivisionCode, salesOrder.ShippingCountryCode, salesOrder.ShippingEmail, salesOrder.ShippingPhone);
        }

        private static string FormatAddress(params string[] lines)
        {
            return string.Join("<br />", lines.Where(line => !string.IsNullOrWhiteSpace(line)).Select(line => HttpUtility.HtmlEncode(line.Trim())));
        }
    }
}
