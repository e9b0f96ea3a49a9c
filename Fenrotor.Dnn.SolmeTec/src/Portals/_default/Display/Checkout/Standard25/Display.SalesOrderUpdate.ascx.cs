/*
 * Prepares and maintains the sales order set behind a checkout page. It resets the set on a new
 * page load, rebuilds each order's shipping choices for the current address, lists reward-point
 * and voucher payments, and handles the delete buttons for coupons, points and vouchers. It also
 * stores a new user address when no identical one exists and checks billing and shipping addresses
 * with a country-specific validation method. The methods share the page's salesOrderSet,
 * salesPayments and user fields. The points and voucher delete handlers follow a fixed order:
 * change salesPayments, rebind the list, write the payments to session, then recalculate payments
 * and the order and rebind promotions and payment methods.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Linq;
using System.Xml.Linq;



using DotNetNuke.Data;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;

using DotNetNuke.UI.Skins.Controls;

using Fenrotor.Business.Fenrotor.SolmeTec;
using global::Fenrotor.Web.UI.WebControls;
using global::Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Globalization.Validation;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
	public partial class Display: StorefrontPortalModuleBase
	{
        #region private void HandleNewPageLoad()
        private void HandleNewPageLoad()
        {
            // UserID is only assigned for a signed-in user with a positive ID; for anonymous
            // visitors the set keeps whatever UserID it already had.
            if (user != null && user.UserID > 0) salesOrderSet.UserID = user.UserID;
            salesOrderSet.PortalID = PortalId;
            // Status is forced back to InProgress on every call, whatever state the set was in
            // before.
            salesOrderSet.Status = SalesOrderStatuses.InProgress;

            // add an affiliate id, if available
            if (salesOrderSet.AffiliateID == null && (Request.Cookies[Global.CookieKeys.AffiliateID] != null) && Regex.Match(Request.Cookies[Global.CookieKeys.AffiliateID].Value, @"\d+").Success)
            {
                // An affiliate already on the set is never replaced; the cookie is read only while
                // AffiliateID is still null.
                salesOrderSet.AffiliateID = int.Parse(Request.Cookies[Global.CookieKeys.AffiliateID].Value);
            }

            BindCountriesAndSubdivisions();
            ApplyShippingMethods();

            // set the handling method
            HandlingMethodController hmc = new HandlingMethodController();
            foreach (SalesOrder s in salesOrderSet.SalesOrders)
            {
                // Each seller's order gets that seller's active handling method for this portal.
                HandlingMethod h = hmc.GetActiveHandlingMethodBySeller(PortalId, s.SellerID);
                // When the seller has no active handling method the ID is set to null, so an ID
                // left over from an earlier pass does not stay on the order.
                s.HandlingMethodID = (h == null) ? (int?)null : h.HandlingMethodID;
            }

            // collect dynamic form results
            XElement dynamicFormResult = new System.Xml.Linq.XElement("DynamicForm");
            // Uploaded files go into a per-portal folder under the module folder; for portal 3 the
            // path ends in "Uploads\3\".
            string absoluteUploadFolder = Request.MapPath(Global.FilePaths.ModuleFolder) + @"Uploads\" + PortalId.ToString() + @"\";
            // The list view and the placeholder both write into the same XElement, so fields from
            // both sources become children of one DynamicForm root.
            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, absoluteUploadFolder);
            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, absoluteUploadFolder);
            salesOrderSet.DynamicFormResult = dynamicFormResult;

            // clear out existing bits to ready for calculating
            CurrencyController currencyController = new CurrencyController();
            // When no cached currency is found, the set falls back to the portal's primary
            // currency with an exchange rate of 1.0, so amounts are not converted.
            Currency cachedCurrency = currencyController.GetCachedCurrency(PortalId, true);
            if (cachedCurrency == null)
            {
                salesOrderSet.CurrencyCultureCode = currencyController.GetCachedPrimaryCurrency(PortalId).CultureCode;
                salesOrderSet.ExchangeRate = 1.0m;
            }
            else
            {
                salesOrderSet.CurrencyCultureCode = cachedCurrency.CultureCode;
                salesOrderSet.ExchangeRate = cachedCurrency.ExchangeRate;
            }

            // Any earlier preferred payment is cleared so that it does not carry over into the new
            // calculation.
            salesOrderSet.PreferredUserPaymentID = null;

            // set amounts to zero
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
        #endregion

        #region private void ShipToNewAddress(...)
        /// <summary>
        /// Rebuilds the shipping choices for every order that needs shipping and binds them to the
        /// repeater. It then restores each order's earlier choice, selects a default where none is
        /// chosen, applies the selections and saves the order.
        /// </summary>
        private void ShipToNewAddress()
        {
            BindCountriesAndSubdivisions();

            ShippingMethodController smc = new ShippingMethodController();
            TaxClassController taxClassController = new TaxClassController();

            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                if (salesOrder.RequireShipping)
                {
                    // The earlier list is cleared first so that methods valid only for a previous
                    // address do not remain selectable.
                    salesOrder.AvailableShippingMethods.Clear();
                    List<ShippingMethod> shippingMethods = smc.GetActiveShippingMethodsByAvailability(salesOrder, user, Request.UserHostAddress, PortalId);
                    // Rates are estimated with an empty payment list, so no payments on the order
                    // affect these estimates.
                    smc.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), user, Request.UserHostAddress, PortalId);
                    foreach (ShippingMethod sm in shippingMethods)
                    {
                        // A method whose EstimatedRate is null is left out, so only methods with a
                        // rate appear as choices. This also keeps the later EstimatedRate.Value
                        // read from failing.
                        if (sm.EstimatedRate != null)
                        {
                            // The shipping tax is estimated for the method only when prices are
                            // shown tax-included.
                            if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModes.TaxIncluded)
                                taxClassController.EstimateShippingTax(sm, salesOrder, PortalId, user);

                            salesOrder.AvailableShippingMethods.Add(sm);
                        }
                    }
                }
            }

            // Builds one repeater item per order that needs shipping. The shop name is blank when
            // the order has no seller. Each rate is labelled "name (+rate)", for example "Ground
            // (+5.00)", with the amount formatted by the currency controller for this portal.
            var qry = salesOrderSet.SalesOrders.Where(so => so.RequireShipping == true).Select(so => new {
                ShopName = so.SellerID.HasValue ? Fenrotor.Data.Dnn.ContentLocale.GetValue(so.Seller.Name) : "",
                SalesOrderID = so.SalesOrderID,
                ShippingRates = so.AvailableShippingMethods.Select(sm => new {
                    ShippingMethodID = sm.ShippingMethodID,
                    DisplayName = string.Format("{0} (+{1})", Fenrotor.Data.Dnn.ContentLocale.GetValue(sm.Name), Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value))
                })
            });
            ShippingMethodRepeater.DataSource = qry;
            ShippingMethodRepeater.DataBind();

            ShippingMethodSelectionPanel.Visible = true;

            // select the default shipping method
            List<RadioButtonList> radList = new List<RadioButtonList>();
            // Collects every RadioButtonList nested anywhere inside the repeater, one per bound
            // order, so they can be matched against orders below.
            global::Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType<RadioButtonList>(radList, ShippingMethodRepeater);
            foreach (SalesOrder SalesOrder in salesOrderSet.SalesOrders)
            {
                if (SalesOrder.RequireShipping && SalesOrder.ShippingMethodID != null)
                {
                    foreach (RadioButtonList rbl in radList)
                    {
                        // Item values take the form "SalesOrderID|ShippingMethodID", for example
                        // "12|4". Only the list that contains that value gets it selected, so each
                        // order's earlier choice lands in its own list.
                        if (rbl.Items.FindByValue(SalesOrder.SalesOrderID + "|" + SalesOrder.ShippingMethodID) != null)
                        {
                            rbl.SelectedValue = SalesOrder.SalesOrderID + "|" + SalesOrder.ShippingMethodID;
                        }
                    }
                }
            }

            // make sure that a selection is made in all shipping selection drop down list
            foreach (RadioButtonList rbl in radList)
            {
                // A list that has items but no selection gets its first item, so no order that has
                // shipping options is left without one.
                if (rbl.Items.Count > 0 && rbl.SelectedIndex < 0) rbl.SelectedIndex = 0;
            }

            ApplyShippingMethods();
            // The order is saved after ApplyShippingMethods so that the stored order holds the
            // methods just selected.
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }
        #endregion

        #region private void BindRewardPointPayments()
        private void BindRewardPointPayments()
        {
            // The table is bound as plain strings. With no points payments it stays empty and the
            // list shows no rows.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Points");
            dataTable.Columns.Add("Amount");

            var q = from p in salesPayments
                    where p.PaymentMethod == (int)PaymentMethods.Points
                    select p;

            foreach(SalesPayment p in q.ToList())
            {
                DataRow row = dataTable.NewRow();
                // Each points payment is shown both as its point equivalent, as computed by the
                // rewards point controller, and as a formatted currency amount.
                row["Points"] = rewardsPointController.GetEquivalentPointsForRedeem(p.Amount, PortalId);
                row["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, p.Amount);
                dataTable.Rows.Add(row);                
            }

            RewardsPointDataList.DataSource = dataTable;
            RewardsPointDataList.DataBind();
        }
        #endregion

        #region private void BindVoucherPayments()
        private void BindVoucherPayments()
        {
            VoucherController voucherController = new VoucherController();

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("VoucherCode");
            dataTable.Columns.Add("Amount");

            var q = from p in salesPayments
                    where p.PaymentMethod == (int)PaymentMethods.Voucher
                    select p;

            foreach(SalesPayment p in q.ToList())
            { 
                DataRow row = dataTable.NewRow();

                // The stored voucher code is encrypted; it is decrypted here only for display.
                row["VoucherCode"] = StringCrypt.Decrypt(p.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

                // The lookup uses the encrypted code as stored. The promotion is then calculated
                // for this portal, user and client address before the amount is read.
                Voucher v = voucherController.GetVoucherByEncryptedCode(p.VoucherCode);
                voucherController.CalculateVoucherPromotion(v, PortalId, user, Request.UserHostAddress);

                // The calculated promotion amount is shown when present; otherwise the voucher's
                // own Amount is shown.
                row["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, (v.PromotionAmount != null) ? v.PromotionAmount.Value : v.Amount);
                dataTable.Rows.Add(row);
            }

            VoucherDataList.DataSource = dataTable;
            VoucherDataList.DataBind();
        }
        #endregion
        /// <summary>
        /// The button's CommandArgument carries the coupon code to delete. ShipToNewAddress runs
        /// after ApplyShippingMethods; it rebuilds the shipping choices, applies them and saves the
        /// order itself before the final Update.
        /// </summary>
        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton btn = (LinkButton)sender;
            salesOrderSet.DeleteCouponCode(btn.CommandArgument);
            BindCoupons();
            BindPromotions();
            ApplyShippingMethods();
            ShipToNewAddress();
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton btn = (LinkButton)sender;
            // Only the first points payment is removed, and the button's CommandArgument is not
            // consulted. When there is none, nothing changes.
            SalesPayment q = salesPayments.Where(p => p.PaymentMethod == (int)PaymentMethods.Points).FirstOrDefault();
            if (q != null)
            {
                salesPayments.Remove(q);
                BindRewardPointPayments();
                // The session copy is updated right after the removal so later reads of the
                // session see the payment gone. BindPromotions runs both before and after the
                // recalculation.
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                BindPromotions();

                CalculateSalesPayments();
                CalculateOrder();
                BindPromotions();
                BindPaymentMethods();
            }
        }

        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton btn = (LinkButton)sender;
            // CommandArgument is compared with the stored VoucherCode, which is the encrypted form
            // used for lookup in BindVoucherPayments. Only the first match is removed; with no
            // match nothing changes.
            SalesPayment q = salesPayments.Where(p => p.PaymentMethod == (int)PaymentMethods.Voucher).Where(p => p.VoucherCode == btn.CommandArgument).FirstOrDefault();
            if (q != null)
            {
                salesPayments.Remove(q);
                BindVoucherPayments();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                BindPromotions();

                CalculateSalesPayments();
                CalculateOrder();
                BindPromotions();
                BindPaymentMethods();
            }
        }

        #region private void UpdateUserAddress(...)
        /// <summary>
        /// Updates the user address.
        /// </summary>
        private void UpdateUserAddress(int userAddressID, 
            string firstName, string lastName, string company,
            string street, string city, string countryCode, string subdivisionCode, string postalCode,
            string email, string phone)
        {
            // Reads all of the user's saved addresses; user must be non-null here, as its UserID
            // is read directly.
            UserAddressController uac = new UserAddressController();
            List<UserAddress> currentUserAddresses = uac.GetUserAddressesByUser(user.UserID).ToList<UserAddress>();
            bool addressExists = false;

            // find out if this address belongs to the user already
            foreach (UserAddress ua in currentUserAddresses)
            {
                // An address counts as existing only when every field matches, ignoring case. Null
                // is treated as an empty string in each comparison except CountryCode, which is
                // compared without that substitution. For example, "Main St" and "MAIN ST" match,
                // and a null company matches an empty one.
                if (string.Equals(ua.City ?? "", city ?? "", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(ua.Company ?? "", company ?? "", System.StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(ua.CountryCode, countryCode, System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(ua.Email ?? "", email ?? "", System.StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(ua.FirstName ?? "", firstName ?? "", System.StringComparison.OrdinalIgnoreCase))
                            {
                                if (string.Equals(ua.LastName ?? "", lastName ?? "", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    if (string.Equals(ua.Phone ?? "", phone ?? "", System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (string.Equals(ua.PostalCode ?? "", postalCode ?? "", System.StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (string.Equals(ua.Street ?? "", street ?? "", System.StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (string.Equals(ua.SubdivisionCode ?? "", subdivisionCode ?? "", System.StringComparison.OrdinalIgnoreCase))
                                                {
                                                    addressExists = true;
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

            // A new address becomes primary for both billing and shipping only when it is the
            // user's first address.
            if (!addressExists)
            {
                // The stored copy is normalized: an empty subdivision is saved as null, and the
                // postal code is trimmed and upper-cased, so " k1a 0b1 " becomes "K1A 0B1".
                UserAddress userAddress = new UserAddress
                {
                    CreateDate = DateTime.UtcNow,
                    UserID = user.UserID,
                    PortalID = PortalId,

                    PrimaryBilling = (currentUserAddresses.Count == 0) ? true : false,
                    PrimaryShipping = (currentUserAddresses.Count == 0) ? true : false,

                    FirstName = firstName,
                    LastName = lastName,
                    Company = company,
                    Street = street,
                    City = city,
                    CountryCode = countryCode,
                    SubdivisionCode = (subdivisionCode == "") ? null : subdivisionCode,
                    PostalCode = postalCode.Trim().ToUpper(),
                    Phone = phone,
                    Email = email,
                    UpdateDate = DateTime.UtcNow
                };
                uac.Insert(userAddress);
            }
        }
        #endregion


        #region private bool InvokeAddressValidation()
        /// <summary>
        /// Checks the billing address and then the shipping address, each against the validation
        /// method set up for its country; a country with no method is not checked. Exception
        /// severity throws on a rejected address. Warning severity collects a message and returns
        /// false only in single-page view mode.
        /// </summary>
        private bool InvokeAddressValidation()
        {
            // create a list to hold seller messages
            List<string> ValidationMessages = new List<string>();

            #region check billing
            AddressValidationMethodController avmc = new AddressValidationMethodController();
            AddressValidationMethod avm = avmc.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);
            if (avm != null)
            {
                ValidationRequest vr = new ValidationRequest();
                vr.Address.City = BillingCityTextBox.Text;
                vr.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                vr.Address.PostalCode = BillingPostalCodeTextBox.Text;
                vr.Address.Street = BillingStreetTextBox.Text;
                vr.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;

                // Holds the request sent on an earlier call, kept in ViewState so that unchanged
                // addresses are not sent to the provider again.
                ValidationRequest vrOld = (ValidationRequest)ViewState["BillingValidationRequest"];

                // only send the validation request to the provider if the address has changed since the last time
                // this method was called or if the address has not been validated before
                if (vrOld == null || vr.CompareTo(vrOld) != 0)
                {
                    ValidationResponse vresp = avmc.Validate(avm, vr, PortalId);
                    // On approval the first suggested address overwrites the billing fields, so
                    // the form shows the provider's normalized form.
                    if (vresp.Approved)
                    {
                        if (vresp.Addresses.Count > 0)
                        {
                            BillingCityTextBox.Text = vresp.Addresses[0].City;
                            BillingPostalCodeTextBox.Text = vresp.Addresses[0].PostalCode;
                            BillingStreetTextBox.Text = vresp.Addresses[0].Street;
                            BillingSubdivisionDropDownList.SelectedValue = vresp.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        string suggestions = "";
                        // All suggested addresses are joined into one string, each followed by a
                        // line break tag, for the localized message.
                        foreach (Address suggestedAddress in vresp.Addresses) suggestions += suggestedAddress.AddressSingleLine + "<br />";

                        if (avm.ValidationSeverity == (int)AddressValidationSeverities.Exception)
                        {
                            // The localized format takes the submitted address line, the
                            // provider's message and the suggestions as arguments 0, 1 and 2.
                            throw new Exception(
                                string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile),
                                    vr.Address.AddressSingleLine,
                                    vresp.Message,
                                    suggestions
                                ));

                        }
                        else if (avm.ValidationSeverity == (int)AddressValidationSeverities.Warning)
                        {
                            ValidationMessages.Add(
                                string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile),
                                    vr.Address.AddressSingleLine,
                                    vresp.Message,
                                    suggestions
                                    ));
                        }
                    }
                }

                // The request is remembered only at Warning severity. Resubmitting an unchanged
                // address skips validation, so no warning is added and the customer can proceed.
                // At Exception severity nothing is stored, so the address is validated again on
                // every call.
                if (avm.ValidationSeverity == (int)AddressValidationSeverities.Warning)
                {
                    ViewState["BillingValidationRequest"] = vr;
                }

            }
            #endregion

            #region check shipping
            // Shipping goes through the same steps as billing with its own fields and its own
            // ViewState key, reusing the same controller.
            avm = avmc.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);

            if (avm != null)
            {
                ValidationRequest vr = new ValidationRequest();
                vr.Address.City = ShippingCityTextBox.Text;
                vr.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                vr.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                vr.Address.Street = ShippingStreetTextBox.Text;
                vr.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                ValidationRequest vrOld = (ValidationRequest)ViewState["ShippingValidationRequest"];

                // only send the validation request to the provider if the address has changed since the last time
                // this method was called or if the address has not been validated before
                if (vrOld == null || vr.CompareTo(vrOld) != 0)
                {
                    ValidationResponse vresp = avmc.Validate(avm, vr, PortalId);
                    if (vresp.Approved)
                    {
                        if (vresp.Addresses.Count > 0)
                        {
                            ShippingCityTextBox.Text = vresp.Addresses[0].City;
                            ShippingPostalCodeTextBox.Text = vresp.Addresses[0].PostalCode;
                            ShippingStreetTextBox.Text = vresp.Addresses[0].Street;
                            ShippingSubdivisionDropDownList.SelectedValue = vresp.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        string suggestions = "";
                        foreach (Address suggestedAddress in vresp.Addresses) suggestions += suggestedAddress.AddressSingleLine + "<br />";

                        if (avm.ValidationSeverity == (int)AddressValidationSeverities.Exception)
                        {
                            throw new Exception(
                                string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile),
                                    vr.Address.AddressSingleLine,
                                    vresp.Message,
                                    suggestions
                                    ));
                        }
                        else if (avm.ValidationSeverity == (int)AddressValidationSeverities.Warning)
                        {
                            ValidationMessages.Add(
                                string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile),
                                    vr.Address.AddressSingleLine,
                                    vresp.Message,
                                    suggestions
                                    ));
                        }
                    }
                }

                if (avm.ValidationSeverity == (int)AddressValidationSeverities.Warning)
                {
                    ViewState["ShippingValidationRequest"] = vr;
                }
            }
            #endregion

            // Distinct keeps identical billing and shipping warnings from being shown twice.
            foreach (string message in ValidationMessages.Distinct())
            {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
            }

            // In any other view mode the method returns true even when warnings were added; the
            // messages are still shown.
            if (Configuration.CheckoutPageViewMode == (int)CheckoutPageViewModes.SinglePage && ValidationMessages.Count > 0) return false;
            return true;
        }
        #endregion

    }
}
