/*
 * Drives the billing-and-shipping step and the place-order step of a checkout page, moving values
 * between the saved order (salesOrderSet), its existing payments (salesPayments) and the form
 * controls. SetupCheckoutForm restores the saved billing and shipping addresses and decides which
 * sections are visible. The country drop-down handlers and the same-as-billing checkbox rebuild
 * subdivision lists and keep the shipping fields mirrored from billing on postback.
 * StartOrderPlacement fills the order summary and chooses between payment and purchase order,
 * presetting the payment form from the first usable saved payment. Every rebuild of a subdivision
 * list follows the same pipeline: load the active subdivisions for a country, rename them through
 * DataCache.PrioritizeRegion, sort them by name, then refill the drop-down.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using System.Drawing;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using DotNetNuke.Services.Localization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    /// <summary>
    /// Provides a portal module user interface for working with checkout
    /// information, including account, billing, shipping, shipping method, payment, and order submission forms.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Copies every billing field into its shipping counterpart. The shipping subdivision list
        /// is rebuilt from the billing country before its value is assigned, because
        /// ListControl.SelectedValue throws when the value is not among the items.
        /// </summary>
        private void RefreshUIAndData()
        {
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;

            List<Subdivision> subdivisions =
                Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).ToList();
            var regionList = listController.GetListEntryInfoItems(ListNames.Region,
                ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);
            // Each subdivision's Name is replaced in place by PrioritizeRegion's result, given the
            // original name and the Key of the region entry whose Value is "country:code" (for
            // "US" and "NY" it matches "US:NY"). FirstOrDefault passes null when no entry matches.
            subdivisions.ForEach(s => s.Name = DataCache.PrioritizeRegion(s.Name, (from r in regionList where r.Value.Equals(BillingCountryDropDownList.SelectedValue + ":" + s.SubdivisionCode) select r.Key).FirstOrDefault()));

            // Sorting comes after renaming, so the list is ordered by the text the user actually
            // sees.
            List<Subdivision> sortedSubdivisions = subdivisions.OrderBy(s => s.Name).ToList();
            // Clearing first stops repeated postbacks from appending a second copy of every
            // subdivision.
            ShippingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is optional, a leading "not applicable" item with an empty value
            // is added, so an empty subdivision code can still be selected.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable,
                    FilePaths.LocalSharedResourceFile), ""));
            }
            sortedSubdivisions.ForEach(delegate(Subdivision s)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.SubdivisionCode));
            });
            // Both lists are built from the same country and the same configuration flag, so the
            // billing selection, including the empty "not applicable" value, exists here.
            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;

            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            // The postal code validator follows billing because the country is copied too, and the
            // billing validator was already set from that country's HasPostalCodeSystem.
            ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;

            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;

            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;

            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }

        /// <summary>
        /// Runs on a billing country postback: it switches the postal code requirement, rebuilds
        /// the billing subdivision list through the shared pipeline, and re-mirrors shipping when
        /// shipping follows billing.
        /// </summary>
        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Country c = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            // A country without a postal code system leaves the postal code field optional.
            BillingPostalCodeRequiredFieldValidator.Enabled = c.HasPostalCodeSystem;

            List<Subdivision> subdivisions =
                Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).ToList();
            var regionList = listController.GetListEntryInfoItems(ListNames.Region,
                ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);
            subdivisions.ForEach(s => s.Name = DataCache.PrioritizeRegion(s.Name, (from r in regionList where r.Value.Equals(BillingCountryDropDownList.SelectedValue + ":" + s.SubdivisionCode) select r.Key).FirstOrDefault()));
            List<Subdivision> sortedSubdivisions = subdivisions.OrderBy(s => s.Name).ToList();
            BillingSubdivisionDropDownList.Items.Clear();

            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(
                    LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
            }
            sortedSubdivisions.ForEach(delegate(Subdivision s)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.SubdivisionCode));
            });

            // Only when shipping follows billing is the shipping side overwritten; otherwise an
            // independently entered shipping address is left untouched.
            if (SameAsBillingCheckBox.Checked)
            {
                RefreshUIAndData();
                // SetupPaymentForm is rerun whenever the effective shipping address may have
                // changed, as in the two handlers below.
                SetupPaymentForm();
            }
        }

        /// <summary>
        /// Same pipeline as the billing handler, applied to the shipping controls. SetupPaymentForm
        /// runs unconditionally, since the shipping country always changes here.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Country c = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
            ShippingPostalCodeRequiredFieldValidator.Enabled = c.HasPostalCodeSystem;

            List<Subdivision> subdivisions =
                Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue).ToList();
            var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
            subdivisions.ForEach(s => s.Name = DataCache.PrioritizeRegion(s.Name, (from r in regionList where r.Value.Equals(ShippingCountryDropDownList.SelectedValue + ":" + s.SubdivisionCode) select r.Key).FirstOrDefault()));

            List<Subdivision> sortedSubdivisions = subdivisions.OrderBy(s => s.Name).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();

            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable,
                    FilePaths.LocalSharedResourceFile), ""));
            }
            sortedSubdivisions.ForEach(delegate(Subdivision s)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.SubdivisionCode));
            });
            SetupPaymentForm();
        }

        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The shipping panel is visible only when shipping differs from billing.
            ShippingAddressPanel.Visible = !SameAsBillingCheckBox.Checked;
            // Copying happens whether the box is checked or unchecked, so unchecking starts the
            // shipping form from the current billing values.
            RefreshUIAndData();
            SetupPaymentForm();
        }

        /// <summary>
        /// Shows the interface for editing checkout information.
        /// </summary>
        private void StartCheckout()
        {
            // Both step panels are hidden here. Callers then show the one they need:
            // SetupCheckoutForm shows BillingAndShippingPanel, and StartOrderPlacement shows
            // PlaceOrderPanel.
            BillingAndShippingPanel.Visible = false;
            PlaceOrderPanel.Visible = false;
        }

        /// <summary>
        /// Prepares the billing-and-shipping step: panel visibility, account links, navigation
        /// state and the address book, then it restores the saved addresses, the shipping section,
        /// coupons and dynamic form values from salesOrderSet.
        /// </summary>
        private void SetupCheckoutForm()
        {
            // In multi-page mode the other step panels are hidden. On a single page the links that
            // jump between pages are hidden instead.
            if (Configuration.CheckoutPageViewMode == CheckoutPageViewModes.MultiPage)
            {
                StartCheckout();
            }
            else
            {
                ViewCartLinkButton.Visible = false;
                ReviewOrderLinkButton.Visible = false;
            }

            BillingAndShippingPanel.Visible = true;

            // The account section appears only for unauthenticated visitors, only when anonymous
            // checkout is active, and only when the portal allows public or verified registration.
            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated &&
                (PortalSettings.UserRegistration == (int)Globals.PortalRegistrationType.PublicRegistration || PortalSettings.UserRegistration == (int)Globals.PortalRegistrationType.VerifiedRegistration))
            {
                AccountSectionPanel.Visible = true;

                // An empty setting uses the portal's standard registration URL. Otherwise the
                // setting must hold a numeric tab ID, and Int32.Parse throws FormatException on
                // anything else.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    // The current raw URL is URL-encoded and passed as the return target, so the
                    // visitor comes back to checkout after registering.
                    AccountRegistrationHyperLink.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    // The configured tab ID is mapped to its localized tab for this portal, and
                    // the encoded current URL is appended as the ReturnUrl query parameter.
                    AccountRegistrationHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null, QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
                }

                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // The login link follows the same rule: the portal's standard login URL, or a
                    // configured numeric tab ID with the ReturnUrl parameter.
                    AccountLoginHyperLink.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    AccountLoginHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
                }
            }
            else
            {
                AccountSectionPanel.Visible = false;
            }

            // navigation
            ViewCartNavigationLinkButton.Enabled = true;
            // Navigation state is carried in CSS classes. "selected" is stripped from the other
            // steps and appended to the current one, whose link is disabled.
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("selected", "");
            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.CssClass += " selected";
            PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass.Replace("selected", "");

            // The address book must be loaded before its item count is checked below.
            LoadUserAddressBook();

            // check whether the billing user address is not set and hide panels where appropriate
            if (BillingUserAddressDropDownListControl.Items.Count > 1)
            {
                // A list holding a single item keeps both address book panels hidden. Both panels
                // depend on the billing list's count.
                BilingUserAddressBookPanel.Visible = true;
                ShippingUserAddressBookPanel.Visible = true;
            }
            else
            {
                BilingUserAddressBookPanel.Visible = false;
                ShippingUserAddressBookPanel.Visible = false;
            }

            // A user ID of zero or less hides the options that save the address or update the
            // profile.
            if (user.UserID <= 0)
            {
                SaveBillingUserAddressPanel.Visible = false;
                UpdateUserProfilePanel.Visible = false;
            }

            // ready the billing information form if exist
            if (!string.IsNullOrEmpty(salesOrderSet.BillingFirstName))
            {
                // A non-empty billing first name is the test for whether the saved order holds a
                // billing address at all.
                BillingFirstNameTextBox.Text = salesOrderSet.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrderSet.BillingLastName;
                BillingCompanyTextBox.Text = salesOrderSet.BillingCompany;
                BillingStreetTextBox.Text = salesOrderSet.BillingStreet;
                BillingCityTextBox.Text = salesOrderSet.BillingCity;

                // The country is selected first, because the subdivision list below is built from
                // the selected country.
                BillingCountryDropDownList.SelectedValue = salesOrderSet.BillingCountryCode;
                List<Subdivision> subdivisions =
                    Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).
                        ToList();
                var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);
                subdivisions.ForEach(s => s.Name = DataCache.PrioritizeRegion(s.Name, (from r in regionList where r.Value.Equals(BillingCountryDropDownList.SelectedValue + ":" + s.SubdivisionCode) select r.Key).FirstOrDefault()));

                List<Subdivision> sortedSubdivisions = subdivisions.OrderBy(s => s.Name).ToList();
                BillingSubdivisionDropDownList.Items.Clear();

                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable,
                        FilePaths.LocalSharedResourceFile), ""));
                }
                sortedSubdivisions.ForEach(delegate(Subdivision s)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.SubdivisionCode));
                });
                // An empty saved code becomes null, and a null SelectedValue clears the selection
                // instead of searching the items for a value.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrderSet.BillingSubdivisionCode) ? null : salesOrderSet.BillingSubdivisionCode;

                BillingPostalCodeTextBox.Text = salesOrderSet.BillingPostalCode;

                BillingPhoneTextBox.Text = salesOrderSet.BillingPhone;

                BillingEmailTextBox.Text = salesOrderSet.BillingEmail;

                BusinessTaxNumberTextBox.Text = salesOrderSet.BusinessTaxNumber;

                // All ten address fields must match exactly for the order to count as "same as
                // billing". A single difference, such as the phone number, loads the saved
                // shipping address separately.
                if (salesOrderSet.BillingCity == salesOrderSet.ShippingCity && salesOrderSet.BillingCompany == salesOrderSet.ShippingCompany &&
                   salesOrderSet.BillingCountryCode == salesOrderSet.ShippingCountryCode && salesOrderSet.BillingEmail == salesOrderSet.ShippingEmail &&
                   salesOrderSet.BillingFirstName == salesOrderSet.ShippingFirstName && salesOrderSet.BillingLastName == salesOrderSet.ShippingLastName &&
                   salesOrderSet.BillingPhone == salesOrderSet.ShippingPhone && salesOrderSet.BillingPostalCode == salesOrderSet.ShippingPostalCode &&
                   salesOrderSet.BillingStreet == salesOrderSet.ShippingStreet && salesOrderSet.BillingSubdivisionCode == salesOrderSet.ShippingSubdivisionCode)
                {
                    SameAsBillingCheckBox.Checked = true;
                    ShippingAddressPanel.Visible = false;
                    // This runs after the billing controls are restored, so shipping mirrors the
                    // restored billing values and not the defaults.
                    RefreshUIAndData();
                }
                else
                {
                    SameAsBillingCheckBox.Checked = false;
                    ShippingAddressPanel.Visible = true;
                    ShippingFirstNameTextBox.Text = salesOrderSet.ShippingFirstName;
                    ShippingLastNameTextBox.Text = salesOrderSet.ShippingLastName;
                    ShippingCompanyTextBox.Text = salesOrderSet.ShippingCompany;
                    ShippingStreetTextBox.Text = salesOrderSet.ShippingStreet;
                    ShippingCityTextBox.Text = salesOrderSet.ShippingCity;

                    ShippingCountryDropDownList.SelectedValue = salesOrderSet.ShippingCountryCode;
                    List<Subdivision> shippingSubdivisions =
                        Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue).
                            ToList();
                    // regionList is reassigned safely, because the billing ForEach has already
                    // run. Its lambda was evaluated eagerly and does not see the new list.
                    regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
                    shippingSubdivisions.ForEach(s => s.Name = DataCache.PrioritizeRegion(s.Name, (from r in regionList where r.Value.Equals(ShippingCountryDropDownList.SelectedValue + ":" + s.SubdivisionCode) select r.Key).FirstOrDefault()));

                    List<Subdivision> shippingSortedSubdivisions =
                        shippingSubdivisions.OrderBy(s => s.Name).ToList();
                    ShippingSubdivisionDropDownList.Items.Clear();

                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable,
                            FilePaths.LocalSharedResourceFile), ""));
                    }
                    shippingSortedSubdivisions.ForEach(delegate(Subdivision s)
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.SubdivisionCode));
                    });
                    // As for billing, an empty saved shipping code clears the selection instead of
                    // being looked up.
                    ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrderSet.ShippingSubdivisionCode) ? null : salesOrderSet.ShippingSubdivisionCode;

                    ShippingPostalCodeTextBox.Text = salesOrderSet.ShippingPostalCode;

                    ShippingPhoneTextBox.Text = salesOrderSet.ShippingPhone;

                    ShippingEmailTextBox.Text = salesOrderSet.ShippingEmail;
                }
            }

            // Only whether the business tax number is shown depends on configuration. Its value
            // was restored above whenever billing data existed.
            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // The shipping section is hidden by default. It appears, and SetupPaymentForm runs,
            // only when the order requires shipping and has no quoted product.
            ShippingSectionPanel.Visible = false;
            ProductVariantController productVariantController = new ProductVariantController();
            if (salesOrderSet.RequireShipping && (salesOrderSet.HasQuotedProduct == false))
            {
                ShippingSectionPanel.Visible = true;
                SetupPaymentForm();
            }

            // other information controls are made visible here
            int couponCount = new CouponController().GetActiveCoupons(PortalId).Count();
            // The panel is shown when a dynamic form exists or at least one active coupon exists
            // for this portal. With neither, the whole section is hidden.
            if (dynamicFormControl != null || couponCount > 0)
            {
                OtherInformationPanel.Visible = true;

                if (couponCount > 0)
                {
                    CouponPanel.Visible = true;
                    // The saved coupon is loaded only when the coupon panel is actually shown.
                    LoadSalesOrderCoupon();
                }
                else
                {
                    CouponPanel.Visible = false;
                }

                // Saved dynamic form answers are restored into both containers, the placeholder
                // and the list view, from the same stored result.
                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrderSet.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrderSet.DynamicFormResult);
            }
            else
            {
                OtherInformationPanel.Visible = false;
            }
        }

        /// <summary>
        /// Shows the interface for placing an order.
        /// </summary>
        private void StartOrderPlacement()
        {
            // misc tasks
            if (Configuration.CheckoutPageViewMode == CheckoutPageViewModes.MultiPage)
            {
                // Reuses StartCheckout to hide both step panels and additionally hides the
                // edit-cart link. PlaceOrderPanel is shown right after.
                StartCheckout();
                EditCartLinkButton.Visible = false;
            }
            else
            {
                ViewBillingLinkButton.Visible = false;
            }

            // The summary, addresses and coupon are written before the payment controls are
            // configured below.
            PlaceOrderPanel.Visible = true;
            SetSalesOrderSetSummary();
            SetBillingAndShippingInformation();
            SetSalesOrderCoupon();

            // navigation
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("selected", "");
            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass.Replace("selected", "");
            // Mirrors the navigation handling in SetupCheckoutForm, except that both earlier steps
            // stay enabled so the customer can go back.
            PlaceOrderNavigationLinkButton.CssClass += " selected";

            // disallow payment if the order has a quoted product
            if (salesOrderSet.HasQuotedProduct)
            {
                // An order with a quoted product never shows the payment panel, and it also skips
                // the payment preset below.
                PaymentPanel.Visible = false;
            }

            // setup payment method panels, including the [Purchase Order] one
            SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.Payment;
            // The payment/purchase-order choice is offered only when purchase orders are active.
            // Payment was preselected just before this.
            if (Configuration.SalesOrderMethodsPurchaseOrderActive == false)
            {
                SalesOrderMethodsPanel.Visible = false;
            }
            else
            {
                SalesOrderMethodsPanel.Visible = true;
            }
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;

            // preset the payment method if the order has a valid payment or does not require a purchase order but payment
            if (!salesOrderSet.HasQuotedProduct &&
                ((salesPayments.Count > 0) || (Configuration.SalesOrderMethodsPurchaseOrderActive == false) || string.IsNullOrEmpty(salesOrderSet.PurchaseOrderNumber)))
            {
                // Payment is chosen when there is no quoted product and at least one of these
                // holds: saved payments exist, purchase orders are inactive, or no PO number is
                // saved. For example, with purchase orders active, no saved payments and a saved
                // PO number, the purchase order branch is taken instead.
                SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.Payment;
                PaymentMethodsSetupTab();
                SetupPaymentMethodRadioButtonList();
                SetupExpirationDropDownLists();
                SetupAccountTypeDropDownList();

                // get the first 'valid' payment method from the list of existing matching payments
                SalesPayment salesOrderPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.PurchaseOrder && p.PaymentMethod != (int)PaymentMethodType.Points).FirstOrDefault();
                // The saved method is preselected only if the radio list offers it and the item is
                // enabled, so a saved method that is now unavailable is silently ignored.
                if ((salesOrderPayment != null) && (PaymentMethodRadioButtonList.Items.FindByValue(salesOrderPayment.PaymentMethod.ToString()) != null) && (PaymentMethodRadioButtonList.Items.FindByValue(salesOrderPayment.PaymentMethod.ToString()).Enabled == true))
                {
                    PaymentMethodRadioButtonList.SelectedValue = salesOrderPayment.PaymentMethod.ToString();
                    // The selected string value is parsed back into PaymentMethodType to decide
                    // which panel to show.
                    PaymentMethodType paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

                    // switch to the selected payment method
                    ACHPanel.Visible = false;
                    // All payment panels are hidden first, so at most one stays visible after the
                    // checks below.
                    CreditCardPanel.Visible = false;
                    PaymentProfilePanel.Visible = false;
                    if (paymentMethod == PaymentMethodType.Ach)
                    {
                        ACHPanel.Visible = true;
                    }
                    else if (paymentMethod == PaymentMethodType.CreditCard)
                    {
                        CreditCardPanel.Visible = true;
                    }
                    else if (paymentMethod == PaymentMethodType.PaymentProfile)
                    {
                        PaymentProfilePanel.Visible = true;
                        // Profiles are loaded here, before the preset below tries to find a
                        // matching profile item.
                        SetupAvailablePaymentProfiles();
                    }

                    // preset payment form according to payment method and payment profile or account fields
                    if (salesOrderPayment.PaymentMethod == (int)PaymentMethodType.Ach && !string.IsNullOrEmpty(salesOrderPayment.AccountNumber))
                    {
                        // Bank details are restored only when an encrypted account number was
                        // saved. The number is decrypted with the configured key before it is
                        // displayed.
                        InstitutionNameTextBox.Text = salesOrderPayment.InstitutionName;
                        InstitutionNumberTextBox.Text = salesOrderPayment.InstitutionNumber;
                        AccountTypeDropDownList.SelectedValue = salesOrderPayment.AccountType.ToString();
                        AccountNumberTextBox.Text = SymmetricStringCrypt.Decrypt(salesOrderPayment.AccountNumber, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesOrderPayment.PaymentMethod == (int)PaymentMethodType.CreditCard && !string.IsNullOrEmpty(salesOrderPayment.CreditCardNumber))
                    {
                        CreditCardNumberTextBox.Text = SymmetricStringCrypt.Decrypt(salesOrderPayment.CreditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // The card verification number is always left blank and must be entered
                        // again.
                        CreditCardVerificationNumberTextBox.Text = string.Empty;
                        // Expiry month and year are stored encrypted, and each decrypted value
                        // must equal an existing drop-down item, because SelectedValue throws
                        // otherwise.
                        ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesOrderPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                        ExpirationYearDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesOrderPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesOrderPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile && !string.IsNullOrEmpty(salesOrderPayment.PaymentNumber))
                    {
                        string profileNumber = SymmetricStringCrypt.Decrypt(salesOrderPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                        string paymentNumber = SymmetricStringCrypt.Decrypt(salesOrderPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                        // Profile items use "profile:payment" as their value, and the item is
                        // selected only when that exact pair is listed.
                        if (PaymentProfileRadioButtonList.Items.FindByValue(profileNumber + ":" + paymentNumber) != null)
                        {
                            PaymentProfileRadioButtonList.SelectedValue = profileNumber + ":" + paymentNumber;
                        }
                    }
                }
            }
            else
            {
                // The purchase order method takes over, and the payment method controls are not
                // set up.
                SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PurchaseOrder;
                PurchaseOrderMethodsSetupTab();
            }

            // The saved PO number is restored in both branches.
            PurchaseOrderNumberTextBox.Text = salesOrderSet.PurchaseOrderNumber;

            // setup the terms and conditions checkbox list
            PrepareTermsAndConditions();
            // Billing and shipping information is written a second time, after the payment setup
            // above has run.
            SetBillingAndShippingInformation();
            PreparePaymentItem();
        }
    }
}
