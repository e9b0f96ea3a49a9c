/*
 * Prepares the address and payment controls of a checkout page in a storefront module. InitIndex
 * fills the billing fields from the signed-in user's profile and builds country and subdivision
 * lists limited to what every product in the order allows. It then either copies a separate
 * shipping address from the order's wish list or binds the sales order methods instead.
 * BindPaymentMethodRadioButtonList hides rewards point and voucher panels and drops their entries
 * from salesPayments, removes or disables each payment option by configuration and availability,
 * selects an enabled option and shows the matching detail panel. BindCouponDataList binds the
 * order's coupon codes. All three read the salesOrder, salesPayments, listController,
 * rewardsPointController and user members without null checks, so those must be loaded before any
 * of them is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Web.UI.WebControls;
 
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Profile;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.WebUtility;

using Telerik.Web.UI;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Drawing;
using Fenrotor.Globalization;
using Fenrotor.Shipping;
using Fenrotor.Text;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
 
using LocalizedStrings = Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings;
using ListNames = Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
	public partial class Display : StorefrontPortalModuleBase
	{
        #region Rendering Methods

        /// <summary>
        /// Fills both drop-downs before setting any SelectedValue, because a DropDownList rejects a
        /// selected value that is not among its items. The billing country must be chosen before
        /// the subdivision list is built, since that list is loaded for whichever country ends up
        /// selected.
        /// </summary>
        private void InitIndex()
        {
            // Both saved-address drop-downs are filled from the same user's addresses, keyed by
            // UserId.
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);

            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;

            // Street and unit share one multi-line text box, joined by a newline. The unit is
            // appended only when it is non-empty, so "12 Main St" and "Apt 4" become "12 Main
            // St\nApt 4", while an empty unit leaves just the street.
            BillingStreetTextBox.Text = UserInfo.Profile.Street;
            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit))
            {
                BillingStreetTextBox.Text += "\n" + UserInfo.Profile.Unit;
            }

            BillingCityTextBox.Text = UserInfo.Profile.City;

            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Keeps an active country only when the number of order lines whose product applies to
            // it equals the total line count. For example, with three lines where one product
            // cannot go to a country, 2 is not 3 and that country is dropped. An order with no
            // lines gives 0 == 0, so every active country is kept.
            var countryList = Country.GetActiveCountries().Where(country => salesOrder.SalesOrderDetails.Where(salesOrderDetail => salesOrderDetail.Product.IsApplicableToCountry(country.IsoAlpha2Code)).Count() == salesOrder.SalesOrderDetails.Count()).ToList();

            // Names are translated before sorting, so the alphabetical order follows the text the
            // user actually sees.
            countryList.ForEach(country => country.Text = country.Text.Translate(Configuration.LocalizeTranslateType, Configuration.LocalizeTranslateCode, Configuration.LocalizeTranslateKey, Configuration.LocalizeTranslateRegion));

            countryList = countryList.OrderBy(country => country.Text).ToList();

            // Billing and shipping are filled from the same filtered list, so both offer identical
            // choices, each valued by its ISO alpha-2 code.
            BillingCountryDropDownList.Items.Clear();
            countryList.ForEach(country => BillingCountryDropDownList.Items.Add(new ListItem(country.Text, country.IsoAlpha2Code)));

            ShippingCountryDropDownList.Items.Clear();
            countryList.ForEach(country => ShippingCountryDropDownList.Items.Add(new ListItem(country.Text, country.IsoAlpha2Code)));
            
            // With no country in the profile, the portal default is selected only if it survived
            // the product filter. Otherwise nothing is selected explicitly, and a DropDownList
            // then reports its first item as selected, which is what the subdivision lookup below
            // reads.
            if (string.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
            {
                var defaultCountry = Global.GetDefaultCountry(PortalId);
                if (defaultCountry != null && countryList.Exists(country => country.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;

                    // Postal codes are required only for countries that have a postal code system.
                    // The shipping validator takes the same setting for now and may be changed
                    // again by the wish list branch.
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;

                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                // The profile's country code is resolved to a country record. If the lookup
                // returns null, the selection and validators are left unchanged.
                var country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());
                if (country != null)
                {
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;

                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // Subdivisions are loaded for the billing country selected above, including the
            // first-item fallback when no country was chosen explicitly.
            var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

            // The portal's region list entries are fetched under a parent key made of
            // ListNames.Country, a colon and the selected country code, so only regions of that
            // country are returned.
            var regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);

            // Each name is first translated and then replaced by the portal region entry whose
            // value equals the subdivision ISO code, if one exists. A portal entry therefore
            // always wins over the translation.
            subdivisionList.ForEach(subdivision =>
            {
                subdivision.Text = subdivision.Text.Translate(Configuration.LocalizeTranslateType, Configuration.LocalizeTranslateCode, Configuration.LocalizeTranslateKey, Configuration.LocalizeTranslateRegion);

                ListEntryInfo regionListEntryInfo = regionList.FirstOrDefault(item => item.Value == subdivision.IsoCode);
                if (regionListEntryInfo != null)
                {
                    subdivision.Text = regionListEntryInfo.Text;
                }
            });

            // Sorting happens after renaming so the order matches the final display text.
            subdivisionList = subdivisionList.OrderBy(subdivision => subdivision.Text).ToList();

            BillingSubdivisionDropDownList.Items.Clear();
            // When a subdivision is optional, an empty-valued "not applicable" item is placed
            // first, so the form can be submitted without one. When it is required, no empty
            // option is offered.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionList.ForEach(subdivision => BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Text, subdivision.IsoCode)));

            // The profile's region is selected only if a subdivision with that code is found.
            // Otherwise the list keeps its default selection.
            if (!string.IsNullOrEmpty(UserInfo.Profile.GetRegionCode()))
            {
                var subdivision = Subdivision.GetSubdivisionByIsoCode(UserInfo.Profile.GetRegionCode());
                if (subdivision != null)
                {
                    BillingSubdivisionDropDownList.SelectedValue = subdivision.IsoCode;
                }
            }

            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = UserInfo.Email;
            // An order tied to a wish list ships to the wish list's stored address rather than to
            // the billing address. Without one, the sales order methods are bound instead.
            if (salesOrder.WishListID != null)
            {
                var wishListController = new WishListController();
                var wishList = wishListController.GetWishList(salesOrder.WishListID.Value);

                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;

                ShippingStreetTextBox.Text = wishList.ShippingStreet;

                ShippingCityTextBox.Text = wishList.ShippingCity;

                // Repeats the billing subdivision steps for the wish list's shipping country.
                // regionList is reused and now holds that country's region entries.
                var shippingSubdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);

                regionList = listController.GetListEntryInfoItems(ListNames.Region, ListNames.Country + ":" + wishList.ShippingCountryCode);

                shippingSubdivisionList.ForEach(subdivision =>
                {
                    subdivision.Text = subdivision.Text.Translate(Configuration.LocalizeTranslateType, Configuration.LocalizeTranslateCode, Configuration.LocalizeTranslateKey, Configuration.LocalizeTranslateRegion);

                    ListEntryInfo regionListEntryInfo = regionList.FirstOrDefault(item => item.Value == subdivision.IsoCode);
                    if (regionListEntryInfo != null)
                    {
                        subdivision.Text = regionListEntryInfo.Text;
                    }
                });

                shippingSubdivisionList = shippingSubdivisionList.OrderBy(subdivision => subdivision.Text).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                shippingSubdivisionList.ForEach(subdivision => ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Text, subdivision.IsoCode)));

                // The saved subdivision is selected only when the wish list holds a code. A null
                // code leaves the list's default item.
                if (wishList.ShippingSubdivisionCode != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;
                }

                // The postal code requirement is switched only when the shipping country is found.
                // Otherwise the shipping validator keeps the value set from the billing country.
                var country = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);
                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                if (country != null)
                {
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }

                // The shipping country is selected after the country list was filled above, so the
                // wish list's code is matched against the filtered countries.
                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;

                // The same-as-billing box is cleared and the shipping panel shown, so the wish
                // list address is displayed and used instead of the billing one.
                SameAsBillingCheckBox.Checked = false;
                ShippingAddressPanel.Visible = true;
            }
            else
            {
                BindSalesOrderMethodsRadioButtonList();
            }
        }

        /// <summary>
        /// Wraps each coupon code in a row of a one-column DataTable, whose unnamed column gets a
        /// default name, and binds it to the data list. Rows follow the order of GetCouponCodeList,
        /// and an order with no coupons binds an empty table.
        /// </summary>
        private void BindCouponDataList()
        {
            var table = new DataTable();
            table.Columns.Add();
            foreach (string couponCode in salesOrder.GetCouponCodeList())
            {
                var dataRow = table.NewRow();
                dataRow[0] = couponCode;
                table.Rows.Add(dataRow);
            }

            CouponDataList.DataSource = table;
            CouponDataList.DataBind();
        }

        /// <summary>
        /// Rewards points and vouchers are shown as separate panels, while the other methods are
        /// radio items found by the integer value of their PaymentMethodType. Each item is removed
        /// when its method is off in configuration, or else enabled by the availability check,
        /// which receives the order, the current payments, the user, the client IP and the portal.
        /// </summary>
        private void BindPaymentMethodRadioButtonList()
        {
            // The rewards panel needs the rewards program on, rewards points enabled as a payment
            // method, and the method available for this order. Any failed check below hides it
            // again.
            RewardsPointPanel.Visible = Configuration.RewardsPointActive && Configuration.PaymentMethodsRewardsPointActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.RewardsPoint, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            if (RewardsPointPanel.Visible)
            {
                var rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);
                // The balance must be approved, positive and at least the redemption minimum. For
                // example, with a minimum of 100, a balance of 80 hides the panel.
                if (rewardsPoint != null && rewardsPoint.Status == (int)RewardsPointStatus.Approved && rewardsPoint.Points > 0 && rewardsPoint.Points >= Configuration.RewardsPointRedeemMinPointQuantity)
                {
                    var rewardsPointExpiryDateTime = rewardsPointController.CalculateRewardsPointExpiry(rewardsPoint);
                    // A null expiry means the points never expire. The panel stays only if the
                    // expiry is absent or still later than the current UTC time.
                    if (!(rewardsPointExpiryDateTime.HasValue && rewardsPointExpiryDateTime <= DateTime.UtcNow))
                    {
                        AvailableRewardsPointsLabel.Text = rewardsPoint.Points.ToString();
                        // The redeem box is bounded from the minimum to the whole balance. For
                        // example, a minimum of 100 and a balance of 250 allow 100 to 250.
                        RedeemRewardsPointDnnNumericTextBox.MinValue = (double)Configuration.RewardsPointRedeemMinPointQuantity;
                        RedeemRewardsPointDnnNumericTextBox.MaxValue = (double)rewardsPoint.Points;
                    }
                    else
                    {
                        RewardsPointPanel.Visible = false;
                    }
                }
                else
                {
                    RewardsPointPanel.Visible = false;
                }
            }
            // Whenever the panel is hidden, rewards point payments already on the order are
            // dropped. This runs before the later availability checks, so those checks see the
            // pruned salesPayments.
            if (!RewardsPointPanel.Visible)
            {
                salesPayments.RemoveAll(salesPayment => salesPayment.PaymentMethodTypeID == (int)PaymentMethodType.RewardsPoint);
            }

            // Vouchers follow the same rule: if the voucher panel is hidden, any voucher payments
            // are removed from salesPayments before the radio items are checked.
            VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            if (!VoucherPanel.Visible)
            {
                salesPayments.RemoveAll(salesPayment => salesPayment.PaymentMethodTypeID == (int)PaymentMethodType.Voucher);
            }

            // Each radio item is looked up by the integer value of its payment type. A missing
            // item is skipped, a configured-off item is removed, and otherwise availability
            // decides whether it can be picked.
            var listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsNoneActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            // The payment profile item is controlled by the Authorize.Net CIM configuration flag.
            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PaymentProfile).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetCIMActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PaymentProfile, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSim).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSim, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCashActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCheckActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCreditCardActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MasterCardIgsHosted).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIgsHosted, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMollieActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMoneyOrderActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPayFastActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPayPalActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPaystation3PartyActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Paystation3Party, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SagePayForm).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsSagePayFormActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SagePayForm, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsTowahActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            // The checks run in this fixed sequence, but the items keep their existing positions
            // in the list, and those positions decide which enabled item is picked first below.
            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());
            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsWireTransferActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                }
            }

            // All detail panels are hidden first, so at most one is shown for the chosen method.
            CreditCardPanel.Visible = false;
            MolliePanel.Visible = false;
            PaymentProfilePanel.Visible = false;
            // The payment area is prepared only if at least one option is still enabled after the
            // removals and availability checks.
            if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(item => item.Enabled).Any())
            {
                // The user's current choice is kept while it is still enabled. Otherwise the first
                // enabled item is chosen: for example, if Cash was selected but is now disabled
                // and Check is the first enabled item, Check becomes selected.
                if (PaymentMethodRadioButtonList.SelectedIndex == -1 || !PaymentMethodRadioButtonList.SelectedItem.Enabled)
                {
                    PaymentMethodRadioButtonList.SelectedValue = PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(item => item.Enabled).First().Value;
                }
                // Item values must be the integer strings of PaymentMethodType, or this parse
                // fails.
                var paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), Int32.Parse(PaymentMethodRadioButtonList.SelectedValue));
                if (paymentMethod == PaymentMethodType.CreditCard)
                {
                    CreditCardPanel.Visible = true;
                }
                else if (paymentMethod == PaymentMethodType.PaymentProfile)
                {
                    PaymentProfilePanel.Visible = true;

                    // Payment profiles are bound only when that method is the one selected.
                    BindPaymentProfileList();
                }
                else if (paymentMethod == PaymentMethodType.Mollie)
                {
                    MolliePanel.Visible = true;
                }

                // The expiry year list is rebuilt on each call with ten entries, from the current
                // UTC year onward; a current year N gives N through N+9.
                ExpirationYearDropDownList.Items.Clear();
                for (int i = 0; i < 10; i++)
                {
                    int year = DateTime.UtcNow.Year + i;
                    ExpirationYearDropDownList.Items.Add(new ListItem(year.ToString(), year.ToString()));
                }
            }
            else if (SalesOrderMethodsRadioButtonList.SelectedValue == "OnlinePayment")
            {
                // When no payment option is enabled and online payment is the chosen order method,
                // a warning is shown and ordering is blocked. For any other order method, nothing
                // is shown and the button stays as it was.
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                PlaceOrderLinkButton.Enabled = false;
            }
        }

        #endregion
	}
}
