/*
 * Runs the payment step of this storefront checkout control. It decides which payment methods can
 * be chosen, turns the chosen method into a SalesPayment kept in the cart session, copies the form
 * into the sales order and saves it, and builds the shipping-method and voucher lists. The
 * salesOrder and salesPayments fields are shared by all these methods. Payments are saved with
 * CartController.SetSalesPaymentSession and the order with salesOrderController.Update. Removing a
 * voucher shows the order the calls need: recalculate the order, rebind the payment methods,
 * rebuild the payment, recalculate again, then refresh the summary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Math.Units;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        // Methods
        private void BindPaymentMethods()
        {
            // The voucher panel is shown only when vouchers are turned on and also available for
            // the current order and payments.
            this.VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
            // Each block looks up an item by its numeric value and pairs it with one configuration
            // flag and one PaymentMethodType. Here value 7 goes with None.
            ListItem item = this.PaymentMethodRadioButtonList.Items.FindByValue(7.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsNoneActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(13.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSIM, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(1.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsCashActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(2.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsCheckActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            // Value 3 is the credit-card item, which is the same value that later shows the
            // credit-card panel and makes UpdateSalesPayments encrypt card data.
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(3.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsCreditCardActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(14.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIGSHosted, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            // Value 11 is the item tied to the institution list, matching the panel shown below
            // and the InstitutionNumber that UpdateSalesPayments stores.
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(11.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsMollieActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(4.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsMoneyOrderActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(8.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsPayFastActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(6.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsPayPalActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(12.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(9.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsTowahActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            item = this.PaymentMethodRadioButtonList.Items.FindByValue(5.ToString());
            if (item != null)
            {
                if (!Configuration.PaymentMethodsWireTransferActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(item);
                }
                else
                {
                    item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, this.salesOrder, this.salesPayments, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                }
            }
            // Both detail panels are hidden first and shown again only for a valid enabled
            // selection. When no method is enabled, both stay hidden.
            this.CreditCardPanel.Visible = false;
            this.MolliePanel.Visible = false;
            if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where<ListItem>(i => i.Enabled).Any<ListItem>())
            {
                // If nothing is selected, or the selected item was just disabled, the first
                // enabled item is selected. For example, with item 3 disabled and item 6 enabled,
                // and 3 selected, the selection moves to 6.
                if ((this.PaymentMethodRadioButtonList.SelectedIndex == -1) || !this.PaymentMethodRadioButtonList.SelectedItem.Enabled)
                {
                    this.PaymentMethodRadioButtonList.SelectedValue = this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where<ListItem>(i => i.Enabled).First<ListItem>().Value;
                }
                this.CreditCardPanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == 3;
                this.MolliePanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == 11;
                // The expiry year box is reset to the current UTC year on every bind in which a
                // method is enabled.
                this.ExpirationYearTextBox.Text = DateTime.UtcNow.Year.ToString();
            }
            else if (this.SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
            {
                this.SummaryLabel.Text = Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile);
                this.PlaceOrderDnnRadButton.Enabled = false;
            }
        }

        /// <summary>
        /// Turns the current payment choice into a single SalesPayment in the session list. Other
        /// entries, such as vouchers, are kept. Choosing any order method other than payment clears
        /// the whole list, vouchers included.
        /// </summary>
        private void UpdateSalesPayments()
        {
            if (this.SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
            {
                // Nothing changes when no method is enabled, so the session list keeps its
                // previous contents.
                if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where<ListItem>(i => i.Enabled).Any<ListItem>())
                {
                    SalesPayment item = new SalesPayment();
                    item.SalesPaymentGUID = Guid.NewGuid();
                    item.PaymentDate = DateTime.UtcNow;
                    item.CreateDate = DateTime.UtcNow;
                    item.UpdateDate = DateTime.UtcNow;
                    // Origin 1 marks the entry that this method replaces on its next call, as the
                    // search below shows.
                    item.Origin = 1;
                    item.Amount = 0M;
                    // The payer's name and address are copied from the billing fields of the
                    // order, so UpdateSalesOrder must already have stored the current form.
                    item.FirstName = this.salesOrder.BillingFirstName;
                    item.LastName = this.salesOrder.BillingLastName;
                    item.Company = this.salesOrder.BillingCompany;
                    item.Street = this.salesOrder.BillingStreet;
                    item.City = this.salesOrder.BillingCity;
                    item.SubdivisionCode = this.salesOrder.BillingSubdivisionCode;
                    item.PostalCode = this.salesOrder.BillingPostalCode;
                    item.CountryCode = this.salesOrder.BillingCountryCode;
                    item.Phone = this.salesOrder.BillingPhone;
                    item.Email = this.salesOrder.BillingEmail;
                    item.UserHostAddress = base.Request.UserHostAddress;
                    item.PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
                    // The selected numeric value is converted to PaymentMethodType to look up this
                    // portal's gateway for the method.
                    item.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), item.PaymentMethod), base.PortalId);
                    if (item.PaymentMethod == 3)
                    {
                        // Spaces are removed before validation. A number that fails validation
                        // throws ArgumentException before the session list is touched.
                        string creditCardNumber = this.CreditCardNumberTextBox.Text.Replace(" ", "");
                        if (!Processor.ValidateCreditCardNumber(creditCardNumber))
                        {
                            throw new ArgumentException("Fenrotor.Business.Fenrotor.SolmeTec.CultureInfo.CurrentCulture.InvalidCreditcard");
                        }
                        item.CreditCardNumber = SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // The hint keeps only the last four digits: "4111111111111234" becomes
                        // "1234". A number of four digits or fewer gets an empty hint.
                        item.CreditCardHint = ((creditCardNumber.Length > 4) ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "");
                        // CVV and expiry are encrypted with the same key as the card number, and
                        // DisplayConfirm uses that key to decrypt the expiry.
                        item.CreditCardCvv = SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                        item.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(this.ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        item.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(this.ExpirationYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (item.PaymentMethod == 11)
                    {
                        item.InstitutionNumber = this.InstitutionNumberDropDownList.SelectedValue;
                    }
                    // Only the first entry with Origin 1 is replaced, and the new payment is added
                    // at the end of the list. The list is then written back to the cart session.
                    SalesPayment payment2 = this.salesPayments.ToList<SalesPayment>().Where<SalesPayment>(i => i.Origin == 1).FirstOrDefault<SalesPayment>();
                    if (payment2 != null)
                    {
                        this.salesPayments.Remove(payment2);
                    }
                    this.salesPayments.Add(item);
                    CartController.Instance.SetSalesPaymentSession(base.PortalId, this.salesPayments);
                }
            }
            else
            {
                // Clears all payments, vouchers included, and saves the empty list to the session.
                this.salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(base.PortalId, this.salesPayments);
            }
        }

        /// <summary>
        /// Copies every billing and shipping field from the form into salesOrder, resets the
        /// computed amounts to zero and saves the order.
        /// </summary>
        private void UpdateSalesOrder()
        {
            // The user id is set only when a user is present; otherwise the order keeps its
            // existing UserID.
            if (this.user != null)
            {
                this.salesOrder.UserID = new int?(this.user.UserID);
            }
            this.salesOrder.PortalID = base.PortalId;
            this.salesOrder.Status = SalesOrderStatusType.Cart;
            this.salesOrder.AdminNotes = "";
            this.salesOrder.UserHostAddress = base.Request.UserHostAddress;
            this.salesOrder.BillingFirstName = this.BillingFirstNameTextBox.Text;
            this.salesOrder.BillingLastName = this.BillingLastNameTextBox.Text;
            this.salesOrder.BillingCompany = this.BillingCompanyTextBox.Text;
            this.salesOrder.BillingStreet = this.BillingStreetTextBox.Text;
            this.salesOrder.BillingCity = this.BillingCityTextBox.Text;
            // An empty subdivision choice is stored as null, not as an empty string.
            this.salesOrder.BillingSubdivisionCode = (this.BillingSubdivisionDropDownList.SelectedValue == "") ? null : this.BillingSubdivisionDropDownList.SelectedValue;
            // Postal codes and the tax number are trimmed and uppercased. For example, " ab1 2cd "
            // is stored as "AB1 2CD".
            this.salesOrder.BillingPostalCode = this.BillingPostalCodeTextBox.Text.Trim().ToUpper();
            this.salesOrder.BillingCountryCode = this.BillingCountryDropDownList.SelectedValue;
            this.salesOrder.BillingPhone = this.BillingPhoneTextBox.Text;
            this.salesOrder.BillingEmail = this.BillingEmailTextBox.Text;
            this.salesOrder.BusinessTaxNumber = this.BusinessTaxNumberTextBox.Text.Trim().ToUpper();
            this.salesOrder.ShippingFirstName = this.ShippingFirstNameTextBox.Text;
            this.salesOrder.ShippingLastName = this.ShippingLastNameTextBox.Text;
            this.salesOrder.ShippingCompany = this.ShippingCompanyTextBox.Text;
            this.salesOrder.ShippingStreet = this.ShippingStreetTextBox.Text;
            this.salesOrder.ShippingCity = this.ShippingCityTextBox.Text;
            this.salesOrder.ShippingSubdivisionCode = (this.ShippingSubdivisionDropDownList.SelectedValue == "") ? null : this.ShippingSubdivisionDropDownList.SelectedValue;
            this.salesOrder.ShippingPostalCode = this.ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            this.salesOrder.ShippingCountryCode = this.ShippingCountryDropDownList.SelectedValue;
            this.salesOrder.ShippingPhone = this.ShippingPhoneTextBox.Text;
            this.salesOrder.ShippingEmail = this.ShippingEmailTextBox.Text;
            // The culture comes from the current thread and is used to find the cached currency.
            // If no currency is cached for it, the exchange rate falls back to 1.00.
            this.salesOrder.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            Currency cachedCurrency = new CurrencyController().GetCachedCurrency(this.salesOrder.CultureCode, base.PortalId);
            this.salesOrder.ExchangeRate = (cachedCurrency == null) ? 1.00M : cachedCurrency.ExchangeRate;
            this.salesOrder.PreferredUserPaymentID = null;
            // Handling, shipping, the five tax amounts and the discount amounts are all zeroed
            // before the save.
            this.salesOrder.HandlingAmount = 0M;
            this.salesOrder.ShippingAmount = 0M;
            this.salesOrder.TaxAmount1 = 0M;
            this.salesOrder.TaxAmount2 = 0M;
            this.salesOrder.TaxAmount3 = 0M;
            this.salesOrder.TaxAmount4 = 0M;
            this.salesOrder.TaxAmount5 = 0M;
            this.salesOrder.ShippingDiscountAmount = 0M;
            this.salesOrder.HandlingDiscountAmount = 0M;
            this.salesOrder.TaxDiscountAmount = 0M;
            this.salesOrderController.Update(this.salesOrder);
        }

        /// <summary>
        /// Saves the form into the order first, so the rate estimates use the current addresses.
        /// The list is cleared on every call and stays empty when the order needs no shipping.
        /// </summary>
        private void BindShippingMethods()
        {
            this.UpdateSalesOrder();
            this.ShippingMethodDropDownList.Items.Clear();
            if (this.salesOrder.RequireShipping)
            {
                ShippingMethodController controller = new ShippingMethodController();
                TaxClassController controller2 = new TaxClassController();
                List<ShippingMethod> methods = controller.GetActiveShippingMethodsByAvailability(this.salesOrder, base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                // Rates are estimated against an empty payment list instead of salesPayments.
                controller.EstimateShippingRates(methods, this.salesOrder, new List<SalesPayment>(), base.UserInfo, base.Request.UserHostAddress, base.PortalId);
                foreach (ShippingMethod method in methods)
                {
                    // Methods without an estimated rate are left out, so a method that cannot
                    // quote for this address never appears.
                    if (method.EstimatedRate.HasValue)
                    {
                        // In including-tax mode the shipping tax is estimated before the item is
                        // built. The label then shows both the plain rate and the rate with tax.
                        if (Configuration.GeneralPriceDisplayMode == PriceDisplayModeType.IncludingTax)
                        {
                            controller2.EstimateShippingTax(method, this.salesOrder, base.PortalId, base.UserInfo);
                        }
                        // Item text is the localized method name, a dash, then the formatted
                        // price; the value is the method id, which DisplayBilling matches when it
                        // restores a selection.
                        this.ShippingMethodDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(method.Name) + " - " + ((Configuration.GeneralPriceDisplayMode == PriceDisplayModeType.IncludingTax) ? CurrencyController.Instance.FormatCurrency(base.PortalId, new decimal?(method.EstimatedRate.Value), new decimal?(method.EstimatedRateWithTax.Value)) : CurrencyController.Instance.FormatCurrency(base.PortalId, new decimal?(method.EstimatedRate.Value))), method.ShippingMethodID.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Builds one table row per voucher payment and binds the table to the voucher list. Each
        /// row holds the decrypted code, the formatted amount and the payment GUID that the remove
        /// button uses.
        /// </summary>
        private void BindVouchers()
        {
            VoucherController controller = new VoucherController();
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("EncodedVoucherCode");
            dataTable.Columns.Add("FormattedPromotedAmount");
            dataTable.Columns.Add("SalesPaymentGUID");
            foreach (SalesPayment payment in this.salesPayments.Where<SalesPayment>(i => i.PaymentMethod == PaymentMethods.Voucher))
            {
                DataRow row = dataTable.NewRow();
                // The stored code is decrypted for display, but the encrypted value is still used
                // for the voucher lookup.
                row["EncodedVoucherCode"] = StringCrypt.Decrypt(payment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);
                row["SalesPaymentGUID"] = payment.SalesPaymentGUID;
                Voucher voucherByEncryptedCode = controller.GetVoucherByEncryptedCode(payment.VoucherCode);
                // The promoted amount is shown when it has a value; otherwise the voucher's plain
                // amount is shown.
                row["FormattedPromotedAmount"] = CurrencyController.Instance.FormatCurrency(base.PortalId, (decimal?)(voucherByEncryptedCode.PromotionAmount.HasValue ? voucherByEncryptedCode.PromotionAmount.Value : voucherByEncryptedCode.Amount));
                dataTable.Rows.Add(row);
            }
            this.VoucherDataList.DataSource = dataTable;
            this.VoucherDataList.DataBind();
        }

        /// <summary>
        /// The button's command argument is the coupon code to delete. The coupon list is rebound
        /// before the order is saved.
        /// </summary>
        protected void RemoveCouponImageButton_Click(object sender, EventArgs e)
        {
            this.salesOrder.DeleteCouponCode(((ImageButton)sender).CommandArgument);
            this.BindCoupons();
            this.salesOrderController.Update(this.salesOrder);
        }

        /// <summary>
        /// Removes the voucher payment whose GUID is in the button's command argument; nothing
        /// happens if no payment matches. The order is recalculated before the methods are rebound
        /// so availability reflects the lower voucher total. It is recalculated again after
        /// UpdateSalesPayments rebuilds the main payment, and the summary is refreshed last.
        /// </summary>
        protected void RemoveVoucherImageButton_Click(object sender, EventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            SalesPayment item = this.salesPayments.Where<SalesPayment>(i => i.SalesPaymentGUID.Equals(new Guid(button.CommandArgument))).FirstOrDefault<SalesPayment>();
            if (item != null)
            {
                this.salesPayments.Remove(item);
                this.BindVouchers();
                CartController.Instance.SetSalesPaymentSession(base.PortalId, this.salesPayments);
                this.CalculateSalesOrder();
                this.BindPaymentMethods();
                this.UpdateSalesPayments();
                this.CalculateSalesOrder();
                this.BindSummary();
            }
        }
    }
}
