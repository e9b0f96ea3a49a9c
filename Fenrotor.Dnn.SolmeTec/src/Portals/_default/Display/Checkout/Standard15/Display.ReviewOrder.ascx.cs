/*
 * Code-behind for the checkout review step. The review button checks validators, an EU business
 * tax number and whether shipping methods exist. ProcessOrder then validates the addresses,
 * resolves or creates the customer account, optionally saves address-book entries, and puts the
 * shipping, handling and dynamic form data on the sales order. It saves the order and enables or
 * disables the place-order button from the checkout availability check. Other postback handlers
 * refresh the shipping method list and the payment panels, and the list view handler moves
 * generated form controls into each row's placeholders. The methods share this.user,
 * this.salesOrder and the dynamic form fields of the class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Gateway;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.DynamicControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Display" /> class.
        /// </summary>
        public Display()
            : base()
        {
            // One controller instance serves both the save and the checkout availability check
            // inside ProcessOrder.
            this.salesOrderController = new SalesOrderController();
            this.listController = new ListController();
        }

        /// <summary>
        /// Does nothing unless every page validator passed. Any exception thrown in the try block,
        /// including an address validation failure, ends the review: its message goes to the
        /// summary label and the exception is handed to DNN's module exception processing.
        /// </summary>
        protected void ReviewOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    // The VAT check runs only when all four conditions hold: the setting is on, a
                    // number was typed, the billing country is in the EU, and the number fails
                    // validation. An empty number or a non-EU country skips it.
                    if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(this.BusinessTaxNumberTextBox.Text) && Fenrotor.Globalization.Union.IsEuropeanUnion(this.BillingCountryDropDownList.SelectedValue) && !new TaxClassController().ValidateEuropeVATNumber(this.BusinessTaxNumberTextBox.Text))
                    {
                        SummaryLabel.Text = Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                        return;
                    }

                    // ProcessOrder parses the selected shipping method id when the order needs
                    // shipping, so a visible but empty list is refused here with a message
                    // instead.
                    if (ShippingMethodPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                    {
                        SummaryLabel.Text = Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ShippingMethodsUndefined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);
                        return;
                    }

                    // Page status is refreshed after ProcessOrder, so it reflects the saved order
                    // and the place-order button state just set.
                    ProcessOrder();
                    UpdatePageStatus();
                    Util.ResetScrollPosition(this.Page);
                }
                catch (Exception ex)
                {
                    // The raw exception message is shown, which carries the localized text built
                    // in VerifyBillingAddress.
                    this.SummaryLabel.Text = ex.Message;
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }

        private void ProcessOrder()
        {
            // The copy runs first so that shipping address validation and the shipping save below
            // see the billing values.
            if (this.SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShipping();
            }

            // May throw on an Error-severity result, which stops before any account is created or
            // updated. It may also overwrite the address fields with corrected values, so every
            // later step uses the corrected text.
            VerifyBillingAddress();
            // A negative UserId means nobody is logged in, so the order belongs to a guest
            // account.
            if (UserId < 0)
            {
                // A guest user already held in this.user is updated with the current billing data
                // instead of creating another account.
                if (this.user != null)
                {
                    Util.UpdateUserProfile(
                        this.user,
                        this.BillingFirstNameTextBox.Text,
                        this.BillingLastNameTextBox.Text,
                        this.BillingStreetTextBox.Text,
                        this.BillingCityTextBox.Text,
                        this.BillingCountryDropDownList.SelectedValue,
                        this.BillingSubdivisionDropDownList.SelectedValue,
                        this.BillingPostalCodeTextBox.Text,
                        this.BillingEmailTextBox.Text,
                        this.BillingPhoneTextBox.Text,
                        System.Threading.Thread.CurrentThread.CurrentCulture.Name,
                        PortalSettings);
                }
                else
                {
                    // A missing affiliate cookie gives Null.NullInteger. A non-numeric cookie
                    // value makes int.Parse throw, and the click handler's catch reports it.
                    int affiliateID = Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID].Value);
                    this.user = Util.CreateGuestUser(
                        this.BillingFirstNameTextBox.Text,
                        this.BillingLastNameTextBox.Text,
                        this.BillingStreetTextBox.Text,
                        this.BillingCityTextBox.Text,
                        this.BillingCountryDropDownList.SelectedValue,
                        this.BillingSubdivisionDropDownList.SelectedValue,
                        this.BillingPostalCodeTextBox.Text,
                        this.BillingEmailTextBox.Text,
                        this.BillingPhoneTextBox.Text,
                        System.Threading.Thread.CurrentThread.CurrentCulture.Name,
                        affiliateID,
                        PortalSettings,
                        Configuration.CheckoutAnonymousAccountReuse);
                    // Guest creation can return null; throwing here keeps the address saves below
                    // from dereferencing a null user.
                    if (this.user == null)
                    {
                        throw new Exception("Validate billing address first");
                    }
                }
            }
            else
            {
                // A logged-in customer always checks out as the current user. The profile is only
                // overwritten when the customer ticks the update box.
                this.user = UserInfo;
                if (this.UpdateUserProfileCheckBox.Checked)
                {
                    Util.UpdateUserProfile(
                        this.user,
                        this.BillingFirstNameTextBox.Text,
                        this.BillingLastNameTextBox.Text,
                        this.BillingStreetTextBox.Text,
                        this.BillingCityTextBox.Text,
                        this.BillingCountryDropDownList.SelectedValue,
                        this.BillingSubdivisionDropDownList.SelectedValue,
                        this.BillingPostalCodeTextBox.Text,
                        this.BillingEmailTextBox.Text,
                        this.BillingPhoneTextBox.Text,
                        System.Threading.Thread.CurrentThread.CurrentCulture.Name,
                        this.PortalSettings);
                }
            }

            // this.user is set on every path above, so its UserID can key the saved address.
            if (this.SaveBillingUserAddressCheckBox.Checked)
            {
                SaveUserAddress(
                    this.user.UserID,
                    this.BillingFirstNameTextBox.Text,
                    this.BillingLastNameTextBox.Text,
                    this.BillingCompanyTextBox.Text,
                    this.BillingStreetTextBox.Text,
                    this.BillingCityTextBox.Text,
                    this.BillingCountryDropDownList.SelectedValue,
                    this.BillingSubdivisionDropDownList.SelectedValue,
                    this.BillingPostalCodeTextBox.Text,
                    this.BillingEmailTextBox.Text,
                    this.BillingPhoneTextBox.Text);
            }

            // A separate shipping address is saved only when it differs from billing. When it
            // mirrors billing, the billing save already covers it.
            if (!this.SameAsBillingCheckBox.Checked && this.SaveShippingUserAddressCheckBox.Checked)
            {
                SaveUserAddress(
                    this.user.UserID,
                    this.ShippingFirstNameTextBox.Text,
                    this.ShippingLastNameTextBox.Text,
                    this.ShippingCompanyTextBox.Text,
                    this.ShippingStreetTextBox.Text,
                    this.ShippingCityTextBox.Text,
                    this.ShippingCountryDropDownList.SelectedValue,
                    this.ShippingSubdivisionDropDownList.SelectedValue,
                    this.ShippingPostalCodeTextBox.Text,
                    this.ShippingEmailTextBox.Text,
                    this.ShippingPhoneTextBox.Text);
            }

            LoadSalesOrder();
            if (salesOrder.RequireShipping)
            {
                // int.Parse throws when nothing is selected. The click handler's empty-list check
                // covers this only while the shipping panel is visible.
                var shippingMethod = new ShippingMethodController().GetShippingMethod(int.Parse(ShippingMethodDropDownList.SelectedValue));
                this.salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                this.salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
            }
            else
            {
                // Orders that need no shipping have both shipping fields cleared, so a method
                // chosen earlier does not persist.
                this.salesOrder.ShippingMethodID = null;
                this.salesOrder.ShippingUniversalServiceName = null;
            }

            var handlingMethodActive = new HandlingMethodController().GetActiveHandlingMethod(PortalId, this.salesOrder.SellerID);
            // No active handling method for this portal and seller leaves HandlingMethodID null.
            this.salesOrder.HandlingMethodID = handlingMethodActive == null ? (int?)null : handlingMethodActive.HandlingMethodID;

            // Answers from both the list view and the placeholder are gathered into one Result
            // element, which becomes the order's DynamicFormResult.
            var dynamicFormResult = new XElement("Result");
            // With PortalId 3 the folder is the mapped module folder plus "\SolmeTec3\Xml\".
            var pathModules = Request.MapPath(FilePaths.ModuleFolder) + @"\SolmeTec" + this.PortalId + @"\Xml\";
            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, pathModules);
            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, pathModules);
            this.salesOrder.DynamicFormResult = dynamicFormResult;

            // The order is saved before the availability check, so the chosen shipping, handling
            // and form data are stored even when checkout is refused.
            this.salesOrderController.Update(this.salesOrder);

            XElement validationXmlDocument = null;

            // On refusal the check fills validationXmlDocument by ref, and its localized text
            // becomes the summary message.
            if (this.salesOrderController.IsAvailableForCheckout(salesOrder, user, this.Request.UserHostAddress, this.PortalId, ref validationXmlDocument))
            {
                PlaceOrderDnnRadButton.Enabled = true;
            }
            else
            {
                this.SummaryLabel.Text = ContentLocale.GetValue(validationXmlDocument);
                PlaceOrderDnnRadButton.Enabled = false;
            }
        }

        /// <summary>
        /// A billing postal code change affects shipping rates only when shipping mirrors billing.
        /// The copy must come first so the rate lookup sees the new code.
        /// </summary>
        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            if (this.SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShipping();
                GetShippingMethodList();
            }
        }

        /// <summary>
        /// Any change to the shipping postal code can change which methods and rates apply, so the
        /// list is rebuilt.
        /// </summary>
        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            GetShippingMethodList();
        }

        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            GetShippingMethodList();
        }

        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The payment value shows the payment methods. Any other value hides them and always
            // shows the purchase order panel.
            if (this.SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.Payment)
            {
                ShowPaymentOptions();
            }
            else
            {
                ShowNoPaymentOptions();
            }

            // After the panels are switched, the payment method is updated, then both field sets
            // are configured, then the page is validated.
            UpdatePaymentMethod();
            ConfigureCreditCardFields();
            ConfigureMollieFields();

            UpdatePaymentMethod();
            ValidateOrderPage();
        }

        /// <summary>
        /// Shows at most one of the two panels, chosen by comparing the selected value as a
        /// PaymentMethodType number. A missing or non-numeric selection makes int.Parse throw.
        /// </summary>
        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.CreditCard;
            this.MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.Mollie;

            UpdatePaymentMethod();
            ConfigureCreditCardFields();
            ConfigureMollieFields();

            UpdatePaymentMethod();
            ValidateOrderPage();
        }

        /// <summary>
        /// Acts only on data items, and only when a dynamic form code exists, is of the Dynamic
        /// type and has generated controls. Each list row then takes the controls of the generated
        /// table row with the same DataItemIndex.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem && this.dynamicFormCode != null && this.dynamicFormCode.Type == CodeType.Dynamic && this.dynamicFormControl != null && this.dynamicFormControl.Controls.Count > 0)
            {
                var promptPlaceHolder = (PlaceHolder)e.Item.FindControl("PromptPlaceHolder");
                var valuePlaceHolder = (PlaceHolder)e.Item.FindControl("ValuePlaceHolder");
                var validatorPlaceHolder = (PlaceHolder)e.Item.FindControl("ValidatorPlaceHolder");

                var labels = new List<Control>();
                var validators = new List<Control>();
                var inputs = new List<Control>();
                // Cell 0 of the row holds prompts and validators. The exact-type test picks plain
                // Labels only, so subclasses of Label are neither labels nor validators here and
                // stay in the cell.
                foreach (Control c in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                {
                    if (c.GetType() == typeof(Label))
                    {
                        labels.Add(c);
                    }
                    else if (c is BaseValidator)
                    {
                        validators.Add(c);
                    }
                }
                // Cell 1 holds the input controls; all of them are moved to the value placeholder.
                foreach (Control c in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                {
                    inputs.Add(c);
                }

                // Controls are collected first and moved afterwards, because adding a control to a
                // new parent removes it from the cell's Controls collection being enumerated.
                labels.ForEach(delegate(Control label)
                {
                    promptPlaceHolder.Controls.Add(label);
                });
                validators.ForEach(delegate(Control validator)
                {
                    validatorPlaceHolder.Controls.Add(validator);
                });
                inputs.ForEach(delegate(Control input)
                {
                    valuePlaceHolder.Controls.Add(input);
                });
            }
        }

        /// <summary>
        /// Despite its name, this checks both the billing and the shipping address, each against
        /// the validation method configured for its country in this portal. Both blocks follow the
        /// same steps.
        /// </summary>
        private void VerifyBillingAddress()
        {
            var validationMessages = new List<string>();

            var addressValidationMethodController = new AddressValidationMethodController();

            // Countries without a configured method skip validation entirely.
            var addressValidationMethod = addressValidationMethodController.GetSingleByCountry(this.PortalId, this.BillingCountryDropDownList.SelectedValue);
            if (addressValidationMethod != null)
            {
                var validationRequest = new ValidationRequest();
                validationRequest.Address.City = this.BillingCityTextBox.Text;
                validationRequest.Address.CountryCode = this.BillingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = this.BillingPostalCodeTextBox.Text;
                validationRequest.Address.Street = this.BillingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = this.BillingSubdivisionDropDownList.SelectedValue;

                var result = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, this.PortalId);
                if (result.Approved)
                {
                    // An approved result with candidates replaces the typed fields with the first
                    // candidate. An approved result with no candidates leaves them unchanged.
                    if (result.Addresses.Count > 0)
                    {
                        this.BillingCityTextBox.Text = result.Addresses[0].City;
                        this.BillingPostalCodeTextBox.Text = result.Addresses[0].PostalCode;
                        this.BillingStreetTextBox.Text = result.Addresses[0].Street;
                        this.BillingSubdivisionDropDownList.SelectedValue = result.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Candidates are HTML-encoded and joined with <br /> line breaks, because the
                    // text is shown as markup in the summary label.
                    var suggestions = "";
                    foreach (var suggestion in result.Addresses)
                    {
                        suggestions += System.Web.HttpUtility.HtmlEncode(suggestion.AddressSingleLine) + "<br />";
                    }

                    // Error severity stops the order by throwing. Warning severity only collects a
                    // message. Any other severity value ignores the failed result.
                    if (addressValidationMethod.ValidationSeverity == (int)Severity.Error)
                    {
                        throw new System.Exception(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(result.Message), suggestions));
                    }
                    else if (addressValidationMethod.ValidationSeverity == (int)Severity.Warning)
                    {
                        validationMessages.Add(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(result.Message), suggestions));
                    }
                }
            }

            // The shipping check mirrors the billing check above, using the shipping fields and
            // the shipping country's method.
            addressValidationMethod = addressValidationMethodController.GetSingleByCountry(this.PortalId, this.ShippingCountryDropDownList.SelectedValue);
            if (addressValidationMethod != null)
            {
                var validationRequest = new ValidationRequest();
                validationRequest.Address.City = this.ShippingCityTextBox.Text;
                validationRequest.Address.CountryCode = this.ShippingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = this.ShippingPostalCodeTextBox.Text;
                validationRequest.Address.Street = this.ShippingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = this.ShippingSubdivisionDropDownList.SelectedValue;

                var result = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, this.PortalId);
                if (result.Approved)
                {
                    if (result.Addresses.Count > 0)
                    {
                        this.ShippingCityTextBox.Text = result.Addresses[0].City;
                        this.ShippingPostalCodeTextBox.Text = result.Addresses[0].PostalCode;
                        this.ShippingStreetTextBox.Text = result.Addresses[0].Street;
                        this.ShippingSubdivisionDropDownList.SelectedValue = result.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    var suggestions = "";
                    foreach (var suggestion in result.Addresses)
                    {
                        suggestions += System.Web.HttpUtility.HtmlEncode(suggestion.AddressSingleLine) + "<br />";
                    }

                    if (addressValidationMethod.ValidationSeverity == (int)Severity.Error)
                    {
                        throw new System.Exception(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(result.Message), suggestions));
                    }
                    else if (addressValidationMethod.ValidationSeverity == (int)Severity.Warning)
                    {
                        validationMessages.Add(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), System.Web.HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), System.Web.HttpUtility.HtmlEncode(result.Message), suggestions));
                    }
                }
            }

            // Distinct keeps a warning shown once when billing and shipping produce the same text,
            // as happens after copying billing to shipping. Messages are appended to whatever the
            // label already holds.
            foreach (var message in validationMessages.Distinct())
            {
                this.SummaryLabel.Text += message + "<br />";
            }
        }

        private void ShowPaymentOptions()
        {
            // With payment chosen, the purchase order panel follows the configuration setting
            // rather than always showing.
            this.PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            this.PaymentMethodsPanel.Visible = true;
        }

        private void ShowNoPaymentOptions()
        {
            this.PurchaseOrderPanel.Visible = true;
            this.PaymentMethodsPanel.Visible = false;
        }
    }
}
