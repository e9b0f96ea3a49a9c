/*
 * Drives the billing-and-shipping and place-order steps of a checkout page. The country handlers
 * rebuild the matching subdivision list and switch the postal-code validator on or off.
 * ShowBillingAndShippingPanel and ShowPlaceOrderPanel each hide every step panel, show their own,
 * reset the step navigation buttons and refill the form from the shared salesOrder and
 * salesPayments state. Subdivision lists are built the same way everywhere: the country's active
 * subdivisions take their display text from the region list, are sorted by it, and an empty "not
 * applicable" entry goes first unless a subdivision is required. While shipping mirrors billing,
 * UpdateShippingAddress and BindShippingMethods keep shipping in step with billing changes.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.DynamicControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Protected Event Controls

		/// <summary>
		/// Rebuilds the billing subdivisions for the newly chosen country. The postal code becomes
		/// required only when that country has a postal code system.
		/// </summary>
		protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			var country = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
			BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

			var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
			var regionList =
				listController.GetListEntryInfoItems(Global.ListNames.Region,
					Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);

			// Each active subdivision takes its display text from the region entry whose value
			// equals its code. First throws when a subdivision has no such entry, so the region
			// list must cover every active subdivision of the country.
			subdivisionList.ForEach(sl => sl.LocalizedName = regionList.Where(rl => rl.Value == sl.SubdivisionCode).First().Text);
			subdivisionList =
				subdivisionList.OrderBy(s => s.LocalizedName).ToList();
			BillingSubdivisionDropDownList.Items.Clear();
			// The empty-valued "not applicable" entry is added only when a subdivision is
			// optional, so an address can be saved without one. When a subdivision is required,
			// the list holds real subdivisions only.
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), String.Empty));
			}
			subdivisionList.ForEach(sl => BillingSubdivisionDropDownList.Items.Add(new ListItem(sl.LocalizedName, sl.SubdivisionCode)));
			// While shipping mirrors billing, the copied shipping address and the shipping method
			// list follow the new billing country.
			if (SameAsBillingCheckBox.Checked)
			{
				UpdateShippingAddress();
				BindShippingMethods();
			}
		}

		/// <summary>
		/// Same rebuild as the billing handler, but shipping methods are always rebound because
		/// this list sets the shipping destination itself.
		/// </summary>
		protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			var country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
			ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

			var subdivisionList =
				Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
			var regionList =
				listController.GetListEntryInfoItems(Global.ListNames.Region,
					Global.ListNames.Country + "." + ShippingCountryDropDownList.SelectedValue);

			subdivisionList.ForEach(sl => sl.LocalizedName = regionList.Where(rl => rl.Value == sl.SubdivisionCode).First().Text);
			subdivisionList =
				subdivisionList.OrderBy(s => s.LocalizedName).ToList();

			ShippingSubdivisionDropDownList.Items.Clear();
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), String.Empty));
			}
			subdivisionList.ForEach(sl => ShippingSubdivisionDropDownList.Items.Add(new ListItem(sl.LocalizedName, sl.SubdivisionCode)));
			BindShippingMethods();
		}

		/// <summary>
		/// UpdateShippingAddress runs whether the box was checked or cleared. Only the visibility
		/// of the separate shipping form depends on the new state.
		/// </summary>
		protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			ShippingAddressPanel.Visible = !SameAsBillingCheckBox.Checked;
			UpdateShippingAddress();
		}

		#endregion Protected Event Controls

		#region Private Methods

		/// <summary>
		/// Each step method calls this first, so that afterwards only the panel the step shows is
		/// visible.
		/// </summary>
		private void HidePanels()
		{
			BillingAndShippingPanel.Visible = false;
			PlaceOrderPanel.Visible = false;
		}

		/// <summary>
		/// Prepares the billing-and-shipping step from salesOrder, so salesOrder must already be
		/// loaded. GetBillingCountriesAndSubdivisions runs before any saved country is selected, so
		/// the country list exists when SelectedValue is set.
		/// </summary>
		private void ShowBillingAndShippingPanel()
		{
			HidePanels();

			BillingAndShippingPanel.Visible = true;
			// Login and registration links are offered only when anonymous checkout is enabled and
			// the visitor is not logged in.
			if (Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
			{
				AccountSectionPanel.Visible = true;

				// With no configured registration page, the platform's default registration URL is
				// used. Otherwise the setting holds a tab ID and is parsed with Int32.Parse, which
				// throws on non-numeric text. Both paths pass the current raw URL as the return
				// address.
				if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
				{
					AccountRegistrationHyperLink.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
				}
				else
				{
					AccountRegistrationHyperLink.NavigateUrl =
						Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationRegistrationUrl), PortalId), null,
							Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
				}

				// The login link follows the same rule: the platform default when unset, otherwise
				// the configured tab ID with a ReturnUrl back to this page.
				if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
				{
					AccountLoginHyperLink.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
				}
				else
				{
					AccountLoginHyperLink.NavigateUrl =
						Globals.NavigateURL(Util.GetLocalizedTabID(Int32.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null,
							Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl));
				}
			}
			else
			{
				AccountSectionPanel.Visible = false;
			}

			// The navigation buttons mark the current step. The cart button stays clickable, this
			// step's own button is disabled, and the place-order button loses its disabled
			// styling.
			ViewCartNavigationLinkButton.Enabled = true;
			ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("disabled", "");
			BillingAndShippingNavigationLinkButton.Enabled = false;
			BillingAndShippingNavigationLinkButton.CssClass += "disabled";
			PlaceOrderNavigationLinkButton.CssClass = PlaceOrderNavigationLinkButton.CssClass.Replace("disabled", "");

			GetBillingCountriesAndSubdivisions();

			// Both address-book pickers follow the item count of the billing list. Both are shown
			// only when it holds more than one item.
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

			// A saved billing first name is the test for an existing address. Without one the form
			// is not refilled and the controls keep what they already hold.
			if (!String.IsNullOrEmpty(salesOrder.BillingFirstName))
			{
				BillingFirstNameTextBox.Text = salesOrder.BillingFirstName;
				BillingLastNameTextBox.Text = salesOrder.BillingLastName;
				BillingCompanyTextBox.Text = salesOrder.BillingCompany;
				BillingStreetTextBox.Text = salesOrder.BillingStreet;
				BillingCityTextBox.Text = salesOrder.BillingCity;
				// The country is selected before its subdivisions are loaded, because the list
				// below is built from the selected value.
				BillingCountryDropDownList.SelectedValue = salesOrder.BillingCountryCode;

				var subdivisionList =
				Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
				var regionList =
					listController.GetListEntryInfoItems(Global.ListNames.Region,
						Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);

				subdivisionList.ForEach(sl => sl.LocalizedName = regionList.Where(rl => rl.Value == sl.SubdivisionCode).First().Text);
				subdivisionList =
					subdivisionList.OrderBy(s => s.LocalizedName).ToList();
				BillingSubdivisionDropDownList.Items.Clear();
				if (!Configuration.GeneralProfileSubdivisionRequired)
				{
					BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), String.Empty));
				}
				subdivisionList.ForEach(sl => BillingSubdivisionDropDownList.Items.Add(new ListItem(sl.LocalizedName, sl.SubdivisionCode)));
				// An empty saved code maps to null, which leaves no subdivision selected. A saved
				// code missing from the rebuilt list makes the SelectedValue assignment throw.
				BillingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(salesOrder.BillingSubdivisionCode) ? null : salesOrder.BillingSubdivisionCode;
				BillingPostalCodeTextBox.Text = salesOrder.BillingPostalCode;
				BillingPhoneTextBox.Text = salesOrder.BillingPhone;
				BillingEmailTextBox.Text = salesOrder.BillingEmail;
				BusinessTaxNumberTextBox.Text = salesOrder.BusinessTaxNumber;

				// Shipping counts as the same as billing only when all ten address fields match
				// exactly. A single difference, even in phone or e-mail, reopens the separate
				// shipping form.
				if (salesOrder.BillingCity == salesOrder.ShippingCity &&
				    salesOrder.BillingCompany == salesOrder.ShippingCompany &&
				    salesOrder.BillingCountryCode == salesOrder.ShippingCountryCode &&
				    salesOrder.BillingEmail == salesOrder.ShippingEmail &&
				    salesOrder.BillingFirstName == salesOrder.ShippingFirstName &&
				    salesOrder.BillingLastName == salesOrder.ShippingLastName && salesOrder.BillingPhone == salesOrder.ShippingPhone &&
				    salesOrder.BillingPostalCode == salesOrder.ShippingPostalCode &&
				    salesOrder.BillingStreet == salesOrder.ShippingStreet &&
				    salesOrder.BillingSubdivisionCode == salesOrder.ShippingSubdivisionCode)
				{
					SameAsBillingCheckBox.Checked = true;
					ShippingAddressPanel.Visible = false;

					UpdateShippingAddress();
				}
				else
				{
					// Otherwise the shipping form is refilled in the same order as billing:
					// country first, then its subdivision list, then the saved subdivision.
					SameAsBillingCheckBox.Checked = false;
					ShippingAddressPanel.Visible = true;
					ShippingFirstNameTextBox.Text = salesOrder.ShippingFirstName;
					ShippingLastNameTextBox.Text = salesOrder.ShippingLastName;
					ShippingCompanyTextBox.Text = salesOrder.ShippingCompany;
					ShippingStreetTextBox.Text = salesOrder.ShippingStreet;
					ShippingCityTextBox.Text = salesOrder.ShippingCity;
					ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;
					ShippingCountryDropDownList.SelectedValue = salesOrder.ShippingCountryCode;

					subdivisionList =
					Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
					regionList =
						listController.GetListEntryInfoItems(Global.ListNames.Region,
							Global.ListNames.Country + "." + ShippingCountryDropDownList.SelectedValue);

					subdivisionList.ForEach(sl => sl.LocalizedName = regionList.Where(rl => rl.Value == sl.SubdivisionCode).First().Text);
					subdivisionList =
						subdivisionList.OrderBy(s => s.LocalizedName).ToList();

					ShippingSubdivisionDropDownList.Items.Clear();
					if (!Configuration.GeneralProfileSubdivisionRequired)
					{
						ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), String.Empty));
					}
					subdivisionList.ForEach(sl => ShippingSubdivisionDropDownList.Items.Add(new ListItem(sl.LocalizedName, sl.SubdivisionCode)));
					ShippingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode) ? null : salesOrder.ShippingSubdivisionCode;
					ShippingPostalCodeTextBox.Text = salesOrder.ShippingPostalCode;
					ShippingPhoneTextBox.Text = salesOrder.ShippingPhone;
					ShippingEmailTextBox.Text = salesOrder.ShippingEmail;
				}
			}

			// The shipping section starts hidden and is shown only for orders that require
			// shipping.
			BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;
			ShippingSectionPanel.Visible = false;
			var productVariantController = new ProductVariantController();
			if (salesOrder.RequireShipping)
			{
				ShippingSectionPanel.Visible = true;

				BindShippingMethods();
				// A saved shipping method is reselected only if it still exists, is not deleted
				// and is among the methods just bound for this address. Otherwise the drop-down
				// keeps its default.
				if (salesOrder.ShippingMethodID != null)
				{
					var selectedShippingMethod =
						new ShippingMethodController().GetShippingMethod(salesOrder.ShippingMethodID.Value);

					if (selectedShippingMethod != null)
					{
						if (!selectedShippingMethod.Deleted)
						{
							if (ShippingMethodDropDownList.Items.FindByValue(selectedShippingMethod.ShippingMethodID.ToString()) != null)
							{
								ShippingMethodDropDownList.SelectedValue = selectedShippingMethod.ShippingMethodID.ToString();
							}
						}
					}
				}
			}

			// The other-information panel appears when a dynamic form exists or the portal has any
			// active coupon. The coupon count is taken once and reused for the coupon panel.
			var couponController = new CouponController();
			var couponCount = couponController.GetActiveCoupons(PortalId).Count();

			if (dynamicFormControl != null || couponCount > 0)
			{
				OtherInformationPanel.Visible = true;

				//Coupon
				if (couponCount > 0)
				{
					CouponPanel.Visible = true;

					BindCoupons();
				}
				else
				{
					CouponPanel.Visible = false;
				}

				//Dynamic Form
				DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
				DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrder.DynamicFormResult);
			}
			else
			{
				OtherInformationPanel.Visible = false;
			}
		}

		/// <summary>
		/// Prepares the final step: summaries are bound, then the order method and payment choices
		/// are restored from salesOrder and salesPayments. "0" is the order method whose branch
		/// calls ShowPurchaseOrder; "1" is the payment branch.
		/// </summary>
		private void ShowPlaceOrderPanel()
		{
			HidePanels();

			PlaceOrderPanel.Visible = true;

			BindShippingSummary();

			BindCartSummary();

			ViewCartNavigationLinkButton.Enabled = true;
			ViewCartNavigationLinkButton.CssClass = ViewCartNavigationLinkButton.CssClass.Replace("disabled", "");
			BillingAndShippingNavigationLinkButton.Enabled = true;
			BillingAndShippingNavigationLinkButton.CssClass = BillingAndShippingNavigationLinkButton.CssClass.Replace("disabled", "");
			PlaceOrderNavigationLinkButton.CssClass += "disabled";

			// Starts at "0". The choice between purchase order and payment is shown only when
			// purchase orders are enabled in configuration.
			SalesOrderMethodsRadioButtonList.SelectedValue = "0";
			if (Configuration.SalesOrderMethodsPurchaseOrderActive)
			{
				SalesOrderMethodsPanel.Visible = true;
			}
			else
			{
				SalesOrderMethodsPanel.Visible = false;
			}

			FreePaymentMethodRadioButton();

			BindPaymentMethods();

			// The payment branch is taken whenever payments already exist, purchase orders are
			// disabled, or the order has no purchase order number. The purchase-order choice is
			// restored only for a saved number with no payments and the feature enabled.
			if (salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive
			    || String.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
			{
				//Payment
				SalesOrderMethodsRadioButtonList.SelectedValue = "1";
				FreePaymentMethodRadioButton();
				BindCurrencyComboBoxes();
				// Only the first saved payment with method 3 or 11 is restored. Method 3 is the
				// value that shows CreditCardPanel and 11 the one that shows MolliePanel.
				var salesPayment = salesPayments.Where(p => p.PaymentMethod == 3 || p.PaymentMethod == 11).FirstOrDefault();
				if (salesPayment != null)
				{
					// The method is reselected only if the freshly bound list still contains it
					// and that item is enabled.
					if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
					{
						if (PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
						{
							PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();
							CreditCardPanel.Visible = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue) == 3;
							MolliePanel.Visible = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue) == 11;

							// The card number and verification code are always cleared, never
							// refilled. Only the expiry month and year are decrypted with the
							// configured key and reselected.
							if (salesPayment.PaymentMethod == 3 && !String.IsNullOrEmpty(salesPayment.CreditCardNumber))
							{
								CreditCardNumberTextBox.Text = String.Empty;
								CreditCardVerificationNumberTextBox.Text = String.Empty;
								ExpirationMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
								ExpirationYearDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
							}
							else if (salesPayment.PaymentMethod == 11 && !String.IsNullOrEmpty(salesPayment.InstitutionNumber))
							{
								InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
							}
						}
					}
				}
			}
			else
			{
				SalesOrderMethodsRadioButtonList.SelectedValue = "0";
				ShowPurchaseOrder();
			}

			// The purchase order number is written back in both branches.
			PurchaseOrderNumberTextBox.Text = salesOrder.PurchaseOrderNumber;

			BindCurrencyRadioButtonList();

			BindCartSummary();

			BindTotal();
		}
		#endregion Private Methods
	}
}
