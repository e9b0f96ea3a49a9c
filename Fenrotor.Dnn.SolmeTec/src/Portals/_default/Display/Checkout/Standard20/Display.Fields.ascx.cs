/*
 * Code-behind for a storefront checkout display that applies voucher codes as payments and fills
 * in the guest user's billing and shipping fields. A voucher click validates the typed code,
 * encrypts it, loads the voucher, and adds a voucher payment capped at the order balance. The
 * payment goes into the shared salesPayments list, which is stored in the cart session, and then
 * the page sections are redrawn. The guest-user routine prefills the address forms from the user
 * profile and, when the order has a wish list, from that wish list's shipping data. Coupon codes
 * on the order are bound to a data list through a one-column table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{

    public partial class Display : StorefrontPortalModuleBase
    {
        #region Events

        /// <summary>
        /// Handles the add-voucher click and works on the shared salesOrder and salesPayments
        /// state. Nothing happens unless page validation passes and the voucher text box holds some
        /// text.
        /// </summary>
        protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid && VoucherCodeTextBox.Text != "")
                {
                    // The configured prefix is removed and the code is upper-cased before
                    // validation, so the validated code matches the code that is encrypted and
                    // looked up below. Any validation result counts as a failure.
                    List<ValidationResult> validationResultList = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace(Configuration.VoucherCodePrefix, "").ToUpper(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                    if (validationResultList.Count > 0)
                    {
                        // All validation messages are joined with newlines into one red error
                        // message, and no payment is added.
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(Environment.NewLine, validationResultList.Select(o => o.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        string voucherCode = VoucherCodeTextBox.Text.Replace(Configuration.VoucherCodePrefix, "").ToUpper();

                        // Vouchers are looked up and stored by their encrypted code, so the same
                        // key is used for the lookup and for the duplicate check against existing
                        // payments.
                        string encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);

                        VoucherController voucherController = new VoucherController();

                        Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);

                        // Computes the voucher's promotion value for this portal, user and host
                        // address before the amount is chosen below.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                        // A voucher whose encrypted code is already among the payments is ignored,
                        // so applying the same code twice adds nothing.
                        if (!salesPayments.Exists(o => o.VoucherCode == encryptedVoucherCode))
                        {
                            decimal remainingAmount = 0;

                            // The balance the voucher may cover depends on the definition's limit
                            // type. AfterDiscount measures against SubTotalAmount, and any other
                            // type measures against TotalAmount. In both cases the payments
                            // already taken are subtracted first.
                            if (voucher.VoucherDefinition.PaymentLimitType == (int)VoucherDefinition.PaymentLimitTypes.AfterDiscount)
                            {
                                remainingAmount = salesOrder.SubTotalAmount - salesPayments.Sum(o => o.Amount);
                            }
                            else
                            {
                                remainingAmount = salesOrder.TotalAmount - salesPayments.Sum(o => o.Amount);
                            }

                            // If existing payments already cover the order, the balance is zero or
                            // less and no payment is created.
                            if (remainingAmount > 0)
                            {
                                SalesPayment salesPayment = new SalesPayment();

                                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = (byte)SalesPayment.Origins.Storefront;

                                if (voucher.PromotionAmount != null)
                                {
                                    // A computed promotion amount takes priority over the
                                    // voucher's face amount. Either way the payment is capped at
                                    // the remaining balance. For example, with a total of 120 and
                                    // 20 already paid, the balance is 100, so a promotion of 150
                                    // gives a payment of 100.
                                    salesPayment.Amount = ((decimal)voucher.PromotionAmount > remainingAmount ? remainingAmount : (decimal)voucher.PromotionAmount);
                                }
                                else
                                {
                                    // Without a promotion amount, the face amount is used with the
                                    // same cap. For example, a 30 voucher against a balance of 100
                                    // gives a payment of 30.
                                    salesPayment.Amount = (voucher.Amount > remainingAmount ? remainingAmount : voucher.Amount);
                                }

                                // The payer details are copied from the order's billing fields.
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
                                salesPayment.PaymentMethod = (byte)SalesPayment.PaymentMethods.Voucher;
                                salesPayment.PaymentGateway = null;
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // Only the last four characters of the plain code are kept as a
                                // readable hint, for example "ABCD1234" gives "1234". Codes of
                                // four characters or fewer are kept whole.
                                salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;

                                // The payment is added to the in-memory list first, so the list
                                // display and the session copy below both include it.
                                salesPayments.Add(salesPayment);

                                VoucherCodeTextBox.Text = "";

                                DisplaySalesPaymentList();

                                // Stores the updated payment list in the cart session so that the
                                // applied voucher is still there on later requests.
                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                                DisplayTotals();

                                DisplaySalesOrder();

                                DisplaySalesOrderDocument();

                                DisplayTotals();

                                // After the order and totals are refreshed, the payment methods
                                // are redrawn so they reflect the new balance.
                                DisplayPaymentMethods();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user as a red message and is also passed to the
                // platform's module exception handling.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));

                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fills the checkout address forms for the current user. It populates the saved-address
        /// dropdowns, copies the profile name, street, city and postal code into the billing
        /// fields, and builds the country and subdivision lists. The shipping side is then set from
        /// the order's wish list or made the same as billing.
        /// </summary>
        void DisplayGuestUser()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);

            ShippingUserAddressDropDownListControl.Populate(UserId);

            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;
            BillingStreetTextBox.Text = UserInfo.Profile.Street;

            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit))
            {
                // The profile's unit is added on a new line of the street box, because the form
                // has no separate unit field.
                BillingStreetTextBox.Text += Environment.NewLine + UserInfo.Profile.Unit;
            }

            BillingCityTextBox.Text = UserInfo.Profile.City;
            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Only active countries that are billable or shippable are listed, and the same list
            // feeds both the billing and the shipping dropdowns.
            List<Country> countryList = Country.GetActiveCountries().Where(o => o.IsBillable || o.IsShippable).ToList();

            countryList.ForEach(o =>
            {
                // Country names that contain this substring have it replaced before sorting, so
                // the list is ordered by the displayed name.
                if (o.CountryName.Contains("Taiwan"))
                {
                    o.CountryName = o.CountryName.Replace("Taiwan", "台湾");
                }
            });

            countryList = countryList.OrderBy(o => o.CountryName).ToList();

            BillingCountryDropDownList.Items.Clear();

            countryList.ForEach(o => BillingCountryDropDownList.Items.Add(new ListItem(o.CountryName, o.IsoAlpha2Code)));

            ShippingCountryDropDownList.Items.Clear();

            countryList.ForEach(o => ShippingCountryDropDownList.Items.Add(new ListItem(o.CountryName, o.IsoAlpha2Code)));

            // When the profile has no country, the portal's default country is selected, but only
            // if it is in the list. The postal-code validators for both addresses follow whether
            // the chosen country uses postal codes.
            if (string.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
            {
                Country defaultCountry = Global.GetDefaultCountry(PortalId);

                if (defaultCountry != null && countryList.Exists(o => o == defaultCountry))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                Country country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());

                if (country != null)
                {
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // The subdivision list is built for the billing country that has just been selected.
            // If no country was selected, this uses whatever value the dropdown reports.
            List<Subdivision> subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

            List<ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue).ToList();

            subdivisionList.ForEach(o =>
            {
                // Only ISO codes with a dash after the first character are considered. The part
                // before the first dash, for example "AB" in "AB-12", is compared with a key built
                // from the list names, the selected country and each region entry's value. On a
                // match, the region text is put before the subdivision name.
                if (o.IsoCode.IndexOf("-") > 0)
                {
                    ListEntryInfo region = regionList.FirstOrDefault(m => string.Concat(Global.ListNames.Country, ".", BillingCountryDropDownList.SelectedValue, ".", m.Value, ".", Global.ListNames.Subdivision) == o.IsoCode.Substring(0, o.IsoCode.IndexOf("-")));

                    if (region != null)
                    {
                        o.SubdivisionName = region.Text + " - " + o.SubdivisionName;
                    }
                }
            });

            subdivisionList = subdivisionList.OrderBy(o => o.SubdivisionName).ToList();

            BillingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is optional, a localized "not applicable" entry with an empty
            // value is put at the top of the list.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subdivisionList.ForEach(o => BillingSubdivisionDropDownList.Items.Add(new ListItem(o.SubdivisionName, o.IsoCode)));

            // The profile's region is preselected only when a matching subdivision record is
            // found.
            if (!string.IsNullOrEmpty(UserInfo.Profile.GetRegionCode()))
            {
                Subdivision subdivision = Subdivision.GetSubdivisionByIsoCode(UserInfo.Profile.GetRegionCode());

                if (subdivision != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = subdivision.IsoCode;
                }
            }

            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = UserInfo.Email;

            // A wish-list order ships to the wish list's address. The shipping subdivisions are
            // built with the same region-prefix and optional-entry rules, using the wish list's
            // country instead of the billing country.
            if (salesOrder.WishListID != null)
            {
                global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = new WishListController().GetWishList((int)salesOrder.WishListID);

                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;

                List<Subdivision> shippingSubdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);

                List<ListEntryInfo> shippingRegionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + wishList.ShippingCountryCode).ToList();

                shippingSubdivisionList.ForEach(o =>
                {
                    if (o.IsoCode.IndexOf("-") > 0)
                    {
                        ListEntryInfo region = shippingRegionList.FirstOrDefault(m => string.Concat(Global.ListNames.Country, ".", wishList.ShippingCountryCode, ".", m.Value, ".", Global.ListNames.Subdivision) == o.IsoCode.Substring(0, o.IsoCode.IndexOf("-")));

                        if (region != null)
                        {
                            o.SubdivisionName = region.Text + " - " + o.SubdivisionName;
                        }
                    }
                });

                shippingSubdivisionList = shippingSubdivisionList.OrderBy(o => o.SubdivisionName).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();

                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }

                shippingSubdivisionList.ForEach(o => ShippingSubdivisionDropDownList.Items.Add(new ListItem(o.SubdivisionName, o.IsoCode)));

                if (wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }

                Country country = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                // Whether the shipping postal code is required follows the wish list's shipping
                // country.
                ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;

                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;

                // The same-as-billing box is cleared and the shipping panel is shown, so the
                // separate wish-list address stays visible and can be edited.
                SameAsBillingCheckBox.Checked = false;

                ShippingAddressPanel.Visible = true;
            }
            else
            {
                // Without a wish list, the shipping address is made to follow billing.
                SetShippingSameAsBilling();
            }
        }

        /// <summary>
        /// Turns the order's coupon codes into a one-column table with one row per code and binds
        /// it to the coupon list. If the order has no codes, the table has no rows.
        /// </summary>
        void BindCoupons()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Coupon");

            foreach (string code in salesOrder.GetCouponCodeList())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["Coupon"] = code;
                dataTable.Rows.Add(dataRow);
            }

            CouponDataList.DataSource = dataTable;
            CouponDataList.DataBind();
        }

        #endregion
    }
}
