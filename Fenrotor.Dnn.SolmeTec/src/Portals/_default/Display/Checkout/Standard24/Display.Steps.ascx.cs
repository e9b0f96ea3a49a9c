/*
 * Drives two checkout steps: entering billing and shipping details, then placing the order.
 * DisplayBillingAndShippingPanel and DisplayPlaceOrderPanel each show their step, set the step
 * navigation buttons' Enabled state and " aspNetDisabled" CSS class, and refill controls from the
 * salesOrderSet and salesPayments data shared with the rest of the class. Country drop-down events
 * rebuild the matching subdivision list, switch the postal-code validator on the country's
 * HasPostalCodeSystem flag and refresh shipping rates. While the same-as-billing box is ticked,
 * billing values are copied into the shipping controls by CopyBillingAddressToShippingAddress.
 */
#region Using Directives

using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;

using DotNetNuke.Common;

using ListNames = Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames;
using LocalizedStrings = Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings;
using FilePaths = Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths;
using QueryStringKeys = Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Methods

        /// <summary>
        /// Mirrors the billing controls into their shipping counterparts. The shipping subdivision
        /// list is rebuilt from the billing country before its selection is copied, so the billing
        /// code is present among the shipping items. Callers that need new rates call
        /// UpdateShippingRates themselves after this returns.
        /// </summary>
        private void CopyBillingAddressToShippingAddress()
        {
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;

            // Subdivision
            var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).ToList();
            // Region entries are looked up by the Region list name under a parent key made of the
            // Country list name, a hyphen and the selected country code.
            var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "-" + BillingCountryDropDownList.SelectedValue);
            // Each subdivision's name is replaced by the text of the first region entry whose
            // Value equals its Code, ignoring case. For example, code "ca" matches a region value
            // "CA". Subdivisions with no matching entry keep their own name.
            subdivisionList.ForEach(s => s.Name = regionList.Any(r => r.Value.ToLower() == s.Code.ToLower()) ? regionList.Where(r => r.Value.ToLower() == s.Code.ToLower()).FirstOrDefault().Text : s.Name);
            // Sorting happens after the renaming, so the drop-down order follows the names the
            // customer actually sees.
            var orderedSubdivisionList = subdivisionList.OrderBy(s => s.Name).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();
            // When a subdivision is not required, a localized not-applicable item with an empty
            // value is placed first, so a blank choice is possible. When it is required, the list
            // holds only real subdivisions.
            if (!Configuration.GeneralProfileSubdivisionRequired) { ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty)); }
            orderedSubdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));
            // This succeeds because the list was just rebuilt from the same country as the billing
            // list, so the billing value has a matching item.
            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;

            // Postal code
            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            // The validator state is copied rather than recomputed, because both addresses now
            // share the billing country.
            ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;

            // The country is set after the subdivision list because the list was built from the
            // billing country, not from this drop-down.
            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }

        #endregion

        #region View

        #region Events

        /// <summary>
        /// Reacts to a new billing country. It enables the postal-code validator only for countries
        /// with a postal code system and rebuilds the billing subdivisions. Only while shipping
        /// mirrors billing does it recopy the shipping side and recalculate rates, since the
        /// destination has then changed too.
        /// </summary>
        protected void BillingCountryDropDownList_SelectedIndexChanged(Object sender, EventArgs e)
        {
            var country = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            // Subdivision
            var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).ToList();
            var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "-" + BillingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(s => s.Name = regionList.Any(r => r.Value.ToLower() == s.Code.ToLower()) ? regionList.Where(r => r.Value.ToLower() == s.Code.ToLower()).FirstOrDefault().Text : s.Name);
            var orderedSubdivisionList = subdivisionList.OrderBy(s => s.Name).ToList();
            // Clearing first removes the previous country's subdivisions. No earlier selection is
            // restored, so the list falls back to its first item, either the not-applicable entry
            // or the first subdivision alphabetically.
            BillingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired) { BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty)); }
            orderedSubdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));

            // With a separate shipping address, a billing country change leaves the shipping
            // fields and the rates untouched.
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShippingAddress();
                UpdateShippingRates();
            }
        }

        /// <summary>
        /// Performs the same rebuild as the billing handler, but on the shipping controls. Rates
        /// are always recalculated here because the shipping destination is what changed.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // Postal code
            var country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            // Subdivision
            var shippingSubdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue).ToList();
            var shippingRegionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "-" + ShippingCountryDropDownList.SelectedValue);
            shippingSubdivisionList.ForEach(s => s.Name = shippingRegionList.Any(r => r.Value.ToLower() == s.Code.ToLower()) ? shippingRegionList.Where(r => r.Value.ToLower() == s.Code.ToLower()).FirstOrDefault().Text : s.Name);
            var shippingOrderedSubdivisionList = shippingSubdivisionList.OrderBy(s => s.Name).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired) { ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty)); }
            shippingOrderedSubdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));

            UpdateShippingRates();
        }

        /// <summary>
        /// The shipping panel is visible only while the box is unchecked. The copy runs in both
        /// states, so unchecking leaves the shipping fields prefilled with the billing values for
        /// the customer to edit.
        /// </summary>
        protected void SameAsBillingCheckBox_CheckedChanged(Object sender, EventArgs e)
        {
            ShippingAddressPanel.Visible = !SameAsBillingCheckBox.Checked;
            CopyBillingAddressToShippingAddress();
            UpdateShippingRates();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hides both step panels. Only the one-page view mode calls this before showing a step.
        /// </summary>
        private void HideAllPanels()
        {
            BillingAndShippingPanel.Visible = false;
            PlaceOrderPanel.Visible = false;
        }

        /// <summary>
        /// Shows the billing and shipping step. It fills in the guest account links, resets the
        /// step navigation, and restores saved addresses from salesOrderSet. It then decides which
        /// shipping, coupon and dynamic-form sections appear, and refreshes rates when shipping
        /// applies.
        /// </summary>
        private void DisplayBillingAndShippingPanel()
        {
            // Hides panels
            if (Configuration.CheckoutPageViewMode == (int)CheckoutPageViewMode.OnePage) { HideAllPanels(); }
            else
            {
                // Outside one-page mode, no panel is hidden here; only the view-cart and
                // review-order links inside the step are hidden.
                ViewCartLinkButton.Visible = false;
                ReviewOrderLinkButton.Visible = false;
            }

            BillingAndShippingPanel.Visible = true;

            // Guest
            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated
                && (PortalSettings.UserRegistration == (int)Globals.PortalRegistrationType.PublicRegistration || PortalSettings.UserRegistration == (int)Globals.PortalRegistrationType.VerifiedRegistration))
            {
                // The account section appears only for anonymous visitors, when guest checkout is
                // active and the portal allows public or verified registration.
                AccountSectionPanel.Visible = true;

                // With no custom registration page configured, the portal's default register URL
                // is used, with the encoded raw URL as the return address. Otherwise the setting
                // is parsed with int.Parse as a tab id, localized for this portal, and the return
                // address is passed under the ReturnUrl query key.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    AccountRegistrationHyperLink.NavigateUrl = DotNetNuke.Common.Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    AccountRegistrationHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null, QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
                }

                // Login follows the same rule as registration: the portal's default login URL, or
                // a configured tab id with the encoded return address.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    AccountLoginHyperLink.NavigateUrl = DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    AccountLoginHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
                }
            }
            else { AccountSectionPanel.Visible = false; }

            // The " aspNetDisabled" class is removed with its leading space, which matches how it
            // is appended to the current step's button below.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace(" aspNetDisabled", "");

            // The current step's button is disabled and styled as disabled, so it cannot post back
            // to itself.
            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass + " aspNetDisabled";

            // The place-order button only loses its disabled style here; its Enabled property is
            // left as it was.
            PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass.Replace(" aspNetDisabled", "");

            MarkNavigationMenu();

            // Address book
            if (BillingUserAddressDropDownListControl.Items.Count > 1)
            {
                // The address-book pickers appear only when the billing address drop-down holds
                // more than one item. With zero or one item, both pickers are hidden.
                BilingUserAddressBookPanel.Visible = true; ShippingUserAddressBookPanel.Visible = true;
            }
            else
            {
                BilingUserAddressBookPanel.Visible = false; ShippingUserAddressBookPanel.Visible = false;
            }
            // A UserID of zero or below means there is no user account behind the checkout, so the
            // save-address and update-profile options are hidden.
            if (user.UserID <= 0) { SaveBillingUserAddressPanel.Visible = false; UpdateUserProfilePanel.Visible = false; }

            // Visualization

            if (!string.IsNullOrEmpty(salesOrderSet.BillingFirstName))
            {
                // Controls are refilled only when the order already has a billing first name.
                // Otherwise they keep whatever values they currently hold.
                BillingFirstNameTextBox.Text = salesOrderSet.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrderSet.BillingLastName;
                BillingCompanyTextBox.Text = salesOrderSet.BillingCompany;
                BillingStreetTextBox.Text = salesOrderSet.BillingStreet;
                BillingCityTextBox.Text = salesOrderSet.BillingCity;
                // The country is selected before the subdivision rebuild, because the rebuild
                // reads this drop-down's selected value.
                BillingCountryDropDownList.SelectedValue = salesOrderSet.BillingCountryCode;

                // Subdivision
                var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).ToList();
                var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "-" + BillingCountryDropDownList.SelectedValue);
                subdivisionList.ForEach(s => s.Name = regionList.Any(r => r.Value.ToLower() == s.Code.ToLower()) ? regionList.Where(r => r.Value.ToLower() == s.Code.ToLower()).FirstOrDefault().Text : s.Name);
                var orderedSubdivisionList = subdivisionList.OrderBy(s => s.Name).ToList();
                BillingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired) { BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty)); }
                orderedSubdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));
                // An empty stored code is passed as null, which clears the selection instead of
                // searching for an item with that value.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrderSet.BillingSubdivisionCode) ? null : salesOrderSet.BillingSubdivisionCode;

                BillingPostalCodeTextBox.Text = salesOrderSet.BillingPostalCode;
                BillingPhoneTextBox.Text = salesOrderSet.BillingPhone;
                BillingEmailTextBox.Text = salesOrderSet.BillingEmail;
                BusinessTaxNumberTextBox.Text = salesOrderSet.BusinessTaxNumber;

                // Same as billing
                if (salesOrderSet.BillingCity == salesOrderSet.ShippingCity
                    && salesOrderSet.BillingCompany == salesOrderSet.ShippingCompany
                    && salesOrderSet.BillingCountryCode == salesOrderSet.ShippingCountryCode
                    && salesOrderSet.BillingEmail == salesOrderSet.ShippingEmail
                    && salesOrderSet.BillingFirstName == salesOrderSet.ShippingFirstName
                    && salesOrderSet.BillingLastName == salesOrderSet.ShippingLastName
                    && salesOrderSet.BillingPhone == salesOrderSet.ShippingPhone
                    && salesOrderSet.BillingPostalCode == salesOrderSet.ShippingPostalCode
                    && salesOrderSet.BillingStreet == salesOrderSet.ShippingStreet
                    && salesOrderSet.BillingSubdivisionCode == salesOrderSet.ShippingSubdivisionCode)
                {
                    // Shipping counts as the same as billing only when all ten field pairs are
                    // equal by exact, case-sensitive string comparison. For example, a phone
                    // number that differs only in spacing switches to the separate shipping panel.
                    SameAsBillingCheckBox.Checked = true;
                    ShippingAddressPanel.Visible = false;
                    // Copying here also rebuilds the shipping subdivision list, so the shipping
                    // controls match billing even though the panel is hidden.
                    CopyBillingAddressToShippingAddress();
                }
                else // It's different. Fill up shipping panel as well
                {
                    SameAsBillingCheckBox.Checked = false;
                    ShippingAddressPanel.Visible = true;
                    ShippingFirstNameTextBox.Text = salesOrderSet.ShippingFirstName;
                    ShippingLastNameTextBox.Text = salesOrderSet.ShippingLastName;
                    ShippingCompanyTextBox.Text = salesOrderSet.ShippingCompany;
                    ShippingStreetTextBox.Text = salesOrderSet.ShippingStreet;
                    ShippingCityTextBox.Text = salesOrderSet.ShippingCity;
                    // As on the billing side, the country is set first so that the subdivision
                    // rebuild below reads the stored shipping country.
                    ShippingCountryDropDownList.SelectedValue = salesOrderSet.ShippingCountryCode;

                    // Subdivision
                    var shippingSubdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue).ToList();
                    var shippingRegionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "-" + ShippingCountryDropDownList.SelectedValue);
                    shippingSubdivisionList.ForEach(s => s.Name = shippingRegionList.Any(r => r.Value.ToLower() == s.Code.ToLower()) ? shippingRegionList.Where(r => r.Value.ToLower() == s.Code.ToLower()).FirstOrDefault().Text : s.Name);
                    var shippingOrderedSubdivisionList = shippingSubdivisionList.OrderBy(s => s.Name).ToList();
                    ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired) { ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty)); }
                    shippingOrderedSubdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));
                    // An empty stored shipping code becomes null, which clears the selection.
                    ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrderSet.ShippingSubdivisionCode) ? null : salesOrderSet.ShippingSubdivisionCode;

                    ShippingPostalCodeTextBox.Text = salesOrderSet.ShippingPostalCode;
                    ShippingPhoneTextBox.Text = salesOrderSet.ShippingPhone;
                    ShippingEmailTextBox.Text = salesOrderSet.ShippingEmail;
                }
            }

            // Business tax
            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // Shipping
            ShippingSectionPanel.Visible = false;
            // The shipping section and its rate calculation apply only to orders that require
            // shipping and contain no quoted product.
            if (salesOrderSet.RequireShipping && !salesOrderSet.HasQuotedProduct)
            {
                ShippingSectionPanel.Visible = true;
                UpdateShippingRates();
            }

            // Other information
            var couponCount = new CouponController().GetActiveCoupons(PortalId).Count();
            // The other-information panel appears when a dynamic form exists or the portal has at
            // least one active coupon. Within it, the coupon part shows only when coupons exist.
            if (dynamicFormControl != null || couponCount > 0)
            {
                OtherInformationPanel.Visible = true;

                // Coupon
                if (couponCount > 0)
                {
                    CouponPanel.Visible = true;
                    DisplayIsCouponApplied();
                }
                else { CouponPanel.Visible = false; }

                // Saved dynamic-form answers are restored into both the placeholder and the list
                // view, so fields in either container get their values back.
                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrderSet.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrderSet.DynamicFormResult);
            }
            else { OtherInformationPanel.Visible = false; }
        }

        /// <summary>
        /// Shows the place-order step. It fills the address, overview and payment-method sections
        /// and resets the step navigation. It then restores the previously chosen order method and
        /// payment details from salesOrderSet and salesPayments, decrypting stored numbers for
        /// display, and finally refreshes the terms, the payment overview and the shipping
        /// overview.
        /// </summary>
        private void DisplayPlaceOrderPanel()
        {
            // Hides panels
            if (Configuration.CheckoutPageViewMode == (int)CheckoutPageViewMode.OnePage) { HideAllPanels(); EditCartLinkButton.Visible = false; }
            else
            {
                // Outside one-page mode, only the view-billing link is hidden and the other panels
                // stay as they are.
                ViewBillingLinkButton.Visible = false;
            }

            PlaceOrderPanel.Visible = true;

            // These three fill the address, the overview and the payment-method choices. The
            // payment-method list must be filled before the stored method can be selected further
            // down.
            DisplayPaymentAddress();
            DisplayPaymentOverview();
            DisplayPaymentMethod();

            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace(" aspNetDisabled", "");

            // Moving to this step re-enables the billing and shipping button so the customer can
            // go back and edit.
            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass.Replace(" aspNetDisabled", "");

            // The current step's button is only styled as disabled here; its Enabled property is
            // not changed.
            PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass + " aspNetDisabled";

            // For quote, dont display
            if (salesOrderSet.HasQuotedProduct) { PaymentPanel.Visible = false; }

            // Visualization
            SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.CreditCard.ToString();
            // The choice between order methods is shown only when purchase orders are active.
            if (Configuration.SalesOrderMethodsPurchaseOrderActive) { SalesOrderMethodsPanel.Visible = true; }
            else { SalesOrderMethodsPanel.Visible = false; }

            // Purchase order
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            // The credit-card path is taken for non-quote orders when any payment already exists,
            // purchase orders are inactive, or no purchase order number is stored. For example,
            // with purchase orders active, a stored number "123" and no payments, the
            // purchase-order branch runs instead. Orders with a quoted product always take the
            // purchase-order branch.
            if (!salesOrderSet.HasQuotedProduct && (salesPayments.Count() > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(salesOrderSet.PurchaseOrderNumber)))
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.CreditCard.ToString();
                CreditCardSalesOrderMethodVisualization();
                AccountPurchaseSalesOrderMethodVisualization();
                AccountDepositSalesOrderMethodVisualization();
                LayAwaySalesOrderMethodVisualization();

                // Deposit-account and store-credit payments are skipped, so the first remaining
                // payment determines which method is restored.
                var salesPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.DepositAccount && p.PaymentMethod != (int)PaymentMethodType.StoreCreditAccount).FirstOrDefault();
                // A method is restored only if it is listed and enabled. Setting SelectedValue on
                // a populated list to a value it lacks would throw.
                if (salesPayment != null && PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null && PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
                {
                    PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();

                    // Converts the selected radio value back into the PaymentMethodType enum.
                    var paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

                    // All three detail panels are hidden first, so that at most the one matching
                    // the restored method is shown.
                    ACHPanel.Visible = false;
                    CreditCardPanel.Visible = false;
                    PaymentProfilePanel.Visible = false;

                    if (paymentMethod == PaymentMethodType.ECheck) { ACHPanel.Visible = true; }
                    else if (paymentMethod == PaymentMethodType.Cc) { CreditCardPanel.Visible = true; }
                    else if (paymentMethod == PaymentMethodType.PaymentProfile) { PaymentProfilePanel.Visible = true; ClearPaymentProfileControl(); }

                    // Stored account and card numbers are decrypted with the configured encryption
                    // key before they are shown.
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.ECheck && !string.IsNullOrEmpty(salesPayment.AccountNumber))
                    {
                        InstitutionNameTextBox.Text = salesPayment.InstitutionName;
                        InstitutionNumberTextBox.Text = salesPayment.InstitutionNumber;
                        AccountTypeDropDownList.SelectedValue = salesPayment.AccountType.ToString();
                        AccountNumberTextBox.Text = SymmetricStringCrypt.Decrypt(salesPayment.AccountNumber, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Cc && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
                    {
                        CreditCardNumberTextBox.Text = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // The verification code is never refilled; the customer enters it again.
                        CreditCardVerificationNumberTextBox.Text = string.Empty;
                        // Expiry month and year are stored encrypted as well. Their decrypted text
                        // must match an item in the drop-down.
                        ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                        ExpirationYearDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile && !string.IsNullOrEmpty(salesPayment.PaymentNumber))
                    {
                        var profileNumber = SymmetricStringCrypt.Decrypt(salesPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                        var paymentNumber = SymmetricStringCrypt.Decrypt(salesPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                        // The item value joins the decrypted profile and payment numbers with a
                        // comma. For example, profile "100" and payment "7" give "100,7". The item
                        // is selected only if it exists.
                        if (PaymentProfileRadioButtonList.Items.FindByValue(profileNumber + "," + paymentNumber) != null) { PaymentProfileRadioButtonList.SelectedValue = profileNumber + "," + paymentNumber; }
                    }
                }
            }
            else // Purchase order method is selected
            {
                // Selects the purchase-order method and applies its view in place of the card and
                // account views.
                SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PurchaseOrder.ToString();
                PurchaseOrderSalesOrderMethodVisualization();
            }

            // The purchase order number is shown in both branches.
            PurchaseOrderNumberTextBox.Text = salesOrderSet.PurchaseOrderNumber;

            // Terms and condition
            TermsAndConditionsVisualization();

            // The payment overview is rebuilt again here, after the order method and payment
            // selections have been restored above.
            DisplayPaymentOverview();
            DisplayShippingInformationOverview();
        }

        #endregion

        #endregion
    }
}
