/*
 * Handles the postback events of a checkout page: placing the order, going back to the cart or
 * billing step, filling the billing or shipping form from a saved address, and applying coupons,
 * rewards points and vouchers. The handlers share page-level state (the current salesOrder, the
 * salesPayments list and the user) and change it in place, then re-run the binding and calculation
 * helpers so the page shows the new amounts. Validation failures and caught exceptions become
 * yellow warning messages in MessagePlaceHolder instead of leaving the page. When the billing
 * address changes and SameAsBillingCheckBox is checked, the shipping fields are refreshed from
 * billing and the VAT exemption checkbox state is recalculated.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Linq;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Places the order only when the checkout view mode is 1; in any other mode a valid page
        /// just moves to the next step. Each failed check, and any caught exception, returns before
        /// NavigateForward, so the customer stays on the current step.
        /// </summary>
        protected void PlaceOrderLinkButton_Click(object sender, EventArgs e)
        {
            // Page.IsValid reflects the page's validators, so an invalid submit does nothing and
            // shows the validators' own messages.
            if (Page.IsValid)
            {
                Util.ResetScrollPosition(Page);

                // The checks run in a fixed order: the tax number, then whether shipping methods
                // exist, then the billing-to-shipping copy, then the inventory check, and only
                // then PlaceOrder.
                if (Configuration.CheckoutPageViewMode == 1)
                {
                    try
                    {
                        // If the Business Tax Number is valid for the billing company under European Taxation Scheme
                        if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) && !new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            return;
                        }
                        // If there is no Shipping Method selected for Standard Checkout
                        else if (ShippingSectionPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                            return;
                        }
                        else
                        {
                            // Copy the billing information from the first step to shipping information
                            if (SameAsBillingCheckBox.Checked)
                            {
                                // The copy runs before the inventory check and PlaceOrder, so both
                                // see the billing address as the shipping address.
                                CopyBillingToShipping();
                            }

                            // Perform inventory validation before placing the Sales Order if needed
                            if (!PerformOolInventoryValidation())
                            {
                                // Prevent the Sales Order from being placed
                                return;
                            }

                            // Place the Sales Order in the storefront standard way
                            PlaceOrder(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is shown to the customer, and DotNetNuke also logs
                        // it; the false argument keeps the module's normal exception display from
                        // replacing the page.
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.YellowWarning));
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                        return;
                    }
                }

                // This is reached only when validation passed and, in mode 1, PlaceOrder completed
                // without throwing.
                NavigateForward(false);
            }
        }

        protected void ViewCartLinkButton_Click(object sender, EventArgs e)
        {
            // Redirect to the Cart page
            RedirectToCartPage();
        }

        protected void EditCartLinkButton_Click(object sender, EventArgs e)
        {
            // Redirect to the Cart page
            RedirectToCartPage();
        }

        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            // Redirect to the Cart page
            RedirectToCartPage();
        }

        /// <summary>
        /// Looks up the tab that hosts the Cart module and redirects only when the customer is not
        /// already on it, so a cart view on the same tab causes no redirect.
        /// </summary>
        private void RedirectToCartPage()
        {
            // Redirect to the Cart page
            int cartTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.Cart, true);

            if (PortalSettings.ActiveTab.TabID != cartTabId)
            {
                // Passing false to Redirect lets the current request finish instead of aborting
                // the thread, which also keeps the redirect from being thrown as an exception.
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(cartTabId), false);
            }
        }

        protected void ViewBillingLinkButton_Click(object sender, EventArgs e)
        {
            // Set the mode to View before re-binding
            NavigateBackward();

            // The scroll reset comes after NavigateBackward, so the earlier step opens at the top
            // of the page.
            Util.ResetScrollPosition(Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            // Set the mode to View before re-binding
            NavigateBackward();
        }

        /// <summary>
        /// Fills every billing field from the saved address chosen in the dropdown, rebuilding the
        /// subdivision list for that address's country before selecting its subdivision.
        /// </summary>
        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The empty value is the dropdown's no-address entry; the guard also keeps int.Parse
            // from seeing an empty string.
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                // Retrieve the user address and populate the appropriate controls accordingly
                var userAddress = new UserAddressController().GetUserAddress(int.Parse(BillingUserAddressDropDownListControl.SelectedValue));
                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;
                // The country is set first so the subdivision list, the postal-code rule and the
                // stored subdivision code all belong to the same country.
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                var subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                // The region entries are keyed by the country list name joined to the country code
                // with the current culture's list separator, so the key changes with the thread
                // culture.
                var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator + userAddress.CountryCode);
                // Each subdivision's label is the region entry whose value is the part of its ISO
                // 3166-2 code after the dash, e.g. "US-CA" matches value "CA". Single throws when
                // no entry or more than one entry matches, and this handler has no catch.
                subdivisions.ForEach(p => p.Label = regionList.Single(q => q.Value == p.ISO3166_2.Substring(p.ISO3166_2.IndexOf('-') + 1)).Text);
                // Labels are sorted by their capitalised form, so names that differ only in a
                // leading lowercase letter still sort together.
                subdivisions = subdivisions.OrderBy(p => UppercaseFirst(p.Label)).ToList();

                BillingSubdivisionDropDownList.Items.Clear();
                // The "not applicable" item with an empty value is offered only when a subdivision
                // is optional, which lets the customer submit without one.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisions.ForEach(p => BillingSubdivisionDropDownList.Items.Add(new ListItem(p.Label, p.ISO3166_2.Substring(p.ISO3166_2.IndexOf('-') + 1))));
                // For an address with no subdivision code, null clears the selection instead of
                // looking for an item with an empty value.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;

                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code becomes required only for countries that use postal codes.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;

                // Shipping follows billing only while the checkbox is checked; the VAT exemption
                // state is then recomputed from the refreshed fields.
                if (SameAsBillingCheckBox.Checked)
                {
                    CopyBillingToShipping();
                    SetVatExemptionCheckboxState();
                }
            }
        }

        /// <summary>
        /// Mirrors the billing handler for the shipping form, using the same subdivision label
        /// matching, sorting and postal-code rule.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                // Retrieve the user address and populate the appropriate controls accordingly
                var userAddress = new UserAddressController().GetUserAddress(int.Parse(ShippingUserAddressDropDownListControl.SelectedValue));
                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;
                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                var subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator + userAddress.CountryCode);
                subdivisions.ForEach(p => p.Label = regionList.Single(q => q.Value == p.ISO3166_2.Substring(p.ISO3166_2.IndexOf('-') + 1)).Text);
                subdivisions = subdivisions.OrderBy(p => UppercaseFirst(p.Label)).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisions.ForEach(p => ShippingSubdivisionDropDownList.Items.Add(new ListItem(p.Label, p.ISO3166_2.Substring(p.ISO3166_2.IndexOf('-') + 1))));
                ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;

                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;

                // Unlike the billing handler, this always recomputes the VAT exemption state,
                // because here the shipping address itself has changed.
                SetVatExemptionCheckboxState();
            }
        }

        /// <summary>
        /// Changing only the billing subdivision still has to update a shipping address that
        /// mirrors billing.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                SetVatExemptionCheckboxState();
            }
        }

        /// <summary>
        /// Validates the entered coupon against the current order, user and client address; any
        /// failure messages are joined with commas into one warning.
        /// </summary>
        protected void AddCouponLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty box is ignored and no message is shown.
                if (CouponCodeTextBox.Text != "")
                {
                    // Perform coupon code validation and display the validation results to the customer if necessary
                    var validationResult = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                    if (validationResult.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(",", validationResult.Select(p => p.Message).ToArray()), ModuleMessage.ModuleMessageType.YellowWarning));
                    }
                    else
                    {
                        // Add the specified coupon code and re-calculate the sales order
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);
                        CouponCodeTextBox.Text = "";
                        // The steps run in order: promotions are re-derived with the new coupon
                        // before payments are rebound and the totals recalculated, so the totals
                        // include the discount.
                        GetSalesOrderItemPromotions();
                        BindSalesPayment();
                        CalculateSalesOrder();
                        SetVatExemptionCheckboxState();

                        // The order is saved only after recalculation, so the stored amounts match
                        // what the page shows, and the cart cookie is then refreshed.
                        salesOrderController.Update(salesOrder);
                        CartController.Instance.UpdateCartCookie(PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.YellowWarning));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Turns the entered rewards points into a payment of method 16 that covers part of the
        /// order, replacing any earlier method-16 payment instead of adding a second one.
        /// </summary>
        protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Without a value in the numeric box the click does nothing.
                if (RedeemRewardsPointDnnNumericTextBox.Value.HasValue)
                {
                    // Perform rewards point validation and display the validation results to the customer if necessary
                    var validationResult = rewardsPointController.Validate(user.UserID, salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                    if (validationResult.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(",", validationResult.Select(p => p.Message).ToArray()), ModuleMessage.ModuleMessageType.YellowWarning));
                    }
                    else
                    {
                        var rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);
                        // The earlier method-16 payment is removed before the remaining amount is
                        // worked out, so its amount does not reduce what the new redemption may
                        // cover.
                        var salesPayment = salesPayments.Where(p => p.PaymentMethod == 16).FirstOrDefault();
                        if (salesPayment != null)
                        {
                            salesPayments.Remove(salesPayment);
                        }

                        decimal rewardsPointEquivalentAmount = rewardsPointController.GetEquivalentAmount((int)RedeemRewardsPointDnnNumericTextBox.Value.Value, PortalId);
                        // Example: total 100, a 20 voucher payment and an old 30 points payment
                        // that was just removed gives a remaining amount of 100 - 20 = 80.
                        decimal remainingPaymentAmount = salesOrder.TotalAmount - salesPayments.Sum(p => p.Amount);

                        // When nothing is left to pay, when the points are not positive, or when
                        // they exceed the user's balance, no payment is added and no message is
                        // shown.
                        if (remainingPaymentAmount > 0)
                        {
                            if (RedeemRewardsPointDnnNumericTextBox.Value.Value > 0)
                            {
                                if (RedeemRewardsPointDnnNumericTextBox.Value.Value <= rewardsPoint.Points)
                                {
                                    salesPayment = new SalesPayment();
                                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                    salesPayment.PaymentDate = DateTime.UtcNow;
                                    salesPayment.CreateDate = DateTime.UtcNow;
                                    salesPayment.UpdateDate = DateTime.UtcNow;
                                    salesPayment.Origin = 1;
                                    // The payment is capped at the remaining amount: points worth
                                    // 45 against a remaining 30 give a payment of 30.
                                    salesPayment.Amount = rewardsPointEquivalentAmount > remainingPaymentAmount ? remainingPaymentAmount : rewardsPointEquivalentAmount;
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
                                    salesPayment.PaymentMethod = 16;
                                    salesPayment.PaymentGateway = null;
                                    salesPayment.UserHostAddress = Request.UserHostAddress;

                                    salesPayments.Add(salesPayment);
                                    // The box is cleared so the same points are not entered again
                                    // by accident.
                                    RedeemRewardsPointDnnNumericTextBox.Value = null;

                                    ShowHideInstruction();
                                    // The updated payment list is stored in session before
                                    // rebinding, so later postbacks see the new payment.
                                    CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                                    BindSalesPayment();

                                    // Item tax is recalculated after the payment change, then the
                                    // items, payments and payment amount box are rebound from the
                                    // new figures.
                                    CalculateItemTax();
                                    BindCheckoutSalesOrderItem();
                                    BindSalesPayment();
                                    BindPaymentAmountTextBox();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.YellowWarning));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Adds a voucher as a payment of method 10, capped at what is still unpaid against either
        /// the subtotal or the total, depending on the voucher definition.
        /// </summary>
        protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty voucher box is ignored and no message is shown.
                if (VoucherCodeTextBox.Text != "")
                {
                    // Perform voucher validation and display the validation results to the customer if necessary
                    var validationResult = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace("-", "").ToUpper(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                    if (validationResult.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(",", validationResult.Select(p => p.Message).ToArray()), ModuleMessage.ModuleMessageType.YellowWarning));
                    }
                    else
                    {
                        // Dashes are removed and letters uppercased, so "abcd-1234" and "ABCD1234"
                        // give the same code for validation, lookup and the duplicate check.
                        var userVoucherCode = VoucherCodeTextBox.Text.Replace("-", "").ToUpper();
                        // Vouchers are looked up and stored by their encrypted code, using the
                        // configured key, not by the plain code.
                        var encryptedVoucherCode = StringCrypt.Encrypt(userVoucherCode, Configuration.DecryptedSecurityEncryptionKey);
                        var voucherController = new VoucherController();
                        var voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
                        // The promotion is calculated before the amount is chosen, because a set
                        // PromotionAmount is used instead of the voucher's own Amount.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                        // A voucher already in the payment list is not added again, and no message
                        // is shown.
                        if (!salesPayments.Exists(p => (p.VoucherCode == encryptedVoucherCode)))
                        {
                            decimal remainingPaymentAmount = 0;

                            // Subtotal-limited vouchers measure the remaining amount against
                            // SubTotalAmount, e.g. subtotal 80 with 50 already paid leaves 30 even
                            // when the total is 95.
                            if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
                            {
                                remainingPaymentAmount = salesOrder.SubTotalAmount - salesPayments.Sum(p => p.Amount);
                            }
                            else
                            {
                                remainingPaymentAmount = salesOrder.TotalAmount - salesPayments.Sum(p => p.Amount);
                            }

                            if (remainingPaymentAmount > 0)
                            {
                                var salesPayment = new SalesPayment();
                                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = 1;

                                if (voucher.PromotionAmount != null)
                                {
                                    // Example: PromotionAmount 40 against a remaining 30 gives a
                                    // payment of 30; PromotionAmount 20 gives 20.
                                    salesPayment.Amount = voucher.PromotionAmount > remainingPaymentAmount ? remainingPaymentAmount : (decimal)voucher.PromotionAmount;
                                }
                                else
                                {
                                    salesPayment.Amount = voucher.Amount > remainingPaymentAmount ? remainingPaymentAmount : voucher.Amount;
                                }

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
                                salesPayment.PaymentMethod = 10;
                                salesPayment.PaymentGateway = null;
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // Only the last four characters of the plain code are kept as a
                                // hint, e.g. "ABCD1234EF" gives "34EF"; codes of four characters
                                // or fewer are kept whole.
                                salesPayment.VoucherHint = (userVoucherCode.Length > 4) ? userVoucherCode.Substring(userVoucherCode.Length - 4) : userVoucherCode;
                                salesPayments.Add(salesPayment);

                                VoucherCodeTextBox.Text = "";

                                ShowHideVoucherPaymentBalanceOption();
                                // The payment list is stored in session before the tax
                                // recalculation and rebinding, as in the rewards point handler.
                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                                BindSalesPayment();

                                CalculateItemTax();
                                BindCheckoutSalesOrderItem();
                                BindSalesPayment();
                                BindPaymentAmountTextBox();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.YellowWarning));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
