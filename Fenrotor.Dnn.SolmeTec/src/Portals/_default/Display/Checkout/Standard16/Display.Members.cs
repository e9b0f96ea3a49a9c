/*
 * Supplies the smaller members of the Standard16 checkout: views, addresses, shipping, totals,
 * coupons and payments. Most of them only forward to one member of the class, so several names
 * lead to the same action; for example, five names call GenerateSalesOrderTable and three call
 * UpdateDisplay. The members with their own logic copy billing fields to shipping, write the
 * shipping fields into salesOrder, fill the country and subdivision lists, select the first
 * enabled payment method and fill the card expiry lists. A forwarding member needs whatever call
 * order its target needs.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
    public partial class Display
    {
        // Steps of the checkout: the billing and shipping view, then the place-order view.

        private void ActivateBillingView()
        {
            ShowBillingAndShippingPanel();
        }

        private void DisplayOrderReview()
        {
            ShowPlaceOrderPanel();
        }

        /// <summary>
        /// Binds the checkout first and then shows the place-order view, so the review step has
        /// data; page load uses it after a cancelled or pending payment return.
        /// </summary>
        private void AuthorizeAsTaskList()
        {
            BindCheckout();
            ShowPlaceOrderPanel();
        }

        /// <summary>
        /// First view of the page; on a valid pending-payment return the order is finished with the
        /// gateway's answer instead.
        /// </summary>
        private void BindPaymentMethod(bool paymentReturned = false)
        {
            // When the payment has returned, ProcessPost(true) finishes the order and the normal
            // first view is skipped.
            if (paymentReturned)
            {
                ProcessPost(true);
                return;
            }
            BindCheckout();
            ShowBillingAndShippingPanel();
        }

        private void ViewCart()
        {
            RedirectToCartTab();
        }

        // Addresses.

        private void CopyBillingToShipping()
        {
            // Copies each billing field into its shipping counterpart, so the saved shipping
            // address matches the billing one.
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;
            // The country is set first; the subdivision items are then copied as new ListItem
            // objects, so the two lists never share item instances.
            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
            ShippingSubdivisionDropDownList.Items.Clear();
            foreach (ListItem item in BillingSubdivisionDropDownList.Items)
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(item.Text, item.Value));
            // The selection is set after the items are copied, so the billing value is present in
            // the shipping list.
            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;
            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }

        private void CopyBillingAddressToShippingAddress()
        {
            CopyBillingToShipping();
        }

        private void UpdateShippingAddress()
        {
            // Copies only while "same as billing" is checked; otherwise the user's shipping
            // entries stay as they are.
            if (SameAsBillingCheckBox.Checked)
                CopyBillingToShipping();
        }

        private void SaveShippingAddress()
        {
            salesOrder.ShippingFirstName = ShippingFirstNameTextBox.Text;
            salesOrder.ShippingLastName = ShippingLastNameTextBox.Text;
            salesOrder.ShippingCompany = ShippingCompanyTextBox.Text;
            salesOrder.ShippingStreet = ShippingStreetTextBox.Text;
            salesOrder.ShippingCity = ShippingCityTextBox.Text;
            // The empty value of the "not applicable" item is stored as null, not as an empty
            // string.
            salesOrder.ShippingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == "" ? null : ShippingSubdivisionDropDownList.SelectedValue;
            // The postal code is trimmed and upper-cased, so " k1a 0b1 " is saved as "K1A 0B1".
            salesOrder.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrder.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            salesOrder.ShippingPhone = ShippingPhoneTextBox.Text;
            salesOrder.ShippingEmail = ShippingEmailTextBox.Text;
        }

        private void UpdateSalesOrderFromInput()
        {
            UpdateSalesOrder();
        }

        /// <summary>
        /// Fills the country lists (once) and the billing subdivisions of the selected country.
        /// </summary>
        private void GetBillingCountriesAndSubdivisions()
        {
            // The country lists are filled only while the billing list is empty. Both lists are
            // filled in the same loop, so they hold the same allowed countries in the same order,
            // sorted by DefaultName and with localized names.
            if (BillingCountryDropDownList.Items.Count == 0)
            {
                foreach (Country country in Country.GetActiveCountries().Where(IsCountryAllowed).OrderBy(c => c.DefaultName))
                {
                    LocalizeCountryName(country);
                    AddBillingCountryItem(country);
                    AddShippingCountryItem(country);
                }
            }
            // The billing subdivisions are rebuilt on every call for the selected billing country,
            // starting with the empty-valued "not applicable" item when a subdivision is optional.
            BillingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
                BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).ForEach(AddBillingSubdivisionItem);
        }

        // Shipping methods: the order takes the entered addresses and the list its rated methods.

        private void BindShippingMethods()
        {
            UpdateSalesOrderMethods();
        }

        private void GetShippingMethods()
        {
            UpdateSalesOrderMethods();
        }

        private void RecalculateShipping()
        {
            UpdateSalesOrderMethods();
        }

        private void BindShippingSummary()
        {
            // The method ID is taken only when the order needs shipping and a method is selected;
            // the item value is parsed as an integer.
            if (salesOrder.RequireShipping && ShippingMethodDropDownList.SelectedValue != "")
                salesOrder.ShippingMethodID = int.Parse(ShippingMethodDropDownList.SelectedValue);
        }

        // Order totals and lines.

        private void BindOrder()
        {
            GenerateSalesOrderTable();
        }

        private void BindCartSummary()
        {
            GenerateSalesOrderTable();
        }

        private void SilverSalesOrder()
        {
            GenerateSalesOrderTable();
        }

        private void BindCart()
        {
            GeneratePurchaseOrder();
        }

        private void BindTotal()
        {
            GeneratePurchaseOrder();
        }

        private void DisplayProducts()
        {
            GeneratePurchaseOrder();
        }

        private void DisplaySalesOrderSummary()
        {
            GenerateSalesOrderTable();
        }

        private void UpdateSummary()
        {
            GenerateSalesOrderTable();
            GeneratePurchaseOrder();
        }

        private void BindCurrencyRadioButtonList()
        {
            ValidateSalesOrder();
        }

        private void DisplayLicense()
        {
            ValidateSalesOrder();
        }

        // Coupons, vouchers and payments.

        private void BindCoupons()
        {
            BindCouponDataList();
        }

        private void UpdateCoupon()
        {
            BindCouponDataList();
        }

        private void BindVoucherDataList()
        {
            UpdateVoucher();
        }

        private void FreePaymentMethodRadioButton()
        {
            UpdateDisplay();
        }

        private void BindSalesPayment()
        {
            UpdateDisplay();
        }

        private void GenerateSalesPayment()
        {
            SavePayment();
        }

        /// <summary>
        /// Selects the first payment method left enabled and shows its panel.
        /// </summary>
        private void BindPaymentMethods()
        {
            // Picks the first list item that IsListItemEnabled accepts; if there is none, the
            // selection and the panels stay unchanged.
            ListItem item = PaymentMethodRadioButtonList.Items.Cast<ListItem>().FirstOrDefault(IsListItemEnabled);
            if (item == null) return;
            PaymentMethodRadioButtonList.SelectedValue = item.Value;
            // The credit card panel shows only when the chosen value is the credit card enum value
            // written as text.
            CreditCardPanel.Visible = item.Value == ((int)PaymentMethodType.CreditCard).ToString();
            MolliePanel.Visible = item.Value == "11";
        }

        /// <summary>
        /// The card expiry lists (months, and this year and the next fourteen), filled once.
        /// </summary>
        private void BindCurrencyComboBoxes()
        {
            // A filled month list means both lists were already filled, because both are filled
            // together in this method.
            if (ExpirationMonthDropDownList.Items.Count > 0) return;
            // Months are added as two-digit text, "01" to "12".
            for (int month = 1; month <= 12; month++) ExpirationMonthDropDownList.Items.Add(month.ToString("00"));
            // The years are the current UTC year Y and the next fourteen, Y to Y+14, fifteen items
            // in all.
            for (int year = DateTime.UtcNow.Year; year < DateTime.UtcNow.Year + 15; year++) ExpirationYearDropDownList.Items.Add(year.ToString());
        }

        private void SendPaypalSubmitFunction()
        {
            UpdateDisplay();
        }
    }
}
