/*
 * Renders the two later checkout steps of this storefront control: the billing-and-shipping step
 * and the confirm or place-order step. Both display methods read the shared salesOrder,
 * salesPayments and listController fields, so those must be loaded before either is called.
 * DisplayBilling prefills address fields, subdivision lists, the shipping method, coupons and
 * dynamic-form values from the stored order. DisplayConfirm chooses between payment and purchase
 * order and restores an earlier payment choice from the stored payments. Each method also sets the
 * step navigation buttons: the current step is shown bold, and the billing step's own button is
 * disabled while it is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;

using Telerik.Web.UI;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Collections.Generic;
using Fenrotor.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;
using Fenrotor.Web.UI.DynamicControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Fields

        /// <summary>
        /// Checked only for null in DisplayBilling; when set, the other-information panel is shown
        /// even if no coupons are active.
        /// </summary>
        Control dynamicFormControl;

        /// <summary>
        /// The cart order that both display methods read from. Neither method checks it for null,
        /// so it must be loaded first.
        /// </summary>
        SalesOrder salesOrder;

        /// <summary>
        /// All stored sales payments
        /// </summary>
        List<SalesPayment> salesPayments;

        /// <summary>
        /// List controller
        /// </summary>
        ListController listController;

        #endregion

        #region Display Methods

        /// <summary>
        /// Shows the billing-and-shipping step. It fills controls from salesOrder and, when the
        /// order needs shipping, selects the stored shipping method in the list that
        /// ShippingMethodDropDownLoad builds.
        /// </summary>
        private void DisplayBilling()
        {
            SalesOrderName();

            BillingAndShippingPanel.Visible = true;

            // The login and registration links are shown only to visitors who are not signed in,
            // and only when anonymous checkout accounts are turned on.
            if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                AccountSectionPanel.Visible = true;

                //Registration link
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    // An empty setting falls back to the portal's default registration page, with
                    // the current raw URL passed as the return address.
                    AccountRegistrationDnnRadButton.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    // A non-empty setting is read as a tab id; int.Parse throws a FormatException
                    // if it is not an integer. The id is then mapped to the localized tab for this
                    // portal, and the current URL is added under the ReturnUrl query key.
                    AccountRegistrationDnnRadButton.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId),
                        string.Empty, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
                }

                //Login link
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    AccountLoginDnnRadButton.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    // Follows the same rule as the registration link: a configured value must be
                    // an integer tab id, and the return URL is added under the ReturnUrl query
                    // key.
                    AccountLoginDnnRadButton.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId),
                        string.Empty, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
                }
            }
            else
            {
                AccountSectionPanel.Visible = false;
            }

            // Earlier steps stay clickable. The current step's button is disabled and bold, so a
            // user cannot post back to the step they are already on.
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.Font.Bold = false;

            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.Font.Bold = true;

            PlaceOrderNavigationLinkButton.Font.Bold = false;

            UserAddressDropDownListsLoad();

            // Both address-book panels follow the item count of the billing list only. With one
            // item or none, both the billing and the shipping address books are hidden.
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

            // Stored addresses are restored only when the order already has a billing first name.
            // A fresh order leaves the fields as they were built.
            if (!string.IsNullOrEmpty(salesOrder.BillingFirstName))
            {
                BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
                BillingLastNameTextBox.Text = salesOrder.BillingLastName;
                BillingCompanyTextBox.Text = salesOrder.BillingCompany;
                BillingStreetTextBox.Text = salesOrder.BillingStreet;
                BillingCityTextBox.Text = salesOrder.BillingCity;
                BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;

                // The subdivision list is rebuilt for the stored country. Each entry gets its name
                // for the current RevisionID from the country's region list, and the list is then
                // sorted by that name, so the drop-down shows localized names in alphabetical
                // order.
                var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);

                subdivisions.ForEach(delegate(Subdivision subdivision)
                {
                    subdivision.RevisionName = GetSubdivisionNameInRevision(subdivision, regionList, RevisionID);
                });

                subdivisions = subdivisions.OrderBy(s => s.RevisionName).ToList();

                BillingSubdivisionDropDownList.Items.Clear();
                subdivisions.ForEach(subdivision => BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.RevisionName, subdivision.IsoCode)));

                // An empty stored code is turned into null instead of being looked up, so a
                // missing subdivision selects no entry.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;

                BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
                BillingPhoneTextBox.Text = salesOrder.BillingPhone;
                BillingEmailTextBox.Text = salesOrder.BillingEmail;

                BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;

                // Billing and shipping count as the same address only if all ten fields match
                // exactly. For example, "Main St 1" against "Main St 1 " fails, so the separate
                // shipping form is shown and filled.
                if (salesOrder.BillingCity == salesOrder.ShippingCity &&
                    salesOrder.BillingCompany == salesOrder.ShippingCompany &&
                    salesOrder.BillingCountryCode == salesOrder.ShippingCountryCode &&
                    salesOrder.BillingEmail == salesOrder.ShippingEmail &&
                    salesOrder.BillingFirstName == salesOrder.ShippingFirstName &&
                    salesOrder.BillingLastName == salesOrder.ShippingLastName &&
                    salesOrder.BillingPhone == salesOrder.ShippingPhone &&
                    salesOrder.BillingPostalCode == salesOrder.ShippingPostalCode &&
                    salesOrder.BillingStreet == salesOrder.ShippingStreet &&
                    salesOrder.BillingSubdivisionCode == salesOrder.ShippingSubdivisionCode)
                {
                    SameAsBillingCheckBox.Checked = true;
                    ShippingAddressDetailsViewPanel.Visible = false;
                    SameAsBillingCheckBoxIsCheckedChanged();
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
                    ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;

                    // The shipping subdivisions are built for the shipping country in the same way
                    // as the billing list, so the two lists can differ when the countries differ.
                    subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);

                    regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);

                    subdivisions.ForEach(delegate(Subdivision subdivision)
                    {
                        subdivision.RevisionName = GetSubdivisionNameInRevision(subdivision, regionList, RevisionID);
                    });

                    subdivisions = subdivisions.OrderBy(s => s.RevisionName).ToList();

                    ShippingSubdivisionDropDownList.Items.Clear();
                    subdivisions.ForEach(subdivision => ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.RevisionName, subdivision.IsoCode)));

                    ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode) ? null : salesOrder.ShippingSubdivisionCode;

                    ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
                    ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
                    ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
                }
            }

            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // Both shipping panels start hidden and are shown only when the order requires
            // shipping.
            ShippingAddressPanel.Visible = false;
            ShippingMethodPanel.Visible = false;

            var productVariantController = new ProductVariantController();
            if (salesOrder.RequireShipping)
            {
                ShippingAddressPanel.Visible = true;
                ShippingMethodPanel.Visible = true;

                // The list is filled before the stored method is selected, because the selection
                // is applied only to a value that is already in the list.
                ShippingMethodDropDownLoad();

                // The stored method is restored only if it still exists, is not deleted, and
                // appears in the list that was just loaded. Otherwise the list keeps its default
                // selection.
                if (salesOrder.ShippingMethodID != null)
                {
                    var shippingMethod = new ShippingMethodController().GetShippingMethod((int)salesOrder.ShippingMethodID);
                    if (shippingMethod != null && !shippingMethod.Deleted)
                    {
                        if (ShippingMethodDropDownList.Items.FindByValue(shippingMethod.ShippingMethodID.ToString()) != null)
                        {
                            ShippingMethodDropDownList.SelectedValue = shippingMethod.ShippingMethodID.ToString();
                        }
                    }
                }
            }

            // Counts the portal's active coupons. Any count above zero shows the coupon panel.
            var activeCoupons = new CouponController().GetActiveCoupons(PortalId).Count();

            if (dynamicFormControl != null || activeCoupons > 0)
            {
                OtherInformationPanel.Visible = true;
                if (activeCoupons > 0)
                {
                    CouponPanel.Visible = true;
                    CouponDiscountDropDownList();
                }
                else
                {
                    CouponPanel.Visible = false;
                }

                // Stored dynamic-form answers are written back into both the placeholder and the
                // list view, so fields in either container get their values.
                DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrder.DynamicFormResult);
            }
            else
            {
                OtherInformationPanel.Visible = false;
            }
        }

        /// <summary>
        /// Shows the confirm step. It loads the payment and order-method choices, picks payment or
        /// purchase order from the stored state, and then refreshes the order summary.
        /// </summary>
        private void DisplayConfirm()
        {
            SalesOrderName();

            PlaceOrderPanel.Visible = true;

            PaymentMethodsLoad();
            SalesOrderMethodsLoad();

            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.Font.Bold = false;

            BillingAndShippingNavigationLinkButton.Enabled = true;
            BillingAndShippingNavigationLinkButton.Font.Bold = false;

            PlaceOrderNavigationLinkButton.Font.Bold = true;

            // Payment is selected by default and both change handlers run once, so the panels
            // match this default before the stored state is checked.
            SalesOrderMethodsRadioButtonList.SelectedValue = Global.SalesOrderMethod.Payment.ToString();

            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
            {
                SalesOrderMethodsPanel.Visible = true;
            }
            else
            {
                SalesOrderMethodsPanel.Visible = false;
            }

            SalesOrderMethodSelectedIndexChanged();
            PaymentMethodSelectedIndexChanged();

            // The purchase-order choice is restored only when there are no stored payments,
            // purchase orders are enabled, and the order has a PO number. For example, if one
            // payment is stored, the payment branch is taken even when a PO number exists.
            if (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = Global.SalesOrderMethod.Payment.ToString();
                SalesOrderMethodSelectedIndexChanged();
                PaymentMethodsRadioButtonListPopulate();

                // The earlier choice is taken from the first stored payment whose amount equals
                // the order total. If no payment matches that total, no method is preselected
                // here.
                var payment = salesPayments.Where(p => p.Amount == salesOrder.Amount).FirstOrDefault();
                if (payment != null)
                {
                    // The stored method is reselected only if its item is still in the list and
                    // enabled. Otherwise the current selection stays.
                    if (PaymentMethodRadioButtonList.Items.FindByValue(payment.PaymentMethod.ToString()) != null)
                    {
                        if (PaymentMethodRadioButtonList.Items.FindByValue(payment.PaymentMethod.ToString()).Enabled)
                        {
                            PaymentMethodRadioButtonList.SelectedValue = payment.PaymentMethod.ToString();

                            // Value 3 shows the credit-card panel and value 11 shows the panel
                            // with the institution list.
                            CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 3;
                            MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 11;

                            // Card number and CVV are always blanked, so they have to be typed
                            // again. Only the expiry month and year are decrypted back into the
                            // form.
                            if (payment.PaymentMethod == 3 && !string.IsNullOrEmpty(payment.CreditCardNumber))
                            {
                                CreditCardNumberTextBox.Text = string.Empty;
                                CreditCardVerificationNumberTextBox.Text = string.Empty;
                                ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(payment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                ExpirationYearTextBox.Text = SymmetricStringCrypt.Decrypt(payment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                            }
                            else if (payment.PaymentMethod == 11 && !string.IsNullOrEmpty(payment.InstitutionNumber))
                            {
                                InstitutionNumberDropDownList.SelectedValue = payment.InstitutionNumber;
                            }
                        }
                    }
                }
            }
            else
            {
                SalesOrderMethodsRadioButtonList.SelectedValue = Global.SalesOrderMethod.PurchaseOrder.ToString();
                PurchaseOrderNumberSelectedIndexChanged();
            }

            // The PO number is copied back in both branches, so switching to purchase order later
            // shows the stored value.
            PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

            BillingPanelCommonMethodsLoad();
            // SalesOrderMethodsLoad runs again after BillingPanelCommonMethodsLoad, and
            // OrderSummaryUpdate runs last so the summary reflects the final selections.
            SalesOrderMethodsLoad();

            OrderSummaryUpdate();
        }

        #endregion
    }
}
