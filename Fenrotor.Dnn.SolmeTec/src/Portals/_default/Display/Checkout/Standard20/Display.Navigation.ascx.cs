/*
 * Handles the postbacks of a checkout page: placing the order, routing to the cart or billing
 * step, filling address fields from saved addresses, and applying coupons, rewards points and
 * vouchers. Placing an order runs only on a valid page; in single-page mode it checks the EU VAT
 * number and the shipping methods, copies billing to shipping if asked, gets the charges and
 * places the order, then routes to the multi-step place-order view. Address handlers fill the
 * billing or shipping fields, rebuild the subdivision list and refresh the shipping methods.
 * Coupon and rewards handlers validate again, then change the shared salesOrder or salesPayments
 * and redraw the affected sections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Common;
using Telerik.Web.UI;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Users;
using Fenrotor;
using ListController = DotNetNuke.Common.Lists.ListController;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Does nothing unless every validator that ran on this postback passed.
        /// </summary>
        protected void PlaceOrderLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                Util.ResetScrollPosition(Page);
                // In single-page mode the order is placed here. In any other mode, and after this
                // branch finishes without returning, control goes on to
                // RouteToMultiPlaceOrder(false).
                if (Configuration.CheckoutPageViewMode == (int)PageViewMode.SinglePage)
                {
                    try
                    {
                        // The VAT check runs only when the setting is on, a number was typed and
                        // the billing country is in the EU. The && chain short-circuits, so
                        // ValidateEuropeVATNumber is called only when the other three conditions
                        // hold. A failed check shows an error and stops before any charges are
                        // computed.
                        if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && Fenrotor.Globalization.Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) && !(new TaxClassController()).ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }
                        else if (ShippingSectionPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                        {
                            // With the shipping section shown but no shipping methods listed, no
                            // method can be chosen, so the order is refused here.
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ShippingMethodsUndefined, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }
                        else
                        {
                            // The copy happens before GetChargesResult, so that call sees shipping
                            // data that matches billing.
                            if (SameAsBillingCheckBox.Checked)
                            {
                                SetShippingInformationOnBillingController();
                            }

                            // A false result stops here, so PlaceOrder and the routing below do
                            // not run.
                            if (!GetChargesResult())
                            {
                                return;
                            }

                            PlaceOrder();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the single-page path is shown as a red module message
                        // and then passed to DNN's exception handling.
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                        // Returning skips the routing below, so the user stays on the page and
                        // sees the error.
                        return;
                    }
                }

                RouteToMultiPlaceOrder(false);
            }
        }

        protected void ViewCartLinkButton_Click(object sender, EventArgs e)
        {
            RouteToCart();
        }

        protected void EditCartLinkButton_Click(object sender, EventArgs e)
        {
            RouteToCart();
        }

        protected void ViewCartNavigationLinkButton_Click(object sender, EventArgs e)
        {
            RouteToCart();
        }

        /// <summary>
        /// Resolves the localized cart tab for this portal. It redirects only when the current tab
        /// is a different one, so a handler that runs on the cart tab itself causes no redirect.
        /// </summary>
        private void RouteToCart()
        {
            int cartTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true);
            if (PortalSettings.ActiveTab.TabID != cartTabId)
            {
                // Passing false to Response.Redirect does not end the response at once, so the
                // rest of the page lifecycle still runs after this call.
                Response.Redirect(Globals.NavigateURL(cartTabId), false);
            }
        }

        protected void ViewBillingLinkButton_Click(object sender, EventArgs e)
        {
            RouteToMultiBilling();
            // The scroll position is reset after routing, so the next view opens at the top.
            Util.ResetScrollPosition(Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, EventArgs e)
        {
            RouteToMultiBilling();
        }

        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An empty value leaves the fields unchanged. Any other value is parsed as an address
            // id, and int.Parse throws if the value is not numeric.
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddress userAddress = new UserAddressController().GetUserAddress(int.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                //Set billing information
                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                // Loads the subdivisions for the address's country. Each one is flagged IsDisplay
                // when the DNN Region list, under a parent key made of the country list name, the
                // combo delimiter and the country code, has an entry whose Value equals its name.
                var regionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                var listRegionItem = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + Global.ComboBoxDelimiter + userAddress.CountryCode);
                regionList.ForEach(s => s.IsDisplay = listRegionItem.FirstOrDefault(x => x.Value == s.Name) != null);
                // The list is sorted by name, so the dropdown shows subdivisions alphabetically.
                regionList = regionList.OrderBy(s => s.Name).ToList();
                // The list is cleared first, so choosing another address does not pile entries
                // from two countries into it.
                BillingSubdivisionDropDownList.Items.Clear();
                // A "not applicable" item with an empty value is added only when subdivisions are
                // optional, which allows an empty selection.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                // Each item uses the subdivision name as both its text and its value.
                regionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.Name)));
                // A null SelectedValue clears the selection, which happens when the saved address
                // has no subdivision code.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code is required only for countries that have a postal code system.
                BillingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;

                // When shipping mirrors billing, the shipping copy and its available methods are
                // refreshed, because the billing address just changed.
                if (SameAsBillingCheckBox.Checked)
                {
                    SetShippingInformationOnBillingController();
                    SetShippingMethodDropDownListItems();
                }
            }
        }

        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same steps as the billing handler, applied to the shipping fields. An empty value
            // leaves them unchanged.
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                UserAddress userAddress = new UserAddressController().GetUserAddress(int.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

                //Set shiping information
                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;
                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;
                var regionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                var listRegionItem = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + Global.ComboBoxDelimiter + userAddress.CountryCode);
                regionList.ForEach(s => s.IsDisplay = listRegionItem.FirstOrDefault(x => x.Value == s.Name) != null);
                regionList = regionList.OrderBy(s => s.Name).ToList();
                ShippingSubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                regionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name)));
                ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;

                // The shipping address always changes here, so the shipping methods are always
                // recomputed.
                SetShippingMethodDropDownListItems();
            }
        }

        /// <summary>
        /// A new billing subdivision affects shipping only when shipping mirrors billing.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                SetShippingInformationOnBillingController();
                SetShippingMethodDropDownListItems();
            }
        }

        /// <summary>
        /// The code is lowercased before it is validated. All messages are joined with &lt;br /&gt;
        /// so each one shows on its own line in HTML.
        /// </summary>
        protected void CouponCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (CouponCodeTextBox.Text != "")
            {
                List<ValidationResult> validationResults = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                if (validationResults.Count > 0)
                {
                    CouponCodeCustomValidator.ErrorMessage = string.Join("<br />", validationResults.Select(s => s.Message).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                // An empty code fails validation but sets an empty message, so the validator shows
                // no text.
                CouponCodeCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }

        /// <summary>
        /// Page.IsValid already includes the coupon validator, yet the handler runs the same
        /// validation again before it changes the order.
        /// </summary>
        protected void AddCouponLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid && CouponCodeTextBox.Text != "")
                {
                    List<ValidationResult> validationResults = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                    if (validationResults.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("<br />", validationResults.Select(s => s.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        // The order is changed only after validation returned no messages.
                        salesOrder.AddCouponCode(CouponCodeTextBox.Text);

                        CouponCodeTextBox.Text = "";
                        // Cart attributes, buttons, additional charges and shipping methods are
                        // recomputed from the changed order. The order is saved and the cart
                        // cookie updated only after that.
                        DisplayCartAttributes();
                        SetButtonVisibility();
                        DisplayAdditionalChargeListByLocation();
                        SetShippingMethodDropDownListItems();
                        salesOrderController.Update(salesOrder);

                        CartController.Instance.UpdateCartCookie(PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Validation here checks only that a value was entered and what the rewards controller
        /// reports for the user and order. The entered amount is checked later, in the add handler.
        /// </summary>
        protected void RedeemRewardsPointCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (RedeemRewardsPointDnnNumericTextBox.Value.HasValue)
            {
                List<ValidationResult> validationResults = rewardsPointController.Validate(user.UserID, salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                if (validationResults.Count > 0)
                {
                    RedeemRewardsPointCustomValidator.ErrorMessage = string.Join("<br />", validationResults.Select(s => s.Message).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                RedeemRewardsPointCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }

        protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The handler acts only when the page is valid and a point value was entered.
                if (Page.IsValid)
                {
                    if (RedeemRewardsPointDnnNumericTextBox.Value != null)
                    {
                        List<ValidationResult> validationResults = new RewardsPointController().Validate(user.UserID, salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                        if (validationResults.Count > 0)
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("<br />", validationResults.Select(s => s.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                        }
                        else
                        {
                            // Reads the user's point balance. The amount entered is compared
                            // against this balance below.
                            RewardsPoint rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);

                            // Any rewards-point payment already on the list is removed first, so a
                            // new redemption replaces the old one rather than adding to it.
                            SalesPayment batsp = salesPayments.Where(s => s.PaymentMethod == (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.RewardsPoint).FirstOrDefault();
                            if (batsp != null)
                            {
                                salesPayments.Remove(batsp);
                            }

                            // Converts the entered points into a money amount for this portal.
                            decimal rewardsPointEquivalentAmount = rewardsPointController.GetEquivalentAmount((int)RedeemRewardsPointDnnNumericTextBox.Value.Value, PortalId);
                            // The amount still due is the order total minus all remaining
                            // payments. Because the old rewards payment was removed above, it is
                            // not counted. Example: total 100 with 70 paid otherwise leaves 30.
                            decimal remainingAmount = salesOrder.TotalAmount - salesPayments.Sum(s => s.Amount);

                            // A payment is added only if something is still due, the point count
                            // is positive and the point count does not exceed the balance.
                            // Otherwise nothing is added and no message is shown.
                            if (remainingAmount > 0 && RedeemRewardsPointDnnNumericTextBox.Value > 0 && RedeemRewardsPointDnnNumericTextBox.Value <= rewardsPoint.Points)
                            {
                                SalesPayment salesPayment = new SalesPayment();
                                salesPayment.SalesPaymentGUID = Guid.NewGuid();
                                salesPayment.PaymentDate = DateTime.UtcNow;
                                salesPayment.CreateDate = DateTime.UtcNow;
                                salesPayment.UpdateDate = DateTime.UtcNow;
                                salesPayment.Origin = (int)SalesPaymentOrigin.System;
                                // The payment is capped at the amount due. Example: 30 still due
                                // and points worth 50 gives a payment of 30.
                                salesPayment.Amount = (rewardsPointEquivalentAmount > remainingAmount) ? remainingAmount : rewardsPointEquivalentAmount;
                                // The payer details are copied from the order's billing address.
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
                                salesPayment.PaymentMethod = (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.RewardsPoint;
                                // No payment gateway is set, because the payment is covered by
                                // points.
                                salesPayment.PaymentGateway = null;
                                salesPayment.UserHostAddress = Request.UserHostAddress;
                                salesPayments.Add(salesPayment);
                                // The input is cleared so the same points are not submitted twice.
                                RedeemRewardsPointDnnNumericTextBox.Value = null;

                                DisplayPaymentMethodsSection();
                                // The payment list is stored in the session, so it is still there
                                // on later postbacks.
                                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                                SetButtonVisibility();
                                SetPaymentViewVisibility();
                                DisplaySalesPayments();
                                SetButtonVisibility();
                                DisplaySalesOrderLineItems();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        protected void VoucherCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (VoucherCodeTextBox.Text != "")
            {
                // The voucher code is normalized before validation by removing hyphens and
                // uppercasing, so "ab-12" is checked as "AB12".
                List<ValidationResult> validationResults = new VoucherController().Validate(VoucherCodeTextBox.Text.Replace("-", "").ToUpper(), salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                if (validationResults.Count > 0)
                {
                    VoucherCodeCustomValidator.ErrorMessage = string.Join("<br />", validationResults.Select(s => s.Message).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                // An empty code fails validation with an empty message, so the validator shows no
                // text.
                VoucherCodeCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }
    }
}
