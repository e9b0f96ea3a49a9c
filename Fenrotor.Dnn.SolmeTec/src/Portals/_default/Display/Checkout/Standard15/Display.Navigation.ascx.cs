/*
 * Runs the event handlers and loaders for a checkout page's billing, shipping, coupon and voucher
 * steps. It moves the shopper back to the cart or billing and shipping step, fills billing or
 * shipping fields from a saved address, and does the first fill of the address form from the user
 * profile or a wish list. The handlers read and change shared class members such as salesOrder,
 * salesPayments, listController and Configuration. Coupons go onto salesOrder, which is then
 * saved, and the cart cookie is refreshed. Vouchers become SalesPayment entries that are stored in
 * session before the payment controls are rebuilt.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using System.Xml.XPath;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Mail;
using ExportHelper = Telerik.Web.UI.ExportInfrastructure;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Linq;
using Fenrotor.Dnn;
using Fenrotor.Globalization;
using Fenrotor.IO;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers
        /// <summary>
        /// Places the order only when every validator that is enabled passes, including the
        /// postal-code required validators that other methods turn on or off per country.
        /// </summary>
        protected void PlaceOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                // Process order.
                PlaceOrder(false);
            }
        }

        /// <summary>
        /// Both cart controls call the same helper, so the button and the link act the same way.
        /// </summary>
        protected void ViewCartDnnRadButton_Click(object sender, EventArgs e)
        {
            NavigateToCartTab();
        }

        /// <summary>
        /// The navigation-link version of the cart button, with the same behaviour.
        /// </summary>
        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            NavigateToCartTab();
        }

        /// <summary>
        /// Finds the cart tab id for the portal and redirects there. When the page is already on
        /// the cart tab it does nothing, so the cart page never redirects to itself.
        /// </summary>
        private void NavigateToCartTab()
        {
            // Redirect to Cart Tab.
            int cartTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true);

            if (PortalSettings.ActiveTab.TabID != cartTabId)
            {
                // With endResponse set to false, Response.Redirect does not stop the request, so
                // the rest of the page lifecycle still runs after this call.
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(cartTabId), false);
            }
        }

        /// <summary>
        /// Navigates, then resets the page scroll position. The navigation link handler below does
        /// not reset the scroll position.
        /// </summary>
        protected void ViewBillingDnnRadButton_Click(object sender, EventArgs e)
        {
            NavigateToBillingAndShippingTab();

            Util.ResetScrollPosition(Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            NavigateToBillingAndShippingTab();
        }

        /// <summary>
        /// Copies the address picked from the address book into the billing fields. An empty
        /// selected value means nothing is picked, and then no field changes. Any other value must
        /// parse as an integer address id, or int.Parse throws.
        /// </summary>
        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Check if address book not empty.
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddressController userAddressController = new UserAddressController();
                UserAddress userAddress = userAddressController.GetUserAddress(int.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                // This uses GetSubdivisionsByCountryCode, while the initial load uses
                // GetActiveSubdivisionsByCountryCode.
                List<Subdivision> subdivisionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                IEnumerable<ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userAddress.CountryCode);
                // Each subdivision title is replaced with the text of the region list entry whose
                // Value equals its IsoCode, from the list keyed "Country.<code>". If no entry
                // matches, the stored title is kept. The list is then sorted by these shown
                // titles.
                subdivisionList.ForEach(s =>
                {
                    ListEntryInfo listEntryInfo = regionList.FirstOrDefault(li => li.Value == s.IsoCode);
                    s.Title = listEntryInfo != null ? listEntryInfo.Text : s.Title;
                });
                subdivisionList = subdivisionList.OrderBy(s => s.Title).ToList();
                BillingSubdivisionDropDownList.Items.Clear();

                // A subdivision is optional when the setting says so. Then a "not applicable" item
                // with an empty value goes first, so the shopper can choose no subdivision.
                if (Configuration.GeneralProfileSubdivisionRequired == false)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }

                subdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Title, s.IsoCode)));
                // An empty subdivision code sets SelectedValue to null, which clears the selection
                // instead of picking an item.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code is required only for countries that have a postal code system.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;

                // Check if "Same As Billing" is checked.
                if (SameAsBillingCheckBox.Checked)
                {
                    ToggleSameAsBilling();
                    ResetShippingMethodListBox();
                }
            }
        }

        /// <summary>
        /// The shipping version of the billing address-book handler. It fills the shipping fields
        /// the same way and always calls ResetShippingMethodListBox, whatever the "same as billing"
        /// box says.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Check if address book not empty.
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
                List<Subdivision> subdivisionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                IEnumerable<ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userAddress.CountryCode);
                subdivisionList.ForEach(s =>
                {
                    ListEntryInfo listEntryInfo = regionList.FirstOrDefault(li => li.Value == s.IsoCode);
                    s.Title = listEntryInfo != null ? listEntryInfo.Text : s.Title;
                });
                subdivisionList = subdivisionList.OrderBy(s => s.Title).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();

                if (Configuration.GeneralProfileSubdivisionRequired == false)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }

                subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Title, s.IsoCode)));
                ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;

                ResetShippingMethodListBox();
            }
        }

        /// <summary>
        /// A billing subdivision change matters to shipping only while "same as billing" is
        /// checked. Otherwise the shipping fields stay as they are.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Check if "Same As Billing" is checked.
            if (SameAsBillingCheckBox.Checked)
            {
                ToggleSameAsBilling();
                ResetShippingMethodListBox();
            }
        }

        /// <summary>
        /// Applies a coupon code. An empty box does nothing. Any exception is shown in SummaryLabel
        /// and passed to the module exception handler.
        /// </summary>
        protected void AddCouponDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Check if Coupon Code not empty.
                if (CouponCodeTextBox.Text != "")
                {
                    // The form values are synced into salesOrder first, so the coupon is checked
                    // against the current billing and shipping details.
                    SyncBillingAndShippingDetails();

                    // Validate coupon.
                    List<ValidationResult> validationResultList = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, HttpContext.Current.Request.UserHostAddress, PortalId);

                    // Check validation result found.
                    if (validationResultList.Count > 0)
                    {
                        // Validation messages are joined with ", ". For example, two failures show
                        // as "message one, message two", and the coupon is not added.
                        SummaryLabel.Text = string.Join(", ", validationResultList.Select(vr => vr.Message).ToArray());
                    }
                    else
                    {
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);
                        CouponCodeTextBox.Text = "";

                        // The coupon list is rebound from salesOrder before the order is saved.
                        // The cart cookie is refreshed after the save, so it reflects the order
                        // that was stored.
                        LoadCoupons();

                        salesOrderController.Update(salesOrder);

                        // Refresh Cart Info.
                        CartController.Instance.UpdateCartCookie(PortalId);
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
        /// Adds a voucher as a payment on the order. The code is normalised by removing hyphens and
        /// upper-casing it, so "ab12-cd34" becomes "AB12CD34" both for validation and for storing.
        /// </summary>
        protected void AddVoucherDnnRadButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Check if Voucher Code not empty.
                if (VoucherCodeTextBox.Text != "")
                {
                    // Validate voucher.
                    List<ValidationResult> validationResultList = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace("-", "").ToUpper(), salesOrder, UserInfo, HttpContext.Current.Request.UserHostAddress, PortalId);

                    // Check validation result found.
                    if (validationResultList.Count > 0)
                    {
                        SummaryLabel.Text = string.Join(", ", validationResultList.Select(vr => vr.Message).ToArray());
                    }
                    else
                    {
                        var voucherCode = VoucherCodeTextBox.Text.Replace("-", "").ToUpper();
                        // The voucher is looked up by its encrypted code, made with the configured
                        // key. The duplicate check below compares that encrypted form, so one
                        // voucher can be added to salesPayments only once.
                        var encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);

                        VoucherController voucherController = new VoucherController();
                        Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);

                        // PromotionAmount is checked after this call. When it has a value, it is
                        // used in place of the voucher's Amount.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, HttpContext.Current.Request.UserHostAddress);

                        // If the voucher is already a payment, nothing happens and no message is
                        // shown.
                        if (!salesPayments.Exists(sp => sp.VoucherCode == encryptedVoucherCode))
                        {
                            decimal maximumAmount = 0;

                            // The cap is the order subtotal or total, chosen by the voucher's
                            // payment-limit type, minus the sum of payments already recorded. For
                            // example, a total of 100 with 30 already paid gives a cap of 70.
                            if (voucher.VoucherDefinition.PaymentLimitType == (int)VoucherController.VoucherDefinitionPaymentLimitType.UseLimitToOrderSubTotalAmount)
                            {
                                maximumAmount = salesOrder.SubTotalAmount - salesPayments.Sum(sp => sp.Amount);
                            }
                            else
                            {
                                maximumAmount = salesOrder.TotalAmount - salesPayments.Sum(sp => sp.Amount);
                            }

                            // When nothing is left to pay, no payment is added and the code stays
                            // in the text box.
                            if (maximumAmount > 0)
                            {
                                SalesPayment salesPayment = new SalesPayment();
                                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                // All payment timestamps are set in UTC.
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = SalesPaymentOrigin.Public;
                                // The payment is the smaller of the voucher value and the cap.
                                // With a cap of 70, a 50 voucher pays 50 and a 90 voucher pays 70.
                                salesPayment.Amount = voucher.PromotionAmount.HasValue ? ((voucher.PromotionAmount.Value > maximumAmount) ? maximumAmount : voucher.PromotionAmount.Value) : ((voucher.Amount > maximumAmount) ? maximumAmount : voucher.Amount);
                                // The billing details come from salesOrder as last synced. This
                                // handler does not call SyncBillingAndShippingDetails first.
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
                                salesPayment.PaymentMethod = Global.SalesPaymentMethod.Voucher;
                                salesPayment.PaymentGateway = null;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // The hint keeps the last four characters of the normalised code,
                                // so "AB12CD34" gives "CD34". A code of four characters or fewer
                                // is kept whole.
                                salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
                                salesPayment.UserHostAddress = HttpContext.Current.Request.UserHostAddress;
                                // The payment is added in memory first. The session copy is
                                // written a few steps later, after PopulatePayment has run.
                                salesPayments.Add(salesPayment);

                                VoucherCodeTextBox.Text = "";

                                // Populate Payment.
                                PopulatePayment();

                                // Set sales payment in session.
                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                                // Populate payment method drop down list.
                                PopulatePaymentMethodDropDownList();

                                // Populate gateway.
                                PopulateGateway();

                                // Populate reward points.
                                PopulateRewardPoints();
                                // The payment method list is built again after reward points are
                                // populated. Keep this call after PopulateRewardPoints if you
                                // reorder these steps.
                                PopulatePaymentMethodDropDownList();

                                // Set order settlement.
                                UpdateOrderSettlement();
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
        #endregion

        #region Methods
        /// <summary>
        /// Does the first fill of the billing and shipping form. It fills both address-book lists,
        /// loads billing fields from the user profile, builds the country and billing subdivision
        /// lists, and fills shipping from the order's wish list or else through
        /// ToggleSameAsBilling.
        /// </summary>
        private void LoadBillingAndShippingControls()
        {
            // Populate Billing and Shipping controls.
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);

            // Populate billing details from user profile.
            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;
            BillingStreetTextBox.Text = UserInfo.Profile.Street;
            // A profile unit is added after the street with a space, so "1 Main St" with unit "4B"
            // becomes "1 Main St 4B".
            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit)) { BillingStreetTextBox.Text += " " + UserInfo.Profile.Unit; }
            BillingCityTextBox.Text = UserInfo.Profile.City;
            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Only active countries that pass IsSupportedCountry are listed. Their titles are
            // localised from the country list entries and sorted, and the billing and shipping
            // lists get the same entries.
            List<Country> supportedCountryList = Country.GetActiveCountries().Where(IsSupportedCountry).ToList();
            supportedCountryList.ForEach(c =>
            {
                ListEntryInfo listEntryInfo = listController.GetListEntryInfo(Global.ListNames.Country, c.IsoAlpha2Code);
                c.Title = listEntryInfo != null ? listEntryInfo.Text : c.Title;
            });
            supportedCountryList = supportedCountryList.OrderBy(c => c.Title).ToList();
            BillingCountryDropDownList.Items.Clear();
            supportedCountryList.ForEach(c => BillingCountryDropDownList.Items.Add(new ListItem(c.Title, c.IsoAlpha2Code)));
            ShippingCountryDropDownList.Items.Clear();
            supportedCountryList.ForEach(c => ShippingCountryDropDownList.Items.Add(new ListItem(c.Title, c.IsoAlpha2Code)));

            string profileCountryCode = UserInfo.Profile.GetCountryCode();

            // The portal default country is tried only when the profile has no country. It is
            // preselected only if it is supported, and then both postal-code validators follow it.
            if (string.IsNullOrEmpty(profileCountryCode))
            {
                Country defaultCountry = Global.GetDefaultCountry(PortalId);

                if (defaultCountry != null && supportedCountryList.Exists(sc => sc.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                Country country = Country.GetCountryByIsoAlpha2Code(profileCountryCode);

                // A profile country that is set but not supported does not fall back to the portal
                // default. The postal-code validators then keep the state they already had.
                if (country != null && supportedCountryList.Exists(sc => sc.IsoAlpha2Code == country.IsoAlpha2Code))
                {
                    // The profile country is preselected only if it is in the supported list.
                    // Otherwise the list keeps its first entry.
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // The billing subdivisions are built for whichever billing country ended up selected,
            // which may be the list's first entry.
            List<Subdivision> subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            IEnumerable<ListEntryInfo> regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(s =>
            {
                ListEntryInfo listEntryInfo = regionList.FirstOrDefault(li => li.Value == s.IsoCode);
                s.Title = listEntryInfo != null ? listEntryInfo.Text : s.Title;
            });
            subdivisionList = subdivisionList.OrderBy(s => s.Title).ToList();
            BillingSubdivisionDropDownList.Items.Clear();

            if (Configuration.GeneralProfileSubdivisionRequired == false)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Title, s.IsoCode)));

            string profileRegionCode = UserInfo.Profile.GetRegionCode();

            // The profile region is preselected only if GetSubdivisionByIsoCode finds a
            // subdivision for that code.
            if (!string.IsNullOrEmpty(profileRegionCode))
            {
                Subdivision subdivision = Subdivision.GetSubdivisionByIsoCode(profileRegionCode);

                if (subdivision != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = subdivision.IsoCode;
                }
            }

            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = UserInfo.Email;

            // Check SalesOrder WishList exists.
            if (salesOrder.WishListID != null)
            {
                WishListController wishListController = new WishListController();
                // The global:: prefix makes name lookup start at the root namespace, so this
                // always means the WishList type in Fenrotor.Business.Fenrotor.SolmeTec.
                global::Fenrotor.Business.Fenrotor.SolmeTec.WishList wishList = wishListController.GetWishList((int)salesOrder.WishListID);

                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;
                List<Subdivision> shippingSubdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                // regionList is reassigned here to the wish list's shipping country, replacing the
                // billing country's entries used above.
                regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + wishList.ShippingCountryCode);
                shippingSubdivisionList.ForEach(s =>
                {
                    ListEntryInfo listEntryInfo = regionList.FirstOrDefault(li => li.Value == s.IsoCode);
                    s.Title = listEntryInfo != null ? listEntryInfo.Text : s.Title;
                });
                shippingSubdivisionList = shippingSubdivisionList.OrderBy(s => s.Title).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();

                if (Configuration.GeneralProfileSubdivisionRequired == false)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }

                shippingSubdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Title, s.IsoCode)));

                // A null wish-list subdivision code leaves the selection as the list sets it by
                // default, which is the "not applicable" item when that item is added.
                if(wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }

                Country country = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                // The shipping postal-code validator follows the wish list's shipping country,
                // which replaces the state set from the billing country above.
                ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;
                SameAsBillingCheckBox.Checked = false;
                ShippingAddressDetailsViewPanel.Visible = true;
            }
            else
            {
                // Toggle Same As Billing.
                ToggleSameAsBilling();
            }
        }

        /// <summary>
        /// Rebinds CouponDataList from salesOrder's coupon codes through a one-column DataTable
        /// named "CouponCode". When the order has no coupons, an empty table is bound and the list
        /// shows nothing.
        /// </summary>
        private void LoadCoupons()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("CouponCode");

            foreach (string couponCode in salesOrder.GetCouponCodeList())
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["CouponCode"] = couponCode;
                dataTable.Rows.Add(dataRow);
            }

            CouponDataList.DataSource = dataTable;
            CouponDataList.DataBind();

        }
        #endregion
    }
}
