/*
 * Drives two steps of a checkout page: entering billing and shipping details, and placing the
 * order. Both steps read state kept on the control, mainly the sales order, its payments and the
 * current user, and turn it into panel visibility and form values. The billing-and-shipping step
 * refills the address fields from the saved order and rebuilds the subdivision drop-downs. The
 * place-order step runs the payment, shipping and tax providers, chooses online payment or
 * purchase order, and restores any saved payment choice. Each step marks its own navigation button
 * with the "checkout-current" CSS class and takes it off the others.
 */
using System;
using System.Data;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using Newtonsoft.Json;
using Telerik.Web.UI;
using Fenrotor;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Net;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebUserControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Methods

		#region Protected

		/// <summary>
		/// Runs when the shipping country changes, with the postal-code validator and the shipping
		/// subdivision list already updated for the new country before BindView runs.
		/// </summary>
		protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// validator for its postal code

			var shippingCountry = Country.GetCountryByIsoAlpha2Code(this.ShippingCountryDropDownList.SelectedValue);

			// Countries with no postal code system switch off the required-field check, so an
			// empty shipping postal code passes validation.
			this.ShippingPostalCodeRequiredFieldValidator.Enabled = shippingCountry.HasPostalCodeSystem;

			// subdivision

			var shippingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);

			// Regions are read from the portal list stored under the country list name, a dot, and
			// the selected ISO code.
			var regionList = this.listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "." + this.ShippingCountryDropDownList.SelectedValue);

			// Each subdivision whose code equals a region entry's Value takes that entry's
			// localized Text as its name; subdivisions with no matching entry keep their stored
			// name.
			shippingSubdivisions.ForEach(delegate(Subdivision subdivision)
			{
				var regionFind = regionList.FirstOrDefault(delegate(ListEntryInfo l)
				{
					return l.Value == subdivision.SubdivisionCode;
				});

				if (regionFind != null)
				{
					subdivision.SubdivisionName = regionFind.Text;
				}
			});

			// Sorting comes after the renaming so the order follows the names the user actually
			// sees.
			shippingSubdivisions = shippingSubdivisions.OrderBy(i => i.SubdivisionName).ToList();

			// Clearing first stops items from the previously selected country from piling up
			// across postbacks.
			this.ShippingSubdivisionDropDownList.Items.Clear();

			// When a subdivision is optional, an empty-valued "not applicable" item goes first so
			// the user can choose none; when it is required, the list holds only real
			// subdivisions.
			if (Configuration.GeneralProfileSubdivisionRequired == false)
			{
				this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
			}

			shippingSubdivisions.ForEach(delegate(Subdivision subdivision)
			{
				var item = new ListItem();
				item.Value = subdivision.SubdivisionCode;
				item.Text = subdivision.SubdivisionName;

				this.ShippingSubdivisionDropDownList.Items.Add(item);
			});



			this.BindView();
		}

		/// <summary>
		/// Hides the shipping address panel while the box is checked, then leaves the rest of the
		/// same-as-billing handling to SameAsBillingChanged.
		/// </summary>
		protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.ShippingAddressPanel.Visible = !this.SameAsBillingCheckBox.Checked;

			SameAsBillingChanged();
		}

		#endregion



		#region Private
		/// <summary>
		/// Hides both step panels; callers then show the panel for the current step again.
		/// </summary>
		private void HideNavigationLinkButtons()
		{
			this.BillingAndShippingPanel.Visible = false;
			this.PlaceOrderPanel.Visible = false;
		}

		/// <summary>
		/// Builds the billing-and-shipping step from the saved sales order, the configuration and
		/// the current user.
		/// </summary>
		private void BindBillingAndShippingPanelView()
		{
			// In single-page mode both step panels are hidden and this one is shown again below;
			// otherwise only the in-panel cart and review buttons are hidden.
			if (Configuration.CheckoutPageViewMode == (int)Configuration.CheckoutPageViewModes.SinglePageCheckout)
			{
				HideNavigationLinkButtons();
			}
			else
			{
				this.ViewCartLinkButton.Visible = false;
				this.ReviewOrderLinkButton.Visible = false;
			}

			this.BillingAndShippingPanel.Visible = true;

			// The account section appears only for visitors who are not signed in, and only when
			// anonymous checkout is active; both links carry the current raw URL back as the
			// return address.
			if (Configuration.CheckoutAnonymousAccountActive == true && Request.IsAuthenticated == false)
			{
				this.AccountSectionPanel.Visible = true;

				// An empty setting falls back to the standard DNN register URL; any other value is
				// parsed as a tab ID, so a non-numeric setting makes int.Parse throw.
				if (string.IsNullOrEmpty(Configuration.GeneralNavigationRegistrationUrl))
				{
					this.AccountRegistrationHyperLink.NavigateUrl = Globals.RegisterURL(HttpUtility.UrlEncode(Request.RawUrl), null);
				}
				else
				{
					this.AccountRegistrationHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationRegistrationUrl), base.PortalId), null, new string[] { QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) });
				}

				if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
				{
					this.AccountLoginHyperLink.NavigateUrl = Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false);
				}
				else
				{
					this.AccountLoginHyperLink.NavigateUrl = Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), base.PortalId), null, new string[] { QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl) });
				}
			}
			else
			{
				this.AccountSectionPanel.Visible = false;
			}

			// Moves the "checkout-current" marker to this step and disables its button. Replace
			// strips the class text from the other buttons, and += appends it after a leading
			// space.
			this.ViewCartNavigationLinkButton.Enabled = true;
			this.ViewCartNavigationLinkButton.CssClass = this.ViewCartNavigationLinkButton.CssClass.Replace("checkout-current", "");
			this.BillingAndShippingNavigationLinkButton.Enabled = false;
			this.BillingAndShippingNavigationLinkButton.CssClass += " checkout-current";
			this.PlaceOrderNavigationLinkButton.CssClass = this.PlaceOrderNavigationLinkButton.CssClass.Replace("checkout-current", "");

			AddressBookProvider();

			// After AddressBookProvider has run, both address book panels show only when the
			// billing list holds more than one item.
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

			// A UserID of zero or below means no registered user, so saving the address and
			// updating the profile are hidden.
			if (this.user.UserID <= 0)
			{
				this.SaveBillingUserAddressPanel.Visible = false;
				this.UpdateUserProfilePanel.Visible = false;
			}

			// The fields are refilled only when the saved order already has a billing first name;
			// otherwise the form is left as it is.
			if (!string.IsNullOrEmpty(this.salesOrder.BillingFirstName))
			{
				this.BillingFirstNameTextBox.Text = this.salesOrder.BillingFirstName;
				this.BillingLastNameTextBox.Text = this.salesOrder.BillingLastName;
				this.BillingCompanyTextBox.Text = this.salesOrder.BillingCompany;

				this.BillingStreetTextBox.Text = this.salesOrder.BillingStreet;
				this.BillingCityTextBox.Text = this.salesOrder.BillingCity;
				this.BillingCountryDropDownList.SelectedValue = this.salesOrder.BillingCountryCode;

				// Same localize, sort and rebuild sequence as the shipping country handler. It
				// must finish before the saved billing subdivision is selected, because the
				// selected value has to match an item in the list.
				var billingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);

				var regionList = this.listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "." + this.BillingCountryDropDownList.SelectedValue);

				billingSubdivisions.ForEach(delegate(Subdivision subdivisionFind)
				{
					var regionFind = regionList.FirstOrDefault(delegate(ListEntryInfo l)
					{
						return l.Value == subdivisionFind.SubdivisionCode;
					});

					if (regionFind != null)
					{
						subdivisionFind.SubdivisionName = regionFind.Text;
					}
				});

				billingSubdivisions = billingSubdivisions.OrderBy(i => i.SubdivisionName).ToList();

				this.BillingSubdivisionDropDownList.Items.Clear();

				if (Configuration.GeneralProfileSubdivisionRequired == false)
				{
					this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
				}

				billingSubdivisions.ForEach(delegate(Subdivision subdivision)
				{
					var item = new ListItem();
					item.Value = subdivision.SubdivisionCode;
					item.Text = subdivision.SubdivisionName;

					this.BillingSubdivisionDropDownList.Items.Add(item);
				});

				// An empty saved code becomes null, which clears the selection instead of looking
				// for an item with an empty value.
				this.BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(this.salesOrder.BillingSubdivisionCode) ? null : this.salesOrder.BillingSubdivisionCode;

				this.BillingPostalCodeTextBox.Text = this.salesOrder.BillingPostalCode;
				this.BillingPhoneTextBox.Text = this.salesOrder.BillingPhone;
				this.BillingEmailTextBox.Text = this.salesOrder.BillingEmail;

				this.BusinessTaxNumberTextBox.Text = this.salesOrder.BusinessTaxNumber;

				// Shipping counts as the same as billing only when all ten address fields match;
				// any single difference shows the shipping panel filled with the saved shipping
				// values.
				if (this.salesOrder.BillingCity == this.salesOrder.ShippingCity
					&& this.salesOrder.BillingCompany == this.salesOrder.ShippingCompany
					&& this.salesOrder.BillingCountryCode == this.salesOrder.ShippingCountryCode
					&& this.salesOrder.BillingEmail == this.salesOrder.ShippingEmail
					&& this.salesOrder.BillingFirstName == this.salesOrder.ShippingFirstName
					&& this.salesOrder.BillingLastName == this.salesOrder.ShippingLastName
					&& this.salesOrder.BillingPhone == this.salesOrder.ShippingPhone
					&& this.salesOrder.BillingPostalCode == this.salesOrder.ShippingPostalCode
					&& this.salesOrder.BillingStreet == this.salesOrder.ShippingStreet
					&& this.salesOrder.BillingSubdivisionCode == this.salesOrder.ShippingSubdivisionCode)
				{
					// The checkbox and panel are set first so SameAsBillingChanged sees the same
					// state the checkbox handler produces.
					this.SameAsBillingCheckBox.Checked = true;
					this.ShippingAddressPanel.Visible = false;
					this.SameAsBillingChanged();
				}
				else
				{
					this.SameAsBillingCheckBox.Checked = false;
					this.ShippingAddressPanel.Visible = true;

					this.ShippingFirstNameTextBox.Text = this.salesOrder.ShippingFirstName;
					this.ShippingLastNameTextBox.Text = this.salesOrder.ShippingLastName;
					this.ShippingCompanyTextBox.Text = this.salesOrder.ShippingCompany;

					this.ShippingStreetTextBox.Text = this.salesOrder.ShippingStreet;
					this.ShippingCityTextBox.Text = this.salesOrder.ShippingCity;
					this.ShippingCountryDropDownList.SelectedValue = this.salesOrder.ShippingCountryCode;

					this.ShippingCountryDropDownList.SelectedValue = this.salesOrder.ShippingCountryCode;

					// The shipping list is rebuilt the same way before the saved shipping
					// subdivision is selected.
					var shippingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);

					regionList = this.listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "." + this.ShippingCountryDropDownList.SelectedValue);

					shippingSubdivisions.ForEach(delegate(Subdivision subdivisionFind)
					{
						var regionFind = regionList.FirstOrDefault(delegate(ListEntryInfo l)
						{
							return l.Value == subdivisionFind.SubdivisionCode;
						});

						if (regionFind != null)
						{
							subdivisionFind.SubdivisionName = regionFind.Text;
						}
					});

					shippingSubdivisions = shippingSubdivisions.OrderBy(i => i.SubdivisionName).ToList();

					this.ShippingSubdivisionDropDownList.Items.Clear();

					if (Configuration.GeneralProfileSubdivisionRequired == false)
					{
						this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
					}

					shippingSubdivisions.ForEach(delegate(Subdivision subdivision)
					{
						var item = new ListItem();
						item.Value = subdivision.SubdivisionCode;
						item.Text = subdivision.SubdivisionName;

						this.ShippingSubdivisionDropDownList.Items.Add(item);
					});

					this.ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(this.salesOrder.ShippingSubdivisionCode) ? null : this.salesOrder.ShippingSubdivisionCode;

					this.ShippingPostalCodeTextBox.Text = this.salesOrder.ShippingPostalCode;
					this.ShippingPhoneTextBox.Text = this.salesOrder.ShippingPhone;
					this.ShippingEmailTextBox.Text = this.salesOrder.ShippingEmail;
				}
			}

			this.BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow;

			// The shipping section starts hidden and appears, along with a BindView call, only
			// when the order requires shipping.
			this.ShippingSectionPanel.Visible = false;

			var productVaraintController = new ProductVariantController();

			if (this.salesOrder.RequireShipping == true)
			{
				this.ShippingSectionPanel.Visible = true;
				BindView();
			}

			// The count of active coupons for the portal, together with whether a dynamic form
			// exists, decides whether the other-information panel shows.
			var couponsCount = new CouponController().GetActiveCoupons(base.PortalId).Count();

			if (this.dynamicFormControl != null || couponsCount > 0)
			{
				this.OtherInformationPanel.Visible = true;

				if (couponsCount > 0)
				{
					this.CouponPanel.Visible = true;
					HidePanelsShowPopupCoupon();
				}
				else
				{
					this.CouponPanel.Visible = false;
				}

				// The saved dynamic form result is restored into both the placeholder and the list
				// view.
				DynamicForm.RestoreControlValuesFromResult(this.DynamicFormPlaceHolder, this.salesOrder.DynamicFormResult);

				DynamicForm.RestoreControlValuesFromResult(this.DynamicFormListView, this.salesOrder.DynamicFormResult);
			}
			else
			{
				this.OtherInformationPanel.Visible = false;
			}
		}

		/// <summary>
		/// Builds the place-order step: it runs the providers, picks the order method and restores
		/// the saved payment choice.
		/// </summary>
		private void BindPlaceOrderPanelView()
		{
			if (Configuration.CheckoutPageViewMode == (int)Configuration.CheckoutPageViewModes.SinglePageCheckout)
			{
				HideNavigationLinkButtons();
				this.EditCartLinkButton.Visible = false;
			}
			else
			{
				this.ViewBillingLinkButton.Visible = false;
			}

			this.PlaceOrderPanel.Visible = true;

			// The payment, shipping and tax providers run before the method selection below.
			// ShippingProvider runs again at the end, after PaymentAndShippingBinder.
			PaymentProvider();
			ShippingProvider();
			TaxProvider();

			this.ViewCartNavigationLinkButton.Enabled = true;
			this.ViewCartNavigationLinkButton.CssClass = this.ViewCartNavigationLinkButton.CssClass.Replace("checkout-current", "");
			this.BillingAndShippingNavigationLinkButton.Enabled = true;
			this.BillingAndShippingNavigationLinkButton.CssClass = this.BillingAndShippingNavigationLinkButton.CssClass.Replace("checkout-current", "");
			this.PlaceOrderNavigationLinkButton.CssClass += " checkout-current";

			// Starts from "ShoppingCart" and runs both change handlers, so the panels match that
			// choice before the saved state settles the final method.
			this.SalesOrderMethodsRadioButtonList.SelectedValue = "ShoppingCart";

			if (Configuration.SalesOrderMethodsPurchaseOrderActive == true)
			{
				this.SalesOrderMethodsPanel.Visible = true;
			}
			else
			{
				this.SalesOrderMethodsPanel.Visible = false;
			}

			SalesOrderMethodsIndexedChanged();
			PaymentMethodIndexedChanged();

			// Online payment wins when the order already has payments, when purchase orders are
			// off, or when no PO number is saved. Example: zero payments, purchase orders active
			// and a saved PO number go to the PurchaseOrder branch.
			if (this.salesPayments.Count > 0 || !Configuration.SalesOrderMethodsPurchaseOrderActive || string.IsNullOrEmpty(this.salesOrder.PurchaseOrderNumber))
			{
				this.SalesOrderMethodsRadioButtonList.SelectedValue = "OnlinePayment";

				SalesOrderMethodsIndexedChanged();

				BindPaymentMethods();

				BindPaymentMethodPanels();

				// Only the first payment that is not Cleared is restored; when every payment is
				// cleared, no payment selection is restored.
				var salesPayment = this.salesPayments.Where(i => i.PaymentStatus != SalesPayment.PaymentStatusType.Cleared).FirstOrDefault();

				if (salesPayment != null)
				{
					// The saved method is restored only if its numeric value is in the list and
					// that item is enabled.
					if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) != null)
					{
						if (this.PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()).Enabled)
						{
							PaymentMethodRadioButtonList.SelectedValue = salesPayment.PaymentMethod.ToString();

							// The selected value is parsed back to the enum. At most one of the
							// three panels is then shown, and any other method leaves all three
							// hidden.
							var paymentMethodType = (PaymentMethodType)(Enum.ToObject(typeof(PaymentMethodType), int.Parse(this.PaymentMethodRadioButtonList.SelectedValue)));

							this.CreditCardPanel.Visible = false;
							this.PaymentProfilePanel.Visible = false;
							this.MolliePanel.Visible = false;

							if (paymentMethodType == PaymentMethodType.Manual)
							{
								this.CreditCardPanel.Visible = true;
							}
							else if (paymentMethodType == PaymentMethodType.PaymentProfile)
							{
								this.PaymentProfilePanel.Visible = true;
								BindPaymentProfiles();
							}
							else if (paymentMethodType == PaymentMethodType.Mollie)
							{
								this.MolliePanel.Visible = true;
							}

							// Manual payments get the card number and expiry decrypted with the
							// configured key. The verification number is always emptied, so the
							// user has to type it again.
							if (salesPayment.PaymentMethod == (int)PaymentMethodType.Manual && !string.IsNullOrEmpty(salesPayment.CreditCardNumber))
							{
								this.CreditCardNumberTextBox.Text = Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardNumber, Configuration.DecryptedSecurityEncryptionKey);

								this.CreditCardVerificationNumberTextBox.Text = string.Empty;

								this.ExpirationMonthDropDownList.SelectedValue = Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);

								this.ExpirationYearDropDownList.SelectedValue = Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
							}
							else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile && !string.IsNullOrEmpty(salesPayment.PaymentNumber))
							{
								// Profile items are keyed as profile number, underscore, payment
								// number (for example "12_7"), and the item is selected only if
								// that key exists.
								var profileNumber = Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);

								var paymentNumber = Security.Cryptography.SymmetricStringCrypt.Decrypt(salesPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);

								if (this.PaymentProfileRadioButtonList.Items.FindByValue(profileNumber + "_" + paymentNumber) != null)
								{
									this.PaymentProfileRadioButtonList.SelectedValue = profileNumber + "_" + paymentNumber;
								}
							}
							else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie && !string.IsNullOrEmpty(salesPayment.InstitutionNumber))
							{
								// This method stores the institution number unencrypted and
								// selects it directly.
								this.InstitutionNumberDropDownList.SelectedValue = salesPayment.InstitutionNumber;
							}
						}
					}
				}
			}
			else
			{
				// The purchase-order branch skips payment binding and only prepares the order-now
				// button.
				this.SalesOrderMethodsRadioButtonList.SelectedValue = "PurchaseOrder";

				SetupOrderNowButton();
			}

			// The PO number is filled in on both branches, so it stays visible after a switch to
			// online payment.
			this.PurchaseOrderNumberTextBox.Text = this.salesOrder.PurchaseOrderNumber;

			PaymentAndShippingBinder();

			ShippingProvider();

			BindCartNotification();
		}
		#endregion

		#endregion
	}
}
