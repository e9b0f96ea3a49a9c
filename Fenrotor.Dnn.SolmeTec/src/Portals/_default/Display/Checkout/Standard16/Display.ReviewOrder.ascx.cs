/*
 * Runs the checkout review step: when the review button is clicked and the page validators pass,
 * the code checks the business tax number and shipping choice, then saves the order and shows its
 * review. Saving copies and validates the addresses, finds, creates or updates the user, stores
 * new address-book entries, sets the shipping and handling methods, collects the dynamic form
 * answers, persists the order and enables or disables the place-order button. The salesOrder and
 * user fields are read and written across these steps. Failures surface as exceptions that the
 * click handler turns into red messages. Other handlers reload shipping methods or redraw displays
 * when inputs change, and one moves dynamic form controls into list view rows.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Fulfillment;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using Telerik.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using DotNetNuke.Entities.Tabs;
using GlobalResources = Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings;
using System.Web.UI.WebControls.WebParts;

using Fenrotor.Shipping.USPS;
using Fenrotor.Shipping;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Creates the controllers that later steps reuse for loading, updating and checking the
		/// sales order.
		/// </summary>
		public Display()
		{
			salesOrderController = new SalesOrderController();
			listController = new DotNetNuke.Common.Lists.ListController();
		}

		protected void ReviewOrderLinkButton_Click(Object sender, EventArgs e)
		{
			// Page.IsValid is false when any validator failed; then nothing is saved and no extra
			// message is added.
			if (Page.IsValid)
			{
				try
				{
					#region Validate Business Tax Number

					// The VAT check runs only when configuration enables it, a number was typed
					// and the billing country is in the EU; a failing number shows an error and
					// returns before anything is saved.
					if (Configuration.SalesOrderBusinessTaxNumberValidate)
						if (!string.IsNullOrEmpty(this.BusinessTaxNumberTextBox.Text))
							if (Union.IsEuropeanUnion(this.BillingCountryDropDownList.SelectedValue))
								if (!new TaxClassController().ValidateEuropeVATNumber(this.BusinessTaxNumberTextBox.Text))
								{
									this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(GlobalResources.Message_BusinessTaxNumberInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
									return;
								};

					#endregion

					#region Ensure Shipping

					// When the shipping section is hidden this check is skipped. An empty
					// drop-down has an empty SelectedValue, and int.Parse in SaveSalesOrder would
					// throw on it when the order requires shipping, so the user gets a clear
					// message instead.
					if (this.ShippingSectionPanel.Visible)
						if (this.ShippingMethodDropDownList.Items.Count == 0)
						{
							this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(GlobalResources.Message_ShippingMethodsUndefined, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
							return;
						};

					#endregion

					// Saving runs first; if it throws, for example on an address validation error,
					// the review is never displayed.
					this.SaveSalesOrder();
					this.DisplayOrderReview();

					Util.ResetScrollPosition(this.Page);
				}
				catch (Exception ex)
				{
					// Shows the exception text to the user and also passes the exception to the
					// DotNetNuke exception handler.
					this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
					Exceptions.ProcessModuleLoadException(this, ex, false);
				}
			}
		}

		private void SaveSalesOrder()
		{
			// The copy must come before validation so the shipping fields already hold the billing
			// values when they are checked and saved.
			if (this.SameAsBillingCheckBox.Checked)
			{
				this.CopyBillingToShipping();
			}

			// Validation may overwrite the address fields with corrected values, so it runs before
			// those fields feed the profile and address book; with error severity it throws and
			// stops the save.
			this.ValidateBillingAddress();

			// A negative UserId means no one is logged in; the user field may already hold a guest
			// created on an earlier click, whose profile is then updated instead of creating
			// another.
			if (this.UserId < 0) // guest
			{
				if (user != null)
				{
					Util.UpdateUserProfile(
						user,
						this.BillingFirstNameTextBox.Text,
						this.BillingLastNameTextBox.Text,
						this.BillingStreetTextBox.Text,
						this.BillingCityTextBox.Text,
						this.BillingCountryDropDownList.SelectedValue,
						this.BillingSubdivisionDropDownList.SelectedValue,
						this.BillingPostalCodeTextBox.Text,
						this.BillingEmailTextBox.Text,
						this.BillingPhoneTextBox.Text,
						Thread.CurrentThread.CurrentCulture.Name,
						this.PortalSettings);
				}
				else
				{
					// The affiliate cookie value goes through int.Parse, so a non-numeric value
					// throws and is reported by the click handler; without the cookie,
					// Null.NullInteger is passed as the affiliate ID.
					if (Request.Cookies[Global.CookieKeys.AffiliateID] != null)
					{
						user = Util.CreateGuestUser(
							this.BillingFirstNameTextBox.Text,
							this.BillingLastNameTextBox.Text,
							this.BillingStreetTextBox.Text,
							this.BillingCityTextBox.Text,
							this.BillingCountryDropDownList.SelectedValue,
							this.BillingSubdivisionDropDownList.SelectedValue,
							this.BillingPostalCodeTextBox.Text,
							this.BillingEmailTextBox.Text,
							this.BillingPhoneTextBox.Text,
							Thread.CurrentThread.CurrentCulture.Name,
							int.Parse(Request.Cookies[Global.CookieKeys.AffiliateID].Value),
							this.PortalSettings,
							Configuration.CheckoutAnonymousAccountReuse);
					}
					else
						user = Util.CreateGuestUser(
							this.BillingFirstNameTextBox.Text,
							this.BillingLastNameTextBox.Text,
							this.BillingStreetTextBox.Text,
							this.BillingCityTextBox.Text,
							this.BillingCountryDropDownList.SelectedValue,
							this.BillingSubdivisionDropDownList.SelectedValue,
							this.BillingPostalCodeTextBox.Text,
							this.BillingEmailTextBox.Text,
							this.BillingPhoneTextBox.Text,
							Thread.CurrentThread.CurrentCulture.Name,
							DotNetNuke.Common.Utilities.Null.NullInteger,
							this.PortalSettings,
							Configuration.CheckoutAnonymousAccountReuse
							);

					// Every later step reads user.UserID, so a missing guest stops the save here.
					if (user == null)
					{
						throw new Exception("Guest user is not created");
					};
				}
			}
			else // user, super user, or admin
			{
				// A logged-in user's profile is changed only when they ticked the update box.
				this.user = this.UserInfo;
				if (this.UpdateUserProfileCheckBox.Checked)
					Util.UpdateUserProfile(
						user,
						this.BillingFirstNameTextBox.Text,
						this.BillingLastNameTextBox.Text,
						this.BillingStreetTextBox.Text,
						this.BillingCityTextBox.Text,
						this.BillingCountryDropDownList.SelectedValue,
						this.BillingSubdivisionDropDownList.SelectedValue,
						this.BillingPostalCodeTextBox.Text,
						this.BillingEmailTextBox.Text,
						this.BillingPhoneTextBox.Text,
						Thread.CurrentThread.CurrentCulture.Name,
						this.PortalSettings);
			}

			// SaveUserAddress skips the insert when an equal address already exists, so
			// re-clicking review does not add duplicates.
			if (this.SaveBillingUserAddressCheckBox.Checked)
			{
				SaveUserAddress(
					user.UserID,
					BillingFirstNameTextBox.Text,
					BillingLastNameTextBox.Text,
					BillingCompanyTextBox.Text,
					BillingStreetTextBox.Text,
					BillingCityTextBox.Text,
					BillingCountryDropDownList.SelectedValue,
					BillingSubdivisionDropDownList.SelectedValue,
					BillingPostalCodeTextBox.Text,
					BillingEmailTextBox.Text,
					BillingPhoneTextBox.Text);
			};

			// When shipping mirrors billing, the billing save above already covers this address.
			if (!this.SameAsBillingCheckBox.Checked && this.SaveShippingUserAddressCheckBox.Checked)
			{
				SaveUserAddress(
					user.UserID,
					ShippingFirstNameTextBox.Text,
					ShippingLastNameTextBox.Text,
					ShippingCompanyTextBox.Text,
					ShippingStreetTextBox.Text,
					ShippingCityTextBox.Text,
					ShippingCountryDropDownList.SelectedValue,
					ShippingSubdivisionDropDownList.SelectedValue,
					ShippingPostalCodeTextBox.Text,
					ShippingEmailTextBox.Text,
					ShippingPhoneTextBox.Text);
			};

			this.SaveShippingAddress();

			#region Shipping Method

			// The chosen drop-down value is parsed as the shipping method ID; when no shipping is
			// required both fields are cleared, so a method chosen earlier is not kept on the
			// order.
			if (salesOrder.RequireShipping)
			{
				ShippingMethodController controller = new ShippingMethodController();
				Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethod shippingMethod = controller.GetShippingMethod(int.Parse(this.ShippingMethodDropDownList.SelectedValue));
				salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
				salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
			}
			else
			{
				salesOrder.ShippingMethodID = null;
				salesOrder.ShippingUniversalServiceName = null;
			}

			// Handling
			HandlingMethodController handlingController = new HandlingMethodController();
			// The handling method is looked up per portal and seller; when none is active the
			// order gets a null handling method ID.
			HandlingMethod handlingMethod = handlingController.GetActiveHandlingMethod(this.PortalId, salesOrder.SellerID);
			salesOrder.HandlingMethodID = handlingMethod != null ? handlingMethod.HandlingMethodID : (Int32?)null;

			#endregion

			#region Link Repeats

			// Answers from the list view and the placeholder go into one element. For portal 5 the
			// form file path ends in DNF_D_CH_INFO_REP_5.ascx.
			XElement repeats = new XElement(SalesOrder.LinkRepeatsElementName);

			string mapPath = this.Request.MapPath(Global.FilePaths.ModuleFolder) +
							 Global.FilePaths.DynamicFormFiles +
							 @"DNF_D_CH_INFO_REP_" + this.PortalId + ".ascx";

			DynamicForm.CollectDynamicFormResult(this.DynamicFormListView, repeats, true, mapPath);
			DynamicForm.CollectDynamicFormResult(this.DynamicFormPlaceHolder, repeats, true, mapPath);
			salesOrder.DynamicFormResult = repeats;

			#endregion

			// The order is persisted before the availability check, which then decides whether the
			// customer can place it.
			salesOrderController.Update(salesOrder);

			System.Xml.Linq.XElement validationResult = null;

			if (salesOrderController.IsAvailableForCheckout(
				salesOrder, user, this.Request.UserHostAddress, this.PortalId, ref validationResult))
			{
				this.PlaceOrderLinkButton.Enabled = true;
			}
			else
			{
				// validationResult is filled through the ref parameter; if its localized text is
				// empty, the button is still disabled but no message is shown.
				var message = ContentLocale.GetValue(validationResult);
				if (!String.IsNullOrEmpty(message))
				{
					this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, message, ModuleMessage.ModuleMessageType.RedError));
				};
				this.PlaceOrderLinkButton.Enabled = false;
			};
		}

		/// <summary>
		/// Scans the user's saved addresses for one whose fields all match case-insensitively, with
		/// null treated as empty, and inserts a new address only when none matches. For example,
		/// "Main St" and "MAIN ST" count as equal, so nothing is added. A user's first saved
		/// address becomes both the primary billing and the primary shipping address.
		/// </summary>
		void SaveUserAddress(int userId, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
		{
			UserAddressController controller = new UserAddressController();

			List<UserAddress> addresses = controller.GetUserAddressesByUser(user.UserID).ToList();

			bool addresExists = false;

			foreach (UserAddress existing in addresses)
			{
				if (string.Equals(existing.City ?? "", city ?? "", StringComparison.OrdinalIgnoreCase))
					if (string.Equals(existing.Company ?? "", company ?? "", StringComparison.OrdinalIgnoreCase))
						if (string.Equals(existing.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase))
							if (string.Equals(existing.Email ?? "", email ?? "", StringComparison.OrdinalIgnoreCase))
								if (string.Equals(existing.FirstName ?? "", firstName ?? "", StringComparison.OrdinalIgnoreCase))
									if (string.Equals(existing.LastName ?? "", lastName ?? "", StringComparison.OrdinalIgnoreCase))
										if (string.Equals(existing.Phone ?? "", phone ?? "", StringComparison.OrdinalIgnoreCase))
											if (string.Equals(existing.PostalCode ?? "", postalCode ?? "", StringComparison.OrdinalIgnoreCase))
												if (string.Equals(existing.Street ?? "", street ?? "", StringComparison.OrdinalIgnoreCase))
													if (string.Equals(existing.SubdivisionCode ?? "", subdivisionCode ?? "", StringComparison.OrdinalIgnoreCase))
													{
														addresExists = true;
														break;
													};
			};

			if (!addresExists)
			{
				UserAddress address = new UserAddress();
				address.CreateDate = DateTime.UtcNow;
				address.UserID = user.UserID;
				address.PortalID = this.PortalId;
				address.PrimaryBilling = addresses.Count == 0 ? true : false;
				address.PrimaryShipping = addresses.Count == 0 ? true : false;
				address.FirstName = firstName;
				address.LastName = lastName;
				address.Company = company;
				address.Street = street;
				address.City = city;
				address.CountryCode = countryCode;
				// An empty subdivision is stored as null rather than an empty string.
				address.SubdivisionCode = (subdivisionCode == "")?null:subdivisionCode;
				// Postal codes are stored trimmed and in upper case, so " ab1 2cd " is stored as
				// "AB1 2CD".
				address.PostalCode = postalCode.Trim().ToUpper();
				address.Phone = phone;
				address.Email = email;
				address.UpdateDate = DateTime.UtcNow;

				controller.Insert(address);
			};
		}

		/// <summary>
		/// Validates billing and then shipping through the validation method configured for each
		/// country; countries without a method are not checked. An approved response replaces the
		/// fields with its first suggested address. A rejected one throws at severity 3, queues a
		/// yellow warning at severity 2, and does nothing for any other severity.
		/// </summary>
		private void ValidateBillingAddress()
		{
			List<string> log = new List<string>();

			#region Billing Address

			AddressValidationMethodController controller = new AddressValidationMethodController();
			AddressValidationMethod method = controller.GetSingleByCountry(this.PortalId, this.BillingCountryDropDownList.SelectedValue);

			if (method != null)
			{

				Fenrotor.Globalization.Validation.ValidationRequest request = new Fenrotor.Globalization.Validation.ValidationRequest();
				request.Address.City = this.BillingCityTextBox.Text;
				request.Address.CountryCode = this.BillingCountryDropDownList.SelectedValue;
				request.Address.PostalCode = this.BillingPostalCodeTextBox.Text;
				request.Address.Street = this.BillingStreetTextBox.Text;
				request.Address.SubdivisionCode = this.BillingSubdivisionDropDownList.SelectedValue;

				Fenrotor.Globalization.Validation.ValidationResponse response = controller.Validate(method, request, this.PortalId);

				if (response.Approved)
				{
					if (response.Addresses.Count > 0)
					{
						this.BillingCityTextBox.Text = response.Addresses[0].City;
						this.BillingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
						this.BillingStreetTextBox.Text = response.Addresses[0].Street;
						this.BillingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
					};
				}
				else
				{
					// Lists each suggested address on its own line so the message can offer
					// alternatives.
					string rollbackMessage = "";
					foreach (Fenrotor.Globalization.Validation.Address item in response.Addresses)
					{
						rollbackMessage += item.AddressSingleLine + Environment.NewLine;
					};

					if (method.ValidationSeverity == 3) // Error
					{
						// The entered address, the service message and the suggestion list are the
						// three format arguments of the localized message.
						throw new Exception(string.Format(Localization.GetString(GlobalResources.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, rollbackMessage));
					}
					else if (method.ValidationSeverity == 2) // Warning
					{
						log.Add(string.Format(Localization.GetString(GlobalResources.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, rollbackMessage));
					};
				};

			}; // if method != null

			#endregion

			#region Shipping Address

			// Looks up the method again by the shipping country, which may differ from the billing
			// country and have no method at all.
			method = controller.GetSingleByCountry(this.PortalId, this.ShippingCountryDropDownList.SelectedValue);

			if (method != null)
			{

				Fenrotor.Globalization.Validation.ValidationRequest request = new Fenrotor.Globalization.Validation.ValidationRequest();
				request.Address.City = this.ShippingCityTextBox.Text;
				request.Address.CountryCode = this.ShippingCountryDropDownList.SelectedValue;
				request.Address.PostalCode = this.ShippingPostalCodeTextBox.Text;
				request.Address.Street = this.ShippingStreetTextBox.Text;
				request.Address.SubdivisionCode = this.ShippingSubdivisionDropDownList.SelectedValue;

				Fenrotor.Globalization.Validation.ValidationResponse response = controller.Validate(method, request, this.PortalId);

				if (response.Approved)
				{
					if (response.Addresses.Count > 0)
					{
						this.ShippingCityTextBox.Text = response.Addresses[0].City;
						this.ShippingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
						this.ShippingStreetTextBox.Text = response.Addresses[0].Street;
						this.ShippingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
					};
				}
				else
				{
					string rollbackMessage = "";
					foreach (Fenrotor.Globalization.Validation.Address item in response.Addresses)
					{
						rollbackMessage += item.AddressSingleLine + Environment.NewLine;
					};

					if (method.ValidationSeverity == 3) // Error
					{
						throw new Exception(string.Format(Localization.GetString(GlobalResources.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, rollbackMessage));
					}
					else if (method.ValidationSeverity == 2) // Warning
					{
						log.Add(string.Format(Localization.GetString(GlobalResources.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), request.Address.AddressSingleLine, response.Message, rollbackMessage));
					};
				};

			}; // if method != null

			#endregion

			// Distinct removes repeats, so identical warnings for the same billing and shipping
			// address appear only once.
			if (log.Count > 0)
			{
				foreach (string message in log.Distinct())
				{
					this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, message, ModuleMessage.ModuleMessageType.YellowWarning));
				};
			};
		}

		private void ShowPurchaseOrder()
		{
			// The purchase order view hides payment methods completely.
			this.PurchaseOrderPanel.Visible = true;
			this.PaymentMethodsPanel.Visible = false;
		}

		private void ShowPaymentMethods()
		{
			// With payment methods shown, the purchase order panel stays visible only if
			// configuration enables the purchase order number.
			this.PurchaseOrderPanel.Visible = (Configuration.CheckoutPurchaseOrderNumberShow);
			this.PaymentMethodsPanel.Visible = true;
		}

		protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(Object sender, EventArgs e)
		{
			if (this.SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.PurchaseOrder)
			{
				this.ShowPaymentMethods();
			}
			else
			{
				this.ShowPurchaseOrder();
			};

			// After the panel switch, the summary, license and product displays are rebuilt and
			// the PayPal submit script is sent again for this postback.
			this.DisplaySalesOrderSummary();
			this.DisplayLicense();
			this.DisplayProducts();
			this.DisplaySalesOrderSummary();
			this.SendPaypalSubmitFunction();
		}

		protected void PaymentMethodRadioButtonList_SelectedIndexChanged(Object sender, EventArgs e)
		{
			// Each panel is visible only when the selected value parses to its number, 3 or 11; a
			// non-numeric value makes int.Parse throw.
			this.CreditCardPanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == 3;
			this.MolliePanel.Visible = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue) == 11;
			this.DisplaySalesOrderSummary();
			this.DisplayLicense();
			this.DisplayProducts();
			this.DisplaySalesOrderSummary();
			this.SendPaypalSubmitFunction();
		}

		protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(Object sender, EventArgs e)
		{
			// A new subdivision can change which shipping methods apply, so the list is reloaded.
			this.GetShippingMethods();
		}

		protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
		{
			// The billing postal code only affects shipping when shipping mirrors billing; the
			// copy must happen before the reload so the methods match the new code.
			if (this.SameAsBillingCheckBox.Checked)
			{
				this.CopyBillingToShipping();
				this.GetShippingMethods();
			};
		}

		protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
		{
			this.GetShippingMethods();
		}

		/// <summary>
		/// For table-type dynamic forms, takes the table row at the item's DataItemIndex from the
		/// rendered form. Labels of exactly type Label and validators come from the first cell, and
		/// every control comes from the second. Controls are gathered into lists first because
		/// adding a control to a placeholder removes it from its old parent, which would change the
		/// collection while it is being iterated.
		/// </summary>
		protected void DynamicFormListView_ItemCreated(Object sender, ListViewItemEventArgs e)
		{
			if (e.Item.ItemType == ListViewItemType.DataItem && this.dynamicFormCode != null && this.dynamicFormCode.Type == CodeType.Table)
				if (this.dynamicFormControl != null)
					if (this.dynamicFormControl.Controls.Count > 0)
					{
						PlaceHolder labelPlaceHolder = (PlaceHolder)e.Item.FindControl("LabelPlaceHolder");
						PlaceHolder validatorPlaceHolder = (PlaceHolder)e.Item.FindControl("ValidatorPlaceHolder");
						PlaceHolder controlsPlaceHolder = (PlaceHolder)e.Item.FindControl("ControlsPlaceHolder");

						List<System.Web.UI.Control> labels = new List<System.Web.UI.Control>();
						List<System.Web.UI.Control> validators = new List<System.Web.UI.Control>();
						List<System.Web.UI.Control> controls = new List<System.Web.UI.Control>();

						foreach (System.Web.UI.Control item in ((HtmlTable)this.dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
						{
							if (item.GetType() == typeof(Label))
							{
								labels.Add(item);
							}
							else if (item is BaseValidator)
							{
								validators.Add(item);
							}
						};

						foreach (System.Web.UI.Control control in ((HtmlTable)this.dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
						{
							controls.Add(control);
						};

						foreach (var control in labels)
						{
							labelPlaceHolder.Controls.Add(control);
						};

						foreach (var control in validators)
						{
							validatorPlaceHolder.Controls.Add(control);
						};

						foreach (var control in controls)
						{
							controlsPlaceHolder.Controls.Add(control);
						};
					};
		}
	}
}
