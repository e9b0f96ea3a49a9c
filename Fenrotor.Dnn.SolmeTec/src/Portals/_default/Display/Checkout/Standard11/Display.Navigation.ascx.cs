/*
 * Handles checkout navigation, the saved-address pickers, profile preloading and coupon and
 * voucher entry for the Display control. It works on the class fields salesOrder, salesPayments
 * and listController. Choosing a saved address fills the billing or shipping boxes and rebuilds
 * the subdivision list for that address's country. When shipping mirrors billing, it also copies
 * billing across and rebinds payments. LoadProfile seeds both address forms from the DNN user
 * profile, or takes shipping from the order's wish list. Coupons are validated and saved on the
 * order. Vouchers are normalized, validated, encrypted and added as in-memory voucher payments,
 * which are written back to session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.Entities.Profile;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// PlaceOrder runs only when every validator on the page passes, so invalid address or
        /// payment fields block the order.
        /// </summary>
        protected void PlaceOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                PlaceOrder(false);
            }
        }

        /// <summary>
        /// The button and the navigation link share RedirectToCartTab, so both entry points lead to
        /// the same place.
        /// </summary>
        protected void ViewCartDnnRadButton_Click(object sender, EventArgs e)
        {
            RedirectToCartTab();
        }

        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            RedirectToCartTab();
        }

        /// <summary>
        /// Finds the localized tab that holds this portal's default Cart module. It redirects there
        /// only when the current tab is a different one, so it never redirects a page to itself.
        /// </summary>
        private void RedirectToCartTab()
        {
            // Redirect to cart tab
            int cartTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true);

            if (PortalSettings.ActiveTab.TabID != cartTabId)
            {
                // Passing false to Response.Redirect leaves the response running instead of ending
                // it at once, so the rest of the page lifecycle still executes.
                Response.Redirect(Globals.NavigateURL(cartTabId), false);
            }
        }

        /// <summary>
        /// Besides switching to the billing and shipping state, this resets the scroll position so
        /// the form shows from the top. The navigation link handler below does not reset the
        /// scroll.
        /// </summary>
        protected void ViewBillingDnnRadButton_Click(object sender, EventArgs e)
        {
            BillingAndShippingTabState();
            Util.ResetScrollPosition(this.Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            BillingAndShippingTabState();
        }

        /// <summary>
        /// Fills every billing field from the saved address chosen in the picker. The empty value
        /// means no address is chosen and leaves the form untouched.
        /// </summary>
        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                // The selected value is parsed as the address ID, and a non-numeric value makes
                // int.Parse throw a FormatException.
                UserAddress userAddress = new UserAddressController().GetUserAddress((int.Parse(BillingUserAddressDropDownListControl.SelectedValue)));
                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;
                // The country is set before the subdivision list is rebuilt, because that list is
                // built from the address's country code.
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                // This uses GetSubdivisionsByCountryCode, whereas LoadProfile uses the active-only
                // lookup GetActiveSubdivisionsByCountryCode.
                List<Subdivision> subdivisionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                // Subdivision names are localized against the DNN Region list entries whose parent
                // key is "Country:<code>". They are then sorted by the localized text, so the
                // order follows the current language.
                List<DotNetNuke.Common.Lists.ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode).ToList();
                subdivisionList.ForEach(s => s.Text = Fenrotor.Dnn.Util.GetLocalizedString(s, regionList));
                subdivisionList = subdivisionList.OrderBy(s => s.Text).ToList();
                BillingSubdivisionDropDownList.Items.Clear();
                subdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Text, s.IsoCode)));
                // The saved subdivision is selected only after the items are re-added, since
                // SelectedValue must match one of the items now in the list.
                if (!string.IsNullOrEmpty(userAddress.SubdivisionCode))
                {
                    BillingSubdivisionDropDownList.SelectedValue = userAddress.SubdivisionCode;
                }
                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code becomes required only when the address's country has a postal
                // code system.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;

                // if sameascheckbox is checked
                if (SameAsBillingCheckBox.Checked == true)
                {
                    CopyBillingToShipping();
                    RebindSalesPayments();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the billing picker, but for the shipping fields. Payments are
        /// rebound after every shipping selection, whereas the billing picker rebinds only when
        /// shipping mirrors billing.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddress userAddress = new UserAddressController().GetUserAddress((int.Parse(ShippingUserAddressDropDownListControl.SelectedValue)));
                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;
                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                List<Subdivision> subdivisionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                List<DotNetNuke.Common.Lists.ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode).ToList();
                subdivisionList.ForEach(s => s.Text = Fenrotor.Dnn.Util.GetLocalizedString(s, regionList));
                subdivisionList = subdivisionList.OrderBy(s => s.Text).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Text, s.IsoCode)));
                if (!string.IsNullOrEmpty(userAddress.SubdivisionCode))
                {
                    ShippingSubdivisionDropDownList.SelectedValue = userAddress.SubdivisionCode;
                }
                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;

                RebindSalesPayments();
            }
        }

        /// <summary>
        /// A billing subdivision change affects shipping only when the shipping address mirrors
        /// billing. Otherwise nothing else needs updating.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked == true)
            {
                CopyBillingToShipping();
                RebindSalesPayments();
            }
        }

        /// <summary>
        /// Seeds both address forms. It fills the saved-address pickers, copies name, street, city,
        /// postal code, phone and email from the DNN user and profile into billing, and builds both
        /// country lists. It then either loads shipping from the order's wish list or copies
        /// billing to shipping.
        /// </summary>
        private void LoadProfile()
        {
            // Both pickers list the saved addresses of the current user ID.
            BillingUserAddressDropDownListControl.Populate(this.UserId);
            ShippingUserAddressDropDownListControl.Populate(this.UserId);

            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;
            BillingStreetTextBox.Text = UserInfo.Profile.Street;
            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit))
            {
                // The form has a single street box, so the profile Unit is appended on a new line.
                // For example, Street "12 Elm St" and Unit "Apt 4" give "12 Elm St\r\nApt 4".
                BillingStreetTextBox.Text += "\r\n" + UserInfo.Profile.Unit;
            }
            BillingCityTextBox.Text = UserInfo.Profile.City;
            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Both country lists, billing included, offer only active countries marked as shipping
            // destinations, localized and sorted by their localized name.
            List<Country> countryList = Country.GetActiveCountries().Where(c => c.IsShippingDestination == true).ToList();
            countryList.ForEach(c => c.Text = Fenrotor.Dnn.Util.GetLocalizedString(c));
            countryList = countryList.OrderBy(c => c.Text).ToList();
            BillingCountryDropDownList.Items.Clear();
            countryList.ForEach(c => BillingCountryDropDownList.Items.Add(new ListItem(c.Text, c.IsoAlpha2Code)));
            ShippingCountryDropDownList.Items.Clear();
            countryList.ForEach(c => ShippingCountryDropDownList.Items.Add(new ListItem(c.Text, c.IsoAlpha2Code)));

            //if user has no set country profile then set to a default country
            if (UserInfo.Profile.GetCountryCode() == null || UserInfo.Profile.GetCountryCode() == "")
            {
                // The portal default country is selected only if it is in the offered list,
                // because setting a value that is absent from the items fails. Otherwise the
                // drop-down keeps its first entry.
                Country defaultCountry = Global.GetDefaultCountry(this.PortalId);
                if (defaultCountry != null && countryList.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                // A profile country code that resolves to no country leaves the drop-down on its
                // first entry and leaves the postal code validators as they were.
                Country country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());
                if (country != null)
                {
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // Billing subdivisions follow whatever country ended up selected, which is the first
            // list entry when none was set explicitly.
            List<Subdivision> subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            List<DotNetNuke.Common.Lists.ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue).ToList();
            subdivisionList.ForEach(s => s.Text = Fenrotor.Dnn.Util.GetLocalizedString(s, regionList));
            subdivisionList = subdivisionList.OrderBy(s => s.Text).ToList();
            BillingSubdivisionDropDownList.Items.Clear();
            subdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Text, s.IsoCode)));

            // The profile region is selected only when its ISO code resolves to a known
            // subdivision.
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

            // An order tied to a wish list ships to the wish list's address. In that case the
            // shipping form is filled from the wish list, the mirror option is unticked and the
            // shipping panel is shown. Otherwise shipping starts as a copy of billing.
            if (salesOrder.WishListID != null)
            {
                global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = new WishListController().GetWishList((int)salesOrder.WishListID);
                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;
                List<Subdivision> shippingSubdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wishList.ShippingCountryCode).ToList();
                shippingSubdivisionList.ForEach(ss => ss.Text = Fenrotor.Dnn.Util.GetLocalizedString(ss, regionList));
                shippingSubdivisionList = shippingSubdivisionList.OrderBy(ss => ss.Text).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                // The Not Applicable entry has an empty value, which UpdateSalesOrderContact
                // stores on the order as a null subdivision.
                if (!Configuration.GeneralProfileSubdivisionRequired) //display not applicable if subdivision is not required
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                shippingSubdivisionList.ForEach(ss => ShippingSubdivisionDropDownList.Items.Add(new ListItem(ss.Text, ss.IsoCode)));
                // A null wish-list subdivision leaves the first entry selected, which is Not
                // Applicable when it was added.
                if (wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }
                // The postal code validator follows the wish-list country, independently of the
                // billing country chosen above.
                Country country = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;
                // Unticking the mirror option keeps later billing changes from overwriting this
                // wish-list shipping address.
                SameAsBillingCheckBox.Checked = false;
                ShippingAddressDetailsViewPanel.Visible = true;
            }
            else
            {
                CopyBillingToShipping();
            }
        }

        #region Coupons and Vouchers
        /// <summary>
        /// Reloads the order before validating, so the coupon is checked against the order's
        /// current contents. The code is validated in lower case but stored as typed.
        /// </summary>
        protected void AddCouponDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (CouponCodeTextBox.Text != "")
                {
                    ReloadSalesOrder();
                    List<ValidationResult> validationResultList = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, this.UserInfo, Request.UserHostAddress, this.PortalId);
                    // Any validation result counts as a failure. The messages are joined with <br
                    // /> into the summary label, and the code is not added.
                    if (validationResultList.Count > 0)
                    {
                        SummaryLabel.Text = string.Join("<br />", validationResultList.Select(vr => vr.Message).ToArray());
                    }
                    else
                    {
                        // After the code is added and the coupon list is rebound, the order is
                        // saved and the cart cookie refreshed, so the stored order carries the
                        // coupon.
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);
                        CouponCodeTextBox.Text = "";
                        RebindCouponDataList();
                        salesOrderController.Update(salesOrder);     // Save SalesOrder.

                        // Save order ID in cookie (for retrieval later).
                        Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.UpdateCartCookie(this.PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors show their message in the summary label and go to DNN's module exception
                // handler with false for its own error display. Nothing is rethrown, so the page
                // keeps rendering.
                SummaryLabel.Text = ex.Message;
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Voucher codes are normalized by removing dashes and upper-casing, for example
        /// "ab12-cd34" becomes "AB12CD34". The same form is used for validation, for encryption and
        /// for the hint.
        /// </summary>
        protected void AddVoucherDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (VoucherCodeTextBox.Text != "")
                {
                    List<ValidationResult> validationResultList = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace("-", "").ToUpper(), salesOrder, this.UserInfo, Request.UserHostAddress, this.PortalId);
                    if (validationResultList.Count > 0)
                    {
                        SummaryLabel.Text = string.Join("<br />", validationResultList.Select(vr => vr.Message).ToArray());
                    }
                    else
                    {
                        string voucherCode = VoucherCodeTextBox.Text.Replace("-", "").ToUpper();

                        // encrypt the voucher code, to use storefrontdb key
                        string encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);

                        VoucherController voucherController = new VoucherController();
                        Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
                        // The promotion is calculated before the amount is used, because a
                        // PromotionAmount, when set, replaces the voucher's face Amount.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                        // A voucher whose encrypted code is already among the payments is ignored,
                        // so the same code cannot be applied twice.
                        if (!salesPayments.Exists(sp => sp.VoucherCode == encryptedVoucherCode))
                        {
                            decimal amountToPay = 0;
                            // The amount still due is the subtotal or the total, depending on the
                            // voucher's payment limit type, minus every payment so far. For
                            // example, a total of 80 with 30 already paid leaves 50.
                            if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
                            {
                                amountToPay = salesOrder.SubTotalAmount - salesPayments.Sum(sp => sp.Amount);
                            }
                            else
                            {
                                amountToPay = salesOrder.TotalAmount - salesPayments.Sum(sp => sp.Amount);
                            }
                            // Once earlier payments cover the amount due, the voucher adds
                            // nothing.
                            if (amountToPay > 0)
                            {
                                SalesPayment salesPayment = new SalesPayment();
                                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = (byte)Origin.User;
                                // The payment is the promotion amount if set, otherwise the face
                                // amount, capped at the amount due. For example, with 50 due a 60
                                // voucher pays 50 and a 20 voucher pays 20.
                                salesPayment.Amount = voucher.PromotionAmount == null ? (voucher.Amount > amountToPay ? amountToPay : voucher.Amount) : (voucher.PromotionAmount.Value > amountToPay ? amountToPay : voucher.PromotionAmount.Value);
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
                                salesPayment.PaymentMethod = (byte)PaymentMethod.Voucher;
                                salesPayment.PaymentGateway = null;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // Only the last four characters of the plain code are kept as a
                                // hint, for example "AB12CD34" gives "CD34". Codes of four
                                // characters or fewer are kept whole.
                                salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayments.Add(salesPayment);
                                VoucherCodeTextBox.Text = "";
                                RebindSalesPaymentDataList();
                                // The payment list lives in session, so it is written back before
                                // the payment methods and totals are rebound against it.
                                Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                                RebindPaymentMethods();
                                RebindOrderTotal();
                                RebindAmountToPay();
                                RebindPaymentMethods();
                                RebindAmountPaymentTotals();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SummaryLabel.Text = ex.Message;
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Rebuilds the coupon list from the order's coupon codes as a one-column Code table, which
        /// the data list then binds to.
        /// </summary>
        private void RebindCouponDataList()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Code");
            foreach (string couponCode in salesOrder.GetCouponCodeList())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["Code"] = couponCode;
                dataTable.Rows.Add(dataRow);
            }
            CouponDataList.DataSource = dataTable;
            CouponDataList.DataBind();
        }
        #endregion Coupons and Vouchers
    }
}
