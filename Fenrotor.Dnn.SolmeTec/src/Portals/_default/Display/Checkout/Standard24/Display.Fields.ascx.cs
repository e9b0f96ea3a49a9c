/*
 * Handles three checkout steps on one storefront page: applying a voucher code as a payment,
 * pre-filling the billing and shipping address forms, and listing the order's coupon codes. The
 * voucher handler checks the code against the current sales order set. It adds a capped payment to
 * the in-memory salesPayments list, saves that list to the cart session, then recalculates and
 * redraws the order views. The address filler reads the user's profile and, when the order has
 * one, a wish list. The fields, controllers and controls it shares with the voucher handler come
 * from the rest of the partial class.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
  public partial class Display : StorefrontPortalModuleBase
  {
    /// <summary>
    /// Turns an entered voucher code into a SalesPayment. The payment's amount never exceeds what
    /// is still unpaid on the order. Nothing happens when the page is invalid or the box is empty.
    /// </summary>
    protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
    {
      try
      {
        if (this.Page.IsValid && this.VoucherCodeTextBox.Text != "")
        {
          // The order set is updated first, and that set is what Validate and the balance
          // calculation below read.
          this.UpdateSalesOrderSet();
          // Validation receives the text with only the shared object prefix removed, uppercased.
          string validatedCode = this.VoucherCodeTextBox.Text.Replace(ResourceKeys.Shared_ObjectPrefix, "").ToUpper();
          List<ValidationResult> validationResults = new VoucherController().Validate(validatedCode, this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId);
          if (validationResults.Count > 0)
          {
            // Any validation failure shows all messages joined by the shared delimiter, and no
            // payment is added.
            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(ResourceKeys.Shared_ObjectDelimiter, validationResults.Select<ValidationResult, string>(vr => vr.Message).ToArray<string>()), ModuleMessage.ModuleMessageType.RedError));
          }
          else
          {
            // The stored code has the combined shared-and-voucher prefix removed and is
            // uppercased. Only this encrypted form is looked up and kept on the payment.
            string voucherCode = this.VoucherCodeTextBox.Text.Replace(ResourceKeys.Shared_ObjectPrefix + ResourceKeys.Storefront_Voucher_CodePrefix, "").ToUpper();
            string encryptedVoucherCode;
            encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);
            VoucherController voucherController = new VoucherController();
            Voucher voucherByEncryptedCode = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
            voucherController.CalculateVoucherPromotion(voucherByEncryptedCode, this.PortalId, this.user, this.Request.UserHostAddress);
            // A voucher already present among the payments, matched by encrypted code, is silently
            // ignored, so one voucher cannot be applied twice.
            if (!this.salesPayments.Exists(p => p.VoucherCode == encryptedVoucherCode))
            {
              decimal remainingBalance;
              // Balance is the subtotal or the total, depending on the voucher's limit type, minus
              // all payments so far. Example: subtotal 80, total 95, paid 30 gives 50 for SubTotal
              // type, otherwise 65.
              if (voucherByEncryptedCode.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
                remainingBalance = this.salesOrderSet.SubTotalAmount - this.salesPayments.Sum<SalesPayment>(p => p.Amount);
              else
                remainingBalance = this.salesOrderSet.TotalAmount - this.salesPayments.Sum<SalesPayment>(p => p.Amount);
              // A zero or negative balance adds nothing, so an already covered order takes no
              // further voucher payment.
              if (remainingBalance > 0M)
              {
                SalesPayment salesPayment = new SalesPayment();
                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                salesPayment.PaymentDate = DateTime.UtcNow;
                salesPayment.CreateDate = DateTime.UtcNow;
                salesPayment.UpdateDate = DateTime.UtcNow;
                salesPayment.Origin = 1;
                // Uses PromotionAmount when it has a value, else the face Amount, capped at the
                // balance. Example: balance 65, face amount 100 with no promotion gives 65;
                // promotion 20 gives 20.
                salesPayment.Amount = !voucherByEncryptedCode.PromotionAmount.HasValue ? (voucherByEncryptedCode.Amount > remainingBalance ? remainingBalance : voucherByEncryptedCode.Amount) : (voucherByEncryptedCode.PromotionAmount.Value > remainingBalance ? remainingBalance : voucherByEncryptedCode.PromotionAmount.Value);
                // Billing details are copied from the order set as it stands after
                // UpdateSalesOrderSet.
                salesPayment.FirstName = this.salesOrderSet.BillingFirstName;
                salesPayment.LastName = this.salesOrderSet.BillingLastName;
                salesPayment.Company = this.salesOrderSet.BillingCompany;
                salesPayment.Street = this.salesOrderSet.BillingStreet;
                salesPayment.City = this.salesOrderSet.BillingCity;
                salesPayment.SubdivisionCode = this.salesOrderSet.BillingSubdivisionCode;
                salesPayment.PostalCode = this.salesOrderSet.BillingPostalCode;
                salesPayment.CountryCode = this.salesOrderSet.BillingCountryCode;
                salesPayment.Phone = this.salesOrderSet.BillingPhone;
                salesPayment.Email = this.salesOrderSet.BillingEmail;
                salesPayment.PaymentMethod = 10;
                salesPayment.PaymentGateway = null;
                salesPayment.UserHostAddress = this.Request.UserHostAddress;
                salesPayment.VoucherCode = encryptedVoucherCode;
                // Keeps only the last four characters as a visible hint, e.g. ABCD1234 becomes
                // 1234. Codes of four or fewer characters are kept whole.
                salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
                this.salesPayments.Add(salesPayment);
                // Clearing the box and redrawing payments happens before the session save.
                // CalculateSalesOrder runs both before the order and payment-method displays and
                // again before the summary.
                this.VoucherCodeTextBox.Text = "";
                this.DisplayPayments();
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                this.CalculateSalesOrder();
                this.DisplaySalesOrder();
                this.DisplayPaymentMethods();
                this.CalculateSalesOrder();
                this.DisplayOrderSummary();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Shows the error text in the module and also passes the exception to the DNN exception
        // handler.
        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
        Exceptions.ProcessModuleLoadException(this, ex, false);
      }
    }

    /// <summary>
    /// Fills the billing form from the user's profile and account. It fills the shipping form from
    /// the order's wish list when one is set, otherwise through DisplayShippingItems.
    /// </summary>
    private void DisplayLineItems()
    {
      this.BillingUserAddressDropDownListControl.Populate(new int?(this.UserId));
      this.ShippingUserAddressDropDownListControl.Populate(new int?(this.UserId));
      this.BillingFirstNameTextBox.Text = this.user.FirstName;
      this.BillingLastNameTextBox.Text = this.user.LastName;
      this.BillingStreetTextBox.Text = this.user.Profile.Street;
      // A non-empty unit is appended to the street, separated by the shared delimiter.
      if (!string.IsNullOrEmpty(this.user.Profile.Unit))
      {
        TextBox billingStreetTextBox = this.BillingStreetTextBox;
        billingStreetTextBox.Text = billingStreetTextBox.Text + ResourceKeys.Shared_ObjectDelimiter + this.user.Profile.Unit;
      }
      this.BillingCityTextBox.Text = this.user.Profile.City;
      this.BillingPostalCodeTextBox.Text = this.user.Profile.PostalCode;
      // Only active countries with a phone code are offered. Their phone codes have the shared
      // prefix stripped before the lists are built.
      List<Country> countries = Country.GetActiveCountries().Where<Country>(c => !string.IsNullOrEmpty(c.PhoneCode)).ToList<Country>();
      countries.ForEach(c => c.PhoneCode = c.PhoneCode.Replace(ResourceKeys.Shared_ObjectPrefix, ""));
      List<Country> sortedCountries = countries.OrderBy<Country, string>(c => c.Name).ToList<Country>();
      // Both country lists are cleared and refilled with the same name-sorted countries, so
      // repeated calls do not duplicate items.
      this.BillingCountryDropDownList.Items.Clear();
      sortedCountries.ForEach(c => this.BillingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code)));
      this.ShippingCountryDropDownList.Items.Clear();
      sortedCountries.ForEach(c => this.ShippingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code)));
      // Without a profile country, the portal default is selected only if it appears in the list.
      // If no country matches, the selection and postal-code validators are left as they were.
      if (string.IsNullOrEmpty(this.user.Profile.GetCountryCode()))
      {
        Country defaultCountry = Global.GetDefaultCountry(this.PortalId);
        if (defaultCountry != null && sortedCountries.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code) && this.BillingCountryDropDownList.Items.FindByValue(defaultCountry.IsoAlpha2Code) != null)
        {
          this.BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
          this.BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
          this.ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
        }
      }
      else
      {
        Country countryByIsoAlpha2Code = Country.GetCountryByIsoAlpha2Code(this.user.Profile.GetCountryCode());
        if (countryByIsoAlpha2Code != null && this.BillingCountryDropDownList.Items.FindByValue(countryByIsoAlpha2Code.IsoAlpha2Code) != null)
        {
          this.BillingCountryDropDownList.SelectedValue = countryByIsoAlpha2Code.IsoAlpha2Code;
          this.BillingPostalCodeRequiredFieldValidator.Enabled = countryByIsoAlpha2Code.HasPostalCodeSystem;
          this.ShippingPostalCodeRequiredFieldValidator.Enabled = countryByIsoAlpha2Code.HasPostalCodeSystem;
        }
      }
      // Subdivisions follow whichever billing country ended up selected. With none chosen,
      // DropDownList reports its first item.
      List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue).ToList<Subdivision>();
      var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ResourceKeys.Shared_ObjectPrefix + this.BillingCountryDropDownList.SelectedValue);
      // Names are replaced with localized region list entries for that country, then sorted by the
      // localized name.
      subdivisions.ForEach(s => s.Name = GetResourcedSubdivisionName(s.IsoCode, s.Name, regionList));
      List<Subdivision> sortedSubdivisions = subdivisions.OrderBy<Subdivision, string>(s => s.Name).ToList<Subdivision>();
      this.BillingSubdivisionDropDownList.Items.Clear();
      // When subdivisions are optional, a localized "not applicable" entry with an empty value is
      // placed first.
      if (!Configuration.GeneralProfileSubdivisionRequired)
        this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
      sortedSubdivisions.ForEach(s => this.BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
      // The profile's region is selected only when it exists among the listed subdivisions.
      if (!string.IsNullOrEmpty(this.user.Profile.GetRegionCode()))
      {
        Subdivision subdivisionByIsoCode = Subdivision.GetSubdivisionByIsoCode(this.user.Profile.GetRegionCode());
        if (subdivisionByIsoCode != null && this.BillingSubdivisionDropDownList.Items.FindByValue(subdivisionByIsoCode.IsoCode) != null)
          this.BillingSubdivisionDropDownList.SelectedValue = subdivisionByIsoCode.IsoCode;
      }
      this.BillingPhoneTextBox.Text = this.user.Profile.Telephone;
      this.BillingEmailTextBox.Text = this.user.Email;
      // A wish-list order ships to the wish list's stored address. The shipping panel is forced
      // open with "same as billing" unchecked.
      if (this.salesOrderSet.WishListID.HasValue)
      {
        global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = new WishListController().GetWishList(this.salesOrderSet.WishListID.Value);
        this.ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
        this.ShippingLastNameTextBox.Text = wishList.ShippingLastName;
        this.ShippingCompanyTextBox.Text = wishList.ShippingCompany;
        this.ShippingStreetTextBox.Text = wishList.ShippingStreet;
        this.ShippingCityTextBox.Text = wishList.ShippingCity;
        // The stored country and subdivision are selected only if present in the lists. Otherwise
        // the first entries stay selected.
        if (this.ShippingCountryDropDownList.Items.FindByValue(wishList.ShippingCountryCode) != null)
          this.ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
        List<Subdivision> shippingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue).ToList<Subdivision>();
        var regionList2 = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ResourceKeys.Shared_ObjectPrefix + this.ShippingCountryDropDownList.SelectedValue);
        shippingSubdivisions.ForEach(s => s.Name = GetResourcedSubdivisionName(s.IsoCode, s.Name, regionList2));
        List<Subdivision> sortedShippingSubdivisions = shippingSubdivisions.OrderBy<Subdivision, string>(s => s.Name).ToList<Subdivision>();
        this.ShippingSubdivisionDropDownList.Items.Clear();
        if (!Configuration.GeneralProfileSubdivisionRequired)
          this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
        sortedShippingSubdivisions.ForEach(s => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
        if (wishList.ShippingSubdivisionCode != null && this.ShippingSubdivisionDropDownList.Items.FindByValue(wishList.ShippingSubdivisionCode) != null)
          this.ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
        Country countryByIsoAlpha2Code = Country.GetCountryByIsoAlpha2Code(this.ShippingCountryDropDownList.SelectedValue);
        this.ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
        // The shipping postal-code requirement follows the selected shipping country's postal code
        // system.
        this.ShippingPostalCodeRequiredFieldValidator.Enabled = countryByIsoAlpha2Code.HasPostalCodeSystem;
        this.ShippingPhoneTextBox.Text = wishList.ShippingPhone;
        this.ShippingEmailTextBox.Text = wishList.ShippingEmail;
        this.SameAsBillingCheckBox.Checked = false;
        this.ShippingAddressPanel.Visible = true;
      }
      else
        this.DisplayShippingItems();
    }

    /// <summary>
    /// Binds the order's coupon codes to CouponDataList through a one-column table, one row per
    /// code. With no codes the list binds to an empty table.
    /// </summary>
    private void DisplayCouponCodes()
    {
      DataTable dataTable = new DataTable();
      dataTable.Columns.Add(ResourceKeys.Storefront_Voucher);
      foreach (string current in this.salesOrderSet.GetCouponCodeList())
      {
        DataRow row = dataTable.NewRow();
        row[ResourceKeys.Storefront_Voucher] = current;
        dataTable.Rows.Add(row);
      }
      this.CouponDataList.DataSource = dataTable;
      this.CouponDataList.DataBind();
    }
  }
}
