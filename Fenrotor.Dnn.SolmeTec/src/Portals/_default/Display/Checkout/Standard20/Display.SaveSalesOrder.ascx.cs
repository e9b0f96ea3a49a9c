/*
 * Builds the payment choices for a checkout page and turns the posted checkout form into a sales
 * order and its payment records. LoadPayments filters the shared salesPayments list and the
 * payment radio list using configuration and SalesPaymentController availability, then settles on
 * one enabled selection and shows its detail panel. SavePaymentData reads that selection to build
 * one SalesPayment, replaces any same-method entry in salesPayments, and writes the list to the
 * session through CartController. SaveSalesOrder stamps portal, user and status, calls
 * LoadSalesOrder and SaveSalesOrderShippingMethod to copy form fields, then sets handling, dynamic
 * form XML, exchange rate and zeroed amounts. The payment copies whatever billing values
 * salesOrder holds when SavePaymentData runs, so they reflect the form only after LoadSalesOrder
 * has filled them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using Telerik.Web.UI;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Services.EventQueue;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;

namespace  Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
	/// <summary>
	/// The Checkout Display class displays the content.
	/// </summary>
	public partial class Display : StorefrontPortalModuleBase
	{
	//Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20.Display class is declared partial because it also contains manually maintained code

		#region Private Methods

		private void LoadPayments()
		{
			// Payment Type: Rewards Point
			this.RewardsPointPanel.Visible = this.Configuration.RewardsPointActive
				&& this.Configuration.PaymentMethodsRewardsPointActive
				&& SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.RewardsPoint, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);

			// The panel stays visible only when the user has an approved balance above zero that
			// reaches the redeem minimum and has not expired; for example, with a minimum of 100
			// and a balance of 80 the panel is hidden.
			if (this.RewardsPointPanel.Visible)
			{
				// Reads the balance record for the class's user field; a null record falls to the
				// else branch and hides the panel.
				RewardsPoint userRewardsPoint = this.rewardsPointController.GetRewardsPointByUser(user.UserID);

				if (userRewardsPoint != null
					&& userRewardsPoint.Status == (int)RewardsPointStatus.Approved
					&& userRewardsPoint.Points > 0
					&& userRewardsPoint.Points >= this.Configuration.RewardsPointRedeemMinPointQuantity)
				{
					// A null expiry is treated as never expiring, so the points count as usable;
					// otherwise the expiry must still lie after the current UTC time.
					DateTime? expiryDate = this.rewardsPointController.CalculateRewardsPointExpiry(userRewardsPoint);

					if (expiryDate == null || expiryDate > DateTime.UtcNow)
					{
						// The numeric box is limited to the minimum and the full balance; with a
						// minimum of 100 and 500 points the shopper can redeem from 100 to 500.
						this.AvailableRewardsPointsLabel.Text = userRewardsPoint.Points.ToString();
						this.RedeemRewardsPointDnnNumericTextBox.MinValue = this.Configuration.RewardsPointRedeemMinPointQuantity;
						this.RedeemRewardsPointDnnNumericTextBox.MaxValue = userRewardsPoint.Points;
					}
					else
					{
						// An expired balance hides the panel, which in turn drops any reward point
						// payment just below.
						this.RewardsPointPanel.Visible = false;
					}
				}
				else
				{
					// A missing, unapproved, empty or below-minimum balance hides the panel as
					// well.
					this.RewardsPointPanel.Visible = false;
				}
			}

			// Whenever the panel ends up hidden, any reward point payment already held in
			// salesPayments is removed, so a redemption that is no longer offered is not carried
			// into the order.
			if (!this.RewardsPointPanel.Visible) { this.salesPayments.RemoveAll(sp => sp.PaymentMethod == (int)PaymentMethodType.RewardsPoint); }

			// Payment Type: Voucher
			this.VoucherPanel.Visible = this.Configuration.PaymentMethodsVoucherActive
				&& SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);

			// Same rule for vouchers: a hidden voucher panel removes every voucher payment from
			// the list.
			if (!this.VoucherPanel.Visible) { this.salesPayments.RemoveAll(sp => sp.PaymentMethod == (int)PaymentMethodType.Voucher); }

			// Payment Type: None
			ListItem noneListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());
			// Each payment type below follows one pattern: an item absent from the markup is
			// skipped, an item whose configuration switch is off is removed from the list
			// entirely, and an item that stays is enabled only when the controller reports the
			// method available for this order, payments, user, address and portal.
			if (noneListItem != null)
			{
				if (!this.Configuration.PaymentMethodsNoneActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(noneListItem);
				}
				else
				{
					noneListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Authorize.Net CIM
			ListItem authorizeNetCimListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PaymentProfile).ToString());
			// When selected, this item also shows PaymentProfilePanel and binds the saved profiles
			// further down, and SavePaymentData reads PaymentProfileRadioButtonList for it.
			if (authorizeNetCimListItem != null)
			{
				if (!this.Configuration.PaymentMethodsAuthorizeNetCIMActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(authorizeNetCimListItem);
				}
				else
				{
					authorizeNetCimListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PaymentProfile, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Authorize.Net SIM
			ListItem authorizeNetSimListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSim).ToString());
			if (authorizeNetSimListItem != null)
			{
				if (!this.Configuration.PaymentMethodsAuthorizeNetSIMActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(authorizeNetSimListItem);
				}
				else
				{
					authorizeNetSimListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSim, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Cash
			ListItem cashListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());
			if (cashListItem != null)
			{
				if (!this.Configuration.PaymentMethodsCashActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(cashListItem);
				}
				else
				{
					cashListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Check
			ListItem checkListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());
			if (checkListItem != null)
			{
				if (!this.Configuration.PaymentMethodsCheckActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(checkListItem);
				}
				else
				{
					checkListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Credit Card
			ListItem creditCardListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());
			// When selected, this item shows CreditCardPanel, and SavePaymentData validates and
			// encrypts the card fields for it.
			if (creditCardListItem != null)
			{
				if (!this.Configuration.PaymentMethodsCreditCardActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(creditCardListItem);
				}
				else
				{
					creditCardListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: MasterCard IGS Hosted
			ListItem masterCardIgsHostedListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MasterCardIgsHosted).ToString());
			if (masterCardIgsHostedListItem != null)
			{
				if (!this.Configuration.PaymentMethodsMasterCardIGSHostedActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(masterCardIgsHostedListItem);
				}
				else
				{
					masterCardIgsHostedListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIgsHosted, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Mollie
			ListItem mollieListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());
			// When selected, this item shows MolliePanel, and SavePaymentData stores
			// InstitutionNumberDropDownList's value for it.
			if (mollieListItem != null)
			{
				if (!this.Configuration.PaymentMethodsMollieActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(mollieListItem);
				}
				else
				{
					mollieListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Money Order
			ListItem moneyOrderListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());
			if (moneyOrderListItem != null)
			{
				if (!this.Configuration.PaymentMethodsMoneyOrderActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(moneyOrderListItem);
				}
				else
				{
					moneyOrderListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: PayFast
			ListItem payFastListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());
			if (payFastListItem != null)
			{
				if (!this.Configuration.PaymentMethodsPayFastActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(payFastListItem);
				}
				else
				{
					payFastListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: PayPal
			ListItem payPalListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());
			if (payPalListItem != null)
			{
				if (!this.Configuration.PaymentMethodsPayPalActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(payPalListItem);
				}
				else
				{
					payPalListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: PayStation 3 Party Accounts
			ListItem payStation3PartyAccountsListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayStation3PartyAccounts).ToString());
			if (payStation3PartyAccountsListItem != null)
			{
				if (!this.Configuration.PaymentMethodsPaystation3PartyActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(payStation3PartyAccountsListItem);
				}
				else
				{
					payStation3PartyAccountsListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayStation3PartyAccounts, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: PayU Business
			ListItem payUBusinessListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayUBusiness).ToString());
			if (payUBusinessListItem != null)
			{
				if (!this.Configuration.PaymentMethodsPayUBusinessActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(payUBusinessListItem);
				}
				else
				{
					payUBusinessListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayUBusiness, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: SagePay Form
			ListItem sagePayFormListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SagePayForm).ToString());
			if (sagePayFormListItem != null)
			{
				if (!this.Configuration.PaymentMethodsSagePayFormActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(sagePayFormListItem);
				}
				else
				{
					sagePayFormListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SagePayForm, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Suomen Verkkomaksut
			ListItem suomenVerkkomaksutListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());
			if (suomenVerkkomaksutListItem != null)
			{
				if (!this.Configuration.PaymentMethodsSuomenVerkkomaksutActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(suomenVerkkomaksutListItem);
				}
				else
				{
					suomenVerkkomaksutListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Towah
			ListItem towahListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());
			if (towahListItem != null)
			{
				if (!this.Configuration.PaymentMethodsTowahActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(towahListItem);
				}
				else
				{
					towahListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Virtual Card Services
			ListItem virtualCardServicesPayListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.VirtualCardServicesPay).ToString());
			if (virtualCardServicesPayListItem != null)
			{
				if (!this.Configuration.PaymentMethodsVirtualCardServicesPayActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(virtualCardServicesPayListItem);
				}
				else
				{
					virtualCardServicesPayListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.VirtualCardServicesPay, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			// Payment Type: Wire Transfer
			ListItem wireTransferListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());
			if (wireTransferListItem != null)
			{
				if (!this.Configuration.PaymentMethodsWireTransferActive)
				{
					this.PaymentMethodRadioButtonList.Items.Remove(wireTransferListItem);
				}
				else
				{
					wireTransferListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
				}
			}

			//Default all collapsible panels to hidden
			this.CreditCardPanel.Visible = false;
			// Only the panel that matches the final selection is switched back on below.
			this.MolliePanel.Visible = false;
			this.PaymentProfilePanel.Visible = false;

			// With at least one enabled item the method guarantees a valid selection, shows its
			// panel, fills the expiry years and returns early.
			if(this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).Any())
			{
				// A missing selection (index -1) or one whose item was disabled by the
				// availability checks is replaced by the first enabled item in list order; for
				// example, if PayPal was selected but is now unavailable and Cash is the first
				// enabled item, Cash becomes selected.
				if(this.PaymentMethodRadioButtonList.SelectedIndex == -1 || !this.PaymentMethodRadioButtonList.SelectedItem.Enabled)
				{
					this.PaymentMethodRadioButtonList.SelectedValue = this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).First().Value;
				}

				// Item values hold the enum's integer as text, so parsing the selected value
				// recovers the payment type that decides which panel to show.
				var paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof (PaymentMethodType), int.Parse(this.PaymentMethodRadioButtonList.SelectedValue));

				if(paymentMethodType == PaymentMethodType.CreditCard)
				{
					this.CreditCardPanel.Visible = true;
				}
				else if(paymentMethodType == PaymentMethodType.PaymentProfile)
				{
					this.PaymentProfilePanel.Visible = true;
					// Saved profiles are bound only when this method is the selection, so other
					// selections never trigger that lookup.
					this.BindPaymentProfile();
				}
				else if(paymentMethodType == PaymentMethodType.Mollie)
				{
					this.MolliePanel.Visible = true;
				}

				//Years
				this.ExpirationYearDropDownList.Items.Clear();

				// The list is cleared first so repeated calls do not duplicate entries; it then
				// offers ten years starting at the current UTC year, so a current year Y gives Y
				// through Y+9.
				for(var yearCount = 0; yearCount < 10; yearCount++)
				{
					var year = DateTime.UtcNow.Year + yearCount;
					this.ExpirationYearDropDownList.Items.Add(new ListItem(year.ToString(), year.ToString()));
				}

				// Returning here skips the no-method handling below.
				return;
			}

			// Reached only when no item is enabled; the error message and the disabled place-order
			// button are applied only when SalesOrderMethodsRadioButtonList holds "0", and any
			// other value leaves the page unchanged.
			if(this.SalesOrderMethodsRadioButtonList.SelectedValue == "0")
			{
				// The message text is read from the shared resource file and shown as a red error
				// in the module's message area.
				this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
				this.PlaceOrderLinkButton.Enabled = false;
			}
		}

		private void SavePaymentData()
		{
			// The value "1" builds a payment from the selected method; any other value clears
			// every payment from the list and the session.
			if(this.SalesOrderMethodsRadioButtonList.SelectedValue == "1")
			{
				// With no enabled item nothing is built or saved, and the list and session are
				// left as they were.
				if(this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Any(li => li.Enabled))
				{
					// Each save creates a fresh payment with a new GUID and UTC timestamps; its
					// amount starts at zero and is not set anywhere in this code.
					var salesPayment = new SalesPayment();
					salesPayment.SalesPaymentGUID = Guid.NewGuid();
					salesPayment.PaymentDate = DateTime.UtcNow;
					salesPayment.CreateDate = DateTime.UtcNow;
					salesPayment.UpdateDate = DateTime.UtcNow;
					salesPayment.Origin = 1;
					salesPayment.Amount = 0.00m;
					// Billing details are copied from salesOrder as it stands at this moment, not
					// read from the form controls.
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

					// The selected value is parsed back to the method number, and the gateway is
					// resolved from that method and the portal.
					salesPayment.PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
					salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), this.PortalId);

					// Payment Type: Credit Card
					if(salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
					{
						// Strip all spaces from the credit card number
						string creditCardNumber = this.CreditCardNumberTextBox.Text.Replace(" ", "");

						// Validate the credit card number
						if(!Processor.ValidateCreditCardNumber(creditCardNumber))
						{
							// If the credit card is not valid in our system then throw up an error
							throw new ArgumentException("Invalid credit card number.");
						}

						// Encrypt the credit card for keeping on database --- Choose U.S Credit Card requirements for encryption (more secure), 4 Last number, for shown.
						salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(creditCardNumber, this.Configuration.DecryptedSecurityEncryptionKey);
						// Spaces were stripped before validation, and an invalid number throws
						// before anything reaches salesPayments or the session; the hint keeps the
						// last four digits, so "4111 1111 1111 1111" gives "1111", while a number
						// of four or fewer digits gives an empty hint.
						salesPayment.CreditCardHint = (creditCardNumber.Length > 4 ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "");

						// Encrypt the credit card verification number
						salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, this.Configuration.DecryptedSecurityEncryptionKey);

						// Encrypt the credit card expiration date
						salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(this.ExpirationMonthDropDownList.SelectedValue, this.Configuration.DecryptedSecurityEncryptionKey);
						// Expiry month and year are stored as their selected text values, each
						// encrypted with the same configured key as the card number.
						salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(this.ExpirationYearDropDownList.SelectedValue, this.Configuration.DecryptedSecurityEncryptionKey);
					}
					else if(salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile)
					{
						// An empty selection saves the payment with no profile or payment numbers
						// set.
						if(this.PaymentProfileRadioButtonList.SelectedValue != "")
						{
							// Each item's value packs two parts separated by '|': for a value
							// "A|B", ProfileNumber stores the encrypted "A" and PaymentNumber the
							// encrypted "B".
							string[] profileAndPaymentNumbers = this.PaymentProfileRadioButtonList.SelectedValue.Split('|');

							salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileAndPaymentNumbers[0], this.Configuration.DecryptedSecurityEncryptionKey);
							salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(profileAndPaymentNumbers[1], this.Configuration.DecryptedSecurityEncryptionKey);
							// The hint is the item's display text, stored unencrypted.
							salesPayment.PaymentHint = this.PaymentProfileRadioButtonList.SelectedItem.Text;
						}
					}
						// Payment Type: Mollie
					else if(salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie)
					{
						// The chosen institution value is stored as it is, without encryption.
						salesPayment.InstitutionNumber = this.InstitutionNumberDropDownList.SelectedValue;
					}

					// Save to salesPayments
					var otherSalesPayment = this.salesPayments.Where(sp => sp.PaymentMethod == salesPayment.PaymentMethod).FirstOrDefault();
					// Only one payment per method is kept: an earlier entry of the same method is
					// replaced rather than duplicated, while payments of other methods, such as
					// reward points or vouchers, stay in the list.
					if(otherSalesPayment != null) { this.salesPayments.Remove(otherSalesPayment); }
					this.salesPayments.Add(salesPayment);
					// The whole list, not just the new payment, is written to the session for the
					// portal.
					CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
				}
			}
			else
			{
				// Clear all payments
				this.salesPayments.Clear();
				// Both the in-memory list and the session copy end up empty.
				CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
			}
		}

		private void LoadSalesOrder()
		{
			// Billing Fields
			this.salesOrder.UserHostAddress = this.Request.UserHostAddress;
			// Billing text fields are copied as typed, without trimming.
			this.salesOrder.BillingFirstName = this.BillingFirstNameTextBox.Text;
			this.salesOrder.BillingLastName = this.BillingLastNameTextBox.Text;
			this.salesOrder.BillingCompany = this.BillingCompanyTextBox.Text;
			this.salesOrder.BillingStreet = this.BillingStreetTextBox.Text;
			this.salesOrder.BillingCity = this.BillingCityTextBox.Text;
			// An empty subdivision selection is stored as null rather than an empty string.
			this.salesOrder.BillingSubdivisionCode = (this.BillingSubdivisionDropDownList.SelectedValue == "" ? null : this.BillingSubdivisionDropDownList.SelectedValue);
			// Postal code and tax number are trimmed and upper-cased, so " sw1a 1aa " becomes
			// "SW1A 1AA".
			this.salesOrder.BillingPostalCode = this.BillingPostalCodeTextBox.Text.Trim().ToUpper();
			this.salesOrder.BillingCountryCode = this.BillingCountryDropDownList.SelectedValue;
			this.salesOrder.BillingPhone = this.BillingPhoneTextBox.Text;
			this.salesOrder.BillingEmail = this.BillingEmailTextBox.Text;
			this.salesOrder.BusinessTaxNumber = this.BusinessTaxNumberTextBox.Text.Trim().ToUpper();

			// Shipping Fields
			this.salesOrder.ShippingFirstName = this.ShippingFirstNameTextBox.Text;
			// Shipping fields follow the same rules as billing: text copied as typed, empty
			// subdivision turned into null, postal code trimmed and upper-cased.
			this.salesOrder.ShippingLastName = this.ShippingLastNameTextBox.Text;
			this.salesOrder.ShippingCompany = this.ShippingCompanyTextBox.Text;
			this.salesOrder.ShippingStreet = this.ShippingStreetTextBox.Text;
			this.salesOrder.ShippingCity = this.ShippingCityTextBox.Text;
			this.salesOrder.ShippingSubdivisionCode = (this.ShippingSubdivisionDropDownList.SelectedValue == "" ? null : this.ShippingSubdivisionDropDownList.SelectedValue);
			this.salesOrder.ShippingPostalCode = this.ShippingPostalCodeTextBox.Text.Trim().ToUpper();
			this.salesOrder.ShippingCountryCode = this.ShippingCountryDropDownList.SelectedValue;
			this.salesOrder.ShippingPhone = this.ShippingPhoneTextBox.Text;
			this.salesOrder.ShippingEmail = this.ShippingEmailTextBox.Text;

			// Other Fields
			this.salesOrder.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
		}

		private void SaveSalesOrderShippingMethod()
		{
			// The shipping method is set only when the order requires shipping and a method is
			// chosen; otherwise both values are reset to null so an earlier choice does not remain
			// on the order.
			if(this.salesOrder.RequireShipping && this.ShippingMethodDropDownList.SelectedValue != "")
			{
				// The method is looked up by the parsed ID, and the stored ID and service name
				// come from that record.
				var shippingMethod = new ShippingMethodController().GetShippingMethod(int.Parse(this.ShippingMethodDropDownList.SelectedValue));
				this.salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
				this.salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
			}
			else
			{
				this.salesOrder.ShippingMethodID = null;
				this.salesOrder.ShippingUniversalServiceName = null;
			}
		}

		private void SaveSalesOrder()
		{
			// The user ID is assigned only for a user with a positive ID; otherwise the order's
			// existing UserID is left untouched.
			if(this.user != null && this.user.UserID > 0)
			{
				this.salesOrder.UserID = this.user.UserID;
			}

			this.salesOrder.PortalID = this.PortalId;
			// Every save resets the status to unpaid and unconfirmed, whatever it held before.
			this.salesOrder.Status = (int)SalesOrderStatus.UnpaidAndUnconfirmed;

			// Save Billing and Shipping information
			this.LoadSalesOrder();

			// Save Shipping Method's UniversalServiceName and ShippingMethodID 
			this.SaveSalesOrderShippingMethod();

			// Save Handling Method
			var handlingMethod = new HandlingMethodController().GetActiveHandlingMethod(this.PortalId, this.salesOrder.SellerID);
			// The active handling method is looked up by portal and the order's SellerID; when
			// none exists the order's handling ID becomes null.
			this.salesOrder.HandlingMethodID = (handlingMethod == null ? null : handlingMethod.HandlingMethodID as int?);

			// Save Dynamic Form Result //
			// Create the XElement root node.
			var dynamicFormXElement = new XElement("XmlDynamicForm");

			// Prepare for generating the XML document by setting the MapPath.
			var dynamicFormMapPath = this.Request.MapPath(FilePaths.ModuleFolder) + FilePaths.DynamicFormTemplateFolderFileName(this.PortalId);

			// Save dynamic form fields contained in DynamicFormListView control.
			DynamicForm.CollectDynamicFormResult(this.DynamicFormListView, dynamicFormXElement, true, dynamicFormMapPath);

			// Save dynamic form fields contained in DynamicFormPlaceHolder control.
			DynamicForm.CollectDynamicFormResult(this.DynamicFormPlaceHolder, dynamicFormXElement, true, dynamicFormMapPath);

			// Set the XElement object to the sales order DynamicFormResult property.
			this.salesOrder.DynamicFormResult = dynamicFormXElement;
			// End Save Dynamic Form Result //

			// Save Exchange Rate
			var currency = new CurrencyController().GetCachedCurrency(this.salesOrder.CultureCode, this.PortalId);
			// CultureCode was just set by LoadSalesOrder from the current thread culture, so this
			// lookup must follow it; when no cached currency exists for that culture the rate
			// defaults to 1.00.
			this.salesOrder.ExchangeRate = (currency == null ? 1.00m : currency.ExchangeRate);

			// Set all other default values that will be updated in the payment module
			this.salesOrder.PreferredUserPaymentID = null;
			// Handling, shipping, the five tax amounts and the three discount amounts are all
			// reset to zero on every save.
			this.salesOrder.HandlingAmount = 0.00m;
			this.salesOrder.ShippingAmount = 0.00m;
			this.salesOrder.TaxAmount1 = 0.00m;
			this.salesOrder.TaxAmount2 = 0.00m;
			this.salesOrder.TaxAmount3 = 0.00m;
			this.salesOrder.TaxAmount4 = 0.00m;
			this.salesOrder.TaxAmount5 = 0.00m;
			this.salesOrder.ShippingDiscountAmount = 0.00m;
			this.salesOrder.HandlingDiscountAmount = 0.00m;
			this.salesOrder.TaxDiscountAmount = 0.00m;
		}
		#endregion
	}
}
