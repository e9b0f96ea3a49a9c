/*
 * Copies the checkout form's billing and shipping fields into the shared salesOrder and saves it.
 * It rebuilds the shipping-method list with estimated rates and binds the voucher and
 * rewards-point payments held in salesPayments to their data lists. The delete handlers remove a
 * coupon, voucher or rewards-point payment, store the changed payments in the session and rerun
 * the promotion and voucher passes. HandleNextClick runs the step in order: it validates
 * addresses, resolves or creates the user, optionally saves address-book entries, writes the order
 * with its shipping method, handling method and dynamic form answers, and then enables Place Order
 * only if the order passes the checkout check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using System.Xml.Linq;
using System.Threading;
using System.Security.Cryptography;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Security.Cryptography;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
	public partial class Display : StorefrontPortalModuleBase
	{
        /// <summary>
        /// Writes every form field into this.salesOrder and persists it with
        /// salesOrderController.Update. Each call resets the status to Incomplete, clears the admin
        /// notes and preferred payment, and zeroes all handling, shipping, tax and discount
        /// amounts, so amounts set on the order before the call are discarded. LoadShippingMethods
        /// calls it before estimating rates. HandleNextClick calls it after the user is resolved
        /// and before the shipping and handling methods are set.
        /// </summary>
        private void UpdateSalesOrder()
        {
            // With no user yet, for example an anonymous visitor before a guest account exists,
            // the order's UserID is left unchanged.
            if (this.user != null)
            {
                this.salesOrder.UserID = this.user.UserID;
            }
            this.salesOrder.PortalID = this.PortalId;
            this.salesOrder.Status = (int)SalesOrderStatus.Incomplete;
            this.salesOrder.AdminNotes = String.Empty;
            this.salesOrder.UserHostAddress = this.Request.UserHostAddress;
            this.salesOrder.BillingFirstName = this.BillingFirstNameTextBox.Text;
            this.salesOrder.BillingLastName = this.BillingLastNameTextBox.Text;
            this.salesOrder.BillingCompany = this.BillingCompanyTextBox.Text;
            this.salesOrder.BillingStreet = this.BillingStreetTextBox.Text;
            this.salesOrder.BillingCity = this.BillingCityTextBox.Text;
            // An empty subdivision selection is stored as null rather than an empty string; the
            // shipping subdivision follows the same rule.
            this.salesOrder.BillingSubdivisionCode = (this.BillingSubdivisionDropDownList.SelectedValue == String.Empty) ? null : this.BillingSubdivisionDropDownList.SelectedValue;
            // Postal codes and the business tax number are trimmed and uppercased, so " ab1 2cd"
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
            this.salesOrder.ShippingSubdivisionCode = (this.ShippingSubdivisionDropDownList.SelectedValue == String.Empty) ? null : this.ShippingSubdivisionDropDownList.SelectedValue;
            this.salesOrder.ShippingPostalCode = this.ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            this.salesOrder.ShippingCountryCode = this.ShippingCountryDropDownList.SelectedValue;
            this.salesOrder.ShippingPhone = this.ShippingPhoneTextBox.Text;
            this.salesOrder.ShippingEmail = this.ShippingEmailTextBox.Text;

            // The thread's culture name, for example "fr-FR", is stored on the order and is also
            // the key for the cached currency lookup.
            this.salesOrder.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
            Currency exchangeRateCurrency = new CurrencyController().GetCachedCurrency(this.salesOrder.CultureCode, this.PortalId);
            // When no currency is cached for the culture and portal, the rate falls back to 1.00,
            // which leaves amounts unconverted.
            this.salesOrder.ExchangeRate = (exchangeRateCurrency == null)
                ? 1.00M
                : exchangeRateCurrency.ExchangeRate;

            this.salesOrder.PreferredUserPaymentID = null;

            // These amounts are reset to zero on every save from the form, whatever was stored on
            // the order before.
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
        /// Saves the order first, so the availability filter and rate estimates see the addresses
        /// currently entered. The dropdown is cleared even when the order needs no shipping, which
        /// leaves it empty in that case.
        /// </summary>
        private void LoadShippingMethods()
        {
            UpdateSalesOrder();

            this.ShippingMethodDropDownList.Items.Clear();

            if (!this.salesOrder.RequireShipping)
                return;

            ShippingMethodController shippingMethodController = new ShippingMethodController();
            TaxClassController taxClassController = new TaxClassController();
            // Active methods are filtered for this order, user and client address.
            // EstimateShippingRates then fills EstimatedRate on each method, and it is passed an
            // empty payment list.
            List<ShippingMethod> shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(this.salesOrder, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
            shippingMethodController.EstimateShippingRates(shippingMethods, this.salesOrder, new List<SalesPayment>(), this.UserInfo, this.Request.UserHostAddress, this.PortalId);

            foreach (ShippingMethod sm in shippingMethods)
            {
                // A method whose rate could not be estimated is left out of the list, so it can
                // never be selected.
                if (sm.EstimatedRate != null)
                {
                    // Only in tax-inclusive display mode is the shipping tax estimated, which
                    // fills the EstimatedRateWithTax value that the label then formats alongside
                    // the base rate. Each item's value is the ShippingMethodID as a string, which
                    // HandleNextClick later parses.
                    if (Configuration.GeneralPriceDisplayMode == PriceDisplayMode.InclusiveOfTaxInclusivePrice)
                    {
                        taxClassController.EstimateShippingTax(sm, this.salesOrder, this.PortalId, this.UserInfo);
                    }
                    this.ShippingMethodDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(sm.Name) + ": " + (Configuration.GeneralPriceDisplayMode == PriceDisplayMode.InclusiveOfTaxInclusivePrice
                        ? CurrencyController.Instance.FormatCurrency(this.PortalId, sm.EstimatedRate.Value, sm.EstimatedRateWithTax.Value)
                        : CurrencyController.Instance.FormatCurrency(this.PortalId, sm.EstimatedRate.Value)), sm.ShippingMethodID.ToString()));
                }
            }
        }

        /// <summary>
        /// Builds a two-column table with one row per rewards-point payment in salesPayments: the
        /// points equivalent of the payment amount and the amount formatted as currency. With no
        /// such payments, an empty table is still bound, which clears the list.
        /// </summary>
        private void LoadRewardsPoints()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("RewardsPointsEquivalent");
            dt.Columns.Add("FormattedRewardsPointsAmount");

            foreach (SalesPayment sp in this.salesPayments.Where(sp => sp.PaymentType.Equals(PaymentType.RewardsPoint)))
            {
                DataRow dr = dt.NewRow();
                dr["RewardsPointsEquivalent"] = this.rewardsPointController.GetEquivalentPointsForRedeem(sp.Amount, this.PortalId);
                dr["FormattedRewardsPointsAmount"] = CurrencyController.Instance.FormatCurrency(this.PortalId, sp.Amount);
                dt.Rows.Add(dr);
            }
            RewardsPointDataList.DataSource = dt;
            RewardsPointDataList.DataBind();
        }

        /// <summary>
        /// Builds one row per voucher payment. The payment holds the voucher code encrypted, so it
        /// is decrypted with the configured key for display. The voucher is then loaded by its
        /// encrypted code and its promotion is calculated for the current user and client address.
        /// The shown amount is the promotion amount when one was computed, and otherwise the
        /// voucher's face Amount.
        /// </summary>
        private void LoadVouchers()
        {
            VoucherController voucherController = new VoucherController();
            DataTable dt = new DataTable();
            dt.Columns.Add("VoucherCode");
            dt.Columns.Add("FormattedVoucherAmount");

            foreach (SalesPayment sp in this.salesPayments.Where(sp => sp.PaymentType.Equals(PaymentType.Voucher)))
            {
                DataRow dr = dt.NewRow();
                dr["VoucherCode"] = StringCrypt.Decrypt(sp.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

                Voucher v = voucherController.GetVoucherByEncryptedCode(sp.VoucherCode);
                voucherController.CalculateVoucherPromotion(v, this.PortalId, this.user, this.Request.UserHostAddress);

                dr["FormattedVoucherAmount"] = CurrencyController.Instance.FormatCurrency(this.PortalId, v.PromotionAmount.HasValue ? v.PromotionAmount.Value : v.Amount);
                dt.Rows.Add(dr);
            }
            VoucherDataList.DataSource = dt;
            VoucherDataList.DataBind();
        }

        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
        {
            // The coupon code to remove comes from the clicked button's CommandArgument. Coupons
            // are reapplied before the order is saved, so the stored order reflects the remaining
            // codes.
            this.salesOrder.DeleteCouponCode(((LinkButton)sender).CommandArgument);
            this.ApplyCheckoutCoupon();
            this.salesOrderController.Update(this.salesOrder);
        }

        protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton deleteRewardsPointButton = (LinkButton)sender;
            // Only the first rewards-point payment is removed. When there is none, the click does
            // nothing.
            SalesPayment rewardsPointSalesPayment = this.salesPayments.Where(sp => sp.PaymentType.Equals(PaymentType.RewardsPoint)).FirstOrDefault();
            if (rewardsPointSalesPayment != null)
            {
                this.salesPayments.Remove(rewardsPointSalesPayment);
                this.LoadRewardsPoints();
                // The session copy of the payments is updated so the removal survives later
                // postbacks. The promotion and voucher passes then run in the same sequence as in
                // the voucher delete handler, followed by the totals.
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                this.ApplyCheckoutPromotions();
                this.ApplyCheckoutVouchers();
                this.ApplyCheckoutVoucherPromotions();
                this.ApplyCheckoutPromotions();
                this.LoadTotals();
            }
        }

        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton deleteVoucherButton = (LinkButton)sender;
            // The button carries the plain voucher code. It is encrypted with the same key and
            // compared with the stored encrypted code, so a match depends on that encryption
            // giving the same string for the same code and key.
            SalesPayment voucherSalesPayment = this.salesPayments.Where(sp => sp.PaymentType.Equals(PaymentType.Voucher) && sp.VoucherCode.Equals(StringCrypt.Encrypt(deleteVoucherButton.CommandArgument, Configuration.DecryptedSecurityEncryptionKey))).FirstOrDefault();
            if (voucherSalesPayment != null)
            {
                this.salesPayments.Remove(voucherSalesPayment);
                this.LoadVouchers();
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                this.ApplyCheckoutPromotions();
                this.ApplyCheckoutVouchers();
                this.ApplyCheckoutVoucherPromotions();
                this.ApplyCheckoutPromotions();
                this.LoadTotals();
            }
        }

        /// <summary>
        /// Inserts an address-book entry for this.user unless an existing entry matches on every
        /// field. The comparison ignores case, and a null value counts as equal to an empty string
        /// except in the country code, where String.Equals treats two nulls as equal.
        /// </summary>
        private void AddUserAddressBook(int userID, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            UserAddressController userAddressController = new UserAddressController();
            List<UserAddress> addresses = userAddressController.GetUserAddressesByUser(this.user.UserID).ToList();

            bool found = false;
            foreach (UserAddress AddressInList in addresses) // Ignore duplicates
            {
                if (String.Equals(AddressInList.City ?? String.Empty, city ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    if (String.Equals(AddressInList.Company ?? String.Empty, company ?? String.Empty, StringComparison.OrdinalIgnoreCase) && String.Equals(AddressInList.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase))
                    {
                        if (String.Equals(AddressInList.Email ?? String.Empty, email ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                        {
                            if (String.Equals(AddressInList.FirstName ?? String.Empty, firstName ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                            {
                                if (String.Equals(AddressInList.LastName ?? String.Empty, lastName ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (String.Equals(AddressInList.Phone ?? String.Empty, phone ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (String.Equals(AddressInList.PostalCode ?? String.Empty, postalCode ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (String.Equals(AddressInList.Street ?? String.Empty, street ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (String.Equals(AddressInList.SubdivisionCode ?? String.Empty, subdivisionCode ?? String.Empty, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // A match on all nine fields counts as a duplicate,
                                                    // so nothing is inserted; a difference in any single
                                                    // field, for example only the phone, adds a new
                                                    // entry.
                                                    found = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!found)
            {
                UserAddress ua = new UserAddress()
                {
                    CreateDate = DateTime.UtcNow,
                    UserID = this.user.UserID,
                    PortalID = this.PortalId,
                    PrimaryBilling = ((addresses.Count == 0) ? true : false),
                    PrimaryShipping = ((addresses.Count == 0) ? true : false),
                    FirstName = firstName,
                    LastName = lastName,
                    Company = company,
                    Street = street,
                    City = city,
                    CountryCode = countryCode,
                    SubdivisionCode = (subdivisionCode == String.Empty) ? null : subdivisionCode,
                    PostalCode = postalCode.Trim().ToUpper(),
                    Phone = phone,
                    Email = email,
                    UpdateDate = DateTime.UtcNow
                };
                userAddressController.Insert(ua);
            }
        }

        /// <summary>
        /// Checks the billing address and then the shipping address with the validation method
        /// configured for each selected country; a country with no method is not checked. An
        /// approved response that offers addresses overwrites the city, postal code, street and
        /// subdivision fields with the first one. A rejected response collects the suggestions
        /// joined by "&lt;br /&gt;". HighlyRestrictive severity throws, Moderate queues a yellow
        /// warning, and any other severity lets the address pass silently.
        /// </summary>
        private void ValidateAddresses()
        {
            List<string> messages = new List<string>();
            AddressValidationMethodController avmc = new AddressValidationMethodController();
            AddressValidationMethod avm = avmc.GetSingleByCountry(this.PortalId, this.BillingCountryDropDownList.SelectedValue);
            if (avm != null)
            {
                ValidationRequest request = new ValidationRequest();
                request.Address.City = this.BillingCityTextBox.Text;
                request.Address.CountryCode = this.BillingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = this.BillingPostalCodeTextBox.Text;
                request.Address.Street = this.BillingStreetTextBox.Text;
                request.Address.SubdivisionCode = this.BillingSubdivisionDropDownList.SelectedValue;
                ValidationResponse response = avmc.Validate(avm, request, this.PortalId);
                if (response.Approved)
                {
                    if (response.Addresses.Count > 0)
                    {
                        this.BillingCityTextBox.Text = response.Addresses[0].City;
                        this.BillingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
                        this.BillingStreetTextBox.Text = response.Addresses[0].Street;
                        this.BillingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    string suggestedAddresses = String.Empty;
                    foreach (Address a in response.Addresses)
                    {
                        suggestedAddresses = suggestedAddresses + a.AddressSingleLine + "<br />";
                    }
                    if (avm.ValidationSeverity == ValidationSeverity.HighlyRestrictive)
                    {
                        // The format arguments are the entered address on one line, the service's
                        // message and the suggestion list. Because this throws, HandleNextClick
                        // stops before any user or order change is made.
                        throw new Exception(String.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, suggestedAddresses));
                    }
                    else if (avm.ValidationSeverity == ValidationSeverity.Moderate)
                    {
                        messages.Add(String.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, suggestedAddresses));
                    }
                }
            }

            avm = avmc.GetSingleByCountry(this.PortalId, this.ShippingCountryDropDownList.SelectedValue);
            if (avm != null)
            {
                ValidationRequest request = new ValidationRequest();
                request.Address.City = this.ShippingCityTextBox.Text;
                request.Address.CountryCode = this.ShippingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = this.ShippingPostalCodeTextBox.Text;
                request.Address.Street = this.ShippingStreetTextBox.Text;
                request.Address.SubdivisionCode = this.ShippingSubdivisionDropDownList.SelectedValue;
                ValidationResponse response = avmc.Validate(avm, request, this.PortalId);
                if (response.Approved)
                {
                    if (response.Addresses.Count > 0)
                    {
                        this.ShippingCityTextBox.Text = response.Addresses[0].City;
                        this.ShippingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
                        this.ShippingStreetTextBox.Text = response.Addresses[0].Street;
                        this.ShippingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    string suggestedAddresses = String.Empty;
                    foreach (Address a in response.Addresses)
                    {
                        suggestedAddresses = suggestedAddresses + a.AddressSingleLine + "<br />";
                    }
                    if (avm.ValidationSeverity == ValidationSeverity.HighlyRestrictive)
                    {
                        throw new Exception(String.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, suggestedAddresses));
                    }
                    else if (avm.ValidationSeverity == ValidationSeverity.Moderate)
                    {
                        messages.Add(String.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, suggestedAddresses));
                    }
                }
            }

            // Duplicates are removed, so identical billing and shipping warnings, for example when
            // both addresses are the same, appear only once.
            foreach (string m in messages.Distinct())
            {
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, m, ModuleMessage.ModuleMessageType.YellowWarning));
            }
        }

        /// <summary>
        /// Address validation runs before any user or order change, so a HighlyRestrictive
        /// rejection leaves the account and the order untouched. The shipping selection handler is
        /// called directly with null sender and arguments when shipping is the same as billing.
        /// </summary>
        private void HandleNextClick()
        {
            if (this.SameAsBillingCheckBox.Checked)
            {
                this.ShippingMethodDropDownList_SelectedIndexChanged(null, null);
            }
            this.ValidateAddresses();

            // A negative UserId means the visitor is not logged in. A guest user already held in
            // this.user has its profile updated from the billing fields; otherwise a guest account
            // is created.
            if (this.UserId < 0)
            {
                if (this.user != null)
                {
                    Util.UpdateUserProfile(this.user, this.BillingFirstNameTextBox.Text, this.BillingLastNameTextBox.Text, this.BillingStreetTextBox.Text, this.BillingCityTextBox.Text, this.BillingCountryDropDownList.SelectedValue, this.BillingSubdivisionDropDownList.SelectedValue, this.BillingPostalCodeTextBox.Text, this.BillingEmailTextBox.Text, this.BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, this.PortalSettings);
                }
                else
                {
                    // The affiliate cookie is optional and yields Null.NullInteger when it is
                    // absent. When it is present, int.Parse throws if the value is not numeric.
                    int affiliateID = (this.Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID] == null) ? Null.NullInteger : int.Parse(this.Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID].Value);
                    this.user = Util.CreateGuestUser(this.BillingFirstNameTextBox.Text, this.BillingLastNameTextBox.Text, this.BillingStreetTextBox.Text, this.BillingCityTextBox.Text, this.BillingCountryDropDownList.SelectedValue, this.BillingSubdivisionDropDownList.SelectedValue, this.BillingPostalCodeTextBox.Text, this.BillingEmailTextBox.Text, this.BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, affiliateID, this.PortalSettings, Configuration.CheckoutAnonymousAccountReuse);
                    if (this.user == null)
                    {
                        throw new Exception("ERROR: Unable to create user account!");
                    }
                }
            }
            else
            {
                // A logged-in user becomes the order's user, and the profile is overwritten from
                // the billing fields only when the user asks for it.
                this.user = this.UserInfo;
                if (this.UpdateUserProfileCheckBox.Checked)
                {
                    Util.UpdateUserProfile(this.user, this.BillingFirstNameTextBox.Text, this.BillingLastNameTextBox.Text, this.BillingStreetTextBox.Text, this.BillingCityTextBox.Text, this.BillingCountryDropDownList.SelectedValue, this.BillingSubdivisionDropDownList.SelectedValue, this.BillingPostalCodeTextBox.Text, this.BillingEmailTextBox.Text, this.BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, this.PortalSettings);
                }
            }
            if (this.SaveBillingUserAddressCheckBox.Checked)
            {
                this.AddUserAddressBook(this.user.UserID, this.BillingFirstNameTextBox.Text, this.BillingLastNameTextBox.Text, this.BillingCompanyTextBox.Text, this.BillingStreetTextBox.Text, this.BillingCityTextBox.Text, this.BillingCountryDropDownList.SelectedValue, this.BillingSubdivisionDropDownList.SelectedValue, this.BillingPostalCodeTextBox.Text, this.BillingEmailTextBox.Text, this.BillingPhoneTextBox.Text);
            }
            // A separate shipping entry is saved only when shipping differs from billing;
            // otherwise the billing entry already covers it.
            if (!this.SameAsBillingCheckBox.Checked)
            {
                if (this.SaveShippingUserAddressCheckBox.Checked)
                {
                    this.AddUserAddressBook(this.user.UserID, this.ShippingFirstNameTextBox.Text, this.ShippingLastNameTextBox.Text, this.ShippingCompanyTextBox.Text, this.ShippingStreetTextBox.Text, this.ShippingCityTextBox.Text, this.ShippingCountryDropDownList.SelectedValue, this.ShippingSubdivisionDropDownList.SelectedValue, this.ShippingPostalCodeTextBox.Text, this.ShippingEmailTextBox.Text, this.ShippingPhoneTextBox.Text);
                }
            }

            // This runs after the user is resolved, so the order receives a newly created guest's
            // UserID. It also zeroes the amounts before the method IDs below are set.
            this.UpdateSalesOrder();

            if (this.salesOrder.RequireShipping)
            {
                // The selected value is the ShippingMethodID from LoadShippingMethods. An empty
                // selection makes int.Parse throw a FormatException.
                ShippingMethod sm = new ShippingMethodController().GetShippingMethod(int.Parse(this.ShippingMethodDropDownList.SelectedValue));
                this.salesOrder.ShippingMethodID = sm.ShippingMethodID;
                this.salesOrder.ShippingUniversalServiceName = sm.UniversalServiceName;
            }
            else
            {
                this.salesOrder.ShippingMethodID = null;
                this.salesOrder.ShippingUniversalServiceName = null;
            }

            // The handling method is chosen per portal and seller. The order's HandlingMethodID is
            // null when no method is active.
            HandlingMethod hm = new HandlingMethodController().GetActiveHandlingMethod(this.PortalId, this.salesOrder.SellerID);
            this.salesOrder.HandlingMethodID = (hm != null) ? hm.HandlingMethodID : (int?)null;

            XElement dynamicForm = new XElement("DynamicForm");
            // The answers are collected from both the list view and the placeholder into one
            // DynamicForm root element. The content path resolves to the module folder plus
            // /DynamicContent/{PortalId}/.
            string contentXMLBasePath = this.Request.MapPath(Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.ModuleFolder) + "/DynamicContent/" + this.PortalId + "/";
            DynamicForm.CollectDynamicFormResult(this.DynamicFormListView, dynamicForm, true, contentXMLBasePath);
            DynamicForm.CollectDynamicFormResult(this.DynamicFormPlaceHolder, dynamicForm, true, contentXMLBasePath);
            this.salesOrder.DynamicFormResult = dynamicForm;

            // A second save persists the shipping method, handling method and form result set
            // after the first save.
            this.salesOrderController.Update(this.salesOrder);

            XElement messages = null;
            // The check fills messages by reference when the order cannot check out. The localized
            // text is shown as a red error only when it is non-empty, but Place Order is disabled
            // either way.
            if (this.salesOrderController.IsAvailableForCheckout(this.salesOrder, this.user, this.Request.UserHostAddress, this.PortalId, ref messages))
            {
                this.PlaceOrderLinkButton.Enabled = true;
            }
            else
            {
                string message = ContentLocale.GetValue(messages);
                if (!String.IsNullOrEmpty(message))
                {
                    this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, message, ModuleMessage.ModuleMessageType.RedError));
                }
                this.PlaceOrderLinkButton.Enabled = false;
            }
        }
	}
}
