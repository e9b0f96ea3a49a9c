/*
 * Handles the checkout form's postbacks: checking the billing and shipping details, saving them
 * into the current sales order, switching payment panels, and managing a user's stored payment
 * profiles. The review path runs from ReviewOrderLinkButton_Click through the tax-number and
 * shipping-method checks, copies billing into shipping when asked, then calls
 * UpdateSalesOrderFromForm, SaveUserAndSalesOrder and finally ShowOrderReview. The user and
 * salesOrderSet fields are shared by the handlers. When user.UserID is zero or less, a guest user
 * is created on demand and replaces the field, so later steps use the new ID. Each payment-profile
 * item carries a "profile|payment" value, which the edit and delete handlers split apart again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using SalesOrder = Fenrotor.Business.Fenrotor.SolmeTec.SalesOrder;
using SalesPayment = Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment;
using TaxClassController = Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21 {
	public partial class Display : StorefrontPortalModuleBase {
		#region Constructors

		/// <summary>
		/// Creates the controllers held in fields; salesOrderController is the one the save path
		/// below uses to update and check the order.
		/// </summary>
		public Display() {
			salesOrderController = new SalesOrderController();
			rewardsPointController = new RewardsPointController();
			listController = new DotNetNuke.Common.Lists.ListController();
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Steps run in a fixed order: the user must exist before the addresses are saved and
		/// before AssignSalesOrderUser, because both read user.UserID. Only after that is the order
		/// persisted.
		/// </summary>
		private void SaveUserAndSalesOrder() {
			if (user.UserID <= 0) {
				// With no affiliate cookie, NullInteger is used. A cookie value that is not
				// numeric makes int.Parse throw, and the caller's catch block then shows that
				// exception's message.
				int affiliateID = Request.Cookies[CookieKeys.AffiliateID] == null ? DotNetNuke.Common.Utilities.Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);

				user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, affiliateID, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

				// A null result from CreateGuestUser becomes an exception, so the review handler
				// shows the user-not-found message instead of continuing with no user.
				if (user == null) {
					throw new Exception(LocalizedStrings.Message_UserNotFound);
				}
			} else if (UpdateUserProfileCheckBox.Checked) {
				Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, PortalSettings);
			}

			if (SaveBillingUserAddressCheckBox.Checked) {
				SaveUserAddress(user.UserID, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingCompanyTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text);
			}

			// When shipping is the same as billing, only the billing address can be saved, even if
			// the shipping save box is ticked.
			if (!SameAsBillingCheckBox.Checked && SaveShippingUserAddressCheckBox.Checked) {
				SaveUserAddress(user.UserID, ShippingFirstNameTextBox.Text, ShippingLastNameTextBox.Text, ShippingCompanyTextBox.Text, ShippingStreetTextBox.Text, ShippingCityTextBox.Text, ShippingCountryDropDownList.SelectedValue, ShippingSubdivisionDropDownList.SelectedValue, ShippingPostalCodeTextBox.Text, ShippingEmailTextBox.Text, ShippingPhoneTextBox.Text);
			}

			// The user is attached before Update, so the persisted order carries the possibly new
			// guest user ID.
			AssignSalesOrderUser();

			salesOrderController.Update(salesOrderSet.SalesOrder);

			// Only in view mode 2 does the place-order button depend on this check. The ref
			// parameter receives an XML status element that ContentLocale turns into text.
			if (Configuration.CheckoutPageViewMode == 2) {
				System.Xml.Linq.XElement status = null;

				if (salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref status)) {
					PlaceOrderLinkButton.Enabled = true;
				} else {
					string localizedAvailabilityMessage = ContentLocale.GetValue(status);
					// An empty localized message shows no banner, but the button is still
					// disabled.
					if (!String.IsNullOrEmpty(localizedAvailabilityMessage)) {
						MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, localizedAvailabilityMessage, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
					}
					PlaceOrderLinkButton.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Nothing runs when any page validator fails. Each early return and each exception leaves
		/// the user on the form with a message.
		/// </summary>
		protected void ReviewOrderLinkButton_Click(object sender, EventArgs e) {
			if (Page.IsValid) {
				try {
					// The tax number is checked only when the setting is on, a number was entered,
					// and the billing country is in the European Union. A failed check returns
					// before anything is saved.
					if (Configuration.SalesOrderBusinessTaxNumberValidate && !String.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue)) {

						var taxClassController = new TaxClassController();
						if (!taxClassController.ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text)) {
							MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
							return;
						}


					}

					// The search is recursive, so it finds the RadioButtonLists inside the
					// repeater items. A single list with no items stops the review, because no
					// shipping method could be chosen for that order.
					if (ShippingSectionPanel.Visible) {
						var controls = new List<RadioButtonList>();
						Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(controls, ShippingMethodRepeater);

						foreach (var rbl in controls) {
							if (rbl.Items.Count == 0) {
								MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
								return;
							}
						}
					}

					#region Update Shipping Information from Billing Information

					// The copy happens before UpdateSalesOrderFromForm so that the form is read
					// with the shipping fields already matching billing.
					if (SameAsBillingCheckBox.Checked) {
						ForceSalesOrderShipping();
					}

					#endregion

					UpdateSalesOrderFromForm();

					SaveUserAndSalesOrder();

					ShowOrderReview();
				} catch (Exception ex) {
					// Any exception from the steps above is shown as an error banner and also
					// passed to the platform's exception logging. The review view is then not
					// shown.
					MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
					DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
				}

				// Runs after both success and failure, but only for a valid page.
				Util.ResetScrollPosition(Page);
			}
		}

		/// <summary>
		/// Only PaymentMethodsPanel visibility changes here and in the show counterpart below.
		/// </summary>
		private void HideDepositPaymentPanelsOnLoad() {
			PaymentMethodsPanel.Visible = false;
		}

		private void ShowDepositPaymentPanelsOnLoad() {
			PaymentMethodsPanel.Visible = true;
		}

		/// <summary>
		/// The payment panel is shown only for the Payment order method. The controls are bound
		/// again afterwards so that the postback redraws the form with the new state.
		/// </summary>
		protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e) {
			if (SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.Payment) {
				ShowDepositPaymentPanelsOnLoad();
			} else {
				HideDepositPaymentPanelsOnLoad();
			}

			BindFormFieldsData();
			BindRadioButtonsAndDataSources();
			BindSalesOrderMethodsData();
			BindFormFieldsData();
			BindSalesOrderControls();
		}

		protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e) {
			// The selected value is parsed as the enum's integer; an empty selection makes
			// int.Parse throw, and nothing in this handler catches it.
			var paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

			// All three panels are hidden first, so at most one is visible afterwards; any other
			// payment type leaves all of them hidden.
			CreditCardPanel.Visible = false;
			PaymentProfilePanel.Visible = false;
			MolliePanel.Visible = false;

			if (paymentMethodType == PaymentMethodType.CreditCard) {
				CreditCardPanel.Visible = true;
			} else if (paymentMethodType == PaymentMethodType.CustomerPaymentProfile) {
				PaymentProfilePanel.Visible = true;
				// The profile list is reloaded each time that panel is shown, so it reflects
				// profiles created or deleted earlier.
				PaymentProfilesUserPaymentProfiles();
			} else if (paymentMethodType == PaymentMethodType.Mollie) {
				MolliePanel.Visible = true;
			}

			BindFormFieldsData();
			BindRadioButtonsAndDataSources();
			BindSalesOrderMethodsData();
			BindFormFieldsData();
			BindSalesOrderControls();
		}

		protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateShippingRates();
		}

		/// <summary>
		/// A billing postal-code change affects shipping rates only when shipping mirrors billing;
		/// otherwise the shipping fields drive the rates.
		/// </summary>
		protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e) {
			if (SameAsBillingCheckBox.Checked) {
				ForceSalesOrderShipping();
				UpdateShippingRates();
			}
		}

		protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e) {
			UpdateShippingRates();
		}

		/// <summary>
		/// Moves the controls of a generated dynamic form table into each ListView item's
		/// placeholders. The item's DataItemIndex picks the table row, so the ListView must be
		/// bound with one item per row, in the same order. Nothing is moved unless the form code is
		/// XML and the form control has children.
		/// </summary>
		protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e) {
			if (e.Item.ItemType == ListViewItemType.DataItem && dynamicFormCode != null && dynamicFormCode.Type == CodeType.Xml && dynamicFormControl != null && dynamicFormControl.Controls.Count > 0) {
				var labelContainer = (PlaceHolder)e.Item.FindControl("LabelContainer");
				var validationContainer = (PlaceHolder)e.Item.FindControl("ValidationContainer");
				var controlContainer = (PlaceHolder)e.Item.FindControl("ControlContainer");

				var labels = new List<System.Web.UI.Control>();
				var validations = new List<System.Web.UI.Control>();
				var controls = new List<System.Web.UI.Control>();

				// The first cell gives labels and validators. The exact type test takes plain
				// Label only, not subclasses, while "is BaseValidator" accepts every validator
				// type. Any other control in this cell stays where it is.
				foreach (System.Web.UI.Control cell in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls) {
					if (cell.GetType() == typeof(Label)) {
						labels.Add(cell);
					} else if (cell is BaseValidator) {
						validations.Add(cell);
					}
				}

				// The controls are gathered into lists before they are moved, because adding a
				// control to another container removes it from its current collection, and doing
				// that during this foreach would change the collection being enumerated.
				foreach (System.Web.UI.Control cell in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls) {
					controls.Add(cell);
				}

				foreach (System.Web.UI.Control control in labels) {
					labelContainer.Controls.Add(control);
				}

				foreach (System.Web.UI.Control control in validations) {
					validationContainer.Controls.Add(control);
				}

				foreach (System.Web.UI.Control control in controls) {
					controlContainer.Controls.Add(control);
				}
			}
		}

		/// <summary>
		/// Rebuilds the stored payment-profile list. The earlier selection is kept if its value
		/// still exists; otherwise the first item is chosen. Guests (UserID zero or less) get an
		/// empty list. The create button is always shown, while edit and delete appear only when
		/// there are items.
		/// </summary>
		private void PaymentProfilesUserPaymentProfiles() {
			var currentSelected = PaymentProfileRadioButtonList.SelectedValue;

			PaymentProfileRadioButtonList.Items.Clear();

			if (user.UserID > 0) {
				// Used only as the query passed to GetPayments; the fields set identify the user,
				// the portal and the profile payment method.
				var p = new UserPayment();

				p.CreateDate = DateTime.UtcNow;
				p.UpdateDate = DateTime.UtcNow;
				p.PaymentMethod = (int)PaymentMethodType.CustomerPaymentProfile;
				p.UserID = user.UserID;
				p.ProfileNumber = null;
				p.PortalID = PortalId;

				var payments = UserPaymentController.Instance.GetPayments(p, PortalId);

				foreach (var payment in payments) {
					// The item value joins the two numbers with '|', which is the format the edit
					// and delete handlers split.
					PaymentProfileRadioButtonList.Items.Add(new ListItem(payment.Description, payment.ProfileNumber + "|" + payment.PaymentNumber));
				}

				if (PaymentProfileRadioButtonList.Items.Count > 0) {
					if (PaymentProfileRadioButtonList.Items.FindByValue(currentSelected) != null) {
						PaymentProfileRadioButtonList.SelectedValue = currentSelected;
					} else {
						PaymentProfileRadioButtonList.SelectedIndex = 0;
					}

					EditPaymentLinkButton.Visible = true;
					DeletePaymentLinkButton.Visible = true;
				} else {
					EditPaymentLinkButton.Visible = false;
					DeletePaymentLinkButton.Visible = false;
				}
			} else {
				EditPaymentLinkButton.Visible = false;
				DeletePaymentLinkButton.Visible = false;
			}

			CreatePaymentLinkButton.Visible = true;
		}

		/// <summary>
		/// This is the postback target named in the gateway scripts below, so the list refreshes
		/// after the gateway form has been used.
		/// </summary>
		protected void UpdatePaymentLinkButton_Click(object sender, EventArgs e) {
			PaymentProfilesUserPaymentProfiles();
		}

		/// <summary>
		/// Creates the guest user the same way the save path does, then asks the gateway for a new
		/// payment. If the gateway returns a form script, it is injected into the page. Otherwise
		/// the gateway's numbers are stored straight away.
		/// </summary>
		protected void CreatePaymentLinkButton_Click(object sender, EventArgs e) {
			try {
				if (user.UserID <= 0) {
					int affiliateID = Request.Cookies[CookieKeys.AffiliateID] == null ? DotNetNuke.Common.Utilities.Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);

					user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, affiliateID, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

					if (user == null) {
						throw new Exception(LocalizedStrings.Message_UserNotFound);
					}
				}

				var payment = new UserPayment();

				payment.CreateDate = DateTime.UtcNow;
				payment.UpdateDate = DateTime.UtcNow;
				payment.UserID = user.UserID;
				payment.PortalID = PortalId;
				payment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);

				UserPaymentController.Instance.CreatePayment(payment, PortalId);

				if (!String.IsNullOrEmpty(payment.PaymentGatewayPaymentFormPost)) {
					var postBackScript = "__doPostBack('" + UpdatePaymentLinkButton.UniqueID + "','');";
					// Text replacements on the gateway script: the automatic submit is removed,
					// the postback is attached to the submit button, and the form creation is
					// wrapped so that it runs only when no form variable exists yet.
					var formScript = payment.PaymentGatewayPaymentFormPost.Replace("document.getElementById('submitForm').submit();", "").Replace("value = 'Submit'", "value = 'Submit'; onclick=\"" + postBackScript + "\"").Replace("var form", "var form; if(typeof(form) == 'undefined') { form").Replace("document.body.appendChild(form);", "document.body.appendChild(form); }");

					// Creates the named iframe once, then makes it visible and moves it beside the
					// containerPayment element. The script is registered on UpdatePanel1 so that
					// it runs after the partial postback.
					var script = postBackScript + "if (typeof ifrmPayment === 'undefined') { $('body').append('<iframe name=\"ifrmPayment\" width=\"600px\" height=\"1000px\" style=\"visibility: hidden; position: relative;\"></iframe');" +  "} " + formScript + " else { domayment.submit() } ifrmPayment.style.visibility = 'visible'; ifrmPayment.style.position = 'relative'; ifrmPayment.style.zindes = '100'; containerPayment.parentNode.appendChild(ifrmPayment);";
					ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "PopupScript", script, true);
				} else {
					// Without a form to post, the gateway's own numbers and hint are copied into
					// the stored fields before the record is inserted.
					payment.PaymentNumber = payment.PaymentGatewayPaymentNumber;
					payment.ProfileNumber = payment.PaymentGatewayProfileNumber;
					payment.PaymentHint = payment.PaymentGatewayPaymentHint;

					new UserPaymentController().Insert(payment);
				}
			} catch (Exception ex) {
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
				MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
			}
		}

		protected void EditPaymentLinkButton_Click(object sender, EventArgs e) {
			try {
				// The value is split on '|'. For example, "P1|Y2" gives profile "P1" and payment
				// "Y2". A value without '|' makes numbers[1] throw, and the catch below reports
				// it.
				var profilePaymentNumber = PaymentProfileRadioButtonList.SelectedValue;

				if (!String.IsNullOrEmpty(profilePaymentNumber)) {
					var numbers = profilePaymentNumber.Split(new[] { '|' });

					var profileNumber = numbers[0];
					var paymentNumber = numbers[1];

					var payment = new UserPayment();

					payment.CreateDate = DateTime.UtcNow;
					payment.UpdateDate = DateTime.UtcNow;
					payment.UserID = user.UserID;
					payment.PortalID = PortalId;
					payment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
					// Both numbers are encrypted with the configured key before they are handed to
					// the controller.
					payment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
					payment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

					UserPaymentController.Instance.UpdatePayment(payment, PortalId);

					// This uses the same script injection as the create handler, with a refresh
					// through UpdatePaymentLinkButton.
					if (!String.IsNullOrEmpty(payment.PaymentGatewayPaymentFormPost)) {
						var postBackScript = "__doPostBack('" + UpdatePaymentLinkButton.UniqueID + "','');";
						var formScript = payment.PaymentGatewayPaymentFormPost.Replace("document.getElementById('submitForm').submit();", "").Replace("value = 'Submit'", "value = 'Submit'; onclick=\"" + postBackScript + "\"").Replace("var form", "var form; if(typeof(form) == 'undefined') { form").Replace("document.body.appendChild(form);", "document.body.appendChild(form); }");

						var script = postBackScript + "if (typeof ifrmPayment === 'undefined') { $('body').append('<iframe name=\"ifrmPayment\" width=\"600px\" height=\"1000px\" style=\"visibility: hidden; position: relative;\"></iframe');" +  "} " + formScript + " else { domayment.submit() } ifrmPayment.style.visibility = 'visible'; ifrmPayment.style.position = 'relative'; ifrmPayment.style.zindes = '100'; containerPayment.parentNode.appendChild(ifrmPayment);";
						ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "PopupScript", script, true);
					}
				}
			} catch (Exception ex) {
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
				MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
			}
		}

		/// <summary>
		/// Splits and encrypts the selected value like the edit handler, deletes the payment, then
		/// rebuilds the list so the removed item disappears.
		/// </summary>
		protected void DeletePaymentLinkButton_Click(object sender, EventArgs e) {
			try {
				var profilePaymentNumber = PaymentProfileRadioButtonList.SelectedValue;

				if (!String.IsNullOrEmpty(profilePaymentNumber)) {
					var numbers = profilePaymentNumber.Split(new[] { '|' });

					var profileNumber = numbers[0];
					var paymentNumber = numbers[1];

					var payment = new UserPayment();

					payment.CreateDate = DateTime.UtcNow;
					payment.UpdateDate = DateTime.UtcNow;
					payment.UserID = user.UserID;
					payment.PortalID = PortalId;
					payment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
					payment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
					payment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

					UserPaymentController.Instance.DeletePayment(payment, PortalId);

					PaymentProfilesUserPaymentProfiles();
				}
			} catch (Exception ex) {
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
				MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
			}
		}

		/// <summary>
		/// Each item value has the form "salesOrderID|shippingMethodID". For example, "12|3" is
		/// selected when order 12 in the set has ShippingMethodID 3. A part that is not numeric
		/// makes int.Parse throw.
		/// </summary>
		protected void ShippingMethodRadioButtonList_DataBound(object sender, EventArgs e) {
			var radioButtonList = (ListControl)sender;

			foreach (ListItem item in radioButtonList.Items) {
				var value = item.Value.Split(new[] { '|' });

				var salesOrderID = int.Parse(value[0]);
				var shippingMethodID = int.Parse(value[1]);

				if (salesOrderSet.SalesOrders.Where(c => c.SalesOrderID == salesOrderID && c.ShippingMethodID == shippingMethodID).Any()) {
					item.Selected = true;
				}
			}
		}
		#endregion

		private static string GetValidationMessage(ValidationResult validationResult) {
			return validationResult.GetMessage();
		}

		private static decimal GetSalesPaymentAmount(SalesPayment salesPayment) {
			return salesPayment.Amount;
		}

		/// <summary>
		/// True when the detail has no parent detail ID.
		/// </summary>
		private static bool IsTopLevelSalesOrderDetail(SalesOrderDetail salesOrderDetail) {
			return !salesOrderDetail.ParentSalesOrderDetailID.HasValue;
		}

		private static decimal GetPaymentAmount(SalesPayment salesPayment) {
			return salesPayment.Amount;
		}

		private static string GetShippingSubdivisionName(Subdivision subdivision) {
			return subdivision.Name;
		}

		/// <summary>
		/// The item's text is the subdivision's name and its value is the ISO code; SelectedValue
		/// therefore gives the code passed to the user and address calls above.
		/// </summary>
		private void AddShippingSubdivisionItem(Subdivision subdivision) {
			ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
		}

		private static string GetBillingSubdivisionName(Subdivision subdivision) {
			return subdivision.Name;
		}

		/// <summary>
		/// Same name and ISO-code pairing for the billing list, whose SelectedValue is passed to
		/// the guest user and address calls.
		/// </summary>
		private void AddBillingSubdivisionItem(Subdivision subdivision) {
			BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
		}

		private static string GetSubdivisionName(Subdivision subdivision) {
			return subdivision.Name;
		}
	}
}
