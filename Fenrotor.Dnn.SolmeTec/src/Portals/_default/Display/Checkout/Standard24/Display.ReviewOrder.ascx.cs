/*
 * Handles the review-order step of a checkout page. Event handlers validate the billing and
 * shipping input, create a guest account or update the logged-in user's profile, save the chosen
 * addresses and the sales order, and decide which final order button to show. Changes to the order
 * method or payment method rebuild the shipping methods and recalculate the order, while
 * subdivision and postal code changes recalculate totals and shipping cost. Saved payment profiles
 * are listed, created, edited and deleted through UserPaymentController, and each list item value
 * carries the profile and payment numbers joined by '|'. The user field is shared state: handlers
 * treat a UserID of zero or less as no logged-in user and may replace it with a guest account
 * before saving.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Collections.Generic;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Globalization;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Web.UI;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Xml.Xsl;
using Currency = Fenrotor.Globalization.Currency;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Builds the controllers once per control instance, so every handler in the request shares
        /// them; the handlers below use salesOrderController directly.
        /// </summary>
        public Display()
        {
            salesOrderController = new SalesOrderController();
            rewardsPointController = new RewardsPointController();
            listController = new ListController();
        }

        /// <summary>
        /// Saves the customer side of the checkout and then the order itself. The user is resolved
        /// first, as a guest account when nobody is logged in, because the address and order steps
        /// after it use user.UserID. Any exception, including a failed guest creation, passes up to
        /// ReviewOrderLinkButton_Click, which shows it. In view mode 2 it also decides which final
        /// button is visible.
        /// </summary>
        private void SaveAddress()
        {
            if (user.UserID <= 0)
            {
                // if no user is logged in, create a guest account
                int affiliateID = Request.Cookies[CookieKeys.AffiliateID] == null
                                      ? Null.NullInteger
                                      : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);

                // When the affiliate cookie is present it must hold an integer, because int.Parse
                // throws otherwise; without the cookie Null.NullInteger is passed.
                // CheckoutAnonymousAccountReuse is handed through to the guest creation.
                user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text,
                    Thread.CurrentThread.CurrentCulture.Name, affiliateID, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

                // A null result means no guest account was made, so the method stops with a
                // message from the string table before any address or order is saved.
                if (user == null)
                {
                    throw new Exception(HiddenStrings.StringTable.GetString(1015560));
                }
            }
            else
            {
                // For a logged-in user, the profile is overwritten with the billing fields only
                // when the shopper ticks UpdateUserProfileCheckBox.
                if (UpdateUserProfileCheckBox.Checked)
                {
                    Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text,
                        Thread.CurrentThread.CurrentCulture.Name, PortalSettings);
                }
            }

            // Saved addresses go under user.UserID, which by now is either the logged-in user or
            // the new guest. The shipping address below is saved only when it differs from billing
            // (SameAsBillingCheckBox unticked) and the shopper asked to save it.
            if (SaveBillingUserAddressCheckBox.Checked)
            {
                // Method to create a user address.
                CreateUserAddress(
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
            }

            // save optional shipping address?
            if (!SameAsBillingCheckBox.Checked && SaveShippingUserAddressCheckBox.Checked)
            {
                // Method to create a user address.
                CreateUserAddress(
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
            }

            // Fill Sales Order.                
            SaveSalesOrder();

            // update Sales Order
            salesOrderController.Update(salesOrderSet.SalesOrder);

            // Check availability for final button display mode
            if (Configuration.CheckoutPageViewMode == 2)
            {
                // IsAvailableForCheckout fills messageXml through ref, and the value is read only
                // when the order is not available.
                XElement messageXml = null;
                if (salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref messageXml))
                {
                    // When checkout is available exactly one final button is shown: Request Quote
                    // if the set has a quoted product, Place Order otherwise.
                    if (!salesOrderSet.HasQuotedProduct)
                    {
                        PlaceOrderLinkButton.Visible = true;
                        RequestQuoteLinkButton.Visible = false;
                    }
                    else
                    {
                        PlaceOrderLinkButton.Visible = false;
                        RequestQuoteLinkButton.Visible = true;
                    }
                }
                else
                {
                    // The reason is localized from messageXml. An empty result adds no message,
                    // but both buttons are still hidden, so the order cannot be submitted from
                    // this state.
                    var errorMessage = ContentLocale.GetValue(messageXml);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, errorMessage, ModuleMessage.ModuleMessageType.RedError));
                    }
                    PlaceOrderLinkButton.Visible = false;
                    RequestQuoteLinkButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Runs the review step only when page validation passes. The checks run in a fixed order,
        /// business tax number first and shipping methods second, and each failure adds a red
        /// message and returns without saving. After that, shipping is copied from billing if
        /// requested, the form and addresses are saved, and the review view is shown.
        /// </summary>
        protected void ReviewOrderLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                // The early returns inside this try leave the method before the scroll reset
                // below, so the page scrolls to the top only after the review completes or an
                // exception is caught.
                try
                {
                    // The tax number is checked only when the setting is on, a number was entered
                    // and the billing country is in the European Union; numbers entered for other
                    // countries are not validated here.
                    if (Configuration.SalesOrderBusinessTaxNumberValidate)
                    {
                        if (!string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text))
                        {
                            if (Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue))
                            {
                                TaxClassController taxClassController = new TaxClassController();
                                if (!taxClassController.ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                                {
                                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                                    return;
                                }
                            }
                        }
                    }

                    // Every RadioButtonList found anywhere under ShippingMethodRepeater must offer
                    // at least one method. A single empty list blocks the review, since that order
                    // would have no shipping method to save.
                    if (ShippingSectionPanel.Visible)
                    {
                        List<RadioButtonList> radioButtonLists = new List<RadioButtonList>();
                        Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(radioButtonLists, ShippingMethodRepeater);
                        foreach (RadioButtonList radioButtonList in radioButtonLists)
                        {
                            if (radioButtonList.Items.Count == 0)
                            {
                                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                                return;
                            }
                        }
                    }

                    // copy billing to shipping
                    if (SameAsBillingCheckBox.Checked)
                    {
                        // The copy must come before SaveCheckoutForm and SaveAddress so that the
                        // shipping fields they read already hold the billing values.
                        CopyBillingToShipping();
                    }

                    SaveCheckoutForm();

                    // save Address
                    SaveAddress();

                    ReviewShow();
                }
                catch (Exception exception)
                {
                    // Failures raised in this try, including those from SaveAddress, land here:
                    // the message is shown to the shopper and the exception is logged without
                    // being rethrown.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
                    Exceptions.ProcessModuleLoadException(this, exception, false);
                }

                // Show Top of the Page
                Util.ResetScrollPosition(Page);
            }
        }

        private void PaymentHide()
        {
            PaymentMethodsPanel.Visible = false;
        }

        private void PaymentShow()
        {
            PaymentMethodsPanel.Visible = true;
        }

        /// <summary>
        /// An order method value of "0" shows the payment methods; any other value, including no
        /// selection, hides them. Shipping methods are built, the panels refreshed, the payment
        /// panel redrawn and the shipping methods built again before the order is recalculated, the
        /// same sequence the payment method handler runs.
        /// </summary>
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == "0")
            {
                PaymentShow();
            }
            else
            {
                PaymentHide();
            }

            GenerateShippingMethodCollection();
            RefreshPanels();
            PaymentPanelDisplay();
            GenerateShippingMethodCollection();
            CalculateSalesOrder();
        }

        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected value is parsed as an integer and cast to PaymentMethodType; int.Parse
            // throws on an empty or non-numeric value.
            PaymentMethodType paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

            // All three detail panels are hidden first so that only the one for the chosen method
            // is shown. A method with no case below leaves all three hidden.
            ACHPanel.Visible = false;
            CreditCardPanel.Visible = false;
            PaymentProfilePanel.Visible = false;

            switch (paymentMethod)
            {
                case PaymentMethodType.ACH:
                    ACHPanel.Visible = true;
                    break;

                case PaymentMethodType.CreditCard:
                    CreditCardPanel.Visible = true;
                    break;

                case PaymentMethodType.Profile:
                    PaymentProfilePanel.Visible = true;
                    // Saved profiles are loaded only when the profile method is chosen, so the
                    // list shows the user's stored payments as they are at that moment.
                    GeneratePaymentMethodCollection();
                    break;
            }

            GenerateShippingMethodCollection();
            RefreshPanels();
            PaymentPanelDisplay();
            GenerateShippingMethodCollection();
            CalculateSalesOrder();
        }

        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the shipping subdivision recalculates totals and shipping cost at once.
            RecalculateTotalAndShippingCost();
        }

        /// <summary>
        /// The billing postal code affects shipping only while shipping mirrors billing. In that
        /// case billing is copied to shipping before recalculating; otherwise the change is ignored
        /// here.
        /// </summary>
        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                RecalculateTotalAndShippingCost();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            RecalculateTotalAndShippingCost();
        }

        /// <summary>
        /// Fills each data item of DynamicFormListView with controls taken from the dynamic form's
        /// generated table. This happens only for a Validate form code whose control has content.
        /// It relies on the first child being an HtmlTable whose row N matches data item N, with
        /// the label and validators in cell 0 and the input in cell 1.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                if (dynamicFormCode != null && dynamicFormCode.Type == CodeType.Validate && dynamicFormControl != null && dynamicFormControl.Controls.Count > 0)
                {
                    PlaceHolder lblHolder = (PlaceHolder)e.Item.FindControl("dynamicFormListView_LabelPlaceHolder");
                    PlaceHolder validatorHolder = (PlaceHolder)e.Item.FindControl("dynamicFormListView_ValidatorPlaceHolder");
                    PlaceHolder controlHolder = (PlaceHolder)e.Item.FindControl("dynamicFormListView_ControlPlaceHolder");

                    // First find the control's label (Label) and validator in the first table cell of this table row.
                    List<System.Web.UI.Control> labels = new List<System.Web.UI.Control>();
                    List<System.Web.UI.Control> validators = new List<System.Web.UI.Control>();

                    // The exact-type test is needed because BaseValidator derives from Label, so
                    // an "is Label" test would file validators as labels. Other Label subclasses
                    // that are not validators are collected by neither branch and stay in the
                    // table.
                    foreach (System.Web.UI.Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                    {
                        if (control.GetType() == typeof(Label))
                        {
                            labels.Add(control);
                        }
                        else if (control is BaseValidator)
                        {
                            validators.Add(control);
                        }
                    }

                    // Then find the user input control in the second table cell of this table row.
                    List<System.Web.UI.Control> controls = new List<System.Web.UI.Control>();
                    // Every control in cell 1 is taken, whatever its type. As with cell 0,
                    // controls are first gathered into lists because adding a control to a
                    // placeholder removes it from its current parent, which would change the
                    // collection being enumerated.
                    foreach (System.Web.UI.Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                    {
                        controls.Add(control);
                    }

                    // Now place everything in its own place holder
                    foreach (System.Web.UI.Control label in labels)
                    {
                        lblHolder.Controls.Add(label);
                    }
                    foreach (System.Web.UI.Control validator in validators)
                    {
                        validatorHolder.Controls.Add(validator);
                    }
                    foreach (System.Web.UI.Control control in controls)
                    {
                        controlHolder.Controls.Add(control);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds PaymentProfileRadioButtonList from the logged-in user's stored payments and
        /// keeps the earlier selection when it still exists. For example, if the old value "P1|C2"
        /// is still in the list it stays selected; otherwise the first item is picked. Guests get
        /// an empty list. Edit and Delete are shown only when there is an item to act on, while
        /// Create is always shown.
        /// </summary>
        private void GeneratePaymentMethodCollection()
        {
            string oldProfile = PaymentProfileRadioButtonList.SelectedValue;
            PaymentProfileRadioButtonList.Items.Clear();

            // If the user is logged in then he/she can access all of his/her current payment methods
            if (user.UserID > 0)
            {
                // This UserPayment serves only as a query. It names the user, the portal and the
                // profile method, with ProfileNumber null, and is passed to GetPayments to fetch
                // the matching stored payments.
                var profile = new UserPayment();
                profile.UserPaymentGUID = Guid.NewGuid();
                profile.CreateDate = DateTime.UtcNow;
                profile.UpdateDate = DateTime.UtcNow;
                profile.PaymentMethod = (int)PaymentMethodType.Profile;
                profile.UserID = user.UserID;
                profile.ProfileNumber = null;
                profile.PortalID = PortalId;

                UserPaymentController controller = UserPaymentController.Instance;
                var profiles = controller.GetPayments(profile, PortalId);

                foreach (var item in profiles)
                {
                    // Each value joins the profile number and payment number with '|'; the edit
                    // and delete handlers split it at that character and read parts 0 and 1.
                    PaymentProfileRadioButtonList.Items.Add(new ListItem(item.Description, item.ProfileNumber + "|" + item.PaymentNumber));
                }

                if (PaymentProfileRadioButtonList.Items.Count > 0)
                {
                    if (PaymentProfileRadioButtonList.Items.FindByValue(oldProfile) != null)
                    {
                        PaymentProfileRadioButtonList.SelectedValue = oldProfile;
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
            // Re-reads the saved payments. This button's UniqueID also names the JavaScript
            // function that is registered for the gateway form.
            GeneratePaymentMethodCollection();
        }

        /// <summary>
        /// Starts a new stored payment for the selected payment method. Like SaveAddress, it first
        /// creates a guest account when nobody is logged in, so the payment has a user to belong
        /// to. CreatePayment either returns a gateway form, which is sent to the browser, or
        /// returns the gateway's numbers directly, in which case the payment is stored at once.
        /// </summary>
        protected void CreatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (user.UserID <= 0)
                {
                    // if no user is logged in, create a guest account
                    int affiliateID = Request.Cookies[CookieKeys.AffiliateID] == null
                                           ? Null.NullInteger
                                           : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);

                    user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text,
                        Thread.CurrentThread.CurrentCulture.Name, affiliateID, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

                    if (user == null)
                    {
                        throw new Exception(HiddenStrings.StringTable.GetString(1015852));
                    }
                }

                // new payment profile
                var profile = new UserPayment();
                profile.UserPaymentGUID = Guid.NewGuid();
                profile.CreateDate = DateTime.UtcNow;
                profile.UpdateDate = DateTime.UtcNow;
                profile.UserID = user.UserID;
                profile.PortalID = PortalId;
                // The method comes from PaymentMethodRadioButtonList; int.Parse throws when
                // nothing is selected, and the catch below reports it.
                profile.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);

                UserPaymentController controller = UserPaymentController.Instance;
                controller.CreatePayment(profile, PortalId);

                if (!string.IsNullOrEmpty(profile.PaymentGatewayPaymentFormPost))
                {
                    // Dynamically submit the payment gateway form and update the profile and credit card fields
                    string script = @"function PaymentGateway_" + UpdatePaymentLinkButton.UniqueID + @"(e)";
                    // The gateway's form markup is changed to submit with GET into the frame named
                    // gatewaymodalframe, and its submit input becomes a hidden button. The markup
                    // is then added to the startup script registered with UpdatePanel1 under the
                    // key Gateway.
                    string paymentGatewayPaymentFormPost = profile.PaymentGatewayPaymentFormPost
                        .Replace(@" method=""post"" ", @" method=""get"" ")
                        .Replace(@" target=""_self"" ", @" target=""gatewaymodalframe"" ")
                        .Replace(@"<input type=""submit"" ", @"<input type=""button"" style=""display:none"" ");
                    script += @"{();});";
                    script += paymentGatewayPaymentFormPost;
                    script += @"
                    })(jQuery);
                    }";
                    System.Web.UI.ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "Gateway", script, true);
                }
                else
                {
                    // When there is no form to post, the gateway's payment number, profile number
                    // and hint are copied into the stored fields, and the record is inserted
                    // through a new UserPaymentController.
                    profile.PaymentNumber = profile.PaymentGatewayPaymentNumber;
                    profile.ProfileNumber = profile.PaymentGatewayProfileNumber;
                    profile.PaymentHint = profile.PaymentGatewayPaymentHint;
                    ControllerBase<UserPayment, DataContextManager> userPaymentController = new UserPaymentController();
                    userPaymentController.Insert(profile);
                }
            }
            catch (Exception exception)
            {
                Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Sends the selected stored payment to the gateway for editing. The selected value is
        /// split at '|' into profile and payment numbers, and each is encrypted with the configured
        /// key before UpdatePayment. A value without '|' makes index 1 throw, which the catch
        /// reports; an empty selection does nothing.
        /// </summary>
        protected void EditPaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                string selectedPaymentProfile = PaymentProfileRadioButtonList.SelectedValue;
                if (!string.IsNullOrEmpty(selectedPaymentProfile))
                {
                    // Split the selected profile and payment numbers.
                    string[] selectedPaymentProfileArray = selectedPaymentProfile.Split(new[] { '|' });
                    string currentProfileNumber = selectedPaymentProfileArray[0];
                    string currentPaymentNumber = selectedPaymentProfileArray[1];

                    // new profile
                    var profile = new UserPayment();
                    profile.UserPaymentGUID = Guid.NewGuid();
                    profile.CreateDate = DateTime.UtcNow;
                    profile.UpdateDate = DateTime.UtcNow;
                    profile.UserID = user.UserID;
                    profile.PortalID = PortalId;
                    profile.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    profile.ProfileNumber = SymmetricStringCrypt.Encrypt(currentProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                    profile.PaymentNumber = SymmetricStringCrypt.Encrypt(currentPaymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                    UserPaymentController controller = UserPaymentController.Instance;
                    controller.UpdatePayment(profile, PortalId);

                    // If the gateway returns a form, it is sent to the browser the same way as in
                    // CreatePaymentLinkButton_Click; nothing else is stored here.
                    if (!string.IsNullOrEmpty(profile.PaymentGatewayPaymentFormPost))
                    {
                        // Dynamically submit the payment gateway form and update the profile and credit card fields
                        string script = @"function PaymentGateway_" + UpdatePaymentLinkButton.UniqueID + @"(e)";
                        string paymentGatewayPaymentFormPost = profile.PaymentGatewayPaymentFormPost
                            .Replace(@" method=""post"" ", @" method=""get"" ")
                            .Replace(@" target=""_self"" ", @" target=""gatewaymodalframe"" ")
                            .Replace(@"<input type=""submit"" ", @"<input type=""button"" style=""display:none"" ");
                        script += @"{();});";
                        script += paymentGatewayPaymentFormPost;
                        script += @"
                    })(jQuery);
                    }";
                        System.Web.UI.ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "Gateway", script, true);
                    }
                }
            }
            catch (Exception exception)
            {
                Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Removes the selected stored payment, using the same split and encryption as the edit
        /// handler. It then rebuilds the list, so the deleted entry disappears and the selection
        /// falls back to the first remaining item.
        /// </summary>
        protected void DeletePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                string selectedPaymentProfile = PaymentProfileRadioButtonList.SelectedValue;

                if (!string.IsNullOrEmpty(selectedPaymentProfile))
                {
                    // Split the selected profile and payment numbers.
                    string[] selectedPaymentProfileArray = selectedPaymentProfile.Split(new[] { '|' });
                    string currentProfileNumber = selectedPaymentProfileArray[0];
                    string currentPaymentNumber = selectedPaymentProfileArray[1];

                    // new profile
                    var profile = new UserPayment();
                    profile.UserPaymentGUID = Guid.NewGuid();
                    profile.CreateDate = DateTime.UtcNow;
                    profile.UpdateDate = DateTime.UtcNow;
                    profile.UserID = user.UserID;
                    profile.PortalID = PortalId;
                    profile.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    profile.ProfileNumber = SymmetricStringCrypt.Encrypt(currentProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                    profile.PaymentNumber = SymmetricStringCrypt.Encrypt(currentPaymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                    UserPaymentController controller = UserPaymentController.Instance;
                    controller.DeletePayment(profile, PortalId);

                    GeneratePaymentMethodCollection();
                }
            }
            catch (Exception exception)
            {
                Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Preselects the shipping methods already saved on the order. Each item value has the form
        /// "salesOrderID|shippingMethodID". For example, "12|3" parses to order 12 and method 3,
        /// and the item is selected when any sales order in the set has ID 12 with method 3. A
        /// value that is not two '|'-separated integers makes the parse or the index throw.
        /// </summary>
        protected void ShippingMethodRadioButtonList_DataBound(object sender, EventArgs e)
        {
            foreach (ListItem item in ((ListControl)sender).Items)
            {
                Int32[] parts = item.Value.Split('|').Select(i => Int32.Parse(i)).ToArray();
                int salesOrderID = parts[0], shippingMethodID = parts[1];

                if (salesOrderSet.SalesOrders.Where(r => r.SalesOrderID == salesOrderID && r.ShippingMethodID == shippingMethodID).Any())
                {
                    item.Selected = true;
                }
            }
        }
    }
}
