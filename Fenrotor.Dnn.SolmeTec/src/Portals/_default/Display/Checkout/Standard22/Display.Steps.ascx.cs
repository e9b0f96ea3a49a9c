/*
 * Drives a two-step checkout page: the billing-and-shipping step and the place-order step.
 * LoadStandardCheckout fills the address step from the current sales order (salesOrderSet) and
 * mirrors each chosen country's active subdivisions into the portal's region list before
 * rebuilding the subdivision dropdowns. The two country-change handlers repeat the same region
 * sync when the customer picks a new country, and they rebind shipping methods when the shipping
 * address changes. LoadExpressCheckout shows the place-order step, decides between the payment
 * path and the quote path, and restores the customer's earlier payment choice from the stored
 * payments (salesPayments). Both load methods depend on salesOrderSet, user, listController and
 * the other page state being set up before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Journal;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Telerik.Web.UI;
using DotNetNuke.Entities.Profile;
using Fenrotor.Data.Dnn;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using Configuration = Fenrotor.Business.Fenrotor.SolmeTec.Configuration;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    public partial class Display : StorefrontPortalModuleBase
    {
        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The postal-code validator is switched on only for countries that have a postal code
            // system, so a blank postal code passes for countries without one.
            var billingCountry = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            BillingPostalCodeRequiredFieldValidator.Enabled = billingCountry.HasPostalCodeSystem;

            var subdivisionList = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            // The region list for a country is keyed by the country list name, the separator and
            // the ISO code, for example Country + separator + "CA". This key must match the one
            // written by UpdateListEntryXml below, or the regions won't be found on the next
            // lookup.
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + BillingCountryDropDownList.SelectedValue);
            // Copies each active subdivision into the portal region list. It checks for the code
            // and for the name separately, so the pair counts as present when any entry has the
            // code and any entry has the name, even if those are two different entries.
            subdivisionList.ForEach(subdivision =>
            {
                if (regionList.Any(region => subdivision.Code == region.Value) && regionList.Any(region => subdivision.Name == region.Text))
                {
                    return;
                }

                var regionValue = subdivision.Code;
                var regionText = subdivision.Name;
                // A missing code gets a new list entry, which is then tagged with the country key
                // and the active flag. When the code exists but its name isn't found (code "ON"
                // stored with text "Ont." while the subdivision is "Ontario"), the existing entry
                // is tagged again. Only the id, country key and flag are passed in that call.
                if (regionList.Any(region => region.Value == regionValue) == false)
                {
                    var regionId = listController.AddListEntry(PortalId, Global.ListNames.Region, regionText, regionValue);
                    listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + BillingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(regionText, regionValue));
                }
                else
                {
                    var regionId = regionList.First(region => region.Value == regionValue).EntryID;
                    listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + BillingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                }
            });

            // The dropdown is rebuilt below from this sorted list, not from the region list, so it
            // shows exactly the active subdivisions in name order.
            subdivisionList = subdivisionList.OrderBy(subdivision => subdivision.Name).ToList();

            BillingSubdivisionDropDownList.Items.Clear();
            // An optional subdivision gets a leading localized "not applicable" item with an empty
            // value, so a blank value stands for no subdivision.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionList.ForEach(subdivision =>
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.Code));
            });

            // While shipping mirrors billing, a billing country change also changes the shipping
            // address, so shipping is synced first and the methods are rebound for the new
            // destination.
            if (SameAsBillingCheckBox.Checked)
            {
                SyncShippingWithBilling();
                BindShippingMethods();
            }
        }

        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var shippingCountry = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
            // Does the same region sync and dropdown rebuild as the billing handler, but on the
            // shipping controls.
            ShippingPostalCodeRequiredFieldValidator.Enabled = shippingCountry.HasPostalCodeSystem;

            var subdivisionList = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(subdivision =>
            {
                if (regionList.Any(region => subdivision.Code == region.Value) && regionList.Any(region => subdivision.Name == region.Text))
                {
                    return;
                }

                var regionValue = subdivision.Code;
                var regionText = subdivision.Name;
                if (regionList.Any(region => region.Value == regionValue) == false)
                {
                    var regionId = listController.AddListEntry(PortalId, Global.ListNames.Region, regionText, regionValue);
                    listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(regionText, regionValue));
                }
                else
                {
                    var regionId = regionList.First(region => region.Value == regionValue).EntryID;
                    listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                }
            });

            subdivisionList = subdivisionList.OrderBy(subdivision => subdivision.Name).ToList();

            ShippingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionList.ForEach(subdivision =>
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.Code));
            });

            // Shipping methods depend on the destination country, so they are always rebound here,
            // whatever the state of the same-as-billing box.
            BindShippingMethods();
        }

        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The shipping panel is hidden while the box is checked. The sync still runs in both
            // states, so the shipping fields always start from the billing values after a toggle.
            ShippingAddressPanel.Visible = !SameAsBillingCheckBox.Checked;
            SyncShippingWithBilling();
        }

        private void HideCheckoutPanels()
        {
            // Hides both step panels. The callers then show again only the panel for their own
            // step.
            BillingAndShippingPanel.Visible = false;
            PlaceOrderPanel.Visible = false;
        }

        private void LoadStandardCheckout()
        {
            // In view mode 2 both step panels are hidden first, and the billing panel is shown
            // again just below. In any other mode the view-cart and review-order link buttons are
            // hidden instead.
            if (Configuration.CheckoutPageViewMode == 2)
            {
                HideCheckoutPanels();
            }
            else
            {
                ViewCartLinkButton.Visible = false;
                ReviewOrderLinkButton.Visible = false;
            }

            BillingAndShippingPanel.Visible = true;

            // The account section (register or log in) appears only to visitors who aren't signed
            // in, and only when anonymous checkout accounts are enabled.
            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                AccountSectionPanel.Visible = true;

                // An empty setting uses the platform's default registration URL. Any other value
                // is parsed as a tab id, so a non-numeric setting makes int.Parse throw a
                // FormatException. In both cases the current raw URL is passed as the return URL,
                // so the visitor comes back to checkout.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    AccountRegistrationHyperLink.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    AccountRegistrationHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null, Global.QueryStringKeys.ReturnUrl + FenrotorConstants.ReturnUrlSeparator + HttpUtility.UrlEncode(Request.RawUrl));
                }

                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    AccountLoginHyperLink.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    AccountLoginHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, Global.QueryStringKeys.ReturnUrl + FenrotorConstants.ReturnUrlSeparator + HttpUtility.UrlEncode(Request.RawUrl));
                }
            }
            else
            {
                AccountSectionPanel.Visible = false;
            }

            // Sets the step navigation for the billing step: the cart step is clickable, and the
            // current billing step is disabled and marked with the standard CSS class. The CSS
            // class is removed again from the place-order step.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace(FenrotorConstants.StandardViewCartCssClass, "");
            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass + FenrotorConstants.StandardBillingAndShippingCssClass;
            PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass.Replace(FenrotorConstants.StandardPlaceOrderCssClass, "");

            //Load Billing Address List
            GetCustomerBillingUserAddresses();

            //Show Billing address dropdown only if greater than 1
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

            //Don't show Update Profile Checkboxes for Anonymous Users
            if (user.UserID <= 0)
            {
                SaveBillingUserAddressPanel.Visible = false;
                UpdateUserProfilePanel.Visible = false;
            }

            // A non-empty billing first name is taken as the sign of an address already saved on
            // the order. Only then are the fields filled back in.
            if (!string.IsNullOrEmpty(salesOrderSet.BillingFirstName))
            {
                BillingFirstNameTextBox.Text = salesOrderSet.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrderSet.BillingLastName;
                BillingCompanyTextBox.Text = salesOrderSet.BillingCompany;
                BillingStreetTextBox.Text = salesOrderSet.BillingStreet;
                BillingCityTextBox.Text = salesOrderSet.BillingCity;

                // The country has to be selected before the subdivision list is built, because the
                // region lookup and the dropdown both read SelectedValue.
                BillingCountryDropDownList.SelectedValue = salesOrderSet.BillingCountryCode;
                var subdivisionList = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + BillingCountryDropDownList.SelectedValue);
                subdivisionList.ForEach(subdivision =>
                {
                    if (regionList.Any(region => subdivision.Code == region.Value) && regionList.Any(region => subdivision.Name == region.Text))
                    {
                        return;
                    }

                    var regionValue = subdivision.Code;
                    var regionText = subdivision.Name;
                    if (regionList.Any(region => region.Value == regionValue) == false)
                    {
                        var regionId = listController.AddListEntry(PortalId, Global.ListNames.Region, regionText, regionValue);
                        listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + BillingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                        BillingSubdivisionDropDownList.Items.Add(new ListItem(regionText, regionValue));
                    }
                    else
                    {
                        var regionId = regionList.First(region => region.Value == regionValue).EntryID;
                        listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + BillingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                    }
                });

                subdivisionList = subdivisionList.OrderBy(subdivision => subdivision.Name).ToList();

                BillingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisionList.ForEach(subdivision =>
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.Code));
                });
                // An empty stored code is passed as null, which clears the dropdown selection. A
                // code that is not among the rebuilt items makes the SelectedValue setter throw an
                // ArgumentOutOfRangeException.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrderSet.BillingSubdivisionCode) ? null : salesOrderSet.BillingSubdivisionCode;

                BillingPostalCodeTextBox.Text = salesOrderSet.BillingPostalCode;
                BillingPhoneTextBox.Text = salesOrderSet.BillingPhone;
                BillingEmailTextBox.Text = salesOrderSet.BillingEmail;
                BusinessTaxNumberTextBox.Text = salesOrderSet.BusinessTaxNumber;

                // check if billing is shipping ?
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
                    SameAsBillingCheckBox.Checked = true;
                    ShippingAddressPanel.Visible = false;
                    // The checkbox and panel are set before the sync, so the shipping controls end
                    // up with copies of the billing values rather than the stored shipping fields.
                    SyncShippingWithBilling();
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

                    // Does the same country-then-subdivision sequence as the billing block, here
                    // for the stored shipping address.
                    ShippingCountryDropDownList.SelectedValue = salesOrderSet.ShippingCountryCode;
                    subdivisionList = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                    regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue);
                    subdivisionList.ForEach(subdivision =>
                    {
                        if (regionList.Any(region => subdivision.Code == region.Value) && regionList.Any(region => subdivision.Name == region.Text))
                        {
                            return;
                        }

                        var regionValue = subdivision.Code;
                        var regionText = subdivision.Name;
                        if (regionList.Any(region => region.Value == regionValue) == false)
                        {
                            var regionId = listController.AddListEntry(PortalId, Global.ListNames.Region, regionText, regionValue);
                            listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                            ShippingSubdivisionDropDownList.Items.Add(new ListItem(regionText, regionValue));
                        }
                        else
                        {
                            var regionId = regionList.First(region => region.Value == regionValue).EntryID;
                            listController.UpdateListEntryXml(regionId, Global.ListNames.Country + FenrotorConstants.RegionCountrySeparator + ShippingCountryDropDownList.SelectedValue, Global.LocalizedStrings.ActionActive);
                        }
                    });

                    subdivisionList = subdivisionList.OrderBy(subdivision => subdivision.Name).ToList();

                    ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    }
                    subdivisionList.ForEach(subdivision =>
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.Code));
                    });
                    ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrderSet.ShippingSubdivisionCode) ? null : salesOrderSet.ShippingSubdivisionCode;

                    ShippingPostalCodeTextBox.Text = salesOrderSet.ShippingPostalCode;
                    ShippingPhoneTextBox.Text = salesOrderSet.ShippingPhone;
                    ShippingEmailTextBox.Text = salesOrderSet.ShippingEmail;
                }

            }

            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // The shipping section starts hidden. It is shown, and its methods bound, only when
            // the order needs shipping and has no quoted product, since a quoted order has no
            // shipping choice at this step.
            ShippingSectionPanel.Visible = false;
            var productVariantController = new ProductVariantController();
            if (salesOrderSet.RequireShipping && !salesOrderSet.HasQuotedProduct)
            {
                ShippingSectionPanel.Visible = true;
                BindShippingMethods();
            }

            // The number of active coupons for the portal decides whether the coupon panel and the
            // whole other-information panel are shown.
            var couponCount = new Fenrotor.Business.Fenrotor.SolmeTec.CouponController().GetActiveCoupons(PortalId).Count();

            // The other-information panel is shown when a dynamic form exists or any coupon is
            // active. With no coupons only the form part appears.
            if (dynamicFormControl != null || couponCount > 0)
            {
                OtherInformationPanel.Visible = true;
                if (couponCount > 0)
                {
                    CouponPanel.Visible = true;
                    LoadSalesCoupons();
                }
                else
                {
                    CouponPanel.Visible = false;
                }

                // Saved dynamic-form answers are restored into both the placeholder and the list
                // view, because form controls can live in either container.
                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrderSet.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrderSet.DynamicFormResult);
            }
            else
            {
                OtherInformationPanel.Visible = false;
            }
        }

        private void LoadExpressCheckout()
        {
            // In view mode 2 both step panels and the edit-cart link are hidden. In any other mode
            // only the view-billing link is hidden.
            if (Configuration.CheckoutPageViewMode == 2)
            {
                HideCheckoutPanels();
                EditCartLinkButton.Visible = false;
            }
            else
            {
                ViewBillingLinkButton.Visible = false;
            }

            PlaceOrderPanel.Visible = true;

            // Binds the order lines, taxes and discounts for the review part of the place-order
            // step.
            GetSalesOrderDetailControl();
            GetSalesOrderTaxControl();
            GetSalesOrderDiscountControl();

            // Sets the step navigation for the place-order step: cart and billing steps are both
            // clickable, and the place-order step gets the express CSS class.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace(FenrotorConstants.ExpressViewCartCssClass, "");
            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass.Replace(FenrotorConstants.ExpressBillingAndShippingCssClass, "");
            PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass + FenrotorConstants.ExpressPlaceOrderCssClass;

            // An order with a quoted product can't be paid at this point, so the payment panel is
            // hidden.
            if (salesOrderSet.HasQuotedProduct)
            {
                PaymentPanel.Visible = false;
            }

            // The default method is selected first. The branch below always overwrites it with
            // either the payment method or the fallback method.
            SalesOrderMethodsRadioButtonList.SelectedValue = FenrotorConstants.DefaultSalesOrderMethod;
            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
            {
                SalesOrderMethodsPanel.Visible = true;
            }
            else
            {
                SalesOrderMethodsPanel.Visible = false;
            }

            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;

            // Takes the payment path when the order has no quoted product and at least one of
            // these holds: payments already exist, purchase orders are off, or there is no PO
            // number. Example: purchase orders active, no stored payments and a PO number on the
            // order gives the fallback path with the request-quote control. Those same conditions
            // with an empty PO number give the payment path.
            if (!salesOrderSet.HasQuotedProduct && (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(salesOrderSet.PurchaseOrderNumber)))
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = FenrotorConstants.PaymentSalesOrderMethod;
                // The payment method, card type, expiry and institution controls must be bound
                // before the stored payment is restored, because the restore checks and selects
                // items in them.
                GetPaymentMethodControl();
                GetCreditCardTypeControl();
                GetExpirationDateControl();
                GetInstitutionControl();

                // Only the first stored payment that has a method is restored. It is restored only
                // if its method is still in the radio list and enabled, so a method the shop has
                // since turned off is not reselected.
                var salesPayment = salesPayments.Where(payment => payment.PaymentMethod != null).FirstOrDefault();
                if (salesPayment != null && PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null && PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled == true)
                {
                    PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();
                    // The selected value is parsed back into the enum to choose which detail panel
                    // to show. All three panels are hidden first, so at most one is visible
                    // afterward.
                    var paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));
                    CreditCardPanel.Visible = false;
                    PaymentProfilePanel.Visible = false;
                    MolliePanel.Visible = false;
                    if (paymentMethodType == PaymentMethodType.CreditCard)
                    {
                        CreditCardPanel.Visible = true;
                    }
                    else if (paymentMethodType == PaymentMethodType.Profile)
                    {
                        PaymentProfilePanel.Visible = true;
                        // The saved profiles are loaded only when the profile method is chosen,
                        // and before the profile selection below is attempted.
                        GetSavedProfileOrders();
                    }
                    else if (paymentMethodType == PaymentMethodType.Mollie)
                    {
                        MolliePanel.Visible = true;
                    }

                    // Card number and verification code are never refilled, so the customer must
                    // type them again. Only the expiry month and year come back, decrypted with
                    // the configured key.
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
                    {
                        CreditCardNumberTextBox.Text = string.Empty;
                        CreditCardVerificationNumberTextBox.Text = string.Empty;
                        ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                        ExpirationYearDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Profile && !string.IsNullOrEmpty(salesPayment.PaymentNumber))
                    {
                        var profileId = SymmetricStringCrypt.Decrypt(salesPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                        var paymentId = SymmetricStringCrypt.Decrypt(salesPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                        if (PaymentProfileRadioButtonList.Items.FindByValue(profileId + FenrotorConstants.PaymentProfileSeparator + paymentId) != null)
                        {
                            PaymentProfileRadioButtonList.SelectedValue = profileId + FenrotorConstants.PaymentProfileSeparator + paymentId;
                        }
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie && !string.IsNullOrEmpty(salesPayment.InstitutionNumber))
                    {
                        InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                    }
                }
            }
            else
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = FenrotorConstants.FallbackSalesOrderMethod;
                GetRequestQuoteControl();
            }

            // The purchase-order number is filled in on both paths, so it is still shown after the
            // customer switches methods.
            PurchaseOrderNumberTextBox.Text = salesOrderSet.PurchaseOrderNumber;

            // Binds the order components, tax and warehouse shipping after the method choice.
            GetSalesOrderComponentControl();
            GetSalesOrderTaxControl();
            GetWarehouseShippingControl();
        }
    }
}
