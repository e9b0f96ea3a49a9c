/*
 * Drives the payment side of checkout for Display. It removes coupons and vouchers, builds the
 * payment method radio list, creates the non-voucher payment, writes the contact fields onto the
 * order and lists shipping methods and applied vouchers. Payments are held in the salesPayments
 * list and written to session through CartController after each change. Payment methods are
 * removed by configuration flags and enabled by SalesPaymentController availability.
 * BindShippingMethodDropDownList saves the contact data through UpdateSalesOrderContact first, so
 * shipping rates are estimated against the current addresses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using Fenrotor.Data.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Control Event Handlers

		/// <summary>
		/// The button's CommandArgument carries the coupon code. The order is recalculated before
		/// it is saved, so the stored totals reflect the removal.
		/// </summary>
		protected void RemoveCouponImageButton_Click(object sender, EventArgs e)
		{
			this.salesOrder.DeleteCouponCode(((ImageButton)sender).CommandArgument);
			this.CalculateSalesOrder();

			this.salesOrderController.Update(salesOrder);
		}

		protected void RemoveVoucherImageButton_Click(object sender, EventArgs e)
		{
			ImageButton btn = (ImageButton)sender;

			// CommandArgument holds a SalesPaymentID and is compared with its string form. When
			// nothing matches, the handler changes nothing.
			var salesPayment = salesPayments.Where(sp => sp.SalesPaymentID.ToString() == btn.CommandArgument).FirstOrDefault();
			if (salesPayment != null)
			{
				salesPayments.Remove(salesPayment);

				this.BindVoucherDataList();

				CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);
				this.CalculateSalesOrderTotals();

				// Payment methods are rebound after the totals change, because availability is
				// checked against the order and the remaining payments.
				this.BindPaymentPanel();
				this.CalculatePayment();
				this.CalculateSalesOrderTotals();
				this.EnableDisablePlaceOrderButton();
			}
		}

		#endregion

		/// <summary>
		/// For each known payment method, the radio item is removed when its configuration flag is
		/// off. Otherwise it is kept but enabled only if SalesPaymentController reports it
		/// available for this order, payments, user and host address. A removed item is no longer
		/// found on later calls, so those calls only re-check Enabled on the items that remain.
		/// </summary>
		private void BindPaymentPanel()
		{
			// The voucher entry panel shows only when vouchers are switched on in configuration
			// and currently available.
			VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);

			// The None method is handled like the others, but it is left out of the check below
			// for whether any real payment method remains.
			var defaultPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());
			if (defaultPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsNoneActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(defaultPaymentMethod);
				}
				else
				{
					defaultPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}
			#region Configured Payment Methods

			var cashPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());
			if (cashPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsCashActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(cashPaymentMethod);
				}
				else
				{
					cashPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var checkPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());
			if (checkPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsCheckActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(checkPaymentMethod);
				}
				else
				{
					checkPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var creditCardPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());
			if (creditCardPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsCreditCardActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(creditCardPaymentMethod);
				}
				else
				{
					creditCardPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var mollieMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());
			if (mollieMethod != null)
			{
				if (!Configuration.PaymentMethodsMollieActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(mollieMethod);
				}
				else
				{
					mollieMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}


			var moneyOrderPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());
			if (moneyOrderPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsMoneyOrderActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(moneyOrderPaymentMethod);
				}
				else
				{
					moneyOrderPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var payFastPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());
			if (payFastPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsPayFastActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(payFastPaymentMethod);
				}
				else
				{
					payFastPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var payPalPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());
			if (payPalPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsPayPalActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(payPalPaymentMethod);
				}
				else
				{
					payPalPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var suomenVerkkomaksutPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());
			if (suomenVerkkomaksutPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(suomenVerkkomaksutPaymentMethod);
				}
				else
				{
					suomenVerkkomaksutPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var towahPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());
			if (towahPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsTowahActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(towahPaymentMethod);
				}
				else
				{
					towahPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			var wireTransferPaymentMethod = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());
			if (wireTransferPaymentMethod != null)
			{
				if (!Configuration.PaymentMethodsWireTransferActive)
				{
					PaymentMethodRadioButtonList.Items.Remove(wireTransferPaymentMethod);
				}
				else
				{
					wireTransferPaymentMethod.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, salesOrder, salesPayments, UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Both detail panels start hidden and are shown below only for the method that ends up
			// selected.
			this.CreditCardPanel.Visible = false;
			this.MolliePanel.Visible = false;

			#endregion

			// When some method other than None remains, a missing or disabled selection moves to
			// the first non-None item in list order.
			if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Value != ((int)PaymentMethodType.None).ToString()).Any())
			{
				if (PaymentMethodRadioButtonList.SelectedIndex == -1 || !PaymentMethodRadioButtonList.SelectedItem.Enabled)
				{
					PaymentMethodRadioButtonList.SelectedValue = PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Value != ((int)PaymentMethodType.None).ToString()).First().Value;
				}

				//Credit Card
				this.CreditCardPanel.Visible = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.CreditCard;

				this.MolliePanel.Visible = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.Mollie;
										
				// The expiry year box is reset to the current UTC year every time the panel is
				// bound.
				ExpirationYearTextBox.Text = DateTime.UtcNow.Year.ToString();
			}
			else 
			{
				// With no real method left and an online sale, a localized message is shown and
				// the order button is disabled. Other sales methods are left as they are.
				if (SalesOrderMethodsRadioButtonList.SelectedValue == SalesMethod.Online.ToString())
				{
					SummaryLabel.Text = Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile);
					PlaceOrderDnnRadButton.Enabled = false;
				}
			}
		}

		/// <summary>
		/// For the W_in sales method, this replaces the one non-voucher payment with a new
		/// zero-amount in-store payment. That payment carries the billing details, the selected
		/// method and its gateway. For any other sales method, every payment is cleared, vouchers
		/// included. Either way the list is written back to session.
		/// </summary>
		private void CalculatePayment()
		{
			if (SalesOrderMethodsRadioButtonList.SelectedValue == SalesMethod.W_in.ToString())
			{
				// The payment is built only while the None method is still in the radio list.
				if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Any(li => li.Value == ((int)PaymentMethodType.None).ToString()))
				{
					SalesPayment salesPayment = new SalesPayment();
					salesPayment.SalesPaymentGUID = Guid.NewGuid();
					salesPayment.PaymentDate = DateTime.UtcNow;
					salesPayment.CreateDate = DateTime.UtcNow;
					salesPayment.UpdateDate = DateTime.UtcNow;
					salesPayment.Origin = (int)PaymentOrigin.InStore;
					salesPayment.Amount = 0M;

					//Billing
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
					salesPayment.UserHostAddress = this.Request.UserHostAddress;

					// The radio value is the numeric PaymentMethodType, which is also converted
					// back to the enum to pick the gateway.
					var selectedPaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);

					salesPayment.PaymentMethod = selectedPaymentMethod;

					salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), this.PortalId);

					// Card data is stored only in encrypted form, using the configured key. The
					// number is validated first, and an invalid number throws ArgumentException
					// before the payment list is touched.
					if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
					{
						var cardNumber = CreditCardNumberTextBox.Text.Replace("-", "");

						if (!Processor.ValidateCreditCardNumber(cardNumber))
						{
							throw new ArgumentException("Invalid Credit Card Number.");
						}

						salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(cardNumber, Configuration.DecryptedSecurityEncryptionKey);
						// The hint keeps the last four digits, so a 16-digit number ending in 1234
						// gives "1234". Numbers of four digits or fewer get an empty hint.
						salesPayment.CreditCardHint = cardNumber.Length > 4 ? cardNumber.Remove(0, cardNumber.Length - 4) : "";
						salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
						salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
						salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
					}
					else if (selectedPaymentMethod == (int)PaymentMethodType.Mollie)
					{
						// Mollie payments record the chosen institution from the drop-down instead
						// of card details.
						salesPayment.InstitutionNumber = this.InstitutionNumberDropDownList.SelectedValue;
					}

					// Only the first non-voucher payment is replaced, so voucher payments stay
					// alongside the new one.
					SalesPayment existingSalesPayment = salesPayments.Where(sp => sp.PaymentMethod != (int)PaymentMethodType.Voucher).FirstOrDefault();

					if (existingSalesPayment != null)
					{
						salesPayments.Remove(existingSalesPayment);
					}

					salesPayments.Add(salesPayment);

					CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);
				}
			}
			else
			{
				salesPayments.Clear();
				CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);
			}
		}

		/// <summary>
		/// Copies the form's billing and shipping fields, the culture and the exchange rate onto
		/// the order and keeps it in ShoppingCart status. It then zeroes the handling, shipping,
		/// tax and discount amounts and saves the order.
		/// </summary>
		private void UpdateSalesOrderContact()
		{
			// For an anonymous checkout, UserID is left as it was.
			if (user != null)
			{
				salesOrder.UserID = user.UserID;
			}

			salesOrder.PortalID = this.PortalId;
			salesOrder.Status = (int)SalesOrderStatus.ShoppingCart;
			salesOrder.AdminNotes = "";
			salesOrder.UserHostAddress = this.Request.UserHostAddress;

			//Billing Information
			salesOrder.BillingFirstName = BillingFirstNameTextBox.Text;
			salesOrder.BillingLastName = BillingLastNameTextBox.Text;
			salesOrder.BillingCompany = BillingCompanyTextBox.Text;
			salesOrder.BillingStreet = BillingStreetTextBox.Text;
			salesOrder.BillingCity = BillingCityTextBox.Text;
			// An empty subdivision selection, such as the Not Applicable entry, is stored as null
			// instead of an empty string.
			salesOrder.BillingSubdivisionCode = BillingSubdivisionDropDownList.SelectedValue == "" ? null : BillingSubdivisionDropDownList.SelectedValue;
			// Postal codes and the business tax number are trimmed and upper-cased, for example "
			// ab1 2cd " becomes "AB1 2CD".
			salesOrder.BillingPostalCode = BillingPostalCodeTextBox.Text.Trim().ToUpper();
			salesOrder.BillingCountryCode = BillingCountryDropDownList.SelectedValue;
			salesOrder.BillingPhone = BillingPhoneTextBox.Text;
			salesOrder.BillingEmail = BillingEmailTextBox.Text;
			salesOrder.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim().ToUpper();

			//Shipping Information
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

			//Culture & Exchange
			salesOrder.CultureCode = Thread.CurrentThread.CurrentCulture.Name;

			// The exchange rate comes from the cached currency for the current thread's culture
			// and falls back to 1.00 when none is found.
			Currency c = new CurrencyController().GetCachedCurrency(salesOrder.CultureCode, this.PortalId);

			salesOrder.ExchangeRate = c == null ? 1.00m : c.ExchangeRate;

			//Payment
			salesOrder.PreferredUserPaymentID = null;

			salesOrder.HandlingAmount = 0M;

			//Shipping
			salesOrder.ShippingAmount = 0M;

			//Tax
			salesOrder.TaxAmount1 = 0M;
			salesOrder.TaxAmount2 = 0M;
			salesOrder.TaxAmount3 = 0M;
			salesOrder.TaxAmount4 = 0M;
			salesOrder.TaxAmount5 = 0M;

			salesOrder.ShippingDiscountAmount = 0M;
			salesOrder.HandlingDiscountAmount = 0M;
			salesOrder.TaxDiscountAmount = 0;

			this.salesOrderController.Update(salesOrder);
		}

		/// <summary>
		/// Saves the contact fields first, then lists every available shipping method that received
		/// an estimated rate. An order that needs no shipping leaves the list empty.
		/// </summary>
		private void BindShippingMethodDropDownList()
		{
			UpdateSalesOrderContact();

			ShippingMethodDropDownList.Items.Clear();

			if (!salesOrder.RequireShipping)
			{
				return;
			}

			ShippingMethodController shippingMethodController = new ShippingMethodController();
			TaxClassController taxClassController = new TaxClassController();

			List<ShippingMethod> shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, this.UserInfo, this.Request.UserHostAddress, this.PortalId);

			// Rates are estimated with an empty payment list, so payments already applied do not
			// affect the estimate.
			shippingMethodController.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), this.UserInfo, this.Request.UserHostAddress, this.PortalId);

			foreach (ShippingMethod shippingMethod in shippingMethods)
			{
				// Methods without an estimated rate are left out of the list.
				if (shippingMethod.EstimatedRate != null)
				{
					// In with-tax display mode the shipping tax is estimated first, so
					// FormatCurrency can show both the rate and the rate with tax.
					if (Configuration.GeneralPriceDisplayMode == (int)ProductPriceDisplayMode.WithTax)
					{
						taxClassController.EstimateShippingTax(shippingMethod, salesOrder, this.PortalId, this.UserInfo);
					}

					// The item text is the localized name followed by the formatted rate in
					// parentheses, and the item value is the ShippingMethodID.
					ShippingMethodDropDownList.Items.Add(new ListItem(
						ContentLocale.GetValue(shippingMethod.Name) + " (" +
						(Configuration.GeneralPriceDisplayMode == (int)ProductPriceDisplayMode.WithTax ?
						CurrencyController.Instance.FormatCurrency(this.PortalId, shippingMethod.EstimatedRate, shippingMethod.EstimatedRateWithTax) :
						CurrencyController.Instance.FormatCurrency(this.PortalId, shippingMethod.EstimatedRate)) + ")",
						shippingMethod.ShippingMethodID.ToString()));
				}
			}
		}

		/// <summary>
		/// Lists the applied vouchers with their decrypted code and formatted amount, looking each
		/// voucher up again by its encrypted code. The amount shown is the promotion amount when
		/// set, otherwise the face amount.
		/// </summary>
		private void BindVoucherDataList()
		{
			VoucherController voucherController = new VoucherController();

			DataTable dataTable = new DataTable();

			dataTable.Columns.Add("Code");
			dataTable.Columns.Add("Amount");

			foreach (SalesPayment salesPayment in salesPayments.Where(sp => sp.PaymentMethod == (int)PaymentMethodType.Voucher))
			{
				var dr = dataTable.NewRow();

				dr["Code"] = StringCrypt.Decrypt(salesPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

				Voucher voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);

				dr["Amount"] = CurrencyController.Instance.FormatCurrency(this.PortalId, voucher.PromotionAmount ?? voucher.Amount);

				dataTable.Rows.Add(dr);
			}

			VoucherDataList.DataSource = dataTable;
			VoucherDataList.DataBind();
		}
	}
}
