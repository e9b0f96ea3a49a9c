/*
 * Code-behind for a checkout review form. It keeps the payment, shipping and sales-order controls
 * in step on each postback, and on submit it validates, saves and finalizes the order. The review
 * click checks the page validators, optionally checks a European VAT number and requires every
 * shipping radio list to offer at least one option. It can copy billing to shipping, then runs
 * ProcessSalesOrder, ProcessCustomer and ProcessPaymentButton in that order. Changing the order
 * method or payment method saves the order, rebuilds cart and coupons, saves again and refreshes
 * totals. The handlers share the user and salesOrderSet fields, and user can be replaced by a
 * guest account part-way through a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Display"/> class.
        /// </summary>
        public Display()
        {
            // ASP.NET builds a new control instance for each request, so these controllers live
            // for one request and are shared by every handler below.
            salesOrderController = new SalesOrderController();
            rewardsPointController = new RewardsPointController();
            listController = new ListController();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the <c>Click</c> event of the <c>ReviewOrderLinkButton</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void ReviewOrderLinkButton_Click(object sender, EventArgs e)
        {
            // IsValid reflects the validators that ran for this postback. When any of them fails,
            // nothing below runs, including the scroll reset.
            if (Page.IsValid)
            {
                // A single try covers validation, saving, guest creation and payment. Any
                // exception becomes a red message and a log entry instead of an error page, and
                // the scroll reset still runs afterwards.
                try
                {
                    // verify tax business number for European users.
                    if (Configuration.SalesOrderBusinessTaxNumberValidate &&
                            !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) &&
                            Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) &&
                            !new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                    {
                        // The VAT check runs only when the setting is on, a number was typed and
                        // the billing country is in the EU. An empty number skips it. Returning
                        // here stops before anything is saved.
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));

                        return;
                    }

                    // verify that a shipping method is select if shipping is required.
                    if (ShippingSectionPanel.Visible)
                    {
                        // Every RadioButtonList nested anywhere in the shipping repeater is
                        // collected. A list with no items means no shipping method exists for that
                        // group, and checkout stops. A list that has items but no selection is not
                        // rejected here.
                        List<RadioButtonList> radioButtonLists = new List<RadioButtonList>();
                        Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType<RadioButtonList>(radioButtonLists, ShippingMethodRepeater);

                        foreach (RadioButtonList radioButtonList in radioButtonLists)
                        {
                            if (radioButtonList.Items.Count == 0)
                            {
                                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ShippingMethodsUndefined, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                                return;
                            }
                        }
                    }

                    // The copy must happen before ProcessSalesOrder and ProcessCustomer, so that
                    // both the order and any saved shipping address use the billing values.
                    if (SameAsBillingCheckBox.Checked)
                    {
                        CopyBillingAddressToShipping();
                    }

                    // The order matters. ProcessCustomer may create a guest user and then fills
                    // and saves the order again, so it runs after the order step and before the
                    // payment button is handled.
                    ProcessSalesOrder();

                    // create or update user record.
                    ProcessCustomer();

                    ProcessPaymentButton();
                }
                catch (Exception exception)
                {
                    // The raw exception text is shown to the shopper, and the exception is also
                    // passed to the module exception handler for logging.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
                    Exceptions.ProcessModuleLoadException(this, exception, false);
                }

                Util.ResetScrollPosition(Page);
            }
        }

        /// <summary>
        /// Handles the <c>SelectedIndexChanged</c> event of the <c>SalesOrderMethodsRadioButtonList</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the Payment method shows the payment panel. Any other selected value hides it.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
            {
                ShowPaymentMethodsPanel();
            }
            else
            {
                HidePaymentMethodsPanel();
            }

            // The order is saved twice. The first save records the new selection before cart and
            // coupon processing run, and the second records whatever those steps changed. Totals
            // are updated last so the labels match the saved order.
            SaveSalesOrder();
            ProcessCartList();
            ProcessCouponCodes();
            SaveSalesOrder();
            UpdateTotalLabels();
        }

        /// <summary>
        /// Handles the <c>SelectedIndexChanged</c> event of the <c>PaymentMethodRadioButtonList</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list values hold the integer value of a PaymentMethodType member as text. It is
            // parsed and mapped back to the enum.
            PaymentMethodType paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

            // All three panels are hidden first, so at most one is visible afterwards. A method
            // other than ACH, CreditCard or PaymentProfile leaves all three hidden.
            ACHPanel.Visible = false;
            CreditCardPanel.Visible = false;
            PaymentProfilePanel.Visible = false;

            if (paymentMethod == PaymentMethodType.ACH)
            {
                ACHPanel.Visible = true;
            }
            else if (paymentMethod == PaymentMethodType.CreditCard)
            {
                CreditCardPanel.Visible = true;
            }
            else if (paymentMethod == PaymentMethodType.PaymentProfile)
            {
                PaymentProfilePanel.Visible = true;
                // The profile list is rebuilt each time the profile method is picked, so it shows
                // the payments currently stored for the user.
                FillPaymentProfileRadioButtonList();
            }

            // This uses the same save, rebuild, save, refresh sequence as the order-method
            // handler, so totals follow the new payment method.
            SaveSalesOrder();
            ProcessCartList();
            ProcessCouponCodes();
            SaveSalesOrder();
            UpdateTotalLabels();
        }

        /// <summary>
        /// Handles the <c>SelectedIndexChanged</c> event of the <c>ShippingSubdivisionDropDownList</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The shipping options are rebuilt because they depend on the chosen subdivision.
            FillShippingMethodRepeater();
        }

        /// <summary>
        /// Handles the <c>TextChanged</c> event of the <c>BillingPostalCodeTextBox</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            // A billing postal code only affects shipping when shipping mirrors billing. The copy
            // runs first so the repeater is filled from the updated shipping fields.
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShipping();
                FillShippingMethodRepeater();
            }
        }

        /// <summary>
        /// Handles the <c>TextChanged</c> event of the <c>ShippingPostalCodeTextBox</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            // The shipping options are rebuilt from the new postal code.
            FillShippingMethodRepeater();
        }

        /// <summary>
        /// Handles the <c>ItemCreated</c> event of the <c>DynamicFormListView</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ListViewItemEventArgs"/> instance containing the event data.</param>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            // This acts only for data items, and only when the dynamic form is HTML-typed and its
            // built control has children. The first child is treated as a table whose row at the
            // item's DataItemIndex holds that field.
            if (e.Item.ItemType == ListViewItemType.DataItem &&
                dynamicFormCode != null &&
                dynamicFormCode.Type == CodeType.HTML &&
                dynamicFormControl != null &&
                dynamicFormControl.Controls.Count > 0)
            {
                // Each list item template must contain these three placeholders, which receive the
                // field's label, validators and input controls.
                PlaceHolder dynamicFormTextPlaceHolder = (PlaceHolder)e.Item.FindControl("DynamicFormTextPlaceHolder");
                PlaceHolder dynamicFormDescriptionPlaceHolder = (PlaceHolder)e.Item.FindControl("DynamicFormDescriptionPlaceHolder");
                PlaceHolder dynamicFormControlPlaceHolder = (PlaceHolder)e.Item.FindControl("DynamicFormControlPlaceHolder");

                // Controls are gathered into lists before being moved. Adding a control to a new
                // parent removes it from its old Controls collection, which would change the
                // collection while it is being enumerated.
                List<Control> text = new List<Control>();
                List<Control> description = new List<Control>();
                List<Control> control = new List<Control>();

                // In cell 0, only controls whose exact type is Label count as text, so subclasses
                // of Label are skipped. Validators become the description, and any other control
                // in that cell is left where it is.
                foreach (Control item in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                {
                    if (item.GetType() == typeof(Label))
                    {
                        text.Add(item);
                    }
                    else if (item is BaseValidator)
                    {
                        description.Add(item);
                    }
                }

                // Every control in cell 1 is taken as the field's input, in its original order.
                foreach (Control item in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                {
                    control.Add(item);
                }

                // Adding each control to the placeholder re-parents it, so it leaves the table and
                // renders inside the list item.
                foreach (Control item in text)
                {
                    dynamicFormTextPlaceHolder.Controls.Add(item);
                }

                foreach (Control item in description)
                {
                    dynamicFormDescriptionPlaceHolder.Controls.Add(item);
                }

                foreach (Control item in control)
                {
                    dynamicFormControlPlaceHolder.Controls.Add(item);
                }
            }
        }

        /// <summary>
        /// Fills the payment profile radio button list.
        /// </summary>
        void FillPaymentProfileRadioButtonList()
        {
            // The current selection is kept before the list is cleared, so it can be restored if
            // the same profile is still present after the rebuild.
            string selectedValue = PaymentProfileRadioButtonList.SelectedValue;

            PaymentProfileRadioButtonList.Items.Clear();

            // Only a real account, with UserID above zero, can have stored profiles. Guests see an
            // empty list with no edit or delete buttons.
            if (user.UserID > 0)
            {
                // This object serves as the lookup criteria for GetPayments: the current user and
                // portal, the PaymentProfile method, and no profile number.
                UserPayment userPayment = new UserPayment();
                userPayment.UserPaymentGUID = Guid.NewGuid();
                userPayment.CreateDate = DateTime.UtcNow;
                userPayment.UpdateDate = DateTime.UtcNow;
                userPayment.PaymentMethod = (int)PaymentMethodType.PaymentProfile;
                userPayment.UserID = user.UserID;
                userPayment.ProfileNumber = null;
                userPayment.PortalID = PortalId;

                foreach (Payment payment in UserPaymentController.Instance.GetPayments(userPayment, PortalId))
                {
                    // Each item value joins profile and payment numbers with a pipe, for example
                    // profile P1 and payment N7 give "P1|N7". The edit and delete handlers split
                    // on that pipe to get both parts back.
                    PaymentProfileRadioButtonList.Items.Add(new ListItem(payment.Description, payment.ProfileNumber + "|" + payment.PaymentNumber));
                }

                if (PaymentProfileRadioButtonList.Items.Count > 0)
                {
                    // The earlier choice is restored if it is still listed. Otherwise the first
                    // profile is selected, so a non-empty list always has a selection.
                    if (PaymentProfileRadioButtonList.Items.FindByValue(selectedValue) != null)
                    {
                        PaymentProfileRadioButtonList.SelectedValue = selectedValue;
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

            // The create button is always shown, even for anonymous shoppers, because its handler
            // creates a guest account when needed.
            CreatePaymentLinkButton.Visible = true;
        }

        /// <summary>
        /// Handles the <c>Click</c> event of the <c>UpdatePaymentLinkButton</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void UpdatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            FillPaymentProfileRadioButtonList();
        }

        /// <summary>
        /// Handles the <c>Click</c> event of the <c>CreatePaymentLinkButton</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void CreatePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A shopper without an account gets a guest user built from the billing fields,
                // the current culture and any affiliate cookie. When the cookie is absent, the
                // affiliate id is Null.NullInteger.
                if (user.UserID <= 0)
                {
                    int affiliateID = Request.Cookies[Global.CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[Global.CookieKeys.AffiliateID].Value);

                    user = Util.CreateGuestUser(
                        BillingFirstNameTextBox.Text,
                        BillingLastNameTextBox.Text,
                        BillingStreetTextBox.Text,
                        BillingCityTextBox.Text,
                        BillingCountryDropDownList.SelectedValue,
                        BillingSubdivisionDropDownList.SelectedValue,
                        BillingPostalCodeTextBox.Text,
                        BillingEmailTextBox.Text,
                        BillingPhoneTextBox.Text,
                        Thread.CurrentThread.CurrentCulture.Name,
                        affiliateID,
                        PortalSettings,
                        Configuration.CheckoutAnonymousAccountReuse);

                    // A null result means no user could be created. The exception is caught below
                    // and shown as the missing-user message.
                    if (user == null)
                    {
                        throw new Exception(Localization.GetString(Global.LocalizedStrings.Message_MissingUser, Global.FilePaths.LocalSharedResourceFile));
                    }
                }

                UserPayment userPayment = new UserPayment();
                userPayment.UserPaymentGUID = Guid.NewGuid();
                userPayment.CreateDate = DateTime.UtcNow;
                userPayment.UpdateDate = DateTime.UtcNow;
                userPayment.UserID = user.UserID;
                userPayment.PortalID = PortalId;
                // The payment method comes from the selected radio item, so the payment method
                // list must have a selection here.
                userPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);

                // After CreatePayment, the gateway fields of this same object are read to decide
                // between showing a hosted form and storing the payment directly.
                UserPaymentController.Instance.CreatePayment(userPayment, PortalId);

                // A non-empty form post means the gateway supplies a form for the shopper to fill
                // in. Otherwise the returned numbers are stored at once.
                if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                {
                    // The page-side callBack clicks the element whose id is the update button's
                    // UniqueID. That posts back to UpdatePaymentLinkButton_Click, which refills
                    // the profile list once the gateway form finishes.
                    string startupScript = "function callBack( profile ) { var profileInput = document.getElementById( '" + UpdatePaymentLinkButton.UniqueID + "' ); profileInput.click(); }";

                    // Double quotes become single quotes so the markup can sit inside the
                    // double-quoted script string built next. href='#' is removed, and frame tags
                    // become iframe so the markup can live inside the dialog element.
                    string payment = userPayment.PaymentGatewayPaymentFormPost.Replace(@"""", @"'").Replace(@"href='#'", "").Replace(@"<frame", "<iframe").Replace(@"</frame", "</iframe");

                    // The jQuery UI dialog on the updatePaymentIFrameDialog element receives the
                    // form markup and is then opened.
                    startupScript = startupScript + "$( '.updatePaymentIFrameDialog' ).html(\"" + payment + "\"); $( '.updatePaymentIFrameDialog' ).dialog( 'open' );";

                    // Registering against UpdatePanel1 lets the script run after a partial
                    // postback too. The fixed key stops it from being registered twice in one
                    // response.
                    ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "UpdatePaymentIFrameDialog", startupScript, true);
                }
                else
                {
                    // The gateway-returned payment number, profile number and hint are copied into
                    // the stored fields before the record is inserted.
                    userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                    userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                    userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;

                    // add data to database.
                    UserPaymentController controller = new UserPaymentController();

                    controller.Insert(userPayment);
                }
            }
            catch (Exception exception)
            {
                // The error is logged and shown. A guest user created earlier in this handler
                // stays assigned to the user field.
                Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Handles the <c>Click</c> event of the <c>EditPaymentLinkButton</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void EditPaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The selected value has the "profile|payment" form built by
                // FillPaymentProfileRadioButtonList. When nothing is selected, nothing is done.
                string selectedValue = PaymentProfileRadioButtonList.SelectedValue;

                if (!string.IsNullOrEmpty(selectedValue))
                {
                    string[] strings = selectedValue.Split(new char[] { '|' });
                    string profile = strings[0];
                    string payment = strings[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.UserPaymentGUID = Guid.NewGuid();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = user.UserID;
                    userPayment.PortalID = PortalId;
                    userPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    // Both parts are encrypted with the configured key before UpdatePayment
                    // receives them.
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profile, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(payment, Configuration.DecryptedSecurityEncryptionKey);

                    UserPaymentController.Instance.UpdatePayment(userPayment, PortalId);

                    // As in the create handler, a gateway form post is shown in the dialog. When
                    // there is no form post, nothing further happens here.
                    if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                    {
                        string startupScript = "function callBack( profile ) { var profileInput = document.getElementById( '" + UpdatePaymentLinkButton.UniqueID + "' ); profileInput.click(); }";

                        string formPost = userPayment.PaymentGatewayPaymentFormPost.Replace(@"""", @"'").Replace(@"href='#'", "").Replace(@"<frame", "<iframe").Replace(@"</frame", "</iframe");

                        startupScript = startupScript + "$( '.updatePaymentIFrameDialog' ).html(\"" + formPost + "\"); $( '.updatePaymentIFrameDialog' ).dialog( 'open' );";

                        ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "UpdatePaymentIFrameDialog", startupScript, true);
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
        /// Handles the <c>Click</c> event of the <c>DeletePaymentLinkButton</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void DeletePaymentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The selection uses the same "profile|payment" format as in the edit handler.
                string selectedValue = PaymentProfileRadioButtonList.SelectedValue;

                if (!string.IsNullOrEmpty(selectedValue))
                {
                    string[] strings = selectedValue.Split(new char[] { '|' });
                    string profile = strings[0];
                    string payment = strings[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.UserPaymentGUID = Guid.NewGuid();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = user.UserID;
                    userPayment.PortalID = PortalId;
                    userPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    // The numbers are encrypted with the configured key, as for an edit, before
                    // DeletePayment receives them.
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profile, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(payment, Configuration.DecryptedSecurityEncryptionKey);

                    UserPaymentController.Instance.DeletePayment(userPayment, PortalId);

                    // The list is rebuilt so the removed profile disappears and the selection
                    // falls back to the first remaining one.
                    FillPaymentProfileRadioButtonList();
                }
            }
            catch (Exception exception)
            {
                Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Handles the <c>DataBound</c> event of the <c>ShippingMethodRadioButtonList</c> control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void ShippingMethodRadioButtonList_DataBound(object sender, EventArgs e)
        {
            // Each item value is "salesOrderID|shippingMethodID". For example "12|3" is selected
            // when the set holds sales order 12 with ShippingMethodID 3, so saved choices survive
            // rebinding.
            foreach (ListItem item in ((ListControl)sender).Items)
            {
                string[] guids = item.Value.Split(new char[] { '|' });

                int salesOrderID = int.Parse(guids[0]);
                int shippingMethodID = int.Parse(guids[1]);

                if (salesOrderSet.SalesOrders.Where(o => o.SalesOrderID == salesOrderID && o.ShippingMethodID == shippingMethodID).Any())
                {
                    item.Selected = true;
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Creates or updates the customer account and addresses, then saves the sales order.
        /// </summary>
        void ProcessCustomer()
        {
            // process and create user account, if not logged in.
            if (user.UserID <= 0)
            {
                // When no account exists yet, the affiliate id comes from its cookie, or is
                // Null.NullInteger when the cookie is missing.
                int affiliateID = Request.Cookies[Global.CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[Global.CookieKeys.AffiliateID].Value);

                // The guest account is built from the billing fields, the current culture and the
                // portal settings. The reuse setting is passed to the creation call.
                user = Util.CreateGuestUser(
                    BillingFirstNameTextBox.Text,
                    BillingLastNameTextBox.Text,
                    BillingStreetTextBox.Text,
                    BillingCityTextBox.Text,
                    BillingCountryDropDownList.SelectedValue,
                    BillingSubdivisionDropDownList.SelectedValue,
                    BillingPostalCodeTextBox.Text,
                    BillingEmailTextBox.Text,
                    BillingPhoneTextBox.Text,
                    Thread.CurrentThread.CurrentCulture.Name,
                    affiliateID,
                    PortalSettings,
                    Configuration.CheckoutAnonymousAccountReuse);

                // Without a user the order cannot be tied to a customer. The exception ends the
                // review click and is shown by its catch block.
                if (user == null)
                {
                    throw new Exception(Localization.GetString(Global.LocalizedStrings.Message_MissingUser, Global.FilePaths.LocalSharedResourceFile));
                }
            }
            // update user account.
            else if (UpdateUserProfileCheckBox.Checked)
            {
                // A signed-in user's profile is overwritten from the billing fields only when they
                // tick the update box. string.Empty fills the parameter between street and city.
                Util.UpdateUserProfile(
                    user,
                    BillingFirstNameTextBox.Text,
                    BillingLastNameTextBox.Text,
                    BillingStreetTextBox.Text,
                    string.Empty,
                    BillingCityTextBox.Text,
                    BillingCountryDropDownList.SelectedValue,
                    BillingSubdivisionDropDownList.SelectedValue,
                    BillingPostalCodeTextBox.Text,
                    BillingPhoneTextBox.Text,
                    Thread.CurrentThread.CurrentCulture.Name,
                    PortalSettings);
            }

            // update user billing address, if requested.
            if (SaveBillingUserAddressCheckBox.Checked)
            {
                // user.UserID here is the new guest's id when one was just created, so the address
                // is stored against that account.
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

            // update user shipping address, if not the same as billing address, and if requested.
            if (!SameAsBillingCheckBox.Checked &&
                SaveShippingUserAddressCheckBox.Checked)
            {
                // A separate shipping address is saved only when shipping differs from billing and
                // the shopper asked to keep it.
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

            // save sales order.
            FillSalesOrder();
            // The order is filled and saved only after the user is settled, so the saved order
            // carries the final customer data.
            salesOrderController.Update(salesOrderSet.SalesOrder);

            // show the order buttons according to checkout availability.
            if (Configuration.CheckoutPageViewMode == 2)
            {
                XElement message = null;

                // When checkout is available, a set containing a quoted product offers a quote
                // request instead of placing the order. When it is not, the message filled through
                // the ref parameter explains why.
                if (salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref message))
                {
                    if (salesOrderSet.HasQuotedProduct)
                    {
                        PlaceOrderLinkButton.Visible = false;
                        RequestQuoteLinkButton.Visible = true;
                    }
                    else
                    {
                        PlaceOrderLinkButton.Visible = true;
                        RequestQuoteLinkButton.Visible = false;
                    }
                }
                else
                {
                    // Empty localized text shows no message, but both buttons are still hidden.
                    string messageText = ContentLocale.GetValue(message);

                    if (!string.IsNullOrEmpty(messageText))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, messageText, ModuleMessage.ModuleMessageType.RedError));
                    }

                    PlaceOrderLinkButton.Visible = false;
                    RequestQuoteLinkButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Hides the payment methods panel.
        /// </summary>
        void HidePaymentMethodsPanel()
        {
            PaymentMethodsPanel.Visible = false;
        }

        /// <summary>
        /// Shows the payment methods panel.
        /// </summary>
        void ShowPaymentMethodsPanel()
        {
            PaymentMethodsPanel.Visible = true;
        }

        /// <summary>
        /// Item text is the subdivision name and the value is its IsoCode. SelectedValue therefore
        /// passes the IsoCode to guest creation, profile updates and saved addresses.
        /// </summary>
        void AddBillingSubdivision(Subdivision item)
        {
            BillingSubdivisionDropDownList.Items.Add(new ListItem(item.Name, item.IsoCode));
        }

        /// <summary>
        /// Shipping items use the same name and IsoCode pairing as billing, so the same codes reach
        /// the shipping address.
        /// </summary>
        void AddShippingSubdivision(Subdivision item)
        {
            ShippingSubdivisionDropDownList.Items.Add(new ListItem(item.Name, item.IsoCode));
        }

        void AddBillingSubdivisionItem(Subdivision item)
        {
            BillingSubdivisionDropDownList.Items.Add(new ListItem(item.Name, item.IsoCode));
        }

        void AddShippingSubdivisionItem(Subdivision item)
        {
            ShippingSubdivisionDropDownList.Items.Add(new ListItem(item.Name, item.IsoCode));
        }

        #endregion
    }
}
