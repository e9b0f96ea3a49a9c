/*
 * Handles part of the checkout display: it applies a voucher code as a payment, fills the billing
 * and shipping address fields from the user's profile or a linked wish list, and lists the coupon
 * codes on the order. The voucher handler validates the code, encrypts it to look up the voucher,
 * and appends a capped SalesPayment to the shared salesPayments list. That list is then saved to
 * session and the payment and checkout sections are redrawn. BindControls fills the country and
 * subdivision drop-downs before choosing their selected values, since a selection needs its items
 * to be present. BindCoupon rebuilds a one-column table from the order set's coupon list each time
 * it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using DnnPersonalization = DotNetNuke.Services.Personalization.Personalization;
using Localization = DotNetNuke.Services.Localization.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Linq;
using Fenrotor.Dnn;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Net;
using Fenrotor.Security.Cryptography;
using DotNetNuke.Common.Lists;
using DotNetNuke.UI.Skins;
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Adds the entered voucher as a payment on the current order, or shows validation errors
        /// in the message placeholder instead.
        /// </summary>
        protected void AddVoucherLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens, and no message is shown, when page validation fails or the text
                // box is empty.
                if (Page.IsValid && (VoucherCodeTextBox.Text != ""))
                {
                    // The code is checked after any occurrence of the decrypted key is removed and
                    // the text is upper-cased. Each returned result becomes one line of a single
                    // red error message, and no payment is added.
                    List<ValidationResult> validationResults = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace(Configuration.DecryptedSecurityEncryptionKey, "").ToUpper(), salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);

                    if (validationResults.Count > 0)
                    {
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, string.Join(Environment.NewLine, (from x in validationResults select x.GetMessage()).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        // The same normalization as in the validation call is repeated so that the
                        // voucher looked up here is the one that was validated.
                        string voucherCode = VoucherCodeTextBox.Text.Replace(Configuration.DecryptedSecurityEncryptionKey, "").ToUpper();
                        // The encrypted code is both the lookup key and the value stored on the
                        // payment, so duplicate vouchers are detected by comparing encrypted
                        // codes.
                        string encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);
                        var voucherController = new VoucherController();
                        var voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);
                        // The promotion is calculated before any amounts are read, so
                        // PromotionAmount below reflects this user, portal and address.
                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                        // A voucher that is already among the payments is ignored without a
                        // message.
                        if (!salesPayments.Exists(salesPayment => salesPayment.VoucherCode == encryptedVoucherCode))
                        {
                            decimal newSalesOrderAmount = 0;

                            // Remaining balance is the subtotal (TotalOrderItems limit) or the
                            // full total, minus every existing payment. Example: total 120,
                            // subtotal 100 and 30 already paid gives 70 for TotalOrderItems and 90
                            // otherwise.
                            if (voucher.VoucherDefinition.PaymentLimitType == (byte)VoucherPaymentLimitType.TotalOrderItems)
                            {
                                newSalesOrderAmount = salesOrderSet.SubTotalAmount - salesPayments.Sum(salesPayment => salesPayment.Amount);
                            }
                            else
                            {
                                newSalesOrderAmount = salesOrderSet.TotalAmount - salesPayments.Sum(salesPayment => salesPayment.Amount);
                            }

                            // When the remaining balance is zero or negative, no payment is added
                            // and the text box keeps its value.
                            if (newSalesOrderAmount > 0)
                            {
                                var salesPayment = new SalesPayment();
                                salesPayment.SalesPaymentGUID = System.Guid.NewGuid();
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = (byte)SalesPaymentOrigin.Recorded;

                                // The payment never exceeds the remaining balance. Example: a
                                // promotion of 50 against 70 remaining pays 50, while a voucher of
                                // 100 against 70 remaining pays 70.
                                if (voucher.PromotionAmount != null)
                                {
                                    salesPayment.Amount = voucher.PromotionAmount.Value > newSalesOrderAmount ? newSalesOrderAmount : voucher.PromotionAmount.Value;
                                }
                                else
                                {
                                    salesPayment.Amount = voucher.Amount > newSalesOrderAmount ? newSalesOrderAmount : voucher.Amount;
                                }

                                // The payer details are copied from the order's billing fields,
                                // not from the voucher.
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
                                salesPayment.PaymentMethod = (byte)PaymentMethod.Voucher;
                                // A voucher payment has no gateway.
                                salesPayment.PaymentGateway = null;                                
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayment.VoucherCode = encryptedVoucherCode;
                                // Keeps only the last four characters of the plain code as a hint,
                                // for example "ABCD1234" becomes "1234". Codes of four characters
                                // or fewer are kept whole.
                                salesPayment.VoucherHint = (voucherCode.Length > 4) ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;

                                salesPayments.Add(salesPayment);

                                // The text box is cleared only after a payment has actually been
                                // added.
                                VoucherCodeTextBox.Text = "";

                                // The updated list is written to session after the gateways are
                                // refreshed. The following calls redraw the summary, the bound
                                // payment list, the checkout options and the save-card option.
                                RefreshPaymentGateways();
                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                                RefreshPaymentSummary();
                                BindSalesPayments();
                                RefreshCheckoutOptions();
                                RefreshPaymentSummary();
                                RefreshSaveCardOption();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception is shown to the user as a red message and is also passed to DNN's
                // module exception processing.
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc, false);
            }
        }

        /// <summary>
        /// Prefills the address section from the current user's profile, falling back to portal
        /// defaults, and takes shipping from the wish list when the order has one.
        /// </summary>
        private void BindControls()
        {
            // Both saved-address pickers are filled for the same signed-in user.
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);

            BillingFirstNameTextBox.Text = UserInfo.FirstName;
            BillingLastNameTextBox.Text = UserInfo.LastName;
            BillingStreetTextBox.Text = UserInfo.Profile.Street;
            // A unit is appended after a comma, for example "12 Main St" and "4B" become "12 Main
            // St, 4B".
            if (!string.IsNullOrEmpty(UserInfo.Profile.Unit))
                BillingStreetTextBox.Text += (", " + UserInfo.Profile.Unit);
            BillingCityTextBox.Text = UserInfo.Profile.City;
            BillingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Only active countries that are shipping countries and have subdivisions are offered.
            // The same list feeds both the billing and shipping drop-downs.
            var billingCountries = Country.GetActiveCountries().Where(c => c.IsShippingCountry && c.HasSubdivisions).ToList();

            billingCountries.ForEach(x =>
            {
                // Names are localized for the current thread culture before sorting, so the order
                // follows the displayed names.
                x.CountryName = Localization.GetString(x.CountryCode, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile, Thread.CurrentThread.CurrentCulture.Name);
            });

            billingCountries = billingCountries.OrderBy(c => c.CountryName).ToList();

            BillingCountryDropDownList.Items.Clear();

            billingCountries.ForEach(x =>
            {
                BillingCountryDropDownList.Items.Add(new ListItem(x.CountryName, x.IsoAlpha2Code));
            });

            ShippingCountryDropDownList.Items.Clear();
            
            billingCountries.ForEach(x =>
            {
                ShippingCountryDropDownList.Items.Add(new ListItem(x.CountryName, x.IsoAlpha2Code));
            });

            // With no country in the profile, the portal default is selected only when it is in
            // the filtered list. Otherwise the drop-down keeps its first item.
            if (string.IsNullOrEmpty(UserProfileExtension.GetCountryCode(UserInfo.Profile)))
            {
                Country defaultCountry = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(PortalId);
                if ((defaultCountry != null) && (billingCountries.Exists(c => (c.CountryCode == defaultCountry.CountryCode))))
                {
                    BillingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    // Postal code validation follows whether the chosen country uses postal codes,
                    // and the billing country sets both validators here.
                    BillingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                   
                }
            }
            else
            {
                Country country = Country.GetCountryByIsoAlpha2Code(UserProfileExtension.GetCountryCode(UserInfo.Profile));
                if (country != null)
                {
                    BillingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;

                    BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // Subdivisions come from whatever billing country ended up selected. Their display
            // names are taken from the DNN Region list keyed by "Country." plus the ISO code.
            var billingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
            billingSubdivisions.ForEach(x =>
            {
                // Single throws when the region list has no entry, or more than one entry, for a
                // subdivision's ISO code.
                x.SubdivisionName = regionList.Where(r => r.Value == x.IsoCode).Single().Text;
            });
            billingSubdivisions = billingSubdivisions.OrderBy(s => s.SubdivisionName).ToList();

            BillingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is not required, a "not applicable" item with an empty value is
            // listed first.
            if (!Configuration.GeneralProfileSubdivisionRequired)
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));

            billingSubdivisions.ForEach(x =>
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(x.SubdivisionName, x.IsoCode));
            });

            // The profile's region is preselected only when a subdivision with that ISO code is
            // found.
            if (!string.IsNullOrEmpty(UserProfileExtension.GetRegionCode(UserInfo.Profile)))
            {
                Subdivision Subdivision = Subdivision.GetSubdivisionByIsoCode(UserProfileExtension.GetRegionCode(UserInfo.Profile));
                if (Subdivision != null)
                    BillingSubdivisionDropDownList.SelectedValue = Subdivision.IsoCode;
            }

            BillingPhoneTextBox.Text = UserInfo.Profile.Telephone;
            BillingEmailTextBox.Text = UserInfo.Email;

            // When the order set references a wish list, its shipping address is used and the
            // shipping panel is shown with same-as-billing unchecked. Otherwise shipping copies
            // billing.
            if (salesOrderSet.WishListID != null)
            {
                var wishList = new WishListController().GetWishList(salesOrderSet.WishListID.Value);

                ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                ShippingStreetTextBox.Text = wishList.ShippingStreet;
                ShippingCityTextBox.Text = wishList.ShippingCity;

                // Shipping subdivisions are built from the wish list's country with the same
                // localization, sorting and not-applicable rules as billing.
                var shippingSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region, Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + "." + wishList.ShippingCountryCode);
                shippingSubdivisions.ForEach(x =>
                {
                    x.SubdivisionName = regionList.Where(r => r.Value == x.IsoCode).Single().Text;
                });
                shippingSubdivisions = shippingSubdivisions.OrderBy(s => s.SubdivisionName).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();

                if (!Configuration.GeneralProfileSubdivisionRequired)
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));


                shippingSubdivisions.ForEach(x =>
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.SubdivisionName, x.IsoCode));
                });


                // The wish list's subdivision is selected only when one is stored.
                if (wishList.ShippingSubdivisionCode != null)
                    ShippingSubdivisionDropDownList.SelectedValue = wishList.ShippingSubdivisionCode;

                var selectedBillingCountry = Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode);

                ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;

                

                // The shipping postal validator is reset from the wish list country, replacing the
                // value set from the billing country above.
                ShippingPostalCodeRequiredFieldValidator.Enabled = selectedBillingCountry.HasPostalCodeSystem;

                ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;


                

                ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                ShippingEmailTextBox.Text = wishList.ShippingEmail;

                SameAsBillingCheckBox.Checked = false;
                ShippingAddressPanel.Visible = true;
            }
            else
            {
                SetShippingSameAsBilling();
            }
        }

        /// <summary>
        /// Rebinds the coupon list so it shows every coupon code currently on the order set.
        /// </summary>
        private void BindCoupon()
        {
            // Each coupon code becomes one row in a single "Discount" column, and that column name
            // is what the data list binds to.
            var dataTable = new System.Data.DataTable();
            dataTable.Columns.Add("Discount");

            foreach (string coupon in salesOrderSet.GetCouponCodeList())
            {
                var newRow = dataTable.NewRow();
                newRow["Discount"] = coupon;
                dataTable.Rows.Add(newRow);
            }

            CouponDataList.DataSource = dataTable;
            CouponDataList.DataBind();
        }
    }
}
