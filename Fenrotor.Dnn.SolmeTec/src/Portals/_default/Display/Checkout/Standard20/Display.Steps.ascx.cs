/*
 * Drives two steps of a checkout page, billing-and-shipping and place-order, as part of a
 * storefront module class. ChangeBillingAndShippingStep sets panel and navigation-link state,
 * binds the sales order and refills the address fields from it. ChangePlaceOrderStep shows the
 * order summary and chooses between paying first and entering a purchase order first, restoring
 * any approval payment already on record. Both steps read fields shared across the class
 * (salesOrder, salesPayments, user, listController, dynamicFormControl), and the billing step
 * calls BindSalesOrder before it reads salesOrder. The two event handlers react to
 * shipping-country and same-as-billing changes, and each finishes by refreshing the shipping data.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Globalization;
using Fenrotor.Math.Units;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Runs on a postback after the shipping country changes, and rebuilds the subdivision
        /// options for the newly selected country.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A country without a postal code system disables the validator, so an empty shipping
            // postal code is accepted for it.
            var country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
            // The region list is looked up under a key made of ListNames.Country, the separator
            // and the selected ISO code. Each subdivision takes the Text of the entry whose Value
            // equals its Abbreviation and otherwise keeps its own Name.
            var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue);
            subdivisions.ForEach(x => x.LocalizedName = regionList.Any(y => y.Value == x.Abbreviation) ? regionList.First(z => z.Value == x.Abbreviation).Text : x.Name);
            // Sorting by the localized name makes the option order follow the displayed text
            // rather than the stored names.
            subdivisions = subdivisions.OrderBy(x => x.LocalizedName).ToList();
            // Clearing first keeps options from the previously selected country out of the list.
            ShippingSubdivisionDropDownList.Items.Clear();
            // When a subdivision is optional, a not-applicable option with an empty value goes
            // first, so choosing it submits an empty subdivision code.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty));
            }
            // Each option's value is the abbreviation, and this is the code that the restore logic
            // later matches against the stored subdivision code.
            subdivisions.ForEach(x => ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.LocalizedName, x.Abbreviation)));
            // Called last so it sees the new country and the rebuilt subdivision list.
            UpdateShippingAddress();
        }

        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // A checked box hides the separate shipping address, and the shipping methods are
            // recalculated for the address now in effect.
            ShippingAddressPanel.Visible = !SameAsBillingCheckBox.Checked;
            UpdateShippingMethods();
        }

        /// <summary>
        /// Hides both step panels. Each step then shows only its own panel, so in single-page view
        /// exactly one step panel ends up visible.
        /// </summary>
        private void ConfigureForSinglePageView()
        {
            BillingAndShippingPanel.Visible = false;
            PlaceOrderPanel.Visible = false;
        }

        private void ChangeBillingAndShippingStep()
        {
            // Single-page view resets the step panels, while the stepped view hides the link
            // buttons that lead outside the flow.
            if (Configuration.CheckoutPageViewMode == PageViewMode.SinglePage)
            {
                ConfigureForSinglePageView();
            }
            else
            {
                // remove or hide out of flow links
                ViewCartLinkButton.Visible = false;
                ReviewOrderLinkButton.Visible = false;
            }
            // show in flow links
            BillingAndShippingPanel.Visible = true;

            // The account section appears only when anonymous checkout is active and the visitor
            // is not logged in.
            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                AccountSectionPanel.Visible = true;

                // An empty setting uses the platform's default registration URL. Otherwise the
                // setting is parsed with int.Parse as a tab ID, so a non-numeric value throws. In
                // both cases the current raw URL is encoded and passed as the return URL.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    AccountRegistrationHyperLink.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    AccountRegistrationHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null, QueryStringKeys.ReturnUrl + FenrotorConstants.ReturnUrlSeparator + HttpUtility.UrlEncode(Request.RawUrl));
                }

                // Follows the same rule as the registration link: an empty setting gives the
                // default login URL, and otherwise the setting is parsed as a tab ID.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    AccountLoginHyperLink.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    AccountLoginHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, QueryStringKeys.ReturnUrl + FenrotorConstants.ReturnUrlSeparator + HttpUtility.UrlEncode(Request.RawUrl));
                }
            }
            else
            {
                AccountSectionPanel.Visible = false;
            }

            // The current step's link is disabled and gets "-disabled" appended to its CssClass,
            // while the other links have that suffix removed. For example, "step" becomes
            // "step-disabled" and changes back to "step" later.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("-disabled", string.Empty);
            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.CssClass += "-disabled";
            PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass.Replace("-disabled", string.Empty);

            // Must run before the address dropdown count and the salesOrder fields below are read.
            BindSalesOrder();

            // show address book only if it is not empty
            if (BillingUserAddressDropDownListControl.Items.Count > 1)
            {
                // A count of one or less counts as empty, so a lone item keeps both address book
                // panels hidden.
                BilingUserAddressBookPanel.Visible = true;
                ShippingUserAddressBookPanel.Visible = true;
            }
            else
            {
                BilingUserAddressBookPanel.Visible = false;
                ShippingUserAddressBookPanel.Visible = false;
            }

            // hide save addresses if user is anonymous
            if (user.UserID <= 0)
            {
                // A UserID of zero or less has no profile to write to, so the save-address and
                // profile-update options are hidden.
                SaveBillingUserAddressPanel.Visible = false;
                UpdateUserProfilePanel.Visible = false;
            }

            // restore addresses if quote already has billing details
            if (!string.IsNullOrEmpty(salesOrder.BillingFirstName))
            {
                // Restoring starts only when a billing first name is stored. The other fields are
                // copied as they are, even when empty.
                BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrder.BillingLastName;
                BillingCompanyTextBox.Text = salesOrder.BillingCompany;
                BillingStreetTextBox.Text = salesOrder.BillingStreet;
                BillingCityTextBox.Text = salesOrder.BillingCity;
                // The country has to be selected first, because the subdivision rebuild below
                // reads SelectedValue.
                BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;
                var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
                var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + FenrotorConstants.RegionCountrySeparator + BillingCountryDropDownList.SelectedValue);
                subdivisions.ForEach(x => x.LocalizedName = regionList.Any(y => y.Value == x.Abbreviation) ? regionList.First(z => z.Value == x.Abbreviation).Text : x.Name);
                subdivisions = subdivisions.OrderBy(x => x.LocalizedName).ToList();
                BillingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty));
                }
                subdivisions.ForEach(x => BillingSubdivisionDropDownList.Items.Add(new ListItem(x.LocalizedName, x.Abbreviation)));
                // The stored code has to match one of the rebuilt options, which is why the list
                // is rebuilt before this assignment. An empty stored code is passed as null.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;
                BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
                BillingPhoneTextBox.Text = salesOrder.BillingPhone;
                BillingEmailTextBox.Text = salesOrder.BillingEmail;
                BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;
                // Same-as-billing applies only when all ten billing and shipping fields are
                // exactly equal, compared as case-sensitive strings. A single difference, such as
                // another phone number, shows the shipping panel filled with the stored shipping
                // values.
                if (salesOrder.BillingCity == salesOrder.ShippingCity && salesOrder.BillingCompany == salesOrder.ShippingCompany && salesOrder.BillingCountryCode == salesOrder.ShippingCountryCode && salesOrder.BillingEmail == salesOrder.ShippingEmail && salesOrder.BillingFirstName == salesOrder.ShippingFirstName && salesOrder.BillingLastName == salesOrder.ShippingLastName && salesOrder.BillingPhone == salesOrder.ShippingPhone && salesOrder.BillingPostalCode == salesOrder.ShippingPostalCode && salesOrder.BillingStreet == salesOrder.ShippingStreet && salesOrder.BillingSubdivisionCode == salesOrder.ShippingSubdivisionCode)
                {
                    SameAsBillingCheckBox.Checked = true;
                    ShippingAddressPanel.Visible = false;
                    UpdateShippingMethods();
                }
                else
                {
                    SameAsBillingCheckBox.Checked = false;
                    ShippingAddressPanel.Visible = true;
                    ShippingFirstNameTextBox.Text = salesOrder.ShippingFirstName;
                    ShippingLastNameTextBox.Text = salesOrder.ShippingLastName;
                    ShippingCompanyTextBox.Text = salesOrder.ShippingCompany;
                    ShippingStreetTextBox.Text = salesOrder.ShippingStreet;
                    ShippingCityTextBox.Text = salesOrder.ShippingCity;
                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
                    // Rebuilds the shipping subdivisions for the stored shipping country in the
                    // same way as the country-change handler. UpdateShippingAddress is called
                    // later, and only for orders that need shipping.
                    subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                    regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue);
                    subdivisions.ForEach(x => x.LocalizedName = regionList.Any(y => y.Value == x.Abbreviation) ? regionList.First(z => z.Value == x.Abbreviation).Text : x.Name);
                    subdivisions = subdivisions.OrderBy(x => x.LocalizedName).ToList();
                    ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), string.Empty));
                    }
                    subdivisions.ForEach(x => ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.LocalizedName, x.Abbreviation)));
                    ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode) ? null : salesOrder.ShippingSubdivisionCode;
                    ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
                    ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
                    ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
                }
            }

            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // show or hide shipping panel
            ShippingSectionPanel.Visible = false;
            var productVariantController = new ProductVariantController();
            if (salesOrder.RequireShipping)
            {
                // The shipping section starts hidden and is shown, with its address refreshed,
                // only when the order needs shipping.
                ShippingSectionPanel.Visible = true;
                UpdateShippingAddress();
            }

            // display other info panel if dynamic form or coupons exist
            var couponCount = new CouponController().GetActiveCoupons(PortalId).Count();
            // The other-information panel appears when a dynamic form control exists or the portal
            // has at least one active coupon. With no form and zero coupons, the panel is hidden
            // and no form values are restored.
            if (dynamicFormControl != null || couponCount > 0)
            {
                OtherInformationPanel.Visible = true;
                if (couponCount > 0)
                {
                    CouponPanel.Visible = true;
                    UpdateCoupons();
                }
                else
                {
                    CouponPanel.Visible = false;
                }

                // Earlier answers from the order's DynamicFormResult are restored into both
                // containers that may hold the form controls.
                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrder.DynamicFormResult);
            }
            else
            {
                OtherInformationPanel.Visible = false;
            }
        }

        private void ChangePlaceOrderStep()
        {
            // Single-page view also hides the edit-cart link, while the stepped view hides only
            // the link back to billing.
            if (Configuration.CheckoutPageViewMode == PageViewMode.SinglePage)
            {
                ConfigureForSinglePageView();
                EditCartLinkButton.Visible = false;
            }
            else
            {
                // remove or hide out of flow links
                ViewBillingLinkButton.Visible = false;
            }

            // show in flow links
            PlaceOrderPanel.Visible = true;

            // The summary, the cart and the order-method options are bound before any selection is
            // made on them.
            UpdateSalesOrderSummary();
            UpdateCartItems();
            BindSalesOrderMethods();

            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("-disabled", string.Empty);
            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass.Replace("-disabled", string.Empty);
            PlaceOrderNavigationLinkButton.CssClass += "-disabled";

            // Prepaid is the default selection. The method choice is shown only when purchase
            // orders are active, and it is applied before the payment methods are bound.
            SalesOrderMethodsRadioButtonList.SelectedValue = ((int)SalesOrderMethodType.PaymentPrepaid).ToString();
            SalesOrderMethodsPanel.Visible = Configuration.SalesOrderMethodsPurchaseOrderActive;
            ChangeSalesOrderMethod();
            BindPaymentMethods();

            // decide between payment first and purchase order first
            if (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                // Payment-first is used when any payment exists, when purchase orders are
                // inactive, or when no purchase order number is stored. For example, with no
                // payments, purchase orders active and a stored number, the purchase-order branch
                // runs instead.
                SalesOrderMethodsRadioButtonList.SelectedValue = ((int) SalesOrderMethodType.PaymentPrepaid).ToString();
                ChangeSalesOrderMethod();
                // if it is payment first, set method and show add form
                UpdateSalesPaymentAddForm();
                BindSalesPayments();
                // display payment and credit card
                var salesPayment = salesPayments.Where(x => x.IsApproval).FirstOrDefault();
                // Only the first approval payment is restored, and with no such payment the form
                // stays empty.
                if (salesPayment != null)
                {
                    // The stored method must exist in the list and be enabled. Otherwise nothing
                    // about the payment is restored.
                    if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
                    {
                        if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
                        {
                            PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();
                            // The selected value is parsed back to the enum. All three method
                            // panels are hidden, and then only the matching one is shown.
                            var paymentMethodType = (PaymentMethodType) Enum.ToObject(typeof (PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

                            CreditCardPanel.Visible = false;
                            PaymentProfilePanel.Visible = false;
                            MolliePanel.Visible = false;
                            if (paymentMethodType == PaymentMethodType.CreditCard)
                            {
                                CreditCardPanel.Visible = true;
                            }
                            else if (paymentMethodType == PaymentMethodType.PaymentProfile)
                            {
                                PaymentProfilePanel.Visible = true;
                                BindPaymentProfile();
                            }
                            else if (paymentMethodType == PaymentMethodType.Mollie)
                            {
                                MolliePanel.Visible = true;
                            }

                            if (salesPayment.PaymentMethod == (int) PaymentMethodType.CreditCard && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
                            {
                                // The stored card fields are decrypted with the configured key to
                                // refill the form, and the verification number is always left
                                // blank. The decrypted expiry values have to match items in the
                                // dropdowns.
                                CreditCardNumberTextBox.Text = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                                CreditCardVerificationNumberTextBox.Text = string.Empty;
                                ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                ExpirationYearDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                            }
                            else if (salesPayment.PaymentMethod == (int) PaymentMethodType.PaymentProfile && !string.IsNullOrEmpty(salesPayment.PaymentNumber))
                            {
                                // The decrypted profile and payment numbers are joined with the
                                // separator to form the radio item value, and that item is
                                // selected only if it exists.
                                var profileNumber = SymmetricStringCrypt.Decrypt(salesPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                                var paymentNumber = SymmetricStringCrypt.Decrypt(salesPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                                if (PaymentProfileRadioButtonList.Items.FindByValue(profileNumber + FenrotorConstants.PaymentProfileSeparator + paymentNumber) != null)
                                {
                                    PaymentProfileRadioButtonList.SelectedValue = profileNumber + FenrotorConstants.PaymentProfileSeparator + paymentNumber;
                                }
                            }
                            else if (salesPayment.PaymentMethod == (int) PaymentMethodType.Mollie && !string.IsNullOrEmpty(salesPayment.InstitutionNumber))
                            {
                                // The institution number is stored as the plain option value, so
                                // it is selected without decryption.
                                InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                            }
                        }
                    }
                }
            }
            else
            {
                // if it is purchase order first, add the purchase order method and show add form
                SalesOrderMethodsRadioButtonList.SelectedValue = ((int) SalesOrderMethodType.PurchaseOrder).ToString();
                // Purchase-order-first selects that method and adds a purchase-order payment
                // entry.
                AddPurchaseOrderMethodSalesPayment();
            }

            // This runs after both branches, so the number field always shows the stored value
            // before totals, cart items and payments are refreshed.
            PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;
            UpdateTotalAndDue();
            UpdateCartItems();
            UpdateSalesPayments();
        }
    }
}
