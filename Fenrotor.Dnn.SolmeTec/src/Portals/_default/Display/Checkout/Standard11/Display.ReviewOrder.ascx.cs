/*
 * Drives the review step of a checkout page: it checks what the buyer entered, saves it onto the
 * sales order and enables the place-order button only when the order passes the checkout check.
 * The review button first checks the VAT number and that shipping options exist. It then runs
 * ValidateSalesOrder, which checks the account name and email, validates both addresses, decides
 * which DNN user owns the order, sets the shipping and handling methods, stores the dynamic form
 * answers and saves the order. The selection-change handlers switch the visible panels and re-run
 * the address, shipping, handling and payment refresh methods. The salesOrder and user fields
 * carry state between these methods, and every failure in the review path ends up as text in
 * SummaryLabel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Net;
using Fenrotor.Web.UI.DynamicControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.UI.WebControls;
using Address = Fenrotor.Globalization.Validation.Address;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
	public partial class Display : StorefrontPortalModuleBase
	{
        #region Constructor

        /// <summary>
        /// Both controllers live for the whole request; salesOrderController is used later by
        /// ValidateSalesOrder both to save the order and to run the checkout availability check.
        /// </summary>
        public Display()
        {
            salesOrderController = new SalesOrderController();
            listController = new ListController();
        }

        #endregion

        #region Event Handlers

        protected void ReviewOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            // When the page validators fail, nothing is saved and the place-order button keeps
            // whatever state it already had.
            if (!Page.IsValid)
            {
                return;
            }

            try
            {
                // The VAT check runs only when all three conditions hold; for example, a billing
                // country outside the EU skips it even when a number was typed.
                if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue))
                {
                    if (!new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                    {
                        SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, FilePaths.LocalSharedResourceFile);
                        return;
                    }
                }

                // An empty shipping list would leave SelectedValue as an empty string, so the
                // int.Parse in ValidateSalesOrder would throw; stopping here shows a readable
                // message instead.
                if (ShippingMethodPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                {
                    SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, FilePaths.LocalSharedResourceFile); 
                    return;
                }

                ValidateSalesOrder();

                ValidateMarkets();

                Util.ResetScrollPosition(Page);
            }
            catch (Exception exc)
            {
                // Errors from deeper calls land here, including the address validation exception
                // raised for Error severity, so that exception's localized text becomes the
                // visible summary.
                SummaryLabel.Text = exc.Message;
                Exceptions.ProcessModuleLoadException(this, exc, false);
            }
        }

        /// <summary>
        /// Purchase-order mode always hides the payment methods, while payment mode shows them and
        /// may also show the PO number field. The refresh sequence that follows matches the one in
        /// PaymentMethodRadioButtonList_SelectedIndexChanged, so keep the two in step when changing
        /// either.
        /// </summary>
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.Payment)
            {
                ShowPaymentMethods();
            }
            else
            {
                ShowPurchaseOrder();
            }

            UpdateAddresses();

            ValidateShippingMethod();

            ValidateHandlingMethod();

            UpdateAddresses();

            ValidatePaymentMethods();
        }

        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected value must be numeric or int.Parse throws; 3 shows the credit card
            // panel, 11 shows the Mollie panel, and any other value hides both.
            CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 3;
            MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 11;

            UpdateAddresses();

            ValidateShippingMethod();

            ValidateHandlingMethod();

            UpdateAddresses();

            ValidatePaymentMethods();
        }

        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateShippingMethods();
        }

        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            // A billing postal code matters for shipping only when shipping mirrors billing. The
            // address is copied first so that the shipping methods are recalculated from the new
            // code.
            if (SameAsBillingCheckBox.Checked)
            {
                UpdateShippingFromBilling();
                UpdateShippingMethods();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateShippingMethods();
        }

        /// <summary>
        /// Moves the controls of the generated dynamic form into this list item's placeholders. The
        /// data item index selects the table row: cell 0 supplies the labels and validators, and
        /// cell 1 supplies every input. The row count has to match the bound items or the Rows
        /// indexer throws.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                if (dynamicFormCode != null && dynamicFormCode.Type == CodeType.Html)
                {
                    if (dynamicFormControl != null && dynamicFormControl.Controls.Count > 0)
                    {
                        PlaceHolder labelPlaceHolder = (PlaceHolder)e.Item.FindControl("LabelPlaceHolder");
                        PlaceHolder validatorPlaceHolder = (PlaceHolder)e.Item.FindControl("ValidatorPlaceHolder");
                        PlaceHolder inputPlaceHolder = (PlaceHolder)e.Item.FindControl("InputPlaceHolder");

                        // Controls are gathered into lists before being moved, because adding a
                        // control to another Controls collection removes it from its old parent,
                        // which would alter the collection being enumerated.
                        List<Control> labels = new List<Control>();
                        List<Control> validators = new List<Control>();
                        List<Control> inputs = new List<Control>();

                        int dataItemIndex = ((ListViewDataItem)e.Item).DataItemIndex;

                        foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[dataItemIndex].Cells[0].Controls)
                        {
                            // This is an exact type match, so a subclass of Label is not
                            // collected; any control in cell 0 that is neither a Label nor a
                            // validator is also left in the table.
                            if (control.GetType() == typeof(Label))
                            {
                                labels.Add(control);
                            }
                            else if (control is BaseValidator)
                            {
                                validators.Add(control);
                            }
                        }

                        foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[dataItemIndex].Cells[1].Controls)
                        {
                            inputs.Add(control);
                        }

                        foreach (var label in labels)
                        {
                            labelPlaceHolder.Controls.Add(label);
                        }

                        foreach (var validator in validators)
                        {
                            validatorPlaceHolder.Controls.Add(validator);
                        }

                        foreach (var input in inputs)
                        {
                            inputPlaceHolder.Controls.Add(input);
                        }
                    }
                }
            }
        }

        #endregion
        
        #region Private Methods

        private void ValidateSalesOrder()
        {
            // Shipping is copied from billing before anything is checked, so address validation
            // and the shipping method both see the final values.
            if (SameAsBillingCheckBox.Checked)
            {
                UpdateShippingFromBilling();
            }

			//Validate the account name, email format and check for duplicates.
			bool isAccountValid = true;
			AccountController accountController = new AccountController();

			// The account name is built as first and last name joined by a space; for example,
			// "Ann" with an empty last name is validated as "Ann ".
			if (!accountController.Validate(IntegrationKeys.CoreAccountModuleKey, GroupNames.Account, BillingFirstNameTextBox.Text + " " + BillingLastNameTextBox.Text, null, null, PortalId, false))
			{
				SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_InvalidAccountName, FilePaths.LocalSharedResourceFile).Replace(this.LocalResourceFile, FilePaths.LocalSharedResourceFile);
				isAccountValid = false;
			}
			else
			{
				if (accountController.IsValidEmail(BillingEmailTextBox.Text))
				{
					List<Account> accounts = accountController.GetByEmail(IntegrationKeys.CoreAccountModuleKey, GroupNames.Billing, BillingEmailTextBox.Text);

					// An email already used by a billing account blocks only anonymous buyers; a
					// logged-in user passes even when matches exist.
					if (accounts.Count == 0 || IsLoggedIn)
					{
						isAccountValid = true;
					}
					else
					{
						// The class is reset before the error class is appended, so repeated
						// failed reviews do not stack "ValidationError" several times.
						BillingEmailTextBox.CssClass = "NormalTextBox";
						BillingEmailTextBox.CssClass += " ValidationError";

						SummaryLabel.Text = string.Format(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_EmailAlreadyInUse, FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(BillingEmailTextBox.Text));
						isAccountValid = false;
					}
				}
				else
				{
					BillingEmailTextBox.CssClass = "NormalTextBox";
					BillingEmailTextBox.CssClass += " ValidationError";

					SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString("Message_EmailAddressIsNotValid", FilePaths.LocalSharedResourceFile);
					isAccountValid = false;
				}
			}

			// When the account check fails, the addresses are not validated and the order is not
			// updated.
			if (isAccountValid)
			{
				ValidateAddresses();

                // A negative UserId means the buyer is not logged in. A guest already held in the
                // user field gets its profile refreshed from the billing fields; otherwise a new
                // guest is created.
                if (UserId < 0)
                {
                    if (user != null)
                    {
                        Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, PortalSettings);
                    }
                    else
                    {
                        // A missing affiliate cookie maps to Null.NullInteger; a non-numeric
                        // cookie value makes int.Parse throw, which the click handler reports.
                        int affiliateId = Request.Cookies[CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);

                        user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, affiliateId, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

                        if (user == null)
                        {
                            throw new Exception("Customer could not be created in membership");
                        }
                    }
                }
                else
                {
                    user = UserInfo;
                }

                ValidateCustomAttributes();

                // Orders that need no shipping have both shipping fields cleared, so a method
                // chosen earlier does not stay on the order.
                if (salesOrder.RequireShipping)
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

                HandlingMethod handlingMethod = new HandlingMethodController().GetActiveHandlingMethod(PortalId, salesOrder.SellerID);
                // When the seller has no active handling method, HandlingMethodID is stored as
                // null.
                salesOrder.HandlingMethodID = handlingMethod != null ? handlingMethod.HandlingMethodID : (int?)null;

                XElement dynamicFormResult = new XElement("result");

                // With DisplayMode "Checkout", LayoutMode "Standard11" and PortalId 0, the path
                // ends in "\Display.Checkout\Standard11\Resources\0\"; the backslash separators
                // assume a Windows file system.
                string path = Request.MapPath(FilePaths.ModuleFolder) + @"\Display." + DisplayMode + @"\" + LayoutMode + @"\Resources\" + PortalId + @"\";

                // Answers from the list view layout and from the placeholder layout are merged
                // into the one "result" element.
                DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, path);
                DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, path);

                salesOrder.DynamicFormResult = dynamicFormResult;

                // The order is saved with the shipping, handling and form values before the
                // checkout check runs.
                salesOrderController.Update(salesOrder);

				XElement externalFaultsXml = null;
                // The check fills externalFaultsXml through the ref parameter; on failure its
                // localized text replaces the summary and ordering stays disabled.
                if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref externalFaultsXml))
                {
                    PlaceOrderDnnRadButton.Enabled = true;
                }
                else
                {
                    SummaryLabel.Text = ContentLocale.GetValue(externalFaultsXml);
                    PlaceOrderDnnRadButton.Enabled = false;
                }
            }
        }

		/// <summary>
		/// Billing and shipping are each checked against the validation method configured for their
		/// country, and a country with no method is skipped. An approved response with suggestions
		/// overwrites the fields with the first one. A rejection with Error severity throws, which
		/// stops ValidateSalesOrder before any user is created. A rejection with Warning severity
		/// only queues a message, and rejections with other severities are ignored.
		/// </summary>
		private void ValidateAddresses()
		{
            // Check the Billing destination against any configured AddressValidationMethods.
            List<string> facts = new List<string>();
            AddressValidationMethodController validationMethodController = new AddressValidationMethodController();
            AddressValidationMethod validationMethod = validationMethodController.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);
            if (validationMethod != null)
            {
                ValidationRequest validationRequest = new ValidationRequest();

                validationRequest.Address.City = BillingCityTextBox.Text;
                validationRequest.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = BillingPostalCodeTextBox.Text;
                validationRequest.Address.Street = BillingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;

                ValidationResponse validationResponse = validationMethodController.Validate(validationMethod, validationRequest, PortalId);

                if (validationResponse.Approved)
                {
                    if (validationResponse.Addresses.Count > 0)
                    {
                        BillingCityTextBox.Text = validationResponse.Addresses[0].City;
                        BillingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                        BillingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                        BillingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Each suggestion is HTML-encoded before the line breaks are added, because
                    // the text is later written into a label as markup.
                    string suggestions = "";
                    foreach (Address address in validationResponse.Addresses)
                    {
                        suggestions = suggestions + System.Web.HttpUtility.HtmlEncode(address.AddressSingleLine) + "<br />";
                    }

                    if (validationMethod.ValidationSeverity == ValidationSeverity.Error)
                    {
                        throw new Exception(string.Format(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(validationResponse.Message), suggestions));
                    }
                    else if (validationMethod.ValidationSeverity == ValidationSeverity.Warning)
                    {
                        facts.Add(string.Format(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(validationResponse.Message), suggestions));
                    }
                }
            }

            // Check the Shipping destination against any configured AddressValidationMethods.
            validationMethod = validationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);
            if (validationMethod != null)
            {
                ValidationRequest validationRequest = new ValidationRequest();

                validationRequest.Address.City = ShippingCityTextBox.Text;
                validationRequest.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                validationRequest.Address.Street = ShippingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                ValidationResponse validationResponse = validationMethodController.Validate(validationMethod, validationRequest, PortalId);

                if (validationResponse.Approved)
                {
                    if (validationResponse.Addresses.Count > 0)
                    {
                        ShippingCityTextBox.Text = validationResponse.Addresses[0].City;
                        ShippingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                        ShippingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                        ShippingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    string suggestions = "";
                    foreach (Address address in validationResponse.Addresses)
                    {
                        suggestions = suggestions + System.Web.HttpUtility.HtmlEncode(address.AddressSingleLine) + "<br />";
                    }
                    if (validationMethod.ValidationSeverity == ValidationSeverity.Error)
                    {
                        throw new Exception(string.Format(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(validationResponse.Message), suggestions));
                    }
                    else if (validationMethod.ValidationSeverity == ValidationSeverity.Warning)
                    {
                        facts.Add(string.Format(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(validationResponse.Message), suggestions));
                    }
                }
            }

            // Distinct drops the duplicate warning that appears when shipping equals billing and
            // both are rejected. The text is appended with +=, so any earlier summary text stays
            // in front of it.
            foreach (string fact in facts.Distinct())
            {
                SummaryLabel.Text += fact + "<br />";
            }
		}

        private void ShowPurchaseOrder()
        {
            PurchaseOrderPanel.Visible = true;
            PaymentMethodsPanel.Visible = false;
        }

        private void ShowPaymentMethods()
        {
            // In payment mode the purchase-order number field stays visible only when
            // configuration asks for it.
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            PaymentMethodsPanel.Visible = true;
        }
        #endregion
    }
}
