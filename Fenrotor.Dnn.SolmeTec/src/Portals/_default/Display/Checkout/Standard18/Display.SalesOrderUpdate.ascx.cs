/*
 * Copies checkout form input into the shared salesOrder and salesPayments fields, and rebuilds the
 * lists and grids that depend on them. CollectSalesOrder drives order collection through
 * CollectAddresses and CollectShippingMethod. CollectSalesPayment copies the billing fields
 * already on salesOrder, so addresses must be collected first. Payment changes are written back to
 * the session through CartController.SetSalesPaymentSession, and order changes are persisted with
 * salesOrderController.Update. The delete handlers remove one entry and then repeat the
 * recalculate, rebind and re-collect steps so that totals, lists and the stored payments stay
 * consistent.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
    public partial class Display : StorefrontPortalModuleBase {

        private void CollectSalesPayment() {
            // Only when the selected order method equals GLOBAL_ERROR_52 and a PayLater option is
            // offered is a pending payment built; for any other order method, every collected
            // payment is dropped.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Resources.Views.GLOBAL_ERROR_52) {
                if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(i => i.Value == ((int)PaymentMethodType.PayLater).ToString()).Any()) {
                    var salesPayment = new SalesPayment();

                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                    salesPayment.PaymentDate = DateTime.UtcNow;
                    salesPayment.CreateDate = DateTime.UtcNow;
                    salesPayment.UpdateDate = DateTime.UtcNow;
                    salesPayment.Origin = (byte)PaymentOriginType.Storefront;
                    // The amount starts at zero; the payment records the chosen method and its
                    // billing details.
                    salesPayment.Amount = 0;
                    // The billing fields come from salesOrder, so CollectAddresses must already
                    // have run for this post.
                    salesPayment.FirstName = salesOrder.BillingFirstName;
                    salesPayment.LastName = salesOrder.BillingLastName;
                    salesPayment.Company = salesOrder.BillingCompany;
                    salesPayment.Street = salesOrder.BillingStreet;
                    salesPayment.City = salesOrder.BillingCity;
                    salesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                    salesPayment.PostalCode = salesOrder.BillingPostalCode;
                    salesPayment.CountryCode = salesOrder.BillingCountryCode;
                    salesPayment.Phone = salesOrder.BillingPhone;
                    salesPayment.Email = salesOrder.BillingEmail;
                    salesPayment.UserHostAddress = Request.UserHostAddress;

                    // int.Parse requires a numeric selected value, and the gateway is then
                    // resolved from that method for this portal.
                    salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), base.PortalId);

                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard) {
                        // Every occurrence of GLOBAL_ERROR_108 is removed from the entered number
                        // before validation, and the ArgumentException stops collection before the
                        // payment list is touched.
                        var creditCardNumber = CreditCardNumberTextBox.Text.Replace(Resources.Views.GLOBAL_ERROR_108, "");
                        if (!Processor.ValidateCreditCardNumber(creditCardNumber)) {
                            throw new ArgumentException(Resources.Views.GLOBAL_ERROR_50);
                        }
                        salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // The hint keeps the last four characters; for example, a 16-digit number
                        // has its first 12 removed. Numbers of four characters or fewer get an
                        // empty hint.
                        salesPayment.CreditCardHint = creditCardNumber.Length > 4 ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "";
                        salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile)
                    {
                        // A selected profile value is read as two parts joined by '|': the first
                        // is the profile number and the second is the payment number. Both are
                        // stored encrypted, and the visible item text becomes the hint.
                        if (PaymentProfileRadioButtonList.SelectedValue != "")
                        {
                            var paymentProfileNumber = PaymentProfileRadioButtonList.SelectedValue.Split('|');
                            salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(paymentProfileNumber[0], Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentProfileNumber[1], Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                        }
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Itau)
                    {
                        salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                    }

                    // Earlier PayLater entries and earlier entries of the selected method are
                    // dropped before the new one is added, so repeated posts replace rather than
                    // accumulate.
                    var prePayments = salesPayments.Where(p => p.PaymentMethod == (int)PaymentMethodType.PayLater || p.PaymentMethod == salesPayment.PaymentMethod).ToList();
                    foreach (var prePayment in prePayments)
                    {
                        salesPayments.Remove(prePayment);
                    }

                    salesPayments.Add(salesPayment);
                    CartController.Instance.SetSalesPaymentSession(base.PortalId, salesPayments);
                }
            }
            else
            {
                // The cleared list is also written to the session, so payments stored on earlier
                // posts are dropped as well.
                salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(base.PortalId, salesPayments);
            }
        }

        /// <summary>
        /// Reads the billing and shipping form fields into salesOrder without validating them. An
        /// empty subdivision selection becomes null, and postal codes and the tax number are
        /// trimmed and upper-cased.
        /// </summary>
        private void CollectAddresses() {
            salesOrder.UserHostAddress = Request.UserHostAddress;

            salesOrder.BillingFirstName = BillingFirstNameTextBox.Text;
            salesOrder.BillingLastName = BillingLastNameTextBox.Text;
            salesOrder.BillingCompany = BillingCompanyTextBox.Text;
            salesOrder.BillingStreet = BillingStreetTextBox.Text;
            salesOrder.BillingCity = BillingCityTextBox.Text;
            salesOrder.BillingSubdivisionCode = (BillingSubdivisionDropDownList.SelectedValue == "") ? null : BillingSubdivisionDropDownList.SelectedValue;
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
            salesOrder.ShippingSubdivisionCode = (ShippingSubdivisionDropDownList.SelectedValue == "") ? null : ShippingSubdivisionDropDownList.SelectedValue;
            salesOrder.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrder.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            salesOrder.ShippingPhone = ShippingPhoneTextBox.Text;
            salesOrder.ShippingEmail = ShippingEmailTextBox.Text;

            // The current thread culture recorded here is used later by CollectSalesOrder to look
            // up the currency and its exchange rate.
            salesOrder.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
        }

        /// <summary>
        /// A shipping method is stored only when the order needs shipping and a method is selected.
        /// Otherwise both shipping fields are set to null, so an order without shipping never keeps
        /// a stale method.
        /// </summary>
        private void CollectShippingMethod() {
            if (salesOrder.RequireShipping && ShippingMethodDropDownList.SelectedValue != "") {
                var shippingMethod = new ShippingMethodController().GetShippingMethod(int.Parse(ShippingMethodDropDownList.SelectedValue));

                salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
            }
            else {
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
            }
        }

        /// <summary>
        /// Fills salesOrder for a pending order from the current user, the form, the handling
        /// method and the currency, and then resets every shipping, handling and tax amount and
        /// discount to zero.
        /// </summary>
        private void CollectSalesOrder() {
            // Only a logged-in user with a positive ID overwrites UserID; otherwise the existing
            // value is kept.
            if (user != null && user.UserID > 0) {
                salesOrder.UserID = user.UserID;
            }

            salesOrder.PortalID = base.PortalId;
            salesOrder.Status = (int)SalesOrderStatusType.Pending;

            // Addresses are collected before the shipping method, and both come before the
            // currency lookup, which needs the CultureCode set in CollectAddresses.
            CollectAddresses();
            CollectShippingMethod();

            var handlingMethod = new HandlingMethodController().GetActiveHandlingMethod(base.PortalId, salesOrder.SellerID);

            salesOrder.HandlingMethodID = (handlingMethod != null) ? handlingMethod.HandlingMethodID : (int?)null;

            var dynamicFormResult = new XElement(Resources.Views.GLOBAL_ERROR_142);
            // The result file path is portal-specific: the module folder, then /Xml/, the portal
            // ID and DynamicFormResult.xml.
            var dynamicFormResultXmlFile = Request.MapPath(Global.FilePaths.ModuleFolder) + "/Xml/" + base.PortalId + "/DynamicFormResult.xml";

            // Both the list view and the placeholder write into the same XElement, so the order
            // ends up with one combined result.
            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, dynamicFormResultXmlFile);
            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, dynamicFormResultXmlFile);

            salesOrder.DynamicFormResult = dynamicFormResult;

            var currency = new CurrencyController().GetCachedCurrency(salesOrder.CultureCode, base.PortalId);

            // When no cached currency exists for the culture, the exchange rate defaults to 1.00,
            // so amounts stay unconverted.
            salesOrder.ExchangeRate = (currency == null) ? 1.00m : currency.ExchangeRate;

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
        }

        /// <summary>
        /// Rebuilds the shipping choices from the current form addresses, keeps the earlier choice
        /// when it is still offered, and saves the order.
        /// </summary>
        private void BindShippingMethods() {
            CollectAddresses();

            ShippingMethodDropDownList.Items.Clear();

            if (salesOrder.RequireShipping) {
                var shippingMethodController = new ShippingMethodController();
                var taxClassController = new TaxClassController();

                var shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, base.UserInfo, Request.UserHostAddress, base.PortalId);

                // Rates are estimated with an empty payment list, so payments already collected do
                // not affect the listed prices.
                shippingMethodController.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), base.UserInfo, Request.UserHostAddress, base.PortalId);

                foreach (ShippingMethod sp in shippingMethods) {
                    // Methods without an estimated rate are left out of the list.
                    if (sp.EstimatedRate.HasValue) {
                        if ((decimal)Configuration.GeneralPriceDisplayMode == ((decimal)PriceDisplayMode.WithTax)) {
                            taxClassController.EstimateShippingTax(sp, salesOrder, base.PortalId, base.UserInfo);
                        }

                        // The item text is the localized name, the GLOBAL_ERROR_84 separator and
                        // the price. In WithTax mode the price is formatted from both the rate and
                        // the rate with tax. The item value is the method ID that
                        // CollectShippingMethod parses.
                        ShippingMethodDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(sp.Name) + Resources.Views.GLOBAL_ERROR_84 + (((decimal)Configuration.GeneralPriceDisplayMode == ((decimal)PriceDisplayMode.WithTax)) ? CurrencyController.Instance.FormatCurrency(base.PortalId, sp.EstimatedRate.Value, sp.EstimatedRateWithTax.Value) : CurrencyController.Instance.FormatCurrency(base.PortalId, sp.EstimatedRate.Value)), sp.ShippingMethodID.ToString()));
                    }
                }

                // The earlier method is reselected only if it is still listed. Otherwise the
                // dropdown's default selection, its first item, is what CollectShippingMethod
                // picks up.
                if (salesOrder.ShippingMethodID.HasValue) {
                    if (ShippingMethodDropDownList.Items.FindByValue(salesOrder.ShippingMethodID.Value.ToString()) != null) {
                        ShippingMethodDropDownList.SelectedValue = salesOrder.ShippingMethodID.Value.ToString();
                    }
                }
            }

            // Reading the selection back here clears the shipping fields when the list is empty or
            // the order needs no shipping, before the order is saved.
            CollectShippingMethod();

            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Builds one row for each RewardsPoint payment, showing the points equivalent of its
        /// amount and the formatted amount.
        /// </summary>
        private void BindRewardsPoints()
        {
            var dt = new DataTable();
            dt.Columns.Add(Resources.Views.GLOBAL_ERROR_190);
            dt.Columns.Add(Resources.Language.TEXT_24);

            foreach (var salesPayment in salesPayments.Where(sp => sp.PaymentMethod == (int)PaymentMethodType.RewardsPoint))
            {
                var dr = dt.NewRow();

                dr[Resources.Views.GLOBAL_ERROR_22] = rewardsPointController.GetEquivalentPointsForRedeem(salesPayment.Amount, base.PortalId);
                dr[Resources.Views.GLOBAL_ERROR_32] = CurrencyController.Instance.FormatCurrency(base.PortalId, salesPayment.Amount);

                dt.Rows.Add(dr);
            }

            RewardsPointDataList.DataSource = dt;
            RewardsPointDataList.DataBind();
        }

        /// <summary>
        /// Builds one row for each Voucher payment, showing its decrypted code and its value.
        /// </summary>
        private void BindVouchers() {
            var voucherController = new VoucherController();
            var dt = new DataTable();

            dt.Columns.Add(Resources.Views.GLOBAL_ERROR_242);
            dt.Columns.Add(Resources.Views.GLOBAL_ERROR_16);

            foreach (var salesPayment in salesPayments.Where(sp => sp.PaymentMethod == (int)PaymentMethodType.Voucher)) {
                var dr = dt.NewRow();

                dr[Resources.Language.SHARED_CONTROLFILE_VOUCHERCODE_TEXT] = StringCrypt.Decrypt(salesPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

                // The voucher is looked up by the encrypted code exactly as stored on the payment;
                // only the displayed code is decrypted.
                var voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);

                voucherController.CalculateVoucherPromotion(voucher, base.PortalId, user, Request.UserHostAddress);

                // The displayed value is the calculated promotion amount when one exists, and
                // otherwise the voucher's face amount.
                dr[Resources.Language.SHARED_CONTROLFILE_VOUCHERAMOUNT_TEXT] = CurrencyController.Instance.FormatCurrency(base.PortalId, (voucher.PromotionAmount.HasValue ? voucher.PromotionAmount.Value : voucher.Amount));

                dt.Rows.Add(dr);
            }

            VoucherDataList.DataSource = dt;
            VoucherDataList.DataBind();
        }

        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e) {
            // CommandArgument carries the coupon code to remove.
            salesOrder.DeleteCouponCode(((LinkButton)sender).CommandArgument);

            BindCoupons();
            // Totals are recalculated before the shipping list is rebuilt, so the rates are
            // estimated against the order without the coupon.
            CalculateSalesOrder();
            CollectShippingMethod();
            BindShippingMethods();

            salesOrderController.Update(salesOrder);
        }

        protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e) {
            var linkButton = (LinkButton)sender;

            // Only the first RewardsPoint payment is removed per click.
            var salesPayment = salesPayments.Where(p => p.PaymentMethod == (int)PaymentMethodType.RewardsPoint).FirstOrDefault();
            if (salesPayment != null) {
                salesPayments.Remove(salesPayment);
                BindRewardsPoints();

                // The session copy is updated before recalculation, so the removal persists across
                // posts.
                CartController.Instance.SetSalesPaymentSession(base.PortalId, salesPayments);

                // The first calculation reflects the removal before payment methods are rebound
                // and the pending payment is re-collected. The second calculation then includes
                // that re-collected payment before the summary is shown.
                CalculateSalesOrder();
                BindPaymentMethods();
                CollectSalesPayment();
                CalculateSalesOrder();

                BindSalesOrderSummary();
            }
        }

        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            var linkButton = (LinkButton)sender;

            // A voucher entry is matched when GLOBAL_ERROR_258 followed by its CreateDate text
            // equals the button's CommandArgument. When several entries match, the first one is
            // removed.
            var salesPayment = salesPayments.Where(p => p.PaymentMethod == (int)PaymentMethodType.Voucher && Resources.Views.GLOBAL_ERROR_258 + p.CreateDate.ToString()==linkButton.CommandArgument).FirstOrDefault();
            if (salesPayment!=null) {
                salesPayments.Remove(salesPayment);

                BindVouchers();

                CartController.Instance.SetSalesPaymentSession(base.PortalId, salesPayments);

                // The same two-pass recalculation as in the rewards-point handler: once after
                // removal, and once after the pending payment is re-collected.
                CalculateSalesOrder();
                BindPaymentMethods();
                CollectSalesPayment();
                CalculateSalesOrder();

                BindSalesOrderSummary();
            }
        }

        /// <summary>
        /// Adds the given address to the current user's address book unless an equal one already
        /// exists. This needs a non-null user.
        /// </summary>
        private void SaveUserAddress(int portalID, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone) {
            var userAddressController = new UserAddressController();

            List<UserAddress> userAddresses = userAddressController.GetUserAddressesByUser(user.UserID).ToList();

            var found = false;

            foreach (UserAddress userAddress in userAddresses) {
                // All ten fields are compared case-insensitively, and null is treated as empty on
                // both sides, except CountryCode, which is compared directly. For example, a
                // stored null Company matches an entered "".
                if (string.Equals(userAddress.City ?? "", city ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.Company ?? "", company ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.Email ?? "", email ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.FirstName ?? "", firstName ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.LastName ?? "", lastName ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.Phone ?? "", phone ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.PostalCode ?? "", postalCode ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.Street ?? "", street ?? "", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(userAddress.SubdivisionCode ?? "", subdivisionCode ?? "", StringComparison.OrdinalIgnoreCase)) {

                    found = true;

                    break;
                }
            }

            if (!found) {
                var userAddress = new UserAddress();

                userAddress.CreateDate = DateTime.UtcNow;
                userAddress.UserID = user.UserID;
                userAddress.PortalID = base.PortalId;
                // Only a user with no saved addresses gets the new one marked as primary for both
                // billing and shipping; later additions are never primary.
                userAddress.PrimaryBilling = userAddresses.Count == 0 ? true : false;
                userAddress.PrimaryShipping = userAddresses.Count == 0 ? true : false;
                userAddress.FirstName = firstName;
                userAddress.LastName = lastName;
                userAddress.Company = company;
                userAddress.Street = street;
                userAddress.City = city;
                userAddress.CountryCode = countryCode;
                // The stored address is normalized the same way as in CollectAddresses: an empty
                // subdivision becomes null, and the postal code is trimmed and upper-cased.
                userAddress.SubdivisionCode = (subdivisionCode == "") ? null : subdivisionCode;
                userAddress.PostalCode = postalCode.Trim().ToUpper();
                userAddress.Phone = phone;
                userAddress.Email = email;
                userAddress.UpdateDate = DateTime.UtcNow;

                userAddressController.Insert(userAddress);
            }
        }
    }
}
