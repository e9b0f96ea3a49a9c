/*
 * Handles the postbacks of the Standard22 checkout review page. The review button runs a fixed
 * sequence: an optional EU VAT number check, a check that shipping methods exist, copying billing
 * to shipping, saving shipping methods, creating or updating the account and saving user
 * information. Changing the sales order method or payment method switches panels on and off, then
 * recalculates, re-prices and rebinds the order set. Stored payment profiles are listed, created,
 * edited and deleted through UserPaymentController. When the gateway returns a form, it opens in a
 * modal whose close posts back UpdatePaymentLinkButton to rebuild the list. The handlers share the
 * user, salesOrderSet and Configuration members held by the partial class.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Linq;
using Fenrotor.Gateway;
using Fenrotor.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
  /// <summary>
  /// Displays the shopper shopping cart in the Standard22 checkout layout.
  /// </summary>
  public partial class Display : Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
  {
    //---------------------------------------------------------------------------------

    private SalesOrderController salesOrderController = new SalesOrderController();

    private RewardsPointController rewardsPointController = new RewardsPointController();

    private DotNetNuke.Common.Lists.ListController listController = new DotNetNuke.Common.Lists.ListController();

    //---------------------------------------------------------------------------------

    /// <summary>
    /// Creates an user account from checkout data for a guest.
    /// </summary>
    private void CreateCheckoutAccount()
    {
      // A UserID of zero or less means the shopper has no account, so a guest user is built from
      // the billing fields. Otherwise the existing account's profile is updated, but only when the
      // shopper ticked the checkbox.
      if (this.user.UserID <= 0)
      {
        // The affiliate ID comes from its cookie when one is present; otherwise it is DNN's
        // NullInteger. A cookie value that is not numeric makes Int32.Parse throw, and in
        // ReviewOrderLinkButton_Click that exception is caught and shown as an error banner.
        Int32 affiliateID = Request.Cookies[Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID] != null ? Int32.Parse(Request.Cookies[Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID].Value) : DotNetNuke.Common.Utilities.Null.NullInteger;

        // Create guest user
        this.user = Util.CreateGuestUser(this.BillingFirstNameTextBox.Text,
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
                                         this.PortalSettings,
                                         this.Configuration.CheckoutAnonymousAccountReuse);

        // A null result means no guest could be created or reused. The exception carries the
        // message up to the caller's catch block, so nothing below runs.
        if (this.user == null)
        {
          // Should not happen
          throw new Exception(global::Fenrotor.Business.Fenrotor.SolmeTec.Constants.Messages.GuestNotFoundFromEmail);
        }
      }
      else
      {
        // Update Profile
        if (this.UpdateUserProfileCheckBox.Checked)
        {
          // Uses the same billing fields as guest creation, so the profile ends up matching what
          // the shopper typed on this page.
          Util.UpdateUserProfile(this.user,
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

      // Save billing address
      if (this.SaveBillingUserAddressCheckBox.Checked)
      {
        // By this point this.user refers either to the newly created guest or to the existing
        // account, so the address is attached to a real UserID.
        this.CreateUserAddresses(this.user.UserID,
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


      // Save shipping address
      if (!this.SameAsBillingCheckBox.Checked && this.SaveShippingUserAddressCheckBox.Checked)
      {
        // The shipping address is saved separately only when it differs from billing
        // (SameAsBilling unchecked) and the shopper asked to save it. When it is the same as
        // billing, the billing save above already covers it.
        this.CreateUserAddresses(this.user.UserID,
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

      // Save CheckoutAttributes
      this.SaveCheckoutAttributes();

      // The sales order is persisted after the checkout attributes are saved, so the availability
      // check below sees the current data.
      this.salesOrderController.Update(this.salesOrderSet.SalesOrder);

      // Button visibility is decided here only in view mode 2; in any other mode this method
      // leaves the Place Order and Request Quote buttons as they were.
      if (this.Configuration.CheckoutPageViewMode == 2)
      {
        // IsAvailableForCheckout fills this through ref when it returns false, and the localized
        // message is then read from it.
        XElement errorElement = null;

        if (this.salesOrderController.IsAvailableForCheckout(this.salesOrderSet, this.user, Request.UserHostAddress, this.PortalId, ref errorElement))
        {
          // Exactly one of the two buttons is shown. An order set containing a quoted product can
          // only request a quote, while any other set can be placed directly.
          if (!this.salesOrderSet.HasQuotedProduct)
          {
            this.PlaceOrderLinkButton.Visible = true;
            this.RequestQuoteLinkButton.Visible = false;
          }
          else
          {
            this.PlaceOrderLinkButton.Visible = false;
            this.RequestQuoteLinkButton.Visible = true;
          } 
        }
        else
        {
          // Display error message
          String message = Fenrotor.Data.Dnn.ContentLocale.GetValue(errorElement);

          // If the localized message is empty, no banner is added, but both buttons are still
          // hidden below.
          if (!String.IsNullOrEmpty(message))
          {
            this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
          }

          this.PlaceOrderLinkButton.Visible = false;
          this.RequestQuoteLinkButton.Visible = false;
        }
      }
    }

    //-----------------------------------------------------------------------------------

    /// <summary>
    /// Occurs when the link button is clicked.  The click event will continue to be raised 
    /// despite invalid data until a valid value has been entered to ensure the website does
    /// not lose precious sales becuase of validation when the shopper merely wants to edit
    /// their order.
    /// </summary>
    protected void ReviewOrderLinkButton_Click(object sender, EventArgs e)
    {
      // When page validation fails, nothing is saved and the scroll position is not reset.
      if (this.Page.IsValid)
      {
        // Any exception thrown by the steps below is caught, shown to the shopper and logged, and
        // the scroll reset after the block still runs.
        try
        {
          // Check if Business Tax Number has to be validated
          if (this.Configuration.SalesOrderBusinessTaxNumberValidate && !String.IsNullOrEmpty(this.BusinessTaxNumberTextBox.Text) && Fenrotor.Globalization.Union.IsEuropeanUnion(this.BillingCountryDropDownList.SelectedValue))
          {
            // Validate EU VAT number
            TaxClassController taxClassController = new TaxClassController();

            // The VAT check runs only when the setting is on, a number was entered and the billing
            // country is in the EU. An invalid number shows a message and returns before anything
            // is saved, which also skips the scroll reset.
            if (!taxClassController.ValidateEuropeVATNumber(this.BusinessTaxNumberTextBox.Text))
            {
              this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

              return;
            }
          }

          // Check if a shipping method has been selected for every sales order
          if (this.ShippingSectionPanel.Visible)
          {
            // Gathers every RadioButtonList nested at any depth inside ShippingMethodRepeater.
            List<RadioButtonList> radioButtonLists = new List<RadioButtonList>();

            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType<RadioButtonList>(radioButtonLists, this.ShippingMethodRepeater);

            foreach (RadioButtonList radioButtonList in radioButtonLists)
            {
              // A list with no items means no shipping method is on offer, so the review stops
              // here. A list that has items but no selection passes this check.
              if (radioButtonList.Items.Count == 0)
              {
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ShippingMethodsUndefined, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                return;
              }
            }
          }

          // Copying billing into shipping comes first so that the shipping methods, addresses and
          // user information saved below all use the mirrored shipping data.
          if (this.SameAsBillingCheckBox.Checked)
          {
            this.SetShippingInformationFromBillingInformation();
          }

          // The order matters: shipping methods are saved before CreateCheckoutAccount, which
          // saves the checkout attributes, updates the sales order and may toggle the buttons, and
          // SaveUserInformation runs last, once this.user is set.
          this.SaveSelectedShippingMethods();

          this.CreateCheckoutAccount();

          this.SaveUserInformation();
        }
        // Incorrect value entered
        catch (Exception exception)
        {
          this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exception.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

          // Log exception
          DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exception, false);
        }

        // Reached after success or after a caught exception, but not after the early returns for
        // an invalid VAT number or a missing shipping method.
        Util.ResetScrollPosition(this.Page);
      }
    }

    //---------------------------------------------------------------------------------

    /// <summary>
    /// Hides the payment methods panel.
    /// </summary>
    private void HidePaymentMethodPanel()
    {
      this.PaymentMethodsPanel.Visible = false;
    }

    //---------------------------------------------------------------------------------

    /// <summary>
    /// Shows the payment methods panel.
    /// </summary>
    private void ShowPaymentMethodPanel()
    {
      this.PaymentMethodsPanel.Visible = true;
    }

    //--------------------------------------------------------------------------------

    /// <summary>
    /// Occurs when the SalesOrderMethodsRadioButtonList selected item changes.
    /// </summary>
    protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The payment method panel is shown only when the chosen sales order method equals the
      // payment constant; every other choice hides it.
      if (this.SalesOrderMethodsRadioButtonList.SelectedValue == FenrotorConstants.PaymentSalesOrderMethod)
      {
        this.ShowPaymentMethodPanel();
      }
      else
      {
        this.HidePaymentMethodPanel();
      }

      // The order set is calculated, the payment provider items and totals are set from it, and
      // then it is calculated again so the bound set reflects the values those two steps produced.
      this.CalculateSalesOrderSet();

      this.SetPaymentProviderItems();

      this.SetTotals();

      this.CalculateSalesOrderSet();

      this.BindSalesOrderSet();

    }

    //-------------------------------------------------------------------------------

    protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The selected value is parsed as an integer and converted to the enum. Enum.ToObject also
      // accepts numbers that are not defined members; such a value matches none of the branches,
      // so all three panels stay hidden.
      PaymentMethodType paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue));

      // All three panels are hidden first so that at most one is visible when the branches below
      // finish.
      this.CreditCardPanel.Visible = false;
      this.PaymentProfilePanel.Visible = false;
      this.MolliePanel.Visible = false;

      if (paymentMethodType == PaymentMethodType.CreditCard)
      {
        this.CreditCardPanel.Visible = true;
      }
      else if (paymentMethodType == PaymentMethodType.Token)
      {
        this.PaymentProfilePanel.Visible = true;

        // Choosing Token rebuilds the list of stored profiles for the current user.
        this.UpdatePaymentProfilePanel();
      }
      else if (paymentMethodType == PaymentMethodType.Mollie)
      {
        this.MolliePanel.Visible = true;
      }

      // Same recalculate, re-price, recalculate and bind sequence as the sales order method
      // handler.
      this.CalculateSalesOrderSet();

      // Needed to get total discount
      this.SetPaymentProviderItems();

      this.SetTotals();

      this.CalculateSalesOrderSet();

      this.BindSalesOrderSet();

    }

    //---------------------------------------------------------------------------------

    protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Freight provider options depend on the shipping subdivision, so they are rebuilt whenever
      // it changes.
      this.SetFreightServiceProviderItems();
    }

    //---------------------------------------------------------------------------------

    protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
    {
      // A billing postal code change matters for shipping only while shipping mirrors billing. The
      // copy runs before the rebuild so freight options use the new postal code.
      if (this.SameAsBillingCheckBox.Checked)
      {
        this.SetShippingInformationFromBillingInformation();

        this.SetFreightServiceProviderItems();
      }
    }

    //---------------------------------------------------------------------------------

    protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
    {
      // Freight provider options are rebuilt from the new shipping postal code.
      this.SetFreightServiceProviderItems();
    }

    //---------------------------------------------------------------------------------

    /// <summary>
    /// Occurs after all data-bound items have been created and just before data binding occurs for each item.
    /// </summary>
    protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
    {
      // Controls are moved only for data rows when the dynamic form uses Liquid code and a
      // generated form control with children exists. Its first child is cast to HtmlTable, and
      // table row N is paired with data item N.
      if (e.Item.ItemType == ListViewItemType.DataItem && this.dynamicFormCode != null && this.dynamicFormCode.Type == CodeType.Liquid && this.dynamicFormControl != null && this.dynamicFormControl.Controls.Count > 0)
      {
        PlaceHolder labelsPlaceHolder = (PlaceHolder)e.Item.FindControl("LabelsPlaceHolder");
        PlaceHolder validatorsPlaceHolder = (PlaceHolder)e.Item.FindControl("ValidatorsPlaceHolder");
        PlaceHolder wrappedInTablePlaceHolder = (PlaceHolder)e.Item.FindControl("WrappedInTablePlaceHolder");

        // Get objects for this row
        HtmlTable table = (HtmlTable)this.dynamicFormControl.Controls[0];
        Int32 dataItemIndex = ((ListViewDataItem)e.Item).DataItemIndex;

        List<Control> labels = new List<Control>();
        List<Control> validators = new List<Control>();
        List<Control> wrappedInTable = new List<Control>();

        // From the first cell, only controls whose exact type is Label count as labels (subclasses
        // fail the GetType comparison), while anything derived from BaseValidator counts as a
        // validator. Any other control stays in the table.
        foreach (Control child in table.Rows[dataItemIndex].Cells[0].Controls)
        {
          if (child.GetType() == typeof(Label))
          {
            labels.Add(child);
          }
          else if (child is BaseValidator)
          {
            validators.Add(child);
          }
        }

        // Every child of the second cell is moved into the wrapped placeholder.
        foreach (Control child in table.Rows[dataItemIndex].Cells[1].Controls)
        {
          wrappedInTable.Add(child);
        }

        // The controls were collected into lists first because adding a control to another
        // collection removes it from its old parent. Moving them while enumerating the cell would
        // change that collection during iteration.
        foreach (Control control in labels)
        {
          labelsPlaceHolder.Controls.Add(control);
        }

        foreach (Control control in validators)
        {
          validatorsPlaceHolder.Controls.Add(control);
        }

        foreach (Control control in wrappedInTable)
        {
          wrappedInTablePlaceHolder.Controls.Add(control);
        }
      }
    }

    //---------------------------------------------------------------------------------

    private void UpdatePaymentProfilePanel()
    {
      // Save the original selected profile number to retain the users selection. it will be lost after the databinding otherwise.
      var selectedProfileNumber = PaymentProfileRadioButtonList.SelectedValue;
      
      // The previous selection was saved above because clearing the items loses it.
      this.PaymentProfileRadioButtonList.Items.Clear();

      // A user without an account has no stored profiles, so only Create is offered and Edit and
      // Delete are hidden.
      if (this.user.UserID > 0)
      {
        // Describes the user, portal and Token method for the GetPayments lookup, with no profile
        // number set.
        UserPayment userPayment = new UserPayment();
        userPayment.CreateDate = DateTime.UtcNow;
        userPayment.UpdateDate = DateTime.UtcNow;
        userPayment.PaymentMethod = (int)PaymentMethodType.Token;
        userPayment.UserID = this.user.UserID;
        userPayment.ProfileNumber = null;
        userPayment.PortalID = this.PortalId;

        List<Payment> userPayments = UserPaymentController.Instance.GetPayments(userPayment, this.PortalId);

        foreach (Payment payment in userPayments)
        {
          // Each item value is "profileNumber|paymentNumber"; the Edit and Delete handlers split
          // it back on '|'.
          this.PaymentProfileRadioButtonList.Items.Add(new ListItem(payment.Description, payment.ProfileNumber + "|" + payment.PaymentNumber));
        }

        // The earlier choice is restored if it is still in the list; otherwise the first profile
        // is selected, so a non-empty list always has a selection.
        if (this.PaymentProfileRadioButtonList.Items.Count > 0)
        {
          // set the original selected profile back.
          if (this.PaymentProfileRadioButtonList.Items.FindByValue(selectedProfileNumber) != null)
          {
            this.PaymentProfileRadioButtonList.SelectedValue = selectedProfileNumber;
          }
          else
          {
            this.PaymentProfileRadioButtonList.SelectedIndex = 0;
          }

          this.EditPaymentLinkButton.Visible = true;
          this.DeletePaymentLinkButton.Visible = true;
        }
        else
        {
          this.EditPaymentLinkButton.Visible = false;
          this.DeletePaymentLinkButton.Visible = false;
        }
      }
      else
      {
        this.EditPaymentLinkButton.Visible = false;
        this.DeletePaymentLinkButton.Visible = false;
      }

      // Create stays available in every case, including for users without an account.
      this.CreatePaymentLinkButton.Visible = true;
    }

    //---------------------------------------------------------------------------------

    protected void UpdatePaymentLinkButton_Click(object sender, EventArgs e)
    {
      // This button is the postback target of the modal's close callback, so the profile list is
      // refreshed after the gateway form closes.
      this.UpdatePaymentProfilePanel();
    }

    //---------------------------------------------------------------------------------

    protected void CreatePaymentLinkButton_Click(object sender, EventArgs e)
    {
      try
      {
        // Uses the same guest creation as CreateCheckoutAccount, so a shopper without an account
        // can store a payment before reviewing the order.
        if (this.user.UserID <= 0)
        {
          Int32 affiliateID = Request.Cookies[Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID] != null ? Int32.Parse(Request.Cookies[Business.Fenrotor.SolmeTec.Global.CookieKeys.AffiliateID].Value) : DotNetNuke.Common.Utilities.Null.NullInteger;

          // Create guest user
          this.user = Util.CreateGuestUser(this.BillingFirstNameTextBox.Text,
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
                                           this.PortalSettings,
                                           this.Configuration.CheckoutAnonymousAccountReuse);

          if (this.user == null)
          {
            // Should not happen
            throw new Exception(global::Fenrotor.Business.Fenrotor.SolmeTec.Constants.Messages.GuestNotFoundFromEmail);
          }
        }

        UserPayment userPayment = new UserPayment();
        userPayment.CreateDate = DateTime.UtcNow;
        userPayment.UpdateDate = DateTime.UtcNow;
        userPayment.UserID = this.user.UserID;
        userPayment.PortalID = this.PortalId;
        userPayment.PaymentMethod = Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue);

        // CreatePayment may fill PaymentGatewayPaymentFormPost. When it does, the gateway form
        // opens in a modal; otherwise the gateway's numbers are copied over and the record is
        // inserted right away.
        UserPaymentController.Instance.CreatePayment(userPayment, this.PortalId);

        if (!String.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
        {
          // The close callback posts back UpdatePaymentLinkButton, which runs
          // UpdatePaymentProfilePanel.
          String script = "var userPaymentFormClosed = function() { __doPostBack('" + this.UpdatePaymentLinkButton.UniqueID + "', ''); };";
          // Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
          // are not doubled again; the result fits in a single-quoted JavaScript literal. Only
          // "\r\n" pairs are turned into spaces.
          String formPost = userPayment.PaymentGatewayPaymentFormPost.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r\n", " ");

          script = script + " $(document).ready(function() { showModal('" + formPost + "', userPaymentFormClosed); });";

          // The script is registered against UpdatePanel1 so it also runs after a partial
          // postback; the Edit handler uses the same "UserPaymentLightBox" key.
          System.Web.UI.ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "UserPaymentLightBox", script, true);
        }
        else
        {
          // Without a gateway form, the numbers and hint the gateway returned become the stored
          // values before Insert.
          userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
          userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
          userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;

          UserPaymentController userPaymentController = new UserPaymentController();

          // Create payment
          userPaymentController.Insert(userPayment);
        }
      }
      catch (Exception exception)
      {
        // The error is logged first and then shown to the shopper as a red banner.
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exception.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
      }
    }

    //---------------------------------------------------------------------------------

    protected void EditPaymentLinkButton_Click(object sender, EventArgs e)
    {
      try
      {
        // An empty value means no profile is selected, and then nothing happens. Otherwise the
        // value has the "profileNumber|paymentNumber" form written by UpdatePaymentProfilePanel.
        string item = this.PaymentProfileRadioButtonList.SelectedValue;

        if (!String.IsNullOrEmpty(item))
        {
          String[] values = item.Split('|');

          String profileNumber = values[0];
          String paymentNumber = values[1];

          UserPayment userPayment = new UserPayment();
          userPayment.CreateDate = DateTime.UtcNow;
          userPayment.UpdateDate = DateTime.UtcNow;
          userPayment.UserID = this.user.UserID;
          userPayment.PortalID = this.PortalId;
          userPayment.PaymentMethod = Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
          // Both numbers are encrypted with the configured key before they are handed to
          // UpdatePayment.
          userPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
          userPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

          // The list is not refreshed here. A refresh happens only when the gateway form is shown
          // and later closed, which triggers the postback.
          UserPaymentController.Instance.UpdatePayment(userPayment, this.PortalId);

          if (!String.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
          {
            String script = "var userPaymentFormClosed = function() { __doPostBack('" + this.UpdatePaymentLinkButton.UniqueID + "', ''); };";
            String formPost = userPayment.PaymentGatewayPaymentFormPost.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r\n", " ");

            script = script + " $(document).ready(function() { showModal('" + formPost + "', userPaymentFormClosed); });";

            System.Web.UI.ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "UserPaymentLightBox", script, true);
          }
        }
      }
      catch (Exception exception)
      {
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exception.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
      }
    }

    //---------------------------------------------------------------------------------

    protected void DeletePaymentLinkButton_Click(object sender, EventArgs e)
    {
      try
      {
        string item = this.PaymentProfileRadioButtonList.SelectedValue;

        if (!String.IsNullOrEmpty(item))
        {
          String[] values = item.Split('|');

          String profileNumber = values[0];
          String paymentNumber = values[1];

          UserPayment userPayment = new UserPayment();
          userPayment.CreateDate = DateTime.UtcNow;
          userPayment.UpdateDate = DateTime.UtcNow;
          userPayment.UserID = this.user.UserID;
          userPayment.PortalID = this.PortalId;
          userPayment.PaymentMethod = Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
          userPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
          userPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);

          // After deletion the list is rebuilt, which also hides Edit and Delete if no profiles
          // remain.
          UserPaymentController.Instance.DeletePayment(userPayment, this.PortalId);

          this.UpdatePaymentProfilePanel();
        }
      }
      catch (Exception exception)
      {
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exception.Message, this, exception, false);
        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exception.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
      }
    }

    //--------------------------------------------------------------------------------

    protected void ShippingMethodRadioButtonList_DataBound(object sender, EventArgs e)
    {
      // Sender is whichever shipping method list just finished binding.
      ListControl listControl = (ListControl)sender;

      foreach (ListItem item in listControl.Items)
      {
        // Each value is "salesOrderID|shippingMethodID". An item is selected when any order in the
        // set matches both, so "12|3" is checked if order 12 has shipping method 3. A part that is
        // not numeric makes Int32.Parse throw.
        String[] values = item.Value.Split('|');

        Int32 salesOrderID = Int32.Parse(values[0]);
        Int32 shippingMethodID = Int32.Parse(values[1]);

        if (this.salesOrderSet.SalesOrders.Where(c => c.SalesOrderID == salesOrderID && c.ShippingMethodID == shippingMethodID).Any())
        {
          item.Selected = true;
        }
      }
    }
  }
}
