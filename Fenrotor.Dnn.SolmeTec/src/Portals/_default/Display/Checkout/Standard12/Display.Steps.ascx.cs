/*
 * Prepares two checkout steps of the storefront display, billing and shipping and then order
 * placement, by showing the right panels and refilling controls from the current sales order. Each
 * method calls EnsureSalesOrder first and then reads the shared salesOrder field; ViewPlaceOrder
 * also reads salesPayments, and ViewBillingAndShipping uses listController and dynamicFormControl.
 * Both set the navigation link buttons so the current step is bold and the earlier steps stay
 * clickable. ViewBillingAndShipping restores account links, addresses, subdivisions, shipping
 * method, coupons and custom fields. ViewPlaceOrder restores cart items, the header, the payment
 * or purchase-order choice, saved payment details and the terms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.DynamicControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Services.Localization;
using DnnGlobals = DotNetNuke.Common.Globals;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region private declarations

        #endregion

        #region private

        /// <summary>
        /// Shows the billing and shipping step; saved addresses are copied into the form only when
        /// the order already has a billing first name, so a fresh order leaves the address fields
        /// as they are.
        /// </summary>
        private void ViewBillingAndShipping()
        {
            // Must run before anything else here, because every later step reads salesOrder.
            this.EnsureSalesOrder();

            BillingAndShippingPanel.Visible = true;

            // Account

            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                // Reached only when anonymous checkout is on and the visitor is not signed in;
                // signed-in users always get the panel hidden in the else branch.
                AccountSectionPanel.Visible = true;
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    // With no custom registration page set, the platform's registration URL is
                    // used, carrying the URL-encoded current raw URL so the visitor can come back
                    // to checkout afterwards.
                    AccountRegistrationDnnRadButton.NavigateUrl = DnnGlobals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    // The setting is parsed as a tab ID with int.Parse, so a non-numeric value
                    // throws FormatException; the tab is localized for this portal and the return
                    // URL is passed as a key=value query parameter.
                    AccountRegistrationDnnRadButton.NavigateUrl = DnnGlobals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null, new[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) });
                }

                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // Same fallback rule as registration: the platform login URL is used unless a
                    // login tab ID is configured.
                    AccountLoginDnnRadButton.NavigateUrl = DnnGlobals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    AccountLoginDnnRadButton.NavigateUrl = DnnGlobals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, new[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) });
                }
            }
            else
            {
                AccountSectionPanel.Visible = false;
            }

            // The current step's link is disabled and bold, the cart link stays enabled for going
            // back, and the place-order link is only unbolded.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.Font.Bold = false;

            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.Font.Bold = true;

            PlaceOrderNavigationLinkButton.Font.Bold = false;

            // Billing

            this.BindUserAddressBook();

            // The address book panels appear only when BindUserAddressBook leaves more than one
            // item in the billing dropdown; with one item or none, both billing and shipping
            // panels stay hidden.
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

            // Bind the fields.

            if (!string.IsNullOrEmpty(salesOrder.BillingFirstName))
            {
                BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrder.BillingLastName;
                BillingCompanyTextBox.Text = salesOrder.BillingCompany;
                BillingStreetTextBox.Text = salesOrder.BillingStreet;
                BillingCityTextBox.Text = salesOrder.BillingCity;
                // The country is selected before the subdivision list is rebuilt, because that
                // list is built for the selected country.
                BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;

                // Region list entries stored under the key Country plus a dot plus the country
                // code supply each subdivision's localized CustomText, and sorting on that text
                // orders the list in the display language.
                List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
                IEnumerable<ListEntryInfo> regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
                subdivisions.ForEach(subdivision => subdivision.CustomText = Fenrotor.Dnn.Util.GetLocalizedString(subdivision, regionList));
                subdivisions = subdivisions.OrderBy(subdivision => subdivision.CustomText).ToList();
                BillingSubdivisionDropDownList.Items.Clear();
                // When subdivisions are optional, an empty-valued not-applicable item is placed
                // first so the user can choose none.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisions.ForEach(subdivision => BillingSubdivisionDropDownList.Items.Add(subdivision.ToListItem()));
                // An empty saved code is turned into null, which clears the selection instead of
                // looking up an item with an empty value.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;

                BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
                BillingPhoneTextBox.Text = salesOrder.BillingPhone;
                BillingEmailTextBox.Text = salesOrder.BillingEmail;
                BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;

                // Check to see if the billing address is the same as the shipping address, in which case we do not care.

                if (salesOrder.BillingCity == salesOrder.ShippingCity && salesOrder.BillingCompany == salesOrder.ShippingCompany && salesOrder.BillingCountryCode == salesOrder.ShippingCountryCode && salesOrder.BillingEmail == salesOrder.ShippingEmail && salesOrder.BillingFirstName == salesOrder.ShippingFirstName && salesOrder.BillingLastName == salesOrder.ShippingLastName && salesOrder.BillingPhone == salesOrder.ShippingPhone && salesOrder.BillingPostalCode == salesOrder.ShippingPostalCode && salesOrder.BillingStreet == salesOrder.ShippingStreet && salesOrder.BillingSubdivisionCode == salesOrder.ShippingSubdivisionCode)
                {
                    // All ten billing fields must equal their shipping counterparts; a difference
                    // in any one of them, for example the postal code alone, takes the else branch
                    // and shows a separate shipping form.
                    SameAsBillingCheckBox.Checked = true;
                    ShippingAddressDetailsViewPanel.Visible = false;
                    this.ShippingAddressSameAsBilling();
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
                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;

                    // The shipping subdivision list is rebuilt for the shipping country in the
                    // same way as the billing list, including the optional not-applicable item.
                    subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                    regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + ShippingCountryDropDownList.SelectedValue);
                    subdivisions.ForEach(subdivision => subdivision.CustomText = Fenrotor.Dnn.Util.GetLocalizedString(subdivision, regionList));
                    subdivisions = subdivisions.OrderBy(subdivision => subdivision.CustomText).ToList();
                    ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                    }
                    subdivisions.ForEach(subdivision => ShippingSubdivisionDropDownList.Items.Add(subdivision.ToListItem()));
                    ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode) ? null : salesOrder.ShippingSubdivisionCode;

                    ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
                    ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
                    ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
                }
            }

            // Follows configuration alone, whether or not the order has a saved tax number.
            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // Both shipping panels start hidden and are shown only for orders that require
            // shipping.
            ShippingAddressPanel.Visible = false;
            ShippingMethodPanel.Visible = false;

            ProductVariantController productInstanceController = new ProductVariantController();


            if (salesOrder.RequireShipping)
            {
                ShippingAddressPanel.Visible = true;
                ShippingMethodPanel.Visible = true;
                // The saved method is restored only after GetShippingLineItems, because the
                // selection below is looked up among the dropdown's items.
                this.GetShippingLineItems();

                if (salesOrder.ShippingMethodID != null)
                {
                    // The saved method is reselected only if it still exists, is not deleted and
                    // its ID is an item in the dropdown; otherwise the dropdown keeps whatever
                    // selection it already has. The ID is formatted with the current culture for
                    // both the lookup and the selection, so the two strings match.
                    var shippingMethod = new ShippingMethodController().GetShippingMethod((int)salesOrder.ShippingMethodID);
                    if (shippingMethod != null)
                    {
                        if (!shippingMethod.Deleted)
                        {
                            if (ShippingMethodDropDownList.Items.FindByValue(shippingMethod.ShippingMethodID.ToString(CultureInfo.CurrentCulture)) != null)
                            {
                                ShippingMethodDropDownList.SelectedValue = shippingMethod.ShippingMethodID.ToString(CultureInfo.CurrentCulture);
                            }
                        }
                    }
                }
            }

            // Other Information Panel

            var activeCouponCount = new CouponController().GetActiveCoupons(PortalId).Count();
            // The panel shows when a dynamic form exists or at least one active coupon does; with
            // no form and zero coupons it stays hidden.
            if (dynamicFormControl != null || activeCouponCount > 0)
            {
                OtherInformationPanel.Visible = true;

                // Coupons

                if (activeCouponCount > 0)
                {
                    // Coupons are bound only when the portal has active coupons, so the coupon
                    // panel never shows an empty list.
                    CouponPanel.Visible = true;
                    this.BindCoupons();
                }
                else
                {
                    CouponPanel.Visible = false;
                }

                // Custom Fields

                DynamicForm.RestoreControlValuesFromResult((Control) DynamicFormPlaceHolder, salesOrder.DynamicFormResult);

                // This is a temporary fix for the Portal module.

                DynamicForm.RestoreControlValuesFromResult((Control) DynamicFormListView, salesOrder.DynamicFormResult);
            }
            else
            {
                OtherInformationPanel.Visible = false;
            }
        }

        /// <summary>
        /// Shows the final step: cart items, bill-to and ship-to header, payment or purchase-order
        /// choice, restored payment details and terms.
        /// </summary>
        private void ViewPlaceOrder()
        {
            this.EnsureSalesOrder();

            PlaceOrderPanel.Visible = true;

            // Cart Items.

            this.BindCartItems();

            // Header

            this.GetHeaderBillAndShipInformation();

            // Navigation

            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.Font.Bold = false;

            // Both earlier steps stay enabled so the user can go back from this step.
            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.Font.Bold = false;

            PlaceOrderNavigationLinkButton.Font.Bold = true;

            // Payment

            SalesOrderMethodsRadioButtonList.SelectedValue = Fenrotor.Business.Fenrotor.SolmeTec.Global.GeneralValues.SalesOrderMethodsTypePaymentValue;

            // Add Sales Order Methods

            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
            {
                // The choice between payment and purchase order is offered only when purchase
                // orders are active.
                SalesOrderMethodsPanel.Visible = true;
            }
            else
            {
                SalesOrderMethodsPanel.Visible = false;
            }

            // Runs with the payment option preselected by the line above, before the payment
            // methods are populated.
            this.DisplaySalesOrderMethods();

            // Bind Payment Methods.

            this.PopulatePaymentMethod();

            // The payment path runs when any payment is recorded, when purchase orders are off, or
            // when no purchase order number is saved. Only an order with zero payments, purchase
            // orders active and a saved number takes the post-payment branch.
            if (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = Fenrotor.Business.Fenrotor.SolmeTec.Global.GeneralValues.SalesOrderMethodsTypePaymentValue;

                this.DisplaySalesOrderMethods();

                this.PopulateCreditCardPaymentMethods();

                // Only the first payment whose method is not a purchase order is restored, and
                // only if that method is still listed and enabled.
                var payment = salesPayments.Where(salesPayment => salesPayment.PaymentMethod != (int)PaymentMethod.PurchaseOrder).FirstOrDefault();
                if (payment != null)
                {
                    if (PaymentMethodRadioButtonList.Items.FindByValue(payment.PaymentMethod.ToString(CultureInfo.CurrentCulture)) != null)
                    {
                        if (PaymentMethodRadioButtonList.Items.FindByValue(payment.PaymentMethod.ToString(CultureInfo.CurrentCulture)).Enabled)
                        {
                            PaymentMethodRadioButtonList.SelectedValue = payment.PaymentMethod.ToString(CultureInfo.CurrentCulture);

                            // The visibility of each panel follows the restored selection; a
                            // selected value that is not an integer would make int.Parse throw.
                            CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethod.CreditCard;
                            MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethod.Mollie;
                            // treatment according to what are using the payment
                            if (payment.PaymentMethod == (int)PaymentMethod.CreditCard && !string.IsNullOrEmpty(payment.CreditCardNumber))
                            {
                                // The card number and verification code are always left blank;
                                // only the expiry month and year are decrypted with the configured
                                // key and put back.
                                CreditCardNumberTextBox.Text = string.Empty;
                                CreditCardVerificationNumberTextBox.Text = string.Empty;
                                ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(payment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                ExpirationYearTextBox.Text = SymmetricStringCrypt.Decrypt(payment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);

                            }
                            else if (payment.PaymentMethod == (int)PaymentMethod.Mollie && !string.IsNullOrEmpty(payment.InstitutionNumber))
                            {
                                // Only set when the saved payment has an institution number.
                                InstitutionNumberDropDownList.SelectedValue = payment.InstitutionNumber;
                            }
                        }
                    }
                }
            }
            else
            {
                // Selects the post-payment option, and DisplaySelectedSalesOrderMethods then shows
                // the controls for that choice.
                SalesOrderMethodsRadioButtonList.SelectedValue = Fenrotor.Business.Fenrotor.SolmeTec.Global.GeneralValues.SalesOrderMethodsTypePostPaymentValue;

                this.DisplaySelectedSalesOrderMethods();
            }

            // Filled in both branches, so a saved purchase order number is shown even when the
            // payment option is the one selected.
            PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

            // Terms and Conditions

            this.GetTermsAndConditions();

            // The header is fetched a second time, after the payment setup above.
            this.GetHeaderBillAndShipInformation();

            // Runs last, once the order method and payment method selections above are final.
            this.UpdatePaymentPanels();
        }

        #endregion
    }
}
