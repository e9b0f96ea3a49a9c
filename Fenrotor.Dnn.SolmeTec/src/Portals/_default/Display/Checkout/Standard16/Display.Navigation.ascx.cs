/*
 * Event handlers and helpers for one view of a multi-step checkout page, sharing the fields
 * salesOrder, salesPayments, listController and salesOrderController with the rest of this partial
 * class. Navigation handlers either redirect to the cart tab or switch to the billing view. The
 * saved-address drop-down handlers copy a stored address into the billing or shipping form and
 * rebuild that form's subdivision list. When "same as billing" is checked, a billing change is
 * copied to shipping and shipping cost is recalculated. Coupon and voucher handlers validate a
 * typed code, then record it on the order or as a voucher payment and rebind the affected lists.
 * BindCheckout fills the whole form from the user's profile, and from the order's wish list when
 * there is one.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using System.Drawing;
using DotNetNuke.Common.Utilities;
using Fenrotor.Math.Units;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Storefront = Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        /// <summary>
        /// Does nothing unless every validator on the page passes, so an order is never posted from
        /// an incomplete form; the false argument is passed on to ProcessPost.
        /// </summary>
        protected void PlaceOrderLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                ProcessPost(false);
            }
        }

        protected void ViewCartLinkButton_Click(object sender, EventArgs e)
        {
            RedirectToCartTab();
        }

        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            RedirectToCartTab();
        }

        /// <summary>
        /// Shared by both "view cart" buttons; reads the cart module's tab for the portal and
        /// navigates there.
        /// </summary>
        void RedirectToCartTab()
        {
            var cartTabId = Storefront.Global.GetLocalizedDefaultModuleTabID(PortalId, Storefront.Global.ModuleDefinitionNames.Cart, true);
            // The redirect is skipped when the page is already on the cart tab, so clicking on
            // that tab leaves the page as it is. Passing false to Redirect does not end the
            // response, so the rest of the page life cycle still runs.
            if (PortalSettings.ActiveTab.TabID != cartTabId)
            {
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(cartTabId), false);
            }
        }

        /// <summary>
        /// Unlike the navigation-bar button below, this button also resets the scroll position
        /// after switching to the billing view.
        /// </summary>
        protected void ViewBillingLinkButton_Click(object sender, EventArgs e)
        {
            ActivateBillingView();
            Util.ResetScrollPosition(this.Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            ActivateBillingView();
        }

        /// <summary>
        /// An empty selected value means no saved address is chosen, and the form is left
        /// untouched; otherwise the value is parsed as a user address ID.
        /// </summary>
        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                #region

                var userAddress = new UserAddressController().GetUserAddress(int.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;

                // The country is set before the subdivision list is rebuilt, because that list and
                // the postal-code rule both depend on the address's country.
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                var activeSubdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                // Region list entries are keyed "Country.<code>" and supply a display text for
                // each subdivision ISO code.
                var regionList = listController.GetListEntryInfoItems(Storefront.Global.ListNames.Region, Storefront.Global.ListNames.Country + "." + userAddress.CountryCode).ToList();
                activeSubdivisions.ForEach(subdivision => { subdivision.Name = subdivision.DefaultName; });
                // Sorting uses the default names, before any "code - text" relabelling below, so
                // the list stays in default-name order even after labels change.
                activeSubdivisions = activeSubdivisions.OrderBy(subdivision => subdivision.Name).ToList();
                BillingSubdivisionDropDownList.Items.Clear();
                // When a subdivision is optional, an empty-valued "not applicable" entry is added
                // first so the user can pick none.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Storefront.Global.LocalizedStrings.Message_NotApplicable, Storefront.Global.FilePaths.LocalSharedResourceFile), ""));
                }
                activeSubdivisions.ForEach(subdivision =>
                {
                    var regionItem = regionList.Find(item => item.Value == subdivision.IsoCode);
                    if (regionItem != null)
                    {
                        // Matched subdivisions are labelled "<iso> - <region text>"; those without
                        // a region entry keep their default name.
                        subdivision.Name = subdivision.IsoCode + " - " + regionItem.Text;
                    }
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
                });
                // An empty subdivision code becomes null, which clears the selection instead of
                // looking up a value that may not be in the list.
                BillingSubdivisionDropDownList.SelectedValue = (String.IsNullOrEmpty(userAddress.SubdivisionCode)) ? null : userAddress.SubdivisionCode;

                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code is required only when the address's country uses postal codes.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;
                // With "same as billing" checked, the new billing address must reach shipping too,
                // and shipping is recalculated because the destination changed.
                if (SameAsBillingCheckBox.Checked)
                {
                    CopyBillingAddressToShippingAddress();
                    RecalculateShipping();
                }
                #endregion
            }
        }

        /// <summary>
        /// Mirror of the billing handler, but for the shipping form; shipping is always
        /// recalculated here because the shipping address itself has changed.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                #region
                var userAddress = new UserAddressController().GetUserAddress(int.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;

                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                var activeSubdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                var regionList = listController.GetListEntryInfoItems(Storefront.Global.ListNames.Region, Storefront.Global.ListNames.Country + "." + userAddress.CountryCode).ToList();
                activeSubdivisions.ForEach(subdivision => { subdivision.Name = subdivision.DefaultName; });
                activeSubdivisions = activeSubdivisions.OrderBy(subdivision => subdivision.Name).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Storefront.Global.LocalizedStrings.Message_NotApplicable, Storefront.Global.FilePaths.LocalSharedResourceFile), ""));
                }
                activeSubdivisions.ForEach(subdivision =>
                {
                    var regionItem = regionList.Find(item => item.Value == subdivision.IsoCode);
                    if (regionItem != null)
                    {
                        subdivision.Name = subdivision.IsoCode + " - " + regionItem.Text;
                    }
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
                });
                ShippingSubdivisionDropDownList.SelectedValue = (String.IsNullOrEmpty(userAddress.SubdivisionCode)) ? null : userAddress.SubdivisionCode;

                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;
                RecalculateShipping();
                #endregion
            }
        }

        /// <summary>
        /// A billing subdivision change affects shipping only when the shipping address mirrors
        /// billing.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShippingAddress();
                RecalculateShipping();
            }
        }

        /// <summary>
        /// An empty code is ignored. Any exception is shown as a red message and passed to the
        /// module exception handler, so the page still renders.
        /// </summary>
        protected void AddCouponLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (CouponCodeTextBox.Text != "")
                {
                    // The order is refreshed from the form first, so coupon validation sees the
                    // current addresses and input rather than stale order data.
                    UpdateSalesOrderFromInput();

                    // Validation uses the lower-cased code, and each returned item is one reason
                    // for rejection.
                    var validationResult = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                    if (validationResult.Count > 0)
                    {
                        // All rejection messages are joined with HTML line breaks into a single
                        // red message.
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, String.Join("<br />", validationResult.Select(item => item.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        // On success the code is added to the order, the field is cleared and the
                        // coupon list rebound, then the order is saved and the cart cookie
                        // refreshed.
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);
                        CouponCodeTextBox.Text = "";
                        BindCouponDataList();
                        salesOrderController.Update(salesOrder);
                        Storefront.CartController.Instance.UpdateCartCookie(PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (VoucherCodeTextBox.Text != "")
                {
                    // The code checked is the typed text with every occurrence of its first four
                    // characters removed, then upper-cased. Text shorter than four characters
                    // makes Substring throw, and the catch below reports it.
                    var validationResult = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace(VoucherCodeTextBox.Text.Substring(0, 4), "").ToUpper(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                    if (validationResult.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, String.Join("<br />", validationResult.Select(item => item.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        var voucherCode = VoucherCodeTextBox.Text.Replace(VoucherCodeTextBox.Text.Substring(0, 4), "").ToUpper();
                        // The same derived code is encrypted with the configured key; the
                        // encrypted form is both the lookup key and the value stored on the
                        // payment.
                        var encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);

                        var voucherController = new VoucherController();
                        var voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
                        // Computes the voucher's promotion amount for this portal, user and host
                        // address; a set PromotionAmount takes precedence over the plain Amount
                        // below.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                        // A voucher already among the session's payments is skipped without a
                        // message, so the same voucher cannot be applied twice.
                        if (!salesPayments.Exists(item => item.VoucherCode == encryptedVoucherCode))
                        {
                            decimal amountBalance = 0;
                            // The balance still open is either the subtotal or the total,
                            // depending on the voucher definition, minus all payments already
                            // recorded.
                            if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
                            {
                                amountBalance = salesOrder.SubTotalAmount - salesPayments.Sum(item => item.Amount);
                            }
                            else
                            {
                                amountBalance = salesOrder.TotalAmount - salesPayments.Sum(item => item.Amount);
                            }
                            // Nothing is added when earlier payments already cover the balance
                            // (zero or negative).
                            if (amountBalance > 0)
                            {
                                var salesPayment = new SalesPayment();
                                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = (int)Storefront.SalesPayment.OriginEnum.Subsequent;
                                if (voucher.PromotionAmount.HasValue)
                                {
                                    // The payment is capped at the open balance: for example, a
                                    // 50.00 voucher against a 30.00 balance yields a 30.00
                                    // payment, while a 20.00 voucher yields 20.00.
                                    salesPayment.Amount = voucher.PromotionAmount.Value > amountBalance ? amountBalance : voucher.PromotionAmount.Value;
                                }
                                else
                                {
                                    salesPayment.Amount = voucher.Amount > amountBalance ? amountBalance : voucher.Amount;
                                }
                                // The payment takes the order's current billing address as its
                                // payer details.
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
                                salesPayment.PaymentMethod = (int)Storefront.SalesPayment.PaymentMethods.Voucher;
                                salesPayment.PaymentGateway = null;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // Only the last four characters are kept as a readable hint, for
                                // example "1234" from an eight-character code; codes of four
                                // characters or fewer are kept whole.
                                salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayments.Add(salesPayment);
                                VoucherCodeTextBox.Text = "";

                                BindVoucherDataList();

                                // The updated payment list is stored in the session before the
                                // cart, order and payment views are rebound, with
                                // GenerateSalesPayment called between the two BindCart calls.
                                Storefront.CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                                BindCart();
                                BindOrder();
                                GenerateSalesPayment();
                                BindCart();
                                BindSalesPayment();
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
        #endregion

        #region Private Methods

        /// <summary>
        /// Initial fill of the checkout form. Billing comes from the user's profile; shipping comes
        /// from the order's wish list if it has one, and otherwise from a copy of billing.
        /// </summary>
        void BindCheckout()
        {
            // Both saved-address pickers list the addresses stored for the current user.
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);

            BillingFirstNameTextBox.Text = this.UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;

            BillingStreetTextBox.Text = UserInfo.Profile.Street;
            if (!String.IsNullOrEmpty(UserInfo.Profile.Unit))
            {
                // A profile unit is appended to the street on a new line, since the form has one
                // street box.
                BillingStreetTextBox.Text += "\r\n" + UserInfo.Profile.Unit;
            }
            BillingCityTextBox.Text = UserInfo.Profile.City;

            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Only active countries that are both billable and shippable are offered, and the same
            // sorted list fills both country drop-downs.
            var countries = Country.GetActiveCountries().Where(item => item.IsBillable && item.IsShippable).ToList();
            countries.ForEach(country => { country.Name = country.DefaultName; });
            countries = countries.OrderBy(country => country.Name).ToList();
            BillingCountryDropDownList.Items.Clear();
            countries.ForEach(country =>
            {
                BillingCountryDropDownList.Items.Add(new ListItem(country.Name, country.IsoAlpha2Code));
            });
            ShippingCountryDropDownList.Items.Clear();
            countries.ForEach(country =>
            {
                ShippingCountryDropDownList.Items.Add(new ListItem(country.Name, country.IsoAlpha2Code));
            });

            // With no profile country, the portal's default country is chosen, but only if it
            // appears in the offered list; otherwise no country is explicitly selected.
            if (String.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
            {
                var defaultCountry = Storefront.Global.GetDefaultCountry(PortalId);
                if (defaultCountry != null && countries.Exists(item => item == defaultCountry))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    // The postal-code rule is applied to both forms, because shipping starts as a
                    // copy of billing.
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                var country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());
                if (country != null)
                {
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // Here only active subdivisions are listed, keyed on whatever the billing country
            // drop-down now holds.
            var activeSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Storefront.Global.ListNames.Region, Storefront.Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue).ToList();
            activeSubdivisions.ForEach(subdivision => { subdivision.Name = subdivision.DefaultName; });
            activeSubdivisions = activeSubdivisions.OrderBy(subdivision => subdivision.Name).ToList();
            BillingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Storefront.Global.LocalizedStrings.Message_NotApplicable, Storefront.Global.FilePaths.LocalSharedResourceFile), ""));
            }
            activeSubdivisions.ForEach(subdivision =>
            {
                var regionItem = regionList.Find(item => item.Value == subdivision.IsoCode);
                if (regionItem != null)
                {
                    subdivision.Name = subdivision.IsoCode + " - " + regionItem.Text;
                }
                BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
            });
            // The profile's region is selected only if a subdivision with that ISO code exists.
            if (!String.IsNullOrEmpty(UserInfo.Profile.GetRegionCode()))
            {
                var subdivision = Subdivision.GetSubdivisionByIsoCode(UserInfo.Profile.GetRegionCode());
                if (subdivision != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = subdivision.IsoCode;
                }
            }

            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = UserInfo.Email;

            if (salesOrder.WishListID.HasValue)
            {
                // A wish-list order ships to the wish list's address, so its shipping fields
                // replace any copy of billing.
                var wishList = new WishListController().GetWishList(salesOrder.WishListID.Value);

                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;

                // Subdivisions are rebuilt for the wish list's shipping country, using the same
                // labelling and "not applicable" rule as billing.
                activeSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                regionList = listController.GetListEntryInfoItems(Storefront.Global.ListNames.Region, Storefront.Global.ListNames.Country + "." + wishList.ShippingCountryCode).ToList();
                activeSubdivisions.ForEach(subdivision => { subdivision.Name = subdivision.DefaultName; });
                activeSubdivisions = activeSubdivisions.OrderBy(subdivision => subdivision.Name).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Storefront.Global.LocalizedStrings.Message_NotApplicable, Storefront.Global.FilePaths.LocalSharedResourceFile), ""));
                }
                activeSubdivisions.ForEach(subdivision =>
                {
                    var regionItem = regionList.Find(item => item.Value == subdivision.IsoCode);
                    if (regionItem != null)
                    {
                        subdivision.Name = subdivision.IsoCode + " - " + regionItem.Text;
                    }
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
                });
                if (wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }
                var country = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                // Assumes the wish list's country code resolves to a country; unlike the profile
                // branch, there is no null check here.
                ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;

                // The separate shipping address must stay editable and visible, so "same as
                // billing" is turned off.
                SameAsBillingCheckBox.Checked = false;
                ShippingAddressPanel.Visible = true;
            }
            else
            {
                // Without a wish list, shipping starts as a copy of the billing fields just
                // filled.
                CopyBillingAddressToShippingAddress();
            }
        }

        /// <summary>
        /// Builds a one-column table with one row per coupon code on the order, and binds it to the
        /// coupon list; an order without coupons binds an empty table.
        /// </summary>
        void BindCouponDataList()
        {
            var dataTable = new System.Data.DataTable();
            dataTable.Columns.Add("CouponCode");

            foreach (string couponCode in salesOrder.GetCouponCodeList())
            {
                var dataRow = dataTable.NewRow();
                dataRow["CouponCode"] = couponCode;
                dataTable.Rows.Add(dataRow);
            }

            CouponDataList.DataSource = dataTable;
            CouponDataList.DataBind();
        }
        #endregion 
    }
}
