/*
 * Handles the payment step of a storefront checkout page: it copies the address form into the
 * shared salesOrder and saves it, builds the payment-method radio list, lists applied vouchers,
 * offers shipping methods with estimated rates and handles removal of coupons and vouchers. The
 * methods work on the salesOrder and salesPayments fields, and the payment list is written back to
 * the session through CartController after each change. Order matters: UpdateSalesPayments copies
 * billing data from salesOrder rather than from the text boxes, so UpdateSalesOrder must run
 * first. It also reads the selection and enabled state that BindPaymentMethods leaves on
 * PaymentMethodRadioButtonList.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14 {
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Framework;
    using DotNetNuke.Security;
    using DotNetNuke.Security.Permissions;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Modules;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Web.UI;

    public partial class Display : StorefrontPortalModuleBase {
        #region Methods

        /// <summary>
        /// Copies every address field from the form into salesOrder, resets its charge amounts and
        /// saves it through salesOrderController. Other methods here depend on the saved values
        /// being current.
        /// </summary>
        private void UpdateSalesOrder() {
            // With no user, the order keeps whatever UserID it already had; nothing is cleared.
            if (user != null)
                salesOrder.UserID = user.UserID;
            salesOrder.PortalID = PortalId;
            // Each save puts the order back to Incomplete and empties its admin notes, whatever
            // they were before.
            salesOrder.Status = (int)SalesOrderStatus.Incomplete;
            salesOrder.AdminNotes = "";
            salesOrder.UserHostAddress = Request.UserHostAddress;

            salesOrder.BillingFirstName = BillingFirstNameTextBox.Text;
            salesOrder.BillingLastName = BillingLastNameTextBox.Text;
            salesOrder.BillingCompany = BillingCompanyTextBox.Text;
            salesOrder.BillingStreet = BillingStreetTextBox.Text;
            salesOrder.BillingCity = BillingCityTextBox.Text;

            // An empty dropdown value (no subdivision chosen) is stored as null rather than "", so
            // "no subdivision" has a single representation.
            salesOrder.BillingSubdivisionCode = BillingSubdivisionDropDownList.SelectedValue == ""
                ? null
                : BillingSubdivisionDropDownList.SelectedValue;
            // Postal code is trimmed and upper-cased, e.g. " ab1 2cd " becomes "AB1 2CD".
            salesOrder.BillingPostalCode = BillingPostalCodeTextBox.Text.Trim().ToUpper();

            salesOrder.BillingCountryCode = BillingCountryDropDownList.SelectedValue;
            salesOrder.BillingPhone = BillingPhoneTextBox.Text;
            salesOrder.BillingEmail = BillingEmailTextBox.Text;
            // The business tax number gets the same trim and upper-casing as the postal codes.
            salesOrder.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim().ToUpper();

            salesOrder.ShippingFirstName = ShippingFirstNameTextBox.Text;
            salesOrder.ShippingLastName = ShippingLastNameTextBox.Text;
            salesOrder.ShippingCompany = ShippingCompanyTextBox.Text;
            salesOrder.ShippingStreet = ShippingStreetTextBox.Text;
            salesOrder.ShippingCity = ShippingCityTextBox.Text;

            // Same empty-to-null rule as the billing subdivision.
            salesOrder.ShippingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == ""
                ? null
                : ShippingSubdivisionDropDownList.SelectedValue;
            salesOrder.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();

            salesOrder.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            salesOrder.ShippingPhone = ShippingPhoneTextBox.Text;
            salesOrder.ShippingEmail = ShippingEmailTextBox.Text;

            // The order's culture comes from the current request thread, so the same cart can save
            // a different culture on a later request.
            salesOrder.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;

            Currency cachedCurrency = new CurrencyController().GetCachedCurrency(salesOrder.CultureCode, PortalId);
            // When no cached currency exists for the culture and portal, the rate falls back to
            // 1.00, which leaves amounts unconverted.
            salesOrder.ExchangeRate = cachedCurrency == null ? 1.00m : cachedCurrency.ExchangeRate;

            // Clears the preferred stored payment and zeroes every handling, shipping and tax
            // amount and discount before the save, so none of the values stored earlier carry
            // through this call.
            salesOrder.PreferredUserPaymentID = null;
            salesOrder.HandlingAmount = 0;
            salesOrder.ShippingAmount = 0;
            salesOrder.TaxAmount1 = 0;
            salesOrder.TaxAmount2 = 0;
            salesOrder.TaxAmount3 = 0;
            salesOrder.TaxAmount4 = 0;
            salesOrder.TaxAmount5 = 0;
            salesOrder.ShippingDiscountAmount = 0;
            salesOrder.HandlingDiscountAmount = 0;
            salesOrder.TaxDiscountAmount = 0;
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Decides which payment methods the buyer may pick. For each method that has an item in
        /// PaymentMethodRadioButtonList, the item is removed when the method is switched off in
        /// configuration; otherwise it stays but is enabled only if SalesPaymentController reports
        /// the method available for the current order, payments, user, host address and portal. It
        /// then makes sure an enabled item is selected and shows the matching detail panel.
        /// </summary>
        private void BindPaymentMethods() {
            // The voucher entry panel is not a radio item; it is shown only when vouchers are
            // configured active and currently available.
            VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, salesOrder, salesPayments, UserInfo,
                Request.UserHostAddress, PortalId);

            // Every block below follows the same pattern, keyed on the enum's integer value as the
            // item value. A method with no item in the list is skipped silently.
            ListItem listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsNoneActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, salesOrder, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSIM, salesOrder, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsCashActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsCheckActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsCreditCardActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, salesOrder, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCardMasterCardIgsDirectHosted).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCardMasterCardIgsDirectHosted, salesOrder, salesPayments,
                        UserInfo, Request.UserHostAddress, PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsMollieActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsMoneyOrderActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsPayFastActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsPayPalActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsPaystation3PartyActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Paystation3Party, salesOrder, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, salesOrder, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsTowahActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());

            if (listItem != null) {
                if (!Configuration.PaymentMethodsWireTransferActive)
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                else
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, salesOrder, salesPayments, UserInfo, Request.UserHostAddress,
                        PortalId);
            }

            // Both detail panels are hidden first, so they stay hidden when no enabled method
            // remains.
            CreditCardPanel.Visible = false;
            MolliePanel.Visible = false;

            // An item that is present but disabled does not count here; only enabled items can
            // become the selection.
            if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where((item) => item.Enabled).Any()) {
                // The SelectedIndex test comes first so SelectedItem is never read when nothing is
                // selected. A missing or disabled selection is replaced by the first enabled item
                // in list order.
                if (PaymentMethodRadioButtonList.SelectedIndex == -1 || !PaymentMethodRadioButtonList.SelectedItem.Enabled)
                    PaymentMethodRadioButtonList.SelectedValue =
                    PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where((item) => item.Enabled).First().Value;

                // SelectedValue is always the integer text of a PaymentMethodType here, so
                // int.Parse decides which one panel, if any, becomes visible.
                CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.CreditCard;
                MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.Mollie;
                // Each time this branch runs, the expiry year box is reset to the current UTC
                // year.
                ExpirationYearTextBox.Text = DateTime.UtcNow.Year.ToString();
            } else if (SalesOrderMethodsRadioButtonList.SelectedValue == Constants.OrderingRanks.Global) {
                SummaryLabel.Text = Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile);
                PlaceOrderDnnRadButton.Enabled = false;
            }
        }

        /// <summary>
        /// Rebuilds the voucher list from the voucher payments in salesPayments, one row per
        /// payment, into a two-column DataTable bound to VoucherDataList.
        /// </summary>
        private void BindVouchers() {
            VoucherController voucherController = new VoucherController();
            System.Data.DataTable dataTable = new System.Data.DataTable();
            dataTable.Columns.Add(Constants.Accessors.EncryptedVoucherCode);
            dataTable.Columns.Add(Constants.Accessors.VoucherAmount);

            foreach (SalesPayment salesPayment in salesPayments.Where((sp) => sp.PaymentMethod == (int)PaymentMethodType.Voucher)) {
                System.Data.DataRow dataRow = dataTable.NewRow();
                // The code column receives the stored voucher code decrypted with the configured
                // key, while the lookup below uses the stored value unchanged.
                dataRow[Constants.Accessors.EncryptedVoucherCode] = Fenrotor.Security.Cryptography.StringCrypt.Decrypt(salesPayment.VoucherCode, base.Configuration.DecryptedSecurityEncryptionKey);
                Voucher voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);
                // The shown amount is the voucher's PromotionAmount when set, otherwise its
                // Amount, formatted in the portal currency.
                dataRow[Constants.Accessors.VoucherAmount] = CurrencyController.Instance.FormatCurrency(PortalId, voucher.PromotionAmount != null ? voucher.PromotionAmount : voucher.Amount);
                dataTable.Rows.Add(dataRow);
            }

            VoucherDataList.DataSource = dataTable;
            VoucherDataList.DataBind();
        }

        /// <summary>
        /// Records the selected payment method in salesPayments and stores the list in the session.
        /// It uses the billing fields already on salesOrder, so UpdateSalesOrder has to run before
        /// it, and it reads the selection BindPaymentMethods left behind.
        /// </summary>
        private void UpdateSalesPayments() {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Constants.OrderingRanks.Global) {
                // With no enabled method nothing is added and the session is not rewritten, so the
                // existing list stays as it was.
                if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where((item) => item.Enabled).Any()) {
                    // The new payment starts with Amount 0 and takes its name, address and contact
                    // fields from the order's billing data. Its gateway is looked up from the
                    // selected method for this portal.
                    SalesPayment salesPayment = new SalesPayment {
                        SalesPaymentGUID = Guid.NewGuid(),
                        PaymentDate = DateTime.UtcNow,
                        CreateDate = DateTime.UtcNow,
                        UpdateDate = DateTime.UtcNow,
                        Origin = (int)Origin.Portal,
                        Amount = 0,
                        FirstName = salesOrder.BillingFirstName,
                        LastName = salesOrder.BillingLastName,
                        Company = salesOrder.BillingCompany,
                        Street = salesOrder.BillingStreet,
                        City = salesOrder.BillingCity,
                        SubdivisionCode = salesOrder.BillingSubdivisionCode,
                        PostalCode = salesOrder.BillingPostalCode,
                        CountryCode = salesOrder.BillingCountryCode,
                        Phone = salesOrder.BillingPhone,
                        Email = salesOrder.BillingEmail,
                        UserHostAddress = Request.UserHostAddress,
                        PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue),
                        PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)System.Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue)), PortalId)
                    };

                    // Only the credit card path stores card data, and only in encrypted form.
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard) {
                        // Dashes are removed before validation, so "1234-5678" is checked as
                        // "12345678". Spaces are left in place.
                        string creditCardNumber = CreditCardNumberTextBox.Text.Replace("-", "");

                        // A number that fails validation throws an ArgumentException carrying the
                        // localized string name, and no payment is added.
                        if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(creditCardNumber))
                            throw new ArgumentException(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.ErrorSubmitting);

                        salesPayment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(creditCardNumber, base.Configuration.DecryptedSecurityEncryptionKey);
                        // The hint keeps the last four digits, e.g. a 16-digit number ending in
                        // 3456 gives Remove(0, 12) = "3456". Numbers of four digits or fewer give
                        // an empty hint.
                        salesPayment.CreditCardHint = creditCardNumber.Length > 4 ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "";
                        salesPayment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, base.Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, base.Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationYearTextBox.Text, base.Configuration.DecryptedSecurityEncryptionKey);
                    } else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie)
                        salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;

                    // Any existing payment with the same method is replaced, so this path keeps at
                    // most one payment per method. Payments of other methods, such as vouchers,
                    // are left in the list.
                    SalesPayment sp = salesPayments.Where((item) => item.PaymentMethod == salesPayment.PaymentMethod).FirstOrDefault();
                    if (sp != null) salesPayments.Remove(sp);
                    salesPayments.Add(salesPayment);

                    // The list is written back to the session so that later requests see the new
                    // payment.
                    CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                }
            } else {
                // With any other ordering rank, all payments are dropped, vouchers included, and
                // the empty list is saved to the session.
                salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
            }
        }

        /// <summary>
        /// The button's CommandArgument holds the coupon code to delete. The order is saved only
        /// after the call that follows the deletion, so the save includes that call's effect.
        /// </summary>
        protected void RemoveCouponImageButton_Click(object sender, EventArgs e) {
            salesOrder.DeleteCouponCode(((ImageButton)sender).CommandArgument);
            KIEIKHPKJDNFAPKNBKJNOELOPPCCKEAPDDFD();
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Finds the voucher payment whose stored VoucherCode equals the button's CommandArgument.
        /// When nothing matches, the click does nothing.
        /// </summary>
        protected void RemoveVoucherImageButton_Click(object sender, EventArgs e) {
            SalesPayment salesPayment = salesPayments.Where(((item) => item.PaymentMethod == (int)PaymentMethodType.Voucher && item.VoucherCode == ((ImageButton)sender).CommandArgument)).FirstOrDefault();

            if (salesPayment != null) {
                // After the voucher is removed, the list and session are refreshed first so the
                // steps below work on the reduced payment set.
                salesPayments.Remove(salesPayment);

                BindVouchers();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                GOKPDFACALBHCEDKNDMAOKOGNDHOGBMIMIOD();
                // Payment method availability is rechecked against the reduced salesPayments, then
                // UpdateSalesPayments records the resulting selection.
                BindPaymentMethods();
                UpdateSalesPayments();
                GOKPDFACALBHCEDKNDMAOKOGNDHOGBMIMIOD();
                LDDFOKNKJFMADIMDFHIDEFMCHADFPAMHPAAL();
            }
        }

        /// <summary>
        /// Fills ShippingMethodDropDownList with the active shipping methods that have an estimated
        /// rate, saving the order first so that the estimates use the address currently in the
        /// form.
        /// </summary>
        private void BindShippingMethods() {
            UpdateSalesOrder();

            // The list is cleared before the RequireShipping check, so an order that needs no
            // shipping ends up with an empty list.
            ShippingMethodDropDownList.Items.Clear();

            if (!salesOrder.RequireShipping)
                return;

            ShippingMethodController shippingMethodController = new ShippingMethodController();
            TaxClassController taxClassController = new TaxClassController();
            List<ShippingMethod> availableShippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, UserInfo, Request.UserHostAddress,
                PortalId);
            // Rates are estimated against an empty payment list rather than the session's
            // salesPayments.
            shippingMethodController.EstimateShippingRates(availableShippingMethods, salesOrder, new List<SalesPayment>(), UserInfo, Request.UserHostAddress, PortalId);

            // Methods whose EstimatedRate stays null are left out of the list.
            foreach (ShippingMethod shippingMethod in availableShippingMethods)
                if (shippingMethod.EstimatedRate != null) {
                    // Shipping tax is estimated only in the WithTaxes display mode; in that mode
                    // the item text shows both the net rate and the rate with tax.
                    if (Configuration.GeneralPriceDisplayMode == Fenrotor.Business.Fenrotor.SolmeTec.Global.Enums.PriceDisplayMode.WithTaxes)
                        taxClassController.EstimateShippingTax(shippingMethod, salesOrder, base.PortalId, base.UserInfo);

                    // Each item's text is the localized method name, " - " and the formatted
                    // price, and its value is the ShippingMethodID.
                    ShippingMethodDropDownList.Items.Add(new ListItem(Fenrotor.Data.Dnn.ContentLocale.GetValue(shippingMethod.Name) + " - " + (Configuration.GeneralPriceDisplayMode ==
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.Enums.PriceDisplayMode.WithTaxes ? CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate, shippingMethod.EstimatedRateWithTax) :
                        CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate)), shippingMethod.ShippingMethodID.ToString()));
                }
        }

        #endregion Methods 
    }
}
