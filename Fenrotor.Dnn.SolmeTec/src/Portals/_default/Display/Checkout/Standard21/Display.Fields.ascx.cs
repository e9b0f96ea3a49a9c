/*
 * Runs three checkout steps on the shared order state (salesOrderSet, salesPayments): applying a
 * voucher as a partial payment, prefilling the billing and shipping address fields, and listing
 * the order's coupon codes. The voucher handler validates the code first. It then encrypts it,
 * computes the voucher's promotion and caps the new payment at what is still owed. After that it
 * adds the payment, recalculates the order, stores the payments in session and refreshes the
 * overview, payment and credit card displays. Address prefill must select the billing country
 * before loading subdivisions, because the subdivision list is read from that selection.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Xml;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Applies the voucher in VoucherCodeTextBox as a payment. Any exception is caught and
        /// shown as a red module message instead of failing the page.
        /// </summary>
        protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                #region Add voucer payment with recalculation

                // When the page is invalid or the textbox is empty, nothing happens and no message
                // is shown.
                if (Page.IsValid && VoucherCodeTextBox.Text != string.Empty)
                {
                    // Validate voucher
                    List<ValidationResult> result = new VoucherController().Validate(
                        VoucherCodeTextBox.Text.Replace("-", "").ToUpper(),
                        salesOrderSet,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);

                    // If voucher is not valid show messages and exit method
                    if (result.Count > 0)
                    {
                        // Each failed rule adds a message, and they are joined with line breaks
                        // into one red error, so two failures show as two lines.
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(
                            null,
                            string.Join("<br />", result.Select(vr => vr.Message).ToArray()),
                            ModuleMessage.ModuleMessageType.RedError));

                        // Returning here means an invalid voucher never reaches encryption or
                        // payment creation.
                        return;
                    }
                    
                    // Encrypt voucher and apply promotion
                    var _voucherCode = VoucherCodeTextBox.Text.Replace("-", "").ToUpper();
                    // The code is normalized the same way as for validation, with dashes removed
                    // and letters upper-cased, before encryption. So "ab-cd" and "ABCD" give the
                    // same encrypted value, and that value is used both for lookup and for the
                    // duplicate check against existing payments.
                    var _encryptedVoucherCode = StringCrypt.Encrypt(_voucherCode, Configuration.DecryptedSecurityEncryptionKey);
                    var voucherController = new VoucherController();
                    var voucher = voucherController.GetVoucherByEncryptedCode(_encryptedVoucherCode);
                    // Sets the voucher's PromotionAmount, which is read below in preference to its
                    // face Amount when it has a value.
                    voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                    // If voucher has not been already used, add it to the order lines
                    if (!salesPayments.Exists(p => p.VoucherCode == _encryptedVoucherCode))
                    {
                        // Calculate amount left to be paid
                        decimal remainderToPay = 0;

                        // The payment limit type chooses the base that existing payments are
                        // subtracted from. With subtotal 80, total 95 and 30 already paid,
                        // ItemsSubTotal gives 50 and any other type gives 65.
                        if (voucher.VoucherDefinition.PaymentLimitType == (int)VoucherPaymentLimitType.ItemsSubTotal)
                        {
                            // If payments already cover the base, the remainder is zero or
                            // negative and no payment is added.
                            remainderToPay = salesOrderSet.SubTotalAmount - salesPayments.Sum(s => s.Amount);
                        }
                        else
                        {
                            remainderToPay = salesOrderSet.TotalAmount - salesPayments.Sum(s => s.Amount);
                        }

                        // If amount left to be paid > 0, add payment to the order
                        if (remainderToPay > 0)
                        {
                            // Add voucher payment                            
                            var salesPayment = new SalesPayment();
                            // Each voucher payment gets a new GUID, and all three timestamps use
                            // UTC.
                            salesPayment.SalesPaymentGUID = Guid.NewGuid();
                            salesPayment.PaymentDate = DateTime.UtcNow;
                            salesPayment.CreateDate = DateTime.UtcNow;
                            salesPayment.UpdateDate = DateTime.UtcNow;
                            // Marks the payment as coming from the storefront.
                            salesPayment.Origin = (int)SalesPaymentOrigin.Storefront;

                            // The payment is the smaller of the voucher value and the remainder. A
                            // promotion of 70 against a remainder of 50 gives 50, and a promotion
                            // of 20 gives 20.
                            if (voucher.PromotionAmount.HasValue)
                                salesPayment.Amount = voucher.PromotionAmount.Value > remainderToPay ? remainderToPay : voucher.PromotionAmount.Value;
                            else
                                salesPayment.Amount = voucher.Amount > remainderToPay ? remainderToPay : voucher.Amount;

                            // The billing name, address and contact details are copied from the
                            // order onto the payment.
                            salesPayment.FirstName = salesOrderSet.BillingFirstName;
                            salesPayment.LastName = salesOrderSet.BillingLastName;
                            salesPayment.Company = salesOrderSet.BillingCompany;
                            salesPayment.Street = salesOrderSet.BillingStreet;
                            salesPayment.City = salesOrderSet.BillingCity;
                            salesPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                            salesPayment.PostalCode = salesOrderSet.BillingPostalCode;
                            salesPayment.CountryCode = salesOrderSet.BillingCountryCode;
                            salesPayment.Phone = salesOrderSet.BillingPhone;
                            salesPayment.Email = salesOrderSet.BillingEmail;

                            // Payment specific fields
                            salesPayment.PaymentMethod = (int)SalesPaymentMethod.Voucher;
                            // Voucher payments carry no gateway.
                            salesPayment.PaymentGateway = null;
                            // Records the client address with the payment, as was also passed to
                            // validation and promotion calculation.
                            salesPayment.UserHostAddress = Request.UserHostAddress;

                            // Voucher specific fields
                            salesPayment.VoucherCode = _encryptedVoucherCode;
                            // Only the last four characters of the plain code are kept as a
                            // readable hint, so "ABCD1234" becomes "1234". Codes of four
                            // characters or fewer are kept whole.
                            salesPayment.VoucherHint = _voucherCode.Length > 4 ? _voucherCode.Substring(_voucherCode.Length - 4) : _voucherCode;

                            // Add payment to order
                            salesPayments.Add(salesPayment);

                            // Clear textbox
                            VoucherCodeTextBox.Text = string.Empty;

                            // Recalculate order amounts
                            RecalculateOrderAmounts();

                            // Set session object
                            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                            // Update checkout overview
                            UpdateOrderSetInformation();

                            // Update order information
                            UpdateOrderInformation();

                            // Populate payment information
                            PopulatePayments();

                            // Update checkout overview
                            UpdateOrderSetInformation();

                            // populate credit card information
                            PopulateCreditCardInformation();
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Show errors
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(
                    null,
                    ex.Message,
                    ModuleMessage.ModuleMessageType.RedError));

                // After the message is shown, the exception is also handed to the DNN exception
                // processing. The false flag keeps it from adding a second visible error message.
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Prefills the checkout address fields from the signed-in user's profile. When the order
        /// is tied to a wish list, the shipping fields come from that wish list; otherwise the
        /// shipping address is disabled.
        /// </summary>
        private void PopulateAddressInformation()
        {
            // Both saved-address dropdowns are filled for the current user id.
            BillingUserAddressDropDownListControl.Populate((int?)UserId);
            ShippingUserAddressDropDownListControl.Populate((int?)UserId);
            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;
            BillingStreetTextBox.Text = UserInfo.Profile.Street;

            // A profile unit is appended to the street after a semicolon, for example "Main St
            // 5;Apt 2".
            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit)) BillingStreetTextBox.Text += ";" + UserInfo.Profile.Unit;

            BillingCityTextBox.Text = UserInfo.Profile.City;
            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Only active countries are offered.
            var countryList = Country.GetActiveCountries().Where(c => c.IsActive).ToList();

            // The display name is either the plain name or the descriptive form, such as "FR
            // 'France'", depending on a global setting.
            countryList.ForEach(c =>
                c.DisplayName = Fenrotor.Business.Fenrotor.SolmeTec.Global.Settings.General.ShowCountryNameDescriptiveFormat == false
                    ? c.Name
                    : c.IsoAlpha2Code + " '" + c.Name + "'");

            // Sorting on DisplayName means the order follows whichever format the setting chose.
            countryList = countryList.OrderBy(c => c.DisplayName).ToList();

            BillingCountryDropDownList.Items.Clear();
            // The same sorted list fills both dropdowns, with the ISO alpha-2 code as each item's
            // value.
            countryList.ForEach(c => BillingCountryDropDownList.Items.Add(new ListItem(c.DisplayName, c.IsoAlpha2Code)));

            ShippingCountryDropDownList.Items.Clear();
            countryList.ForEach(c => ShippingCountryDropDownList.Items.Add(new ListItem(c.DisplayName, c.IsoAlpha2Code)));

            // Without a profile country the portal default is used. In either branch the country
            // is selected only if it is in the active list; otherwise the dropdown keeps its first
            // item and the postal code validators keep their current state.
            if (string.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
            {
                Country defaultCountry = Global.GetDefaultCountry(PortalId);

                if (defaultCountry != null && countryList.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    // Both postal code validators follow the billing country here. The shipping
                    // one may be overridden later by the wish list's country.
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;                
                }
            }
            else
            {
                Country userCountry = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());
                
                if (userCountry != null && countryList.Exists(c => c.IsoAlpha2Code == userCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = userCountry.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = userCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = userCountry.HasPostalCodeSystem;                
                }
            }                
            
            // Subdivisions are loaded for whichever billing country is selected at this point, so
            // this must come after the country selection above.
            var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);

            // The descriptive form takes the part of the ISO code after the first dash, so "US-CA"
            // shows as "CA 'California'". A code with no dash is used whole, since IndexOf returns
            // -1.
            subdivisionList.ForEach(s =>
                s.DisplayName = Fenrotor.Business.Fenrotor.SolmeTec.Global.Settings.General.ShowSubdivisionNameDescriptiveFormat == false
                    ? s.Name
                    : s.IsoCode.Substring(s.IsoCode.IndexOf("-") + 1) + " '" + s.Name + "'"); // Country Region Code + '-' + Code

            subdivisionList = subdivisionList.OrderBy(s => s.DisplayName).ToList();

            BillingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is not required, a localized not-applicable entry with an empty
            // value is listed first so the field can stay blank.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(
                    Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), string.Empty));
            }

            subdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.DisplayName, s.IsoCode)));
            // The profile region is selected only when its lookup returns a subdivision.
            if (!string.IsNullOrEmpty(UserInfo.Profile.GetRegionCode()))
            {
                Subdivision userSubdivision = Subdivision.GetSubdivisionByIsoCode(UserInfo.Profile.GetRegionCode());

                if (userSubdivision != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = userSubdivision.IsoCode;
                }
            }
            
            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = UserInfo.Email;

            // With a wish list, its shipping address fills the shipping fields, the shipping panel
            // is shown and same-as-billing is unchecked.
            if (salesOrderSet.WishListID != null)
            {
                var wishList = new WishListController().GetWishList((int)salesOrderSet.WishListID);

                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;
                // The shipping subdivisions are rebuilt for the wish list's country, using the
                // same display format and not-applicable rule as billing.
                subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wishList.ShippingCountryCode);
                subdivisionList.ForEach(s =>
                    s.DisplayName = Fenrotor.Business.Fenrotor.SolmeTec.Global.Settings.General.ShowSubdivisionNameDescriptiveFormat == false
                        ? s.Name
                        : s.IsoCode.Substring(s.IsoCode.IndexOf("-") + 1) + " '" + s.Name + "'"); // Country Region Code + '-' + Code
                subdivisionList = subdivisionList.OrderBy(s => s.DisplayName).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();

                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(
                        Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), string.Empty));
                }

                subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.DisplayName, s.IsoCode)));
                // A null wish list subdivision leaves the list's first item selected.
                if (wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }
                Country shippingCountry = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                // The shipping postal code validator now follows the wish list's country rather
                // than the billing country.
                ShippingPostalCodeRequiredFieldValidator.Enabled = shippingCountry.HasPostalCodeSystem;
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;
                SameAsBillingCheckBox.Checked = false;
                ShippingAddressPanel.Visible = true;
            }
            else
            {
                // Without a wish list, shipping uses the disabled state set by
                // DisableShippingAddress.
                DisableShippingAddress();
            }
        }

        /// <summary>
        /// Binds the order's coupon codes to CouponDataList through a one-column DataTable named
        /// CouponCode, which the list's templates bind to by that name. Each code becomes one row,
        /// and an empty code list binds an empty table.
        /// </summary>
        private void PopulateCoupon()
        {
            var datatable = new DataTable();
            datatable.Columns.Add("CouponCode");

            foreach (string couponCode in salesOrderSet.GetCouponCodeList())
            {
                var datarow = datatable.NewRow();
                datarow["CouponCode"] = couponCode;
                datatable.Rows.Add(datarow);
            }

            CouponDataList.DataSource = datatable;
            CouponDataList.DataBind();
        }

    }
}
