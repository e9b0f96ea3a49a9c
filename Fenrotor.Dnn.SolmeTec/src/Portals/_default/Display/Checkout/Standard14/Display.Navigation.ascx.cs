/*
 * Code-behind for one checkout step. It handles the step's buttons and drop-downs, fills the
 * billing and shipping address forms, and applies coupon and voucher codes to the pending order.
 * Every handler works on the page's shared salesOrder and salesPayments fields. Any address change
 * that affects the shipping form is followed by UpdateShippingOptions. Coupons are kept by saving
 * the order and refreshing the cart cookie, while voucher payments are kept by writing
 * salesPayments back to the session. BindUserData fills the forms from the user's profile, then
 * fills shipping from the order's wish list or copies it from billing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using FenrotorSecurityCryptography = Fenrotor.Security.Cryptography;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using DotNetNuke.Entities.Profile;
using Fenrotor.Dnn.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Dialog Events

        /// <summary>
        /// Invoked when the checkout confirm button is clicked. Invokes a
        /// checkout process.
        /// </summary>
        protected void PlaceOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            // The order is placed only when every validator on the page passes, including the
            // postal-code validators that the address code below switches on or off per country.
            if (Page.IsValid)
            {
                PlaceOrder(false);
            }
        }

        /// <summary>
        /// Invoked when the "View Cart" button is clicked. Redirects to
        /// the cart page.
        /// </summary>
        protected void ViewCartDnnRadButton_Click(object sender, EventArgs e)
        {
            ViewCart();
        }

        /// <summary>
        /// Invoked when the "View Cart" navigation link button is clicked.
        /// Redirects to the cart page.
        /// </summary>
        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            ViewCart();
        }

        /// <summary>
        /// Redirects the current tab to the cart page if the current tab
        /// is not the cart page.
        /// </summary>
        private void ViewCart()
        {
            // The cart tab is looked up for this portal in its localized form. When the user is
            // already on that tab, nothing happens, so the cart page never redirects to itself.
            int cartTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true);
            if (PortalSettings.ActiveTab.TabID != cartTabId)
            {
                // Passing false lets the current request finish instead of ending the response at
                // once, so the rest of the page life cycle still runs after the redirect is
                // queued.
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(cartTabId), false);
            }
        }

        /// <summary>
        /// Invoked when the "View Billing and Shipping" button is clicked.
        /// Shows the billing and shipping step.
        /// </summary>
        protected void ViewBillingDnnRadButton_Click(object sender, EventArgs e)
        {
            // Only the button path resets the scroll position; the navigation link handler below
            // shows the same step without resetting it.
            ViewBillingAndShipping();
            Util.ResetScrollPosition(Page);
        }

        /// <summary>
        /// Invoked when the "View Billing and Shipping" navigation link
        /// button is clicked. Shows the billing and shipping step.
        /// </summary>
        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            ViewBillingAndShipping();
        }

        #endregion

        #region Billing Box Events

        /// <summary>
        /// Invoked when the billing user address drop down list selected
        /// index changes.
        /// </summary>
        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty value means no saved address was picked, so the fields the user has typed
            // are left as they are.
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                // The list item's value is the saved address id and is parsed as an integer to
                // load that address.
                UserAddress userAddress = new UserAddressController().GetUserAddress(Int32.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;
                // The subdivision list and the postal-code rule below are both built from this
                // same country code, not from what the drop-down reports.
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                // Each subdivision's name is replaced by the text of the site's Region list entry
                // whose value equals its ISO code. The list key is the Country list name, a dot,
                // and the country code. A subdivision with no matching entry ends up with a null
                // name.
                var subdivisionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userAddress.CountryCode);
                subdivisionList.ForEach(subdivision =>
                {
                    subdivision.Name = regionList.Where(x => x.Value == subdivision.IsoCode).Select(x => x.Text).FirstOrDefault();
                });

                // The list is sorted by the localized name; OrderBy with the default string
                // comparer puts null names first.
                subdivisionList = subdivisionList.OrderBy(subdivision => { return subdivision.Name; }).ToList();
                BillingSubdivisionDropDownList.Items.Clear();
                // When a subdivision is optional, a leading "not applicable" item with an empty
                // value lets the form go through without one. When it is required, the list starts
                // directly with real subdivisions.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisionList.ForEach(subdivision =>
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
                });
                BillingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code is required only if the address's country has a postal-code
                // system. This is why the country lookup must succeed for the saved code.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;
                // With "same as billing" checked, the shipping form mirrors billing. It is copied
                // again and shipping options are recomputed for the new address; otherwise
                // shipping is left alone.
                if (SameAsBillingCheckBox.Checked)
                {
                    CopyBillingAddressToShipping();
                    UpdateShippingOptions();
                }
            }
        }

        #endregion

        #region Shipping Box Events

        /// <summary>
        /// Invoked when the shipping user address drop down list selected
        /// index changes.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Follows the billing handler field for field but fills the shipping controls. It
            // always recomputes shipping options at the end, because the shipping address itself
            // has changed.
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddress userAddress = new UserAddressController().GetUserAddress(Int32.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;
                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                var subdivisionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userAddress.CountryCode);
                subdivisionList.ForEach(subdivision =>
                {
                    subdivision.Name = regionList.Where(x => x.Value == subdivision.IsoCode).Select(x => x.Text).FirstOrDefault();
                });

                subdivisionList = subdivisionList.OrderBy(subdivision => { return subdivision.Name; }).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisionList.ForEach(subdivision =>
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
                });
                ShippingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;
                UpdateShippingOptions();
            }
        }

        /// <summary>
        /// Invoked when the billing subdivision drop down list selected
        /// index changes.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a shipping address that mirrors billing depends on the billing subdivision.
            // When the box is unchecked, this change has no effect on shipping.
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShipping();
                UpdateShippingOptions();
            }
        }

        #endregion

        #region Coupon Box Events

        /// <summary>
        /// Invoked when the AddCouponDnnRadButton is clicked.
        /// </summary>
        protected void AddCouponDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty code box makes the click do nothing, without any message.
                if (CouponCodeTextBox.Text != "")
                {
                    // Put the billing and shipping data into the sales order
                    // because it is needed to verify the sales order against
                    // the coupon conditions.
                    PutFormDataIntoSalesOrder();

                    // The coupon is checked in lower case against the order, the user, the client
                    // host address and the portal. Each returned result is an error, and any one
                    // of them blocks the coupon.
                    List<ValidationResult> results =
                        new CouponController().Validate(
                            CouponCodeTextBox.Text.ToLower(),
                            salesOrder,
                            UserInfo,
                            Request.UserHostAddress,
                            this.PortalId);

                    if (results.Count > 0)
                    {
                        // All error messages are joined with single spaces into the summary label.
                        // The coupon is not added and the code stays in the box for correction.
                        SummaryLabel.Text = String.Join(" ",
                            results
                                .Select(r => r.ErrorMessage)
                                .ToArray());
                    }
                    else
                    {
                        // The code is stored as typed, and the box is cleared afterwards so the
                        // next coupon can be entered.
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);

                        // Clear out the coupon code for the next coupon.
                        CouponCodeTextBox.Text = "";

                        // The list is rebound from the order's coupon codes, so the new code
                        // appears. The order is then saved through salesOrderController so the
                        // code is kept beyond this request.
                        BindCouponDataList();
                        salesOrderController.Update(salesOrder);

                        // Upating the cart cookie will keep the data synchronized
                        // for the cookie for the small cart widget.
                        CartController.Instance.UpdateCartCookie(PortalId);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure is shown in the summary label and then passed to DNN's module
                // exception handling instead of propagating out of the click handler.
                SummaryLabel.Text = exc.Message;
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc, false);
            }
        }

        #endregion

        #region Voucher Box Events

        /// <summary>
        /// Invoked when the AddVoucherDnnRadButton is clicked.
        /// </summary>
        protected void AddVoucherDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                // As with coupons, an empty box makes the click do nothing.
                if (VoucherCodeTextBox.Text != "")
                {
                    // The code is checked with hyphens removed and in upper case; for example
                    // "ab-cd-12" is validated as "ABCD12". The same normalized form is rebuilt
                    // below for lookup and storage.
                    List<ValidationResult> results =
                        new VoucherController().Validate(
                            VoucherCodeTextBox.Text.Replace("-", "").ToUpper(),
                            salesOrder,
                            UserInfo,
                            Request.UserHostAddress,
                            this.PortalId);

                    if (results.Count > 0)
                    {
                        SummaryLabel.Text = String.Join(" ",
                            results
                                .Select(r => r.ErrorMessage)
                                .ToArray());
                    }
                    else
                    {
                        string voucherCode = VoucherCodeTextBox.Text.Replace("-", "").ToUpper();

                        // The voucher is looked up by its code encrypted with the configured key.
                        // The payment record keeps that encrypted form, and only a short plain
                        // hint is stored beside it.
                        string encryptedVoucherCode = FenrotorSecurityCryptography.StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);

                        VoucherController voucherController = new VoucherController();
                        Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
                        // The promotion is calculated before the amount is chosen below, because
                        // the amount logic reads voucher.PromotionAmount first.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                        // If a payment already carries this encrypted code, the click silently
                        // does nothing, so one voucher is not counted twice on the same order.
                        if (!(salesPayments.Exists(p => p.VoucherCode == encryptedVoucherCode)))
                        {
                            decimal paymentRemaining = 0;

                            // The voucher's limit type decides which order figure it may cover:
                            // the subtotal or the full total, minus all payments already recorded.
                            // For example, with subtotal 100, total 110 and existing payments of
                            // 30, the remainder is 70 for a SubTotal limit and 80 otherwise.
                            if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
                            {
                                paymentRemaining = salesOrder.SubTotalAmount - salesPayments.Sum(p => p.Amount);
                            }
                            else
                            {
                                paymentRemaining = salesOrder.TotalAmount - salesPayments.Sum(p => p.Amount);
                            }

                            // When the order is already fully covered (remainder zero or below),
                            // no payment is added and no message is shown.
                            if (paymentRemaining > 0)
                            {
                                SalesPayment salesPayment = new SalesPayment()
                                {
                                    SalesPaymentGUID = Guid.NewGuid(),
                                    PaymentDate = DateTime.UtcNow,
                                    CreateDate = DateTime.UtcNow,
                                    UpdateDate = DateTime.UtcNow,
                                    Origin = (byte)SalesOrderOriginType.Storefront
                                };

                                // first check if this voucher has a manualy configured promotion
                                if (voucher.PromotionAmount.HasValue)
                                {
                                    // The payment is capped at what remains: against a remainder
                                    // of 70, a 50 promotion pays 50 and a 90 promotion pays 70.
                                    // The plain voucher amount below is capped the same way.
                                    salesPayment.Amount = voucher.PromotionAmount.Value > paymentRemaining ? paymentRemaining : voucher.PromotionAmount.Value;
                                }
                                else
                                {
                                    salesPayment.Amount = voucher.Amount > paymentRemaining ? paymentRemaining : voucher.Amount;
                                }

                                // The payment's billing details are taken from salesOrder as it
                                // stands. Unlike the coupon handler, this path does not copy the
                                // form fields into the order first.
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
                                salesPayment.PaymentMethod = (byte)PaymentMethod.StoreCredit;
                                salesPayment.PaymentGateway = null;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // The hint keeps the last four characters of the normalized code,
                                // so "ABCD1234" gives "1234". Codes of four characters or fewer
                                // are kept whole.
                                salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayments.Add(salesPayment);

                                VoucherCodeTextBox.Text = "";

                                // After the payment list changes, the voucher list, the session
                                // copy, the amounts, the payment display and the payment-method
                                // choice are refreshed in turn. This makes the step show the
                                // reduced balance.
                                BindVoucherDataList();

                                // Save the payment back to the session.
                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                                BindAmounts();

                                HidePaymentStoreCreditEdit();

                                BindPayments();

                                BindAmounts();

                                ResetPaymentMethodSelection();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                SummaryLabel.Text = exc.Message;
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc, false);
            }
        }

        #endregion

        #region Miscellaneous Methods

        /// <summary>
        /// Fills both address forms for the current user in order. First come the saved-address
        /// lists and billing fields from the DNN profile, then the country and billing subdivision
        /// lists. Last, shipping is filled from the order's wish list or copied from billing.
        /// </summary>
        private void BindUserData()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);

            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;
            BillingStreetTextBox.Text = UserInfo.Profile.Street;
            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit))
            {
                // A profile unit is added on its own line in the street box; for example, street
                // "Main St 1" with unit "Apt 2" gives two lines.
                BillingStreetTextBox.Text += " \r\n" + UserInfo.Profile.Unit;
            }
            BillingCityTextBox.Text = UserInfo.Profile.City;
            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;
            // Both country drop-downs offer the same list: active countries that can be shipped
            // to, named from the site's Country list and sorted by that name.
            List<Country> countryList = Country.GetActiveCountries().Where(x => x.CanShipTo == true).ToList();
            countryList.ForEach(country =>
            {
                // The country's entry in the site's Country list names it; without one it keeps
                // its own name.
                country.Name = Fenrotor.Dnn.Util.GetLocalizedString(country);
            });
            countryList = countryList.OrderBy(country => { return country.Name; }).ToList();
            BillingCountryDropDownList.Items.Clear();
            countryList.ForEach(country =>
            {
                BillingCountryDropDownList.Items.Add(new ListItem(country.Name, country.IsoAlpha2Code));
            });
            ShippingCountryDropDownList.Items.Clear();
            countryList.ForEach(country =>
            {
                ShippingCountryDropDownList.Items.Add(new ListItem(country.Name, country.IsoAlpha2Code));
            });
            
            // With no country in the profile, the portal default is selected only if it is among
            // the offered countries; otherwise the drop-down keeps its first item. Each branch
            // also sets both postal-code validators from the chosen country.
            if (string.IsNullOrEmpty(UserProfileExtension.GetCountryCode(UserInfo.Profile)))
            {
                Country defaultCountry = Global.GetDefaultCountry(PortalId);
                if (defaultCountry != null && countryList.Exists(j => j.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                Country userCountry = Country.GetCountryByIsoAlpha2Code(UserProfileExtension.GetCountryCode(UserInfo.Profile));
                if (userCountry != null)
                {
                    BillingCountryDropDownList.SelectedValue = userCountry.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = userCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = userCountry.HasPostalCodeSystem;
                }
            }

            // The subdivisions follow whatever the billing country drop-down now holds. With no
            // explicit selection, a DropDownList that has items reports its first one. Unlike the
            // saved-address handlers, only active subdivisions are listed here.
            List<Subdivision> subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(subdivision =>
            {
                subdivision.Name = regionList.Where(x => x.Value == subdivision.IsoCode).Select(x => x.Text).FirstOrDefault();
            });

            subdivisionList = subdivisionList.OrderBy(subdivision => { return subdivision.Name; }).ToList();
            BillingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionList.ForEach(i =>
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(i.Name, i.IsoCode));
            });

            // The profile's region is applied only when it resolves to a known subdivision;
            // otherwise the list keeps its first item.
            if (!string.IsNullOrEmpty(UserProfileExtension.GetRegionCode(UserInfo.Profile)))
            {
                Subdivision userSubdivision = Subdivision.GetSubdivisionByIsoCode(UserProfileExtension.GetRegionCode(UserInfo.Profile));
                if (userSubdivision != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = userSubdivision.IsoCode;
                }
            }
            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = UserInfo.Email;

            // An order tied to a wish list ships to the wish list's address. In that case "same as
            // billing" is cleared and the shipping panel is shown so the user sees the separate
            // address; otherwise shipping is copied from billing.
            if (salesOrder.WishListID != null)
            {
                global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = new WishListController().GetWishList((int)salesOrder.WishListID);
                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;
                // The shipping subdivision list is rebuilt for the wish list's country, in the
                // same way and with the same optional "not applicable" item as billing.
                subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);

                regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + wishList.ShippingCountryCode);

                subdivisionList.ForEach(subdivision =>
                {
                    subdivision.Name = regionList.Where(x => x.Value == subdivision.IsoCode).Select(x => x.Text).FirstOrDefault();
                });

                subdivisionList = subdivisionList.OrderBy(subdivision => { return subdivision.Name; }).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisionList.ForEach(subdivision =>
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode));
                });

                // A wish list without a subdivision code leaves the first item of the list
                // selected.
                if (wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }

                Country country = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);

                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;

                SameAsBillingCheckBox.Checked = false;
                ShippingAddressDetailsViewPanel.Visible = true;
            }
            else
            {
                // Without a wish list, shipping starts as a copy of the billing fields bound
                // above.
                CopyBillingAddressToShipping();
            }
        }

        /// <summary>
        /// Binds the CouponDataList.
        /// </summary>
        private void BindCouponDataList()
        {
            // Builds a one-column table from the order's coupon codes for the data list to
            // display. An order without coupons binds an empty table, so the list shows no rows.
            System.Data.DataTable table = new System.Data.DataTable();
            table.Columns.Add("CouponCode");

            foreach (string couponCode in salesOrder.GetCouponCodeList())
            {
                var row = table.NewRow();
                row["CouponCode"] = couponCode;
                table.Rows.Add(row);
            }

            CouponDataList.DataSource = table;
            CouponDataList.DataBind();
        }

        #endregion
    }
}
