/*
 * Runs the review-order step of a checkout module. The review click optionally checks an EU tax
 * number and the shipping method list, copies billing into shipping when asked, and checks both
 * addresses against the validation method configured for their country. It then creates or updates
 * the user, saves addresses and persists the sales order before checkout continues. Selection and
 * text-change handlers switch payment panels and rebind shipping and financial figures, and stored
 * payment profiles are listed, or created through a gateway form embedded in an iframe. Any thrown
 * error is shown as a red module message, and `user` is replaced whenever a guest account is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Shipping;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        // validate
        private bool Validate()
        {
            // Collects the warnings raised at severity 2 for both addresses; they are rendered
            // once each at the end, and at view mode 1 they also decide the result.
            List<string> messages = new List<string>();

            var addressValidationMethodController = new AddressValidationMethodController();
            // The validation method is chosen by the billing country code; null means the country
            // has none, and the whole billing block is skipped with no ViewState change.
            var addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, this.BillingCountryDropDownList.SelectedValue);
            if (addressValidationMethod != null)
            {
                var validateRequest = new ValidationRequest();
                validateRequest.Address.City = this.BillingCityTextBox.Text;
                validateRequest.Address.CountryCode = this.BillingCountryDropDownList.SelectedValue;
                validateRequest.Address.PostalCode = this.BillingPostalCodeTextBox.Text;
                validateRequest.Address.Street = this.BillingStreetTextBox.Text;
                validateRequest.Address.SubdivisionCode = this.BillingSubdivisionDropDownList.SelectedValue;

                // ViewState holds the last billing request checked at severity 2. When the address
                // is unchanged (CompareTo returns 0) the validator is not called again, so
                // resubmitting the same address after a warning adds no new message and lets the
                // buyer go on.
                var lastValidateRequest = (ValidationRequest)this.ViewState["BillingValidationRequest"];
                if (lastValidateRequest == null || validateRequest.CompareTo(lastValidateRequest) != 0)
                {

                    // The response carries Approved, a Message and a list of candidate addresses,
                    // which are used differently depending on approval.
                    var validateResponse = addressValidationMethodController.Validate(addressValidationMethod, validateRequest, PortalId);
                    if (validateResponse.Approved)
                    {
                        // On approval the first returned address overwrites the billing fields, so
                        // the form holds the normalised form of what was typed. With no candidates
                        // the typed values stay. A subdivision code missing from the dropdown
                        // makes SelectedValue throw, and the click handler's catch reports that.
                        if (validateResponse.Addresses.Count > 0)
                        {
                            this.BillingCityTextBox.Text = validateResponse.Addresses[0].City;
                            this.BillingPostalCodeTextBox.Text = validateResponse.Addresses[0].PostalCode;
                            this.BillingStreetTextBox.Text = validateResponse.Addresses[0].Street;
                            this.BillingSubdivisionDropDownList.SelectedValue = validateResponse.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        // Each candidate adds one line, so two candidates A and B give "A\nB\n".
                        // This fills the third placeholder of the localized message, after the
                        // typed address and the validator's message.
                        string suggestions = "";
                        foreach (var address in validateResponse.Addresses)
                        {
                            suggestions += address.AddressSingleLine + "\n";
                        }

                        // Severity 3 aborts by throwing, so the click handler shows the text as a
                        // red error and never reaches Process. Any value other than 2 or 3 lets a
                        // rejected address pass without a message.
                        if (addressValidationMethod.ValidationSeverity == 3)
                        {
                            throw new Exception(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validateRequest.Address.AddressSingleLine, validateResponse.Message, suggestions));
                        }
                        else if (addressValidationMethod.ValidationSeverity == 2)
                        {
                            messages.Add(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validateRequest.Address.AddressSingleLine, validateResponse.Message, suggestions));
                        }
                    }
                }

                // The request is remembered at severity 2 whether or not it was approved, which is
                // what makes the unchanged-address skip above work. At severity 3 nothing is
                // stored, so every submit is checked again.
                if (addressValidationMethod.ValidationSeverity == 2)
                {
                    this.ViewState["BillingValidationRequest"] = validateRequest;
                }

            }


            // The same steps run for the shipping address under its own ViewState key. When
            // SameAsBilling is checked, the click handler has already copied billing into these
            // controls, so the same address can be checked twice.
            addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, this.ShippingCountryDropDownList.SelectedValue);
            if (addressValidationMethod != null)
            {
                var validateRequest = new ValidationRequest();
                validateRequest.Address.City = this.ShippingCityTextBox.Text;
                validateRequest.Address.CountryCode = this.ShippingCountryDropDownList.SelectedValue;
                validateRequest.Address.PostalCode = this.ShippingPostalCodeTextBox.Text;
                validateRequest.Address.Street = this.ShippingStreetTextBox.Text;
                validateRequest.Address.SubdivisionCode = this.ShippingSubdivisionDropDownList.SelectedValue;

                var lastValidateRequest = (ValidationRequest)this.ViewState["ShippingValidationRequest"];
                if (lastValidateRequest == null || validateRequest.CompareTo(lastValidateRequest) != 0)
                {

                    var validateResponse = addressValidationMethodController.Validate(addressValidationMethod, validateRequest, PortalId);
                    if (validateResponse.Approved)
                    {
                        if (validateResponse.Addresses.Count > 0)
                        {
                            this.ShippingCityTextBox.Text = validateResponse.Addresses[0].City;
                            this.ShippingPostalCodeTextBox.Text = validateResponse.Addresses[0].PostalCode;
                            this.ShippingStreetTextBox.Text = validateResponse.Addresses[0].Street;
                            this.ShippingSubdivisionDropDownList.SelectedValue = validateResponse.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        string suggestions = "";
                        foreach (var address in validateResponse.Addresses)
                        {
                            suggestions += address.AddressSingleLine + "\n";
                        }

                        if (addressValidationMethod.ValidationSeverity == 3)
                        {
                            throw new Exception(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validateRequest.Address.AddressSingleLine, validateResponse.Message, suggestions));
                        }
                        else if (addressValidationMethod.ValidationSeverity == 2)
                        {
                            messages.Add(string.Format(Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile), validateRequest.Address.AddressSingleLine, validateResponse.Message, suggestions));
                        }
                    }
                }

                if (addressValidationMethod.ValidationSeverity == 2)
                {
                    this.ViewState["ShippingValidationRequest"] = validateRequest;
                }

            }

            // Distinct merges identical texts. A shipping address that mirrors billing and fails
            // the same way gives one warning instead of two.
            foreach (var message in messages.Distinct())
            {
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, message, ModuleMessage.ModuleMessageType.YellowWarning));
            }

            // Only view mode 1 turns warnings into a false result; in every other mode warnings
            // are shown and the method still returns true.
            if (Configuration.CheckoutPageViewMode == 1 && messages.Count > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Persists the buyer's input in a fixed order. It makes sure a real user ID exists before
        /// addresses are saved under it, then saves the order and, in view mode 2, sets whether the
        /// order can be placed.
        /// </summary>
        private void Process()
        {
            #region user

            // A UserID of zero or less is treated as anonymous. A guest account is built from the
            // billing fields and assigned to `user`, so the address saves below get a real ID.
            if (user.UserID <= 0)
            {
                // A missing affiliate cookie gives Null.NullInteger. A non-numeric cookie value
                // makes int.Parse throw, which ends up as a red error message in the caller.
                int affiliateID = (Request.Cookies[CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value));
                user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, affiliateID, this.PortalSettings, Configuration.CheckoutAnonymousAccountReuse);
                if (user == null)
                {
                    throw new Exception("Error: Could not create user.");
                }
            }
            else
            {
                // An existing account's profile is overwritten with the billing fields only when
                // the buyer ticks the update box.
                if (UpdateUserProfileCheckBox.Checked)
                {
                    Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, this.PortalSettings);
                }
            }

            #endregion

            #region user address

            if (SaveBillingUserAddressCheckBox.Checked)
            {
                Save_UserAddress(user.UserID, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingCompanyTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text);
            }

            // The shipping address is saved only when it differs from billing. With SameAsBilling
            // checked, the billing save already stores the same data.
            if (!SameAsBillingCheckBox.Checked && SaveShippingUserAddressCheckBox.Checked)
            {
                Save_UserAddress(user.UserID, ShippingFirstNameTextBox.Text, ShippingLastNameTextBox.Text, ShippingCompanyTextBox.Text, ShippingStreetTextBox.Text, ShippingCityTextBox.Text, ShippingCountryDropDownList.SelectedValue, ShippingSubdivisionDropDownList.SelectedValue, ShippingPostalCodeTextBox.Text, ShippingEmailTextBox.Text, ShippingPhoneTextBox.Text);
            }

            #endregion

            #region sales order

            // The form state is applied to the order object before the controller writes it, so
            // the stored order reflects this submit.
            UpdateSalesOrder();

            // update
            salesOrderController.Update(salesOrder);

            // In view mode 2 availability is checked after saving. The reason comes back through
            // the ref XML and is shown only when its localized value is non-empty, while the
            // place-order button is disabled either way.
            if (Configuration.CheckoutPageViewMode == 2)
            {
                XElement messageLocalizedXml = null;
                if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref messageLocalizedXml))
                {
                    this.PlaceOrderLinkButton.Enabled = true;
                }
                else
                {
                    var message = ContentLocale.GetValue(messageLocalizedXml);
                    if (!string.IsNullOrEmpty(message))
                    {
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, message, ModuleMessage.ModuleMessageType.RedError));
                    }

                    this.PlaceOrderLinkButton.Enabled = false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Nothing runs unless the page validators pass. Every step sits inside the try, so
        /// exceptions from address validation, guest creation or order saving become a red message
        /// plus a platform exception log instead of an error page.
        /// </summary>
        protected void ReviewOrderLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    // The VAT check applies only when it is enabled, a number was typed and the
                    // billing country is in the EU. A failing number shows an error and returns
                    // before anything is validated or saved.
                    if (Configuration.SalesOrderBusinessTaxNumberValidate)
                    {
                        if (!string.IsNullOrEmpty(this.BusinessTaxNumberTextBox.Text) && Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue))
                        {
                            if (!new TaxClassController().ValidateEuropeVATNumber(this.BusinessTaxNumberTextBox.Text))
                            {
                                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                                return;
                            }
                        }
                    }

                    #region shipping method

                    // A visible shipping section with an empty method list stops the submit,
                    // because no shipping method could be stored on the order.
                    if (ShippingSectionPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }

                    #endregion

                    #region submit

                    // Copying happens before Validate, so both the shipping validation and the
                    // saved order see the billing values when the box is checked.
                    if (SameAsBillingCheckBox.Checked)
                    {
                        CopyBillingToShipping();
                    }

                    // Validate runs first because a severity-3 failure throws and stops Process.
                    // Process saves the user and the order before ContinueCheckout is reached.
                    Validate();
                    Process();
                    ContinueCheckout();

                    #endregion
                }
                catch (Exception ex)
                {
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                }

                // Runs after both the success path and the catch, but only on valid pages.
                Util.ResetScrollPosition(Page);
            }
        }

        // show purchase order methods
        private void ShowPurchaseOrderMethods()
        {
            // Purchase-order mode hides the payment method choices entirely.
            PurchaseOrderPanel.Visible = true;
            PaymentMethodsPanel.Visible = false;
        }

        // show payment methods
        private void ShowPaymentMethods()
        {
            // In payment mode the purchase-order panel stays visible only when configuration asks
            // for the PO number to be shown.
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            PaymentMethodsPanel.Visible = true;
        }

        // method radio button list
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the literal value "PurchaseOrder" selects purchase-order mode; any other
            // selection shows payment methods.
            if (this.SalesOrderMethodsRadioButtonList.SelectedValue == "PurchaseOrder")
            {
                ShowPurchaseOrderMethods();
            }
            else
            {
                ShowPaymentMethods();
            }

            // Rebinding after the switch keeps shipping choices and payment and shipping charges
            // in step with the new method. The shipping list is bound both before and after the
            // financial figures.
            BindShippingMethodDropDownList();
            BindPaymentMethodFinancials();
            BindFinancialsListView();
            BindShippingMethodDropDownList();
            BindShippingMethodFinancials();
        }

        // payment methods radio button list
        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected value is the integer of a PaymentMethodType. An empty selection makes
            // int.Parse throw, and no catch surrounds this handler.
            PaymentMethodType selectedPaymentMethod = (PaymentMethodType)int.Parse(this.PaymentMethodRadioButtonList.SelectedValue);

            // All three detail panels are hidden first, so at most one is visible afterwards;
            // other method types show none.
            this.CreditCardPanel.Visible = false;
            this.PaymentProfilePanel.Visible = false;
            this.MolliePanel.Visible = false;

            if (selectedPaymentMethod == PaymentMethodType.CreditCard)
            {
                this.CreditCardPanel.Visible = true;
            }
            else if (selectedPaymentMethod == PaymentMethodType.PaymentProfile)
            {
                this.PaymentProfilePanel.Visible = true;

                // The stored-profile list is rebuilt each time that method is chosen, so it
                // reflects profiles added since the last bind.
                BindPaymentProfilePanel();
            }
            else if (selectedPaymentMethod == PaymentMethodType.Mollie)
            {
                MolliePanel.Visible = true;
            }

            BindShippingMethodDropDownList();
            BindPaymentMethodFinancials();
            BindFinancialsListView();
            BindShippingMethodDropDownList();
            BindShippingMethodFinancials();
        }

        // shipping subdivision selected
        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            RecalculateShipping();
        }

        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            // A billing postal change matters for shipping only while shipping mirrors billing.
            // Copying first means the shipping controls hold the new code when shipping is
            // recalculated.
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                RecalculateShipping();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            RecalculateShipping();
        }

        // dynamic form list item created
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            // Applies only to data items of a table-type dynamic form that has generated controls.
            // Each list item takes the controls of the table row whose index equals its
            // DataItemIndex.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                if (dynamicFormCode != null && dynamicFormCode.Type == CodeType.Table)
                {
                    if (dynamicFormControl != null && dynamicFormControl.Controls.Count > 0)
                    {
                        var labelCellPlaceHolder = (System.Web.UI.WebControls.PlaceHolder)e.Item.FindControl("LabelCellPlaceHolder");
                        var validatorCellPlaceHolder = (System.Web.UI.WebControls.PlaceHolder)e.Item.FindControl("ValidatorCellPlaceHolder");
                        var controlCellPlaceHolder = (System.Web.UI.WebControls.PlaceHolder)e.Item.FindControl("ControlCellPlaceHolder");

                        List<System.Web.UI.Control> applicableLabelControls = new List<System.Web.UI.Control>();
                        List<System.Web.UI.Control> applicableValidatorControls = new List<System.Web.UI.Control>();
                        List<System.Web.UI.Control> applicableControls = new List<System.Web.UI.Control>();

                        // Cell 0 supplies labels and validators. The exact-type test on Label
                        // leaves out any Label subclass, and other control types in that cell stay
                        // where they are.
                        foreach (System.Web.UI.Control control in ((System.Web.UI.HtmlControls.HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                        {
                            if (control.GetType() == typeof(Label))
                            {
                                applicableLabelControls.Add(control);
                            }
                            else if (control is BaseValidator)
                            {
                                applicableValidatorControls.Add(control);
                            }
                        }

                        // Controls are gathered into lists before being moved because adding a
                        // control to another Controls collection removes it from its old parent,
                        // which would alter the collection being enumerated.
                        foreach (System.Web.UI.Control control in ((System.Web.UI.HtmlControls.HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                        {
                            applicableControls.Add(control);
                        }

                        foreach (var control in applicableLabelControls)
                        {
                            labelCellPlaceHolder.Controls.Add(control);
                        }

                        foreach (var control in applicableValidatorControls)
                        {
                            validatorCellPlaceHolder.Controls.Add(control);
                        }

                        foreach (var control in applicableControls)
                        {
                            controlCellPlaceHolder.Controls.Add(control);
                        }
                    }
                }
            }
        }

        // bind payment profile panel
        private void BindPaymentProfilePanel()
        {
            // The current selection is read before Clear so it can be restored after the list is
            // rebuilt.
            string selectedValue = this.PaymentProfileRadioButtonList.SelectedValue;

            this.PaymentProfileRadioButtonList.Items.Clear();

            // Anonymous visitors get an empty list with edit and delete hidden.
            if (user.UserID > 0)
            {
                // The UserPayment object serves as the lookup argument, carrying user, portal and
                // the PaymentProfile method type with no profile number.
                var _userPayment = new UserPayment();
                _userPayment.CreateDate = DateTime.UtcNow;
                _userPayment.UpdateDate = DateTime.UtcNow;
                _userPayment.PaymentMethod = (int)PaymentMethodType.PaymentProfile;
                _userPayment.UserID = user.UserID;
                _userPayment.ProfileNumber = null;
                _userPayment.PortalID = PortalId;

                var payments = UserPaymentController.Instance.GetPayments(_userPayment, PortalId);
                foreach (var payment in payments)
                {
                    // Each item's value joins profile and payment numbers with ";". For example,
                    // profile "P1" and payment 42 give "P1;42".
                    this.PaymentProfileRadioButtonList.Items.Add(new System.Web.UI.WebControls.ListItem(payment.Description, payment.ProfileNumber + ";" + payment.PaymentNumber));
                }

                if (this.PaymentProfileRadioButtonList.Items.Count > 0)
                {
                    // The previous choice is restored if a matching value still exists; otherwise
                    // the first profile is selected, so a non-empty list always has a selection.
                    if (this.PaymentProfileRadioButtonList.Items.FindByValue(selectedValue) != null)
                    {
                        this.PaymentProfileRadioButtonList.SelectedValue = selectedValue;
                    }
                    else
                    {
                        this.PaymentProfileRadioButtonList.SelectedIndex = 0;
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

            // Create stays visible even for anonymous visitors, because its handler makes a guest
            // account first.
            CreatePaymentLinkButton.Visible = true;
        }

        // update payment link button click
        protected void UpdatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            // Also the target of the script emitted after a gateway form, which clicks this button
            // so the new profile appears in the list.
            BindPaymentProfilePanel();
        }

        // create payment link button click
        protected void CreatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Same guest-account step as in Process, so the payment record can be tied to a
                // real user ID.
                if (user.UserID <= 0) // create user account
                {
                    int affiliateID = (Request.Cookies[CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value));
                    user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, affiliateID, this.PortalSettings, Configuration.CheckoutAnonymousAccountReuse);
                    if (user == null)
                    {
                        throw new Exception("Error: Could not create user.");
                    }
                }

                var _userPayment = new UserPayment();
                _userPayment.CreateDate = DateTime.UtcNow;
                _userPayment.UpdateDate = DateTime.UtcNow;

                _userPayment.UserID = user.UserID;
                _userPayment.PortalID = PortalId;

                // The method type comes from the payment radio list and is parsed as an integer.
                _userPayment.PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue);

                // Afterwards the gateway either leaves a form to post
                // (PaymentGatewayPaymentFormPost) or fills in payment and profile numbers
                // directly.
                UserPaymentController.Instance.CreatePayment(_userPayment, PortalId);

                // A non-empty form means the buyer must enter details at the gateway. The script
                // clicks the hidden update button to rebind the profile list.
                if (!string.IsNullOrEmpty(_userPayment.PaymentGatewayPaymentFormPost))
                {
                    string javaScript = "<script type=\"text/javascript\">";
                    javaScript += "var hidden = $(\"input[id$='" + this.UpdatePaymentLinkButton.UniqueID + "']\"); ";
                    javaScript += "$(hidden).onclick = null; ";
                    javaScript += "$(hidden).trigger(\"click\");";
                    javaScript += "</script>";

                    // The gateway form is retargeted into the iframe named spsiFrame and its
                    // submit button hidden. The final Replace lowercases every "POST" in the
                    // markup, not only the method attribute.
                    string form = _userPayment.PaymentGatewayPaymentFormPost.Replace("<form method=\"post\"", "<form id=\"iframeForm\" method=\"post\" target=\"spsiFrame\"").Replace("input type=\"submit\"", "input style=\"display:none;\" type=\"submit\"").Replace("POST", "post");

                    javaScript += "<iframe id=\"iframeCreatePayment\" name=\"spsiFrame\" scrolling=\"auto\" style=\"border: none; overflow: hidden; width: 100%;\">";
                    javaScript += form;
                    javaScript += "</iframe>";

                    // The script is registered against UpdatePanel1 so it is emitted on partial
                    // postbacks too.
                    ScriptManager.RegisterStartupScript(this.UpdatePanel1, this.UpdatePanel1.GetType(), "CreatePaymentLinkButton", javaScript, false);
                }
                else
                {
                    // Without a form the gateway numbers and hint are copied onto the record and
                    // it is inserted at once, so no later refresh step is involved.
                    _userPayment.PaymentNumber = _userPayment.PaymentGatewayPaymentNumber;
                    _userPayment.ProfileNumber = _userPayment.PaymentGatewayProfileNumber;
                    _userPayment.PaymentHint = _userPayment.PaymentGatewayPaymentHint;

                    var userPaymentController = new UserPaymentController();
                    userPaymentController.Insert(_userPayment);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged through the platform and its message shown as a red
                // error, so a failed creation leaves the page usable.
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }
    }
}
