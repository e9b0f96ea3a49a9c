/*
 * Handles the postback events of the checkout page: placing an order or requesting a quote, moving
 * to the cart or billing step, filling billing and shipping fields from a saved address, and
 * applying coupons, vouchers and rewards points. Handlers read and change the shared order state
 * held in salesOrderSet and salesPayments, then call the Display methods to redraw totals,
 * summaries and payments. Server validators for coupon, voucher and rewards point input run before
 * the click handlers. Those handlers check Page.IsValid, and for coupons and points validate again
 * before changing the order. Errors are shown by adding a red module message to
 * MessagePlaceHolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Log.EventLog;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using System.Web.UI;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Entities.Users;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25 {
	public partial class Display : StorefrontPortalModuleBase {
		/// <summary>
		/// Quote requests go through the same validation, save and redirect path as placing an
		/// order.
		/// </summary>
		protected void RequestQuoteLinkButton_Click(object sender, EventArgs e) {
			PlaceOrderLinkButton_Click(sender, e);
		}

		protected void PlaceOrderLinkButton_Click(object sender, EventArgs e) {
			// Nothing runs unless every active validator on the page passed.
			if (Page.IsValid) {
				Util.ResetScrollPosition(Page);

				// The save-and-redirect path runs only in view mode 1; in any other mode the
				// handler goes straight to SendEmail(false).
				if (Configuration.CheckoutPageViewMode.Equals(1)) {
					try {
						// The VAT number is checked only when the setting is on, a number was
						// entered and the billing country is in the European Union. An empty field
						// or a non-EU country skips the check.
						if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Fenrotor.Globalization.Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) && !new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text)) {
							MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
							return;
						}

						if (ShippingSectionPanel.Visible) {
							List<RadioButtonList> radioButtonLists = new List<RadioButtonList>();
							// Each shipping group in the repeater has its own radio list. A list
							// with no items stops the order before anything is saved.
							Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType<RadioButtonList>(radioButtonLists, ShippingMethodRepeater);

							foreach (var radioButtonList in radioButtonLists) {
								if (radioButtonList.Items.Count == 0) {
									MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ShippingMethodsUndefined, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
									return;
								}
							}
						}

						// Copying before Save keeps the shipping fields in step with billing when
						// the box is ticked, so the saved order carries the billing values for
						// shipping too.
						if (SameAsBillingCheckBox.Checked) {
							CopyBillingAddressToShipping();
						}

						// Save reports failure by returning false; the handler then stops without
						// redirecting or sending mail.
						if (!Save()) {
							return;
						}

						// If Redirect returns, control leaves the try block and reaches
						// SendEmail(false) below.
						Redirect();
					} catch (Exception exception) {
						// Any exception from the checks, the save or the redirect is shown to the
						// user, then passed to DotNetNuke's module exception handling, and the
						// e-mail is skipped.
						MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
						Exceptions.ProcessModuleLoadException(this, exception, false);
						return;
					}
				}

				SendEmail(false);
			}
		}

		protected void ViewCartLinkButton_Click(object sender, EventArgs e) {
			Cart();
		}

		protected void EditCartLinkButton_Click(object sender, EventArgs e) {
			Cart();
		}

		protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e) {
			Cart();
		}

		void Cart() {
			// Redirects only when the current tab is not already the cart tab, so the click does
			// nothing on the cart page itself. Passing false to Response.Redirect lets the current
			// request finish instead of ending the response.
			int tabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.Cart, true);

			if (this.PortalSettings.ActiveTab.TabID != tabID) {
				Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(tabID), false);
			}
		}

		protected void ViewBillingLinkButton_Click(object sender, EventArgs e) {
			Billing();
			// This entry point also resets the scroll position after switching; the navigation
			// link variant does not.
			Util.ResetScrollPosition(Page);
		}

		protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e) {
			Billing();
		}

		protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e) {
			// An empty value is the placeholder entry, so nothing is loaded; any other value is
			// parsed as the address ID.
			if (BillingUserAddressDropDownListControl.SelectedValue != "") {
				UserAddress userAddress = new UserAddressController().GetUserAddress(int.Parse(BillingUserAddressDropDownListControl.SelectedValue));

				BillingFirstNameTextBox.Text = userAddress.FirstName;
				BillingLastNameTextBox.Text = userAddress.LastName;
				BillingCompanyTextBox.Text = userAddress.Company;
				BillingStreetTextBox.Text = userAddress.Street;
				BillingCityTextBox.Text = userAddress.City;

				// The country is selected only if the list offers it. Otherwise the previous
				// selection stays and drives the subdivision list below.
				if (BillingCountryDropDownList.Items.FindByValue(userAddress.CountryCode) != null) {
					BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
				}

				List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
				var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ".Text." + BillingCountryDropDownList.SelectedValue);

				// Localized region names replace the built-in subdivision names by matching code.
				// For example, a subdivision whose code matches a region entry's value takes that
				// entry's text, while one with no matching entry keeps its own name.
				subdivisions.ForEach(s => {
					s.Name = regionList.Any(r => r.Value == s.Code) ? regionList.Single(r => r.Value == s.Code).Text : s.Name;
				});

				// Sorting happens after renaming, so the list is ordered by the names the user
				// actually sees.
				List<Subdivision> subdivisionsSorted = subdivisions.OrderBy(s => s.Name).ToList();

				BillingSubdivisionDropDownList.Items.Clear();

				// When a subdivision is optional, an entry with an empty value is placed first so
				// the user can choose none.
				if (!Configuration.GeneralProfileSubdivisionRequired) {
					BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
				}

				subdivisionsSorted.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));

				// The saved subdivision is selected only if it exists in the rebuilt list;
				// otherwise the first entry stays selected.
				if (!string.IsNullOrEmpty(userAddress.SubdivisionCode) && BillingSubdivisionDropDownList.Items.FindByValue(userAddress.SubdivisionCode) != null) {
					BillingSubdivisionDropDownList.SelectedValue = userAddress.SubdivisionCode;
				}

				BillingPostalCodeTextBox.Text = userAddress.PostalCode;
				// The postal code becomes required only for countries that use postal codes. The
				// lookup uses the address's own country code, not the dropdown selection.
				BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

				BillingPhoneTextBox.Text = userAddress.Phone;
				BillingEmailTextBox.Text = userAddress.Email;

				// With the box ticked, the new billing data flows to shipping and then to payment,
				// in that order, so payment receives the updated shipping fields.
				if (SameAsBillingCheckBox.Checked) {
					CopyBillingAddressToShipping();
					CopyShippingAddressToPayment();
				}
			}
		}

		protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e) {
			// Mirrors the billing handler for the shipping fields.
			if (ShippingUserAddressDropDownListControl.SelectedValue != "") {
				UserAddress userAddress = new UserAddressController().GetUserAddress(int.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

				ShippingFirstNameTextBox.Text = userAddress.FirstName;
				ShippingLastNameTextBox.Text = userAddress.LastName;
				ShippingCompanyTextBox.Text = userAddress.Company;
				ShippingStreetTextBox.Text = userAddress.Street;
				ShippingCityTextBox.Text = userAddress.City;

				if (ShippingCountryDropDownList.Items.FindByValue(userAddress.CountryCode) != null) {
					ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;
				}

				List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
				var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ".Text." + ShippingCountryDropDownList.SelectedValue);

				subdivisions.ForEach(s => {
					s.Name = regionList.Any(r => r.Value == s.Code) ? regionList.Single(r => r.Value == s.Code).Text : s.Name;
				});

				List<Subdivision> subdivisionsSorted = subdivisions.OrderBy(s => s.Name).ToList();

				ShippingSubdivisionDropDownList.Items.Clear();

				if (!Configuration.GeneralProfileSubdivisionRequired) {
					ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
				}

				subdivisionsSorted.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));

				if (!string.IsNullOrEmpty(userAddress.SubdivisionCode) && ShippingSubdivisionDropDownList.Items.FindByValue(userAddress.SubdivisionCode) != null) {
					ShippingSubdivisionDropDownList.SelectedValue = userAddress.SubdivisionCode;
				}

				ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
				ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

				ShippingPhoneTextBox.Text = userAddress.Phone;
				ShippingEmailTextBox.Text = userAddress.Email;

				// Unlike the billing handler, the payment fields are refreshed from shipping every
				// time, whether or not the same-as-billing box is ticked.
				CopyShippingAddressToPayment();
			}
		}

		protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e) {
			// Keeps the shipping and payment subdivision in step with billing while the addresses
			// are linked.
			if (SameAsBillingCheckBox.Checked) {
				CopyBillingAddressToShipping();
				CopyShippingAddressToPayment();
			}
		}

		protected void CouponCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args) {
			// An empty code fails validation with a blank message, so no error text appears, yet
			// the page is invalid.
			if (CouponCodeTextBox.Text != "") {
				// The code is lowercased before validation, and all returned messages are joined
				// with commas into one error.
				List<ValidationResult> validationResults = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrderSet, user, Request.UserHostAddress, this.PortalId);

				if (validationResults.Count > 0) {
					CouponCodeCustomValidator.ErrorMessage = string.Join(", ", validationResults.Select(vr => vr.Message).ToArray());
					args.IsValid = false;
				} else {
					args.IsValid = true;
				}
			} else {
				CouponCodeCustomValidator.ErrorMessage = "";
				args.IsValid = false;
			}
		}

		protected void AddCouponLinkButton_Click(object sender, EventArgs e) {
			try {
				// Validation is repeated here and its messages go to the message area. Only an
				// empty result changes the order.
				if (Page.IsValid && CouponCodeTextBox.Text != "") {
					List<ValidationResult> validationResults = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrderSet, user, Request.UserHostAddress, this.PortalId);

					if (validationResults.Count > 0) {
						MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(", ", validationResults.Select(vr => vr.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
					} else {
						// The code is stored as typed, while validation used its lowercase form.
						salesOrderSet.AddCouponCode(CouponCodeTextBox.Text);
						CouponCodeTextBox.Text = "";

						// Totals, summary and line items are redrawn and payment fields refreshed
						// before the order is saved; the cart cookie is updated last.
						DisplaySalesOrderSubTotal();
						DisplaySalesOrderSummary();
						DisplaySalesLineItemCollection();
						CopyShippingAddressToPayment();

						salesOrderController.Update(salesOrderSet.SalesOrder);

						CartController.Instance.UpdateCartCookie(PortalId);
					}
				}
			} catch (Exception exception) {
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(this, exception, false);
			}
		}

		protected void RedeemRewardsPointCustomValidator_ServerValidate(object source, ServerValidateEventArgs args) {
			// Only the presence of a value is checked here; the amount itself is tested in the
			// click handler.
			if (RedeemRewardsPointDnnNumericTextBox.Value.HasValue) {
				List<ValidationResult> validationResults = new RewardsPointController().Validate(salesOrderSet, user, Request.UserHostAddress, this.PortalId);

				if (validationResults.Count > 0) {
					RedeemRewardsPointCustomValidator.ErrorMessage = string.Join(", ", validationResults.Select(vr => vr.Message).ToArray());
					args.IsValid = false;
				} else {
					args.IsValid = true;
				}
			} else {
				RedeemRewardsPointCustomValidator.ErrorMessage = "";
				args.IsValid = false;
			}
		}

		protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e) {
			try {
				if (Page.IsValid) {
					if (RedeemRewardsPointDnnNumericTextBox.Value.HasValue) {
						// DeleteRewardsPointSalesPayment runs before validation, so validation
						// sees the order after that removal.
						DeleteRewardsPointSalesPayment();
						List<ValidationResult> validationResults = rewardsPointController.Validate(salesOrderSet, user, Request.UserHostAddress, this.PortalId);

						if (validationResults.Count > 0) {
							MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(", ", validationResults.Select(vr => vr.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
						} else {
							RewardsPoint rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);

							// The first payment with method 16 in the session list is dropped
							// before a new one is built.
							SalesPayment salesPaymentInSession = salesPayments.Where(delegate(SalesPayment p) {
								return p.PaymentMethod == 16;
							}).FirstOrDefault();

							if (salesPaymentInSession != null) {
								salesPayments.Remove(salesPaymentInSession);
							}

							decimal equivalentAmount = rewardsPointController.GetEquivalentAmount((int)RedeemRewardsPointDnnNumericTextBox.Value.Value, this.PortalId);
							// The remaining amount is the order total minus every payment still in
							// the list, taken after the removal above.
							decimal paymentRemaining = salesOrderSet.TotalAmount - salesPayments.Sum(p => p.Amount);

							// A payment is added only if something is still owed and the requested
							// points are positive and within the user's balance. Otherwise the
							// handler ends without a message.
							if (paymentRemaining > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value <= rewardsPoint.Points) {
								// The amount is capped at what remains. For example, points worth
								// 30 against a total of 100 with 80 already paid give a payment of
								// 20.
								SalesPayment salesPayment = new SalesPayment {
									SalesPaymentGUID = Guid.NewGuid(),
									PaymentDate = DateTime.UtcNow,
									CreateDate = DateTime.UtcNow,
									UpdateDate = DateTime.UtcNow,
									Origin = 1,
									Amount = equivalentAmount <= paymentRemaining ? equivalentAmount : paymentRemaining,
									FirstName = salesOrderSet.BillingFirstName,
									LastName = salesOrderSet.BillingLastName,
									Company = salesOrderSet.BillingCompany,
									Street = salesOrderSet.BillingStreet,
									City = salesOrderSet.BillingCity,
									SubdivisionCode = salesOrderSet.BillingSubdivisionCode,
									PostalCode = salesOrderSet.BillingPostalCode,
									CountryCode = salesOrderSet.BillingCountryCode,
									Phone = salesOrderSet.BillingPhone,
									Email = salesOrderSet.BillingEmail,
									PaymentMethod = 16,
									PaymentGateway = null,
									UserHostAddress = Request.UserHostAddress
								};
								salesPayments.Add(salesPayment);

								// Clears the entry box once the payment has been added.
								RedeemRewardsPointDnnNumericTextBox.Value = null;

								DisplaySalesPayment();
								// The updated payment list is saved to session so later requests
								// see it.
								CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);

								DisplaySalesOrderSummary();
								DisplayRewardsPoint();
								DisplayPaymentMethod();
								DisplaySalesOrderSummary();
								CopyPaymentAddressToRewardsPoint();
							}
						}
					}
				}
			} catch (Exception exception) {
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(this, exception, false);
			}
		}

		protected void VoucherCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args) {
			if (VoucherCodeTextBox.Text != "") {
				// Voucher codes are validated without dashes and in upper case; for example,
				// ab-cd-12 is validated as ABCD12.
				List<ValidationResult> validationResults = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace("-", "").ToUpper(), salesOrderSet, user, Request.UserHostAddress, this.PortalId);

				if (validationResults.Count > 0) {
					VoucherCodeCustomValidator.ErrorMessage = string.Join(", ", validationResults.Select(vr => vr.Message).ToArray());
					args.IsValid = false;
				} else {
					args.IsValid = true;
				}
			} else {
				VoucherCodeCustomValidator.ErrorMessage = "";
				args.IsValid = false;
			}
		}
	}
}
