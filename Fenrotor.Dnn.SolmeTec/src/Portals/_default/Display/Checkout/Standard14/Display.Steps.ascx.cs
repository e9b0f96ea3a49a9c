/*
 * Runs two steps of a multi-step checkout page: the billing-and-shipping form and the place-order
 * review. It also handles the shipping-country change and the same-as-billing toggle between them.
 * Both Show methods first hide every step panel through ResetAllActivePanels, then reveal one
 * panel and restyle the navigation links. They read the shared salesOrder, salesPayments,
 * listController and dynamicFormControl fields, which Page_Init fills on each request, so they
 * must run after initialization. Every subdivision drop-down is rebuilt the same way: take the
 * active subdivisions of the chosen country, override display names from the portal Region list,
 * sort them, then add them.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region ShippingAddressPanel
        /// <summary>
        /// Rebuilds the shipping subdivision list for the newly chosen country, then rebinds the
        /// shipping method list so it is refreshed after the address change.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected value is passed as an ISO alpha-2 code, so the country drop-down's item
            // values are two-letter codes.
            var country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);

            // For a country without a postal code system the postal code validator is turned off,
            // so the field may stay empty.
            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);

            // The Region list entries are looked up under a parent key built from the Country list
            // name, ".ISOAlpha2Code." and the selected code. For a selected value of CA the key
            // ends in ISOAlpha2Code.CA. An entry's Text is compared with a subdivision code and
            // its Value becomes the shown name.
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region,
                                                                  Global.ListNames.Country + ".ISOAlpha2Code." +
                                                                  ShippingCountryDropDownList.SelectedValue);

            subdivisions.ForEach(x =>
                {
                    // A Region entry whose Text equals the subdivision code replaces DisplayName
                    // with its Value. SingleOrDefault throws if two entries share the same Text.
                    if (regionList.SingleOrDefault(k => k.Text == x.Code) != null)
                        x.DisplayName = regionList.SingleOrDefault(k => k.Text == x.Code).Value;
                });

            // Sorting happens before the empty-name fallback below, so subdivisions whose
            // DisplayName is still empty sort ahead of named ones.
            subdivisions = subdivisions.OrderBy(x => x.DisplayName).ToList();

            // Clearing first stops repeated country changes from appending to the previous
            // country's items.
            ShippingSubdivisionDropDownList.Items.Clear();
            // When a subdivision is optional, a localized "not applicable" item with an empty
            // value heads the list so the user can choose none.
            if (!Configuration.GeneralProfileSubdivisionRequired)
                ShippingSubdivisionDropDownList.Items.Add(
                    new ListItem(
                        Localization.GetString(Global.LocalizedStrings.Message_NotApplicable,
                                               Global.FilePaths.LocalSharedResourceFile), ""));
            subdivisions.ForEach(
                x =>
                    {
                        // A subdivision with no Region override falls back to its Name for
                        // display. The item value is always the subdivision code.
                        if (x.DisplayName == "")
                            x.DisplayName = x.Name;
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.DisplayName, x.Code));
                    }
                );

            // Shipping methods are rebound only after the subdivision list is rebuilt for the new
            // country.
            Bind_ShippingMethodDropDownList();
        }

        /// <summary>
        /// Hides the separate shipping fields while the box is checked and then recalculates the
        /// sales order, so the order reflects the switch between shipping to the billing address
        /// and shipping to its own address.
        /// </summary>
        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ShippingAddressDetailsViewPanel.Visible = !SameAsBillingCheckBox.Checked;
            RecalculateSalesOrder();
        }

        #endregion

        /// <summary>
        /// Each Show method calls this first, so only one step panel is visible at a time.
        /// </summary>
        private void ResetAllActivePanels()
        {
            BillingAndShippingPanel.Visible = false;
            PlaceOrderPanel.Visible = false;
        }

        /// <summary>
        /// Prepares the billing-and-shipping step. It shows account prompts, shows or hides the
        /// address book panels and refills the address fields from salesOrder. It shows the
        /// shipping panels only when the order needs shipping, and sets up the coupon and dynamic
        /// form section.
        /// </summary>
        private void ShowBillingAndShippingPanel()
        {
            ResetAllActivePanels();

            BillingAndShippingPanel.Visible = true;

            // Anonymous checkout is allowed but the user is signed out, so register and login
            // buttons are offered. Both carry the URL-encoded current raw URL as their return
            // target.
            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                AccountSectionPanel.Visible = true;

                // An empty registration setting uses the portal's default register URL. Otherwise
                // the setting is parsed as a tab ID, localized for the portal, and given a
                // ReturnUrl query pair. A non-numeric setting makes int.Parse throw.
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                    AccountRegistrationDnnRadButton.NavigateUrl =
                        DotNetNuke.Common.Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                else
                    AccountRegistrationDnnRadButton.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(
                        Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null,
                        Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));

                // The login button follows the same rule as registration: default login URL when
                // the setting is empty, otherwise the localized tab from the parsed setting.
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                    AccountLoginDnnRadButton.NavigateUrl = DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                else
                    AccountLoginDnnRadButton.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(
                        Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null,
                        Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
            }
            else
                AccountSectionPanel.Visible = false;
            // View Cart stays clickable, and the current step's link is disabled and bold. Place
            // Order is only un-bolded; its Enabled state is not changed here.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.Font.Bold = false;

            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.Font.Bold = true;

            PlaceOrderNavigationLinkButton.Font.Bold = false;

            // Billing countries are bound before BillingCountryDropDownList.SelectedValue is set
            // below, so the saved country code can be found in the list.
            Bind_BillingCountryDropDownList();

            // When the billing address drop-down holds more than one item, both address book
            // panels show; with one item or none, both are hidden. The shipping panel follows the
            // billing count.
            if (BillingUserAddressDropDownListControl.Items.Count > 1)
            {
                BilingUserAddressBookPanel.Visible = true;
                ShippingUserAddressBookPanel.Visible = true;
            }
            else
            {
                BilingUserAddressBookPanel.Visible = false;
                ShippingUserAddressBookPanel.Visible = false;
            }

            // A non-empty saved billing first name is the only test for refilling: when it holds,
            // every billing field, and the shipping fields if they differ, are loaded from
            // salesOrder.
            if (!String.IsNullOrEmpty(salesOrder.BillingFirstName))
            {
                BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrder.BillingLastName;
                BillingCompanyTextBox.Text = salesOrder.BillingCompany;
                BillingStreetTextBox.Text = salesOrder.BillingStreet;
                BillingCityTextBox.Text = salesOrder.BillingCity;
                BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;


                // The billing subdivision list is rebuilt in the same way as in
                // ShippingCountryDropDownList_SelectedIndexChanged, but for the saved billing
                // country.
                var subdivisions =
                    Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region,
                                                                      Global.ListNames.Country + ".ISOAlpha2Code." +
                                                                      BillingCountryDropDownList.SelectedValue);

                subdivisions.ForEach(x =>
                    {
                        if (regionList.SingleOrDefault(k => k.Text == x.Code) != null)
                            x.DisplayName = regionList.SingleOrDefault(k => k.Text == x.Code).Value;
                    });

                subdivisions = subdivisions.OrderBy(x => x.DisplayName).ToList();

                BillingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                    BillingSubdivisionDropDownList.Items.Add(
                        new ListItem(
                            Localization.GetString(Global.LocalizedStrings.Message_NotApplicable,
                                                   Global.FilePaths.LocalSharedResourceFile), ""));
                subdivisions.ForEach(x =>    
                    {
                        if (x.DisplayName == "")
                            x.DisplayName = x.Name;
                        BillingSubdivisionDropDownList.Items.Add(new ListItem(x.DisplayName, x.Code));
                    }
                );

                // The saved code must be one of the codes just added, because setting
                // SelectedValue to a value that is not among existing items throws.
                BillingSubdivisionDropDownList.SelectedValue =
                    String.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;

                BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
                BillingPhoneTextBox.Text = salesOrder.BillingPhone;
                BillingEmailTextBox.Text = salesOrder.BillingEmail;
                BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;

                // Same-as-billing is checked only when all ten address fields match exactly. The
                // comparison is ordinal and case-sensitive, and two nulls count as equal. A single
                // difference, even in email alone, shows the separate shipping form.
                if (salesOrder.BillingCity == salesOrder.ShippingCity
                    && salesOrder.BillingCompany == salesOrder.ShippingCompany
                    && salesOrder.BillingCountryCode == salesOrder.ShippingCountryCode
                    && salesOrder.BillingEmail == salesOrder.ShippingEmail
                    && salesOrder.BillingFirstName == salesOrder.ShippingFirstName
                    && salesOrder.BillingLastName == salesOrder.ShippingLastName
                    && salesOrder.BillingPhone == salesOrder.ShippingPhone
                    && salesOrder.BillingPostalCode == salesOrder.ShippingPostalCode
                    && salesOrder.BillingStreet == salesOrder.ShippingStreet
                    && salesOrder.BillingSubdivisionCode == salesOrder.ShippingSubdivisionCode)
                {
                    SameAsBillingCheckBox.Checked = true;
                    ShippingAddressDetailsViewPanel.Visible = false;
                    // Recalculation runs in this branch, as it does in
                    // SameAsBillingCheckBox_CheckedChanged; the differing-address branch does not
                    // recalculate.
                    RecalculateSalesOrder();
                }
                else
                {
                    SameAsBillingCheckBox.Checked = false;
                    ShippingAddressDetailsViewPanel.Visible = true;

                    ShippingFirstNameTextBox.Text = salesOrder.ShippingFirstName;
                    ShippingLastNameTextBox.Text = salesOrder.ShippingLastName;
                    ShippingCompanyTextBox.Text = salesOrder.ShippingCompany;
                    ShippingStreetTextBox.Text = salesOrder.ShippingStreet;
                    ShippingCityTextBox.Text = salesOrder.ShippingCity;
                    // The shipping fields and subdivision list are refilled from the saved
                    // shipping address, using the same rebuild as the country-change handler.
                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;

                    subdivisions =
                        Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);

                    regionList = listController.GetListEntryInfoItems(Global.ListNames.Region,
                                                                      Global.ListNames.Country + ".ISOAlpha2Code." +
                                                                      ShippingCountryDropDownList.SelectedValue);

                    subdivisions.ForEach(x =>
                        {
                            if (regionList.SingleOrDefault(k => k.Text == x.Code) != null)
                                x.DisplayName = regionList.SingleOrDefault(k => k.Text == x.Code).Value;
                        });

                    subdivisions = subdivisions.OrderBy(x => x.DisplayName).ToList();

                    ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired)
                        ShippingSubdivisionDropDownList.Items.Add(
                            new ListItem(
                                Localization.GetString(Global.LocalizedStrings.Message_NotApplicable,
                                                       Global.FilePaths.LocalSharedResourceFile), ""));
                    subdivisions.ForEach(x =>
                        {
                            if (x.DisplayName == "")
                                x.DisplayName = x.Name;
                            ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.DisplayName, x.Code));
                        }
                    );

                    ShippingSubdivisionDropDownList.SelectedValue =
                        String.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode)
                            ? null
                            : salesOrder.ShippingSubdivisionCode;

                    ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
                    ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
                    ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
                }
            }

            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;
            // The shipping panels start hidden and are shown only for orders with RequireShipping.
            // Only then is the shipping method list bound.
            ShippingAddressPanel.Visible = false;
            ShippingMethodPanel.Visible = false;
            var productvariantcontroller = new ProductVariantController();

            if (salesOrder.RequireShipping)
            {
                ShippingAddressPanel.Visible = true;
                ShippingMethodPanel.Visible = true;
                Bind_ShippingMethodDropDownList();

                // The saved method is reselected only if it still exists, is not marked Deleted
                // and is in the bound list. Otherwise the list keeps whatever it selected while
                // binding.
                if (salesOrder.ShippingMethodID != null)
                {
                    ShippingMethod shippingMethod =
                        new ShippingMethodController().GetShippingMethod((int) salesOrder.ShippingMethodID);
                    if (shippingMethod != null && shippingMethod.Deleted == false)
                    {
                        if (ShippingMethodDropDownList.Items.FindByValue(shippingMethod.ShippingMethodID.ToString()) !=
                            null)
                            ShippingMethodDropDownList.SelectedValue = shippingMethod.ShippingMethodID.ToString();
                    }
                }
            }

            // The Other Information section shows when Page_Init rendered a dynamic form or the
            // portal has active coupons. With no form and zero coupons it is hidden entirely.
            var couponcontroller = new CouponController();
            int couponcount = couponcontroller.GetActiveCoupons(PortalId).Count();
            if (dynamicFormControl != null || couponcount > 0)
            {
                OtherInformationPanel.Visible = true;
                if (couponcount > 0)
                {
                    CouponPanel.Visible = true;
                    Bind_DynamicFormListView();

                }
                else
                    CouponPanel.Visible = false;

                // Saved answers are restored into both containers, because Page_Init may place the
                // form in the placeholder or bind it as rows of the list view.
                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrder.DynamicFormResult);
            }
            else
                OtherInformationPanel.Visible = false;
        }

        /// <summary>
        /// Prepares the review step. It binds the cart and addresses, restyles navigation and picks
        /// normal checkout or purchase order. It then restores the first accepted payment's method
        /// and its saved details.
        /// </summary>
        private void ShowPlaceOrderPanel()
        {
            ResetAllActivePanels();

            PlaceOrderPanel.Visible = true;

            Bind_ShoppingCart();
            Bind_SalesOrderAddress();

            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.Font.Bold = false;

            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.Font.Bold = false;

            PlaceOrderNavigationLinkButton.Font.Bold = true;

            // Checkout is selected and applied before payment methods are bound, so binding starts
            // from the normal checkout state.
            SalesOrderMethodsRadioButtonList.SelectedValue = ((int) SalesOrderMethodType.Checkout).ToString();

            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
                SalesOrderMethodsPanel.Visible = true;
            else
                SalesOrderMethodsPanel.Visible = false;

            ActiveSalesOrderMethodChanged();
            Bind_PaymentMethodsRadioButtonList();

            // Normal checkout is kept when a payment exists, purchase orders are disabled or no PO
            // number was saved. Purchase-order mode opens only with a saved PO number, no payments
            // and purchase orders enabled.
            if (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive ||
                String.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = ((int) SalesOrderMethodType.Checkout).ToString();
                ActiveSalesOrderMethodChanged();

                ActivePaymentMethodChanged();

                // The first accepted payment decides what to restore. Its method is reselected
                // only if that item is in the bound list and enabled.
                var salesPayment = salesPayments.Where(x => x.IsAccepted).FirstOrDefault();
                if (salesPayment != null)
                {
                    if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
                        if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
                        {
                            PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();

                            // The credit card panel and MolliePanel follow the restored method;
                            // the radio list's values are PaymentMethod enum numbers as text.
                            CreditCardPanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethod.CreditCard);
                            MolliePanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethod.Mollie);

                            if (salesPayment.PaymentMethod == (int) PaymentMethod.CreditCard &&
                                !String.IsNullOrEmpty(salesPayment.CreditCardNumber))
                            {
                                // The card number and verification code are always left blank.
                                // Only the expiry month and year are refilled, by decrypting the
                                // stored values with the configured key.
                                CreditCardNumberTextBox.Text = String.Empty;
                                CreditCardVerificationNumberTextBox.Text = String.Empty;
                                ExpirationMonthDropDownList.SelectedValue =
                                    SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth,
                                                                 Configuration.DecryptedSecurityEncryptionKey);
                                ExpirationYearTextBox.Text =
                                    SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear,
                                                                 Configuration.DecryptedSecurityEncryptionKey);
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethod.Mollie && !String.IsNullOrEmpty(salesPayment.InstitutionNumber))
                            {
                                // For a method with a saved institution number, that institution
                                // is reselected in the drop-down.
                                InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                            }
                        }
                }
            }
            else
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = ((int) SalesOrderMethodType.PurchaseOrder).ToString();
                ActivePurchaseOrderMethodChanged();
            }

            // The saved PO number is shown whichever order method was chosen above.
            PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

            // Validation runs after every selection is restored, so it checks the state the user
            // will see.
            ValidateAll();

            Bind_SalesOrderAddress();

            Bind_StoresWithPromotionMessagesListView();
        }
    }
}
