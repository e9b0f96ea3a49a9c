/*
 * Code-behind for a checkout page that copies form input into the shared salesOrder, keeps the
 * salesPayments list in the cart session, and fills the shipping, rewards-point and voucher
 * displays. LoadDataContext copies the form into salesOrder. SetShippingMethod,
 * LoadShippingMethods and EvaluateOrder run after it so that they work on current values.
 * LoadCreditCardPayment keeps one on-file payment in salesPayments and writes the list back
 * through CartController. The delete handlers remove one entry and then rerun the loading and
 * calculation steps. Changes reach the database only where salesOrderController.Update or
 * UserAddressController.Insert is called.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using DotNetNuke.Entities.Users;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Builds a single on-file payment from the selected payment method and the order's billing
		/// fields, then swaps it into salesPayments in place of any earlier credit card, PayPal or
		/// EFT entry. Voucher and rewards-point entries stay. For any sales order method other than
		/// Order, the whole list is emptied instead.
		/// </summary>
		private void LoadCreditCardPayment()
		{
			if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)SalesOrderMethodType.Order).ToString())
			{
				// With no payment method selected, the list and the session are left as they were.
				if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(ListItem => ListItem.Selected).Any())
				{
					SalesPayment onFileSalesPayment = new SalesPayment();

					onFileSalesPayment.SalesPaymentGUID = Guid.NewGuid();
					onFileSalesPayment.PaymentDate = DateTime.UtcNow;
					onFileSalesPayment.CreateDate = DateTime.UtcNow;
					onFileSalesPayment.UpdateDate = DateTime.UtcNow;
					onFileSalesPayment.Origin = (int)PaymentOrigin.Order;
					onFileSalesPayment.Amount = 0;
					// Billing values are read from salesOrder, not from the text boxes, so they
					// match the form only after LoadDataContext has run.
					onFileSalesPayment.FirstName = salesOrder.BillingFirstName;
					onFileSalesPayment.LastName = salesOrder.BillingLastName;
					onFileSalesPayment.Company = salesOrder.BillingCompany;
					onFileSalesPayment.Street = salesOrder.BillingStreet;
					onFileSalesPayment.City = salesOrder.BillingCity;
					onFileSalesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
					onFileSalesPayment.PostalCode = salesOrder.BillingPostalCode;
					onFileSalesPayment.CountryCode = salesOrder.BillingCountryCode;
					onFileSalesPayment.Phone = salesOrder.BillingPhone;
					onFileSalesPayment.Email = salesOrder.BillingEmail;
					onFileSalesPayment.UserHostAddress = Request.UserHostAddress;
					onFileSalesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
					// The gateway is looked up from the chosen method and the portal, so the same
					// method can map to different gateways per portal.
					onFileSalesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), onFileSalesPayment.PaymentMethod), PortalId);

					if (onFileSalesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
					{
						// Spaces are stripped before validation and storage, so "1234 5678"
						// becomes "12345678".
						string cleansedCcNumber = CreditCardNumberTextBox.Text.Replace(" ", "");

						if (!Processor.ValidateCreditCardNumber(cleansedCcNumber))
						{
							// Nothing has been added to salesPayments or the session yet, so a
							// rejected number leaves both unchanged.
							throw new ArgumentException("The credit card number is invalid.");
						}

						onFileSalesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(cleansedCcNumber, Configuration.DecryptedSecurityEncryptionKey);
						// Keeps only the last four digits. A 16-digit number has its first 12
						// removed, while a number of four digits or fewer gets an empty hint.
						onFileSalesPayment.CreditCardHint = cleansedCcNumber.Length > 4 ? cleansedCcNumber.Remove(0, cleansedCcNumber.Length - 4) : "";
						onFileSalesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
						onFileSalesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
						onFileSalesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
					}
					else if (onFileSalesPayment.PaymentMethod == (int)PaymentMethodType.PayPal)
					{
						if (PaymentProfileRadioButtonList.SelectedValue != "")
						{
							// The selected value holds two fields joined by '|'. The first becomes
							// the profile number and the second the payment number, both stored
							// encrypted, while the visible item text serves as the hint.
							string[] profileInfo = PaymentProfileRadioButtonList.SelectedValue.Split('|');

							onFileSalesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileInfo[0], Configuration.DecryptedSecurityEncryptionKey);
							onFileSalesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(profileInfo[1], Configuration.DecryptedSecurityEncryptionKey);
							onFileSalesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
						}
					}
					else if (onFileSalesPayment.PaymentMethod == (int)PaymentMethodType.EFT)
					{
						onFileSalesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
					}

					// Only the first matching entry is removed, so repeated calls keep at most one
					// on-file entry beside the voucher and rewards-point entries.
					SalesPayment salesPayment = salesPayments.Where(x => x.PaymentMethod == (int)PaymentMethodType.CreditCard || x.PaymentMethod == (int)PaymentMethodType.PayPal || x.PaymentMethod == (int)PaymentMethodType.EFT).FirstOrDefault();

					if (salesPayment != null)
					{
						salesPayments.Remove(salesPayment);
					}

					salesPayments.Add(onFileSalesPayment);

					CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
				}
			}
			else
			{
				// Clearing drops every payment, vouchers and rewards points included, and the
				// emptied list is stored so later steps see no payments.
				salesPayments.Clear();
				CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
			}
		}

		/// <summary>
		/// Copies the billing and shipping fields from the form into salesOrder without saving it.
		/// An empty subdivision selection becomes null, and postal codes and the tax number are
		/// trimmed and upper-cased, so " k1a 0b1 " is stored as "K1A 0B1".
		/// </summary>
		private void LoadDataContext()
		{
			salesOrder.UserHostAddress = Request.UserHostAddress;
			salesOrder.BillingFirstName = BillingFirstNameTextBox.Text;
			salesOrder.BillingLastName = BillingLastNameTextBox.Text;
			salesOrder.BillingCompany = BillingCompanyTextBox.Text;
			salesOrder.BillingStreet = BillingStreetTextBox.Text;
			salesOrder.BillingCity = BillingCityTextBox.Text;
			salesOrder.BillingSubdivisionCode = BillingSubdivisionDropDownList.SelectedValue == "" ? null : BillingSubdivisionDropDownList.SelectedValue;
			salesOrder.BillingPostalCode = BillingPostalCodeTextBox.Text.Trim().ToUpper();
			salesOrder.BillingCountryCode = BillingCountryDropDownList.SelectedValue;
			salesOrder.BillingPhone = BillingPhoneTextBox.Text;
			salesOrder.BillingEmail = BillingEmailTextBox.Text;
			salesOrder.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim().ToUpper();
			salesOrder.ShippingFirstName = ShippingFirstNameTextBox.Text;
			salesOrder.ShippingLastName = ShippingLastNameTextBox.Text;
			salesOrder.ShippingCompany = ShippingCompanyTextBox.Text;
			salesOrder.ShippingStreet = ShippingStreetTextBox.Text;
			salesOrder.ShippingCity = ShippingCityTextBox.Text;
			salesOrder.ShippingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == "" ? null : ShippingSubdivisionDropDownList.SelectedValue;
			salesOrder.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
			salesOrder.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
			salesOrder.ShippingPhone = ShippingPhoneTextBox.Text;
			salesOrder.ShippingEmail = ShippingEmailTextBox.Text;
			// EvaluateOrder looks up the currency by this culture code, so the code must be set
			// before that lookup.
			salesOrder.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
		}

		/// <summary>
		/// Sets the order's shipping method from the drop-down only when shipping is required and a
		/// value is selected. Otherwise both shipping method fields are set to null, so an order
		/// without shipping carries no stale method.
		/// </summary>
		private void SetShippingMethod()
		{
			if (salesOrder.RequireShipping && ShippingMethodDropDownList.SelectedValue != "")
			{
				ShippingMethod shippingMethod = new ShippingMethodController().GetShippingMethod(int.Parse(ShippingMethodDropDownList.SelectedValue));

				salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
				salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
			}
			else
			{
				salesOrder.ShippingMethodID = null;
				salesOrder.ShippingUniversalServiceName = null;
			}
		}

		/// <summary>
		/// Removes the coupon named by the button's CommandArgument, then recalculates and reloads
		/// the shipping choices, which can depend on the new totals. LoadShippingMethods already
		/// saves the order, and the order is saved once more at the end.
		/// </summary>
		protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
		{
			LinkButton deleteCouponLinkButton = (LinkButton)sender;

			salesOrder.DeleteCouponCode(deleteCouponLinkButton.CommandArgument);

			LoadCoupons();
			Calculate();
			SetShippingMethod();
			LoadShippingMethods();

			salesOrderController.Update(salesOrder);
		}

		/// <summary>
		/// Removes the first rewards-point payment. If there is none, nothing is recalculated.
		/// Calculate runs both before and after LoadCreditCardPayment, which may rebuild or clear
		/// the on-file payment in between.
		/// </summary>
		protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e)
		{
			LinkButton deleteRewardsPointLinkButton = (LinkButton)sender;

			SalesPayment salesPayment = salesPayments.Where(x => x.PaymentMethod == (int)PaymentMethodType.RewardsPoint).FirstOrDefault();

			if (salesPayment != null)
			{
				salesPayments.Remove(salesPayment);

				LoadRewardsPointList();

				CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

				Calculate();
				LoadSalesOrderMethods();
				LoadCreditCardPayment();
				Calculate();
				LoadPaymentMethods();
			}
		}

		protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
		{
			// Finds the voucher payment whose decrypted code matches the button's CommandArgument,
			// ignoring case under the current culture, so "abc1" matches a stored "ABC1".
			LinkButton deleteVoucherLinkButton = (LinkButton)sender;

			SalesPayment salesPayment = salesPayments.Where(x => string.Equals(Security.Cryptography.StringCrypt.Decrypt(x.VoucherCode, Configuration.DecryptedSecurityEncryptionKey), deleteVoucherLinkButton.CommandArgument, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

			if (salesPayment != null)
			{
				salesPayments.Remove(salesPayment);

				LoadVouchers();

				CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

				Calculate();
				LoadSalesOrderMethods();
				LoadCreditCardPayment();
				Calculate();
				LoadPaymentMethods();
			}
		}

		/// <summary>
		/// Inserts the address for the current user unless an identical one already exists.
		/// Addresses are compared field by field, ignoring case, with null treated as an empty
		/// string. The id parameter is not read.
		/// </summary>
		private void SaveUserAddress(int id, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
		{
			UserAddressController userAddressController = new UserAddressController();

			List<UserAddress> userAddresses = userAddressController.GetUserAddressesByUser(user.UserID).ToList();

			// Check if this user address is new
			bool userAddressExists = false;

			foreach (UserAddress userAddress in userAddresses)
			{
				if (string.Equals((userAddress.City ?? ""), (city ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.Company ?? ""), (company ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals(userAddress.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.Email ?? ""), (email ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.FirstName ?? ""), (firstName ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.LastName ?? ""), (lastName ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.Phone ?? ""), (phone ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.PostalCode ?? ""), (postalCode ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.Street ?? ""), (street ?? ""), StringComparison.OrdinalIgnoreCase) &&
					  string.Equals((userAddress.SubdivisionCode ?? ""), (subdivisionCode ?? ""), StringComparison.OrdinalIgnoreCase))
				{
					userAddressExists = true;
					break;
				}
			}

			// Insert new user address into the database
			if (!userAddressExists)
			{
				UserAddress userAddress = new UserAddress();

				userAddress.CreateDate = DateTime.UtcNow;
				userAddress.UserID = user.UserID;
				userAddress.PortalID = PortalId;
				// When the user has no saved addresses, the new one becomes both primary billing
				// and primary shipping. Later addresses get neither flag.
				userAddress.PrimaryBilling = userAddresses.Count == 0 ? true : false;
				userAddress.PrimaryShipping = userAddresses.Count == 0 ? true : false;
				userAddress.FirstName = firstName;
				userAddress.LastName = lastName;
				userAddress.Company = company;
				userAddress.Street = street;
				userAddress.City = city;
				userAddress.CountryCode = countryCode;
				userAddress.SubdivisionCode = subdivisionCode == "" ? null : subdivisionCode;
				userAddress.PostalCode = postalCode.Trim().ToUpper();
				userAddress.Phone = phone;
				userAddress.Email = email;
				userAddress.UpdateDate = DateTime.UtcNow;

				userAddressController.Insert(userAddress);
			}
		}

		/// <summary>
		/// Prepares salesOrder for submission. It sets the owner, portal and status, copies the
		/// form, chooses the shipping and handling methods, gathers dynamic form answers, sets the
		/// exchange rate and zeroes the derived amounts. It does not save the order.
		/// </summary>
		private void EvaluateOrder()
		{
			// Anonymous checkouts keep whatever UserID salesOrder already has, since only a
			// signed-in user with a positive ID is assigned.
			if (user != null && user.UserID > 0)
			{
				this.salesOrder.UserID = user.UserID;
			}

			this.salesOrder.PortalID = this.PortalId;
			this.salesOrder.Status = (int)SalesOrderStatus.SubmittedOrder;

			// The form must be copied first, because SetShippingMethod reads RequireShipping and
			// the culture code set here drives the currency lookup below.
			LoadDataContext();
			SetShippingMethod();

			Fenrotor.Business.Fenrotor.SolmeTec.HandlingMethod activeHandlingMethod = new HandlingMethodController().GetActiveHandlingMethod(this.PortalId, salesOrder.SellerID);
			// With no active handling method for this portal and seller, the ID is left null.
			this.salesOrder.HandlingMethodID = activeHandlingMethod == null ? new int?() : new int?(activeHandlingMethod.HandlingMethodID);
			XElement elements = new XElement("Elements");
			// The form definition file is per portal. For portal 0 it is
			// DynamicForms/DynamicForms_0.xml under the module folder.
			string localFilePath = string.Concat(new string[]
			{
				base.Request.MapPath(Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.ModuleFolder),
				"DynamicForms/DynamicForms_",
				this.PortalId.ToString(),
				".xml"
			});
			// Answers from both the list view and the placeholder are appended into the same
			// Elements root.
			DynamicForm.CollectDynamicFormResult(DynamicFormListView, elements, true, localFilePath);
			DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, elements, true, localFilePath);
			this.salesOrder.DynamicFormResult = elements;
			Currency cachedCurrency = new CurrencyController().GetCachedCurrency(this.salesOrder.CultureCode, this.PortalId);
			// Falls back to an exchange rate of 1.00 when no cached currency exists for the
			// order's culture.
			this.salesOrder.ExchangeRate = (cachedCurrency == null) ? 1.00m : cachedCurrency.ExchangeRate;
			this.salesOrder.PreferredUserPaymentID = null;
			this.salesOrder.HandlingAmount = 0m;
			this.salesOrder.ShippingAmount = 0m;
			this.salesOrder.TaxAmount1 = 0m;
			this.salesOrder.TaxAmount2 = 0m;
			this.salesOrder.TaxAmount3 = 0m;
			this.salesOrder.TaxAmount4 = 0m;
			this.salesOrder.TaxAmount5 = 0m;
			this.salesOrder.ShippingDiscountAmount = 0m;
			this.salesOrder.HandlingDiscountAmount = 0m;
			this.salesOrder.TaxDiscountAmount = 0m;
		}

		/// <summary>
		/// Rebuilds the shipping drop-down from the current form, then reselects the order's method
		/// and saves the order.
		/// </summary>
		private void LoadShippingMethods()
		{
			LoadDataContext();

			ShippingMethodDropDownList.Items.Clear();

			if (salesOrder.RequireShipping)
			{
				ShippingMethodController shippingMethodsController = new ShippingMethodController();
				TaxClassController taxClassController = new TaxClassController();

				List<ShippingMethod> shippingMethods = shippingMethodsController.GetActiveShippingMethodsByAvailability(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

				// Rates are estimated with an empty payment list, so payments already in
				// salesPayments are not passed to the estimate.
				shippingMethodsController.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), UserInfo, Request.UserHostAddress, PortalId);

				foreach (ShippingMethod shippingMethod in shippingMethods)
				{
					// Methods without an estimated rate are left out of the drop-down.
					if (shippingMethod.EstimatedRate != null)
					{
						// In gross price mode, tax is estimated so each entry can show the rate
						// both with and without tax.
						if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.Gross)
						{
							taxClassController.EstimateShippingTax(shippingMethod, salesOrder, PortalId, UserInfo);
						}

						ShippingMethodDropDownList.Items.Add(new ListItem(Fenrotor.Data.Dnn.ContentLocale.GetValue(shippingMethod.Name) + " (" + (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.Gross ? CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate, shippingMethod.EstimatedRateWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate)), shippingMethod.ShippingMethodID.ToString()));
					}
				}

				if (salesOrder.ShippingMethodID != null)
				{
					// The stored method is reselected only if it is still offered. Otherwise the
					// drop-down's default selection is what SetShippingMethod picks up, and an
					// empty list yields a null method.
					if (ShippingMethodDropDownList.Items.FindByValue(salesOrder.ShippingMethodID.Value.ToString()) != null)
					{
						ShippingMethodDropDownList.SelectedValue = salesOrder.ShippingMethodID.Value.ToString();
					}
				}
			}

			SetShippingMethod();

			salesOrderController.Update(salesOrder);
		}

		/// <summary>
		/// Binds one row per rewards-point payment, showing the points equivalent to the payment
		/// amount and that amount as currency.
		/// </summary>
		private void LoadRewardsPointList()
		{
			DataTable dataTable = new DataTable();

			dataTable.Columns.Add("RewardsPointsAmount");
			dataTable.Columns.Add("PaymentFormatted");

			foreach (SalesPayment salesPayment in this.salesPayments.Where(x => x.PaymentMethod == (int)PaymentMethodType.RewardsPoint))
			{
				DataRow dataRow = dataTable.NewRow();

				dataRow["RewardsPointsAmount"] = rewardsPointController.GetEquivalentPointsForRedeem(salesPayment.Amount, PortalId);
				dataRow["PaymentFormatted"] = CurrencyController.Instance.FormatCurrency(PortalId, salesPayment.Amount);

				dataTable.Rows.Add(dataRow);
			}

			RewardsPointDataList.DataSource = dataTable;
			RewardsPointDataList.DataBind();
		}

		/// <summary>
		/// Binds one row per voucher payment, showing the decrypted code and the voucher's value.
		/// </summary>
		private void LoadVouchers()
		{
			VoucherController voucherController = new VoucherController();

			DataTable dataTable = new DataTable();

			dataTable.Columns.Add("VoucherCode");
			dataTable.Columns.Add("VoucherAmount");

			foreach (SalesPayment salesPayment in this.salesPayments.Where(x => x.PaymentMethod == (int)PaymentMethodType.Voucher))
			{
				DataRow dataRow = dataTable.NewRow();

				dataRow["VoucherCode"] = Security.Cryptography.StringCrypt.Decrypt(salesPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

				Voucher voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);
				// The promotion is recalculated for the current user and host address on each
				// load, so the displayed amount follows current conditions.
				voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

				// Shows the promotion amount when one was calculated, otherwise the voucher's face
				// amount.
				dataRow["VoucherAmount"] = CurrencyController.Instance.FormatCurrency(PortalId, voucher.PromotionAmount != null ? voucher.PromotionAmount.Value : voucher.Amount);

				dataTable.Rows.Add(dataRow);
			}

			VoucherDataList.DataSource = dataTable;
			VoucherDataList.DataBind();
		}
	}
}
