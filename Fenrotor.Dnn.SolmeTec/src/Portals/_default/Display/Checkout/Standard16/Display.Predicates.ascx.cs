/*
 * Small per-item helpers for the checkout display, each taking one payment, country, subdivision
 * or list item so it can serve as a predicate, selector or action. Countries are filtered against
 * the configured allowed list, renamed from the portal's Country list, and added to the billing or
 * shipping drop-downs; subdivisions are added the same way. Payments are split by whether they are
 * gift cards, and their amounts are read directly.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region GetValidationMessage

        private static string GetValidationMessage(Fenrotor.Business.Fenrotor.SolmeTec.ValidationResult c)
        {
            return c.GetMessage();
        }

        #endregion GetValidationMessage

        #region GetPaymentAmount

        /// <summary>
        /// Returns the stored amount unchanged, with no rounding or currency conversion;
        /// GetSalesPaymentAmount below does the same.
        /// </summary>
        private static decimal GetPaymentAmount(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c)
        {
            return c.Amount;
        }

        #endregion GetPaymentAmount

        #region GetSalesPaymentAmount

        private static decimal GetSalesPaymentAmount(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c)
        {
            return c.Amount;
        }

        #endregion GetSalesPaymentAmount

        #region IsCountryAllowed

        private bool IsCountryAllowed(Fenrotor.Globalization.Country c)
        {
            // A country is allowed only when its two-letter ISO code is found in the configured
            // GeneralCountryAllowed collection, so any country whose code is absent is excluded.
            return Configuration.GeneralCountryAllowed.Contains(c.IsoAlpha2Code);
        }

        #endregion IsCountryAllowed

        #region LocalizeCountryName

        /// <summary>
        /// Changes the passed country object in place, so GetCountryName and the Add methods show
        /// the localized name only if this runs first on the same object.
        /// </summary>
        private void LocalizeCountryName(Fenrotor.Globalization.Country c)
        {
            ListEntryInfo regionListEntry = this.listController.GetListEntryInfo(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country, c.IsoAlpha2Code);
            // When the Country list has no entry for this code, the country keeps the name it
            // already had.
            if (regionListEntry != null)
            {
                c.Name = regionListEntry.Text;
            }
        }

        #endregion LocalizeCountryName

        #region GetCountryName

        private static string GetCountryName(Fenrotor.Globalization.Country c)
        {
            return c.Name;
        }

        #endregion GetCountryName

        #region AddBillingCountryItem

        private void AddBillingCountryItem(Fenrotor.Globalization.Country c)
        {
            // The item's display text is the country name and its value is the two-letter ISO
            // code, so the posted selection gives the code rather than the name.
            this.BillingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code));
        }

        #endregion AddBillingCountryItem

        #region AddShippingCountryItem

        private void AddShippingCountryItem(Fenrotor.Globalization.Country c)
        {
            this.ShippingCountryDropDownList.Items.Add(
                new ListItem(c.Name, c.IsoAlpha2Code));
        }

        #endregion AddShippingCountryItem

        #region GetBillingSubdivisionName

        private static string GetBillingSubdivisionName(Fenrotor.Globalization.Subdivision c)
        {
            return c.Name;
        }

        #endregion GetBillingSubdivisionName

        #region AddBillingSubdivisionItem

        private void AddBillingSubdivisionItem(Fenrotor.Globalization.Subdivision c)
        {
            // Subdivisions use their ISO code as the item value, as countries do, so the selected
            // value is a code that can be matched on postback.
            this.BillingSubdivisionDropDownList.Items.Add(new ListItem(c.Name, c.IsoCode));
        }

        #endregion AddBillingSubdivisionItem

        #region GetShippingSubdivisionName

        private static string GetShippingSubdivisionName(Fenrotor.Globalization.Subdivision c)
        {
            return c.Name;
        }

        #endregion GetShippingSubdivisionName

        #region AddShippingSubdivisionItem

        private void AddShippingSubdivisionItem(Fenrotor.Globalization.Subdivision c)
        {
            this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(c.Name, c.IsoCode));
        }

        #endregion AddShippingSubdivisionItem

        #region IsListItemEnabled

        /// <summary>
        /// ASP.NET list controls do not render items whose Enabled is false, so this keeps only the
        /// visible options.
        /// </summary>
        private static bool IsListItemEnabled(ListItem c)
        {
            return c.Enabled;
        }

        #endregion IsListItemEnabled

        #region IsItemEnabled

        private static bool IsItemEnabled(ListItem c)
        {
            return c.Enabled;
        }

        #endregion IsItemEnabled

        #region IsOptionEnabled

        private static bool IsOptionEnabled(ListItem c)
        {
            return c.Enabled;
        }

        #endregion IsOptionEnabled

        #region IsNotGiftCardPayment

        private static bool IsNotGiftCardPayment(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c)
        {
            // The exact opposite of IsGiftCardPayment below, so every payment matches exactly one
            // of the two.
            return c.PaymentMethod != Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.GiftCard;
        }

        #endregion IsNotGiftCardPayment

        #region IsGiftCardPayment

        private static bool IsGiftCardPayment(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c)
        {
            return c.PaymentMethod == Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.GiftCard;
        }

        #endregion IsGiftCardPayment
    }
}
