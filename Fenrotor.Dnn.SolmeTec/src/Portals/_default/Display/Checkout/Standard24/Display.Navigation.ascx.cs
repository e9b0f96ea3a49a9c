/*
 * Handles the postback events of a checkout step in a DotNetNuke storefront module: placing an
 * order or requesting a quote, going back to the cart or billing step, filling billing or shipping
 * fields from saved addresses, and applying coupons, vouchers and rewards points. The handlers
 * share the page's order state held in salesOrderSet, salesPayments and user, and they report
 * problems by adding red module messages to MessagePlaceHolder. Custom validators run during
 * Page.IsValid, so the add-coupon and add-points handlers check Page.IsValid before they act.
 * After each change the handlers rebind the summary, tax and shipping repeaters and push the new
 * state to the order record, the session or the cart cookie.
 */
using System.Collections.Generic;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Web.UI.WebControls;
using Globals = DotNetNuke.Common.Globals;
using ListItem = System.Web.UI.WebControls.ListItem;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Requesting a quote runs the same steps as placing an order, so both buttons share the
        /// validation, checkout and navigation logic.
        /// </summary>
        protected void RequestQuoteLinkButton_Click(object sender, EventArgs e)
        {
            PlaceOrderLinkButton_Click(sender, e);
        }

        protected void PlaceOrderLinkButton_Click(object sender, EventArgs e)
        {
            // Page.IsValid reflects every validator on the page, including the custom coupon,
            // voucher and rewards-point validators below. If any of them fails, nothing happens.
            if (Page.IsValid)
            {
                Util.ResetScrollPosition(Page);

                // The order is validated and saved only when CheckoutPageViewMode is 1. In any
                // other mode the handler skips straight to NavigateToNextStep.
                if (Configuration.CheckoutPageViewMode == 1)
                {
                    try
                    {
                        // The VAT number is checked only when all of these hold: the setting is
                        // on, a number was entered, and the billing country is in the European
                        // Union. A failed check shows an error and stops before any address
                        // copying or checkout work.
                        if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) &&
                                Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) &&
                                !(new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text)))
                        {
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                                    Localization.GetString(Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Global.FilePaths.LocalSharedResourceFile),
                                    ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }

                        // Shipping-method checks apply only while the shipping section is shown.
                        // Every radio button list nested anywhere in the repeater is collected,
                        // and if any one has no items, the order is stopped.
                        if (ShippingSectionPanel.Visible)
                        {
                            List<RadioButtonList> shippingMethodRadioButtonLists = new List<RadioButtonList>();
                            Util.FindControlsRecursiveByMatchingType(shippingMethodRadioButtonLists, this.ShippingMethodRepeater);

                            foreach (var shippingMethodRadioButtonList in shippingMethodRadioButtonLists)
                            {
                                if (shippingMethodRadioButtonList.Items.Count == 0)
                                {
                                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                                            Localization.GetString(Global.LocalizedStrings.Message_ShippingMethodsUndefined, Global.FilePaths.LocalSharedResourceFile),
                                            ModuleMessage.ModuleMessageType.RedError));
                                    return;
                                }
                            }
                        }

                        // Billing is copied to shipping before CheckoutAction, so the checkout
                        // sees the final shipping fields rather than whatever was last typed into
                        // them.
                        if (SameAsBillingCheckBox.Checked)
                        {
                            CopyBillingToShipping();
                        }

                        // CheckoutAction returning false ends the handler. In that case
                        // PostCheckoutAction and navigation are both skipped.
                        if (!CheckoutAction())
                        {
                            return;
                        }

                        PostCheckoutAction();
                    }
                    catch (Exception ex)
                    {
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                        return;
                    }
                }

                // This point is reached after a successful checkout, or at once when the view mode
                // is not 1.
                NavigateToNextStep(false);
            }
        }

        protected void ViewCartLinkButton_Click(object sender, EventArgs e)
        {
            RedirectToCart();
        }

        protected void EditCartLinkButton_Click(object sender, EventArgs e)
        {
            RedirectToCart();
        }

        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            RedirectToCart();
        }

        /// <summary>
        /// Redirects only when the cart tab differs from the current tab, so a click on the cart
        /// page itself does nothing. The false argument lets the rest of the page lifecycle finish
        /// instead of ending the response.
        /// </summary>
        private void RedirectToCart()
        {
            int tabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.Cart, true);

            if (this.PortalSettings.ActiveTab.TabID != tabID)
            {
                Response.Redirect(Globals.NavigateURL(tabID), false);
            }
        }

        protected void ViewBillingLinkButton_Click(object sender, EventArgs e)
        {
            SetSessionsAndRedirect();
            // The scroll position is reset only on this path, not on the navigation-bar button
            // below.
            Util.ResetScrollPosition(Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            SetSessionsAndRedirect();
        }

        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty selected value means no saved address was picked, and the fields are left
            // as they are. Any other value is parsed as the address ID.
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddressController uac = new UserAddressController();
                UserAddress ua = uac.GetUserAddress(Int32.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                this.BillingFirstNameTextBox.Text = ua.FirstName;
                this.BillingLastNameTextBox.Text = ua.LastName;
                this.BillingCompanyTextBox.Text = ua.Company;
                this.BillingStreetTextBox.Text = ua.Street;
                this.BillingCityTextBox.Text = ua.City;
                // The saved country is selected only if the list offers it. Otherwise the
                // subdivisions below are loaded for whichever country was already selected.
                if (BillingCountryDropDownList.Items.FindByValue(ua.CountryCode) != null)
                {
                    BillingCountryDropDownList.SelectedValue = ua.CountryCode;
                }
                // Subdivision names are replaced with localized names from the region list for
                // that country, then sorted by those localized names. Sorting after localization
                // keeps the order alphabetical in the display language.
                List<Subdivision> ss = Subdivision.GetSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
                ss.ForEach(s => s.Name = GetResourcedSubdivisionName(s.Code, s.Name, regionList));
                List<Subdivision> subdivisions = ss.OrderBy(s => s.Name).ToList();
                this.BillingSubdivisionDropDownList.Items.Clear();
                // When a subdivision is not required, a "not applicable" entry with an empty value
                // goes first, so the user can leave the subdivision blank.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable,
                            Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisions.ForEach(s => this.BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code
                    )));
                // The saved subdivision is selected only if it exists in the rebuilt list.
                // Otherwise the first entry stays selected.
                if (!string.IsNullOrEmpty(ua.SubdivisionCode) && BillingSubdivisionDropDownList.Items.FindByValue(ua.SubdivisionCode) != null)
                {
                    this.BillingSubdivisionDropDownList.SelectedValue = ua.SubdivisionCode;
                }
                this.BillingPostalCodeTextBox.Text = ua.PostalCode;
                // Whether a postal code is required follows the saved address's own country code,
                // not the dropdown's selection.
                this.BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(ua.CountryCode).HasPostalCodeSystem;
                this.BillingPhoneTextBox.Text = ua.Phone;
                this.BillingEmailTextBox.Text = ua.Email;

                // When shipping mirrors billing, the new billing data is copied over first and the
                // shipping methods are rebound afterwards, so they are built from the copied
                // address.
                if (this.SameAsBillingCheckBox.Checked)
                {
                    CopyBillingToShipping();
                    ShippingMethodRepeaterDataBind();
                }
            }
        }

        /// <summary>
        /// Mirrors the billing handler for the shipping fields. It always rebinds the shipping
        /// methods, because the shipping address itself changed.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddressController uac = new UserAddressController();
                UserAddress ua = uac.GetUserAddress(Int32.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

                this.ShippingFirstNameTextBox.Text = ua.FirstName;
                this.ShippingLastNameTextBox.Text = ua.LastName;
                this.ShippingCompanyTextBox.Text = ua.Company;
                this.ShippingStreetTextBox.Text = ua.Street;
                this.ShippingCityTextBox.Text = ua.City;
                if (ShippingCountryDropDownList.Items.FindByValue(ua.CountryCode) != null)
                {
                    ShippingCountryDropDownList.SelectedValue = ua.CountryCode;
                }
                List<Subdivision> ss = Subdivision.GetSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + ShippingCountryDropDownList.SelectedValue);
                ss.ForEach(s => s.Name = GetResourcedSubdivisionName(s.Code, s.Name, regionList));
                List<Subdivision> subdivisions = ss.OrderBy(s => s.Name).ToList();
                this.ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable,
                            Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisions.ForEach(s => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.Code)));
                if (!string.IsNullOrEmpty(ua.SubdivisionCode) && ShippingSubdivisionDropDownList.Items.FindByValue(ua.SubdivisionCode) != null)
                {
                    this.ShippingSubdivisionDropDownList.SelectedValue = ua.SubdivisionCode;
                }
                this.ShippingPostalCodeTextBox.Text = ua.PostalCode;
                this.ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(ua.CountryCode).HasPostalCodeSystem;
                this.ShippingPhoneTextBox.Text = ua.Phone;
                this.ShippingEmailTextBox.Text = ua.Email;

                ShippingMethodRepeaterDataBind();
            }
        }

        /// <summary>
        /// Changing the billing subdivision matters to shipping only when shipping mirrors billing.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                ShippingMethodRepeaterDataBind();
            }
        }

        protected void CouponCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // The code is lowercased before validation. Every returned message is joined with
            // commas into the validator's text.
            if (this.CouponCodeTextBox.Text != "")
            {
                var validationResult = new CouponController().Validate(this.CouponCodeTextBox.Text.ToLower(),
                        this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId);

                if (validationResult.Count > 0)
                {
                    this.CouponCodeCustomValidator.ErrorMessage = string.Join(", ", validationResult.Select(vr => vr.Message).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                // An empty box counts as invalid with a blank message. This means Page.IsValid is
                // false whenever this validator runs and no coupon was entered.
                this.CouponCodeCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }

        protected void AddCouponLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Page.IsValid already ran the coupon validator. The same validation is repeated
                // here so its messages can be shown in the page's message area, joined with line
                // breaks.
                if (Page.IsValid && this.CouponCodeTextBox.Text != "")
                {
                    var validationResult = new CouponController().Validate(this.CouponCodeTextBox.Text.ToLower(),
                            this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId);

                    if (validationResult.Count > 0)
                    {
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                                string.Join("<br />", validationResult.Select(vr => vr.Message).ToArray()),
                                ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        // AddCouponCode receives the text as typed, not the lowercased form used
                        // for validation.
                        this.salesOrderSet.AddCouponCode(this.CouponCodeTextBox.Text);
                        this.CouponCodeTextBox.Text = "";

                        // The coupon can change discounts, taxes, totals and shipping, so all of
                        // these are rebound before the order record and cart cookie are updated.
                        this.RemoveCouponRepeaterDataBind();
                        this.TaxSummaryRepeaterDataBind();
                        this.TotalLiteralDataBind();
                        this.ShippingMethodRepeaterDataBind();

                        salesOrderController.Update(this.salesOrderSet.SalesOrder);
                        CartController.Instance.UpdateCartCookie(this.PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        protected void RedeemRewardsPointCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // The check only runs when a points value was entered. An empty box counts as invalid
            // with a blank message, in the same way as the coupon validator.
            if (this.RedeemRewardsPointDnnNumericTextBox.Value.HasValue)
            {
                var validationResult = new RewardsPointController().Validate(this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId);

                if (validationResult.Count > 0)
                {
                    this.RedeemRewardsPointCustomValidator.ErrorMessage = string.Join(", ", validationResult.Select(vr => vr.Message).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                this.RedeemRewardsPointCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }

        protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid)
                {
                    if (this.RedeemRewardsPointDnnNumericTextBox.Value.HasValue)
                    {
                        // SetSessions runs before the rewards-point validation below.
                        SetSessions();

                        var validationResult = this.rewardsPointController.Validate(this.salesOrderSet, this.user,
                                this.Request.UserHostAddress, this.PortalId);

                        if (validationResult.Count > 0)
                        {
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                                    string.Join("<br />", validationResult.Select(vr => vr.Message).ToArray()),
                                    ModuleMessage.ModuleMessageType.RedError));
                        }
                        else
                        {
                            RewardsPoint rewardsPoint = this.rewardsPointController.GetRewardsPointByUser(this.user.UserID);
                            // Any earlier payment with method 16, the method this handler gives to
                            // the payments it creates, is removed. A new redemption therefore
                            // replaces the old one instead of adding to it.
                            SalesPayment sp1 = this.salesPayments.Where(p => p.PaymentMethod == 16).FirstOrDefault();

                            if (sp1 != null)
                            {
                                this.salesPayments.Remove(sp1);
                            }

                            // The entered value is cast to int before it is converted to money.
                            // For example, 12.7 points becomes 12.
                            decimal addSalesPaymentRewardsPointAmount = this.rewardsPointController.GetEquivalentAmount(
                                    (int)this.RedeemRewardsPointDnnNumericTextBox.Value.Value, this.PortalId);
                            // The available amount is the order total minus all remaining
                            // payments. It is computed after the old points payment is removed.
                            // For example, a total of 100 with 30 already paid leaves 70.
                            decimal availableAmount = this.salesOrderSet.TotalAmount - this.salesPayments.Sum(p => p.Amount);

                            if (availableAmount > 0)
                            {
                                // Points are redeemed only when they are positive and no more than
                                // the user's balance. Otherwise the handler ends without adding a
                                // payment.
                                if (this.RedeemRewardsPointDnnNumericTextBox.Value.Value > 0 &&
                                        this.RedeemRewardsPointDnnNumericTextBox.Value.Value <= rewardsPoint.Points)
                                {
                                    SalesPayment sp2 = new SalesPayment();

                                    sp2.SalesPaymentGUID = Guid.NewGuid();
                                    sp2.PaymentDate = DateTime.UtcNow;
                                    sp2.CreateDate = DateTime.UtcNow;
                                    sp2.UpdateDate = DateTime.UtcNow;
                                    sp2.Origin = 1;
                                    // The payment is capped at what is still owed. For example,
                                    // points worth 90 against 70 available add a payment of 70.
                                    sp2.Amount = addSalesPaymentRewardsPointAmount > availableAmount ? availableAmount : addSalesPaymentRewardsPointAmount;

                                    // The payment takes its address details from the order's
                                    // billing address.
                                    sp2.FirstName = this.salesOrderSet.BillingFirstName;
                                    sp2.LastName = this.salesOrderSet.BillingLastName;
                                    sp2.Company = this.salesOrderSet.BillingCompany;
                                    sp2.Street = this.salesOrderSet.BillingStreet;
                                    sp2.City = this.salesOrderSet.BillingCity;
                                    sp2.SubdivisionCode = this.salesOrderSet.BillingSubdivisionCode;
                                    sp2.PostalCode = this.salesOrderSet.BillingPostalCode;
                                    sp2.CountryCode = this.salesOrderSet.BillingCountryCode;
                                    sp2.Phone = this.salesOrderSet.BillingPhone;
                                    sp2.Email = this.salesOrderSet.BillingEmail;

                                    sp2.PaymentMethod = 16;
                                    sp2.PaymentGateway = null;

                                    sp2.UserHostAddress = this.Request.UserHostAddress;

                                    this.salesPayments.Add(sp2);

                                    // The box is cleared so the same points are not entered again.
                                    // The updated payment list is then stored in the session
                                    // before the summaries are rebound.
                                    this.RedeemRewardsPointDnnNumericTextBox.Value = null;

                                    this.RemoveRewardsPointRepeaterDataBind();

                                    CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);

                                    this.TaxSummaryRepeaterDataBind();
                                    this.PaymentSummaryDataBind();
                                    this.RequestQuoteTotalLiteralDataBind();
                                    this.TaxSummaryRepeaterDataBind();

                                    this.RedeemRewardsPointPanelDataBind();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        protected void VoucherCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (this.VoucherCodeTextBox.Text != "")
            {
                // Hyphens are stripped and the code is uppercased before validation, so
                // "ab12-cd34" is checked as "AB12CD34".
                var validationResult = new VoucherController().Validate(this.VoucherCodeTextBox.Text.Replace("-", "").ToUpper(),
                        this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId);

                if (validationResult.Count > 0)
                {
                    this.VoucherCodeCustomValidator.ErrorMessage = string.Join(", ", validationResult.Select(vr => vr.Message).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                // As with coupons, an empty voucher box is invalid with a blank message.
                this.VoucherCodeCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }
    }
}
