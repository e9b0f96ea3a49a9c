/*
 * Handles the checkout page's postback events. It places an order (a quote request takes the same
 * path), sends the user to the cart, fills the billing and shipping fields from a saved address,
 * and checks and applies coupons, rewards points and vouchers. The handlers share the fields
 * salesOrderSet, salesPayments, listController, user, rewardsPointController and
 * salesOrderController. Errors are shown by adding module message controls to MessagePlaceHolder.
 * The server validators set Page.IsValid, and the click handlers check it before they act.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Globalization;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Common.Lists;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
	public partial class Display
		: StorefrontPortalModuleBase
	{
		/// <summary>
		/// A quote request runs the same checks and the same order creation as placing an order.
		/// </summary>
		protected void RequestQuoteLinkButton_Click(object sender, EventArgs e)
		{
			PlaceOrderLinkButton_Click(sender, e);
		}

		/// <summary>
		/// With view mode 1 (single page), the order is checked and saved here. In any other mode,
		/// a valid page only refreshes the display. An invalid page does nothing at all.
		/// </summary>
		protected void PlaceOrderLinkButton_Click(object sender, EventArgs e)
		{
			if (Page.IsValid)
			{
				// This runs before the mode check, so the scroll position is reset even when a
				// check below returns early.
				Util.ResetScrollPosition(Page);

				if (Configuration.CheckoutPageViewMode == 1) // Single Page
				{
					try
					{
						// The VAT check runs only when the setting is on, a tax number was entered
						// and the billing country is in the EU. An empty tax number skips it.
						if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue))
						{
							var taxClassController = new TaxClassController();

							if (!taxClassController.ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
							{
								MessagePlaceHolder.Controls.Add(
									Skin.GetModuleMessageControl(
										null,
										Localization.GetString(
											LocalizedStrings.Message_BusinessTaxNumberInvalid,
											FilePaths.LocalSharedResourceFile),
										ModuleMessage.ModuleMessageType.RedError));
								// Returning here leaves the order unsaved and also skips
								// UpdateDisplay.
								return;
							}
						}

						// Every shipping-method radio list found anywhere inside the repeater must
						// offer at least one option. One empty list blocks the order. If the
						// repeater holds no lists, the check passes.
						if (ShippingSectionPanel.Visible)
						{
							List<RadioButtonList> allShippingMethodRadioButtonLists = new List<RadioButtonList>();
							Util.FindControlsRecursiveByMatchingType(allShippingMethodRadioButtonLists, ShippingMethodRepeater);

							foreach (var rbl in allShippingMethodRadioButtonLists)
							{
								if (rbl.Items.Count == 0)
								{
									MessagePlaceHolder.Controls.Add(
										Skin.GetModuleMessageControl(
											null,
											Localization.GetString(
												LocalizedStrings.Message_ShippingMethodsUndefined,
												FilePaths.LocalSharedResourceFile),
											ModuleMessage.ModuleMessageType.RedError));

									return;
								}
							}
						}

						// Billing is copied into shipping before AddSalesOrder, so the saved order
						// carries the billing address as its shipping address.
						if (SameAsBillingCheckBox.Checked)
						{
							CopyBillingToShipping();
						}

						// A false result ends the handler without reloading the order or
						// refreshing the display.
						if (!AddSalesOrder())
						{
							return;
						}

						// The order is reloaded only after a successful save.
						ReloadSalesOrder();
					}
					catch (Exception exc)
					{
						// Any exception in the single-page path is shown as an error and passed to
						// the platform's exception handling. The return then skips UpdateDisplay.
						MessagePlaceHolder.Controls.Add(
										Skin.GetModuleMessageControl(
										null,
										exc.Message,
										ModuleMessage.ModuleMessageType.RedError));

						Exceptions.ProcessModuleLoadException(this, exc, false);
						return;
					}
				}

				// This is reached in multi-step modes and after a successful single-page save.
				UpdateDisplay(false);
			}
		}

		protected void ViewCartLinkButton_Click(object sender, EventArgs e)
		{
			NavigateToCartPage();
		}

		protected void EditCartLinkButton_Click(object sender, EventArgs e)
		{
			NavigateToCartPage();
		}

		protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
		{
			NavigateToCartPage();
		}

		/// <summary>
		/// Looks up the localized cart tab for this portal. It redirects only when the current tab
		/// is a different one. Passing false for endResponse lets the rest of the page lifecycle
		/// finish after the redirect is issued.
		/// </summary>
		private void NavigateToCartPage()
		{
			var cartTabId = Global.GetLocalizedDefaultModuleTabID(
				PortalId,
				Global.ModuleDefinitionNames.Cart,
				true);

			if (PortalSettings.ActiveTab.TabID != cartTabId)
			{
				Response.Redirect(
					DotNetNuke.Common.Globals.NavigateURL(cartTabId),
					false);
			}
		}

		/// <summary>
		/// Unlike the navigation link below, this button also resets the scroll position.
		/// </summary>
		protected void ViewBillingLinkButton_Click(object sender, EventArgs e)
		{
			MF_ViewBillingPanel();
			Util.ResetScrollPosition(Page);
		}

		protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
		{
			MF_ViewBillingPanel();
		}

		/// <summary>
		/// An empty selected value means no saved address is chosen, so no field changes. A
		/// non-numeric value would make Int32.Parse throw.
		/// </summary>
		protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (BillingUserAddressDropDownListControl.SelectedValue != "")
			{
				UserAddressController userAddressController = new UserAddressController();
				UserAddress userAddress = userAddressController.GetUserAddress(Int32.Parse(BillingUserAddressDropDownListControl.SelectedValue));

				BillingFirstNameTextBox.Text = userAddress.FirstName;
				BillingLastNameTextBox.Text = userAddress.LastName;
				BillingCompanyTextBox.Text = userAddress.Company;
				BillingStreetTextBox.Text = userAddress.Street;
				BillingCityTextBox.Text = userAddress.City;

				// The country is set first, so the subdivision list rebuilt below matches it.
				BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;

				var subdivisions = Subdivision
				.GetSubdivisionsByCountryCode(userAddress.CountryCode);

				// Fetches the region list entries whose parent key is the country list name, a dot
				// and the country code. They supply localized names for the subdivisions.
				var regionList =
					listController
						.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "." + userAddress.CountryCode);

				subdivisions.ForEach(s =>
				{
					// SingleOrDefault throws if two region entries share a value. A subdivision
					// with no matching entry keeps its existing DisplayName.
					var listEntry =
						regionList.SingleOrDefault(le => le.Value == s.SubdivisionCode);

					if (listEntry != null)
					{
						s.DisplayName = listEntry.Text;
					}
				});

				// Sorting comes after the renaming, so the order follows the localized names.
				subdivisions = subdivisions.OrderBy(s => s.DisplayName).ToList();

				BillingSubdivisionDropDownList.Items.Clear();
				// The "not applicable" item with an empty value is added only when a subdivision
				// is not required. When one is required, the list holds only real subdivisions.
				if (!Configuration.GeneralProfileSubdivisionRequired)
				{
					BillingSubdivisionDropDownList.Items.Add(
						new ListItem(
							Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile),
							""));
				}

				subdivisions.ForEach(s =>
					BillingSubdivisionDropDownList.Items.Add(
					new ListItem(s.DisplayName, s.SubdivisionCode)));


				// An empty saved code clears the selection. A non-empty code must be among the
				// items just added, or ASP.NET throws when SelectedValue is set.
				if (string.IsNullOrEmpty(userAddress.SubdivisionCode))
				{
					BillingSubdivisionDropDownList.SelectedValue = null;
				}
				else
				{
					BillingSubdivisionDropDownList.SelectedValue = userAddress.SubdivisionCode;
				}

				BillingPostalCodeTextBox.Text = userAddress.PostalCode;
				// The postal code is required only when the chosen country uses postal codes.
				BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
				BillingPhoneTextBox.Text = userAddress.Phone;
				BillingEmailTextBox.Text = userAddress.Email;

				// When shipping mirrors billing, the new billing address is copied over. Shipping
				// options are then reloaded because the destination changed.
				if (this.SameAsBillingCheckBox.Checked)
				{
					CopyBillingToShipping();
					LoadShippingOptions();
				}
			}
		}

		/// <summary>
		/// Works like the billing handler above. It always reloads the shipping options, since the
		/// shipping address itself changed.
		/// </summary>
		protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ShippingUserAddressDropDownListControl.SelectedValue != "")
			{
				UserAddressController userAddressController = new UserAddressController();
				UserAddress userAddress = userAddressController.GetUserAddress(Int32.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

				ShippingFirstNameTextBox.Text = userAddress.FirstName;
				ShippingLastNameTextBox.Text = userAddress.LastName;
				ShippingCompanyTextBox.Text = userAddress.Company;
				ShippingStreetTextBox.Text = userAddress.Street;
				ShippingCityTextBox.Text = userAddress.City;
				ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;

				var subdivisions = Subdivision
				.GetSubdivisionsByCountryCode(userAddress.CountryCode);

				var regionList =
					listController
						.GetListEntryInfoItems(ListNames.Region, ListNames.Country + "." + userAddress.CountryCode);

				subdivisions.ForEach(s =>
				{
					var listEntry =
						regionList.SingleOrDefault(le => le.Value == s.SubdivisionCode);

					if (listEntry != null)
					{
						s.DisplayName = listEntry.Text;
					}
				});

				subdivisions = subdivisions.OrderBy(s => s.DisplayName).ToList();

				ShippingSubdivisionDropDownList.Items.Clear();
				if (!Configuration.GeneralProfileSubdivisionRequired)
				{
					ShippingSubdivisionDropDownList.Items.Add(
						new ListItem(
							Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile),
							""));
				}

				subdivisions.ForEach(s =>
					ShippingSubdivisionDropDownList.Items.Add(
					new ListItem(s.DisplayName, s.SubdivisionCode)));

				if (string.IsNullOrEmpty(userAddress.SubdivisionCode))
				{
					ShippingSubdivisionDropDownList.SelectedValue = null;
				}
				else
				{
					ShippingSubdivisionDropDownList.SelectedValue = userAddress.SubdivisionCode;
				}

				ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
				ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
				ShippingPhoneTextBox.Text = userAddress.Phone;
				ShippingEmailTextBox.Text = userAddress.Email;

				LoadShippingOptions();
			}
		}

		/// <summary>
		/// A new billing subdivision changes the shipping destination only while shipping mirrors
		/// billing.
		/// </summary>
		protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.SameAsBillingCheckBox.Checked)
			{
				CopyBillingToShipping();
				LoadShippingOptions();
			}
		}

		/// <summary>
		/// The code is lowercased before it is checked. A blank box clears the message but still
		/// reports the page invalid, so an empty coupon field fails validation with no text shown.
		/// </summary>
		protected void CouponCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
		{
			if (CouponCodeTextBox.Text != "")
			{
				List<ValidationResult> validationResults = new CouponController().Validate(
					CouponCodeTextBox.Text.ToLower(),
					salesOrderSet,
					UserInfo,
					Request.UserHostAddress,
					PortalId);

				// Any validation result counts as a failure. All localized messages are joined
				// with single spaces.
				if (validationResults.Count > 0)
				{
					CouponCodeCustomValidator.ErrorMessage = string.Join(" ",
						validationResults
							.Select(r => Localization.GetString(r.ResourceKey, r.ResourceFile))
							.ToArray());

					args.IsValid = false;
				}
				else
				{
					args.IsValid = true;
				}
			}
			else
			{
				CouponCodeCustomValidator.ErrorMessage = "";
				args.IsValid = false;
			}
		}

		/// <summary>
		/// Validates the coupon again before applying it. On success, the coupon is added and the
		/// code box is cleared.
		/// </summary>
		protected void AddCouponLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (Page.IsValid)
				{
					if (CouponCodeTextBox.Text != "")
					{
						List<ValidationResult> validationResults = new CouponController().Validate(
							CouponCodeTextBox.Text.ToLower(),
							salesOrderSet,
							UserInfo,
							Request.UserHostAddress,
							PortalId);

						if (validationResults.Count > 0)
						{
							MessagePlaceHolder.Controls.Add(
								Skin.GetModuleMessageControl(
								null,
								string.Join(" ",
									validationResults
										.Select(r => Localization.GetString(r.ResourceKey, r.ResourceFile))
									.ToArray()),
								ModuleMessage.ModuleMessageType.RedError));
						}
						else
						{
							salesOrderSet.AddCouponCode(CouponCodeTextBox.Text);
							CouponCodeTextBox.Text = "";

							// The coupons, payments, totals and shipping options are reloaded
							// before the order is saved and the cart cookie is updated, so the
							// saved order reflects the coupon.
							LoadCoupons();
							LoadPayments();
							LoadOrderTotals();
							LoadShippingOptions();

							salesOrderController.Update(salesOrderSet.SalesOrder);
							CartController.Instance.UpdateCartCookie(PortalId);
						}
					}
				}
			}
			catch (Exception exc)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError));

				Exceptions.ProcessModuleLoadException(this, exc, false);
			}
		}

		/// <summary>
		/// The check is made against the user's rewards account and the sales order, not the
		/// entered number. The number only has to be present. An empty box reports invalid and
		/// clears the message.
		/// </summary>
		protected void RedeemRewardsPointCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
		{
			if (RedeemRewardsPointDnnNumericTextBox.Value.HasValue)
			{
				List<ValidationResult> validationResults = new RewardsPointController().Validate(
					user.UserID,
					salesOrderSet,
					UserInfo,
					Request.UserHostAddress,
					PortalId);

				if (validationResults.Count > 0)
				{
					RedeemRewardsPointCustomValidator.ErrorMessage = string.Join(" ", validationResults.Select(r => Localization.GetString(r.ResourceKey, r.ResourceFile)).ToArray());
					args.IsValid = false;
				}
				else
				{
					args.IsValid = true;
				}
			}
			else
			{
				RedeemRewardsPointCustomValidator.ErrorMessage = "";
				args.IsValid = false;
			}
		}

		/// <summary>
		/// Replaces any existing Other-method payment with a new rewards-point payment, capped at
		/// the amount still owed.
		/// </summary>
		protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (Page.IsValid)
				{
					if (RedeemRewardsPointDnnNumericTextBox.Value != null)
					{
						List<ValidationResult> validationResults = rewardsPointController.Validate(user.UserID, salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);

						if (validationResults.Count > 0)
						{
							MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(" ", validationResults.Select(r => Localization.GetString(r.ResourceKey, r.ResourceFile)).ToArray()), ModuleMessage.ModuleMessageType.RedError));
						}
						else
						{
							RewardsPoint rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);

							// The earlier Other payment is removed first. Otherwise it would
							// shrink the remaining amount and be counted twice alongside the new
							// one.
							SalesPayment otherSalesPayment = salesPayments.Where(sp => sp.PaymentMethod == (int)PaymentMethod.Other).FirstOrDefault();
							if (otherSalesPayment != null)
							{
								salesPayments.Remove(otherSalesPayment);
							}

							decimal totalPaymentEquivalentAmount = rewardsPointController.GetEquivalentAmount((int)RedeemRewardsPointDnnNumericTextBox.Value.Value, PortalId);
							// The remaining amount is the order total minus the payments still in
							// the list. If nothing remains, no payment is added.
							decimal preTotalPaymentRemainingAmount = salesOrderSet.TotalAmount - salesPayments.Sum(sp => sp.Amount);

							if (preTotalPaymentRemainingAmount > 0)
							{
								// The entered points must be positive and no more than the user's
								// balance. Otherwise the handler adds nothing and shows no
								// message.
								if (RedeemRewardsPointDnnNumericTextBox.Value.Value > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value <= rewardsPoint.Points)
								{
									SalesPayment rewardsPointSalesPayment = new SalesPayment();
									rewardsPointSalesPayment.SalesPaymentGUID = System.Guid.NewGuid();
									rewardsPointSalesPayment.PaymentDate = DateTime.UtcNow;
									rewardsPointSalesPayment.CreateDate = DateTime.UtcNow;
									rewardsPointSalesPayment.UpdateDate = DateTime.UtcNow;

									rewardsPointSalesPayment.Origin = (int)Origin.User;
									// The amount is the smaller of the points' value and what
									// remains. Example: total 100 and payments 30 leave 70 owed.
									// Points worth 50 give a payment of 50, while points worth 90
									// are capped at 70.
									rewardsPointSalesPayment.Amount = totalPaymentEquivalentAmount > preTotalPaymentRemainingAmount ? preTotalPaymentRemainingAmount : totalPaymentEquivalentAmount;
									rewardsPointSalesPayment.FirstName = salesOrderSet.BillingFirstName;
									rewardsPointSalesPayment.LastName = salesOrderSet.BillingLastName;
									rewardsPointSalesPayment.Company = salesOrderSet.BillingCompany;
									rewardsPointSalesPayment.Street = salesOrderSet.BillingStreet;
									rewardsPointSalesPayment.City = salesOrderSet.BillingCity;
									rewardsPointSalesPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
									rewardsPointSalesPayment.PostalCode = salesOrderSet.BillingPostalCode;
									rewardsPointSalesPayment.CountryCode = salesOrderSet.BillingCountryCode;
									rewardsPointSalesPayment.Phone = salesOrderSet.BillingPhone;
									rewardsPointSalesPayment.Email = salesOrderSet.BillingEmail;
									rewardsPointSalesPayment.PaymentMethod = (int)PaymentMethod.Other;
									rewardsPointSalesPayment.PaymentGateway = null;
									rewardsPointSalesPayment.UserHostAddress = Request.UserHostAddress;

									// The new payment is stored in the session, so it lasts across
									// postbacks. The payment, voucher and method displays are then
									// refreshed to match it.
									salesPayments.Add(rewardsPointSalesPayment);
									RedeemRewardsPointDnnNumericTextBox.Value = null;
									LoadRewardsPoints();
									CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

									LoadPayments();
									LoadVouchers();
									LoadPaymentMethods();
									LoadPayments();

									LoadTotalPaymentRemaining();
								}
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(this, exc, false);
			}
		}

		/// <summary>
		/// Asterisks are removed and the code is uppercased before it is checked, so "ab*cd" is
		/// checked as "ABCD". A blank box reports invalid with an empty message.
		/// </summary>
		protected void VoucherCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
		{
			if (VoucherCodeTextBox.Text != "")
			{
				List<ValidationResult> validationResults = new VoucherController().Validate(
					VoucherCodeTextBox.Text.Replace("*", "").ToUpper(),
					salesOrderSet,
					UserInfo,
					Request.UserHostAddress,
					PortalId);

				// As with coupons, any result fails the check, and the localized messages are
				// joined with spaces.
				if (validationResults.Count > 0)
				{
					VoucherCodeCustomValidator.ErrorMessage = string.Join(" ",
						validationResults
							.Select(r => Localization.GetString(r.ResourceKey, r.ResourceFile))
							.ToArray());

					args.IsValid = false;
				}
				else
				{
					args.IsValid = true;
				}
			}
			else
			{
				VoucherCodeCustomValidator.ErrorMessage = "";
				args.IsValid = false;
			}
		}
	}
}
