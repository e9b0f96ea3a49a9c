/*
 * Code-behind for the checkout page that handles its navigation buttons, fills the billing and
 * shipping address forms, and applies coupon and voucher codes to the current order. Choosing a
 * saved address copies it into the matching form and rebuilds that form's subdivision list for the
 * address's country. When shipping mirrors billing, billing changes are copied across and tax is
 * recalculated. Coupons are checked against a freshly built `salesOrder` and saved with it, while
 * vouchers become `SalesPayment` entries in `salesPayments`, which is stored in session before the
 * order figures are recalculated. `PopulateComponents` fills the forms from the user profile, or
 * takes shipping from the order's wish list.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using System.Transactions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using System.ComponentModel.DataAnnotations;
using Fenrotor.Runtime.Serialization;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Handles the Click event of the PlaceOrderDnnRadButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void PlaceOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            // `Page.IsValid` reflects the page's enabled validators, including the postal code
            // validators switched on or off below. Checkout only starts when every one of them
            // passed.
            if (Page.IsValid)
                ErrorCheckOut(false);
        }

        /// <summary>
        /// Handles the Click event of the ViewCartDnnRadButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void ViewCartDnnRadButton_Click(object sender, EventArgs e)
        {
            // Shares `ChangeToCartView` with the navigation link, so both ways of leaving behave
            // the same.
            ChangeToCartView();
        }

        /// <summary>
        /// Handles the Click event of the ViewCartNavigationLinkButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            ChangeToCartView();
        }

        /// <summary>
        /// Changes to cart view.
        /// </summary>
        void ChangeToCartView()
        {
            // Looks up the tab that hosts the cart module for this portal. That tab is the
            // redirect target.
            var cartModuleId = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.Cart, true);
            // The redirect is skipped when the page is already on the cart tab. Passing false to
            // `Redirect` lets the request finish normally instead of ending it at once.
            if (PortalSettings.ActiveTab.TabID != cartModuleId)
                this.Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(cartModuleId), false);            
        }

        /// <summary>
        /// Handles the Click event of the ViewBillingDnnRadButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void ViewBillingDnnRadButton_Click(object sender, EventArgs e)
        {
            // Scroll is reset after showing billing, so a postback from the button lands at the
            // top of the form.
            DisplayBilling();
            Util.ResetScrollPosition(this.Page);            
        }

        /// <summary>
        /// Handles the Click event of the BillingAndShippingNavigationLinkButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            // Same as the billing button, but the scroll position is left alone.
            DisplayBilling();
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the BillingUserAddressDropDownListControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty value means no saved address is selected, so the typed fields stay as they
            // are.
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                var userAddressController = new UserAddressController();
                // `Int32.Parse` throws on a non-numeric value. The values come from the list
                // filled by `Populate(this.UserId)` in `PopulateComponents`.
                var userAddress = userAddressController.GetUserAddress(Int32.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;
                // The country is set first because the subdivision list and postal code rule below
                // both depend on it.
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                var subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                // The parent key joins the country list name, a colon and the ISO code. That finds
                // the localized region entries for just this country.
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode);
                // Names are localized first and then sorted, so the list order follows the display
                // language rather than the stored names.
                subdivisions.ForEach(delegate(Subdivision s) { s.Text = Fenrotor.Dnn.Util.GetLocalizedString(s, regionList); });
                subdivisions = subdivisions.OrderBy(s => s.Text).ToList();
                // Clearing first stops repeated selections from adding duplicate entries.
                BillingSubdivisionDropDownList.Items.Clear();
                // The empty-valued not-applicable entry is only offered when configuration does
                // not require a subdivision. That way a required subdivision cannot be met by
                // choosing it.
                if (!(this.Configuration.GeneralProfileSubdivisionRequired))
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                subdivisions.ForEach(delegate(Subdivision l) { BillingSubdivisionDropDownList.Items.Add(l.ToListItem()); });
                BillingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code becomes required only for countries that have a postal code
                // system.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;

                // Shipping fields only change here when they mirror billing, so tax is
                // recalculated only in that case.
                if (SameAsBillingCheckBox.Checked)
                {
                    CopyBillingValuesToShippingControls();
                    CalculateSalesTaxAndVAT();
                }
            } 
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ShippingUserAddressDropDownListControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Mirrors the billing handler for the shipping form.
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                var userAddressController = new UserAddressController();
                var userAddress = userAddressController.GetUserAddress(Int32.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;
                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                var subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode);
                subdivisions.ForEach(delegate(Subdivision s) { s.Text = Fenrotor.Dnn.Util.GetLocalizedString(s, regionList); });
                subdivisions = subdivisions.OrderBy(s => s.Text).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!(this.Configuration.GeneralProfileSubdivisionRequired))
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                subdivisions.ForEach(delegate(Subdivision l) { ShippingSubdivisionDropDownList.Items.Add(l.ToListItem()); });
                ShippingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;

                // Tax is always recalculated here, since the shipping fields have just been
                // replaced.
                CalculateSalesTaxAndVAT();
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the BillingSubdivisionDropDownList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A billing subdivision change only matters for tax when shipping mirrors billing. So
            // the copy and recalculation run only then.
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingValuesToShippingControls();
                CalculateSalesTaxAndVAT();
            }
        }

        /// <summary>
        /// Handles the Click event of the AddCouponDnnRadButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void AddCouponDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (CouponCodeTextBox.Text != "")
                {
                    // The order is rebuilt from the current form first, so coupon validation sees
                    // what the shopper has entered.
                    BuildSalesOrder();

                    var couponController = new CouponController();
                    // A lowercased copy of the code is validated against the order, the user, the
                    // client address and the portal. Each problem found comes back as one result.
                    var validateResults = couponController.Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                    // Every error message is joined with HTML line breaks into the summary label,
                    // and nothing is applied.
                    if (validateResults.Count > 0)
                        SummaryLabel.Text = String.Join("<br/>", validateResults.Select(t => t.ErrorMessage).ToArray());
                    else
                    {
                        // After a coupon passes, the code is added, the text box cleared, the
                        // coupon list rebound, the order saved and the cart cookie refreshed, in
                        // that order.
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);
                        CouponCodeTextBox.Text = "";
                        BindCouponDataListControl();
                        this.salesOrderController.Update(salesOrder);
                        CartController.Instance.UpdateCartCookie(this.PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is shown in the summary label. Passing false asks DNN to log the
                // exception without showing its own error display.
                SummaryLabel.Text = ex.Message;
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Handles the Click event of the AddVoucherDnnRadButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void AddVoucherDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (VoucherCodeTextBox.Text != "")
                {
                    var voucherController = new VoucherController();
                    // The prefix is stripped and the code uppercased before validation. For
                    // example, the prefix followed by "ab12" is checked as "AB12".
                    var validateResults = voucherController.Validate(VoucherCodeTextBox.Text.Replace(Global.Settings.HtmlElements.Prefix, "").ToUpper(), salesOrder, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                    if (validateResults.Count > 0)
                        SummaryLabel.Text = String.Join("<br/>", validateResults.Select(t => t.ErrorMessage).ToArray());
                    else
                    {
                        var voucherCode = VoucherCodeTextBox.Text.Replace(Global.Settings.HtmlElements.Prefix, "").ToUpper();
                        // Vouchers are looked up by the encrypted form of the normalized code.
                        // Only that encrypted form and a short hint are stored on the payment.
                        var encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, this.Configuration.DecryptedSecurityEncryptionKey);
                        var voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
                        // Runs before `PromotionAmount` is read below, which decides between the
                        // promotion amount and the face amount.
                        voucherController.CalculateVoucherPromotion(voucher, this.PortalId, this.user,Request.UserHostAddress);
                        // A voucher already in `salesPayments` (same encrypted code) is skipped
                        // silently, so a code cannot be applied twice.
                        if (!this.salesPayments.Exists(delegate(SalesPayment item) { return item.VoucherCode == encryptedVoucherCode; }))
                        {
                            // The remaining balance is either the subtotal or the total, minus
                            // every existing payment. For example, with subtotal 80, total 100 and
                            // 30 already paid, a subtotal-limited voucher sees 50 and any other
                            // sees 70.
                            var amount = 0M;
                            if (voucher.VoucherDefinition.PaymentLimitType == (int)VoucherPaymentLimitType.LimitSubTotal)                            
                                amount = salesOrder.SubTotalAmount - this.salesPayments.Sum(d => d.Amount);
                            else
                                amount = salesOrder.TotalAmount - this.salesPayments.Sum(d => d.Amount);

                            // When nothing is left to pay, no payment is created and no message is
                            // shown.
                            if (amount > 0)
                            {
                                var payment = new SalesPayment();
                                payment.SalesPaymentGUID = Guid.NewGuid();
                                payment.PaymentDate = DateTime.UtcNow;
                                payment.CreateDate = DateTime.UtcNow;
                                payment.UpdateDate = DateTime.UtcNow;
                                payment.Origin = (int)SalesPaymentOrigin.Storefront;
                                // The payment is capped at the remaining balance. A 100 voucher
                                // against a remaining 70 pays 70, and a 40 voucher pays 40.
                                if(voucher.PromotionAmount.HasValue)
                                    payment.Amount = voucher.PromotionAmount.Value > amount ? amount : voucher.PromotionAmount.Value;
                                else
                                    payment.Amount = voucher.Amount > amount ? amount : voucher.Amount;
                                // Billing details come from the sales order's billing fields, not
                                // from the text boxes.
                                payment.FirstName = this.salesOrder.BillingFirstName;
                                payment.LastName = this.salesOrder.BillingLastName;
                                payment.Company = this.salesOrder.BillingCompany;
                                payment.Street = this.salesOrder.BillingStreet;
                                payment.City = this.salesOrder.BillingCity;
                                payment.SubdivisionCode = this.salesOrder.BillingSubdivisionCode;
                                payment.PostalCode = this.salesOrder.BillingPostalCode;
                                payment.CountryCode = this.salesOrder.BillingCountryCode;
                                payment.Phone = this.salesOrder.BillingPhone;
                                payment.Email = this.salesOrder.BillingEmail;
                                payment.PaymentMethod = (int)PaymentMethods.Voucher;
                                payment.PaymentGateway = null;
                                payment.VoucherCode = encryptedVoucherCode;
                                // The hint keeps the last four characters, so "ABCDEFGH" gives
                                // "EFGH". Codes of four characters or fewer are kept whole.
                                payment.VoucherHint = (voucherCode.Length > 4) ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
                                payment.UserHostAddress = this.Request.UserHostAddress;                                
                                // The payment is added to the in-memory list and then stored in
                                // session, so later requests see it.
                                this.salesPayments.Add(payment);
                                VoucherCodeTextBox.Text = "";
                                BindPaymentsDataListControl();
                                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                                // Order fields are calculated before and again after tax and
                                // shipping. The later steps work from current figures, and the
                                // final pass includes their results before the order rules are
                                // rendered.
                                CalculateSalesOrderFields();
                                CalculateTaxAmount();
                                CalculateShippingAmount();
                                CalculateSalesOrderFields();
                                RenderSalesOrderRules();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SummaryLabel.Text = ex.Message;
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Populates the components.
        /// </summary>
        private void PopulateComponents()
        {
            // Both saved-address lists are filled with the current user's addresses.
            BillingUserAddressDropDownListControl.Populate(this.UserId);
            ShippingUserAddressDropDownListControl.Populate(this.UserId);
            IEnumerable<ListEntryInfo> regionList;
            BillingFirstNameTextBox.Text = this.UserInfo.FirstName;
            BillingLastNameTextBox.Text = this.UserInfo.LastName;
            // A profile unit is appended after a comma, so "12 Main St" with unit "Apt 4" becomes
            // "12 Main St, Apt 4".
            BillingStreetTextBox.Text = this.UserInfo.Profile.Street;
            if (!String.IsNullOrEmpty(this.UserInfo.Profile.Unit))
                BillingStreetTextBox.Text += ", " + this.UserInfo.Profile.Unit;
            BillingCityTextBox.Text = this.UserInfo.Profile.City;
            BillingPostalCodeTextBox.Text = this.UserInfo.Profile.PostalCode;
            // Only active countries that allow sales are offered, sorted by official name. Each
            // list gets its own list items from `ToListItem`.
            var countries = Country.GetActiveCountries().Where(c => c.AllowSales).ToList();
            countries.ForEach(delegate(Country country) { country.Text = country.OfficialName; });
            countries = countries.OrderBy(c => c.OfficialName).ToList();
            BillingCountryDropDownList.Items.Clear();
            countries.ForEach(item => BillingCountryDropDownList.Items.Add(item.ToListItem()));
            ShippingCountryDropDownList.Items.Clear();
            countries.ForEach(item => ShippingCountryDropDownList.Items.Add(item.ToListItem()));

            // With no country in the profile, the portal default is used, but only if it is one of
            // the sellable countries. Otherwise the list keeps its initial selection.
            if (string.IsNullOrEmpty(this.UserInfo.Profile.GetCountryCode()))
            {
                var defaultCountry = Global.GetDefaultCountry(this.PortalId);
                if (defaultCountry != null && countries.Exists(e => e.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    // Both postal code validators follow the chosen billing country, since
                    // shipping starts as a copy of billing.
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                var country = Country.GetCountryByIsoAlpha2Code(this.UserInfo.Profile.GetCountryCode());
                if (country != null)
                {
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }
            // Subdivisions follow whichever billing country ended up selected. Only active
            // subdivisions are listed here, while the saved-address handlers use
            // `GetSubdivisionsByCountryCode`.
            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);

            subdivisions.ForEach(delegate(Subdivision s) { s.Text = Fenrotor.Dnn.Util.GetLocalizedString(s, regionList); });
            subdivisions = subdivisions.OrderBy(s => s.Text).ToList();
            BillingSubdivisionDropDownList.Items.Clear();
            if (!(this.Configuration.GeneralProfileSubdivisionRequired))
                BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            subdivisions.ForEach(item => BillingSubdivisionDropDownList.Items.Add(item.ToListItem()));
            // The profile region is preselected only when its code resolves to a known
            // subdivision.
            if (!string.IsNullOrEmpty(this.UserInfo.Profile.GetRegionCode()))
            {
                var storeProvinceTerritory = Subdivision.GetSubdivisionByIsoCode(this.UserInfo.Profile.GetRegionCode());
                if (storeProvinceTerritory != null)
                    BillingSubdivisionDropDownList.SelectedValue = storeProvinceTerritory.IsoCode;
            }
            // Phone comes from the profile, while email comes from the user account itself.
            BillingPhoneTextBox.Text = this.UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = this.UserInfo.Email;
            // An order tied to a wish list takes its shipping address from the wish list.
            // Mirroring is then turned off and the shipping panel shown, so the address stays
            // separate from billing.
            if (salesOrder.WishListID != null)
            {
                var wishListController = new WishListController();
                var wishList = wishListController.GetWishList(salesOrder.WishListID.Value);
                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;
                subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wishList.ShippingCountryCode);

                subdivisions.ForEach(delegate(Subdivision s) { s.Text = Fenrotor.Dnn.Util.GetLocalizedString(s, regionList); });
                subdivisions = subdivisions.OrderBy(s => s.Text).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!(this.Configuration.GeneralProfileSubdivisionRequired))
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                subdivisions.ForEach(delegate(Subdivision l) { ShippingSubdivisionDropDownList.Items.Add(l.ToListItem()); });
                // The subdivision is only selected when the wish list has one. Otherwise the list
                // keeps its first entry.
                if (wishList.ShippingSubdivisionCode != null)
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                var shippingCountry = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                // The postal code requirement follows the wish list's shipping country rather than
                // the billing country.
                ShippingPostalCodeRequiredFieldValidator.Enabled = shippingCountry.HasPostalCodeSystem;
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;
                SameAsBillingCheckBox.Checked = false;
                ShippingAddressDetailsViewPanel.Visible = true;
            }
            else
                CopyBillingValuesToShippingControls();
        }

        /// <summary>
        /// Binds the coupon data list control.
        /// </summary>
        private void BindCouponDataListControl()
        {
            // The order's coupon codes are bound through a one-column table named by the reserved
            // coupon code keyword. An order without coupons binds an empty table.
            var cd = new DataTable();
            cd.Columns.Add(Global.Settings.ReservedKeywords.CouponCode);
            foreach (var c in this.salesOrder.GetCouponCodeList())
            {
                DataRow dr = cd.NewRow();
                dr[Global.Settings.ReservedKeywords.CouponCode] = c;
                cd.Rows.Add(dr);
            }
            CouponDataList.DataSource = cd;
            CouponDataList.DataBind();
        }
    }
}
