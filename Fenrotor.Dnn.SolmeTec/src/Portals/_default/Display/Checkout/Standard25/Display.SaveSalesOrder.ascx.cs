/*
 * Drives the payment, address and shipping steps of the checkout display control.
 * BindPaymentMethods decides which payment methods are offered, prunes the shared salesPayments
 * list, and shows the detail panel for the selected method. SaveSalesPayment turns the form input
 * into a SalesPayment and stores the updated list in the cart session through CartController.
 * SaveSalesOrderSetAddresses and SaveShippingMethods copy form input into the shared
 * salesOrderSet. The payment copies its billing fields from salesOrderSet, so it carries whatever
 * addresses were written there before SaveSalesPayment runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
public partial class Display
{

	/// <summary>
	/// Each availability check goes to SalesPaymentController with the current order set, payment
	/// list, user, client host address and portal. The method runs in this order: it settles the
	/// rewards and voucher panels, removes or disables radio items, then picks a default selection
	/// and shows its panel. The pruned salesPayments list feeds the availability checks that
	/// follow.
	/// </summary>
	private void BindPaymentMethods()
	{
		// All three conditions must hold. Because && short-circuits, the controller is not called
		// when either configuration flag is off.
		this.RewardsPointPanel.Visible = Configuration.RewardsPointActive && Configuration.PaymentMethodsRewardsPointActive && Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.RewardsPoint, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);

		if (this.RewardsPointPanel.Visible)
		{
			// The balance is looked up by this.user.UserID, so this branch needs a non-null user.
			RewardsPoint rewardsPoint = this.rewardsPointController.GetRewardsPointByUser(this.user.UserID);

			// The balance must be active, positive and at least the configured redeem minimum. For
			// example, with a minimum of 100 a balance of 80 hides the panel, while a balance of
			// 250 keeps it.
			if (rewardsPoint != null && rewardsPoint.Status == (int)RewardsPointStatus.Active && rewardsPoint.Points > 0 && rewardsPoint.Points >= Configuration.RewardsPointRedeemMinPointQuantity)
			{
				// A null expiry counts as never expiring; otherwise the expiry must still be in
				// the future in UTC.
				DateTime? expiryDate = this.rewardsPointController.CalculateRewardsPointExpiry(rewardsPoint);

				if (expiryDate == null || expiryDate > DateTime.UtcNow)
				{
					this.AvailableRewardsPointsLabel.Text = rewardsPoint.Points.ToString();
					// The input range runs from the configured minimum to the full balance. With a
					// minimum of 100 and 250 points, the user can redeem 100 to 250.
					this.RedeemRewardsPointDnnNumericTextBox.MinValue = (double)Configuration.RewardsPointRedeemMinPointQuantity;
					this.RedeemRewardsPointDnnNumericTextBox.MaxValue = (double)rewardsPoint.Points;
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

		if (!this.RewardsPointPanel.Visible)
		{
			// When the panel ends up hidden, any rewards payment already in the shared list is
			// dropped. This stops an earlier redemption from surviving into the session that
			// SaveSalesPayment writes.
			this.salesPayments.RemoveAll(sp => sp.PaymentMethod == (int)PaymentMethodType.RewardsPoint);
		}

		// Unlike rewards, vouchers have only one configuration flag. Their availability check sees
		// the list after any rewards entries have been removed.
		this.VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Voucher, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);

		if (!this.VoucherPanel.Visible)
		{
			// Hidden vouchers are dropped from the list for the same reason as rewards.
			this.salesPayments.RemoveAll(sp => sp.PaymentMethod == (int)PaymentMethodType.Voucher);
		}


		// Each block below follows one pattern. It finds the item for a method and removes it
		// entirely when that method's configuration flag is off. Otherwise it keeps the item,
		// enabled or disabled by the controller's availability check. A method whose item is
		// missing from the list is skipped by the null check.
		ListItem listItem;

		// Items are matched on the text of the enum member's hash code. The selection is later
		// parsed back with int.Parse and Enum.ToObject, so item values must be numeric.
		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.None.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsNoneActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				// A disabled item stays visible but cannot be selected. It also does not count as
				// enabled for the default-selection and save logic.
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.Cash.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsCashActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.Check.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsCheckActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.CreditCard.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsCreditCardActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.PayPal.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsPayPalActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.MoneyOrder.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsMoneyOrderActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.Towah.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsTowahActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.AuthorizeNetSIM.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsAuthorizeNetSIMActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSIM, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.SuomenVerkkomaksut.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.MasterCardIGSHosted.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsMasterCardIGSHostedActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIGSHosted, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.AuthorizeNetCIM.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsAuthorizeNetCIMActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetCIM, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.Mollie.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsMollieActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.SagePayForm.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsSagePayFormActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SagePayForm, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.Paystation3Party.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsPaystation3PartyActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Paystation3Party, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.Dotpay.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsDotpayActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Dotpay, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.PayFast.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsPayFastActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.WireTransfer.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsWireTransferActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.PaymentExpress.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsPaymentExpressActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PaymentExpress, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.PayUBusiness.GetHashCode().ToString());

		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsPayUBusinessActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayUBusiness, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.ACH.GetHashCode().ToString());
		
		if(listItem != null)
		{
			if(!Configuration.PaymentMethodsACHActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.ACH, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		listItem = this.PaymentMethodRadioButtonList.Items.FindByValue(PaymentMethodType.VirtualCardServicesPay.GetHashCode().ToString());
		
		if (listItem != null)
		{
			if (!Configuration.PaymentMethodsVirtualCardServicesPayActive)
			{
				this.PaymentMethodRadioButtonList.Items.Remove(listItem);
			}
			else
			{
				listItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.VirtualCardServicesPay, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
			}
		}


		// Select a default selected payment method.
		this.ACHPanel.Visible = false;

		// All detail panels start hidden, so at most the one matching the selection below becomes
		// visible. If no method is enabled, they all stay hidden.
		this.CreditCardPanel.Visible = false;

		this.PaymentProfilePanel.Visible = false;

		// The default selection and the detail panels are handled only when at least one item is
		// still enabled after the removals and availability checks above.
		if(this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).Any())
		{
			// The user's current choice is kept unless nothing is selected or the chosen item has
			// just been disabled. In that case the first enabled item is selected. For example,
			// with Cash selected but disabled and CreditCard enabled next, CreditCard becomes
			// selected.
			if(this.PaymentMethodRadioButtonList.SelectedIndex == -1 || !this.PaymentMethodRadioButtonList.SelectedItem.Enabled)
			{
				this.PaymentMethodRadioButtonList.SelectedValue = this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).First().Value;
			}

			// The selected value is turned back into the enum to choose which detail panel to
			// show.
			var paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(this.PaymentMethodRadioButtonList.SelectedValue));

			if(paymentMethod == PaymentMethodType.ACH)
			{
				this.ACHPanel.Visible = true;
			}
			else if(paymentMethod == PaymentMethodType.CreditCard)
			{
				this.CreditCardPanel.Visible = true;
			}
			else if (paymentMethod == PaymentMethodType.AuthorizeNetCIM)
			{
				this.PaymentProfilePanel.Visible = true;

				// Stored payment profiles are bound only when this method is the one selected.
				this.BindPaymentProfiles();
			}

			// The year list is rebuilt on every call with ten entries starting at the current UTC
			// year, Y through Y+9. Clearing it first keeps postbacks from adding duplicate years.
			this.ExpirationYearDropDownList.Items.Clear();

			for(int i = 0; i < 10; i++)
			{
				var year = DateTime.UtcNow.Year + i;

				this.ExpirationYearDropDownList.Items.Add(new ListItem(year.ToString(), year.ToString()));
			}
		}
		else if(this.SalesOrderMethodsRadioButtonList.SelectedValue == Fenrotor.Business.Fenrotor.SolmeTec.Global.SalesOrderMethod.Payment)
		{
			// This branch runs only when the order method is Payment and no method is enabled. It
			// shows a localized error and hides both the place-order and request-quote buttons, so
			// the order cannot go further. For any other order method, nothing is shown.
			this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_PaymentMethodsUndefined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
			this.PlaceOrderLinkButton.Visible = false;
			this.RequestQuoteLinkButton.Visible = false;
		}
	}


	/// <summary>
	/// Builds one SalesPayment from the selected method and its form fields. It then replaces the
	/// first entry in salesPayments that is neither a voucher nor a rewards payment, keeping those
	/// two kinds, and writes the whole list to the cart session.
	/// </summary>
	private void SaveSalesPayment()
	{
		// On a first (non-postback) request that carries the payment-return query key, the method
		// returns at once and leaves the session's payments as they are.
		if (!this.IsPostBack && !string.IsNullOrEmpty(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction])) return;

		if (this.SalesOrderMethodsRadioButtonList.SelectedValue == Fenrotor.Business.Fenrotor.SolmeTec.Global.SalesOrderMethod.Payment)
		{
			// If no method is enabled, nothing is built and the existing list and session are left
			// unchanged.
			if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).Any())
			{
				var salesPayment = new SalesPayment();

				salesPayment.SalesPaymentGUID = Guid.NewGuid();
				salesPayment.PaymentDate = DateTime.UtcNow;
				salesPayment.CreateDate = DateTime.UtcNow;
				salesPayment.UpdateDate = DateTime.UtcNow;
				salesPayment.Origin = (int)SalesPaymentOrigin.Portal;
				// The amount starts at zero; this method never sets it to anything else.
				salesPayment.Amount = decimal.Zero;
				// The billing fields come from salesOrderSet, not from the form, so they reflect
				// whatever SaveSalesOrderSetAddresses last stored there.
				salesPayment.FirstName = this.salesOrderSet.BillingFirstName;
				salesPayment.LastName = this.salesOrderSet.BillingLastName;
				salesPayment.Company = this.salesOrderSet.BillingCompany;
				salesPayment.Street = this.salesOrderSet.BillingStreet;
				salesPayment.City = this.salesOrderSet.BillingCity;
				salesPayment.SubdivisionCode = this.salesOrderSet.BillingSubdivisionCode;
				salesPayment.PostalCode = this.salesOrderSet.BillingPostalCode;
				salesPayment.CountryCode = this.salesOrderSet.BillingCountryCode;
				salesPayment.Phone = this.salesOrderSet.BillingPhone;
				salesPayment.Email = this.salesOrderSet.BillingEmail;
				salesPayment.UserHostAddress = this.Request.UserHostAddress;
				// This needs a numeric selected value, which BindPaymentMethods arranges whenever
				// an item is enabled.
				salesPayment.PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
				// The gateway is resolved from the payment method and the portal.
				salesPayment.PaymentGateway = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), this.PortalId);

				if (salesPayment.PaymentMethod == (int)PaymentMethodType.ACH)
				{
					salesPayment.InstitutionName = this.InstitutionNameTextBox.Text;
					salesPayment.InstitutionNumber = this.InstitutionNumberTextBox.Text;
					salesPayment.AccountType = int.Parse(this.AccountTypeDropDownList.SelectedValue);
					// The account number is encrypted with the configured key. The hint keeps only
					// its last four characters in plain text: for example, "123456789" gives
					// "6789", and an input of four characters or fewer gives an empty hint.
					salesPayment.AccountNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(this.AccountNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
					salesPayment.PaymentHint = (this.AccountNumberTextBox.Text.Length > 4) ? this.AccountNumberTextBox.Text.Remove(0, this.AccountNumberTextBox.Text.Length - 4) : "";
				}
				else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
				{
					// Spaces are removed before validation and storage, so "4111 1111 1111 1111"
					// is checked and stored as 16 digits.
					var creditCardNumber = this.CreditCardNumberTextBox.Text.Replace(@" ", "");

					// An invalid number throws ArgumentException before anything is added to
					// salesPayments or the session.
					if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(creditCardNumber))
					{
						throw new ArgumentException("Invalid credit card number.");
					}

					salesPayment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
					// The hint is the last four digits of the number with spaces removed, kept
					// unencrypted.
					salesPayment.CreditCardHint = (creditCardNumber.Length > 4) ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "";
					salesPayment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
					// The expiry month and year are taken from the dropdowns and encrypted like
					// the other card fields.
					salesPayment.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(this.ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
					salesPayment.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(this.ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
				}
				else if (salesPayment.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM && this.PaymentProfileRadioButtonList.SelectedValue != "")
				{
					// The profile value is expected to be "profileNumber|paymentNumber". Index 1
					// needs the pipe to be present. When no profile is selected, the whole branch
					// is skipped and these fields stay unset.
					var paymentToken = this.PaymentProfileRadioButtonList.SelectedValue.Split('|');
					salesPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentToken[0], Configuration.DecryptedSecurityEncryptionKey);
					salesPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentToken[1], Configuration.DecryptedSecurityEncryptionKey);
					// The hint is the visible label of the chosen profile item.
					salesPayment.PaymentHint = this.PaymentProfileRadioButtonList.SelectedItem.Text;
				}

				// The first entry that is neither a voucher nor a rewards payment counts as the
				// current primary payment. Only that one entry is replaced.
				var currentSalesPayment = this.salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.Voucher && p.PaymentMethod != (int)PaymentMethodType.RewardsPoint).FirstOrDefault();

				if (currentSalesPayment != null)
				{
					this.salesPayments.Remove(currentSalesPayment);
				}

				this.salesPayments.Add(salesPayment);

				// The updated list, including any kept voucher and rewards entries, is written to
				// the session for the portal.
				Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
			}
		}
		else
		{
			// For any order method other than Payment, every payment is cleared, vouchers and
			// rewards included, and the empty list is stored in the session.
			this.salesPayments.Clear();
			Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
		}
	}


	/// <summary>
	/// Copies the billing and shipping form fields into the shared salesOrderSet, along with the
	/// client host address and the current culture. Empty subdivision selections become null.
	/// Postal codes and the business tax number are trimmed and uppercased.
	/// </summary>
	private void SaveSalesOrderSetAddresses()
	{
		this.salesOrderSet.UserHostAddress = this.Request.UserHostAddress;

		this.salesOrderSet.BillingFirstName = this.BillingFirstNameTextBox.Text;
		this.salesOrderSet.BillingLastName = this.BillingLastNameTextBox.Text;
		this.salesOrderSet.BillingCompany = this.BillingCompanyTextBox.Text;
		this.salesOrderSet.BillingStreet = this.BillingStreetTextBox.Text;
		this.salesOrderSet.BillingCity = this.BillingCityTextBox.Text;
		// An empty subdivision selection is stored as null rather than as an empty string.
		this.salesOrderSet.BillingSubdivisionCode = this.BillingSubdivisionDropDownList.SelectedValue != "" ? this.BillingSubdivisionDropDownList.SelectedValue : null;
		// The postal code is normalized, for example " ab1 2cd " becomes "AB1 2CD". The tax number
		// and shipping postal code are handled the same way.
		this.salesOrderSet.BillingPostalCode = this.BillingPostalCodeTextBox.Text.Trim().ToUpper();
		this.salesOrderSet.BillingCountryCode = this.BillingCountryDropDownList.SelectedValue;
		this.salesOrderSet.BillingPhone = this.BillingPhoneTextBox.Text;
		this.salesOrderSet.BillingEmail = this.BillingEmailTextBox.Text;
		this.salesOrderSet.BusinessTaxNumber = this.BusinessTaxNumberTextBox.Text.Trim().ToUpper();

		this.salesOrderSet.ShippingFirstName = this.ShippingFirstNameTextBox.Text;
		this.salesOrderSet.ShippingLastName = this.ShippingLastNameTextBox.Text;
		this.salesOrderSet.ShippingCompany = this.ShippingCompanyTextBox.Text;
		this.salesOrderSet.ShippingStreet = this.ShippingStreetTextBox.Text;
		this.salesOrderSet.ShippingCity = this.ShippingCityTextBox.Text;
		this.salesOrderSet.ShippingSubdivisionCode = this.ShippingSubdivisionDropDownList.SelectedValue != "" ? this.ShippingSubdivisionDropDownList.SelectedValue : null;
		this.salesOrderSet.ShippingPostalCode = this.ShippingPostalCodeTextBox.Text.Trim().ToUpper();
		this.salesOrderSet.ShippingCountryCode = this.ShippingCountryDropDownList.SelectedValue;
		this.salesOrderSet.ShippingPhone = this.ShippingPhoneTextBox.Text;
		this.salesOrderSet.ShippingEmail = this.ShippingEmailTextBox.Text;

		// The culture is taken from the current thread's culture name, for example "en-US".
		this.salesOrderSet.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
	}

	/// <summary>
	/// Resets the shipping choice on every sales order, then applies the selections from the radio
	/// lists inside the shipping repeater.
	/// </summary>
	private void SaveShippingMethods()
	{
		// Clearing first means that any order with no selected method, or with an invalid
		// selection, ends up with null shipping values.
		foreach (var salesOrder in this.salesOrderSet.SalesOrders)
		{
			salesOrder.ShippingMethodID = null;
			salesOrder.ShippingUniversalServiceName = null;
		}

		var shippingMethodRepeaterRadioButtonLists = new List<RadioButtonList>();

		// Every RadioButtonList anywhere under the repeater is collected, whatever its nesting
		// depth.
		Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(shippingMethodRepeaterRadioButtonLists, this.ShippingMethodRepeater);

		foreach (RadioButtonList rbl in shippingMethodRepeaterRadioButtonLists)
		{
			if (rbl.SelectedValue != "")
			{
				// Each value has the form "salesOrderID|shippingMethodID". For example, "12|3"
				// assigns shipping method 3 to order 12.
				var shippingSelection = rbl.SelectedValue.Split('|');

				var salesOrderID = int.Parse(shippingSelection[0]);
				var shippingMethodID = int.Parse(shippingSelection[1]);

				var salesOrder = this.salesOrderSet.SalesOrders.Where(so => so.SalesOrderID == salesOrderID).FirstOrDefault();

				// Selections for unknown order IDs, or for orders that do not require shipping,
				// are ignored, so those orders keep the null values set above.
				if (salesOrder == null || !salesOrder.RequireShipping) continue;

				// The method record is loaded so that both its ID and its universal service name
				// can be copied onto the order.
				var shippingMethod = new ShippingMethodController().GetShippingMethod(shippingMethodID);

				salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
				salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
			}
		}
	}
}
}
