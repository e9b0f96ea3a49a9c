/*
 * Partial code-behind for a checkout display control that fills and keeps the shared sales order
 * set up to date as the shopper moves through checkout. InitializeSalesOrderSet first fills the
 * set from the signed-in user, the affiliate cookie, the dynamic form answers and the current
 * currency, and zeroes its calculated amounts. AssignShippingMethods then loads the shipping
 * choices for each order that needs shipping and rebinds the radio lists. The remove handlers for
 * coupons, rewards points and vouchers change salesOrderSet or salesPayments, then rebind and
 * recalculate before saving. SaveUserAddress and ValidateAddresses handle the address book and
 * external address checks, and ValidationRequest values kept in ViewState stop the same address
 * from being checked twice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.ComponentModel;
using Fenrotor.Data.Dnn;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Globalization.Validation;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Entities.Users;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Procedures

        /// <summary>
        /// Fills salesOrderSet with everything known before any shipping, tax or handling is worked
        /// out, so it is meant to run before AssignShippingMethods and the calculation step. Each
        /// calculated amount is set back to zero at the end, so totals from an earlier pass never
        /// carry over.
        /// </summary>
        private void InitializeSalesOrderSet()
        {
            // user

            if (user != null
                && user.UserID > 0)
            {
                // Anonymous visitors and user IDs of zero or less leave UserID unchanged.
                salesOrderSet.UserID = user.UserID;
            }

            // general

            salesOrderSet.PortalID = PortalId;
            salesOrderSet.Status = 7;

            // affiliate

            if (!salesOrderSet.AffiliateID.HasValue
                && Request.Cookies[CookieKeys.AffiliateID] != null
                && System.Text.RegularExpressions.Regex.Match(Request.Cookies[CookieKeys.AffiliateID].Value, @"^\d{1,5}$").Success)
            {
                // An affiliate ID already on the set is never replaced by the cookie. The regex
                // allows one to five digits only, so the parse cannot fail or overflow; the
                // largest value it lets through is 99999.
                salesOrderSet.AffiliateID = int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);
            }

            // Addresses are copied onto the set before the shared values, so anything derived from
            // them sees the current addresses.
            UpdateSalesOrderSetAddresses();

            UpdateSalesOrderSetShared();

            // handling method

            HandlingMethodController handlingmethodController = new HandlingMethodController();

            // Each order in the set may have a different seller, so the active handling method is
            // looked up per seller. A seller with no active method leaves that order's
            // HandlingMethodID null.
            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                HandlingMethod handlingMethod = handlingmethodController.GetActiveHandlingMethodBySeller(PortalId, salesOrder.SellerID);
                salesOrder.HandlingMethodID = handlingMethod != null ? handlingMethod.HandlingMethodID : (int?)null;
            }

            // dynamic result file

            XElement dynamicFormResult = new XElement("DynamicFormResult");

            string dynamicFormResultFilePath = Request.MapPath(FilePaths.ModuleFolder) + "DynamicForms" + Path.DirectorySeparatorChar + PortalId + Path.DirectorySeparatorChar + DynamicFormResultFileName;

            // Both the list view and the placeholder write into the same XElement, so the stored
            // result holds the answers from both containers.
            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, dynamicFormResultFilePath);
            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, dynamicFormResultFilePath);

            salesOrderSet.DynamicFormResult = dynamicFormResult;

            // currency

            CurrencyController currencyController = new CurrencyController();
            Currency currency = currencyController.GetCachedCurrency(PortalId, true);

            // With no cached currency for the portal, the set falls back to the primary currency's
            // culture code and an exchange rate of 1.0, so amounts stay unconverted.
            if (currency == null)
            {
                salesOrderSet.CurrencyCultureCode = currencyController.GetCachedPrimaryCurrency(PortalId).CultureCode;
                salesOrderSet.ExchangeRate = 1.0M;
            }
            else
            {
                salesOrderSet.CurrencyCultureCode = currency.CultureCode;
                salesOrderSet.ExchangeRate = currency.ExchangeRate;
            }

            // preferrerUserPaymentID

            salesOrderSet.PreferredUserPaymentID = null;

            // calculated values

            salesOrderSet.HandlingAmount = 0;
            salesOrderSet.ShippingAmount = 0;
            salesOrderSet.TaxAmount1 = 0;
            salesOrderSet.TaxAmount2 = 0;
            salesOrderSet.TaxAmount3 = 0;
            salesOrderSet.TaxAmount4 = 0;
            salesOrderSet.TaxAmount5 = 0;
            salesOrderSet.ShippingDiscountAmount = 0;
            salesOrderSet.HandlingDiscountAmount = 0;
            salesOrderSet.TaxDiscountAmount = 0;
        }

        /// <summary>
        /// Rebuilds the shipping choices for every order that needs shipping, binds them to
        /// ShippingMethodRepeater and restores the shopper's earlier picks. Addresses are refreshed
        /// first because availability and rate estimates depend on them, and the set is saved
        /// through salesOrderController at the end.
        /// </summary>
        private void AssignShippingMethods()
        {
            UpdateSalesOrderSetAddresses();

            ShippingMethodController shippingmethodController = new ShippingMethodController();
            TaxClassController taxclassController = new TaxClassController();

            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                if (salesOrder.RequireShipping)
                {
                    // The list is cleared before it is refilled, so calling this again after an
                    // address change leaves no stale methods from the last pass.
                    salesOrder.AvailableShippingMethods.Clear();

                    List<ShippingMethod> shippingmethods = shippingmethodController.GetActiveShippingMethodsByAvailability(salesOrder, user, Request.UserHostAddress, PortalId);

                    // Rates are estimated with an empty payment list, so no payment already
                    // applied affects the estimate.
                    shippingmethodController.EstimateShippingRates(shippingmethods, salesOrder, new List<SalesPayment>(), user, Request.UserHostAddress, PortalId);

                    foreach (ShippingMethod shippingmethod in shippingmethods)
                    {
                        // Methods that got no estimated rate are left out of the choices, so an
                        // order may end up with no available method and its radio list with no
                        // items.
                        if (shippingmethod.EstimatedRate != null)
                        {
                            // Shipping tax is estimated per method only when the price display
                            // mode is 2.
                            if (Configuration.GeneralPriceDisplayMode == 2)
                            {
                                taxclassController.EstimateShippingTax(shippingmethod, salesOrder, PortalId, user);
                            }

                            salesOrder.AvailableShippingMethods.Add(shippingmethod);
                        }
                    }
                }
            }

            // binding

            var shippingMethodBindings = from so in salesOrderSet.SalesOrders
                                         where so.RequireShipping
                                         select CreateShippingMethodBinding(so);

            // Only orders that need shipping get a binding, so the repeater has one entry for each
            // such order, in the order of salesOrderSet.SalesOrders.
            ShippingMethodRepeater.DataSource = shippingMethodBindings;
            ShippingMethodRepeater.DataBind();

            ShippingMethodSelectionPanel.Visible = true;

            // restoring

            List<RadioButtonList> radioButtonLists = new List<RadioButtonList>();
            // The radio lists are found after DataBind, because the repeater only creates them
            // during binding.
            Util.FindControlsRecursiveByMatchingType<RadioButtonList>(radioButtonLists, ShippingMethodRepeater);

            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                if (salesOrder.RequireShipping)
                {
                    if (salesOrder.ShippingMethodID != null)
                    {
                        foreach (RadioButtonList radioButtonList in radioButtonLists)
                        {
                            // Each radio item value is the order ID, the separator and the method
                            // ID, for example order 12 with method 3 gives "12", the separator,
                            // "3". Since the order ID is part of the value, only the list for that
                            // order can match, even though every list is searched.
                            if (radioButtonList.Items.FindByValue(salesOrder.SalesOrderID.ToString() + ShippingMethodValueSeparator + salesOrder.ShippingMethodID.ToString()) != null)
                            {
                                radioButtonList.SelectedValue = salesOrder.SalesOrderID.ToString() + ShippingMethodValueSeparator + salesOrder.ShippingMethodID.ToString();
                            }
                        }
                    }
                }
            }

            // Any list that still has no selection, such as one for an order with no saved method
            // or whose saved method is gone, selects its first item, so every non-empty list
            // always has a choice.
            foreach (RadioButtonList radioButtonList in radioButtonLists)
            {
                if (radioButtonList.Items.Count > 0 && radioButtonList.SelectedIndex < 0)
                {
                    radioButtonList.SelectedIndex = 0;
                }
            }

            // update instances

            UpdateSalesOrderSetShared();

            // The set is saved only after the shared values are updated again, so the stored order
            // matches the newly bound choices.
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        /// <summary>
        /// Rebuilds the rewards point list from salesPayments, one row for each payment with method
        /// 16. The rows exist only for display and change nothing in the payments.
        /// </summary>
        private void RestoreRewardsPoints()
        {
            DataTable rewardsPointTable = new DataTable();
            rewardsPointTable.Columns.Add("SalesPaymentID");
            rewardsPointTable.Columns.Add("PaymentAmountFormatted");

            foreach (SalesPayment salesPayment in salesPayments.Where(p => p.PaymentMethod == 16))
            {
                DataRow row = rewardsPointTable.NewRow();
                // The SalesPaymentID column receives the number of points equal to the payment
                // amount, not the payment's ID.
                row["SalesPaymentID"] = rewardsPointController.GetEquivalentPointsForRedeem(salesPayment.Amount, PortalId);
                row["PaymentAmountFormatted"] = CurrencyController.Instance.FormatCurrency(PortalId, salesPayment.Amount);

                rewardsPointTable.Rows.Add(row);
            }

            RewardsPointDataList.DataSource = rewardsPointTable;
            RewardsPointDataList.DataBind();
        }

        /// <summary>
        /// Rebuilds the voucher list from salesPayments, one row for each payment with method 10,
        /// showing the voucher's code and its current value.
        /// </summary>
        private void RestoreVouchers()
        {
            VoucherController voucherController = new VoucherController();

            DataTable voucherTable = new DataTable();
            voucherTable.Columns.Add("EncryptedCode");
            voucherTable.Columns.Add("AmountFormatted");

            foreach (SalesPayment salesPayment in salesPayments.Where(p => p.PaymentMethod == 10))
            {
                DataRow row = voucherTable.NewRow();
                // The EncryptedCode column receives the stored voucher code after decrypting it
                // with the configured key.
                row["EncryptedCode"] = StringCrypt.Decrypt(salesPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

                Voucher voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);
                voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                // The promotion amount is recalculated for the current user and IP before display.
                // When it is null, the voucher's own Amount is shown instead.
                row["AmountFormatted"] = CurrencyController.Instance.FormatCurrency(PortalId, voucher.PromotionAmount ?? voucher.Amount);

                voucherTable.Rows.Add(row);
            }

            VoucherDataList.DataSource = voucherTable;
            VoucherDataList.DataBind();
        }

        #endregion

        #region Events

        /// <summary>
        /// Removes the coupon named in the button's CommandArgument, then rebinds the cart,
        /// recalculates, refreshes the shared values and reloads the shipping choices. This order
        /// matters because shipping rates depend on the totals just recalculated.
        /// </summary>
        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
        {
            // update instances

            LinkButton linkButton = (LinkButton)sender;

            salesOrderSet.DeleteCouponCode(linkButton.CommandArgument);

            BindDataRepeater();
            CalculateSalesOrderSet();
            UpdateSalesOrderSetShared();
            // AssignShippingMethods already saves the set once, and the update below saves it
            // again after it has run.
            AssignShippingMethods();

            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        /// <summary>
        /// Removes the first payment with method 16 from salesPayments and, if one was found,
        /// rebuilds the rewards list, stores the new payment list in the session and refreshes the
        /// payment methods, the summary and the receipt panel. When no such payment exists nothing
        /// happens, and not even the list is rebuilt.
        /// </summary>
        protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            // update instances

            LinkButton linkButton = (LinkButton)sender;

            SalesPayment deletedSalesPayment = salesPayments.Where(p => p.PaymentMethod == 16).FirstOrDefault();

            if (deletedSalesPayment != null)
            {
                salesPayments.Remove(deletedSalesPayment);

                RestoreRewardsPoints();

                // re-apply payment conditions

                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                // The set is calculated before and again after the payment methods and order
                // summary are rebound, so the final totals come after the rebinding.
                CalculateSalesOrderSet();
                BindPaymentMethods();
                BindOrderSummary();
                CalculateSalesOrderSet();
                RestoreReceiptPanel();
            }
        }

        /// <summary>
        /// Works like the rewards point handler, but removes only the voucher payment whose code
        /// equals the button's CommandArgument. A null VoucherCode is treated as an empty string,
        /// so it matches only an empty argument.
        /// </summary>
        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            // update instances

            LinkButton linkButton = (LinkButton)sender;

            SalesPayment deletedSalesPayment = salesPayments.Where(p => p.PaymentMethod == 10 && (p.VoucherCode ?? "") == linkButton.CommandArgument).FirstOrDefault();

            if (deletedSalesPayment != null)
            {
                salesPayments.Remove(deletedSalesPayment);

                RestoreVouchers();

                // re-apply payment conditions

                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                CalculateSalesOrderSet();
                BindPaymentMethods();
                BindOrderSummary();
                CalculateSalesOrderSet();
                RestoreReceiptPanel();
            }
        }

        #endregion

        #region Procedures

        /// <summary>
        /// Adds the given address to the current user's address book unless an entry already
        /// matches it. Only the first address a user saves becomes their primary billing and
        /// shipping address.
        /// </summary>
        private void SaveUserAddress(int userId, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            // if not a new address

            UserAddressController userAddressController = new UserAddressController();
            // The lookup uses user.UserID, so user must not be null when this is called.
            List<UserAddress> userAddresses = userAddressController.GetUserAddressesByUser(user.UserID).ToList();

            bool found = false;

            // Every field must match for an address to count as a duplicate. Each comparison
            // ignores case and treats null as empty, so "Main St" matches "main st" and a null
            // company matches "".
            foreach (UserAddress userAddress in userAddresses)
            {
                if (string.Equals(userAddress.City ?? "", city ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(userAddress.Company ?? "", company ?? "", StringComparison.OrdinalIgnoreCase))
                    {
                        // Unlike the other fields, the country codes are compared without the
                        // null-to-empty step, so a null and an empty country code do not match.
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
            }

            if (!found)
            {
                // The stored values are normalized: an empty subdivision becomes null, and the
                // postal code is trimmed and upper-cased, so " ab1 2cd " is saved as "AB1 2CD". A
                // null postalCode would throw here.
                UserAddress userAddress = new UserAddress
                {
                    CreateDate = DateTime.UtcNow,
                    UserID = user.UserID,
                    PortalID = PortalId,
                    PrimaryBilling = userAddresses.Count == 0 ? true : false,
                    PrimaryShipping = userAddresses.Count == 0 ? true : false,
                    FirstName = firstName,
                    LastName = lastName,
                    Company = company,
                    Street = street,
                    City = city,
                    CountryCode = countryCode,
                    SubdivisionCode = subdivisionCode == "" ? null : subdivisionCode,
                    PostalCode = postalCode.Trim().ToUpper(),
                    Phone = phone,
                    Email = email,
                    UpdateDate = DateTime.UtcNow
                };

                userAddressController.Insert(userAddress);
            }
        }

        /// <summary>
        /// Checks the billing address, then the shipping address, with the validation method set up
        /// for each one's country, and skips any country that has none. An approved response copies
        /// its first suggested address back into the form fields. A rejected one with severity 3
        /// throws, and with severity 2 it adds a warning. It returns false only when warnings exist
        /// and CheckoutPageViewMode is 1.
        /// </summary>
        private bool ValidateAddresses()
        {
            // billing address

            List<string> messages = new List<string>();

            AddressValidationMethodController addressValidationMethodController = new AddressValidationMethodController();
            AddressValidationMethod addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);

            if (addressValidationMethod != null)
            {
                ValidationRequest validationRequest = new ValidationRequest();
                validationRequest.Address.City = BillingCityTextBox.Text;
                validationRequest.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = BillingPostalCodeTextBox.Text;
                validationRequest.Address.Street = BillingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;

                // v41 holds the last billing request that was checked. An identical request skips
                // the external call, so its warning is not added again.
                ValidationRequest lastValidationRequest = (ValidationRequest)ViewState["v41"];

                // Worked case with severity 2: the first submit of an invalid address adds a
                // warning and stores the request, so the method returns false in view mode 1.
                // Resubmitting the same address unchanged skips validation, adds no message and
                // returns true, so the shopper can go on after seeing the warning once.
                if (lastValidationRequest == null || validationRequest.CompareTo(lastValidationRequest) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, PortalId);

                    // Copying the first suggestion back into the fields changes what the shopper
                    // sees on the next postback, even though the request already checked was built
                    // from the old values.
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
                        string addressSuggestions = "";

                        foreach (Address address in validationResponse.Addresses)
                        {
                            addressSuggestions = addressSuggestions + address.AddressSingleLine + "<br>";
                        }

                        // Severities other than 2 and 3 add no message for a rejected address, and
                        // the rejection then has no effect.
                        if (addressValidationMethod.ValidationSeverity == 3)
                        {
                            throw new Exception(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, addressSuggestions));
                        }
                        else if (addressValidationMethod.ValidationSeverity == 2)
                        {
                            messages.Add(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, addressSuggestions));
                        }
                    }
                }

                // Only severity 2 remembers the request, so severity 3 addresses are checked again
                // on every call.
                if (addressValidationMethod.ValidationSeverity == 2)
                {
                    ViewState["v41"] = validationRequest;
                }
            }

            // shipping address

            addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);

            // Works like the billing block, but reads the shipping fields and stores its last
            // request under v42.
            if (addressValidationMethod != null)
            {
                ValidationRequest validationRequest = new ValidationRequest();
                validationRequest.Address.City = ShippingCityTextBox.Text;
                validationRequest.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                validationRequest.Address.Street = ShippingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                ValidationRequest lastValidationRequest = (ValidationRequest)ViewState["v42"];

                if (lastValidationRequest == null || validationRequest.CompareTo(lastValidationRequest) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, PortalId);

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
                        string addressSuggestions = "";

                        foreach (Address address in validationResponse.Addresses)
                        {
                            addressSuggestions = addressSuggestions + address.AddressSingleLine + "<br>";
                        }

                        if (addressValidationMethod.ValidationSeverity == 3)
                        {
                            throw new Exception(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, addressSuggestions));
                        }
                        else if (addressValidationMethod.ValidationSeverity == 2)
                        {
                            messages.Add(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, addressSuggestions));
                        }
                    }
                }

                if (addressValidationMethod.ValidationSeverity == 2)
                {
                    ViewState["v42"] = validationRequest;
                }
            }

            // messages

            foreach (string message in messages.Distinct())
            {
                // Distinct only removes exact duplicate text, which happens when billing and
                // shipping are the same rejected address with the same response.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, message, ModuleMessage.ModuleMessageType.YellowWarning));
            }

            // return

            if (Configuration.CheckoutPageViewMode == 1 && messages.Count > 0)
            {
                // In view modes other than 1 the warnings are still shown, but the method returns
                // true.
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion
    }
}
