/*
 * Prepares the checkout multi-page for two steps: the billing-and-shipping form and the
 * place-order view. Both methods first hide every view, then show only their own panel. They set
 * the three navigation link buttons so the current step is bold and the others can be clicked, and
 * they fill controls from the shared salesOrder and salesPayments fields. The billing step
 * rebuilds subdivision drop-downs for the stored country, decides whether shipping matches
 * billing, and restores the shipping method, coupons and dynamic form answers. The place-order
 * step chooses between payment-method and purchase-order mode and restores the last completed
 * payment's selection, without the card number or verification code.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Text;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Globals = DotNetNuke.Common.Globals;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
    public partial class Display : StorefrontPortalModuleBase
    {

        /// <summary>
        /// Initializes settings in the various controls on the multi-page.
        /// </summary>
        private void InitializeViewBillingAndShipping()
        {
            // Must run first, because every later line only turns panels on; without it the
            // previous step's view would stay visible as well.
            HideAllViews();

            BillingAndShippingPanel.Visible = true;

            // Configure Account Panel
            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                // The sign-in and register section is offered only when anonymous checkout is
                // enabled and the visitor is not logged in; in every other case it is hidden at
                // the else branch.
                AccountSectionPanel.Visible = true;

                // An empty registration setting falls back to the portal's standard registration
                // page, with the current raw URL encoded as the return target so the visitor comes
                // back to this step.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    AccountRegistrationDnnRadButton.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    // A non-empty setting is parsed as a tab ID, so it must hold an integer or
                    // int.Parse throws; the tab is mapped to its localized counterpart and the raw
                    // URL is passed as the ReturnUrl query parameter.
                    AccountRegistrationDnnRadButton.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), this.PortalId),
                        string.Empty, string.Format("{0}={1}", Global.QueryStringKeys.ReturnUrl, HttpUtility.UrlEncode(Request.RawUrl)));
                }

                // The login link follows the same rule as registration: the default login page
                // when the setting is empty, otherwise a configured tab ID plus a return URL.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    AccountLoginDnnRadButton.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    AccountLoginDnnRadButton.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId),
                        string.Empty, string.Format("{0}={1}", Global.QueryStringKeys.ReturnUrl, HttpUtility.UrlEncode(Request.RawUrl)));
                }
            }
            else
            {
                AccountSectionPanel.Visible = false;
            }

            // Update navigation settings
            ViewCartNavigationLinkButton.Enabled = true;
            // The cart link stays clickable and the current billing step is bold and disabled; the
            // place-order link is only un-bolded, and its Enabled state is left as it was.
            ViewCartNavigationLinkButton.Font.Bold = false;

            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.Font.Bold = true;

            PlaceOrderNavigationLinkButton.Font.Bold = false;

            // Refresh user address book
            RefreshUserAddressBook();

            // Show/Hide BookList Panels
            if (BillingUserAddressDropDownListControl.Items.Count > 1)
            {
                // Both address book panels depend on the billing list alone: more than one item
                // after RefreshUserAddressBook shows them, and a list of one item or none hides
                // billing and shipping together.
                BilingUserAddressBookPanel.Visible = true;
                ShippingUserAddressBookPanel.Visible = true;
            }
            else
            {
                BilingUserAddressBookPanel.Visible = false;
                ShippingUserAddressBookPanel.Visible = false;
            }

            // Load Billing Information from Sales Order
            if (!string.IsNullOrEmpty(salesOrder.BillingFirstName))
            {
                // Billing fields are restored only when the order already has a billing first
                // name; an order without one leaves the form as rendered.
                BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrder.BillingLastName;
                BillingCompanyTextBox.Text = salesOrder.BillingCompany;
                BillingStreetTextBox.Text = salesOrder.BillingStreet;
                BillingCityTextBox.Text = salesOrder.BillingCity;

                // The country is selected before subdivisions load, because both lookups below
                // read the drop-down's selected value, not the order's code.
                BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;

                var billingActiveSubdivisionsList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, string.Format("{0}:{1}", Global.ListNames.Country, BillingCountryDropDownList.SelectedValue));

                billingActiveSubdivisionsList.ForEach(subdivision =>
                {
                    if (!Configuration.GeneralProfileRegionRequired)
                    {
                        if (regionList.Count() > 0 && regionList.Where(l => string.Equals(l.Text, subdivision.Name)).Count() > 0)
                        {
                            regionList = regionList.Where(l => !string.Equals(l.Text, subdivision.Name)).ToList();
                        }
                    }
                });

                // Sorting by name before binding makes the drop-down order independent of the
                // lookup's order.
                billingActiveSubdivisionsList = billingActiveSubdivisionsList.OrderBy(d => d.Name).ToList();

                BillingSubdivisionDropDownList.Items.Clear();

                // When a subdivision is optional, a localized not-applicable item with an empty
                // value is inserted first, ahead of the sorted subdivisions.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }

                billingActiveSubdivisionsList.ForEach(subdivision => BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.SubdivisionCode)));
                // An empty stored subdivision code is passed as null instead of an empty string; a
                // non-empty code selects the matching bound subdivision.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;

                BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
                BillingPhoneTextBox.Text = salesOrder.BillingPhone;
                BillingEmailTextBox.Text = salesOrder.BillingEmail;
                BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;
                // Shipping counts as the same as billing only when all ten field pairs are exactly
                // equal (ordinal string comparison). In that case the shipping form is hidden and
                // cleared instead of filled. Example: identical addresses but a different phone
                // number leave the box unchecked and show the shipping form.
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
                    ClearShippingInformation();
                }
                else
                {
                    SameAsBillingCheckBox.Checked = false;
                    ShippingAddressDetailsViewPanel.Visible = true;
                    // When the addresses differ, the shipping form is shown and filled the same
                    // way as billing, with its own subdivision list built for the shipping
                    // country.
                    ShippingFirstNameTextBox.Text = salesOrder.ShippingFirstName;
                    ShippingLastNameTextBox.Text = salesOrder.ShippingLastName;
                    ShippingCompanyTextBox.Text = salesOrder.ShippingCompany;
                    ShippingStreetTextBox.Text = salesOrder.ShippingStreet;
                    ShippingCityTextBox.Text = salesOrder.ShippingCity;

                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;

                    //refresh subdivision list for selected country.
                    var shippingActiveSubdivisionsList = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                    var regionList2 = listController.GetListEntryInfoItems(Global.ListNames.Region, string.Format("{0}:{1}", Global.ListNames.Country, ShippingCountryDropDownList.SelectedValue));

                    shippingActiveSubdivisionsList.ForEach(subdivision =>
                    {
                        if (!Configuration.GeneralProfileRegionRequired)
                        {
                            if (regionList2.Count() > 0 && regionList2.Where(l => string.Equals(l.Text, subdivision.Name)).Count() > 0)
                            {
                                regionList2 = regionList2.Where(l => !string.Equals(l.Text, subdivision.Name)).ToList();
                            }
                        }
                    });

                    shippingActiveSubdivisionsList = shippingActiveSubdivisionsList.OrderBy(d => d.Name).ToList();

                    ShippingSubdivisionDropDownList.Items.Clear();

                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    }

                    shippingActiveSubdivisionsList.ForEach(subdivision => ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.SubdivisionCode)));
                    ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode) ? null : salesOrder.ShippingSubdivisionCode;

                    ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
                    ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
                    ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
                }
            }

            // Tax number visibility depends only on configuration, whether or not billing data was
            // restored above.
            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // Initialize Shipping Address
            ShippingAddressPanel.Visible = false;
            // The shipping address and method panels default to hidden and are shown only for
            // orders that require shipping.
            ShippingMethodPanel.Visible = false;

            var controllerProductVariant = new ProductVariantController();

            if (salesOrder.RequireShipping)
            {
                ShippingAddressPanel.Visible = true;
                ShippingMethodPanel.Visible = true;

                // The method list is built before any saved choice is applied, because the
                // selection below looks up the item by its value.
                InitializeShippingMethodDropDownList();

                if (salesOrder.ShippingMethodID.HasValue)
                {
                    // A saved method is reselected only if it still exists, is not deleted and
                    // appears in the freshly built list; otherwise the list keeps whatever
                    // selection it was built with.
                    var shippingMethod = new ShippingMethodController().GetShippingMethod(salesOrder.ShippingMethodID.Value);

                    if (shippingMethod != null && !shippingMethod.Deleted)
                    {
                        if (ShippingMethodDropDownList.Items.FindByValue(shippingMethod.ShippingMethodID.ToString()) != null)
                            ShippingMethodDropDownList.SelectedValue = shippingMethod.ShippingMethodID.ToString();
                    }
                }
            }

            // Initialize Other Information           
            int couponsCounter = new CouponController().GetActiveCoupons(PortalId).Count();
            // The panel shows when a dynamic form exists or the portal has at least one active
            // coupon. Example: no form and zero coupons hide the whole panel, coupon box included.
            if (dynamicFormControl != null || couponsCounter > 0)
            {
                OtherInformationPanel.Visible = true;

                if (couponsCounter > 0)
                {
                    CouponPanel.Visible = true;
                    InitializeCouponsTextBox();
                }
                else
                {
                    CouponPanel.Visible = false;
                }

                // Saved dynamic form answers from the order are restored into both form
                // containers, the placeholder and the list view.
                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrder.DynamicFormResult);

                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrder.DynamicFormResult);
            }
            else
            {
                OtherInformationPanel.Visible = false;
            }
        }

        /// <summary>
        /// Initializes settings in the various controls on the multi-page.
        /// </summary>
        private void InitializeViewPlaceOrder()
        {
            // As in the billing step, all views are hidden first so only the place-order panel
            // remains.
            HideAllViews();

            PlaceOrderPanel.Visible = true;

            InitializeShow();

            // Update Sales Order
            InitializeSalesOrder();

            // Both earlier steps become clickable links, and only place-order is shown in bold.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.Font.Bold = false;

            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.Font.Bold = false;

            PlaceOrderNavigationLinkButton.Font.Bold = true;

            // initialize sales order methods
            SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.CashOnDelivery;

            // The method selector is shown only when purchase orders are enabled; the panels are
            // then refreshed for the default selection made just above.
            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
                SalesOrderMethodsPanel.Visible = true;
            else
                SalesOrderMethodsPanel.Visible = false;

            RefreshSalesOrderMethodsPanels();

            // initialize payment method
            RefreshPaymentMethodList();

            // Payment-method mode is chosen when any sales payment exists, purchase orders are
            // disabled, or the order has no PO number. Only an order with a PO number, no payments
            // and purchase orders enabled reaches the purchase-order branch.
            if (salesPayments.Count > 0 ||
                !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PaymentMethod;
                RefreshSalesOrderMethodsPanels();
                RefreshPaymentMethodPanels();

                // Only the first payment marked Complete is used; if there is none, the radio list
                // stays as RefreshPaymentMethodList left it.
                var salesPayment = salesPayments.Where(m => m.Complete).FirstOrDefault();

                if (salesPayment != null)
                {
                    // The saved method is reapplied only if it is still listed and enabled, so a
                    // method that was removed or disabled is not forced back.
                    if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
                    {
                        if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
                        {
                            PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();

                            // Panels are toggled on the numeric method value: 3 shows the card
                            // panel, 11 shows MolliePanel, and any other value hides both.
                            CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 3;
                            MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 11;

                            if (salesPayment.PaymentMethod == 3 && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
                            {
                                // The card number and verification code are always blanked and
                                // must be typed again; only the expiry month and year are
                                // decrypted with the configured key and restored.
                                CreditCardNumberTextBox.Text = string.Empty;
                                CreditCardVerificationNumberTextBox.Text = string.Empty;

                                ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                ExpirationYearTextBox.Text = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                            }
                            else if (salesPayment.PaymentMethod == 11 && !string.IsNullOrEmpty(salesPayment.InstitutionNumber))
                            {
                                // For method 11 the stored institution number is reselected.
                                InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                            }
                        }
                    }
                }
            }
            else
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PurchaseOrder;
                RefreshPurchaseOrderPanel();
            }

            // The PO number is restored in both modes, so switching to purchase order keeps the
            // value already entered.
            PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

            // apply credit card mask
            ApplyCreditCardMask();

            // InitializeSalesOrder runs a second time after the payment selections are set, and
            // just before the order list view is built.
            InitializeSalesOrder();
            InitializePlaceOrderListView();
        }
    }
}
