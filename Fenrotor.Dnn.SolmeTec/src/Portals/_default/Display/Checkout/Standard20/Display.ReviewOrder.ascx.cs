/*
 * Code-behind logic for the checkout page's review step: it rebuilds the shipping-method list,
 * lists reward-point and voucher payments, and reacts to removing coupons, reward points or
 * vouchers and to switching between prepaid and purchase-order checkout. The review button
 * validates the tax number, shipping availability and addresses before creating or updating the
 * customer and saving the order. Methods share the page fields salesOrder, salesPayments and user.
 * Order changes are persisted through salesOrderController.Update, and payment lists through
 * CartController's sales-payment session, so the next postback sees the change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    public partial class Display : Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
    {
        /// <summary>
        /// Rebuilds the shipping dropdown from scratch for the current order, then recomputes tax
        /// and saves the order. An order that does not require shipping leaves the list empty.
        /// </summary>
        private void UpdateShipping()
        {
            // The shipping address is bound first so the availability and rate lookups below work
            // against the current address.
            BindShippingMethodAddress();
            // Clearing first keeps methods from a previous call from piling up when this runs on
            // each postback.
            ShippingMethodDropDownList.Items.Clear();
            if (salesOrder.RequireShipping)
            {
                ShippingMethodController shippingMethodController = new ShippingMethodController();
                TaxClassController taxClassController = new TaxClassController();
                List<ShippingMethod> shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                // Rates are estimated with an empty payment list, so the listed prices are not
                // reduced by any reward-point or voucher payments.
                shippingMethodController.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), UserInfo, Request.UserHostAddress, PortalId);
                foreach (ShippingMethod shippingMethod in shippingMethods)
                {
                    // Methods for which no rate could be estimated are left out of the list
                    // entirely and cannot be chosen.
                    if (shippingMethod.EstimatedRate != null)
                    {
                        // With price display mode 2, shipping tax is estimated as well, and the
                        // label shows both the net and the taxed rate. Any other mode shows only
                        // the net rate.
                        if (Configuration.GeneralPriceDisplayMode == 2)
                        {
                            taxClassController.EstimateShippingTax(shippingMethod, salesOrder, PortalId, UserInfo);
                        }
                        // Each item's text is the localized method name plus the formatted price;
                        // its value is the ShippingMethodID, which is what the order stores.
                        ShippingMethodDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(shippingMethod.Name) + " - "
                            + (Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate.Value, shippingMethod.EstimatedRateWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate.Value)), shippingMethod.ShippingMethodID.ToString()));
                    }
                }
                // The order's stored method is reselected only if it is still listed. Otherwise
                // the dropdown keeps its default, the first item, which may differ from what the
                // order holds until the order is updated.
                if (salesOrder.ShippingMethodID != null)
                {
                    if (ShippingMethodDropDownList.Items.FindByValue(salesOrder.ShippingMethodID.Value.ToString()) != null)
                    {
                        ShippingMethodDropDownList.SelectedValue = salesOrder.ShippingMethodID.Value.ToString();
                    }
                }
            }
            // Tax depends on the shipping choice, so it is recomputed after the list is rebuilt
            // and before the order is saved.
            UpdateTax();
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Binds one row per reward-point payment, showing the point value and the formatted
        /// amount. With no such payments an empty table is bound, which clears the list.
        /// </summary>
        private void UpdateRewardsPoint()
        {
            DataTable dataSource = new DataTable();
            dataSource.Columns.Add("RewardsPoint");
            dataSource.Columns.Add("Amount");
            foreach (SalesPayment salesPayment in salesPayments.Where(x => x.SalesPaymentTypeCode == SalesPaymentType.RewardsPoint))
            {
                DataRow dataRow = dataSource.NewRow();
                // The point value is derived back from the payment's currency amount, not read
                // from a stored value.
                dataRow["RewardsPoint"] = rewardsPointController.GetEquivalentPointsForRedeem(salesPayment.Amount, PortalId);
                dataRow["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, salesPayment.Amount);
                dataSource.Rows.Add(dataRow);
            }

            RewardsPointDataList.DataSource = dataSource;
            RewardsPointDataList.DataBind();
        }

        /// <summary>
        /// Binds one row per voucher payment, showing the plain voucher code and the amount the
        /// voucher currently takes off. With no vouchers an empty table is bound.
        /// </summary>
        private void UpdateVoucher()
        {
            VoucherController voucherController = new VoucherController();
            DataTable dataSource = new DataTable();
            dataSource.Columns.Add("VoucherCode");
            dataSource.Columns.Add("Amount");
            foreach (SalesPayment salesPayment in salesPayments.Where(x => x.SalesPaymentTypeCode == SalesPaymentType.Voucher))
            {
                DataRow dataRow = dataSource.NewRow();
                // The payment holds the voucher code encrypted. It is decrypted only for display,
                // while the lookup below uses the encrypted form.
                dataRow["VoucherCode"] = Fenrotor.Security.Cryptography.StringCrypt.Decrypt(salesPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);
                Voucher voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);
                // The promotion is recalculated against the current portal, user and host address,
                // so the amount shown reflects the order as it stands now.
                voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);
                // If the calculation produced a promotion amount it is shown; otherwise the
                // voucher's own Amount is used.
                dataRow["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, voucher.PromotionAmount != null ? voucher.PromotionAmount.Value : voucher.Amount);
                dataSource.Rows.Add(dataRow);
            }

            VoucherDataList.DataSource = dataSource;
            VoucherDataList.DataBind();
        }

        /// <summary>
        /// Removes the coupon named by the button's CommandArgument, then recalculates promotion,
        /// totals, tax and shipping before saving.
        /// </summary>
        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
        {
            salesOrder.DeleteCouponCode(((LinkButton)sender).CommandArgument);
            UpdatePromotion();
            UpdateTotal();
            UpdateTax();
            // UpdateShipping also recomputes tax and saves the order, so the shipping rates
            // reflect the order after the coupon is gone.
            UpdateShipping();
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Removes the first reward-point payment found, whichever button raised the event, then
        /// refreshes everything that depends on the payment list.
        /// </summary>
        protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton linkButton = (LinkButton)sender;
            SalesPayment salesPayment = salesPayments.Where(x => x.SalesPaymentTypeCode == SalesPaymentType.RewardsPoint).FirstOrDefault();
            if (salesPayment != null)
            {
                salesPayments.Remove(salesPayment);
                UpdateRewardsPoint();
                // The session copy of the payments is overwritten right after the removal so later
                // postbacks do not bring the removed payment back.
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                // Totals are refreshed before the payment-method list and payment are rebuilt, and
                // again afterwards, so the place-order step sees totals computed after the payment
                // changes.
                UpdateTotal();
                UpdateSalesPaymentMethods();
                UpdatePayment();
                UpdateTotal();
                UpdatePlaceOrder();
            }
        }

        /// <summary>
        /// Removes the voucher payment whose encrypted code equals the button's CommandArgument. If
        /// no payment matches, nothing changes and no refresh happens.
        /// </summary>
        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton linkButton = (LinkButton)sender;
            SalesPayment salesPayment = salesPayments.Where(x => x.SalesPaymentTypeCode == SalesPaymentType.Voucher && x.VoucherCode == linkButton.CommandArgument).FirstOrDefault();
            if (salesPayment != null)
            {
                salesPayments.Remove(salesPayment);
                UpdateVoucher();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                UpdateTotal();
                UpdateSalesPaymentMethods();
                UpdatePayment();
                UpdateTotal();
                UpdatePlaceOrder();
            }
        }

        /// <summary>
        /// Saves an address to the current user's address book unless an identical one is already
        /// stored. The lookup and insert use the user field's UserID, not the userId argument.
        /// </summary>
        private void BindUserAddress(int userId, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            UserAddressController userAddressController = new UserAddressController();
            // All of the user's addresses are loaded once. Their count also decides below whether
            // a new address becomes primary.
            List<UserAddress> userAddresses = userAddressController.GetUserAddressesByUser(user.UserID).ToList();
            bool exists = false;

            foreach (UserAddress userAddress in userAddresses)
            {
                // The ten fields are compared case-insensitively, with null treated as empty. For
                // example, a stored postal code "AB1" matches an entered "ab1", and a stored null
                // subdivision matches "". CountryCode is compared without that null substitution.
                if (string.Equals(userAddress.City ?? "", city ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(userAddress.Company ?? "", company ?? "", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(userAddress.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(userAddress.Email ?? "", email ?? "", StringComparison.OrdinalIgnoreCase))
                            {
                                if (string.Equals(userAddress.FirstName ?? "", firstName ?? "", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (string.Equals(userAddress.LastName ?? "", lastName ?? "", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (string.Equals(userAddress.Phone ?? "", phone ?? "", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (string.Equals(userAddress.PostalCode ?? "", postalCode ?? "", StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (string.Equals(userAddress.Street ?? "", street ?? "", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    if (string.Equals(userAddress.SubdivisionCode ?? "", subdivisionCode ?? "", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        exists = true;
                                                        // The first full match is enough, so the loop stops
                                                        // there and no row is inserted.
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
            }

            if (!exists)
            {
                UserAddress userAddress = new UserAddress();
                userAddress.CreateDate = DateTime.UtcNow;
                userAddress.UserID = user.UserID;
                userAddress.PortalID = PortalId;
                // The first address a user saves becomes both primary billing and primary
                // shipping. Later ones are neither.
                userAddress.PrimaryBilling = userAddresses.Count == 0 ? true : false;
                userAddress.PrimaryShipping = userAddresses.Count == 0 ? true : false;
                userAddress.FirstName = firstName;
                userAddress.LastName = lastName;
                userAddress.Company = company;
                userAddress.Street = street;
                userAddress.City = city;
                userAddress.CountryCode = countryCode;
                // An empty subdivision is stored as null rather than as an empty string.
                userAddress.SubdivisionCode = subdivisionCode == "" ? null : subdivisionCode;
                // The postal code is stored trimmed and uppercased, so " ab1 " is saved as "AB1".
                userAddress.PostalCode = postalCode.Trim().ToUpper();
                userAddress.Phone = phone;
                userAddress.Email = email;
                userAddress.UpdateDate = DateTime.UtcNow;
                userAddressController.Insert(userAddress);
            }
        }

        /// <summary>
        /// Runs the configured address validation for the billing and then the shipping country. It
        /// returns false only in checkout view mode 1 when a warning was produced. A failure at
        /// severity 3 throws instead of returning.
        /// </summary>
        private bool ValidateAddress()
        {
            List<string> addressValidationWarningMessages = new List<string>();
            AddressValidationMethodController addressValidationMethodController = new AddressValidationMethodController();
            // Countries with no validation method configured are not checked at all.
            AddressValidationMethod addressValidation = addressValidationMethodController.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);
            if (addressValidation != null)
            {
                ValidationRequest validationRequest = new ValidationRequest();
                validationRequest.Address.City = BillingCityTextBox.Text;
                validationRequest.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = BillingPostalCodeTextBox.Text;
                validationRequest.Address.Street = BillingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;
                // The last request sent is cached in ViewState. If the address has not changed
                // since then, CompareTo returns 0 and the validation call and any warning are
                // skipped.
                ValidationRequest current = (ValidationRequest)ViewState["BillingValidationRequest"];
                if (current == null || validationRequest.CompareTo(current) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidation, validationRequest, PortalId);
                    // On approval the first returned address replaces the entered city, postal
                    // code, street and subdivision, so the form shows the validator's form of the
                    // address.
                    if (validationResponse.Approved)
                    {
                        if (validationResponse.Addresses.Count > 0)
                        {
                            BillingCityTextBox.Text = validationResponse.Addresses[0].City;
                            BillingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                            BillingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                            BillingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        // Suggested addresses are joined with HTML line breaks so the message
                        // lists one per line.
                        string suggestedAddresses = "";
                        foreach (Address suggestedAddress in validationResponse.Addresses)
                        {
                            suggestedAddresses += suggestedAddress.AddressSingleLine + "<br />";
                        }
                        if (addressValidation.ValidationSeverity == 3)
                        {
                            // At severity 3 the exception ends the whole review. The caller's
                            // catch block shows the message in red.
                            throw new Exception(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                        if (addressValidation.ValidationSeverity == 2)
                        {
                            // At severity 2 the failure becomes a warning, and the method
                            // continues to the shipping address.
                            addressValidationWarningMessages.Add(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                    }
                }
                // The request is cached only at severity 2. For example, address A fails, a
                // warning shows and (in view mode 1) false is returned. On the next click with the
                // same A the cache matches, no warning is produced, and true is returned, which
                // lets the customer continue.
                if (addressValidation.ValidationSeverity == 2)
                {
                    ViewState["BillingValidationRequest"] = validationRequest;
                }
            }
            // The shipping address is handled the same way, using its own ViewState key so each
            // address has its own cache.
            addressValidation = addressValidationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);
            if (addressValidation != null)
            {
                ValidationRequest validationRequest = new ValidationRequest();
                validationRequest.Address.City = ShippingCityTextBox.Text;
                validationRequest.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                validationRequest.Address.Street = ShippingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;
                ValidationRequest current = (ValidationRequest)ViewState["ShippingValidationRequest"];
                if (current == null || validationRequest.CompareTo(current) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidation, validationRequest, PortalId);
                    if (validationResponse.Approved)
                    {
                        if (validationResponse.Addresses.Count > 0)
                        {
                            ShippingCityTextBox.Text = validationResponse.Addresses[0].City;
                            ShippingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                            ShippingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                            ShippingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        string suggestedAddresses = "";
                        foreach (Address suggestedAddress in validationResponse.Addresses)
                        {
                            suggestedAddresses += suggestedAddress.AddressSingleLine + "<br />";
                        }
                        if (addressValidation.ValidationSeverity == 3)
                        {
                            throw new Exception(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                        if (addressValidation.ValidationSeverity == 2)
                        {
                            addressValidationWarningMessages.Add(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                    }
                }
                if (addressValidation.ValidationSeverity == 2)
                {
                    ViewState["ShippingValidationRequest"] = validationRequest;
                }
            }
            // Distinct keeps one copy when billing and shipping yield the same text, as when the
            // shipping address was copied from billing.
            foreach (string warningMessage in addressValidationWarningMessages.Distinct().ToList())
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, warningMessage, ModuleMessage.ModuleMessageType.YellowWarning));
            }
            // In view modes other than 1, warnings are shown but do not stop the review.
            if (Configuration.CheckoutPageViewMode == 1 && addressValidationWarningMessages.Count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Makes sure an account exists for the order, saves the requested addresses, writes the
        /// form into the order and stores it. In view mode 2 it also decides whether placing the
        /// order is allowed.
        /// </summary>
        private void CreateGuestUser()
        {
            // A UserID of zero or below means no account is attached, so a guest account is
            // created from the billing fields.
            if (user.UserID <= 0)
            {
                // The affiliate ID comes from the affiliate cookie when present. Otherwise DNN's
                // Null.NullInteger is passed.
                int affiliateId = Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID] == null ? DotNetNuke.Common.Utilities.Null.NullInteger : int.Parse(Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID].Value);
                user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, affiliateId, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);
                if (user == null)
                {
                    // A null result from guest creation is reported as a name clash. The exception
                    // ends the review through the caller's catch.
                    throw new Exception("User.UserName already exists.");
                }
            }
            else
            {
                // An existing account's profile is overwritten from the billing fields only when
                // the customer ticked the update box.
                if (UpdateUserProfileCheckBox.Checked)
                {
                    Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, PortalSettings);
                }
            }
            if (SaveBillingUserAddressCheckBox.Checked)
            {
                BindUserAddress(user.UserID, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingCompanyTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text);
            }
            // The shipping address is saved only when it was entered separately. When it matches
            // billing, the billing save already covers it.
            if (!SameAsBillingCheckBox.Checked && SaveShippingUserAddressCheckBox.Checked)
            {
                BindUserAddress(user.UserID, ShippingFirstNameTextBox.Text, ShippingLastNameTextBox.Text, ShippingCompanyTextBox.Text, ShippingStreetTextBox.Text, ShippingCityTextBox.Text, ShippingCountryDropDownList.SelectedValue, ShippingSubdivisionDropDownList.SelectedValue, ShippingPostalCodeTextBox.Text, ShippingEmailTextBox.Text, ShippingPhoneTextBox.Text);
            }
            // The order is filled from the form and saved before the checkout check, so the check
            // runs against the current data.
            UpdateSalesOrder();
            salesOrderController.Update(salesOrder);
            if (Configuration.CheckoutPageViewMode == 2)
            {
                XElement xValidationMessages = null;
                // The check fills xValidationMessages by ref with the reasons checkout is not
                // allowed. They are localized and shown as an error only when they are not empty.
                if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref xValidationMessages))
                {
                    PlaceOrderLinkButton.Enabled = true;
                }
                else
                {
                    string validationMessage = ContentLocale.GetValue(xValidationMessages);
                    if (!string.IsNullOrEmpty(validationMessage))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, validationMessage, ModuleMessage.ModuleMessageType.RedError));
                    }
                    PlaceOrderLinkButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs the review steps in order only when the page validators pass. Each early return
        /// leaves a red message and skips the scroll reset at the end.
        /// </summary>
        protected void ReviewOrderLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    // The EU VAT number check runs only when it is enabled in configuration, a
                    // number was entered and the billing country is in the EU. Otherwise any value
                    // is accepted.
                    if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) && !new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }
                    // A visible shipping section with no listed methods means no method could be
                    // priced, so the order cannot proceed.
                    if (ShippingSectionPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ShippingMethodsUndefined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }
                    if (SameAsBillingCheckBox.Checked)
                    {
                        // The billing fields are copied before validation so the shipping check
                        // and the saved order use the copied values.
                        CopyBillingAddressToShippingAddress();
                    }
                    // A false result means warnings are already on the page. The next click with
                    // the same addresses passes because of the ViewState cache.
                    if (!ValidateAddress())
                    {
                        return;
                    }
                    CreateGuestUser();
                    // This is reached only after the account and order have been saved without an
                    // exception.
                    ShowOrderReview();
                }
                catch (Exception ex)
                {
                    // Any failure, including a severity 3 address rejection or a failed guest
                    // creation, is shown to the customer and then logged without redirecting.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }
                // This runs after success and after a caught exception, but not after the early
                // returns above.
                Util.ResetScrollPosition(Page);
            }
        }

        /// <summary>
        /// Purchase-order checkout shows the purchase-order panel and hides the payment methods.
        /// </summary>
        private void SetPurchaseOrderVisible()
        {
            PurchaseOrderPanel.Visible = true;
            PaymentMethodsPanel.Visible = false;
        }

        private void SetPaymentMethodsVisible()
        {
            // Prepaid checkout always shows payment methods, and shows the purchase-order field
            // too only when configuration asks for it.
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            PaymentMethodsPanel.Visible = true;
        }

        /// <summary>
        /// Only the PaymentPrepaid value switches to payment methods. Any other selection switches
        /// to purchase-order mode.
        /// </summary>
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)Global.SalesOrderMethodType.PaymentPrepaid).ToString())
            {
                SetPaymentMethodsVisible();
            }
            else
            {
                SetPurchaseOrderVisible();
            }
            // As with removing a payment, totals are refreshed both before and after the
            // payment-method list and payment are rebuilt, and the place-order step comes last.
            UpdateTotal();
            UpdateSalesPaymentMethods();
            UpdatePayment();
            UpdateTotal();
            UpdatePlaceOrder();
        }
    }
}
