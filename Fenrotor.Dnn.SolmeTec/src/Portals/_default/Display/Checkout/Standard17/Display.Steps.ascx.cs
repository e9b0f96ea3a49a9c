/*
 * Drives two steps of a checkout page: the billing-and-shipping form and the place-order review,
 * showing one panel at a time over a shared sales order. DisplayBillingAndShippingPanel fills the
 * form back from the stored salesOrder, rebuilds the country and subdivision lists, and shows the
 * account, shipping and other-information sections only when configuration or order data calls for
 * them. DisplayPlaceOrderPanel fills the address summaries and chooses between the payment path
 * and the purchase-order path, restoring an unfinished payment from salesPayments. The two event
 * handlers keep the shipping form in step with the chosen country and the same-as-billing
 * checkbox, then hand off to the shipping-method calculation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Transactions;
using System.Web;
using System.Text;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Lists;

using Fenrotor.Business.Fenrotor.SolmeTec;

using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

using Fenrotor.Data.Linq;

using Fenrotor.Globalization;

using Fenrotor.Web.UI.DynamicControls;

using Fenrotor.Shipping;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display : Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
    {
        #region Event Handlers
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reads the country of the newly selected ISO alpha-2 code; every later step keys off
            // the same SelectedValue.
            Country country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
            
            // The postal code is required only for countries that have a postal code system, so
            // the validator is switched off otherwise.
            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;


            // Each subdivision name is replaced by its localized list entry when one exists. For
            // example, with country "CA" and subdivision code "ON", the Region list under
            // ListNames.Country + "." + "CA" is searched for Value "CA-ON". If that entry is found
            // its Text becomes the name; if not, the subdivision's own name stays.
            List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + ShippingCountryDropDownList.SelectedValue);
            subdivisions.ForEach(s => s.Name = regionList.Where(d => d.Value == ShippingCountryDropDownList.SelectedValue + "-" + s.Code).FirstOrDefault()==null?s.Name: regionList.Where(d=>d.Value==ShippingCountryDropDownList.SelectedValue+"-"+s.Code).FirstOrDefault().Text);
            // Sorting follows the localized names, so the order matches what the user reads.
            subdivisions = subdivisions.OrderBy(subdivision => subdivision.Name).ToList();
            // Clearing first keeps the previous country's subdivisions out of the list.
            ShippingSubdivisionDropDownList.Items.Clear();
            

            // When a subdivision is optional, a "not applicable" item with an empty value goes
            // first, ahead of the sorted names.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subdivisions.ForEach(subdivision => ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.Code)));

            // Determine if shipping methods require an update
            CalculateShippingMethods();
        }

        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box hides the separate shipping address fields; unchecking shows them
            // again.
            ShippingAddressPanel.Visible = !SameAsBillingCheckBox.Checked;

            // Determine if shipping methods require an update
            UpdateShippingMethods();
        }
        #endregion
        #region Display Panels
        /// <summary>
        /// Every Display*Panel method calls this first, so only the step it then turns on stays
        /// visible.
        /// </summary>
        private void DisplayPanelsInvisible()
        {
            BillingAndShippingPanel.Visible = false;
            PlaceOrderPanel.Visible = false;
        }
        private void DisplayBillingAndShippingPanel()
        {
            // Ensure Panels are hidden
            DisplayPanelsInvisible();

            // Make Billing And Shipping Section visible
            BillingAndShippingPanel.Visible = true;

            	
			#region Account

			// If signed in anonymously
			if (Configuration.CheckoutAnonymousAccountActive
				&& !this.Request.IsAuthenticated)
			{
                // The account panel appears only when anonymous checkout is enabled and the
                // visitor is not signed in.
                AccountSectionPanel.Visible = true;

				// With no configured registration page, the platform's default registration URL is
				// used, with the current raw URL encoded as the return address.
				if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
				{
					this.AccountRegistrationHyperLink.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
				}
				else
				{
					// The configured value is parsed as a tab id, so a non-numeric setting makes
					// int.Parse throw; the tab is localized for this portal and gets a ReturnUrl
					// query value.
					this.AccountRegistrationHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), this.PortalId),
						"",
						Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
				}

				// The login link follows the same rule as the registration link above: the
				// platform default when unset, else the configured tab with a ReturnUrl.
				if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
				{
					this.AccountLoginHyperLink.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
				}
				else
				{
                    this.AccountLoginHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), this.PortalId),
						"",
						Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
				}
			}
            else
            {
                AccountSectionPanel.Visible = false;
            }

			#endregion
			
			#region Hyperlinks
			
			// Cart Hyperlink
            ViewCartNavigationLinkButton.Enabled = true;
            // Stripping "inactive" from the class marks the cart link as reachable, e.g. "nav
            // inactive" becomes "nav ".
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("inactive", "");
            
            // BillingAndShipping Hyperlink
            BillingAndShippingNavigationLinkButton.Enabled = false;
            // The current step's link is disabled and styled inactive.
            BillingAndShippingNavigationLinkButton.CssClass += " inactive";

            // PlaceOrder Hyperlink
            PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass.Replace("inactive", "");
            
            #endregion

			#region Populate With Current Checkout Values

			// Country lists must be filled before the stored country codes below are assigned,
			// because ASP.NET throws when SelectedValue is not among the items.
			PopulateSalesOrderCountryDropDownLists();
			
                // Both address book panels depend on the billing address list; with one item or
                // none, both stay hidden.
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

			// If there is a Billing FirstName for this Sales Order
			if (!String.IsNullOrEmpty(salesOrder.BillingFirstName))
			{
				// The form is refilled only when the order already has a billing first name;
				// otherwise the controls keep their current state.
				BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
				BillingLastNameTextBox.Text = salesOrder.BillingLastName;
				BillingCompanyTextBox.Text = salesOrder.BillingCompany;
				BillingStreetTextBox.Text = salesOrder.BillingStreet;
				BillingCityTextBox.Text = salesOrder.BillingCity;
				BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;
				// Billing subdivisions are rebuilt in the same way as the shipping list in
				// ShippingCountryDropDownList_SelectedIndexChanged, using the billing country.
				List<Subdivision> billingsubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
                var regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
                billingsubdivisions.ForEach(s => s.Name = regionList.Where(d => d.Value == BillingCountryDropDownList.SelectedValue + "-" + s.Code).FirstOrDefault()==null?s.Name: regionList.Where(d => d.Value == BillingCountryDropDownList.SelectedValue + "-" + s.Code).FirstOrDefault().Text);
                billingsubdivisions = billingsubdivisions.OrderBy(subdivision => subdivision.Name).ToList();
                BillingSubdivisionDropDownList.Items.Clear();

				if (!Configuration.GeneralProfileSubdivisionRequired)
				{
					BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
				}

				billingsubdivisions.ForEach(subdivision => BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.Code)));
                // An empty stored subdivision code passes null rather than the empty string.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;
				BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
				BillingPhoneTextBox.Text = salesOrder.BillingPhone;
				BillingEmailTextBox.Text = salesOrder.BillingEmail;
				BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;
				
				// Every billing field must equal its shipping counterpart under ordinary string
				// equality; one difference, including null against empty, shows the separate
				// shipping form.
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
					ShippingAddressPanel.Visible = false;

                    // Determine if shipping methods require an update
                    UpdateShippingMethods();
				}
				else
				{
				 	SameAsBillingCheckBox.Checked = false;
				 	ShippingAddressPanel.Visible = true;
					
					// The shipping fields are filled only when the stored addresses differ; in the
					// same-address case they are left untouched.
					ShippingFirstNameTextBox.Text = salesOrder.ShippingFirstName;
					ShippingLastNameTextBox.Text = salesOrder.ShippingLastName;
					ShippingCompanyTextBox.Text = salesOrder.ShippingCompany;
					ShippingStreetTextBox.Text = salesOrder.ShippingStreet;
					ShippingCityTextBox.Text = salesOrder.ShippingCity;
					ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
					ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
					// The shipping subdivision list is rebuilt for the stored shipping country
					// before the stored subdivision code is selected.
					List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);

                    var regLst = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + ShippingCountryDropDownList.SelectedValue);
                    subdivisions.ForEach(s => s.Name = regLst.Where(d => d.Value == ShippingCountryDropDownList.SelectedValue + "-" + s.Code).FirstOrDefault()==null?s.Name: regLst.Where(d => d.Value == ShippingCountryDropDownList.SelectedValue + "-" + s.Code).FirstOrDefault().Text);
                    subdivisions = subdivisions.OrderBy(subdivision => subdivision.Name).ToList();
                    ShippingSubdivisionDropDownList.Items.Clear();

					if (!Configuration.GeneralProfileSubdivisionRequired)
					{
						ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
					}

                    subdivisions.ForEach(subdivision => ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.Code)));
					ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode) ? null : salesOrder.ShippingSubdivisionCode;
					ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
					ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
					ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
				}
			}
			#endregion
			
			#region Business Tax Number Panel And Textbox
			
			// The business tax number is shown only when configuration enables it, whatever value
			// was restored above.
			BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

			#endregion
            

			#region Shipping Section
			
			// By default do not display the Shipping Section
			// Only display the Shipping Section if the SalesOrder requires Shipping
			ShippingSectionPanel.Visible = false;


			ProductVariantController productVariantController = new ProductVariantController();
			if (this.salesOrder.RequireShipping)
			{
                // Shipping methods are calculated before the stored method is looked up, so the
                // check below runs against the list as it stands after that call.
                ShippingSectionPanel.Visible = true;

                // Determine if shipping methods require an update
                CalculateShippingMethods();

                // Sets ShippingMethodDropDownList to the current Sales Order Shipping Method
                if (salesOrder.ShippingMethodID != null)
                {
                    // The cast relies on the null check just above.
                    Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethod shippingMethod = new ShippingMethodController().GetShippingMethod((int)salesOrder.ShippingMethodID);

                    // The stored method is reselected only if it still exists, is not deleted and
                    // appears in the dropdown; otherwise the dropdown keeps its current selection.
                    if (shippingMethod != null && !shippingMethod.Deleted)
                    {
                        if (ShippingMethodDropDownList.Items.FindByValue(shippingMethod.ShippingMethodID.ToString()) != null)
                        {
                            ShippingMethodDropDownList.SelectedValue = shippingMethod.ShippingMethodID.ToString();
                        }
                    }
                }
			}
			#endregion
			
			#region Other Information Section
			
			CouponController couponController = new CouponController();
			// Counts the portal's active coupons; a count of zero hides the coupon panel.
			int allActiveCouponCount = couponController.GetActiveCoupons(this.PortalId).Count();

			// By default hide the Other Information  Panel. If there are valid
			// Coupons or Dynamic Forms to show then set display to visible
			if (this.dynamicFormControl != null || allActiveCouponCount > 0)
			{

				// The section shows when a dynamic form control exists or at least one coupon is
				// active.
				OtherInformationPanel.Visible = true;
				// Coupons
				if (allActiveCouponCount > 0)
				{
						CouponPanel.Visible = true;
						PopulateCouponCodeRepeater();
				}
				else
				{
					CouponPanel.Visible = false;
				}

				// Dynamic Forms
				DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
				DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrder.DynamicFormResult);
			}
			else
			{
				OtherInformationPanel.Visible = false;
			}
			#endregion
			


		}
        /// <summary>
        /// Shows the review step: fills the shipping and billing summaries and sets the navigation
        /// links. It then picks the payment path unless the order qualifies for purchase-order
        /// handling, and restores the first uncleared payment's method, expiry date or institution
        /// number. Finally it fills the terms, billing address and order number.
        /// </summary>
        private void DisplayPlaceOrderPanel()
		{
			// Ensure Panels are hidden
			DisplayPanelsInvisible();
			
			// Make PlaceOrder Panel visible
			PlaceOrderPanel.Visible = true;
			
			// Populate Shipping and Billing Address Sections
			PopulateShippingAddressSection();
			PopulateBillingAddress();
			
			#region Hyperlinks
			
			// Cart Hyperlink
            ViewCartNavigationLinkButton.Enabled = true;
            ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("inactive", "");
            
            // BillingAndShipping Hyperlink
            BillingAndShippingNavigationLinkButton.Enabled = true;
            // From this step the billing-and-shipping step is reachable again, so its link is
            // enabled.
            BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass.Replace("inactive", "");
            // PlaceOrder Hyperlink
            PlaceOrderNavigationLinkButton.CssClass += " inactive";
            
            #endregion
            
			#region Sales Order Methods

            // "1" is the starting selection; the branch below replaces it with "0" or
            // SalesOrderMethod.PurchaseOrder.
            SalesOrderMethodsRadioButtonList.SelectedValue = "1";

			// The method choice is offered only when purchase orders are enabled in configuration.
			if (Configuration.SalesOrderMethodsPurchaseOrderActive == true)
			{
				SalesOrderMethodsPanel.Visible = true;
			}
			else
			{
				SalesOrderMethodsPanel.Visible = false;
			}
            PopulateSalesOrderMethodsRadioButtonList();
            PopulatePaymentMethodRadioButtonList();
			// If there are any SalesPayments, the configuration does not allow purchase orders
			// or there is no PurchaseOrderNumber
			if (salesPayments.Count > 0 || Configuration.SalesOrderMethodsPurchaseOrderActive == false || string.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
			{
                // "0" selects the payment path, and the method list is repopulated after the
                // change.
                SalesOrderMethodsRadioButtonList.SelectedValue = "0";
                PopulateSalesOrderMethodsRadioButtonList();
                PopulateCreditCardExpirationDropDownLists();
                PopulateInstitutionNumberDropDownList();
                
                // Only the first payment that is not Cleared is restored; if every payment is
                // cleared, nothing is preselected.
                SalesPayment salesPayment = salesPayments.Where(s => s.PaymentStatus != SalesPayment.PaymentStatusType.Cleared).FirstOrDefault();
				if (salesPayment != null)
				{
					// The stored method is restored only if it is still listed and enabled, so a
					// method switched off since then is not forced back.
					if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
					{
						if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
						{
							PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();
							// Each detail panel is shown only when its method is selected; the
							// value is parsed as an int and compared with the enum.
							CreditCardPanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)SalesPayment.PaymentMethodType.CreditCard);
                            MolliePanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)SalesPayment.PaymentMethodType.Mollie);

                            if (salesPayment.PaymentMethod == (int)SalesPayment.PaymentMethodType.CreditCard && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
							{
                                // Card number and verification number are always left blank. Only
                                // the expiry month and year are decrypted with the configured key
                                // and reselected, so the decrypted values must match items in the
                                // expiration lists.
                                CreditCardNumberTextBox.Text = string.Empty;
                                CreditCardVerificationNumberTextBox.Text = string.Empty;
                                ExpirationMonthDropDownList.SelectedValue = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                                ExpirationYearDropDownList.SelectedValue = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
							}
                            else if (salesPayment.PaymentMethod == (int)SalesPayment.PaymentMethodType.Mollie && !string.IsNullOrEmpty(salesPayment.InstitutionNumber))
                            {
                                // For PaymentMethodType.Mollie with a stored institution number,
                                // that number is reselected and must exist in the list filled just
                                // above.
                                InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
                            }
						}
					}
				}
			}
			else
			{
                // Reached only with no payments, purchase orders enabled and a purchase order
                // number present, so no payment entry is shown.
                SalesOrderMethodsRadioButtonList.SelectedValue = SalesOrderMethod.PurchaseOrder;
                DisplayNoPaymentPanel();
			}

			// The purchase order number is shown on both paths, and may be empty.
			PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

			#endregion
			
			#region Display Terms and Conditions
			
			// Terms, billing address and order number are filled last, after the payment controls
			// are settled.
			PopulateWebsiteTermsAndConditionsLiteral();

            PopulateBillingAddress();

            PopulateOrderNumberLiteral();
			
			#endregion
		}
        #endregion
    }
}
