/*
 * Handles the payment part of a checkout display. It switches which payment panel is visible,
 * lists a signed-in user's saved payment profiles, and creates, edits or deletes those profiles
 * through UserPaymentController. Saved profiles are bound into PaymentProfileRadioButtonList with
 * values of the form profile|payment, which the edit and delete handlers split back apart and
 * encrypt before calling the controller. When the gateway returns a form post, create and edit
 * redirect the browser through a startup script to a PostForm page and pass
 * UpdatePaymentLinkButton's UniqueID as the extension id; that button's click rebinds the list. A
 * list view handler also moves generated dynamic-form controls into per-row placeholders.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Creates the controller instances held in this control's fields.
        /// </summary>
        public Display()
        {
            salesOrderController = new SalesOrderController();
            rewardsPointController = new RewardsPointController();
            listController = new ListController();
        }

        /// <summary>
        /// The selected value is parsed as an int and turned into the enum without range checking.
        /// An empty selection makes int.Parse throw, and an unknown number leaves every panel
        /// hidden.
        /// </summary>
        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType paymentMethodType = (Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType)Enum.ToObject(typeof(Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

            // All three panels are hidden first, so at most one is shown after the branch below.
            CreditCardPanel.Visible = false;
            PaymentProfilePanel.Visible = false;
            MolliePanel.Visible = false;

            // Show the appropriate panel
            if (paymentMethodType == Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.CreditCard)
            {
                CreditCardPanel.Visible = true;
            }
            else if (paymentMethodType == Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PaymentProfile)
            {
                PaymentProfilePanel.Visible = true;
                // The saved-profile list is loaded only when its panel opens, not on every method
                // change.
                BindPaymentProfile();
            }
            else if (paymentMethodType == Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Mollie)
            {
                MolliePanel.Visible = true;
            }

            // Tax, shipping and order totals are reloaded after each method change so the
            // displayed amounts follow the chosen payment method.
            LoadTaxTotal();
            LoadShippingTotal();
            LoadTotal();
            LoadTaxTotal();
            LoadAddressTaxes();
        }

        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadAddressValidations();
        }

        /// <summary>
        /// A billing postal code change matters here only while shipping mirrors billing.
        /// </summary>
        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                // The billing address is copied first, so validation sees the new postal code on
                // the shipping side.
                CopyBillingAddressToShippingAddress();
                LoadAddressValidations();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            LoadAddressValidations();
        }

        /// <summary>
        /// For each data row, this moves the controls of the matching row of the generated
        /// dynamic-form table into the row's three placeholders. Nothing happens unless a
        /// dynamic-form code is set and the form has produced at least one child control.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                if (dynamicFormCode != null && dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.DynamicForm)
                {
                    if (dynamicFormControl != null)
                    {
                        if (dynamicFormControl.Controls.Count > 0)
                        {
                            // Get the placeholders for each column
                            PlaceHolder attributeLabelPlaceHolder = (PlaceHolder)e.Item.FindControl("AttributeLabelPlaceHolder");
                            PlaceHolder attributeValidatorPlaceHolder = (PlaceHolder)e.Item.FindControl("AttributeValidatorPlaceHolder");
                            PlaceHolder attributeInputPlaceHolder = (PlaceHolder)e.Item.FindControl("AttributeInputPlaceHolder");

                            // Controls are gathered into lists before being moved. Adding a
                            // control to a new parent removes it from its old Controls collection,
                            // which would change the collection while it is being enumerated.
                            List<Control> labels = new List<Control>();
                            List<Control> validators = new List<Control>();
                            List<Control> inputs = new List<Control>();

                            // Get the row
                            foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                            {
                                // Labels are matched by exact type, so subclasses of Label are not
                                // moved. Validators match any BaseValidator subclass, and any
                                // other control in the first cell stays where it is.
                                if (control.GetType() == typeof(Label))
                                {
                                    labels.Add(control);
                                }
                                else if (control is BaseValidator)
                                {
                                    validators.Add(control);
                                }
                            }

                            // Get the row
                            foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                            {
                                inputs.Add(control);
                            }

                            // Add each to the appropriate placeholders
                            foreach (Control control in labels)
                            {
                                attributeLabelPlaceHolder.Controls.Add(control);
                            }

                            foreach (Control control in validators)
                            {
                                attributeValidatorPlaceHolder.Controls.Add(control);
                            }

                            foreach (Control control in inputs)
                            {
                                attributeInputPlaceHolder.Controls.Add(control);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the saved-profile list and keeps the previous selection when its value still
        /// exists; otherwise it selects the first item. Guests (UserID of zero or less) get an
        /// empty list. Edit and Delete show only when there are items, and Create is always shown.
        /// </summary>
        private void BindPaymentProfile()
        {
            // The selection is read before Items.Clear, because clearing discards it.
            string selectedPaymentMethodType = PaymentProfileRadioButtonList.SelectedValue;

            PaymentProfileRadioButtonList.Items.Clear();

            if (user.UserID > 0)
            {
                UserPayment userPayment = new UserPayment();
                userPayment.CreateDate = DateTime.UtcNow;
                userPayment.UpdateDate = DateTime.UtcNow;
                userPayment.PaymentMethod = (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PaymentProfile;
                userPayment.UserID = user.UserID;
                // The lookup record has a null profile number and the PaymentProfile method, and
                // it is passed to GetPayments together with user and portal.
                userPayment.ProfileNumber = null;
                userPayment.PortalID = base.PortalId;

                List<Fenrotor.Gateway.Payment> userPayments = (UserPaymentController.Instance.GetPayments(userPayment, base.PortalId));

                foreach (Fenrotor.Gateway.Payment thisPayment in userPayments)
                {
                    // The item value joins both numbers with '|'. For example, profile "P1" and
                    // payment "A7" give "P1|A7", which Edit and Delete split apart again.
                    PaymentProfileRadioButtonList.Items.Add(new ListItem(thisPayment.Description, thisPayment.ProfileNumber + "|" + thisPayment.PaymentNumber));
                }

                if (PaymentProfileRadioButtonList.Items.Count > 0)
                {
                    if (PaymentProfileRadioButtonList.Items.FindByValue(selectedPaymentMethodType) != null)
                    {
                        PaymentProfileRadioButtonList.SelectedValue = selectedPaymentMethodType;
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
            // Bind the payment profile list
            BindPaymentProfile();
        }

        /// <summary>
        /// Adds a payment for the current user and first creates a guest user from the billing
        /// fields if there is none. If the gateway answers with a form post, the browser is
        /// redirected to it. Otherwise the gateway's numbers are stored locally and the list is
        /// rebound. Any exception is logged and shown as a red module message.
        /// </summary>
        protected void CreatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Create new user if there is none
                if (user.UserID <= 0)
                {
                    // A missing affiliate cookie gives Null.NullInteger. A non-numeric cookie
                    // makes int.Parse throw, and the catch below reports that.
                    int affiliateID = (Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID] == null) ? Null.NullInteger : int.Parse(Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID].Value);

                    user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, affiliateID, this.PortalSettings, Configuration.CheckoutAnonymousAccountReuse);

                    // A null result is turned into an exception so it reaches the same error
                    // display.
                    if (user == null)
                    {
                        throw new Exception("Adding user failed.");
                    }
                }

                UserPayment userPayment = new UserPayment();
                userPayment.CreateDate = DateTime.UtcNow;
                userPayment.UpdateDate = DateTime.UtcNow;
                userPayment.UserID = user.UserID;
                userPayment.PortalID = base.PortalId;
                // The method comes from the radio list, so it is whatever the shopper has
                // selected, not forced to PaymentProfile.
                userPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);

                //// Create a new user payment
                UserPaymentController.Instance.CreatePayment(userPayment, base.PortalId);

                if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                {
                    // The JavaScript string literal opens with the single quote after
                    // "window.location =" and is closed by the trailing quote added below.
                    string script = "window.location = '/ctl/PostForm/extensionid/" + UpdatePaymentLinkButton.UniqueID + "/default.aspx";
                    // Order matters. Real double quotes become &quot; and single quotes are
                    // escaped for the JS string literal first. Only then do the [[ ]] markers
                    // become double quotes, so they are not escaped. For example, a="x" [[b]]
                    // becomes a=&quot;x&quot; "b".
                    string cleanedPaymentGatewayPaymentFormPost = userPayment.PaymentGatewayPaymentFormPost.Replace("\"", "&quot;").Replace("'", "\\'").Replace("[[", "\"").Replace("]]", "\"");
                    // The escaped form post travels as the extensionparameter query value, and
                    // "&mctl=Checkout'" ends both the URL and the string literal.
                    script = script + "?extensionparameter=" + cleanedPaymentGatewayPaymentFormPost + "&mctl=Checkout'";

                    // Registering with UpdatePanel1 makes the script run after a partial postback
                    // as well; "createPayment" is the key that identifies the script.
                    ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "createPayment", script, true);
                }
                else
                {
                    //// Set values
                    userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                    // Without a form post, the gateway's payment number, profile number and hint
                    // are copied onto the record so the local insert stores them.
                    userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                    userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;

                    //// Insert
                    new UserPaymentController().Insert(userPayment);

                    // Bind the payment profile list
                    BindPaymentProfile();
                }
            }
            catch (Exception exc)
            {
                // The error is logged without being rethrown, so the page keeps rendering and
                // shows the message in MessagePlaceHolder.
                Exceptions.ProcessModuleLoadException(exc.Message, this, exc, false);
                var msg = DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError);
                MessagePlaceHolder.Controls.Add(msg);
            }
        }

        /// <summary>
        /// Updates the selected saved payment. Nothing happens when no item is selected. A redirect
        /// follows only when the gateway returns a form post, and the list is not rebound here
        /// otherwise.
        /// </summary>
        protected void EditPaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                string profileValue = PaymentProfileRadioButtonList.SelectedValue;

                if (!string.IsNullOrEmpty(profileValue))
                {
                    // A value with no '|' yields a single element, so profileValues[1] throws
                    // IndexOutOfRangeException, which the catch below turns into an error message.
                    string[] profileValues = profileValue.Split(new char[] { '|' });

                    string profileNumber = profileValues[0];
                    string paymentNumber = profileValues[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = user.UserID;
                    userPayment.PortalID = base.PortalId;
                    userPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    // Both numbers are encrypted with the configured key before they are handed to
                    // the controller, in the same way as for delete.
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                    UserPaymentController.Instance.UpdatePayment(userPayment, base.PortalId);

                    if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                    {
                        string script = "window.location = '/ctl/PostForm/extensionid/" + UpdatePaymentLinkButton.UniqueID + "/default.aspx";
                        // The form post is escaped in the same order as in create: real quotes and
                        // apostrophes first, then the [[ ]] markers become double quotes.
                        string cleanedPaymentGatewayPaymentFormPost = userPayment.PaymentGatewayPaymentFormPost.Replace("\"", "&quot;").Replace("'", "\\'").Replace("[[", "\"").Replace("]]", "\"");
                        script = script + "?extensionparameter=" + cleanedPaymentGatewayPaymentFormPost + "&mctl=Checkout'";

                        // A separate script key, "editPayment", keeps this registration apart from
                        // the create script.
                        ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "editPayment", script, true);
                    }
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(exc.Message, this, exc, false);
                var msg = DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError);
                MessagePlaceHolder.Controls.Add(msg);
            }
        }

        /// <summary>
        /// Deletes the selected saved payment, identified by the same split and encrypted numbers
        /// as in edit. Nothing happens when no item is selected.
        /// </summary>
        protected void DeletePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                string profileValue = PaymentProfileRadioButtonList.SelectedValue;

                if (!string.IsNullOrEmpty(profileValue))
                {
                    string[] profileValues = profileValue.Split(new char[] { '|' });

                    string profileNumber = profileValues[0];
                    string paymentNumber = profileValues[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = user.UserID;
                    userPayment.PortalID = base.PortalId;
                    userPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

                    UserPaymentController.Instance.DeletePayment(userPayment, base.PortalId);

                    // Rebinding removes the deleted item, and because its value is gone the
                    // selection falls back to the first remaining item.
                    BindPaymentProfile();
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(exc.Message, this, exc, false);
                var msg = DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError);
                MessagePlaceHolder.Controls.Add(msg);
            }
        }
    }
}
