/*
 * Event handlers for a checkout page: placing the order, moving to the cart or the billing and
 * shipping view, filling billing or shipping fields from a saved user address, and applying
 * coupons, rewards points and vouchers. They share state held elsewhere in the class: salesOrder,
 * salesPayments, user and the controller fields. After each change they rebind the affected parts
 * of the display. A coupon changes the sales order itself, which is then saved and mirrored in the
 * cart cookie. Rewards points and vouchers instead add SalesPayment entries to the salesPayments
 * list kept in session, each capped at the amount still unpaid. Exceptions in the order, coupon,
 * points and voucher handlers are shown as red module messages and passed to DNN exception
 * processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

using Fenrotor;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization; // Union, Country and Subdivision
using Fenrotor.Security.Cryptography; // StringCrypt

using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

using Control = System.Web.UI.Control;
using GridView = System.Web.UI.WebControls.GridView;
using ListControl = System.Web.UI.WebControls.ListControl;
using ListBox = System.Web.UI.WebControls.ListBox;
using ListItem = System.Web.UI.WebControls.ListItem;
using Page = System.Web.UI.Page;
using TextBox = System.Web.UI.WebControls.TextBox;
using WebControl = System.Web.UI.WebControls.WebControl;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
  /// <summary>
  /// Allows the user to continue with checkout.
  /// </summary>
  public partial class Display : StorefrontPortalModuleBase
  {
    #region Methods (event handlers)

    /// <summary>
    /// Add code that runs when user places the order.
    /// </summary>
    protected void PlaceOrderLinkButton_Click(object sender, EventArgs e)
    {
      // Runs only when all page validators pass; otherwise the postback re-renders with the
      // validator messages and nothing is placed or redirected.
      if (Page.IsValid)
      {
        // Resets the scroll position so the page shows from the top after the postback.
        Util.ResetScrollPosition(Page);
        // In view mode 1 the order is placed directly from this page; in any other mode the
        // handler only moves on to the next checkout step below.
        if (Configuration.CheckoutPageViewMode == 1)
        {
          try
          {
            // The EU VAT check applies only when it is enabled in configuration, a tax number was
            // entered and the billing country is an EU member. A failed check adds a message and
            // returns before any redirect.
            if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) && !new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
            {
              MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
              return;
            }
            // Stops the order when the shipping section is shown but no shipping method could be
            // loaded into the list.
            if (ShippingSectionPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
            {
              MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
              return;
            }

            // Runs only when the same-as-billing checkbox is ticked, and before the discount and
            // completion steps, so those steps see the order as updated here.
            if (SameAsBillingCheckBox.Checked)
            {
              SalesOrderBillingAddressUpdate();
            }
            // A false result stops the order before CompletePlaceOrder and skips the redirect.
            if (!ApplyDiscountAmount())
            {
              return;
            }
            CompletePlaceOrder();
          }
          catch (Exception ex)
          {
            // The message is shown and the exception is logged. The return keeps the user on this
            // page instead of redirecting.
            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
            Exceptions.ProcessModuleLoadException(this, ex, false);
            return;
          }
        }
        // Reached after a successful CompletePlaceOrder in mode 1, and directly in every other
        // mode.
        RedirectToCheckoutStep(false);
      }
    }

    /// <summary>
    /// Add code that runs when user navigates to view cart.
    /// </summary>
    protected void ViewCartLinkButton_Click(object sender, EventArgs e)
    {
      // All three cart buttons share CartTabRedirect, so they behave the same way.
      CartTabRedirect();
    }

    /// <summary>
    /// Add code that runs when user navigates to view cart.
    /// </summary>
    protected void EditCartLinkButton_Click(object sender, EventArgs e)
    {
      CartTabRedirect();
    }

    /// <summary>
    /// Add code that runs when user navigates to view cart.
    /// </summary>
    protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
    {
      CartTabRedirect();
    }

    /// <summary>
    /// Helper method that redirects to the Cart module's tab page.
    /// </summary>
    private void CartTabRedirect()
    {
      // Finds the tab that hosts the Cart module for this portal.
      int cartTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true); // setting returnAnyLanguage to true to avoid going through all cultures
      // Skips the redirect when the user is already on the cart tab, so the page does not redirect
      // to itself.
      if (PortalSettings.ActiveTab.TabID != cartTabID)
      {
        // Passing false to Response.Redirect does not end the response at once, so the rest of the
        // page lifecycle still runs after this call.
        Response.Redirect(Globals.NavigateURL(cartTabID), false);
      }
    }

    /// <summary>
    /// Add code that runs when user navigates to view billing and shipping.
    /// </summary>
    protected void ViewBillingLinkButton_Click(object sender, EventArgs e)
    {
      // Unlike the navigation-bar variant below, this button also resets the scroll position after
      // switching panels.
      ViewBillingAndShippingSectionPanel();
      Util.ResetScrollPosition(Page);
    }

    /// <summary>
    /// Add code that runs when user navigates to view billing and shipping.
    /// </summary>
    protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
    {
      ViewBillingAndShippingSectionPanel();
    }

    /// <summary>
    /// Add code that runs when the billing user address selected index changes.
    /// </summary>
    protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      // An empty value means no saved address is chosen, and the form fields are left unchanged.
      if (BillingUserAddressDropDownListControl.SelectedValue != "")
      {
        // The selected value must be an integer address ID; otherwise Int32.Parse throws.
        UserAddress userAddress = new UserAddressController().GetUserAddress(Int32.Parse(BillingUserAddressDropDownListControl.SelectedValue));

        BillingFirstNameTextBox.Text = userAddress.FirstName;
        BillingLastNameTextBox.Text = userAddress.LastName;
        BillingCompanyTextBox.Text = userAddress.Company;
        BillingStreetTextBox.Text = userAddress.Street;
        BillingCityTextBox.Text = userAddress.City;
        // The country is selected before the subdivision list is rebuilt for that same country
        // code.
        BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
        List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);

        // Region list entries for this country are found under a parent key made of the country
        // list name, a colon and the ISO code.
        var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode);
        subdivisions.ForEach(s =>
          {
            // Each subdivision name is replaced by the result of GetRegionByName, and the sort on
            // the next line uses these replaced names.
            s.Name = GetRegionByName(regionList, s.Name, userAddress.CountryCode);
          }
        );
        subdivisions = subdivisions.OrderBy(s => s.Name).ToList();
        BillingSubdivisionDropDownList.Items.Clear();
        // The empty-valued "not applicable" entry is added only when a subdivision is optional.
        // Because it is added before the sorted entries, it always stays first.
        if (!Configuration.GeneralProfileSubdivisionRequired)
        {
          BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
        }
        subdivisions.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));
        // Null is used when the address has no subdivision code; a null SelectedValue clears the
        // selection.
        BillingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
        BillingPostalCodeTextBox.Text = userAddress.PostalCode;
        // The postal code becomes required only for countries that have a postal code system.
        BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
        BillingPhoneTextBox.Text = userAddress.Phone;
        BillingEmailTextBox.Text = userAddress.Email;

        // When shipping mirrors billing, both addresses on the order are refreshed, so a change of
        // billing address also moves the shipping address.
        if (SameAsBillingCheckBox.Checked)
        {
          SalesOrderBillingAddressUpdate();
          SalesOrderShippingAddressUpdate();
        }
      }
    }

    /// <summary>
    /// Add code that runs when the shipping user address selected index changes.
    /// </summary>
    protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (ShippingUserAddressDropDownListControl.SelectedValue != "")
      {
        UserAddress userAddress = new UserAddressController().GetUserAddress(Int32.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

        ShippingFirstNameTextBox.Text = userAddress.FirstName;
        ShippingLastNameTextBox.Text = userAddress.LastName;
        ShippingCompanyTextBox.Text = userAddress.Company;
        ShippingStreetTextBox.Text = userAddress.Street;
        ShippingCityTextBox.Text = userAddress.City;
        ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;
        List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);

        var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode);
        subdivisions.ForEach(s =>
        {
          s.Name = GetRegionByName(regionList, s.Name, userAddress.CountryCode);
        }
        );

        subdivisions = subdivisions.OrderBy(s => s.Name).ToList();
        ShippingSubdivisionDropDownList.Items.Clear();

        if (!Configuration.GeneralProfileSubdivisionRequired)
        {
          ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, FilePaths.LocalSharedResourceFile), ""));
        }

        subdivisions.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));
        ShippingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
        ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
        ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
        ShippingPhoneTextBox.Text = userAddress.Phone;
        ShippingEmailTextBox.Text = userAddress.Email;

        // The shipping address is always pushed to the order after loading. The billing handler,
        // by contrast, updates the order only when same-as-billing is ticked.
        SalesOrderShippingAddressUpdate();
      }
    }

    /// <summary>
    /// Add code that runs when the billing subdivision selected index changes.
    /// </summary>
    protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // A billing subdivision change updates the order only when shipping mirrors billing.
      if (SameAsBillingCheckBox.Checked)
      {
        SalesOrderBillingAddressUpdate();
        SalesOrderShippingAddressUpdate();
      }
    }

    /// <summary>
    /// Add code that runs when user request for coupon code validation.
    /// </summary>
    protected void AddCouponLinkButton_Click(object sender, EventArgs e)
    {
      try
      {
        // An empty coupon box is ignored without any message.
        if (CouponCodeTextBox.Text != "")
        {
          // The coupon code is lowercased before validation against the current order, user,
          // client IP and portal.
          List<ValidationResult> validationResults = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
          // Any result blocks the coupon. Each result becomes one line: a localized source label
          // and ": " when the source is not None, then the localized message. The lines are joined
          // with <br/>.
          if (validationResults.Count > 0)
          {
            // Report input validation result.
            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br/>", validationResults.Select(n => (n.ValidationSource != ValidationSource.None ? Localization.GetString(n.ValidationSource.ToString(), FilePaths.GlobalSharedResourceFile) + ": " : "") + Localization.GetString(n.ResourceKey, n.ResourceFileRoot)).ToArray()), ModuleMessage.ModuleMessageType.RedError));
          }
          else
          {
            // Once validation passes, the coupon is added to the order, the box is cleared, and
            // coupons, order totals and promotions are rebound.
            salesOrder.AddCouponCode(CouponCodeTextBox.Text);
            CouponCodeTextBox.Text = "";
            BindCoupons();
            BindSalesOrder();
            BindPromotions();
            // The shipping address is refreshed after rebinding. The order is then saved, and only
            // after that is the cart cookie updated for the portal.
            SalesOrderShippingAddressUpdate();
            salesOrderController.Update(salesOrder);
            CartController.Instance.UpdateCartCookie(PortalId);
          }
        }
      }
      catch (Exception ex)
      {
        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
        Exceptions.ProcessModuleLoadException(this, ex, false);
      }
    }

    /// <summary>
    /// Add code that runs when user request for rewards point redemption validation.
    /// </summary>
    protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e)
    {
      try
      {
        // A null value means no point count was entered, so nothing happens.
        if (RedeemRewardsPointDnnNumericTextBox.Value != null)
        {
          // Validation receives the user's ID and the order, not the entered point count. The
          // count is checked against the balance further down.
          List<ValidationResult> validationResults = rewardsPointController.Validate(user.UserID, salesOrder, UserInfo, Request.UserHostAddress, PortalId);
          if (validationResults.Count > 0)
          {
            // Report input validation result.
            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br/>", validationResults.Select(n => (n.ValidationSource != ValidationSource.None ? Localization.GetString(n.ValidationSource.ToString(), FilePaths.GlobalSharedResourceFile) + ": " : "") + Localization.GetString(n.ResourceKey, n.ResourceFileRoot)).ToArray()), ModuleMessage.ModuleMessageType.RedError));
          }
          else
          {
            RewardsPoint rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);

            // Any existing point-redemption payment is removed first, so at most one stays in the
            // list and the remaining amount is computed without it.
            SalesPayment salesPayment = salesPayments.Where(n => n.PaymentMethod == PaymentMethod.PointRedemption).FirstOrDefault();
            if (salesPayment != null)
            {
              salesPayments.Remove(salesPayment);
            }

            // The entered points are converted to a money amount by the controller using this
            // portal's settings.
            decimal equivalentAmount = rewardsPointController.GetEquivalentAmount((int)RedeemRewardsPointDnnNumericTextBox.Value.Value, PortalId);
            // Remaining is the order total minus all other payments. For example, a total of 50
            // with a 20 voucher payment leaves 30. If the points are worth 40, the payment below
            // becomes 30.
            decimal remainingAmount = salesOrder.TotalAmount - salesPayments.Sum(n => n.Amount);
            // Nothing is added when the order is already fully covered by other payments.
            if (remainingAmount > 0)
            {
              // The entered count must be positive and no more than the user's current points
              // balance; otherwise no payment is added and no message is shown.
              if (RedeemRewardsPointDnnNumericTextBox.Value.Value > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value <= rewardsPoint.Points)
              {
                salesPayment = new SalesPayment();
                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                salesPayment.PaymentDate = DateTime.UtcNow;
                salesPayment.CreateDate = DateTime.UtcNow;
                salesPayment.UpdateDate = DateTime.UtcNow;
                salesPayment.Origin = 1; // user
                // Takes the smaller of the points' value and the unpaid amount, so payments never
                // exceed the total.
                salesPayment.Amount = equivalentAmount > remainingAmount ? remainingAmount : equivalentAmount;
                // The payment carries a copy of the order's billing name, address and contact
                // details.
                salesPayment.FirstName = salesOrder.BillingFirstName;
                salesPayment.LastName = salesOrder.BillingLastName;
                salesPayment.Company = salesOrder.BillingCompany;
                salesPayment.Street = salesOrder.BillingStreet;
                salesPayment.City = salesOrder.BillingCity;
                salesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                salesPayment.PostalCode = salesOrder.BillingPostalCode;
                salesPayment.CountryCode = salesOrder.BillingCountryCode;
                salesPayment.Phone = salesOrder.BillingPhone;
                salesPayment.Email = salesOrder.BillingEmail;
                salesPayment.PaymentMethod = 16;
                salesPayment.PaymentGateway = null;
                salesPayment.UserHostAddress = Request.UserHostAddress;
                salesPayments.Add(salesPayment);
                // The input is cleared and the updated payment list is stored in the cart session
                // so it survives postbacks. Then the points, order, payments, payment methods and
                // payment section are rebound.
                RedeemRewardsPointDnnNumericTextBox.Value = null;
                BindRewardsPoints();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                BindSalesOrder();
                BindSalesPayments();
                BindPaymentMethods();
                BindSalesOrder();
                BindPaymentSection();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
        Exceptions.ProcessModuleLoadException(this, ex, false);
      }
    }

    /// <summary>
    /// Add code that runs when user request for voucher validation.
    /// </summary>
    protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
    {
      try
      {
        // An empty voucher box is ignored without any message.
        if (VoucherCodeTextBox.Text != "")
        {
          // The code is normalised by removing hyphens and uppercasing, so "ab12-cd34" is
          // validated as "AB12CD34".
          List<ValidationResult> validationResults = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace("-", "").ToUpper(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
          if (validationResults.Count > 0)
          {
            // Report input validation result.
            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br/>", validationResults.Select(n => (n.ValidationSource != ValidationSource.None ? Localization.GetString(n.ValidationSource.ToString(), FilePaths.GlobalSharedResourceFile) + ": " : "") + Localization.GetString(n.ResourceKey, n.ResourceFileRoot)).ToArray()), ModuleMessage.ModuleMessageType.RedError));
          }
          else
          {
            String encryptedVoucherCode;
            VoucherController voucherController;
            Voucher voucher;

            encryptedVoucherCode = VoucherCodeTextBox.Text.Replace("-", "").ToUpper();
            // The normalised code is encrypted with the configured key. The encrypted form is used
            // to look up the voucher and is stored on the payment, and the plain code is not
            // stored.
            encryptedVoucherCode = StringCrypt.Encrypt(encryptedVoucherCode, Configuration.DecryptedSecurityEncryptionKey);

            voucherController = new VoucherController();
            voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
            // Computes the voucher's promotion amount for this portal, user and IP; the result is
            // read as PromotionAmount below.
            voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

            // Prevents applying the same voucher twice by looking for an existing voucher or
            // store-credit payment with the same encrypted code.
            if (!salesPayments.Exists(n => (n.PaymentMethod == PaymentMethod.VoucherCode || n.PaymentMethod == PaymentMethod.StoreCreditAccountBalance) && n.VoucherCode == encryptedVoucherCode))
            {
              // Calculate the remaining sales order amount before inserting the next sales payment.
              decimal remainingAmount = 0;
              // A voucher limited to the subtotal is measured against the order subtotal, and any
              // other voucher against the total. In both cases all existing payments are
              // subtracted.
              if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
              {
                remainingAmount = salesOrder.SubTotalAmount - salesPayments.Sum(sp => sp.Amount);
              }
              else
              {
                remainingAmount = salesOrder.TotalAmount - salesPayments.Sum(sp => sp.Amount);
              }

              // Nothing is added when the relevant amount is already covered.
              if (remainingAmount > 0)
              {
                SalesPayment salesPayment = new SalesPayment();
                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                salesPayment.PaymentDate = DateTime.UtcNow;
                salesPayment.CreateDate = DateTime.UtcNow;
                salesPayment.UpdateDate = DateTime.UtcNow;
                salesPayment.Origin = 1; // user
                // Uses the promotion amount when one was computed, or else the voucher's face
                // amount. Either is capped at the remaining amount; for example, 40 against 25
                // remaining gives 25.
                if (voucher.PromotionAmount.HasValue)
                {
                  salesPayment.Amount = voucher.PromotionAmount.Value > remainingAmount ? remainingAmount : voucher.PromotionAmount.Value;
                }
                else
                {
                  salesPayment.Amount = voucher.Amount > remainingAmount ? remainingAmount : voucher.Amount;
                }
                salesPayment.FirstName = salesOrder.BillingFirstName;
                salesPayment.LastName = salesOrder.BillingLastName;
                salesPayment.Company = salesOrder.BillingCompany;
                salesPayment.Street = salesOrder.BillingStreet;
                salesPayment.City = salesOrder.BillingCity;
                salesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                salesPayment.PostalCode = salesOrder.BillingPostalCode;
                salesPayment.CountryCode = salesOrder.BillingCountryCode;
                salesPayment.Phone = salesOrder.BillingPhone;
                salesPayment.Email = salesOrder.BillingEmail;
                salesPayment.PaymentMethod = 10;
                salesPayment.PaymentGateway = null;
                salesPayment.UserHostAddress = Request.UserHostAddress;
                salesPayment.VoucherCode = encryptedVoucherCode;
                // The hint keeps the last four characters of the normalised code, so "AB12CD34"
                // gives "CD34". Codes of four characters or fewer are kept whole.
                salesPayment.VoucherHint = VoucherCodeTextBox.Text.Replace("-", "").ToUpper().Length > 4 ? VoucherCodeTextBox.Text.Replace("-", "").ToUpper().Substring(VoucherCodeTextBox.Text.Replace("-", "").ToUpper().Length - 4) : VoucherCodeTextBox.Text.Replace("-", "").ToUpper();
                salesPayments.Add(salesPayment);
                // The input is cleared, the payment list is stored in the cart session, and the
                // same display rebinding as the points path follows.
                VoucherCodeTextBox.Text = "";
                BindVouchers();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                BindSalesOrder();
                BindSalesPayments();
                BindPaymentMethods();
                BindSalesOrder();
                BindPaymentSection();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
        Exceptions.ProcessModuleLoadException(this, ex, false);
      }
    }
    #endregion
  }
}
