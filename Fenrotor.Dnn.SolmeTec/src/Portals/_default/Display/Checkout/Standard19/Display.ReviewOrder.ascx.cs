/*
 * Handles the checkout review page's postbacks. The review button runs its checks in a fixed
 * order: business tax number, shipping method presence, billing-to-shipping copy, address
 * validation, sales order setup, then collection. Any exception on that path becomes a red module
 * message. These methods share the page's `user`, `salesOrder` and `salesOrderController` fields,
 * the `MessagePlaceHolder`, and two ViewState keys that hold the last validated billing and
 * shipping requests. The method-choice handlers switch panels and then refresh tax, summary and
 * related actions. The payment profile handlers list a signed-in user's stored payments and start
 * creating new ones through the gateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Skins;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Gateway;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Globalization.Validation;
using Fenrotor.Shipping;
using Fenrotor.Globalization;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers
        /// <summary>
        /// Checks billing and then shipping against the validation method set for each address's
        /// country. An approved response with suggestions writes the first suggestion back into the
        /// form. A rejection at severity 3 throws, and severity 2 adds a warning. Returns false
        /// only when CheckoutPageViewMode is 1 and at least one warning was collected.
        /// </summary>
        bool AddressesValidated()
        {
            //Instantiate messages
            List<string> messages = new List<string>();

            //Instantiate address validation method controller
            Fenrotor.Business.Fenrotor.SolmeTec.AddressValidationMethodController addressValidationMethodController = new Fenrotor.Business.Fenrotor.SolmeTec.AddressValidationMethodController();
            // A null result means the billing country has no validation method, so the billing
            // address is not checked at all.
            Fenrotor.Business.Fenrotor.SolmeTec.AddressValidationMethod addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);

            //Validate billing address if address validation method set
            if (addressValidationMethod != null)
            {
                //Configure validation request
                Fenrotor.Globalization.Validation.ValidationRequest validationRequest = new Fenrotor.Globalization.Validation.ValidationRequest();
                validationRequest.Address.City = BillingCityTextBox.Text;
                validationRequest.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = BillingPostalCodeTextBox.Text;
                validationRequest.Address.Street = BillingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;

                //Validate address only if different from previously validated addresses
                Fenrotor.Globalization.Validation.ValidationRequest previousValidationRequest = (ValidationRequest)ViewState["BillingValidationRequest"];
                // The service is skipped when the new request compares equal to the one stored in
                // ViewState. That request is only stored at severity 2. So a warned address blocks
                // the first click in view mode 1, and resubmitting it unchanged passes because the
                // stored request now matches.
                if (previousValidationRequest == null || validationRequest.CompareTo(previousValidationRequest) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, PortalId);
                    if (validationResponse.Approved)
                    {
                        // An approved response with no suggested addresses leaves the form fields
                        // exactly as the user typed them.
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
                        // Each suggested address is HTML-encoded and ended with a line break,
                        // giving the text for the message's third format argument. An empty
                        // suggestion list gives an empty string.
                        string alternativeAddresses = "";
                        foreach (Fenrotor.Globalization.Validation.Address address in validationResponse.Addresses)
                            alternativeAddresses += HttpUtility.HtmlEncode(address.AddressSingleLine) + "<br />";
                        // Format arguments are the encoded entered address, the service message
                        // and the alternatives list. The thrown exception's text is what the
                        // review handler's catch block shows. Severities other than 2 and 3
                        // neither throw nor warn.
                        if (addressValidationMethod.ValidationSeverity == 3) // Error
                            throw new Exception(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), validationResponse.Message, alternativeAddresses));
                        if (addressValidationMethod.ValidationSeverity == 2) // Warning
                            messages.Add(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), validationResponse.Message, alternativeAddresses));
                    }
                }

                //Set validation view state if warning level which requires revalidation every time the page is postback (including when the page refreshes)
                if (addressValidationMethod.ValidationSeverity == 2)
                    this.ViewState["BillingValidationRequest"] = validationRequest;
            }

            //Validate shipping address
            addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);
            if (addressValidationMethod != null)
            {
                //Configure validation request
                Fenrotor.Globalization.Validation.ValidationRequest validationRequest = new Fenrotor.Globalization.Validation.ValidationRequest();
                validationRequest.Address.City = ShippingCityTextBox.Text;
                validationRequest.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                validationRequest.Address.Street = ShippingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                //Validate address only if different from previously validated addresses
                Fenrotor.Globalization.Validation.ValidationRequest previousValidationRequest = (ValidationRequest)ViewState["ShippingValidationRequest"];
                if (previousValidationRequest == null || validationRequest.CompareTo(previousValidationRequest) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, PortalId);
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
                        string alternativeAddresses = "";
                        foreach (Fenrotor.Globalization.Validation.Address address in validationResponse.Addresses)
                            alternativeAddresses += HttpUtility.HtmlEncode(address.AddressSingleLine) + "<br />";
                        if (addressValidationMethod.ValidationSeverity == 3) // Error
                            throw new Exception(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), validationResponse.Message, alternativeAddresses));
                        if (addressValidationMethod.ValidationSeverity == 2) // Warning
                            messages.Add(string.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), HttpUtility.HtmlEncode(validationRequest.Address.AddressSingleLine), validationResponse.Message, alternativeAddresses));
                    }
                }

                //Set validation view state if warning level which requires revalidation every time the page is postback (including when the page refreshes)
                if (addressValidationMethod.ValidationSeverity == 2)
                    this.ViewState["ShippingValidationRequest"] = validationRequest;
            }

            //Loop through messages
            foreach (string message in messages.Distinct())
            {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
            }

            //Check if warnings exist
            if (Configuration.CheckoutPageViewMode == 1 && messages.Count > 0)
                return false;

            return true;
        }


        /// <summary>
        /// Makes sure a user exists, optionally updates the profile, saves chosen addresses and
        /// persists the order. In view mode 2 it also enables or disables the place-order button
        /// based on the availability check.
        /// </summary>
        void ConfigureSalesOrder()
        {
            //Create a new guest user if none are logged in
            if (user.UserID <= 0)
            {
                // A missing affiliate cookie gives Null.NullInteger. A non-numeric cookie value
                // makes int.Parse throw, and the review handler's catch block reports it.
                int affiliateId = Request.Cookies[CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);
                // The new guest replaces `user`, so the address inserts and the checks below use
                // its UserID.
                user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text,
                    BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, affiliateId, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

                //Check if the create operation succeeded
                if (user == null)
                    throw new Exception("User creation failed.");
            }
            else if (UpdateUserProfileCheckBox.Checked)
            {
                //Update the user profile with the user billing information
                Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text,
                    BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, PortalSettings);
            }

            //Save billing user address
            if (SaveBillingUserAddressCheckBox.Checked)
            {
                // Runs after any guest creation, so `user.UserID` is always a real ID here, never
                // the anonymous value.
                InsertUserAddress(user.UserID, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingCompanyTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text,
                    BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text);
            }

            //Save shipping user address if different than billing
            if (!SameAsBillingCheckBox.Checked && SaveShippingUserAddressCheckBox.Checked)
            {
                // Shipping is only saved separately when it is not a copy of billing, which avoids
                // inserting the same address twice.
                InsertUserAddress(user.UserID, ShippingFirstNameTextBox.Text, ShippingLastNameTextBox.Text, ShippingCompanyTextBox.Text, ShippingStreetTextBox.Text, ShippingCityTextBox.Text,
                    ShippingCountryDropDownList.SelectedValue, ShippingSubdivisionDropDownList.SelectedValue, ShippingPostalCodeTextBox.Text, ShippingEmailTextBox.Text, ShippingPhoneTextBox.Text);
            }

            //Update the sales order
            UpdateSalesOrder();
            // Must follow UpdateSalesOrder. The availability check below runs against this saved
            // order.
            salesOrderController.Update(salesOrder);

            //Check for validation
            if (Configuration.CheckoutPageViewMode == 2)
            {
                XElement xml = null;
                // `xml` is passed by ref and read only when the order is not available, for the
                // localized reason text.
                if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref xml))
                {
                    PlaceOrderLinkButton.Enabled = true;
                }
                else
                {
                    string message = ContentLocale.GetValue(xml);
                    // An empty reason still disables the button, just without a message.
                    if (!string.IsNullOrEmpty(message))
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    PlaceOrderLinkButton.Enabled = false;
                }
            }
        }


        /// <summary>
        /// Does nothing when page validators fail. The early returns inside the try skip the scroll
        /// reset on the last line, while exceptions reach it after the catch.
        /// </summary>
        protected void ReviewOrderLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    //Check if business tax number was filled and valid
                    if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Fenrotor.Globalization.Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue))
                    {
                        TaxClassController taxClassController = new TaxClassController();
                        if (!taxClassController.ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                        {
                            MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }
                    }

                    //Check if shipping methods exist
                    if (ShippingSectionPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ShippingMethodsUndefined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }

                    //Make the shipping address the same as the billing address if that was checked
                    if (SameAsBillingCheckBox.Checked)
                        CopyBillingToShipping();

                    //Validate addresses
                    if (!AddressesValidated())
                        return;

                    //Configure the sales order
                    ConfigureSalesOrder();

                    //Collect sales order information
                    CollectSalesOrder();
                }
                catch (Exception exc)
                {
                    // Shows the exception text to the user, including the formatted severity 3
                    // address message, and then logs it.
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    Exceptions.ProcessModuleLoadException(this, exc, false);
                }

                Util.ResetScrollPosition(this.Page);
            }
        }


        void ShowPurchaseOrderPanel()
        {
            // Purchase order mode hides payment methods entirely.
            PurchaseOrderPanel.Visible = true;
            PaymentMethodsPanel.Visible = false;
        }


        void ShowPaymentMethodsPanel()
        {
            // Payment mode always shows payment methods. The purchase order number panel appears
            // alongside only when configuration enables it.
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow; ;
            PaymentMethodsPanel.Visible = true;
        }


        /// <summary>
        /// A selected value equal to the Order enum's integer as a string shows payment methods.
        /// Any other value, including an empty selection, shows the purchase order panel.
        /// </summary>
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Display either the purchase order panel or payment methods panel
            if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)SalesOrderMethodType.Order).ToString())
            {
                ShowPaymentMethodsPanel();
            }
            else
            {
                ShowPurchaseOrderPanel();
            }

            //Update address control visibility
            ConfigureAddressControlVisibility();

            //Update area related to the tax
            UpdateTaxAmounts();
            // ConfigureAddressControlVisibility runs both before and after the tax and summary
            // refresh, so visibility reflects state after those updates.
            UpdateSummary();
            ConfigureAddressControlVisibility();

            //Update optional related actions
            UpdateRelatedActions();
        }


        /// <summary>
        /// Shows only the panel that matches the chosen payment method type, then refreshes address
        /// visibility, taxes, summary and related actions.
        /// </summary>
        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Get payment method type
            PaymentMethodType paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

            //Reset visibility
            CreditCardPanel.Visible = false;
            // All panels are reset first so that only one panel is visible after a switch.
            PaymentProfilePanel.Visible = false;
            MolliePanel.Visible = false;

            //Configure panels
            if (paymentMethodType == PaymentMethodType.CreditCard)
            {
                CreditCardPanel.Visible = true;
            }
            else if (paymentMethodType == PaymentMethodType.PaymentProfile)
            {
                PaymentProfilePanel.Visible = true;
                // The profile list is rebound every time PaymentProfile is chosen, so it reflects
                // the user's current stored payments.
                PaymentProfileRadioButtonList_ListBind();
            }
            else if (paymentMethodType == PaymentMethodType.Mollie)
            {
                MolliePanel.Visible = true;
            }

            //Update address control visibility and area related to the tax
            ConfigureAddressControlVisibility();
            UpdateTaxAmounts();
            UpdateSummary();
            ConfigureAddressControlVisibility();

            //Update optional related actions
            UpdateRelatedActions();
        }


        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shipping methods depend on the destination, so changing the subdivision refreshes
            // them.
            UpdateShippingMethods();
        }


        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            // A billing postal code change only affects shipping when shipping mirrors billing.
            // Otherwise the shipping postal code handler covers it.
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                UpdateShippingMethods();
            }
        }
        
        
        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateShippingMethods();
        }


        /// <summary>
        /// Moves controls out of the generated dynamic form table into each ListView item's
        /// placeholders. Row N of the table feeds the item whose DataItemIndex is N. For example,
        /// item 2 takes cell 0 of Rows[2] for labels and validators, and cell 1 for inputs.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem && dynamicFormCode != null && dynamicFormCode.Type == CodeType.Form && dynamicFormControl != null && dynamicFormControl.Controls.Count > 0)
            {
                PlaceHolder labelPlaceHolder = (PlaceHolder)e.Item.FindControl("LabelPlaceHolder");
                PlaceHolder validatorPlaceHolder = (PlaceHolder)e.Item.FindControl("ValidatorPlaceHolder");
                PlaceHolder controlPlaceHolder = (PlaceHolder)e.Item.FindControl("ControlPlaceHolder");
                List<Control> labelControls = new List<Control>();
                List<Control> validatorControls = new List<Control>();
                List<Control> displayControls = new List<Control>();
                // Controls are gathered into lists first because adding a control to a new parent
                // removes it from its old Controls collection. Doing that while enumerating that
                // collection would fail.
                foreach (Control c in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                {
                    // The exact-type match keeps only plain Labels. Subclasses of Label and any
                    // other non-validator controls in cell 0 are left behind.
                    if (c.GetType() == typeof(Label))
                        labelControls.Add(c);
                    else if (c is BaseValidator)
                        validatorControls.Add(c);
                }
                foreach (Control c in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                {
                    displayControls.Add(c);
                }
                foreach (Control c in labelControls)
                    labelPlaceHolder.Controls.Add(c);
                foreach (Control c in validatorControls)
                    validatorPlaceHolder.Controls.Add(c);
                foreach (Control c in displayControls)
                    controlPlaceHolder.Controls.Add(c);
            }
        }

        #region Payment Profile
        /// <summary>
        /// Rebuilds the stored payment list and restores the previous selection when it still
        /// exists, otherwise selecting the first entry. Edit and delete buttons show only when
        /// entries exist. The create button is always shown.
        /// </summary>
        void PaymentProfileRadioButtonList_ListBind()
        {
            //Store the selected profile
            string profile = PaymentProfileRadioButtonList.SelectedValue;


            //Clear the selection
            PaymentProfileRadioButtonList.Items.Clear();

            //Don't create a payment profile when a user is anonymous
            if (user.UserID > 0)
            {
                UserPayment userPayment = new UserPayment();
                userPayment.CreateDate = System.DateTime.UtcNow;
                userPayment.UpdateDate = System.DateTime.UtcNow;
                userPayment.PaymentMethod = 18;
                userPayment.UserID = user.UserID;
                userPayment.ProfileNumber = null;
                userPayment.PortalID = PortalId;

                // Only signed-in users reach this lookup, so anonymous visitors always see an
                // empty list.
                List<Payment> payments = UserPaymentController.Instance.GetPayments(userPayment, PortalId);
                foreach (Payment payment in payments)
                {
                    // The item value joins profile and payment numbers with a semicolon, so
                    // profile "P1" and payment "X9" become "P1;X9".
                    var _id = payment.ProfileNumber + ";" + payment.PaymentNumber;
                    PaymentProfileRadioButtonList.Items.Add(new ListItem(payment.Description, _id));
                }
                if (PaymentProfileRadioButtonList.Items.Count > 0)
                {
                    // Matches the full combined value, so a previously selected entry whose
                    // payment number changed is not restored.
                    if (PaymentProfileRadioButtonList.Items.FindByValue(profile) != null)
                    {
                        PaymentProfileRadioButtonList.SelectedValue = profile;
                    }
                    else
                    {
                        PaymentProfileRadioButtonList.SelectedIndex = 0;
                    }
                    EditPaymentLinkButton.Visible = true;
                    DeletePaymentLinkButton.Visible = true;
                }
                else
                {
                    EditPaymentLinkButton.Visible = false;
                    DeletePaymentLinkButton.Visible = false;
                }
            }
            else
            {
                EditPaymentLinkButton.Visible = false;
                DeletePaymentLinkButton.Visible = false;
            }
            CreatePaymentLinkButton.Visible = true;
        }

        protected void UpdatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            // Rebinds the profile list. The create handler's gateway startup script refers to this
            // button's UniqueID.
            PaymentProfileRadioButtonList_ListBind();
        }

        /// <summary>
        /// Creates a guest user if needed, builds a UserPayment for the selected payment method and
        /// asks the gateway to create it. A gateway form post is handed to the browser via a
        /// startup script. Otherwise the result is stored locally.
        /// </summary>
        protected void CreatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                //Create a new guest user if none are logged in
                if (user.UserID <= 0)
                {
                    // Same affiliate cookie parsing as ConfigureSalesOrder. A non-numeric value
                    // throws into the catch below.
                    int affiliateId = Request.Cookies[CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);
                    user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text,
                            BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, affiliateId, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

                    //Check if the create operation succeeded
                    if (user == null)
                        throw new Exception("User creation failed.");
                }

                UserPayment userPayment = new UserPayment();
                userPayment.CreateDate = System.DateTime.UtcNow;
                userPayment.UpdateDate = System.DateTime.UtcNow;
                userPayment.UserID = user.UserID;
                userPayment.PortalID = PortalId;
                // The selected payment method radio value must parse as an integer, or the catch
                // block reports the error.
                userPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);

                UserPaymentController.Instance.CreatePayment(userPayment, PortalId);

                // When the gateway returns form-post content, a startup script built with the
                // UniqueID of UpdatePaymentLinkButton is registered on UpdatePanel1. No local
                // insert happens in this branch.
                if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                {
                    var s = "" + UpdatePaymentLinkButton.UniqueID + "";
                    var f = userPayment.PaymentGatewayPaymentFormPost.Replace("", "").Replace("", "").Replace("", "");
                    s = s + "" + f + "";
                    ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "", s, true);
                }
                else
                {
                    // Without a form post, the gateway-assigned payment number, profile number and
                    // hint are copied to the stored fields before the record is inserted.
                    userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                    userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                    userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                    var userPaymentController = new UserPaymentController();
                    userPaymentController.Insert(userPayment);
                }
            }
            catch (Exception exc)
            {
                // Logs first and then shows the message, the reverse of the review handler's
                // order. Both leave the page in place.
                Exceptions.ProcessModuleLoadException(exc.Message, this, exc, false);
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }
        #endregion
        #endregion
    }
}
