/*
 * Runs the payment part of a checkout page. It offers only the payment methods that are switched
 * on and available, and, for a layaway order, records the chosen method as a zero-amount payment
 * in the session. It copies the form into the sales order and saves it, lists shipping methods
 * with estimated rates, and lists applied vouchers. The methods share the salesOrder object and
 * the salesPayments list, and the handlers call them in a set order. BindShippingMethods saves the
 * form first so that estimates see current addresses, and removing a voucher re-binds the
 * vouchers, then the payment methods, then the payment entry.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Services.Localization;
using Fenrotor.Gateway;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using Fenrotor.Data.Dnn;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
    public partial class Display : StorefrontPortalModuleBase
	{
		#region Private Methods

        private void BindPaymentMethods()
		{
			// The voucher option is a panel rather than a radio item, so it is shown or hidden
			// instead of being removed or disabled.
			VoucherPanel.Visible = (Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId));

			// The same step repeats for each method in turn. Items missing from the radio list are
			// skipped. A method switched off in configuration is removed outright, so it cannot be
			// chosen. A method that is switched on stays listed but is enabled only when the
			// controller reports it available for this order, its payments, the user and the
			// client address.
			var noneListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());
			if(noneListItem != null)
			{
				if(!Configuration.PaymentMethodsNoneActive) PaymentMethodRadioButtonList.Items.Remove(noneListItem);
				else noneListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var authorizeNetSIMListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString());
			if(authorizeNetSIMListItem != null)
			{
				if(!Configuration.PaymentMethodsAuthorizeNetSIMActive) PaymentMethodRadioButtonList.Items.Remove(authorizeNetSIMListItem);
				else authorizeNetSIMListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSIM, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var cashListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());
			if(cashListItem != null)
			{
				if(!Configuration.PaymentMethodsCashActive) PaymentMethodRadioButtonList.Items.Remove(cashListItem);
				else cashListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var checkListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());
			if(checkListItem != null)
			{
				if(!Configuration.PaymentMethodsCheckActive) PaymentMethodRadioButtonList.Items.Remove(checkListItem);
				else checkListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var creditCardListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());
			if(creditCardListItem != null)
			{
				if(!Configuration.PaymentMethodsCreditCardActive) PaymentMethodRadioButtonList.Items.Remove(creditCardListItem);
				else creditCardListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var masterCardIGSHostedListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MasterCardIGSHosted).ToString());
			if(masterCardIGSHostedListItem != null)
			{
				if(!Configuration.PaymentMethodsMasterCardIGSHostedActive) PaymentMethodRadioButtonList.Items.Remove(masterCardIGSHostedListItem);
				else masterCardIGSHostedListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIGSHosted, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var mollieListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());
			if(mollieListItem != null)
			{
				if(!Configuration.PaymentMethodsMollieActive) PaymentMethodRadioButtonList.Items.Remove(mollieListItem);
				else mollieListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var moneyOrderListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());
			if(moneyOrderListItem != null)
			{
				if(!Configuration.PaymentMethodsMoneyOrderActive) PaymentMethodRadioButtonList.Items.Remove(moneyOrderListItem);
				else moneyOrderListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			// This variable is named poListItem but holds the PayFast item; the logic is the same
			// as for the other methods.
			var poListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());
			if(poListItem != null)
			{
				if(!Configuration.PaymentMethodsPayFastActive) PaymentMethodRadioButtonList.Items.Remove(poListItem);
				else poListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var payPalListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());
			if(payPalListItem != null)
			{
				if(!Configuration.PaymentMethodsPayPalActive) PaymentMethodRadioButtonList.Items.Remove(payPalListItem);
				else payPalListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var suomenVerkkomaksutListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());
			if(suomenVerkkomaksutListItem != null)
			{
				if(!Configuration.PaymentMethodsSuomenVerkkomaksutActive) PaymentMethodRadioButtonList.Items.Remove(suomenVerkkomaksutListItem);
				else suomenVerkkomaksutListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var towahListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());
			if(towahListItem != null)
			{
				if(!Configuration.PaymentMethodsTowahActive) PaymentMethodRadioButtonList.Items.Remove(towahListItem);
				else towahListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			var wireTransferListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());
			if(wireTransferListItem != null)
			{
				if(!Configuration.PaymentMethodsWireTransferActive) PaymentMethodRadioButtonList.Items.Remove(wireTransferListItem);
				else wireTransferListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			}

			// Both detail panels start hidden, so they stay hidden when no method can be chosen.
			CreditCardPanel.Visible = false;
			MolliePanel.Visible = false;

			if(PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(x => x.Enabled).Any())
			{
				// If nothing is selected, or the selected item has just been disabled, the first
				// enabled item is selected. For example, with None disabled and Cash and Check
				// enabled, Cash is selected. Every item value must parse as an integer for the
				// int.Parse calls below.
				if((PaymentMethodRadioButtonList.SelectedIndex == -1) || !PaymentMethodRadioButtonList.SelectedItem.Enabled) PaymentMethodRadioButtonList.SelectedValue = PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(x => x.Enabled).First().Value;

				CreditCardPanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.CreditCard);
				MolliePanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.Mollie);

				// A blank expiry year defaults to the current UTC year, and an existing entry is
				// left as typed.
				if(string.IsNullOrEmpty(ExpirationYearTextBox.Text)) ExpirationYearTextBox.Text = DateTime.UtcNow.Year.ToString();
			}
			else
			{
				// With no usable payment method, ordering is blocked only for layaway orders,
				// because only layaway needs a payment method here.
				if(SalesOrderMethodsRadioButtonList.SelectedValue == ((int)SalesOrderMethodType.Layaway).ToString())
				{
					SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_PaymentMethodsUndefined, Global.FilePaths.LocalSharedResourceFile);
					PlaceOrderDnnRadButton.Enabled = false;
				}
			}
		}

		/// <summary>
		/// For a layaway order, builds one payment record from the selected method and the billing
		/// fields of salesOrder. It replaces any earlier non-voucher payment and stores the list in
		/// the session. For any other order method, it empties the whole payment list, vouchers
		/// included, and stores that. It relies on BindPaymentMethods having already set a valid
		/// selection.
		/// </summary>
		private void ProcessPaymentMethod()
		{
			//Remove previous payment.
			if(SalesOrderMethodsRadioButtonList.SelectedValue == ((int)SalesOrderMethodType.Layaway).ToString())
			{
				// When no method is enabled, no payment is built and the session is left
				// unchanged.
				if(PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(x => x.Enabled).Any())
				{
					var salesPayment = new SalesPayment();
					salesPayment.SalesPaymentGUID = Guid.NewGuid();
					salesPayment.PaymentDate = DateTime.UtcNow;
					salesPayment.CreateDate = DateTime.UtcNow;
					salesPayment.UpdateDate = DateTime.UtcNow;
					salesPayment.Origin = 1;
					// The amount stays zero here; this record only captures the chosen method and
					// its details.
					salesPayment.Amount = 0;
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
					salesPayment.UserHostAddress = Request.UserHostAddress;
					salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
					// The stored integer is turned back into the enum so the gateway that handles
					// this method can be looked up for the portal.
					salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

					if(salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
					{
						// Spaces are removed before validation, so "4111 1111 1111 1111" becomes a
						// 16-digit string. An invalid number throws before any card data is placed
						// on the payment or in the session.
						var number = CreditCardNumberTextBox.Text.Replace(" ", "");
						if(!Processor.ValidateCreditCardNumber(number)) throw new ArgumentException("The credit card number is invalid.");

						salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(number, Configuration.DecryptedSecurityEncryptionKey);
						// The hint keeps only the last four digits, so the example above gives
						// "1111". A number of four or fewer digits gives an empty hint.
						salesPayment.CreditCardHint = number.Length > 4 ? number.Remove(0, number.Length - 4) : "";
						// The CVV and expiry fields are encrypted with the same key as the number.
						salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
						salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
						salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
					}
					else if(salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie) salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;

					// Only the first earlier payment that uses one of the listed non-voucher
					// methods is removed. Voucher payments are not in the list, so they stay
					// alongside the new entry.
					var salesPaymentDelete = salesPayments.Where(x => x.PaymentMethod == (int)PaymentMethodType.None || x.PaymentMethod == (int)PaymentMethodType.AuthorizeNetSIM || x.PaymentMethod == (int)PaymentMethodType.Cash || x.PaymentMethod == (int)PaymentMethodType.Check || x.PaymentMethod == (int)PaymentMethodType.CreditCard || x.PaymentMethod == (int)PaymentMethodType.MasterCardIGSHosted || x.PaymentMethod == (int)PaymentMethodType.Mollie || x.PaymentMethod == (int)PaymentMethodType.MoneyOrder || x.PaymentMethod == (int)PaymentMethodType.PayFast || x.PaymentMethod == (int)PaymentMethodType.PayPal || x.PaymentMethod == (int)PaymentMethodType.SuomenVerkkomaksut || x.PaymentMethod == (int)PaymentMethodType.Towah || x.PaymentMethod == (int)PaymentMethodType.WireTransfer).FirstOrDefault();
					if(salesPaymentDelete != null) salesPayments.Remove(salesPaymentDelete);
					salesPayments.Add(salesPayment);

					// Writing the list back to the session keeps the payments until later
					// requests.
					CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
				}
			}
			else
			{
				salesPayments.Clear();
				CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
			}
		}

		/// <summary>
		/// Copies the billing and shipping form fields into salesOrder, resets its amounts and
		/// saves it. Status is set to Incomplete and every handling, shipping and tax amount and
		/// discount is zeroed, so totals are worked out again by later steps.
		/// </summary>
		private void LoadOrder()
		{
			// The user ID is set only when a user is present, so an anonymous order keeps its
			// current value.
			if(user != null) salesOrder.UserID = user.UserID;
			salesOrder.PortalID = PortalId;
			salesOrder.Status = SalesOrderStatusType.Incomplete;
			salesOrder.AdminNotes = "";
			salesOrder.UserHostAddress = Request.UserHostAddress;
			salesOrder.BillingFirstName = BillingFirstNameTextBox.Text;
			salesOrder.BillingLastName = BillingLastNameTextBox.Text;
			salesOrder.BillingCompany = BillingCompanyTextBox.Text;
			salesOrder.BillingStreet = BillingStreetTextBox.Text;
			salesOrder.BillingCity = BillingCityTextBox.Text;
			// An empty subdivision choice is stored as null, not as an empty string.
			salesOrder.BillingSubdivisionCode = BillingSubdivisionDropDownList.SelectedValue == "" ? null : BillingSubdivisionDropDownList.SelectedValue;
			// Postal codes and the tax number are trimmed and upper-cased, so " k1a 0b1 " becomes
			// "K1A 0B1".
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
			// The order culture comes from the current thread. Its cached currency supplies the
			// exchange rate, or 1.00 when the portal has no currency for that culture.
			salesOrder.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
			var currency = new CurrencyController().GetCachedCurrency(salesOrder.CultureCode, PortalId);
			salesOrder.ExchangeRate = currency != null ? currency.ExchangeRate : 1.00m;
			salesOrder.PreferredUserPaymentID = null;
			salesOrder.HandlingAmount = 0;
			salesOrder.ShippingAmount = 0;
			salesOrder.TaxAmount1 = 0;
			salesOrder.TaxAmount2 = 0;
			salesOrder.TaxAmount3 = 0;
			salesOrder.TaxAmount4 = 0;
			salesOrder.TaxAmount5 = 0;
			salesOrder.ShippingDiscountAmount = 0;
			salesOrder.HandlingDiscountAmount = 0;
			salesOrder.TaxDiscountAmount = 0;

			salesOrderController.Update(salesOrder);
		}

		/// <summary>
		/// Saves the form through LoadOrder first, so availability and rates are worked out from
		/// the addresses just entered.
		/// </summary>
		private void BindShippingMethods()
		{
			LoadOrder();

			// The list is cleared before the early return, so an order that needs no shipping
			// shows no stale methods.
			ShippingMethodDropDownList.Items.Clear();
			if(!salesOrder.RequireShipping) return;

			var shippingMethodController = new ShippingMethodController();
			var taxClassController = new TaxClassController();

			var shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
			// Rates are estimated against an empty payment list, so the payments already chosen
			// play no part in the estimate.
			shippingMethodController.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), UserInfo, Request.UserHostAddress, PortalId);
			foreach(var shippingMethod in shippingMethods)
			{
				// Methods without an estimated rate are left out of the list.
				if(shippingMethod.EstimatedRate != null)
				{
					// In ISIP display mode, tax is estimated for each method, and the label shows
					// both the rate and the rate with tax. Other modes show the rate alone. The
					// item value is the shipping method ID.
					if(Configuration.GeneralPriceDisplayMode == (int)ProductStorePriceDisplayMode.ISIP) taxClassController.EstimateShippingTax(shippingMethod, salesOrder, PortalId, UserInfo);
					ShippingMethodDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(shippingMethod.Name) + " - " + (Configuration.GeneralPriceDisplayMode == (int)ProductStorePriceDisplayMode.ISIP ? CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate.Value, shippingMethod.EstimatedRateWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate.Value)), shippingMethod.ShippingMethodID.ToString()));
				}
			}
		}

		/// <summary>
		/// Fills VoucherDataList with one row for each voucher payment in salesPayments.
		/// </summary>
		private void BindVouchers()
		{
			var voucherController = new VoucherController();

			//Bind Voucher DataList.
			var dataTable = new DataTable();
			dataTable.Columns.Add("Code");
			dataTable.Columns.Add("Amount");
			dataTable.Columns.Add("VoucherCode");

			foreach(var salesPayment in salesPayments.Where(sp => sp.PaymentMethod == (int)PaymentMethodType.Voucher))
			{
				var dataRow = dataTable.NewRow();
				// Code holds the decrypted code for display. VoucherCode keeps the encrypted form,
				// which RemoveVoucherImageButton_Click compares against the button's
				// CommandArgument.
				dataRow["Code"] = StringCrypt.Decrypt(salesPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);
				dataRow["VoucherCode"] = salesPayment.VoucherCode;

				var voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);
				// A promotion amount takes priority over the voucher's own amount when it is set.
				dataRow["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, voucher.PromotionAmount != null ? voucher.PromotionAmount.Value : voucher.Amount);

				dataTable.Rows.Add(dataRow);
			}

			VoucherDataList.DataSource = dataTable;
			VoucherDataList.DataBind();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// The coupon named by the button's CommandArgument is removed from the order, and the
		/// coupon list is re-bound before the order is saved.
		/// </summary>
		protected void RemoveCouponImageButton_Click(object sender, EventArgs e)
		{
			salesOrder.DeleteCouponCode(((ImageButton)sender).CommandArgument);
			BindCoupons();

			salesOrderController.Update(salesOrder);
		}

		protected void RemoveVoucherImageButton_Click(object sender, EventArgs e)
		{
			var imageButton = (ImageButton)sender;
			// The match uses the encrypted code, and a button with no matching voucher payment
			// does nothing.
			var salesPayment = salesPayments.Where(sp => sp.PaymentMethod == (int)PaymentMethodType.Voucher && sp.VoucherCode == imageButton.CommandArgument).FirstOrDefault();

			if(salesPayment != null)
			{
				salesPayments.Remove(salesPayment);

				// The voucher list and session are updated, and the summary is bound, before
				// payment methods are re-bound, since method availability is checked against the
				// remaining payments.
				BindVouchers();
				CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
				BindSummary();

				BindPaymentMethods();
				// ProcessPaymentMethod then rebuilds the method payment from the new selection,
				// and the summary is bound again so it reflects that payment before the order is
				// refreshed.
				ProcessPaymentMethod();
				BindSummary();

				RefreshOrder();
			}
		}

		#endregion
	}
}
