/*
 * Switches a checkout page between its cart, billing-and-shipping and place-order steps and
 * refills the form from the order being edited. Each view method sets panel visibility and the
 * navigation links, then copies saved values from the shared salesOrderSet and salesPayments state
 * into the controls. The address methods rebuild subdivision drop-downs the same way: load the
 * active subdivisions for the selected country, rename them from the region list, sort them by
 * name, and fill the list. When the configured view mode is 2, both step views first call
 * ViewCartOnly and then show only their own panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Web.UI;

using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Math.Units;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handling

        /// <summary>
        /// Shipping country drop down list_ selected index changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The drop-down value is used as an ISO alpha-2 code, both to look up the country and
            // as the key for its subdivisions and region list entries.
            Country country = Country.GetCountryByIsoAlpha2Code(this.ShippingCountryDropDownList.SelectedValue);
            // The postal code is only required when the chosen country has a postal code system,
            // so a country without one can be submitted with the field blank.
            this.ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
            List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);
            var regionList = this.listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + this.ShippingCountryDropDownList.SelectedValue);
            // Replaces each subdivision name with the Text of the first region list entry whose
            // Value equals the subdivision code, so the displayed names come from the region list
            // rather than from the subdivision records.
            subdivisions.ForEach(x => x.Name = regionList.Where(i => i.Value == x.Code).DefaultIfEmpty().First().Text);
            // Sorting happens after the rename, so the order follows the region list names.
            subdivisions = subdivisions.OrderBy(s => s.Name).ToList();
            // The list is cleared before refilling, so entries from the previously selected
            // country do not remain.
            this.ShippingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                // When a subdivision is optional, an empty-valued "not applicable" entry goes
                // first, and it is the only entry with an empty value.
                this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisions.ForEach(x => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));
            // Runs after the subdivision list is rebuilt, so the shipping information is refreshed
            // against the new country and its subdivisions.
            this.UpdateShippingInformation();
        }

        /// <summary>
        /// Same as billing check box_ checked changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // A checked box hides the separate shipping address fields, and the address book is
            // then refreshed to match the new state.
            this.ShippingAddressPanel.Visible = !this.SameAsBillingCheckBox.Checked;
            this.UpdateShippingAddressBook();
        }

        #endregion

        #region Misc
        
        /// <summary>
        /// Hides the billing/shipping and place-order panels so that only the cart is shown; the
        /// other views call this in view mode 2 and then re-show their own panel.
        /// </summary>
        private void ViewCartOnly()
        {
            this.BillingAndShippingPanel.Visible = false;
            this.PlaceOrderPanel.Visible = false;
        }

        private void ViewBillingShippingOnly()
        {
            // In view mode 2 the other step panels are hidden. In any other mode only the links
            // back to the cart and to the review step are hidden.
            if (this.Configuration.CheckoutPageViewMode == 2)
            {
                this.ViewCartOnly();
            }
            else
            {
                this.ViewCartLinkButton.Visible = false;
                this.ReviewOrderLinkButton.Visible = false;
            }
            // This must come after ViewCartOnly, which hides this same panel.
            this.BillingAndShippingPanel.Visible = true;

            // The account section is only offered when anonymous checkout is active and the
            // visitor is not signed in.
            if (this.Configuration.CheckoutAnonymousAccountActive == true && !this.Request.IsAuthenticated)
            {
                this.AccountSectionPanel.Visible = true;

                if (string.IsNullOrEmpty(this.Configuration.GeneralNavigationRegistrationUrl))
                {
                    // With no registration page configured, the default registration URL is used,
                    // and the encoded current raw URL is passed as the return address.
                    this.AccountRegistrationHyperLink.NavigateUrl = DotNetNuke.Common.Globals.RegisterURL(HttpUtility.UrlEncode(this.Request.RawUrl), null);
                }
                else
                {
                    // A configured value is parsed as an integer tab id, so a non-numeric setting
                    // throws FormatException here; the current URL is passed URL-encoded under the
                    // ReturnUrl key.
                    this.AccountRegistrationHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(this.Configuration.GeneralNavigationRegistrationUrl), this.PortalId), null, QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl));
                }

                // The login link follows the same rule as the registration link: use the default
                // login URL, or the configured tab id with a ReturnUrl query value.
                if (string.IsNullOrEmpty(this.Configuration.GeneralNavigationLoginUrl))
                {
                    this.AccountLoginHyperLink.NavigateUrl = DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(this.Request.RawUrl), false);
                }
                else
                {
                    this.AccountLoginHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(this.Configuration.GeneralNavigationLoginUrl), this.PortalId), null, QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl));
                }
            }
            else
            {
                this.AccountSectionPanel.Visible = false;
            }

            this.ViewCartNavigationLinkButton.Enabled = true;
            // Replace strips every " disabled" marker, so "btn disabled" becomes "btn" and the
            // cart step becomes clickable again.
            this.ViewCartNavigationLinkButton.CssClass = this.ViewCartNavigationLinkButton.CssClass.Replace(" disabled", "");
            this.BillingAndShippingNavigationLinkButton.Enabled = false;
            // The current step's link is disabled and marked with " disabled". Because += appends,
            // any earlier marker is not removed first.
            this.BillingAndShippingNavigationLinkButton.CssClass += " disabled";
            this.PlaceOrderNavigationLinkButton.CssClass = this.PlaceOrderNavigationLinkButton.CssClass.Replace(" disabled", "");

            // The billing address book must be loaded before its item count is checked below.
            this.LoadBillingAddressBook();
            
            // Both address book panels are shown only when the billing drop-down has more than one
            // item. With one item or none, both are hidden.
            if (this.BillingUserAddressDropDownListControl.Items.Count > 1)
            {
                this.BilingUserAddressBookPanel.Visible = true;
                this.ShippingUserAddressBookPanel.Visible = true;
            }
            else
            {
                this.BilingUserAddressBookPanel.Visible = false;
                this.ShippingUserAddressBookPanel.Visible = false;
            }

            // A UserID of zero or less hides the options to save the address and to update the
            // profile, since there is no account to store them in.
            if (user.UserID <= 0)
            {
                this.SaveBillingUserAddressPanel.Visible = false;
                this.UpdateUserProfilePanel.Visible = false;
            }

            // A non-empty billing first name is taken as the sign that the order already holds
            // billing data. Otherwise the fields are left as they are.
            if (!string.IsNullOrEmpty(this.salesOrderSet.BillingFirstName))
            {
                this.BillingFirstNameTextBox.Text = this.salesOrderSet.BillingFirstName;
                this.BillingLastNameTextBox.Text = this.salesOrderSet.BillingLastName;
                this.BillingCompanyTextBox.Text = this.salesOrderSet.BillingCompany;
                this.BillingStreetTextBox.Text = this.salesOrderSet.BillingStreet;
                this.BillingCityTextBox.Text = this.salesOrderSet.BillingCity;
                // ASP.NET list controls throw when SelectedValue is set to a value that is not
                // among their items, so the stored country code must be present in the drop-down.
                this.BillingCountryDropDownList.SelectedValue = this.salesOrderSet.BillingCountryCode;
                // This rebuilds the billing subdivisions for the stored country, in the same way
                // as the shipping country handler, before the stored subdivision is selected.
                List<Subdivision> billingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);
                var regionListB = this.listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + this.BillingCountryDropDownList.SelectedValue);
                billingSubdivisions.ForEach(x => x.Name = regionListB.Where(i => i.Value == x.Code).DefaultIfEmpty().First().Text);
                billingSubdivisions = billingSubdivisions.OrderBy(s => s.Name).ToList();
                this.BillingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    this.BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
                }
                billingSubdivisions.ForEach(x => this.BillingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));
                // An empty stored code is passed as null instead of an empty string. A non-empty
                // code must be one of the subdivisions just loaded.
                this.BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(this.salesOrderSet.BillingSubdivisionCode) ? null : this.salesOrderSet.BillingSubdivisionCode;
                this.BillingPostalCodeTextBox.Text = this.salesOrderSet.BillingPostalCode;
                this.BillingPhoneTextBox.Text = this.salesOrderSet.BillingPhone;
                this.BillingEmailTextBox.Text = this.salesOrderSet.BillingEmail;
                this.BusinessTaxNumberTextBox.Text = this.salesOrderSet.BusinessTaxNumber;
                // All ten address fields are compared with string ==, which is ordinal and treats
                // null and empty as different. If even one field differs, the separate shipping
                // address is shown.
                if (this.salesOrderSet.BillingCity == this.salesOrderSet.ShippingCity && this.salesOrderSet.BillingCompany == this.salesOrderSet.ShippingCompany && this.salesOrderSet.BillingCountryCode == this.salesOrderSet.ShippingCountryCode && this.salesOrderSet.BillingEmail == this.salesOrderSet.ShippingEmail && this.salesOrderSet.BillingFirstName == this.salesOrderSet.ShippingFirstName && this.salesOrderSet.BillingLastName == this.salesOrderSet.ShippingLastName && this.salesOrderSet.BillingPhone == this.salesOrderSet.ShippingPhone && this.salesOrderSet.BillingPostalCode == this.salesOrderSet.ShippingPostalCode && this.salesOrderSet.BillingStreet == this.salesOrderSet.ShippingStreet && this.salesOrderSet.BillingSubdivisionCode == this.salesOrderSet.ShippingSubdivisionCode)
                {
                    this.SameAsBillingCheckBox.Checked = true;
                    this.ShippingAddressPanel.Visible = false;
                    // The address book is refreshed after the check box is set here, matching what
                    // SameAsBillingCheckBox_CheckedChanged does.
                    this.UpdateShippingAddressBook();
                }
                else
                {
                    this.SameAsBillingCheckBox.Checked = false;
                    this.ShippingAddressPanel.Visible = true;

                    this.ShippingFirstNameTextBox.Text = this.salesOrderSet.ShippingFirstName;
                    this.ShippingLastNameTextBox.Text = this.salesOrderSet.ShippingLastName;
                    this.ShippingCompanyTextBox.Text = this.salesOrderSet.ShippingCompany;
                    this.ShippingStreetTextBox.Text = this.salesOrderSet.ShippingStreet;
                    this.ShippingCityTextBox.Text = this.salesOrderSet.ShippingCity;
                    // The shipping address is refilled the same way as the billing one, including
                    // the subdivision list rebuild and the null-for-empty selection.
                    this.ShippingCountryDropDownList.SelectedValue = this.salesOrderSet.ShippingCountryCode;
                    List<Subdivision> shippingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);
                    var regionListS = this.listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + this.ShippingCountryDropDownList.SelectedValue);
                    shippingSubdivisions.ForEach(x => x.Name = regionListS.Where(i => i.Value == x.Code).DefaultIfEmpty().First().Text);
                    shippingSubdivisions = shippingSubdivisions.OrderBy(s => s.Name).ToList();
                    this.ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
                    }
                    shippingSubdivisions.ForEach(x => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));
                    this.ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(this.salesOrderSet.ShippingSubdivisionCode) ? null : this.salesOrderSet.ShippingSubdivisionCode;
                    this.ShippingPostalCodeTextBox.Text = this.salesOrderSet.ShippingPostalCode;
                    this.ShippingPhoneTextBox.Text = this.salesOrderSet.ShippingPhone;
                    this.ShippingEmailTextBox.Text = this.salesOrderSet.ShippingEmail;
                }
            }

            // The business tax number field is shown or hidden purely by configuration, whatever
            // the order holds.
            this.BusinessTaxNumberPanel.Visible = this.Configuration.CheckoutBusinessTaxNumberShow;
            // The shipping section starts hidden and is only shown, and its information refreshed,
            // when the order requires shipping.
            this.ShippingSectionPanel.Visible = false;

            ProductVariantController productVariantController = new ProductVariantController();

            if (this.salesOrderSet.RequireShipping)
            {
                this.ShippingSectionPanel.Visible = true;
                this.UpdateShippingInformation();
            }

            // The count of active coupons for the portal decides both the other-information panel
            // and the coupon form.
            int activeCouponsCount = new CouponController().GetActiveCoupons(this.PortalId).Count();
            // The other-information panel appears when a dynamic form control exists or when at
            // least one active coupon exists. For example, no form and 2 coupons shows the panel
            // with only the coupon part.
            if ((this.dynamicFormControl != null) || (activeCouponsCount > 0))
            {
                this.OtherInformationPanel.Visible = true;

                if (activeCouponsCount > 0)
                {
                    this.CouponPanel.Visible = true;
                    DisplayCouponsForm();
                }
                else
                {
                    this.CouponPanel.Visible = false;
                }     
                
                // The saved dynamic form result is restored into both the placeholder and the list
                // view, so either way of hosting the form shows the stored answers.
                Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(this.DynamicFormPlaceHolder, this.salesOrderSet.DynamicFormResult);
                Fenrotor.Web.UI.DynamicControls.DynamicForm.RestoreControlValuesFromResult(this.DynamicFormListView, this.salesOrderSet.DynamicFormResult);
            }
            else
            {
                this.OtherInformationPanel.Visible = false;
            }
        }

        /// <summary>
        /// Shows the place-order step. It refreshes the billing, shipping and payment summaries,
        /// picks purchase order or payment as the order method, and restores the last active
        /// payment's details.
        /// </summary>
        private void ViewPlaceOrderOnly()
        {
            if (this.Configuration.CheckoutPageViewMode == 2)
            {
                this.ViewCartOnly();
                // In view mode 2 the cart is hidden as well, so the link for editing the cart is
                // removed too.
                this.EditCartLinkButton.Visible = false;
            }
            else
            {
                this.ViewBillingLinkButton.Visible = false;
            }

            this.PlaceOrderPanel.Visible = true;

            this.UpdateBillingInformation();
            this.UpdateShippingInformation();
            this.UpdatePaymentInformation();

            this.ViewCartNavigationLinkButton.Enabled = true;
            this.ViewCartNavigationLinkButton.CssClass = this.ViewCartNavigationLinkButton.CssClass.Replace(" disabled", "");
            this.BillingAndShippingNavigationLinkButton.Enabled = true;
            this.BillingAndShippingNavigationLinkButton.CssClass = this.BillingAndShippingNavigationLinkButton.CssClass.Replace(" disabled", "");
            this.PlaceOrderNavigationLinkButton.CssClass += " disabled";
            // Purchase order is selected first so that UpdatePaymentMethod and
            // UpdatePaymentProfile below run with that default before the final choice is made.
            this.SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PurchaseOrder;

            if (this.Configuration.SalesOrderMethodsPurchaseOrderActive)
            {
                this.SalesOrderMethodsPanel.Visible = true;
            }
            else
            {
                this.SalesOrderMethodsPanel.Visible = false;
            }

            // The purchase order number field is shown purely by configuration; the textbox is
            // still filled from the order further down.
            this.PurchaseOrderPanel.Visible = this.Configuration.CheckoutPurchaseOrderNumberShow;

            this.UpdatePaymentMethod();
            this.UpdatePaymentProfile();
            
            // Payment wins if any payment exists, if purchase orders are disabled, or if the order
            // has no purchase order number. For example, with purchase orders active, no payments
            // and number "123", purchase order stays selected.
            if (this.salesPayments.Count > 0 || !this.Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(this.salesOrderSet.PurchaseOrderNumber))
            {
                this.SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.Payment;
                // The payment method and the required-field rules are refreshed again now that the
                // selection has switched to payment.
                this.UpdatePaymentMethod();
                this.UpdateCreditCardRequiredFields();
                this.UpdateMollieRequiredFields();
                // Only the first active payment is restored. If there is none, the payment
                // controls keep whatever the update calls set.
                SalesPayment salesPayment = this.salesPayments.Where(x => x.Active == true).FirstOrDefault();
                if (salesPayment != null)
                {
                    // The saved method is reselected only when the list contains it and that item
                    // is enabled. Otherwise the current selection stays.
                    if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
                    {
                        if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled == true)
                        {
                            this.PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();
                            // The selected value is parsed as an integer and mapped to
                            // PaymentMethodType, so list values must be numeric enum values.
                            PaymentMethodType paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(this.PaymentMethodRadioButtonList.SelectedValue));

                            // All three detail panels are hidden first, so at most one is visible
                            // afterwards; any other method type shows none of them.
                            this.CreditCardPanel.Visible = false;
                            this.PaymentProfilePanel.Visible = false;
                            this.MolliePanel.Visible = false;
                            if (paymentMethodType == PaymentMethodType.CreditCard)
                            {
                                this.CreditCardPanel.Visible = true;
                            }
                            else if (paymentMethodType == PaymentMethodType.PaymentProfile)
                            {
                                this.PaymentProfilePanel.Visible = true;
                                this.UpdatePaymentProfileInformation();
                            }
                            else if (paymentMethodType == PaymentMethodType.Mollie)
                            {
                                this.MolliePanel.Visible = true;
                            }
                            // Stored details are restored by numeric method code. Each branch runs
                            // only when its key stored value is non-empty, and values are
                            // decrypted with the configured encryption key.
                            if (salesPayment.PaymentMethod == 3 && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
                            {
                                this.CreditCardNumberTextBox.Text = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                                // The verification number is always cleared rather than restored.
                                this.CreditCardVerificationNumberTextBox.Text = string.Empty;
                                // The decrypted expiry month and year must match items in their
                                // drop-downs, or setting SelectedValue throws.
                                this.ExpirationMonthDropDownList.SelectedValue = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                this.ExpirationYearDropDownList.SelectedValue = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                            }
                            else if(salesPayment.PaymentMethod == 18 && !string.IsNullOrEmpty(salesPayment.PaymentNumber))
                            {
                                var profile = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                                var payment = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                                // Profile list values take the form "profile:payment". The pair is
                                // selected only if such an item exists, so a stale profile leaves
                                // the selection unchanged.
                                if (this.PaymentProfileRadioButtonList.Items.FindByValue(profile + ":" + payment) != null)
                                {
                                    this.PaymentProfileRadioButtonList.SelectedValue = profile + ":" + payment;
                                }
                            } else if (salesPayment.PaymentMethod == 11 && !string.IsNullOrEmpty(salesPayment.InstitutionNumber))
                            {
                                // The institution number is assigned unencrypted and must be one
                                // of the drop-down's values.
                                this.InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                            }
                        }
                    }
                }
            }
            else
            {
                this.SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PurchaseOrder;
                // The purchase order path re-runs the sales order method update so the panels
                // match this selection.
                this.UpdateSalesOrderMethod();
            }
            this.PurchaseOrderNumberTextBox.Text = this.salesOrderSet.PurchaseOrderNumber;

            // The order total is recalculated after the method choice. Shipping information is
            // then refreshed again, and the Mollie payment method updated last.
            this.CalculateOrderTotal();
            this.UpdateShippingInformation();
            this.UpdateMolliePaymentMethod();
        }
        #endregion
    }
}
