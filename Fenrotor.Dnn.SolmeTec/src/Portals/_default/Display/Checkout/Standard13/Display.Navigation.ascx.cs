/*
 * Handles the postbacks of a storefront checkout page: placing the order, moving to the cart tab,
 * filling billing and shipping fields from saved addresses, applying coupon and voucher codes, and
 * pre-filling the form from the user profile or a wish list. The handlers read and change state
 * held on the class, mainly the salesOrder, salesPayments and listController fields. Changes are
 * saved through salesOrderController and the CartController cookie and session calls. Region
 * drop-downs are rebuilt the same way in several places: subdivisions are fetched for a country,
 * their names and codes are replaced by matching portal list entries, and they are sorted by name.
 * When configuration does not require a subdivision, an empty-valued "not applicable" item goes
 * first. Vouchers are looked up by their encrypted code and become SalesPayment entries capped at
 * the amount still unpaid, after which the order is recalculated and rebound.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Order
        
        /// <summary>
        /// The order is placed only when every validator on the page passes, and PlaceOrder
        /// receives false. On invalid input the postback does nothing more, so the validator
        /// messages are what the user sees.
        /// </summary>
        protected void PlaceOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                PlaceOrder(false);
            }
        }

        /// <summary>
        /// The toolbar button and the navigation link both lead to ShowOrderView.
        /// </summary>
        protected void ViewCartDnnRadButton_Click(object sender, EventArgs e)
        {
            ShowOrderView();
        }

        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            ShowOrderView();
        }

        /// <summary>
        /// Looks up the localized default tab of the cart module definition for this portal and
        /// redirects there. Redirect is passed false, so the response is not ended and the rest of
        /// the page lifecycle still runs after the call.
        /// </summary>
        private void ShowOrderView()
        {
            int tabId = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Cart, true);
            // This check prevents a redirect loop when the control is already on the cart tab.
            if (PortalSettings.ActiveTab.TabID != tabId)
            {
                Response.Redirect(Globals.NavigateURL(tabId), false);
            }
        }

        #endregion

        #region Billing And Shipping
        
        /// <summary>
        /// Unlike the navigation link handler below, this button also resets the scroll position
        /// after switching to the billing view.
        /// </summary>
        protected void ViewBillingDnnRadButton_Click(object sender, EventArgs e)
        {
            ShowBillingView();
            Util.ResetScrollPosition(Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            ShowBillingView();
        }

        /// <summary>
        /// Copies every field of the saved address chosen in the drop-down into the billing form.
        /// An empty value means no saved address is chosen, and the form is then left untouched.
        /// </summary>
        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddressController userAddressController = new UserAddressController();
                // int.Parse assumes that every non-empty value in this control is a numeric
                // address ID.
                UserAddress userAddress = userAddressController.GetUserAddress(int.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;

                // The country is selected before the regions are rebuilt because the region list
                // depends on the address's country code.
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                List<Subdivision> regionsList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                // Localized region names come from the portal Region list, whose parent key is the
                // Country list name, a dot and the country code. For example, for code "CA" the
                // key ends in ".CA".
                IList<ListEntryInfo> billingRegionsList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + userAddress.CountryCode).ToList();
                regionsList.ForEach(newSubdivision =>
                {
                    // An entry overrides a subdivision only when its ListName equals the country
                    // code and its Value equals the subdivision code. Subdivisions without a match
                    // keep their own code and name.
                    ListEntryInfo listEntryInfo = billingRegionsList.FirstOrDefault(q => q.ListName == userAddress.CountryCode && q.Value == newSubdivision.Code);
                    newSubdivision.Code = listEntryInfo != null ? listEntryInfo.Value : newSubdivision.Code;
                    newSubdivision.Name = listEntryInfo != null ? listEntryInfo.Text : newSubdivision.Name;
                });
                // Sorting happens after the override, so the order follows the names that are
                // shown.
                regionsList = regionsList.OrderBy(q => q.Name).ToList();
                
                BillingSubdivisionDropDownList.Items.Clear();
                // When a subdivision is optional, an empty-valued "not applicable" item goes first
                // so the field can be left blank.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                }

                regionsList.ForEach(newSubdivision =>
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(newSubdivision.Name, newSubdivision.Code));
                });

                // An empty code is turned into null, which clears the selection instead of
                // searching for an item with an empty value. That item does not exist when a
                // subdivision is required.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;

                BillingPostalCodeTextBox.Text = userAddress.PostalCode;

                // The postal code becomes mandatory only for countries that have a postal code
                // system.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

                BillingPhoneTextBox.Text = userAddress.Phone;

                BillingEmailTextBox.Text = userAddress.Email;

                // When shipping mirrors billing, the shipping fields are copied again and the
                // disclaimer is refreshed, so they do not keep the previous address.
                if (SameAsBillingCheckBox.Checked)
                {
                    PopulateShippingFields();
                    UpdateDisclaimer();
                }
            }
        }

        /// <summary>
        /// Same flow as the billing handler, applied to the shipping fields. The disclaimer is
        /// always refreshed here, and the billing fields and the same-as-billing checkbox are not
        /// changed.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddressController userAddressController = new UserAddressController();
                UserAddress userAddress = userAddressController.GetUserAddress(int.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;

                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                List<Subdivision> regionsList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                IList<ListEntryInfo> shippingRegionsList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + userAddress.CountryCode).ToList();
                regionsList.ForEach(newSubdivision =>
                {
                    ListEntryInfo listEntryInfo = shippingRegionsList.FirstOrDefault(q => q.ListName == userAddress.CountryCode && q.Value == newSubdivision.Code);
                    newSubdivision.Code = listEntryInfo != null ? listEntryInfo.Value : newSubdivision.Code;
                    newSubdivision.Name = listEntryInfo != null ? listEntryInfo.Text : newSubdivision.Name;
                });
                regionsList = regionsList.OrderBy(q => q.Name).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                }

                regionsList.ForEach(newSubdivision =>
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(newSubdivision.Name, newSubdivision.Code));
                });

                ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;

                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;

                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

                ShippingPhoneTextBox.Text = userAddress.Phone;

                ShippingEmailTextBox.Text = userAddress.Email;

                UpdateDisclaimer();
            }
        }

        /// <summary>
        /// A new billing subdivision matters to shipping only while shipping mirrors billing.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                PopulateShippingFields();
                UpdateDisclaimer();
            }
        }

        #endregion

        #region Coupon

        /// <summary>
        /// The coupon is validated in lower case against the order, the user, the client address
        /// and the portal. If any validation results come back, their messages are joined with line
        /// breaks into the summary, and the code is not added.
        /// </summary>
        protected void AddCouponDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (CouponCodeTextBox.Text != "")
                {
                    GetSalesPaymentsFlag();
                    List<ValidationResult> couponValidationResultList = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                    if (couponValidationResultList.Count > 0)
                    {
                        SummaryLabel.Text = String.Join("<br />", couponValidationResultList.Select(q => q.FriendlyMessage).ToArray());
                    }
                    else
                    {
                        // The code is stored as typed, while validation used its lower-case form.
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);
                        CouponCodeTextBox.Text = "";

                        // The coupon list is rebound from salesOrder before the order is saved and
                        // the cart cookie is refreshed.
                        PopulateCouponList();

                        salesOrderController.Update(salesOrder);

                        CartController.Instance.UpdateCartCookie(PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message goes to the summary label. DNN is passed false, so it logs
                // the error without adding its own message to the page.
                SummaryLabel.Text = ex.Message;
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        #endregion

        #region Voucher

        /// <summary>
        /// The "Code-" prefix is removed and the rest is upper-cased, both for validation and again
        /// when the code is stored. For example, "Code-ab12" becomes "AB12".
        /// </summary>
        protected void AddVoucherDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (VoucherCodeTextBox.Text != "")
                {
                    List<ValidationResult> voucherValidationResultList = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace("Code-", "").ToUpper(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                    if (voucherValidationResultList.Count > 0)
                    {
                        SummaryLabel.Text = String.Join("<br />", voucherValidationResultList.Select(q => q.FriendlyMessage).ToArray());
                    }
                    else
                    {
                        string code = VoucherCodeTextBox.Text.Replace("Code-", "").ToUpper();
                        // The voucher is found by its encrypted form, made with the decrypted key
                        // from configuration. The same encrypted string is stored on the payment
                        // and used to detect a repeat.
                        string encryptedCode = Fenrotor.Security.Cryptography.StringCrypt.Encrypt(code, Configuration.DecryptedSecurityEncryptionKey);

                        VoucherController voucherController = new VoucherController();
                        Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedCode);
                        // The promotion is calculated before the code below reads PromotionAmount.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                        // A voucher that is already among the session payments is ignored without
                        // any message.
                        if (!salesPayments.Exists(q => q.VoucherCode == encryptedCode))
                        {
                            decimal salesPaymentAmountRemaining = 0;
                            // The limit type decides whether the remaining amount is measured
                            // against the subtotal or the total, minus every payment already in
                            // the list. For example, a total of 100 with 30 already paid leaves
                            // 70.
                            if (voucher.VoucherDefinition.PaymentLimitType == (byte)Fenrotor.Business.Fenrotor.SolmeTec.VoucherPaymentLimitType.AsSubTotalAmount)
                            {
                                salesPaymentAmountRemaining = salesOrder.SubTotalAmount - salesPayments.Sum(q => q.Amount);
                            }
                            else
                            {
                                salesPaymentAmountRemaining = salesOrder.TotalAmount - salesPayments.Sum(q => q.Amount);
                            }

                            // No payment is created when nothing is left to pay.
                            if (salesPaymentAmountRemaining > 0)
                            {
                                SalesPayment newSalesPayment = new SalesPayment();
                                newSalesPayment.SalesPaymentGUID = System.Guid.NewGuid();
                                newSalesPayment.PaymentDate = DateTime.UtcNow;
                                newSalesPayment.CreateDate = DateTime.UtcNow;
                                newSalesPayment.UpdateDate = DateTime.UtcNow;
                                newSalesPayment.Origin = (byte)SalesPaymentOrigin.Storefront;

                                // PromotionAmount, when set, takes precedence over the voucher's
                                // face amount. Either one is capped at the remaining amount; for
                                // example, 70 remaining and a 100 voucher give a payment of 70.
                                if (voucher.PromotionAmount != null)
                                {
                                    newSalesPayment.Amount = (voucher.PromotionAmount.Value > salesPaymentAmountRemaining ? salesPaymentAmountRemaining : voucher.PromotionAmount.Value);
                                }
                                else
                                {
                                    newSalesPayment.Amount = (voucher.Amount > salesPaymentAmountRemaining ? salesPaymentAmountRemaining : voucher.Amount);
                                }

                                // The payment takes its billing address from salesOrder, not from
                                // the form fields on the page.
                                newSalesPayment.FirstName = salesOrder.BillingFirstName;
                                newSalesPayment.LastName = salesOrder.BillingLastName;
                                newSalesPayment.Company = salesOrder.BillingCompany;
                                newSalesPayment.Street = salesOrder.BillingStreet;
                                newSalesPayment.City = salesOrder.BillingCity;
                                newSalesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                                newSalesPayment.PostalCode = salesOrder.BillingPostalCode;
                                newSalesPayment.CountryCode = salesOrder.BillingCountryCode;
                                newSalesPayment.Phone = salesOrder.BillingPhone;
                                newSalesPayment.Email = salesOrder.BillingEmail;

                                newSalesPayment.PaymentMethod = (byte)Fenrotor.Business.Fenrotor.SolmeTec.Global.SalesPaymentMethod.Voucher;
                                newSalesPayment.PaymentGateway = null;
                                newSalesPayment.VoucherCode = encryptedCode;
                                // Only the last four characters are kept as a hint, so "AB12CD34"
                                // becomes "CD34". Codes of four characters or fewer are kept
                                // whole.
                                newSalesPayment.VoucherHint = code.Length > 4 ? code.Substring(code.Length - 4) : code;

                                newSalesPayment.UserHostAddress = Request.UserHostAddress;

                                salesPayments.Add(newSalesPayment);

                                VoucherCodeTextBox.Text = "";
                                ResetVoucherCodeVisibility();
                                // The session is updated after the list is changed, so later reads
                                // of the session payments include the new voucher.
                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                                // The order is updated both before and after course and event data
                                // are rebound, and gift certificates are rebound last.
                                UpdateOrder();
                                BindCourseData();
                                BindEventData();
                                UpdateOrder();
                                BindGiftCertificateData();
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

        #endregion

        /// <summary>
        /// Pre-fills the checkout form. Saved-address drop-downs are loaded for the user, billing
        /// comes from the profile, and both country lists and the billing regions are built.
        /// Shipping comes from the order's wish list or is copied from billing.
        /// </summary>
        private void PopulateSessionPartial()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);

            //Billing Information
            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            // The name fields come from the user account, while the address fields below come from
            // the profile.
            BillingLastNameTextBox.Text = UserInfo.LastName;

            BillingStreetTextBox.Text = UserInfo.Profile.Street;
            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit))
            {
                // The unit is appended after a comma because the form has a single street field.
                BillingStreetTextBox.Text += "," + UserInfo.Profile.Unit;
            }

            BillingCityTextBox.Text = UserInfo.Profile.City;

            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Active countries are listed, except those whose upper-cased alpha-3 code matches the
            // HKG or JPN constants.
            List<Country> countryList = Country.GetActiveCountries().Where(q=>q.IsoAlpha3Code.ToUpper()!=Fenrotor.Business.Fenrotor.SolmeTec.Global.CountryIsoAlpha3Codes.HKG && q.IsoAlpha3Code.ToUpper() != Fenrotor.Business.Fenrotor.SolmeTec.Global.CountryIsoAlpha3Codes.JPN).ToList();
            countryList.ForEach(newCountry =>
            {
                // A portal Country list entry, keyed by alpha-2 code, overrides the name and the
                // alpha-3 code. The drop-down values stay the alpha-2 codes.
                ListEntryInfo listEntryInfo = listController.GetListEntryInfo(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country, newCountry.IsoAlpha2Code);
                newCountry.IsoAlpha3Code = listEntryInfo != null ? listEntryInfo.Value : newCountry.IsoAlpha3Code;
                newCountry.Name = listEntryInfo != null ? listEntryInfo.Text : newCountry.Name;
            });
            countryList = countryList.OrderBy(q => q.Name).ToList();

            BillingCountryDropDownList.Items.Clear();
            countryList.ForEach(q => BillingCountryDropDownList.Items.Add(new ListItem(q.Name, q.IsoAlpha2Code)));

            ShippingCountryDropDownList.Items.Clear();
            countryList.ForEach(q => ShippingCountryDropDownList.Items.Add(new ListItem(q.Name, q.IsoAlpha2Code)));

            // Without a profile country, the portal default is selected only if it is in the
            // filtered list. This avoids assigning a value that no item has.
            if (string.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
            {
                Country defaultCountry = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(PortalId);
                if (defaultCountry != null && countryList.Exists(w => w.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    // Both postal code validators follow the billing country here, because no
                    // shipping country has been chosen at this point.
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

            // Only active subdivisions are listed here, for whatever country the billing drop-down
            // now shows. If nothing was selected above, that is its first item.
            List<Subdivision> regionsList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            IList<ListEntryInfo> regionsListController = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue).ToList();
            regionsList.ForEach(newSubdivision =>
            {
                ListEntryInfo listEntryInfo = regionsListController.FirstOrDefault(q => q.ListName == BillingCountryDropDownList.SelectedValue && q.Value == newSubdivision.Code);
                newSubdivision.Code = listEntryInfo != null ? listEntryInfo.Value : newSubdivision.Code;
                newSubdivision.Name = listEntryInfo != null ? listEntryInfo.Text : newSubdivision.Name;
            });
            regionsList = regionsList.OrderBy(q => q.Name).ToList();
            BillingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
            }

            regionsList.ForEach(newSubdivision =>
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(newSubdivision.Name, newSubdivision.Code));
            });

            if (!string.IsNullOrEmpty(UserInfo.Profile.GetRegionCode()))
            {
                // The profile's region is looked up by ISO code and then selected by the
                // subdivision's Code.
                Subdivision subdivision = Subdivision.GetSubdivisionByIsoCode(UserInfo.Profile.GetRegionCode());
                if (subdivision != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = subdivision.Code;
                }
            }

            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;

            BillingEmailTextBox.Text = UserInfo.Email;

            //Shipping Information

            //Use Wish List Information
            if (salesOrder.WishListID != null)
            {
                // A wish list on the order supplies the whole shipping address. Same-as-billing is
                // then unchecked and the shipping panel is shown, so the address is not
                // overwritten by a copy of billing.
                WishListController wishListController = new WishListController();
                global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = wishListController.GetWishList(salesOrder.WishListID.Value);

                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;

                List<Subdivision> shippingRegionsList = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                IList<ListEntryInfo> shippingRegionsListController = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + wishList.ShippingCountryCode).ToList();
                shippingRegionsList.ForEach(newSubdivision =>
                {
                    ListEntryInfo listEntryInfo = shippingRegionsListController.FirstOrDefault(q => q.ListName == wishList.ShippingCountryCode && q.Value == newSubdivision.Code);
                    newSubdivision.Code = listEntryInfo != null ? listEntryInfo.Value : newSubdivision.Code;
                    newSubdivision.Name = listEntryInfo != null ? listEntryInfo.Text : newSubdivision.Name;
                });
                shippingRegionsList = shippingRegionsList.OrderBy(q => q.Name).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                }

                shippingRegionsList.ForEach(newSubdivision =>
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(newSubdivision.Name, newSubdivision.Code));
                });

                // A null wish-list subdivision leaves the list's default selection in place.
                if (wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }

                Country shippingCountry = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);

                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                // As with billing, the postal code is mandatory only when the shipping country
                // uses postal codes.
                ShippingPostalCodeRequiredFieldValidator.Enabled = shippingCountry.HasPostalCodeSystem;

                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;

                ShippingPhoneTextBox.Text = wishList.ShippingPhone;

                ShippingEmailTextBox.Text = wishList.ShippingEmail;

                SameAsBillingCheckBox.Checked = false;

                ShippingAddressDetailsViewPanel.Visible = true;
            }
            else
            {
                // Without a wish list, shipping is filled from billing.
                PopulateShippingFields();
            }
        }

        #region Additional Methods

        /// <summary>
        /// Builds a one-column table with a row for each coupon code on salesOrder and binds it to
        /// CouponDataList. An order with no coupons binds an empty table, which clears the list.
        /// </summary>
        private void PopulateCouponList()
        {
            DataTable couponTable = new DataTable();
            couponTable.Columns.Add("Code");
            foreach (string couponCodeString in salesOrder.GetCouponCodeList())
            {
                DataRow dataRow = couponTable.NewRow();
                dataRow["Code"] = couponCodeString;
                couponTable.Rows.Add(dataRow);
            }

            CouponDataList.DataSource = couponTable;
            CouponDataList.DataBind();
        } 

        #endregion
    }
}
