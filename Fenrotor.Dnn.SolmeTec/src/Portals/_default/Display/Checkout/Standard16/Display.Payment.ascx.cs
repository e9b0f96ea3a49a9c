/*
 * Builds and saves the payment step of the checkout page for a sales order. UpdateDisplay filters
 * the payment method radio list by configuration and per-order availability, picks a valid
 * selection and shows the matching detail panel. SavePayment turns that selection into a pending
 * SalesPayment and writes the list to the cart session. UpdateSalesOrder and
 * UpdateSalesOrderMethods copy the address form onto the order, reset its charges, persist it and
 * fill the shipping method list. The voucher and coupon handlers remove an entry and then re-run
 * these steps, all sharing the salesOrder, salesPayments, user and salesOrderController state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security;
using System.Data;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Web.UI.WebControls;
using Globalization = System.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Each payment method item is handled in two stages: turned off in configuration means the
        /// item is removed from the list, otherwise it stays but is enabled only if the controller
        /// reports it available for this order, payments, user, host address and portal. After that
        /// the method picks a valid selection and shows the panels for the selected method.
        /// </summary>
        private void UpdateDisplay()
        {
            // The voucher entry panel follows the same two-stage rule, but as a visibility switch
            // rather than a list item.
            VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);

            // Items are looked up by their string value, and a missing item is skipped, so the
            // markup may leave out any method without error.
            var listItem = PaymentMethodRadioButtonList.Items.FindByValue(7.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsNoneActive)
                {
                    // Removing the item means it cannot be chosen on this request; an item that is
                    // active but unavailable only becomes disabled.
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(13.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSim, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(1.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCashActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(2.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCheckActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(3.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCreditCardActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(14.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIgsHosted, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(11.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMollieActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(4.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMoneyOrderActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(8.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPayFastActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.OfflinePayFast, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(6.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPayPalActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(15.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPaystation3PartyActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Paystation3Party, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(12.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(9.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsTowahActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.OfflineTowah, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(5.ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsWireTransferActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                }
            }

            // Both detail panels start hidden, so they stay hidden when no method can be chosen.
            CreditCardPanel.Visible = false;
            MolliePanel.Visible = false;

            // The test counts enabled items only, so a list that still holds disabled items counts
            // as empty here.
            if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(i => i.Enabled).Any())
            {

                // SelectedItem is only read when SelectedIndex is not -1, thanks to the
                // short-circuit, so the null case never reaches .Enabled.
                if ((PaymentMethodRadioButtonList.SelectedIndex == -1) || (!PaymentMethodRadioButtonList.SelectedItem.Enabled))
                {
                    // Falls back to the first enabled item in list order; for example, if the
                    // selected item was just disabled, the earliest remaining enabled item becomes
                    // the selection.
                    PaymentMethodRadioButtonList.SelectedValue = PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(i => i.Enabled).First().Value;
                }

                // The selected value is parsed as an integer and compared with the enum, so each
                // item value must be the integer of its PaymentMethodType or int.Parse will throw.
                CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.CreditCard;

                MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.Mollie;

                // The list is cleared before it is refilled, so repeated calls do not stack
                // duplicate years.
                ExpirationYearDropDownList.Items.Clear();

                // Fills ten years starting at the current UTC year: if that year is Y, the choices
                // run from Y to Y+9, with text and value the same.
                for (int i = 0; i < 10; i++)
                {
                    var year = DateTime.UtcNow.Year + i;
                    ExpirationYearDropDownList.Items.Add(new ListItem(year.ToString(), year.ToString()));
                }
            }
            else if (SalesOrderMethodsRadioButtonList.SelectedValue == 808496.ToObfuscatedString())
            {
                // Reached only when no method is enabled and the order method list holds one fixed
                // value; the warning is added to the message placeholder and ordering is blocked.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                PlaceOrderLinkButton.Enabled = false;
            }
        }

        /// <summary>
        /// Builds one pending payment from the current selection and replaces any earlier pending
        /// one in salesPayments, then stores the list in the cart session. When the order method is
        /// anything other than the fixed value checked here, every payment is dropped instead.
        /// </summary>
        private void SavePayment()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == 808532.ToObfuscatedString())
            {
                // With no enabled method nothing is saved, and salesPayments and the session are
                // left unchanged.
                if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(i => i.Enabled == true).Any())
                {
                    var payment = new SalesPayment();

                    payment.SalesPaymentGUID = Guid.NewGuid();
                    payment.PaymentDate = DateTime.UtcNow;
                    payment.CreateDate = DateTime.UtcNow;
                    payment.UpdateDate = DateTime.UtcNow;
                    payment.Origin = (int)SalesPaymentOrigins.Buyer;
                    // The pending payment is created with a zero amount and a fresh GUID and UTC
                    // timestamps.
                    payment.Amount = 0.00M;
                    // Name and address come from salesOrder as it stands at the time of the call,
                    // not from the form.
                    payment.FirstName = salesOrder.BillingFirstName;
                    payment.LastName = salesOrder.BillingLastName;
                    payment.Company = salesOrder.BillingCompany;
                    payment.Street = salesOrder.BillingStreet;
                    payment.City = salesOrder.BillingCity;
                    payment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                    payment.PostalCode = salesOrder.BillingPostalCode;
                    payment.CountryCode = salesOrder.BillingCountryCode;
                    payment.Phone = salesOrder.BillingPhone;
                    payment.Email = salesOrder.BillingEmail;
                    payment.UserHostAddress = this.Request.UserHostAddress;
                    payment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    // The gateway is looked up from the method number, cast back to the enum, for
                    // this portal.
                    payment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), payment.PaymentMethod), this.PortalId);

                    if (payment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        // A fixed substring is stripped from the typed number before it is
                        // validated and stored.
                        var creditCardNumber = CreditCardNumberTextBox.Text.Replace(808568.ToObfuscatedString(), "");

                        // A number that fails the processor check throws, so no payment is added
                        // and the session is not updated.
                        if (!Processor.ValidateCreditCardNumber(creditCardNumber))
                            throw new ArgumentException(808574.ToObfuscatedString());

                        // Number, CVV, expiry month and year are each encrypted with the
                        // configured key before they are stored on the payment.
                        payment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // The hint keeps the last four characters; for example "4111111111111111"
                        // (16 digits) has its first 12 removed, giving "1111", while a number of
                        // four digits or fewer gives an empty hint.
                        payment.CreditCardHint = creditCardNumber.Length > 4 ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "";
                        payment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                        payment.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        payment.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (payment.PaymentMethod == (int)PaymentMethodType.Mollie)
                    {
                        // For Mollie only the chosen institution value is kept; other methods
                        // store no extra details.
                        payment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                    }

                    // Saved payments carry a database ID, so ID 0 marks the pending one; only the
                    // first such entry is replaced, and vouchers or saved payments stay in the
                    // list.
                    var salesPayment = salesPayments.Where(p => p.SalesPaymentID == 0).FirstOrDefault();

                    if (salesPayment != null)
                    {
                        salesPayments.Remove(salesPayment);
                    }

                    // The new payment goes at the end of the list, after any voucher payments.
                    salesPayments.Add(payment);

                    // The session copy is what later requests read, so the list change only
                    // persists because of this call.
                    CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);
                }
            }
            else
            {
                // Clearing removes all entries, vouchers included, before the empty list is
                // stored.
                salesPayments.Clear();

                CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);
            }
        }

        /// <summary>
        /// Copies the address form onto salesOrder, resets its status and all charges, and persists
        /// it. Totals, taxes and order-level discounts are therefore zero after this call until
        /// something else recalculates them.
        /// </summary>
        private void UpdateSalesOrder()
        {
            // When user is null the existing UserID on the order is left as it is.
            if (user != null)
            {
                salesOrder.UserID = user.UserID;
            }

            salesOrder.PortalID = this.PortalId;
            salesOrder.Status = (int)SalesOrderStatus.Undefined;
            salesOrder.AdminNotes = "";
            salesOrder.UserHostAddress = this.Request.UserHostAddress;

            /* Update addresses */
            salesOrder.BillingFirstName = BillingFirstNameTextBox.Text;
            salesOrder.BillingLastName = BillingLastNameTextBox.Text;
            salesOrder.BillingCompany = BillingCompanyTextBox.Text;
            salesOrder.BillingStreet = BillingStreetTextBox.Text;
            salesOrder.BillingCity = BillingCityTextBox.Text;
            // An empty selection is stored as null rather than an empty string; the shipping
            // subdivision below follows the same rule.
            salesOrder.BillingSubdivisionCode = BillingSubdivisionDropDownList.SelectedValue == "" ? null : BillingSubdivisionDropDownList.SelectedValue;
            // Postal codes and the business tax number are trimmed and upper-cased, so " ab1 2cd "
            // becomes "AB1 2CD".
            salesOrder.BillingPostalCode = BillingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrder.BillingCountryCode = BillingCountryDropDownList.SelectedValue;
            salesOrder.BillingPhone = BillingPhoneTextBox.Text;
            salesOrder.BillingEmail = BillingEmailTextBox.Text;
            salesOrder.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim().ToUpper();

            salesOrder.ShippingFirstName = ShippingFirstNameTextBox.Text;
            salesOrder.ShippingLastName = ShippingLastNameTextBox.Text;
            salesOrder.ShippingCompany = ShippingCompanyTextBox.Text;
            salesOrder.ShippingStreet = ShippingStreetTextBox.Text;
            salesOrder.ShippingCity = ShippingCityTextBox.Text;
            salesOrder.ShippingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == "" ? null : ShippingSubdivisionDropDownList.SelectedValue;
            salesOrder.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrder.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            salesOrder.ShippingPhone = ShippingPhoneTextBox.Text;
            salesOrder.ShippingEmail = ShippingEmailTextBox.Text;

            // The culture code comes from the current thread, and the exchange rate falls back to
            // 1.00 when no cached currency exists for that culture and portal.
            salesOrder.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            Currency currency = new CurrencyController().GetCachedCurrency(salesOrder.CultureCode, PortalId);
            salesOrder.ExchangeRate = currency == null ? 1.00M : currency.ExchangeRate;

            // Any preferred saved payment is cleared, so it has to be chosen again after each
            // update.
            salesOrder.PreferredUserPaymentID = null;

            salesOrder.HandlingAmount = 0.0M;
            salesOrder.ShippingAmount = 0.0M;
            salesOrder.TaxAmount1 = 0.00M;
            salesOrder.TaxAmount2 = 0.00M;
            salesOrder.TaxAmount3 = 0.00M;
            salesOrder.TaxAmount4 = 0.00M;
            salesOrder.TaxAmount5 = 0.00M;

            /* Clear order-level discounts */
            salesOrder.ShippingDiscountAmount = 0.00M;
            salesOrder.HandlingDiscountAmount = 0.00M;
            salesOrder.TaxDiscountAmount = 0.00M;

            /* Update sales order */
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Saves the order first, so shipping availability and rates use the addresses just
        /// entered, then rebuilds the shipping method list.
        /// </summary>
        private void UpdateSalesOrderMethods()
        {
            UpdateSalesOrder();

            // The list is cleared before the early return, so an order that does not need shipping
            // ends up with an empty list rather than old entries.
            ShippingMethodDropDownList.Items.Clear();

            if (!salesOrder.RequireShipping)
                return;

            var shippingMethodController = new ShippingMethodController();
            var taxClassController = new TaxClassController();
            // Availability depends on the order, user, host address and portal.
            var shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

            // Apply shipping methods. Only shipping methods with rates are shown.
            shippingMethodController.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), UserInfo, Request.UserHostAddress, PortalId);

            foreach (var item in shippingMethods)
            {
                // A method without an estimated rate is left out, which is what limits the list to
                // methods that have rates.
                if (item.EstimatedRate == null)
                    continue;

                // Tax is estimated only in the mode that shows both prices, which is also the only
                // case that reads EstimatedRateWithTax below.
                if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModes.Both)
                {
                    taxClassController.EstimateShippingTax(item, salesOrder, this.PortalId, this.UserInfo);
                }

                // The label is the localized name, a fixed separator and the formatted rate, or
                // the rate with and without tax in the both-prices mode; the item value is the
                // shipping method ID.
                ShippingMethodDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(item.Name) + 808632.ToObfuscatedString() + ((Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModes.Both) ? CurrencyController.Instance.FormatCurrency(this.PortalId, item.EstimatedRate.Value, item.EstimatedRateWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, item.EstimatedRate.Value)), item.ShippingMethodID.ToString()));
            }
        }

        /// <summary>
        /// Rebuilds the voucher list from the voucher payments in salesPayments, one row per
        /// voucher, and binds it to VoucherDataList.
        /// </summary>
        private void UpdateVoucher()
        {
            var voucherController = new VoucherController();

            // The table has two columns, one for the decrypted code and one for the formatted
            // amount.
            DataTable voucherTable = new DataTable();

            voucherTable.Columns.Add(808638.ToObfuscatedString());
            voucherTable.Columns.Add(808650.ToObfuscatedString());

            foreach (var voucher in salesPayments.Where(i => i.PaymentMethod == (int)PaymentMethodType.Voucher))
            {
                var row = voucherTable.NewRow();

                // The stored voucher code is encrypted; it is decrypted with the configured key
                // only for display.
                row[808666.ToObfuscatedString()] = Fenrotor.Security.Cryptography.StringCrypt.Decrypt(voucher.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

                // The voucher record is found by its encrypted code, and its promotion is
                // calculated before the amount is read.
                var v = voucherController.GetVoucherByEncryptedCode(voucher.VoucherCode);

                voucherController.CalculateVoucherPromotion(v, this.PortalId, this.user, Request.UserHostAddress);

                // The calculated promotion amount is shown when it has a value; otherwise the
                // voucher's base amount is used.
                row[808678.ToObfuscatedString()] = CurrencyController.Instance.FormatCurrency(this.PortalId, (v.PromotionAmount.HasValue ? v.PromotionAmount.Value : v.Amount));

                voucherTable.Rows.Add(row);
            }

            VoucherDataList.DataSource = voucherTable;
            VoucherDataList.DataBind();
        }

        /// <summary>
        /// The button's CommandArgument holds the coupon code to remove; the coupon display is
        /// refreshed before the order is saved.
        /// </summary>
        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
        {
            // Delete coupon code from sales order.
            salesOrder.DeleteCouponCode(((LinkButton)sender).CommandArgument);

            UpdateCoupon();

            // Update sales order.
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Removes the voucher whose stored code matches the button's CommandArgument, then re-runs
        /// the payment steps so the page and session agree with the shorter list.
        /// </summary>
        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            // Payments without a voucher code are skipped, so only a voucher entry can match.
            SalesPayment salesPayment = salesPayments.Where(p => p.VoucherCode != null && p.VoucherCode == ((LinkButton)sender).CommandArgument).FirstOrDefault();
            {

                // When nothing matches, nothing changes and none of the update steps run.
                if (salesPayment != null)
                {
                    // Remove voucher code from sales payments.
                    salesPayments.Remove(salesPayment);

                    // The voucher list is rebuilt from salesPayments right after the removal, so
                    // the deleted row disappears.
                    UpdateVoucher();

                    // Set sales payments.
                    CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);

                    // The summary is refreshed once with the voucher gone and refreshed again
                    // after SavePayment has changed salesPayments.
                    UpdateSummary();

                    // Availability is recomputed here because it takes salesPayments, so methods
                    // may become enabled or disabled once the voucher is gone.
                    UpdateDisplay();

                    // SavePayment must follow UpdateDisplay so it reads the selection that
                    // UpdateDisplay may have just moved to another enabled method.
                    SavePayment();

                    UpdateSummary();

                    // SilverSalesOrder is the last step, after the payments and summary are up to
                    // date.
                    SilverSalesOrder();
                }
            }
        }
    }
}
