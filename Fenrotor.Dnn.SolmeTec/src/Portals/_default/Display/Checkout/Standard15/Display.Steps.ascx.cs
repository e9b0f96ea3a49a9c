/*
 * Runs the two steps of the Standard15 checkout: the billing-and-shipping step and the place-order
 * step, both filled from the current sales order. BillingAndShippingSection copies addresses,
 * subdivision lists, the chosen shipping method and dynamic form values from salesOrder into the
 * controls. PlaceOrderSection chooses between payment and purchase order and restores an earlier
 * payment choice from salesPayments. Both start with HideAll, so only one step panel is visible,
 * and both mark the current step in the navigation link buttons. The two event handlers rebuild or
 * show the shipping fields on postback, using the same salesOrder, salesPayments and
 * listController fields.
 */
using System;
using System.Linq;
using System.Text;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization.Validation;
using System.Web;
using System.Web.UI;
using System.Drawing;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DG = DotNetNuke.Common.Globals;
using Fenrotor.Shipping;
using DotNetNuke.Common.Lists;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data;
using Fenrotor.Web.UI.DynamicControls;
using Telerik.Web.UI;
using Fenrotor.Globalization;
using Fenrotor.Net;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.WebUserControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event handlers

        /// <summary>
        /// Rebuilds the shipping subdivision list whenever another shipping country is chosen.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The dropdown value is an ISO alpha-2 country code, so the same value drives the
            // country lookup, the subdivision query and the region list key below.
            Country country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);

            // The postal code is required only for a country with a postal code system, so for
            // other countries the field may stay empty and still pass validation.
            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            // Active subdivisions of the country, plus the Region list entries stored under the
            // Country prefix joined to the country code; the entries supply display names for the
            // subdivisions.
            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ShippingCountryDropDownList.SelectedValue);
            // A subdivision whose SubdivisionCode equals an entry's Value takes that entry's Text
            // as its Name; one with no matching entry keeps its own name. The returned subdivision
            // objects themselves are renamed.
            subdivisions.ForEach(subdivision => {
                var region = regionList.Where(vl => vl.Value == subdivision.SubdivisionCode).ToList().FirstOrDefault();
                if(region != null) subdivision.Name = region.Text;
            });
            // Sorting comes after the renaming, so the list is ordered by the text the user
            // actually sees.
            subdivisions = subdivisions.OrderBy(x => x.Name).ToList();

            // Clearing first keeps repeated country changes from adding to the old entries.
            this.ShippingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is optional, the first item is the localized "not applicable"
            // text with an empty value, so the user can leave the subdivision unset.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), String.Empty));
            }

            // Items show the Name and carry the IsoCode as their value, not the SubdivisionCode
            // that was used for the name matching.
            subdivisions.ForEach(subdivision1 => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision1.Name, subdivision1.IsoCode)));

            this.Localize();
        }

        /// <summary>
        /// Checking the box hides the shipping address fields; unchecking shows them again with
        /// whatever they held.
        /// </summary>
        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.ShippingAddressDetailsViewPanel.Visible = !this.SameAsBillingCheckBox.Checked;
            // Localization runs again after the visibility change, so the newly shown or hidden
            // fields get their texts.
            this.LocalizeCheckoutDetails();
        }

        #endregion Event handlers

        #region Methods

        /// <summary>
        /// Hides both step panels; each step method calls this first and then shows its own panel.
        /// </summary>
        private void HideAll()
        {            
            this.BillingAndShippingPanel.Visible = false;
            this.PlaceOrderPanel.Visible = false;
        }

        /// <summary>
        /// Shows the billing-and-shipping step and fills it from salesOrder: account links, address
        /// fields, subdivision lists, the shipping method and the other-information panel.
        /// </summary>
        private void BillingAndShippingSection()
        {            
            this.HideAll();
            this.BillingAndShippingPanel.Visible = true;

            // The account panel with register and login links appears only to anonymous visitors,
            // and only when anonymous checkout is allowed.
            if (Configuration.CheckoutAnonymousAccountActive && !this.Request.IsAuthenticated)
            {
                this.AccountSectionPanel.Visible = true;

                // An empty registration setting uses the platform's register URL; otherwise the
                // setting is parsed as a tab ID with int.Parse, so a non-numeric value throws
                // FormatException.
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
                {
                    this.AccountRegistrationDnnRadButton.NavigateUrl = DG.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
                }
                else
                {
                    // The encoded raw URL goes along as the return-URL parameter, so registering
                    // brings the user back to this checkout page.
                    this.AccountRegistrationDnnRadButton.NavigateUrl = DG.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null, new String[] { QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) });
                }

                // The login link follows the same rule: the platform login URL when the setting is
                // empty, otherwise the tab ID in the setting plus the encoded return URL.
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    this.AccountLoginDnnRadButton.NavigateUrl = DG.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
                }
                else
                {
                    this.AccountLoginDnnRadButton.NavigateUrl = DG.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, new String[] { QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) });
                }
            }
            else
            {
                this.AccountSectionPanel.Visible = false;
            }
                        
            // The cart link stays clickable; the current step's link is disabled and bold, and the
            // place-order link is not bold.
            this.ViewCartNavigationLinkButton.Enabled = true;            
            this.ViewCartNavigationLinkButton.Font.Bold = false;
            this.BillingAndShippingNavigationLinkButton.Enabled = false;
            this.BillingAndShippingNavigationLinkButton.Font.Bold = true;            
            this.PlaceOrderNavigationLinkButton.Font.Bold = false;

            this.LocalizeCheckout();
            // The address book panels appear only when the billing address list has more than one
            // item. The shipping panel also follows the billing list's count.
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

            // A non-empty billing first name is taken to mean the order already holds addresses;
            // otherwise the fields keep what they had.
            if (!String.IsNullOrEmpty(salesOrder.BillingFirstName))
            {
                this.BillingFirstNameTextBox.Text = this.salesOrder.BillingFirstName;
                this.BillingLastNameTextBox.Text = this.salesOrder.BillingLastName;
                this.BillingCompanyTextBox.Text = this.salesOrder.BillingCompany;
                this.BillingStreetTextBox.Text = this.salesOrder.BillingStreet;
                this.BillingCityTextBox.Text = this.salesOrder.BillingCity;
                // The country is selected before the subdivision list is built, because the list
                // is built from the selected country.
                this.BillingCountryDropDownList.SelectedValue = this.salesOrder.BillingCountryCode;
                                
                // Same renaming and sorting as in the shipping country handler, here for the
                // billing country.
                var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
                var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + BillingCountryDropDownList.SelectedValue);
                subdivisions.ForEach(subdivision => {
                    var region = regionList.Where(vl => vl.Value == subdivision.SubdivisionCode).ToList().FirstOrDefault();
                    if(region != null) subdivision.Name = region.Text;
                });
                subdivisions = subdivisions.OrderBy(x => x.Name).ToList();
                
                this.BillingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), String.Empty));
                }
                subdivisions.ForEach(subdivision => this.BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode)));
                // An empty stored code becomes null, which clears the selection. A stored code
                // that is not among the items makes the list throw ArgumentOutOfRangeException.
                this.BillingSubdivisionDropDownList.SelectedValue = (String.IsNullOrEmpty(this.salesOrder.BillingSubdivisionCode) ? null : this.salesOrder.BillingSubdivisionCode);

                this.BillingPostalCodeTextBox.Text = this.salesOrder.BillingPostalCode;
                this.BillingPhoneTextBox.Text = this.salesOrder.BillingPhone;
                this.BillingEmailTextBox.Text = this.salesOrder.BillingEmail;
                this.BusinessTaxNumberTextBox.Text = this.salesOrder.BusinessTaxNumber;

                // The checkbox is set only when all ten billing fields equal their shipping
                // counterparts. If just the phone numbers differ, for example, the else branch
                // shows the shipping fields filled from the order.
                if (salesOrder.BillingCity == salesOrder.ShippingCity && salesOrder.BillingCompany == salesOrder.ShippingCompany && salesOrder.BillingCountryCode == salesOrder.ShippingCountryCode && salesOrder.BillingEmail == salesOrder.ShippingEmail && salesOrder.BillingFirstName == salesOrder.ShippingFirstName && salesOrder.BillingLastName == salesOrder.ShippingLastName && salesOrder.BillingPhone == salesOrder.ShippingPhone && salesOrder.BillingPostalCode == salesOrder.ShippingPostalCode && salesOrder.BillingStreet == salesOrder.ShippingStreet && salesOrder.BillingSubdivisionCode == salesOrder.ShippingSubdivisionCode)
                {
                    this.SameAsBillingCheckBox.Checked = true;
                    this.ShippingAddressDetailsViewPanel.Visible = false;
                    this.LocalizeCheckoutDetails();
                }
                else
                {
                    this.SameAsBillingCheckBox.Checked = false;
                    this.ShippingAddressDetailsViewPanel.Visible = true;
                    this.ShippingFirstNameTextBox.Text = this.salesOrder.ShippingFirstName;
                    this.ShippingLastNameTextBox.Text = this.salesOrder.ShippingLastName;
                    this.ShippingCompanyTextBox.Text = this.salesOrder.ShippingCompany;
                    this.ShippingStreetTextBox.Text = this.salesOrder.ShippingStreet;
                    this.ShippingCityTextBox.Text = this.salesOrder.ShippingCity;
                    this.ShippingCountryDropDownList.SelectedValue = this.salesOrder.ShippingCountryCode;
                    this.ShippingCountryDropDownList.SelectedValue = this.salesOrder.ShippingCountryCode;
                    
                    // The shipping subdivision list is rebuilt for the stored shipping country,
                    // using the same renaming and sorting as for billing.
                    subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                    regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ShippingCountryDropDownList.SelectedValue);
                    subdivisions.ForEach(subdivision => {
                        var region = regionList.Where(vl => vl.Value == subdivision.SubdivisionCode).ToList().FirstOrDefault();
                        if(region != null) subdivision.Name = region.Text;
                   });
                    subdivisions = subdivisions.OrderBy(x => x.Name).ToList();

                    this.ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired)
                    {
                        ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), String.Empty));
                    }
                    subdivisions.ForEach(subdivision => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode)));
                    // Same empty-to-null mapping as for the billing subdivision, so an empty code
                    // leaves nothing selected.
                    this.ShippingSubdivisionDropDownList.SelectedValue = (String.IsNullOrEmpty(this.salesOrder.ShippingSubdivisionCode) ? null : this.salesOrder.ShippingSubdivisionCode);

                    this.ShippingPostalCodeTextBox.Text = this.salesOrder.ShippingPostalCode;
                    this.ShippingPhoneTextBox.Text = this.salesOrder.ShippingPhone;
                    this.ShippingEmailTextBox.Text = this.salesOrder.ShippingEmail;                    
                }
            }

            // The business tax number panel shows only when the configuration enables it.
            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

            // Both shipping panels start hidden and are shown only when the order needs shipping.
            this.ShippingAddressPanel.Visible = false;
            this.ShippingMethodPanel.Visible = false;

            ProductVariantController productVariantController = new ProductVariantController();

            if (salesOrder.RequireShipping)
            {
                this.ShippingAddressPanel.Visible = true;
                this.ShippingMethodPanel.Visible = true;
                
                this.Localize();
                // The stored shipping method is restored only if it has an ID, still exists, is
                // not deleted and is present in the dropdown; otherwise the dropdown keeps its
                // current selection.
                if (salesOrder.ShippingMethodID != null)
                {
                    ShippingMethodController shippingMethodController = new ShippingMethodController();
                    Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethod shippingMethod = shippingMethodController.GetShippingMethod((Int32)this.salesOrder.ShippingMethodID);

                    if ((shippingMethod != null) && (!(shippingMethod.Deleted)))
                    {
                        if (this.ShippingMethodDropDownList.Items.FindByValue(shippingMethod.ShippingMethodID.ToString()) != null)
                        {
                            this.ShippingMethodDropDownList.SelectedValue = shippingMethod.ShippingMethodID.ToString();
                        }
                    }
                }

            }
            // Counts the portal's active coupons. The other-information panel shows when a dynamic
            // form was rendered or at least one coupon is active.
            Int32 activeCoupons = new CouponController().GetActiveCoupons(PortalId).Count<Coupon>();
            if ((this.dynamicFormControl != null) || (activeCoupons > 0))
            {
                this.OtherInformationPanel.Visible = true;
                // The coupon entry shows only when there is an active coupon; a dynamic form alone
                // shows the panel without it.
                if (activeCoupons > 0)
                {
                    this.CouponPanel.Visible = true;
                    this.LocalizeCoupon();
                }
                else
                {
                    this.CouponPanel.Visible = false;
                }
                // Earlier dynamic form answers are written back into both possible hosts, the
                // placeholder and the list view, because either one may hold the form.
                DynamicForm.RestoreControlValuesFromResult(this.DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
                DynamicForm.RestoreControlValuesFromResult(this.DynamicFormListView, salesOrder.DynamicFormResult);
            }
            else
            {
                this.OtherInformationPanel.Visible = false;
            }
        }

        /// <summary>
        /// Shows the place-order step: it chooses the sales-order method, restores the earlier
        /// payment choice and then validates and localizes the payment controls.
        /// </summary>
        private void PlaceOrderSection()
        {            
            this.HideAll();
            this.PlaceOrderPanel.Visible = true;

            this.LocalizeShippingInformation();
            this.LocalizeBillingInformation();

            this.ViewCartNavigationLinkButton.Enabled = true;
            this.ViewCartNavigationLinkButton.Font.Bold = false;
            this.BillingAndShippingNavigationLinkButton.Enabled = true;
            this.BillingAndShippingNavigationLinkButton.Font.Bold = false;
            this.PlaceOrderNavigationLinkButton.Font.Bold = true;
            
            // The selection starts at "0" and is replaced by one of the two explicit choices
            // below.
            this.SalesOrderMethodsRadioButtonList.SelectedValue = "0";

            // The choice between payment and purchase order is offered only when purchase orders
            // are enabled.
            if (Configuration.SalesOrderMethodsPurchaseOrderActive)
            {
                this.SalesOrderMethodsPanel.Visible = true;
            }
            else
            {
                this.SalesOrderMethodsPanel.Visible = false;
            }

            this.UpdateSalesOrderMethodPanels();
            this.LocalizeSalesOrderMethods();

            // Payment is chosen when a payment exists, when purchase orders are off, or when the
            // order has no purchase order number. For example, with purchase orders on, no
            // payments and the number "PO-7", the else branch chooses purchase order.
            if (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || String.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                this.SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.Payment;
                this.UpdateSalesOrderMethodPanels();
                
                this.PopulatePaymentMethodsRadioButtonList();
                // The first payment of this order that is not voided is the one restored.
                SalesPayment salesPayment = salesPayments.Where(p => p.SalesOrderID == salesOrder.SalesOrderID && p.Voided == false).FirstOrDefault();
                if (salesPayment != null)
                {
                    // The old method is selected only if it is still listed and enabled; otherwise
                    // no method is preselected from history.
                    if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
                    {
                        if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
                        {
                            this.PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();
                            // Only the panel that belongs to the restored method is visible.
                            this.CreditCardPanel.Visible = Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethod.CreditCard;
                            this.MolliePanel.Visible = Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethod.Mollie;

                            // The card number and verification code are always left empty; only
                            // the expiry month and year are restored, after decrypting them with
                            // the configured key.
                            if (salesPayment.PaymentMethod == (int)PaymentMethod.CreditCard && !String.IsNullOrEmpty(salesPayment.CreditCardNumber))
                            {
                                this.CreditCardNumberTextBox.Text = String.Empty;
                                this.CreditCardVerificationNumberTextBox.Text = String.Empty;
                                this.ExpirationMonthDropDownList.SelectedValue = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                this.ExpirationYearTextBox.Text = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethod.Mollie && !String.IsNullOrEmpty(salesPayment.InstitutionNumber))
                            {
                                this.InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                            }
                        }
                    }
                }

            }
            else
            {
                this.SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PurchaseOrder;
                this.UpdatePurchaseOrderPanels();
            }

            // The purchase order number is restored whichever method was chosen.
            this.PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

            // Validation and localization run last, after the panels' visibility has been set.
            this.ValidatePaymentControls();
            this.LocalizeBillingInformation();
            this.LocalizePaymentInformation();
        }
        #endregion Methods
    }
}
