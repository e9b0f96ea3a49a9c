/*
 * Drives the billing-and-shipping step and the place-order step of a checkout page, filling form
 * controls from the stored sales order and switching panels and step-navigation buttons on or off.
 * BindSalesOrderMethods prepares the address step: it fills the country and subdivision lists,
 * restores saved addresses and decides whether shipping, coupon and dynamic-form sections appear.
 * PlaceOrderMethod prepares the final step: it binds the order-method and payment lists, picks
 * order or purchase order, and restores a prior payment choice. The two event handlers refresh the
 * shipping subdivisions and quote as the user edits. All of them read and write the class's shared
 * salesOrder, salesPayments, user and listController state.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using DotNetNuke.Services.Localization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Form Events: Drop Down and Check Drop Down

        /// <summary>
        /// Rebuilds the shipping subdivision list whenever the shipping country changes, so the
        /// subdivisions offered always belong to the selected country.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var country = Country.GetCountryByIsoAlpha2Code(this.ShippingCountryDropDownList.SelectedValue);
            // The postal code validator is on only for countries with a postal code system, so a
            // blank postal code passes for other countries.
            this.ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);

            // Localized region names come from a list whose parent key is the country list name, a
            // dot, and the selected country code.
            var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.ShippingCountryDropDownList.SelectedValue);

            subdivisions.ForEach(x =>
            {
                // A subdivision keeps its own name unless the region list has an entry whose Value
                // equals its Code. For example, a subdivision with Code "X1" and a region entry
                // with Value "X1" and Text "Alpha" is shown as "Alpha".
                x.Name = regionList.Any(v => v.Value == x.Code) ? regionList.First(v => v.Value == x.Code).Text : x.Name;
            });
            // Sorting happens after renaming, so the order follows the localized names the user
            // sees.
            subdivisions = subdivisions.OrderBy(x => x.Name).ToList();
            this.ShippingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                // When a subdivision is optional, an empty-valued "not applicable" entry goes
                // first, so choosing it posts an empty code.
                this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisions.ForEach(x => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));

            // Called last, so the shipping types are bound after the subdivision list and
            // validator already match the new country.
            this.BindShippingType();
        }

        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking reveals the separate shipping address; the quote is then rebound
            // whichever way the box was set.
            this.ShippingAddressPanel.Visible = !this.SameAsBillingCheckBox.Checked;
            this.BindShippingQuote();
        }

        #endregion

        #region Hide/Show Order Form Sections

        /// <summary>
        /// Hides only the billing/shipping and place-order panels; callers then turn back on the
        /// one panel their step needs.
        /// </summary>
        private void CheckoutOnePageBehaviorHideAllOrderingSections()
        {
            this.BillingAndShippingPanel.Visible = false;
            this.PlaceOrderPanel.Visible = false;
        }

        #endregion

        #region Sales Order Methods

        /// <summary>
        /// Sets up the billing-and-shipping step from the stored sales order and the portal
        /// configuration.
        /// </summary>
        private void BindSalesOrderMethods()
        {
            // In one-page mode every ordering section is hidden first and then only the billing
            // panel is re-shown below; in the other mode the cart and review link buttons are
            // hidden instead.
            if (Configuration.CheckoutPageViewMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.CheckoutPageViewModes.OnePage)
            {
                this.CheckoutOnePageBehaviorHideAllOrderingSections();
            }
            else
            {
                this.ViewCartLinkButton.Visible = false;
                this.ReviewOrderLinkButton.Visible = false;
            }

            this.BillingAndShippingPanel.Visible = true;

            // The account section (register/login links) appears only when anonymous checkout is
            // active and the visitor is not signed in.
            if (Configuration.CheckoutAnonymousAccountActive && !this.Request.IsAuthenticated)
            {
                this.AccountSectionPanel.Visible = true;
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    // With no configured registration page, the portal's standard registration URL
                    // is used, carrying the current raw URL as the return target.
                    this.AccountRegistrationHyperLink.NavigateUrl = DotNetNuke.Common.Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    // The configured value is parsed as a tab ID with int.Parse, so a non-numeric
                    // setting throws a FormatException here. The return URL is passed as a
                    // query-string pair.
                    this.AccountRegistrationHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), this.PortalId), null, new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl) });
                }
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    this.AccountLoginHyperLink.NavigateUrl = DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    this.AccountLoginHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId), null, new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(this.Request.RawUrl) });
                }
            }
            else
            {
                this.AccountSectionPanel.Visible = false;
            }

            // Step navigation for this step: the cart step stays clickable, the current billing
            // step is disabled and marked, and the place-order step loses its disabled class.
            // Replace removes every " disabled" copy from the class string.
            this.ViewCartNavigationLinkButton.Enabled = true;
            this.ViewCartNavigationLinkButton.CssClass = this.ViewCartNavigationLinkButton.CssClass.Replace(" disabled", "");
            this.BillingAndShippingNavigationLinkButton.Enabled = false;
            this.BillingAndShippingNavigationLinkButton.CssClass += " disabled";
            this.PlaceOrderNavigationLinkButton.CssClass = this.PlaceOrderNavigationLinkButton.CssClass.Replace(" disabled", "");

            this.BindCountryDropDown();

            // Both address-book panels depend on the billing address list alone and appear only
            // when it holds more than one item.
            if (BillingUserAddressDropDownListControl.Items.Count > 1)
            {
                this.BilingUserAddressBookPanel.Visible = true;
                this.ShippingUserAddressBookPanel.Visible = true;
            }
            else
            {
                this.BilingUserAddressBookPanel.Visible = false;
                this.ShippingUserAddressBookPanel.Visible = false;
            }

            // A user ID of zero or less means no signed-in account, so the save-address and
            // update-profile options are hidden.
            if (user.UserID <= 0)
            {
                this.SaveBillingUserAddressPanel.Visible = false;
                this.UpdateUserProfilePanel.Visible = false;
            }

            // A non-empty billing first name is taken as the sign that an address was already
            // entered; otherwise the form keeps its defaults.
            if (!string.IsNullOrEmpty(salesOrder.BillingFirstName))
            {
                this.BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
                this.BillingLastNameTextBox.Text = salesOrder.BillingLastName;
                this.BillingCompanyTextBox.Text = salesOrder.BillingCompany;
                this.BillingStreetTextBox.Text = salesOrder.BillingStreet;
                this.BillingCityTextBox.Text = salesOrder.BillingCity;
                // Setting SelectedValue to a value not in the list makes the ListControl setter
                // throw, so the stored country code must be one the country list contains.
                this.BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;

                var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);
                // Same rename-then-sort pass as the shipping handler, here for the billing
                // country's subdivisions.
                var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.BillingCountryDropDownList.SelectedValue);

                subdivisions.ForEach(x =>
                {
                    x.Name = regionList.Any(v => v.Value == x.Code) ? regionList.First(v => v.Value == x.Code).Text : x.Name;
                });
                subdivisions = subdivisions.OrderBy(x => x.Name).ToList();
                
                this.BillingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisions.ForEach(x => this.BillingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));

                // An empty stored code becomes null, which clears the selection instead of looking
                // up an empty value.
                this.BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;
                this.BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
                this.BillingPhoneTextBox.Text = salesOrder.BillingPhone;
                this.BillingEmailTextBox.Text = salesOrder.BillingEmail;
                this.BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;
                // Shipping counts as "same as billing" only when all ten address fields compare
                // equal as strings, so a null on one side and an empty string on the other count
                // as different.
                if (salesOrder.BillingCity == salesOrder.ShippingCity && salesOrder.BillingCompany == salesOrder.ShippingCompany && salesOrder.BillingCountryCode == salesOrder.ShippingCountryCode && salesOrder.BillingEmail == salesOrder.ShippingEmail && salesOrder.BillingFirstName == salesOrder.ShippingFirstName && salesOrder.BillingLastName == salesOrder.ShippingLastName && salesOrder.BillingPhone == salesOrder.ShippingPhone && salesOrder.BillingPostalCode == salesOrder.ShippingPostalCode && salesOrder.BillingStreet == salesOrder.ShippingStreet && salesOrder.BillingSubdivisionCode == salesOrder.ShippingSubdivisionCode)
                {
                    this.SameAsBillingCheckBox.Checked = true;
                    this.ShippingAddressPanel.Visible = false;
                    // The shipping panel stays hidden and the quote is bound from the billing
                    // data.
                    this.BindShippingQuote();
                }
                else
                {
                    this.SameAsBillingCheckBox.Checked = false;
                    this.ShippingAddressPanel.Visible = true;

                    this.ShippingFirstNameTextBox.Text = salesOrder.ShippingFirstName;
                    this.ShippingLastNameTextBox.Text = salesOrder.ShippingLastName;
                    this.ShippingCompanyTextBox.Text = salesOrder.ShippingCompany;
                    this.ShippingStreetTextBox.Text = salesOrder.ShippingStreet;
                    this.ShippingCityTextBox.Text = salesOrder.ShippingCity;
                    // The shipping country is chosen before its subdivisions are loaded, because
                    // the list below is built from the selected value.
                    this.ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
                    this.ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;

                    var shippingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);
                    var shippingRegionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.ShippingCountryDropDownList.SelectedValue);

                    shippingSubdivisions.ForEach(x =>
                    {
                        x.Name = shippingRegionList.Any(v => v.Value == x.Code) ? shippingRegionList.First(v => v.Value == x.Code).Text : x.Name;
                    });
                    shippingSubdivisions = shippingSubdivisions.OrderBy(x => x.Name).ToList();

                    this.ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    }
                    shippingSubdivisions.ForEach(x => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));

                    // A stored subdivision code must exist in the rebuilt list, or the
                    // SelectedValue setter throws; an empty code clears the selection.
                    this.ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode) ? null : salesOrder.ShippingSubdivisionCode;

                    this.ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
                    this.ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
                    this.ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
                }
            }

            this.BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;
            // The shipping section starts hidden and is shown, with its types bound, only for
            // orders that require shipping.
            this.ShippingSectionPanel.Visible = false;
            ProductVariantController controller = new ProductVariantController();

            if (salesOrder.RequireShipping)
            {
                this.ShippingSectionPanel.Visible = true;
                this.BindShippingType();
            }

            // The "other information" section appears when a dynamic form exists or the portal has
            // at least one active coupon. The coupon panel inside it needs a coupon count above
            // zero.
            var couponCount = new CouponController().GetActiveCoupons(this.PortalId).Count();
            if (this.dynamicFormControl != null || couponCount > 0)
            {
                this.OtherInformationPanel.Visible = true;

                if (couponCount > 0)
                {
                    this.CouponPanel.Visible = true;
                    // An attempt is made to attach a coupon to the order only when the coupon
                    // panel is shown.
                    this.AttemptToConnectCouponToOrder();
                }
                else
                {
                    this.CouponPanel.Visible = false;
                }

                // Saved dynamic-form answers are restored into both the placeholder and the list
                // view, since form controls may sit in either one.
                DynamicForm.RestoreControlValuesFromResult(this.DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(this.DynamicFormListView, salesOrder.DynamicFormResult);
            }
            else
            {
                this.OtherInformationPanel.Visible = false;
            }
        }

        #endregion

        #region Place Order Method
        /// <summary>
        /// Sets up the final place-order step: binds the method, payment and profile lists, then
        /// restores an earlier payment or purchase-order choice.
        /// </summary>
        private void PlaceOrderMethod()
        {
            // In one-page mode all sections are hidden and the cart edit link is removed;
            // otherwise only the link back to billing is hidden.
            if (Configuration.CheckoutPageViewMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.CheckoutPageViewModes.OnePage)
            {
                this.CheckoutOnePageBehaviorHideAllOrderingSections();
                this.EditCartLinkButton.Visible = false;
            }
            else
            {
                this.ViewBillingLinkButton.Visible = false;
            }

            this.PlaceOrderPanel.Visible = true;

            this.BindSalesOrderMethodsRadioButtonList();
            this.BindPaymentProfileRadioButtonList();
            this.BindMollieInstitutionNumbers();

            // Step navigation for this step: cart and billing steps become clickable again, and
            // the place-order step is marked disabled.
            this.ViewCartNavigationLinkButton.Enabled = true;
            this.ViewCartNavigationLinkButton.CssClass = this.ViewCartNavigationLinkButton.CssClass.Replace(" disabled", "");
            this.BillingAndShippingNavigationLinkButton.Enabled = true;
            this.BillingAndShippingNavigationLinkButton.CssClass = this.BillingAndShippingNavigationLinkButton.CssClass.Replace(" disabled", "");
            this.PlaceOrderNavigationLinkButton.CssClass += " disabled";

            // Order is selected before the panels and payment methods are bound, so those bindings
            // see a defined method.
            this.SalesOrderMethodsRadioButtonList.SelectedValue = ((int)SalesOrderMethodType.Order).ToString();

            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
            {
                this.SalesOrderMethodsPanel.Visible = true;
            }
            else
            {
                this.SalesOrderMethodsPanel.Visible = false;
            }

            this.BindSalesOrderMethodsPanels();

            this.BindPaymentMethodRadioButtonList();

            // The order branch runs when any payment already exists, purchase orders are switched
            // off, or no purchase order number is stored. Purchase order is chosen only when none
            // of these holds.
            if (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                this.SalesOrderMethodsRadioButtonList.SelectedValue = ((int)SalesOrderMethodType.Order).ToString();
                this.BindSalesOrderMethodsPanels();
                this.BindPaymentMethodsPanels();
                this.BindPaymentProfilePanel();
                // Only the first payment stored with the purchase-order method is used here.
                // Nothing is restored when none exists.
                var salesPayment = salesPayments.Where(x => x.PaymentMethod == (int)PaymentMethodType.PurchaseOrder).FirstOrDefault();
                if (salesPayment != null)
                {
                    // The stored method is selected only if that option exists and is enabled. A
                    // missing value would make the SelectedValue setter throw.
                    if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
                    {
                        if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
                        {
                            this.PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();
                            var paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));
                            // All three payment panels are hidden first, then at most one is shown
                            // to match the selected method type.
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
                                this.BindPaymentProfiles();
                            }
                            else if (paymentMethodType == PaymentMethodType.Mollie)
                            {
                                this.MolliePanel.Visible = true;
                            }

                            // Each branch matches the payment's method and needs its key field to
                            // be non-empty. Stored values are decrypted with the configured key
                            // before they fill the controls.
                            if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
                            {
                                this.CreditCardNumberTextBox.Text = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                                // The verification number is always cleared instead of restored.
                                this.CreditCardVerificationNumberTextBox.Text = string.Empty;
                                this.ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                this.ExpirationYearDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile && !string.IsNullOrEmpty(salesPayment.PaymentNumber))
                            {
                                var profileNumber = SymmetricStringCrypt.Decrypt(salesPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                                var paymentNumber = SymmetricStringCrypt.Decrypt(salesPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                                // Profile options use the value format "profile|payment", so the
                                // decrypted pair is joined the same way and selected only if such
                                // an option exists.
                                if (this.PaymentProfileRadioButtonList.Items.FindByValue(profileNumber + "|" + paymentNumber) != null)
                                {
                                    this.PaymentProfileRadioButtonList.SelectedValue = profileNumber + "|" + paymentNumber;
                                }
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie && !string.IsNullOrEmpty(salesPayment.InstitutionNumber))
                            {
                                this.InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                            }
                        }
                    }
                }
            }
            else
            {
                // Chosen when there are no payments, purchase orders are active and a purchase
                // order number is stored; only the purchase order panel is bound then.
                this.SalesOrderMethodsRadioButtonList.SelectedValue = ((int)SalesOrderMethodType.PurchaseOrder).ToString();
                this.BindPurchaseOrderPanel();
            }

            // The purchase order number textbox is filled in both branches, so it is empty
            // whenever the order has no number.
            this.PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

            this.BindInstructionsLabel();
            // The payment profile list is bound a second time, after the method and payment panels
            // are set. The payment amount is bound last.
            this.BindPaymentProfileRadioButtonList();
            this.BindPaymentAmountLiteral();
        }

        #endregion
    }
}
