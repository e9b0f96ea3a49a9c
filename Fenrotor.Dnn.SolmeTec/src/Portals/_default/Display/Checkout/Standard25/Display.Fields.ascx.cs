/*
 * Handles the checkout page's voucher entry, fills the billing and shipping form from the user's
 * profile or the order's wish list, and binds the order's coupon codes for display. These methods
 * share the page's salesOrderSet, salesPayments, user and listController members. A voucher is
 * turned into a SalesPayment in salesPayments and then saved to the cart session. Adding that
 * payment changes what is left to pay, so the order is recalculated and the message areas are
 * refreshed each time one is added.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Runs when a voucher is submitted. Nothing happens if page validation fails or the box is
        /// empty. Any exception is shown as a red module message and passed to DotNetNuke's
        /// exception handling, so the page still renders.
        /// </summary>
        protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid && VoucherCodeTextBox.Text != "")
                {
                    // The order set is updated before validation, so the voucher is checked
                    // against the current order contents.
                    UpdateSalesOrderSet();
                    var validationResults = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace(string.Concat("B", "K", "R"), "").ToUpper(), salesOrderSet, user, Request.UserHostAddress, this.PortalId);
                    // Each validation result is a failure message. They are joined with HTML line
                    // breaks, and no payment is added.
                    if (validationResults.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, string.Join("<br />", validationResults.Select(vr => vr.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError)); ;
                    }
                    else
                    {
                        string encryptedVoucherCode = "";
                        var voucherCode = VoucherCodeTextBox.Text.Replace(string.Concat("B", "K", "R"), "").ToUpper();
                        // Vouchers are looked up and stored only by their encrypted form, using
                        // the configured security key. Both the lookup and the saved payment use
                        // this value.
                        encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);
                        var voucherController = new VoucherController();
                        var voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);
                        // Stops the same voucher from being applied twice. Existing voucher
                        // payments are matched by their encrypted code.
                        if (!salesPayments.Exists(p => p.PaymentMethod == SalesPaymentMethod.Voucher && p.VoucherCode == encryptedVoucherCode))
                        {
                            // The balance is the voucher's limit base minus every payment already
                            // recorded, vouchers included. For example, a total of 50 with 30
                            // already paid leaves 20.
                            decimal amountDue = 0;

                            if (voucher.VoucherDefinition.PaymentLimitType == VoucherLimitType.SubTotalAmount)
                            {
                                amountDue = salesOrderSet.SubTotalAmount - salesPayments.Sum(p => p.Amount);
                            }
                            else
                            {
                                amountDue = salesOrderSet.TotalAmount - salesPayments.Sum(p => p.Amount);
                            }

                            // A voucher is added only while some balance remains. If earlier
                            // payments already cover the base, the voucher is silently ignored.
                            if (amountDue > 0)
                            {
                                var salesPayment = new SalesPayment();
                                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = SalesPaymentOrigin.Online;
                                // A calculated promotion amount takes the place of the voucher's
                                // face amount. Either way the payment is capped at the balance.
                                // For example, a 25 voucher against 20 due records 20.
                                if (voucher.PromotionAmount.HasValue)
                                {
                                    salesPayment.Amount = voucher.PromotionAmount.Value > amountDue ? amountDue : voucher.PromotionAmount.Value;
                                }
                                else
                                {
                                    salesPayment.Amount = voucher.Amount > amountDue ? amountDue : voucher.Amount;
                                }
                                // The payment copies the order's billing name, address and contact
                                // details.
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
                                salesPayment.PaymentMethod = SalesPaymentMethod.Voucher;
                                salesPayment.PaymentGateway = null;
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // Only the last four characters of the plain code are kept as a
                                // hint. "ABCDEFG" gives "DEFG". Codes of four characters or fewer
                                // are kept whole.
                                salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
                                salesPayments.Add(salesPayment);

                                // Clearing the box stops the same code from being resubmitted on
                                // the next postback.
                                VoucherCodeTextBox.Text = "";

                                // The order is recalculated after the payment is added, so the
                                // totals reflect the voucher before the payments are saved to the
                                // session and the messages are rebuilt.
                                RecalculateSalesOrderSet();

                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                                SetInformationMessagePlaceHolder();
                                SetPaymentAddressMessagePlaceHolder();
                                SetPaymentSummaryMessagePlaceHolder();
                                SetInformationMessagePlaceHolder();
                                SetPromotionAlertMessagePlaceHolder();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Fills the billing form from the user's profile. The shipping form is filled from the
        /// order's wish list if there is one, and otherwise follows billing.
        /// </summary>
        private void PopulatePageControls()
        {
            BillingUserAddressDropDownListControl.Populate(this.UserId);
            ShippingUserAddressDropDownListControl.Populate(this.UserId);

            BillingFirstNameTextBox.Text = user.FirstName;
            BillingLastNameTextBox.Text = user.LastName;
            BillingStreetTextBox.Text = user.Profile.Street;
            // A profile unit is added to the street box on a new line, so street and unit share
            // one multi-line field.
            if (!string.IsNullOrEmpty(user.Profile.Unit))
            {
                BillingStreetTextBox.Text += "\r\n" + user.Profile.Unit;
            }
            BillingCityTextBox.Text = user.Profile.City;
            BillingPostalCodeTextBox.Text = user.Profile.PostalCode;

            // Shows only the active countries whose portal setting "Country.DisplayEnabled." plus
            // the ISO code parses as true. A missing setting defaults to "True". bool.Parse
            // accepts only true or false text, so any other stored value throws and lands in the
            // caller's handling.
            var billingCountries = Country.GetActiveCountries().Where(c => bool.Parse(DotNetNuke.Entities.Portals.PortalController.GetPortalSetting("Country.DisplayEnabled." + c.IsoAlpha2Code, this.PortalId, "True"))).ToList();
            // Country names are replaced with their localized resource string, falling back to the
            // stored name. Sorting comes after this, so the order follows the displayed language.
            billingCountries.ForEach(c => c.Name = Fenrotor.Business.Fenrotor.SolmeTec.Global.ResourceManager.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.ResourceKeys.CountryDescriptionPrefix + c.IsoAlpha2Code, Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalResourcePath, c.Name));
            billingCountries = billingCountries.OrderBy(c => c.Name).ToList();
            BillingCountryDropDownList.Items.Clear();
            billingCountries.ForEach(c => BillingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code)));
            ShippingCountryDropDownList.Items.Clear();
            // The shipping dropdown gets exactly the same country list as billing.
            billingCountries.ForEach(c => ShippingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code)));

            // A profile without a country uses the portal default, but only if that country is in
            // the displayed list. If no country matches, the dropdown keeps its first item and the
            // postal-code validators keep their current state.
            if (string.IsNullOrEmpty(user.Profile.GetCountryCode()))
            {
                var defaultCountry = Global.GetDefaultCountry(PortalId);
                if (defaultCountry != null && billingCountries.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code) && BillingCountryDropDownList.Items.FindByValue(defaultCountry.IsoAlpha2Code) != null)
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    // Postal codes are required only for countries that have a postal-code system.
                    // This applies to billing and shipping together.
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                var country = Country.GetCountryByIsoAlpha2Code(user.Profile.GetCountryCode());
                if (country != null && BillingCountryDropDownList.Items.FindByValue(country.IsoAlpha2Code) != null)
                {
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // Subdivisions are loaded for whichever billing country ended up selected. With no
            // explicit selection, this is the first listed country.
            var billingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue).ToList();
            // Region list entries for the country have the country list name, a colon and the ISO
            // code as their parent key. When a matching entry exists, its text replaces the
            // subdivision name.
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);
            billingSubdivisions.ForEach(s => s.Name = regionList.Where(r => r.Value == s.IsoCode).Select(r => r.Text).FirstOrDefault() ?? s.Name);
            billingSubdivisions = billingSubdivisions.OrderBy(s => s.Name).ToList();
            BillingSubdivisionDropDownList.Items.Clear();
            // When a subdivision is optional, a localized "not applicable" item with an empty
            // value goes first, so the user can leave the field blank.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
            }
            billingSubdivisions.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
            // The profile region is selected only if it appears among the items just added.
            if (!string.IsNullOrEmpty(user.Profile.GetRegionCode()))
            {
                var subdivision = Subdivision.GetSubdivisionByIsoCode(user.Profile.GetRegionCode());
                if (subdivision != null && BillingSubdivisionDropDownList.Items.FindByValue(subdivision.IsoCode) != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = subdivision.IsoCode;
                }
            }

            BillingPhoneTextBox.Text = user.Profile.Telephone;
            BillingEmailTextBox.Text = user.Email;

            // A wish-list order ships to the wish list's address. The shipping panel is shown and
            // "same as billing" is unchecked, so both addresses stay separate.
            if (salesOrderSet.WishListID.HasValue)
            {
                var wishList = new WishListController().GetWishList(salesOrderSet.WishListID.Value);
                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;
                // The wish-list country is selected only if it is displayed. Otherwise the first
                // shipping country stays selected, and the subdivisions below follow that choice.
                if (ShippingCountryDropDownList.Items.FindByValue(wishList.ShippingCountryCode) != null)
                {
                    ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                }
                var shippingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue).ToList();
                regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
                shippingSubdivisions.ForEach(s => s.Name = regionList.Where(r => r.Value == s.IsoCode).Select(r => r.Text).FirstOrDefault() ?? s.Name);
                shippingSubdivisions = shippingSubdivisions.OrderBy(s => s.Name).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                }
                shippingSubdivisions.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                // The wish-list subdivision is selected only when it is set and present in the
                // rebuilt list.
                if (wishList.ShippingSubdivisionCode != null && ShippingSubdivisionDropDownList.Items.FindByValue(wishList.ShippingSubdivisionCode) != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }
                var shippingCountry = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = shippingCountry.HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;
                SameAsBillingCheckBox.Checked = false;
                ShippingAddressPanel.Visible = true;
            }
            else
            {
                // With no wish list, shipping is tied to the billing address.
                SetShippingAddressSameAsBilling();
            }
        }

        /// <summary>
        /// Builds a one-column table with one row per coupon code on the order and binds it to the
        /// coupon list. An order with no codes binds an empty table.
        /// </summary>
        private void GenerateCouponMarkup()
        {
            DataTable couponTable = new DataTable();
            couponTable.Columns.Add(string.Concat("R", "L", "H"));
            foreach (var couponCode in salesOrderSet.GetCouponCodeList())
            {
                DataRow couponRow = couponTable.NewRow();
                // This lower-case name finds the column created above, because DataTable looks up
                // column names without regard to case when there is no exact match.
                couponRow[string.Concat("r", "l", "h")] = couponCode;
                couponTable.Rows.Add(couponRow);
            }

            CouponDataList.DataSource = couponTable;
            CouponDataList.DataBind();
        }
    }
}
