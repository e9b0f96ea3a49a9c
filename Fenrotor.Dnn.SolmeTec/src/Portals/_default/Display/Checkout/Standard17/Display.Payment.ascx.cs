/*
 * Fills the checkout page's billing, shipping, coupon and payment-method sections, then turns the
 * customer's payment choice into a SalesPayment kept in the cart session. The render methods read
 * the shared fields salesOrder, salesPayments, UserInfo and the controllers.
 * BillingInformationAndPaymentMethodsRenderData sets the address forms from the user profile and
 * the order's wish list. PaymentMethodsRenderData decides which payment options appear, are
 * enabled or are preselected, and shows the matching detail panels. SalesPaymentsSaveData later
 * reads the radio list's selection and enabled flags, so the list must already hold the items that
 * rendering left in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using Telerik.Web.UI;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region "EventHandlers"

		#region "Private Functions"

		/// <summary>
		/// Fills the billing form from the logged-in user's profile, fills both country lists and
		/// the billing subdivision list, and then fills the shipping form from the order's wish
		/// list or, when there is none, through ShippingValuesToBillingValues.
		/// </summary>
		private void BillingInformationAndPaymentMethodsRenderData()
		{
			// Populate User Addresses
			BillingUserAddressDropDownListControl.Populate(this.UserId);
			// Both address pickers are filled from the same user id, so billing and shipping offer
			// the same saved addresses.
			ShippingUserAddressDropDownListControl.Populate(this.UserId);

			// Populate Billing User Addresses
			this.BillingFirstNameTextBox.Text = this.UserInfo.FirstName;
			this.BillingLastNameTextBox.Text = this.UserInfo.LastName;
			// The profile keeps street and unit apart, and the billing form has a single street
			// box.
			this.BillingStreetTextBox.Text = this.UserInfo.Profile.Street;
			if (!String.IsNullOrEmpty(this.UserInfo.Profile.Unit))
			{
				// A unit is appended after one space, so street "12 Main St" and unit "Apt 4"
				// become "12 Main St Apt 4"; when the unit is empty the street stands alone.
				this.BillingStreetTextBox.Text += " " + this.UserInfo.Profile.Unit;
			}
			this.BillingCityTextBox.Text = this.UserInfo.Profile.City;
			this.BillingPostalCodeTextBox.Text = this.UserInfo.Profile.PostalCode;

			// Only active countries with a non-null AuthorizeNetCountryCode are offered. Each
			// display name comes from the template resource file, keyed by the country's ISO
			// alpha-2 code.
			var countries = Country.GetActiveCountries().Where(x => x.AuthorizeNetCountryCode != null).ToList();
			countries.ForEach(item => item.LocalizedName = Localization.GetString(item.IsoAlpha2Code, Global.FilePaths.LocalTemplateResourceFile));
			// Sorting happens after localizing, so the list follows the display language and not
			// the stored names.
			countries = countries.OrderBy(item => item.LocalizedName).ToList();

			this.BillingCountryDropDownList.Items.Clear();
			// Item text is the localized name and item value is the alpha-2 code, which the
			// selection code below relies on.
			countries.ForEach(item => this.BillingCountryDropDownList.Items.Add(new ListItem(item.LocalizedName, item.IsoAlpha2Code)));
			this.ShippingCountryDropDownList.Items.Clear();
			// The shipping list gets the same filtered and sorted countries as the billing list.
			countries.ForEach(item => this.ShippingCountryDropDownList.Items.Add(new ListItem(item.LocalizedName, item.IsoAlpha2Code)));

			// With no country in the profile, the portal default is used, but only if it is among
			// the offered countries. Otherwise setting SelectedValue to a value missing from the
			// list would throw.
			if (string.IsNullOrEmpty(this.UserInfo.Profile.GetCountryCode()))
			{
				var defaultCountry = Global.GetDefaultCountry(this.PortalId);
				if (defaultCountry != null && countries.Exists(x => x.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
				{
					this.BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
					// The postal-code validators follow the chosen country, so a country without
					// postal codes does not force the field. When no country is chosen here, the
					// validators keep whatever state they already had.
					this.BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
					this.ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
				}
			}
			else
			{
				// The profile's stored country code is resolved to a Country record, which
				// supplies both the value to select and the postal-code flag.
				var userCountry = Country.GetCountryByIsoAlpha2Code(this.UserInfo.Profile.GetCountryCode());
				if (userCountry != null)
				{
					this.BillingCountryDropDownList.SelectedValue = userCountry.IsoAlpha2Code;
					this.BillingPostalCodeRequiredFieldValidator.Enabled = userCountry.HasPostalCodeSystem;
					this.ShippingPostalCodeRequiredFieldValidator.Enabled = userCountry.HasPostalCodeSystem;
				}
			}

			// Subdivisions load for whatever the billing list now selects. When nothing was chosen
			// above, a DropDownList reports its first item, which is the first sorted country.
			var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);
			var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + this.BillingCountryDropDownList.SelectedValue);
			// Subdivision names are localized by their ISO code and sorted the same way as the
			// countries.
			subdivisions.ForEach(item => item.LocalizedName = Localization.GetString(item.IsoCode, Global.FilePaths.LocalTemplateResourceFile));
			subdivisions = subdivisions.OrderBy(item => item.LocalizedName).ToList();
			this.BillingSubdivisionDropDownList.Items.Clear();
			// When a subdivision is not required, a "not applicable" entry with an empty value is
			// added first, so the empty value is a valid choice.
			if (!Configuration.GeneralProfileSubdivisionRequired)
			{
				this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
			}
			subdivisions.ForEach(item => this.BillingSubdivisionDropDownList.Items.Add(new ListItem(item.LocalizedName, item.IsoCode)));

			// The user's saved region is selected only when it resolves to a known subdivision;
			// otherwise the list keeps its default first entry.
			if (!string.IsNullOrEmpty(this.UserInfo.Profile.GetRegionCode()))
			{
				var userSubdivision = Subdivision.GetSubdivisionByIsoCode(this.UserInfo.Profile.GetRegionCode());
				if (userSubdivision != null)
				{
					this.BillingSubdivisionDropDownList.SelectedValue = userSubdivision.IsoCode;
				}
			}

			// Phone comes from the profile and email from the user account itself.
			this.BillingPhoneTextBox.Text = this.UserInfo.Profile.Telephone;
			this.BillingEmailTextBox.Text = this.UserInfo.Email;

			// Populate Shipping User Addresses
			if (this.salesOrder.WishListID != null)
			{
				// When the order came from a wish list, its stored shipping address fills the
				// shipping form instead of the billing values.
				var wishListController = new WishListController();
				// The cast is safe here only because WishListID was just checked for null.
				var userAddress = wishListController.GetWishList((int)this.salesOrder.WishListID);
				this.ShippingFirstNameTextBox.Text = userAddress.ShippingFirstName;
				this.ShippingLastNameTextBox.Text = userAddress.ShippingLastName;
				this.ShippingCompanyTextBox.Text = userAddress.ShippingCompany;
				this.ShippingStreetTextBox.Text = userAddress.ShippingStreet;
				this.ShippingCityTextBox.Text = userAddress.ShippingCity;

				// The shipping subdivision list is built from the wish list's country and not from
				// the billing country, so the two lists can differ.
				var userAddressSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(userAddress.ShippingCountryCode);
				regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.ShippingCountryCode);
				userAddressSubdivisions.ForEach(item => item.LocalizedName = Localization.GetString(item.IsoCode, Global.FilePaths.LocalTemplateResourceFile));
				userAddressSubdivisions = userAddressSubdivisions.OrderBy(item => item.LocalizedName).ToList();
				this.ShippingSubdivisionDropDownList.Items.Clear();
				if (!Configuration.GeneralProfileSubdivisionRequired)
				{
					this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
				}
				userAddressSubdivisions.ForEach(item => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(item.LocalizedName, item.IsoCode)));
				// A null subdivision code leaves the list on its first entry, which is "not
				// applicable" when subdivisions are optional.
				if (userAddress.ShippingSubdivisionCode != null)
				{
					this.ShippingSubdivisionDropDownList.SelectedValue = userAddress.ShippingSubdivisionCode;
				}

				// The wish list's country is looked up again to read its postal-code flag for the
				// shipping validator.
				var userAddressCountry = Country.GetCountryByIsoAlpha2Code(userAddress.ShippingCountryCode);

				this.ShippingPostalCodeTextBox.Text = userAddress.ShippingPostalCode;
				this.ShippingPostalCodeRequiredFieldValidator.Enabled = userAddressCountry.HasPostalCodeSystem;
				this.ShippingCountryDropDownList.SelectedValue = userAddress.ShippingCountryCode;
				this.ShippingPhoneTextBox.Text = userAddress.ShippingPhone;
				this.ShippingEmailTextBox.Text = userAddress.ShippingEmail;
				// Unchecking "same as billing" and showing the panel make the separate shipping
				// address visible and editable.
				this.SameAsBillingCheckBox.Checked = false;
				this.ShippingAddressPanel.Visible = true;
			}
			else
			{
				this.ShippingValuesToBillingValues();
			}
		}

		/// <summary>
		/// Copies the order's coupon codes into a one-column DataTable and binds it to the coupon
		/// list. An order without coupons binds zero rows.
		/// </summary>
		private void CouponCodesRenderData()
		{
			var dataTable = new DataTable();
			dataTable.Columns.Add("Code");
			foreach (var code in this.salesOrder.GetCouponCodeList())
			{
				var dataRow = dataTable.NewRow();
				dataRow["Code"] = code;
				dataTable.Rows.Add(dataRow);
			}
			this.CouponDataList.DataSource = dataTable;
			this.CouponDataList.DataBind();
		}

		/// <summary>
		/// Decides which payment options the customer sees. It sets the rewards-point and voucher
		/// panels, removes, enables or disables each radio-list method, selects a usable default
		/// and shows the credit-card or Mollie panel for that default.
		/// </summary>
		private void PaymentMethodsRenderData()
		{
			// Populate Additional Method Panels
			this.RewardsPointPanel.Visible = Configuration.RewardsPointActive && Configuration.PaymentMethodsRewardsPointActive && Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.RewardsPoint, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);

			#region Only Render Rewards Point if Available

			// The panel stays visible only if the user's record is InUse and holds at least the
			// minimum redeemable points. With a minimum of 100, a balance of 80 hides it.
			if (this.RewardsPointPanel.Visible)
			{
				var rewardsPoint = this.rewardsPointController.GetRewardsPointByUser(this.user.UserID);
				if (rewardsPoint != null && rewardsPoint.Status == (int)Fenrotor.Business.Fenrotor.SolmeTec.RewardsPointStatus.InUse && rewardsPoint.Points > 0 && rewardsPoint.Points >= Configuration.RewardsPointRedeemMinPointQuantity)
				{
					// A null expiry means the points never expire. Any other value must still be
					// in the future, compared in UTC.
					var rewardsPointExpiryDate = this.rewardsPointController.CalculateRewardsPointExpiry(rewardsPoint);
					if (rewardsPointExpiryDate == null || rewardsPointExpiryDate > DateTime.UtcNow)
					{
						// The redeem box is bounded from the configured minimum to the full
						// balance; with a minimum of 100 and 250 points, the customer may redeem
						// 100 to 250.
						this.AvailableRewardsPointsLabel.Text = rewardsPoint.Points.ToString();
						((RadNumericTextBox)this.RedeemRewardsPointDnnNumericTextBox).MinValue = Configuration.RewardsPointRedeemMinPointQuantity;
						((RadNumericTextBox)this.RedeemRewardsPointDnnNumericTextBox).MaxValue = rewardsPoint.Points;
					}
					else
					{
						this.RewardsPointPanel.Visible = false;
					}
				}
				else
				{
					this.RewardsPointPanel.Visible = false;
				}
			}

			#endregion

			// Vouchers show only when switched on in configuration and reported available for this
			// order, user and client address.
			this.VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Voucher, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
			// The same pattern repeats for each method: the item is found by its enum value as a
			// string. A method switched off in configuration is removed, so it never appears. A
			// switched-on method stays listed but is disabled when IsPaymentMethodAvailable says
			// no. Methods not present in the list are skipped.
			var paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.None).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsNoneActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.None, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.AuthorizeNetSIM).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					// As with every method, availability is judged against the current order, the
					// payments already chosen, the user, the client address and the portal.
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.AuthorizeNetSIM, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Cash).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsCashActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Cash, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Check).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsCheckActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Check, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Whether the credit-card item survives this step decides below whether the
			// credit-card panel can show.
			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.CreditCard).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsCreditCardActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.CreditCard, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.MasterCardIGSHosted).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.MasterCardIGSHosted, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Whether the Mollie item survives this step decides below whether the Mollie panel
			// can show.
			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Mollie).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsMollieActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Mollie, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.MoneyOrder).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsMoneyOrderActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.MoneyOrder, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PayFast).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsPayFastActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PayFast, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PayPal).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsPayPalActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PayPal, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Paystation3Party).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsPaystation3PartyActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Paystation3Party, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.SuomenVerkkomaksut).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.SuomenVerkkomaksut, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Towah).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsTowahActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Towah, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			paymentMethodItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.WireTransfer).ToString());
			if (paymentMethodItem != null)
			{
				if (!Configuration.PaymentMethodsWireTransferActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodItem);
				}
				else
				{
					paymentMethodItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.WireTransfer, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Both detail panels start hidden and are shown again only for a matching enabled
			// selection, so a stale panel never stays open.
			this.CreditCardPanel.Visible = false;
			this.MolliePanel.Visible = false;
			// Only enabled items count; removed items are already gone and disabled ones cannot be
			// paid with.
			if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(x => x.Enabled).Any())
			{
				// A missing selection or a selection that was just disabled is replaced by the
				// first enabled item. If Cash was selected but became unavailable and Check is the
				// next enabled item, Check becomes selected.
				if (this.PaymentMethodRadioButtonList.SelectedIndex == -1 || !this.PaymentMethodRadioButtonList.SelectedItem.Enabled)
				{
					this.PaymentMethodRadioButtonList.SelectedValue = this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(x => x.Enabled).First().Value;
				}
				// Item values are enum integers, so parsing the selected value and comparing with
				// the enum decides which panel shows.
				this.CreditCardPanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == ((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.CreditCard);
				this.MolliePanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == ((int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Mollie);

				// The expiry-year list is rebuilt on each render: the current UTC year and the
				// nine after it, ten entries in all.
				this.ExpirationYearDropDownList.Items.Clear();
				for (var i = 0; i < 10; i++)
				{
					var year = DateTime.UtcNow.Year + i;
					this.ExpirationYearDropDownList.Items.Add(new ListItem(year.ToString(), year.ToString()));
				}
			}
			else
			{
				// With no usable payment method, an error message is shown and ordering is
				// blocked, but only while SalesOrderMethodsRadioButtonList has the value "0".
				if (this.SalesOrderMethodsRadioButtonList.SelectedValue == "0")
				{
					this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentMethodsUndefined, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
					this.PlaceOrderLinkButton.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Stores the chosen payment method in the cart session, or clears every stored payment
		/// when SalesOrderMethodsRadioButtonList is not "1". It reads the radio lists set up by
		/// PaymentMethodsRenderData and the billing fields already on salesOrder.
		/// </summary>
		private void SalesPaymentsSaveData()
		{
			if (this.SalesOrderMethodsRadioButtonList.SelectedValue == "1")
			{
				// Without any enabled method nothing is saved, and the session keeps its previous
				// payments.
				if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(item => item.Enabled).Any())
				{
					var salesPayment = new SalesPayment();
					salesPayment.SalesPaymentGUID = Guid.NewGuid();
					salesPayment.PaymentDate = DateTime.UtcNow;
					salesPayment.CreateDate = DateTime.UtcNow;
					salesPayment.UpdateDate = DateTime.UtcNow;
					salesPayment.Origin = (int)SalesPaymentOrigin.WebsiteUsage;
					// Amount starts at zero; this method never sets it.
					salesPayment.Amount = 0;
					// The billing details are copied from salesOrder and not from the form, so the
					// order's billing data must be saved before this runs.
					salesPayment.FirstName = this.salesOrder.BillingFirstName;
					salesPayment.LastName = this.salesOrder.BillingLastName;
					salesPayment.Company = this.salesOrder.BillingCompany;
					salesPayment.Street = this.salesOrder.BillingStreet;
					salesPayment.City = this.salesOrder.BillingCity;
					salesPayment.SubdivisionCode = this.salesOrder.BillingSubdivisionCode;
					salesPayment.PostalCode = this.salesOrder.BillingPostalCode;
					salesPayment.CountryCode = this.salesOrder.BillingCountryCode;
					salesPayment.Phone = this.salesOrder.BillingPhone;
					salesPayment.Email = this.salesOrder.BillingEmail;
					salesPayment.UserHostAddress = this.Request.UserHostAddress;
					salesPayment.PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
					// The gateway is derived from the method, so a method maps to whatever gateway
					// the portal has set up for it.
					salesPayment.PaymentGateway = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), this.PortalId);

					if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
					{
						// Dashes are stripped first, so "4111-1111-1111-1111" is checked as a
						// 16-digit number.
						var creditCardNumber = this.CreditCardNumberTextBox.Text.Replace("-", "");
						if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(creditCardNumber))
						{
							// An invalid number throws before anything is added or written to the
							// session.
							throw new ArgumentException("Passed in credit card number is invalid.");
						}
						// The card number is stored only in encrypted form, using the configured
						// key.
						salesPayment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
						// The hint keeps the last four digits, so "4111111111111111" gives "1111".
						// A number of four digits or fewer gives an empty hint.
						salesPayment.CreditCardHint = (creditCardNumber.Length > 4 ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "");
						// The CVV and both expiry parts are encrypted with the same key as the
						// card number.
						salesPayment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
						salesPayment.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(this.ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
						salesPayment.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(this.ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
					}
					else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie)
					{
						// For Mollie, only the chosen institution is recorded; no card fields are
						// set.
						salesPayment.InstitutionNumber = this.InstitutionNumberDropDownList.SelectedValue;
					}

					// At most one payment per method is kept: an earlier payment with the same
					// method is replaced and not duplicated.
					var itemExisting = this.salesPayments.Where(x => x.PaymentMethod.Equals(salesPayment.PaymentMethod)).FirstOrDefault();
					if (itemExisting != null)
					{
						this.salesPayments.Remove(itemExisting);
					}
					this.salesPayments.Add(salesPayment);

					// The whole updated list is written back to the portal's cart session, where
					// later checkout steps read it.
					CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
				}
			}
			else
			{
				// Clearing and saving the empty list removes any payments chosen earlier in this
				// checkout from the session.
				this.salesPayments.Clear();
				CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
			}
		}
		#endregion
		#endregion
	}
}
