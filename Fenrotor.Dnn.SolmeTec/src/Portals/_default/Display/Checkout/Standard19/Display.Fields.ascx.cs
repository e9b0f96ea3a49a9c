/*
 * Prepares the checkout form for the current user on this partial Display control. LoadReferences
 * fills the billing fields from the user's profile and builds the country and subdivision lists.
 * It then fills the shipping fields either from the order's wish list or through
 * LoadShippingAddress. LoadCoupons binds the order's coupon codes to a data list. LoadPayments
 * decides which reward point, voucher and payment method options stay on the page, trims
 * salesPayments to match, selects a payment method and shows that method's panel. All of them read
 * the salesOrder field, and LoadPayments also depends on salesPayments already holding a list.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    using DotNetNuke.Common.Lists;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using DotNetNuke.Web.UI.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Globalization;

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Payments attached to the order. LoadPayments removes reward point and voucher entries
        /// from it when their panels are hidden, and it passes this same list to every availability
        /// check, so checks made later in that method see the trimmed list.
        /// </summary>
        private List<SalesPayment> salesPayments;
        
        /// <summary>
        /// Fills every billing and shipping input. It reads salesOrder.WishListID, so salesOrder
        /// must be set before this runs.
        /// </summary>
        private void LoadReferences()
        {
            // Populate addresses.

            this.BillingUserAddressDropDownListControl.Populate(base.UserId);
            // Both address pickers are filled for the same user id, so billing and shipping offer
            // the same saved addresses.
            this.ShippingUserAddressDropDownListControl.Populate(base.UserId);

            // Populate billing address.

            this.BillingFirstNameTextBox.Text = base.UserInfo.FirstName;
            this.BillingLastNameTextBox.Text = base.UserInfo.LastName;
            // The street box starts as the profile street; the unit is appended below.
            this.BillingStreetTextBox.Text = base.UserInfo.Profile.Street;

            // The unit is joined with one space only when it has text, so a street "12 Main St"
            // with unit "4B" becomes "12 Main St 4B" and an empty unit leaves no trailing space.
            if (!string.IsNullOrEmpty(base.UserInfo.Profile.Unit))
            {
                this.BillingStreetTextBox.Text += " " + base.UserInfo.Profile.Unit;
            }

            // City and postal code are copied unchanged; the postal code box is not cleared when
            // the profile value is empty.
            this.BillingCityTextBox.Text = base.UserInfo.Profile.City;
            this.BillingPostalCodeTextBox.Text = base.UserInfo.Profile.PostalCode;

            // Populate country drop-down list.

            var countryList = Country.GetActiveCountries().Where(this.IsStorefrontCountry).ToList();

            countryList.ForEach(
                country =>
                {
                    this.BillingCountryDropDownList.Items.Add(
                        new ListItem(country.Name, country.IsoAlpha2Code));
                });

            // Sorting by Name fixes the order both country lists show and, through the
            // DropDownList fallback to its first item, which country counts as selected when
            // nothing else is chosen.
            countryList = countryList.OrderBy(country => country.Name).ToList();

            // Only the entries added after this Clear remain, so the billing list ends up in name
            // order with one item per storefront country.
            this.BillingCountryDropDownList.Items.Clear();
            countryList.ForEach(
                country =>
                {
                    this.BillingCountryDropDownList.Items.Add(
                        new ListItem(country.Name, country.IsoAlpha2Code));
                });

            // The shipping list is cleared first, so it holds exactly one entry per sorted country
            // even if it already had items.
            this.ShippingCountryDropDownList.Items.Clear();
            countryList.ForEach(
                country =>
                    {
                        this.ShippingCountryDropDownList.Items.Add(
                            new ListItem(country.Name, country.IsoAlpha2Code));
                    });

            // With no country in the profile, the portal default is used instead.
            if (string.IsNullOrEmpty(base.UserInfo.Profile.GetCountryCode()))
            {
                // Select default country code.

                var defaultCountry = Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(
                    base.PortalId);

                // The default is selected only when it is one of the storefront countries, because
                // an ASP.NET list control rejects a SelectedValue that matches none of its items.
                if (defaultCountry != null && countryList.Exists(country => country.Equals(defaultCountry)))
                {
                    this.BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;

                    // Both postal code validators follow the billing country here. The wish-list
                    // branch below may set the shipping validator again from the shipping country.
                    this.BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    this.ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                // A profile country code is looked up again, so only a code that resolves to a
                // known country changes the selection and the validators.
                var country = Country.GetCountryByIsoAlpha2Code(
                    base.UserInfo.Profile.GetCountryCode());

                if (country != null)
                {
                    this.BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;

                    // A country with no postal code system turns off both required-field
                    // validators, so an empty postal code then passes validation.
                    this.BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    this.ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // Population subdivision drop-down list.

            var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(
                this.BillingCountryDropDownList.SelectedValue);

            // This is read after the billing selection is settled. If neither branch above chose a
            // country, a DropDownList reports its first item, so the alphabetically first
            // storefront country is the one whose entries are used.
            var regionList = this.listController.GetListEntryInfoItems(
                Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + this.BillingCountryDropDownList.SelectedValue);

            // Subdivisions belong to the selected billing country, not to the profile's region
            // code.
            subdivisionList.ForEach(
                subdivision =>
                    {
                        this.BillingSubdivisionDropDownList.Items.Add(
                            new ListItem(subdivision.Name, subdivision.IsoCode));
                    });

            // Only the entries added after this Clear remain in the billing subdivision list.
            this.BillingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is optional, a blank-valued "not applicable" entry goes first, so
            // an empty value means no subdivision. When it is required, only real subdivisions are
            // offered.
            if (Configuration.GeneralProfileSubdivisionRequired == false)
            {
                this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), string.Empty));
            }

            // Subdivisions are added by name, after the optional blank entry.
            subdivisionList.OrderBy(subdivision => subdivision.Name).ToList()
                .ForEach(
                subdivision =>
                {
                    this.BillingSubdivisionDropDownList.Items.Add(
                        new ListItem(subdivision.Name, subdivision.IsoCode));
                });

            // An empty profile region code leaves the default selection, which is the first item:
            // the "not applicable" entry when one was added.
            if (!string.IsNullOrEmpty(base.UserInfo.Profile.GetRegionCode()))
            {
                var subdivision = Subdivision.GetSubdivisionByIsoCode(base.UserInfo.Profile.GetRegionCode());

                // The IsoCode returned by the lookup is selected, not the raw profile string, and
                // only when the lookup finds a subdivision.
                if (subdivision != null)
                {
                    this.BillingSubdivisionDropDownList.SelectedValue = subdivision.IsoCode;
                }
            }

            // Populate contact details.

            this.BillingPhoneTextBox.Text = base.UserInfo.Profile.Telephone;
            // The email comes from the user account itself, while the phone comes from the
            // profile.
            this.BillingEmailTextBox.Text = base.UserInfo.Email;

            // Populate shipping address.

            if (this.salesOrder.WishListID != null)
            {
                // Populate shipping address from wish-list using shipping address.

                var wishListController = new WishListController();

                // A wish list on the order supplies every shipping field and replaces the
                // profile-based defaults.
                var wishList = wishListController.GetWishList(this.salesOrder.WishListID.Value);

                this.ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                this.ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                this.ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                this.ShippingStreetTextBox.Text = wishList.ShippingStreet;
                this.ShippingCityTextBox.Text = wishList.ShippingCity;

                // Population subdivision drop-down list.

                var subdivisionList2 = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);

                // This list is keyed by the wish list's shipping country, which can differ from
                // the billing country.
                regionList = this.listController.GetListEntryInfoItems(
                    Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                    Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + wishList.ShippingCountryCode);

                // Shipping subdivisions are built from the wish list's shipping country rather
                // than the billing country.
                subdivisionList2.ForEach(
                    subdivision =>
                        {
                            this.ShippingSubdivisionDropDownList.Items.Add(
                                new ListItem(subdivision.Name, subdivision.IsoCode));
                        });

                // Only the entries added after this Clear remain in the shipping subdivision list,
                // following the same pattern as the billing list.
                this.ShippingSubdivisionDropDownList.Items.Clear();

                if (Configuration.GeneralProfileSubdivisionRequired == false)
                {
                    this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), string.Empty));
                }

                subdivisionList2.OrderBy(subdivision => subdivision.Name).ToList()
                    .ForEach(
                    subdivision =>
                        {
                            this.ShippingSubdivisionDropDownList.Items.Add(
                                new ListItem(subdivision.Name, subdivision.IsoCode));
                        });

                // A null code keeps the default first item, so an optional subdivision shows "not
                // applicable".
                if (wishList.ShippingSubdivisionCode != null)
                {
                    this.ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }

                var country = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);

                this.ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                // An unknown shipping country leaves the shipping validator as the billing branch
                // set it.
                if (country != null)
                {
                    this.ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }

                // The shipping country is taken directly from the wish list code, with no lookup
                // before it.
                this.ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                this.ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                this.ShippingEmailTextBox.Text = wishList.ShippingEmail;
                // Unchecking "same as billing" and showing the panel keeps the wish list address
                // visible as a separate shipping address.
                this.SameAsBillingCheckBox.Checked = false;
                this.ShippingAddressPanel.Visible = true;
            }
            else
            {
                // Without a wish list, the shipping fields are filled by LoadShippingAddress.
                this.LoadShippingAddress();
            }
        }

        /// <summary>
        /// Builds a one-column "Code" DataTable from the order's coupon codes and binds it to
        /// CouponDataList. An order with no coupons binds an empty table, so the list renders no
        /// items.
        /// </summary>
        private void LoadCoupons()
        {
            var dataTable = new DataTable();

            dataTable.Columns.Add("Code");

            foreach (var couponCode in this.salesOrder.GetCouponCodeList())
            {
                // NewRow only creates a row with the table's schema; Rows.Add is what puts it into
                // the bound data.
                var dataRow = dataTable.NewRow();
                dataRow["Code"] = couponCode;
                
                dataTable.Rows.Add(dataRow);
            }

            this.CouponDataList.DataSource = dataTable;
            this.CouponDataList.DataBind();
        }
        
        /// <summary>
        /// Runs the payment part of the form. Each hidden option removes its matching entries from
        /// salesPayments before the next check, so the order of these blocks matters.
        /// </summary>
        private void LoadPayments()
        {
            // All three conditions must hold. Because && stops early, the controller check is
            // skipped when either configuration flag is off.
            this.RewardsPointPanel.Visible = Configuration.RewardsPointActive
                && Configuration.PaymentMethodsRewardsPointActive
                && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.RewardsPoint, this.salesOrder, this.salesPayments, base.UserInfo, Request.UserHostAddress, base.PortalId);

            if (this.RewardsPointPanel.Visible)
            {
                // The balance is read for the user field, while the availability check above used
                // UserInfo.
                var rewardsPoint = this.rewardsPointController.GetRewardsPointByUser(this.user.UserID);

                // Validate rewards point.

                if (rewardsPoint == null || rewardsPoint.Status != 2 || rewardsPoint.Points <= 0 || rewardsPoint.Points < Configuration.RewardsPointRedeemMinPointQuantity)
                {
                    this.RewardsPointPanel.Visible = false;
                }
                else
                {
                    // Validate rewards point expiry date.

                    var expiry = this.rewardsPointController.CalculateRewardsPointExpiry(rewardsPoint);

                    // A null expiry means the points do not expire. Otherwise they are shown only
                    // when the expiry is later than now in UTC, so an expiry already passed hides
                    // the panel.
                    if (!(expiry == null || expiry > DateTime.UtcNow))
                    {
                        this.RewardsPointPanel.Visible = false;
                    }
                    else
                    {
                        // Populate redeem point details.

                        this.AvailableRewardsPointsLabel.Text = rewardsPoint.Points.ToString();

                        // The redeem box is bounded from the configured minimum up to the whole
                        // balance. For example, a minimum of 100 and 350 points allows redeeming
                        // 100 to 350.
                        this.RedeemRewardsPointDnnNumericTextBox.MinValue = Configuration.RewardsPointRedeemMinPointQuantity;
                        this.RedeemRewardsPointDnnNumericTextBox.MaxValue = rewardsPoint.Points;
                    }
                }
            }

            // This also runs when the panel was hidden by the configuration flags, not only by the
            // balance or expiry checks.
            if (this.RewardsPointPanel.Visible == false)
            {
                // Reward point payments are matched by the enum name as text, so a stored code in
                // any other form is not removed.
                this.salesPayments.RemoveAll(salesPayment => salesPayment.PaymentMethodCode == PaymentMethodType.RewardsPoint.ToString());
            }

            // Vouchers need one configuration flag plus availability, and that check already
            // receives the list without reward point payments when they were removed above.
            this.VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);

            if (this.VoucherPanel.Visible == false)
            {
                // Voucher payments are removed the same way, by the enum name as text.
                this.salesPayments.RemoveAll(salesPayment => salesPayment.PaymentMethodCode == PaymentMethodType.Voucher.ToString());
            }

            // Payment method.

            var paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());

            // Every payment method below follows this pattern. The radio item is found by the
            // enum's integer value as text, and a missing item is skipped. An inactive
            // configuration flag removes the item entirely. An active flag keeps the item but
            // enables it only when the controller says the method is available.
            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsNoneActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            // When this item ends up selected, its panel is shown and filled by
            // PopulatePaymentProfilePanel further down.
            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetCIM).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsAuthorizeNetCIMActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetCIM, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsAuthorizeNetSIMActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSIM, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }
            
            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsCashActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsCheckActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            // This item is governed by the credit card flag, and selecting it shows
            // CreditCardPanel.
            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Credit).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsCreditCardActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Credit, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MasterCardIGSHosted).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsMasterCardIGSHostedActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIGSHosted, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsMollieActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsMoneyOrderActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsPayFastActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsPayPalActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsPaystation3PartyActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Paystation3Party, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayUBusiness).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsPayUBusinessActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayUBusiness, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SagePayForm).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsSagePayFormActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SagePayForm, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsSuomenVerkkomaksutActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsTowahActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            // The order of these checks does not decide the default choice. The order of the items
            // in the radio list does, because the first enabled item is picked below.
            paymentMethodListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());

            if (paymentMethodListItem != null)
            {
                if (Configuration.PaymentMethodsWireTransferActive == false)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodListItem);
                }
                else
                {
                    paymentMethodListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, this.salesOrder, this.salesPayments, base.UserInfo, this.Request.UserHostAddress, base.PortalId);
                }
            }

            // All three method panels are hidden first, so at most the one that matches the
            // selected method is shown below.
            this.CreditCardPanel.Visible = false;
            this.MolliePanel.Visible = false;
            this.PaymentProfilePanel.Visible = false;

            // Removed items are gone from the list, while disabled ones remain, so this asks
            // whether at least one item is still enabled.
            if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(paymentMethod => paymentMethod.Enabled).Any())
            {
                // A selection that is still enabled is kept. No selection, or a disabled one,
                // moves to the first enabled item in list order. For example, with items A
                // disabled, B enabled and C enabled, a selection on A becomes B.
                if (this.PaymentMethodRadioButtonList.SelectedIndex == -1 || !this.PaymentMethodRadioButtonList.SelectedItem.Enabled)
                {
                    this.PaymentMethodRadioButtonList.SelectedValue = this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(paymentMethod => paymentMethod.Enabled).First().Value;
                }

                // The selected value is parsed as an int and turned into the enum. Enum.ToObject
                // does not reject a number with no named member, so that value simply matches none
                // of the branches below.
                var paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(this.PaymentMethodRadioButtonList.SelectedValue));

                // Only three methods have their own panel; any other selection leaves all three
                // hidden.
                if (paymentMethodType == PaymentMethodType.Credit)
                {
                    this.CreditCardPanel.Visible = true;
                }
                else if (paymentMethodType == PaymentMethodType.AuthorizeNetCIM)
                {
                    this.PaymentProfilePanel.Visible = true;

                    // The profile panel is filled only when it is about to be shown.
                    this.PopulatePaymentProfilePanel();
                }
                else if (paymentMethodType == PaymentMethodType.Mollie)
                {
                    this.MolliePanel.Visible = true;
                }

                // The expiry year list is rebuilt on every call, but only when some method is
                // enabled, whatever method is selected.
                this.ExpirationYearDropDownList.Items.Clear();

                // This gives ten years starting at the current UTC year: a current year Y yields Y
                // through Y+9, with the text and value both the year.
                for (int counter = 0; counter < 10; counter = counter + 1)
                {
                    int year = DateTime.UtcNow.Year + counter;

                    this.ExpirationYearDropDownList.Items.Add(
                        new ListItem(
                            year.ToString(),
                            year.ToString()));
                }
            }
            else
            {
                // With no enabled method, the error is shown only for the Order sales order
                // method; other order methods continue without a message.
                if (this.SalesOrderMethodsRadioButtonList.SelectedValue == ((int)Business.Fenrotor.SolmeTec.Global.SalesOrderMethodType.Order).ToString())
                {
                    this.MessagePlaceHolder.Controls.Add(
                        Skin.GetModuleMessageControl(
                            null,
                            Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_PaymentMethodsUndefined, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                            ModuleMessage.ModuleMessageType.RedError));

                    // Disabling the place order button stops the order from being placed without a
                    // payment method.
                    this.PlaceOrderLinkButton.Enabled = false;
                }
            }
        }
    }
}
