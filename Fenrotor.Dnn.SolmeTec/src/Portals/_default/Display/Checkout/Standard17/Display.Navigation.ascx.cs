/*
 * Handles the navigation and add-payment clicks of a checkout page. Navigation buttons send the
 * user back to the cart tab or to the billing-and-shipping step. Address-book picks copy a saved
 * address into the billing or shipping form and rebuild its subdivision list. The coupon,
 * rewards-point and voucher buttons validate input against the current salesOrder and show any
 * validation messages; on success they change the order or the salesPayments list, store payments
 * in the session and rebind the payment and summary controls. Every add handler catches all
 * exceptions, shows the message and passes it to the platform's module exception handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Telerik.Web.UI;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display : StorefrontPortalModuleBase
	{
		#region Declarations
		/// <summary>
		/// Controllers created once per page instance and shared by the handlers below.
		/// </summary>
		SalesOrderController salesOrderController = new SalesOrderController();
		RewardsPointController rewardsPointController = new RewardsPointController();
		ListController listController = new ListController();
		#endregion
		#region Event Handlers
		protected void PlaceOrderLinkButton_Click(object sender, EventArgs e)
		{
			// The order is placed only when every validator on the page passes; otherwise the
			// click does nothing.
			if (Page.IsValid) PlaceOrder(false);
		}
		protected void ViewCartLinkButton_Click(object sender, EventArgs e)
		{
			RedirectToCart();
		}
		protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
		{
			RedirectToCart();
		}
		/// <summary>
		/// Finds the localized tab that holds the cart module and redirects only when it differs
		/// from the current tab, so a cart on this page is not redirected to itself. The false
		/// argument lets the request finish instead of ending the response at once.
		/// </summary>
		void RedirectToCart()
		{
			var tabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true);
			if (PortalSettings.ActiveTab.TabID != tabID) Response.Redirect(Globals.NavigateURL(tabID), false);
		}
		/// <summary>
		/// Same as the navigation button, but also resets the scroll position so the form opens at
		/// the top.
		/// </summary>
		protected void ViewBillingLinkButton_Click(object sender, EventArgs e)
		{
			ShowBillingAndShipping();
			Util.ResetScrollPosition(Page);
		}
		protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
		{
			ShowBillingAndShipping();
		}
		protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The empty value is the no-selection item and is ignored. Any other value must parse
			// as an address ID.
			if (BillingUserAddressDropDownListControl.SelectedValue != "")
			{
				var userAddress = new UserAddressController().GetUserAddress(Int32.Parse(BillingUserAddressDropDownListControl.SelectedValue));
				BillingFirstNameTextBox.Text = userAddress.FirstName;
				BillingLastNameTextBox.Text = userAddress.LastName;
				BillingCompanyTextBox.Text = userAddress.Company;
				BillingStreetTextBox.Text = userAddress.Street;
				BillingCityTextBox.Text = userAddress.City;
				BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
				// Unlike the country-change handlers, all subdivisions are loaded here. A code
				// without a region entry keeps its own name instead of failing.
				var subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
				var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userAddress.CountryCode);
				subdivisions.ForEach(s => s.Name = (from l in regionList where s.SubdivisionCode == l.Value select l.Text).FirstOrDefault() ?? s.Name);
				subdivisions = subdivisions.OrderBy(s => s.Name).ToList();
				BillingSubdivisionDropDownList.Items.Clear();
				if (!Configuration.GeneralProfileSubdivisionRequired) BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
				subdivisions.ForEach(s => BillingSubdivisionDropDownList.Items.Add(s.ToListItem()));
				// Null leaves no subdivision selected for an address without one. A code missing
				// from the rebuilt list makes this assignment throw.
				BillingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
				BillingPostalCodeTextBox.Text = userAddress.PostalCode;
				// The postal-code validator follows the address's country, as in the
				// country-change handlers.
				BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
				BillingPhoneTextBox.Text = userAddress.Phone;
				BillingEmailTextBox.Text = userAddress.Email;
				// The new billing address is copied into shipping, and shipping methods are
				// refreshed, only while shipping mirrors billing.
				if (SameAsBillingCheckBox.Checked)
				{
					ExpandOrCollapseShippingAddressForm();
					UpdateShippingMethods();
				}
			}
		}
		protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ShippingUserAddressDropDownListControl.SelectedValue != "")
			{
				var userAddress = new UserAddressController().GetUserAddress(Int32.Parse(ShippingUserAddressDropDownListControl.SelectedValue));
				ShippingFirstNameTextBox.Text = userAddress.FirstName;
				ShippingLastNameTextBox.Text = userAddress.LastName;
				ShippingCompanyTextBox.Text = userAddress.Company;
				ShippingStreetTextBox.Text = userAddress.Street;
				ShippingCityTextBox.Text = userAddress.City;
				ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;
				var subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
				var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userAddress.CountryCode);
				subdivisions.ForEach(s => s.Name = (from l in regionList where s.SubdivisionCode == l.Value select l.Text).FirstOrDefault() ?? s.Name);
				subdivisions = subdivisions.OrderBy(s => s.Name).ToList();
				ShippingSubdivisionDropDownList.Items.Clear();
				if (!Configuration.GeneralProfileSubdivisionRequired) ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
				subdivisions.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(s.ToListItem()));
				ShippingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
				ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
				ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
				ShippingPhoneTextBox.Text = userAddress.Phone;
				ShippingEmailTextBox.Text = userAddress.Email;
				// Shipping methods are always refreshed here because the destination changed.
				UpdateShippingMethods();
			}
		}
		/// <summary>
		/// A billing subdivision change matters only while shipping mirrors billing, since it then
		/// changes the shipping destination.
		/// </summary>
		protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (SameAsBillingCheckBox.Checked)
			{
				ExpandOrCollapseShippingAddressForm();
				UpdateShippingMethods();
			}
		}
		protected void AddCouponLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Empty input does nothing. The form is copied into salesOrder first, so
				// validation sees the current addresses and items.
				if (CouponCodeTextBox.Text != "")
				{
					UpdateSalesOrderFromForm();
					// The code is validated in lower case. Each returned result becomes one line
					// of the error message, and any result stops the coupon from being added.
					var results = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
					if (results.Count > 0)
					{
						MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br />", results.Select(r => r.ToString()).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
					}
					else
					{
						// On success the coupon is added as typed. The order is recalculated
						// before it is saved, and the cart cookie is refreshed afterwards.
						salesOrder.AddCouponCode(CouponCodeTextBox.Text);
						CouponCodeTextBox.Text = "";
						RecalculateSalesOrder();
						salesOrderController.Update(salesOrder);
						CartController.Instance.UpdateCartCookie(PortalId);
					}
				}
			}
			catch (Exception ex)
			{
				// The error is shown to the user and passed to the platform's module exception
				// handling; the page still renders.
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(this, ex, false);
			}
		}
		protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				// Runs only when a point count was entered. Validation takes the user and the
				// order but not the entered number.
				if (RedeemRewardsPointDnnNumericTextBox.Value != null)
				{
					var results = rewardsPointController.Validate(user.UserID, salesOrder, UserInfo, Request.UserHostAddress, PortalId);
					if (results.Count > 0)
					{
						MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br />", results.Select(r => r.ToString()).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
					}
					else
					{
						var rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);
						// Any earlier rewards-point payment is taken out first, so the remaining
						// amount below excludes it and the new payment replaces it.
						var salesPayment = salesPayments.Where(s => s.PaymentMethod == PaymentMethod.RewardsPoint).FirstOrDefault();
						if (salesPayment != null) salesPayments.Remove(salesPayment);
						var equivalentAmount = rewardsPointController.GetEquivalentAmount((Int32)RedeemRewardsPointDnnNumericTextBox.Value.Value, PortalId);
						// Worked example: a total of 50 with 30 already paid leaves 20. Points
						// worth 25 add a payment of 20; points worth 15 add 15.
						var amountToAdd = salesOrder.TotalAmount - salesPayments.Sum(s => s.Amount);
						// A payment is added only when something remains to pay and the entered
						// number is positive and no greater than the user's point balance.
						if (amountToAdd > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value <= rewardsPoint.Points)
						{
							salesPayment = new SalesPayment();
							salesPayment.SalesPaymentGUID = Guid.NewGuid();
							salesPayment.PaymentDate = DateTime.UtcNow;
							salesPayment.CreateDate = DateTime.UtcNow;
							salesPayment.UpdateDate = DateTime.UtcNow;
							salesPayment.Origin = SalesPayment.OriginType.User;
							salesPayment.Amount = equivalentAmount > amountToAdd ? amountToAdd : equivalentAmount;
							// The billing fields come from salesOrder as it stands; this handler
							// does not copy the form into it first.
							salesPayment.FirstName = salesOrder.BillingFirstName;
							salesPayment.LastName = salesOrder.BillingLastName;
							salesPayment.Company = salesOrder.BillingCompany;
							salesPayment.Street = salesOrder.BillingStreet;
							salesPayment.City = salesOrder.BillingCity;
							salesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
							salesPayment.PostalCode = salesOrder.BillingPostalCode;
							salesPayment.CountryCode = salesOrder.BillingCountryCode;
							salesPayment.Phone = salesOrder.BillingPhone;
							salesPayment.Email = salesOrder.BillingEmail;
							salesPayment.PaymentMethod = PaymentMethod.RewardsPoint;
							salesPayment.PaymentGateway = null;
							salesPayment.UserHostAddress = Request.UserHostAddress;
							salesPayments.Add(salesPayment);
							// The input is cleared and the points display rebound. The updated
							// list is stored in the session, then payments, methods, payment forms
							// and summary are rebound.
							RedeemRewardsPointDnnNumericTextBox.Value = null;
							BindRewardsPoint();
							CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
							BindSalesPayments();
							BindPaymentMethods();
							UpdatePaymentForms();
							BindSalesPayments();
							BindOrderSummary();
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(this, ex, false);
			}
		}
		protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (VoucherCodeTextBox.Text != "")
				{
					// The code is cleaned by removing occurrences of
					// Global.Charsets.UppercaseAndNumeric and then upper-cased. The same steps run
					// again before encryption, so validation and lookup see the same code.
					var results = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace(Global.Charsets.UppercaseAndNumeric, "").ToUpper(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
					if (results.Count > 0)
					{
						MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br />", results.Select(r => r.ToString()).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
					}
					else
					{
						var code = VoucherCodeTextBox.Text.Replace(Global.Charsets.UppercaseAndNumeric, "").ToUpper();
						// Vouchers are looked up by their encrypted code, so encryption must use
						// the same configured key as when the voucher was stored.
						var encryptedVoucherCode = StringCrypt.Encrypt(code, Configuration.DecryptedSecurityEncryptionKey);
						var voucherController = new VoucherController();
						var voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
						// CalculateVoucherPromotion runs before the amount is chosen. A non-null
						// PromotionAmount, checked below, takes precedence over Amount.
						voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);
						// A voucher cannot be applied twice: an existing payment with the same
						// encrypted code skips the add. Appending "" turns a null VoucherCode into
						// an empty string for the comparison.
						if (!salesPayments.Exists(p => p.VoucherCode + "" == encryptedVoucherCode))
						{
							var amountToAdd = (decimal)0;
							// Amount-limited vouchers can cover only the subtotal minus existing
							// payments; others cover the total. Example: subtotal 40, total 48,
							// paid 10 gives 30 when limited and 38 otherwise.
							if (voucher.VoucherDefinition.PaymentLimitType == VoucherDefinition.PaymentLimitTypes.AmountLimited)
								amountToAdd = salesOrder.SubTotalAmount - salesPayments.Sum(s => s.Amount);
							else amountToAdd = salesOrder.TotalAmount - salesPayments.Sum(s => s.Amount);
							if (amountToAdd > 0)
							{
								var salesPayment = new SalesPayment();
								salesPayment.SalesPaymentGUID = Guid.NewGuid();
								salesPayment.PaymentDate = DateTime.UtcNow;
								salesPayment.CreateDate = DateTime.UtcNow;
								salesPayment.UpdateDate = DateTime.UtcNow;
								salesPayment.Origin = SalesPayment.OriginType.User;
								// The payment is the promotion amount, or else the voucher amount,
								// capped at what remains. A voucher of 50 with 30 remaining adds
								// 30.
								if (voucher.PromotionAmount != null) salesPayment.Amount = voucher.PromotionAmount.Value > amountToAdd ? amountToAdd : voucher.PromotionAmount.Value;
								else salesPayment.Amount = voucher.Amount > amountToAdd ? amountToAdd : voucher.Amount;
								salesPayment.FirstName = salesOrder.BillingFirstName;
								salesPayment.LastName = salesOrder.BillingLastName;
								salesPayment.Company = salesOrder.BillingCompany;
								salesPayment.Street = salesOrder.BillingStreet;
								salesPayment.City = salesOrder.BillingCity;
								salesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
								salesPayment.PostalCode = salesOrder.BillingPostalCode;
								salesPayment.CountryCode = salesOrder.BillingCountryCode;
								salesPayment.Phone = salesOrder.BillingPhone;
								salesPayment.Email = salesOrder.BillingEmail;
								salesPayment.PaymentMethod = PaymentMethod.Voucher;
								salesPayment.PaymentGateway = null;
								salesPayment.UserHostAddress = Request.UserHostAddress;
								salesPayment.VoucherCode = encryptedVoucherCode;
								// Only the last four characters are kept as a readable hint, and
								// codes of four or fewer are kept whole. ABCD1234 gives 1234.
								salesPayment.VoucherHint = code.Length > 4 ? code.Substring(code.Length - 4) : code;
								salesPayments.Add(salesPayment);
								VoucherCodeTextBox.Text = "";
								BindVoucher();
								CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
								BindSalesPayments();
								BindPaymentMethods();
								UpdatePaymentForms();
								BindSalesPayments();
								BindOrderSummary();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(this, ex, false);
			}
		}
		#endregion
	}
}
