/*
 * Handles the checkout page's postback events: placing the order, moving back to the cart or to
 * the billing and shipping step, filling address fields from a saved address, and applying a
 * coupon, rewards points or a voucher. Every handler reads and changes state it shares with the
 * rest of the partial class: salesOrderSet, salesPayments, Configuration and the page's controls.
 * After that state changes, the Bind* methods and SalesOrderSetParameter are called again so that
 * the summary, payments and totals match the form. Errors are shown by adding a red module message
 * to MessagePlaceHolder, and handlers return early instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI;
using LocalizedStrings = Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Events (12) 

        #region Event Handlers

        /// <summary>
        /// Acts only when every validator on the page has passed. When CheckoutPageViewMode is 1,
        /// it checks the form, processes payment and processes the order here. In every other mode
        /// it goes straight to SubmitLinkButton_Click(false).
        /// </summary>
        protected void PlaceOrderLinkButton_Click(object sender, System.EventArgs e)
        {
            if (Page.IsValid)
            {
                // The scroll position is reset before any processing, so any message added below
                // is shown with the page scrolled back to its start.
                Util.ResetScrollPosition(Page);

                if (Configuration.CheckoutPageViewMode == 1)
                {
                    // Any exception from the checks or from processing is caught below, so a
                    // failed order never reaches SubmitLinkButton_Click.
                    try
                    {
                        // check the business tax number when selected

                        if (Configuration.SalesOrderBusinessTaxNumberValidate
                            && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text)
                            && Fenrotor.Globalization.Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue)
                            && !new Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                        {
                            // This branch runs only when validation is switched on, a number was
                            // entered, the billing country is in the European Union and the
                            // controller rejects the number. An empty number or a non-EU country
                            // skips the check.
                            MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl
                                    (null, Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile)
                                    , DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }

                        // check the shipping methods all selected or not
                        if (ShippingSectionPanel.Visible)
                        {
                            // Every RadioButtonList inside ShippingMethodRepeater is gathered,
                            // however deeply it is nested, so that each shipping group is
                            // examined.
                            List<RadioButtonList> radioButtonListList = new List<RadioButtonList>();
                            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(radioButtonListList, ShippingMethodRepeater);

                            foreach (RadioButtonList radioButtonList in radioButtonListList)
                            {

                                // A list with no items at all stops the order. This test counts
                                // the options a list has; it does not look at which option is
                                // selected.
                                if (radioButtonList.Items.Count == 0)
                                {
                                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl
                                        (null, Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile)
                                        , DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                                    return;
                                }
                            }
                        }

                        // The shipping fields are copied from billing before payment and order
                        // processing run, so both of those work with the copied values.
                        if (SameAsBillingCheckBox.Checked) SameAsBilling();

                        // processing
                        if (!ProcessPayment()) return;
                        // ProcessOrder runs only after ProcessPayment has returned true. When
                        // payment fails, the handler ends without processing the order or calling
                        // SubmitLinkButton_Click.
                        ProcessOrder();
                        
                    }
                    catch (Exception ex)
                    {
                        // The exception text goes to the user as a red message. The exception is
                        // also passed to DNN's module exception handling, and the return keeps
                        // SubmitLinkButton_Click from running.
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message
                                , DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                        Exceptions.ProcessModuleLoadException(this, ex, false);
                        return;
                    }
                }

                SubmitLinkButton_Click(false);
            }
        }

        protected void ViewCartLinkButton_Click(object sender, System.EventArgs e)
        {
            RedirectToCart();
        }

        protected void EditCartLinkButton_Click(object sender, System.EventArgs e)
        {
            RedirectToCart();
        }

        protected void ViewCartNavigationLinkButton_Click(object sender, System.EventArgs e)
        {
            RedirectToCart();
        }

        /// <summary>
        /// The three cart buttons share this method. It looks up the localized tab that hosts the
        /// Cart module and redirects only when the current tab is a different one, so clicking a
        /// cart button while already on the cart tab does nothing.
        /// </summary>
        private void RedirectToCart()
        {
            int tabId = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Cart, true);

            if (PortalSettings.ActiveTab.TabID != tabId)
            {
                // Because endResponse is false, the rest of the current request still runs after
                // the redirect header has been set.
                Response.Redirect(Globals.NavigateURL(tabId), false);
            }
        }

        protected void ViewBillingLinkButton_Click(object sender, System.EventArgs e)
        {
            // Unlike the navigation link, this button also resets the scroll position after
            // showing the billing and shipping section.
            ShowBillingAndShipping();
            Util.ResetScrollPosition(Page);
        }

        protected void BillingAndShippingNavigationLinkButton_Click(object sender, System.EventArgs e)
        {
            ShowBillingAndShipping();
        }

        protected void BillingUserAddressDropDownListControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // An empty value means no saved address is chosen, so the fields the user typed are
            // left as they are.
            if (BillingUserAddressDropDownListControl.SelectedValue != "")
            {
                // The value is parsed as an integer address id. A value that is not a number makes
                // int.Parse throw.
                Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = new Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController().GetUserAddress(int.Parse(BillingUserAddressDropDownListControl.SelectedValue));

                BillingFirstNameTextBox.Text = userAddress.FirstName;
                BillingLastNameTextBox.Text = userAddress.LastName;
                BillingCompanyTextBox.Text = userAddress.Company;
                BillingStreetTextBox.Text = userAddress.Street;
                BillingCityTextBox.Text = userAddress.City;
                BillingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                // The portal's Region list is read with a parent key built from the Country list
                // name, the delimiter and the address's country code. Its entries are used to
                // rename the subdivisions of that country.
                var regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Delimiter + userAddress.CountryCode);
                var subdivisionList = Fenrotor.Globalization.Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);

                // Each subdivision takes the Text of the region entry whose Value equals its code;
                // when no entry matches, it keeps its own name. For example, if one of three
                // subdivisions has a matching entry, only that one is renamed.
                subdivisionList.ForEach(x => x.Name = regionList.FirstOrDefault(y => y.Value == x.Code)?.Text ?? x.Name);
				
				// Sorting happens after renaming, so the list is ordered by the names the user
				// actually sees.
				subdivisionList = subdivisionList.OrderBy(x => x.Name).ToList();				

                BillingSubdivisionDropDownList.Items.Clear();

                // When a subdivision is not required, an empty-valued "not applicable" item is put
                // first so the user can leave the field blank.
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisionList.ForEach(x => BillingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));

                // An empty subdivision code becomes null, which clears the selection rather than
                // looking for an item with an empty value.
                BillingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                BillingPostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code is required only when the chosen country has a postal code
                // system.
                BillingPostalCodeRequiredFieldValidator.Enabled = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

                BillingPhoneTextBox.Text = userAddress.Phone;
                BillingEmailTextBox.Text = userAddress.Email;

                // When shipping mirrors billing, the newly loaded billing address is copied to
                // shipping, and SalesOrderSetParameter runs with the copied values.
                if (SameAsBillingCheckBox.Checked)
                {
                    SameAsBilling();
                    SalesOrderSetParameter();
                }
            }
        }

        /// <summary>
        /// Does the same as the billing handler, but for the shipping fields. Here
        /// SalesOrderSetParameter always runs after a saved address is loaded, because the shipping
        /// address has changed.
        /// </summary>
        protected void ShippingUserAddressDropDownListControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (ShippingUserAddressDropDownListControl.SelectedValue != "")
            {
                Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = new Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController().GetUserAddress(int.Parse(ShippingUserAddressDropDownListControl.SelectedValue));

                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;
                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                var regionList = listController.GetListEntryInfoItems(Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Delimiter + userAddress.CountryCode);
                var subdivisionList = Fenrotor.Globalization.Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);

                // Subdivision names are replaced from the Region list in the same way as for
                // billing, then sorted by the resulting name.
                subdivisionList.ForEach(x => x.Name = regionList.FirstOrDefault(y => y.Value == x.Code)?.Text ?? x.Name);
				
				subdivisionList = subdivisionList.OrderBy(x => x.Name).ToList();					

                ShippingSubdivisionDropDownList.Items.Clear();

                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisionList.ForEach(x => ShippingSubdivisionDropDownList.Items.Add(new ListItem(x.Name, x.Code)));

                ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;
                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                ShippingPostalCodeRequiredFieldValidator.Enabled = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;

                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;

                SalesOrderSetParameter();
            }
        }

        /// <summary>
        /// A new billing subdivision only matters here when shipping mirrors billing. In that case
        /// the copy to shipping and SalesOrderSetParameter are repeated.
        /// </summary>
        protected void BillingSubdivisionDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                SameAsBilling();
                SalesOrderSetParameter();
            }
        }

        #endregion

        #region Apply

        /// <summary>
        /// The code is validated in lower case against the current sales order set, the user, the
        /// client IP and the portal. Every validation message is joined with new lines into the
        /// validator's error text.
        /// </summary>
        protected void CouponCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (CouponCodeTextBox.Text != "")
            {
                var validationResults = new Fenrotor.Business.Fenrotor.SolmeTec.CouponController().Validate(CouponCodeTextBox.Text.ToLower()
                        , salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);

                if (validationResults.Count > 0)
                {
                    CouponCodeCustomValidator.ErrorMessage = string.Join(Environment.NewLine, validationResults.Select(x => x.getMessage()).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                // An empty code fails validation with an empty message, so the validator blocks
                // the add without showing any text.
                CouponCodeCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }

        /// <summary>
        /// Page.IsValid already includes the coupon validator. The code is still validated again
        /// here, and the result of this second call decides whether the coupon is added.
        /// </summary>
        protected void AddCouponLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid && CouponCodeTextBox.Text != "")
                {
                    var validationResults = new Fenrotor.Business.Fenrotor.SolmeTec.CouponController().Validate(CouponCodeTextBox.Text.ToLower()
                        , salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);

                    if (validationResults.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, string.Join(Environment.NewLine, validationResults.Select(x => x.getMessage()).ToArray()),
                                DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        // The coupon is added as the user typed it, while validation above used
                        // the lower-cased text. The textbox is then cleared so the same code is
                        // not applied a second time.
                        salesOrderSet.AddCouponCode(CouponCodeTextBox.Text);
                        CouponCodeTextBox.Text = "";

                        // Items, summary and coupon list are bound again and
                        // SalesOrderSetParameter is called before the order is saved. The cart
                        // cookie is then refreshed so it matches the order that was updated.
                        BindSalesItems();
                        BindSalesOrderSummary();
                        BindCouponCodes();
                        SalesOrderSetParameter();

                        salesOrderController.Update(salesOrderSet.SalesOrder);
                        Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.UpdateCartCookie(PortalId);
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message
                            , DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        #endregion

        #region Rewards Point

        /// <summary>
        /// Validation is given the user id and the sales order set, but not the number of points
        /// entered. The entered value is checked against the point balance in the click handler.
        /// </summary>
        protected void RedeemRewardsPointCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (RedeemRewardsPointDnnNumericTextBox.Value != null)
            {
                var validationResults = new Fenrotor.Business.Fenrotor.SolmeTec.RewardsPointController().Validate(user.UserID, salesOrderSet, UserInfo
                    , Request.UserHostAddress, PortalId);

                if (validationResults.Count > 0)
                {
                    RedeemRewardsPointCustomValidator.ErrorMessage = string.Join(Environment.NewLine, validationResults.Select(x => x.getMessage()).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                // An empty points box fails validation with no message, as with an empty coupon
                // code.
                RedeemRewardsPointCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }

        /// <summary>
        /// Adds or replaces the single redeem-rewards-points payment in salesPayments. The new
        /// payment covers at most the part of the order total that is still unpaid.
        /// </summary>
        protected void AddRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid && RedeemRewardsPointDnnNumericTextBox.Value != null)
                {
                    var validationResults = rewardsPointController.Validate(user.UserID, salesOrderSet, UserInfo
                    , Request.UserHostAddress, PortalId);

                    if (validationResults.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, string.Join(Environment.NewLine, validationResults.Select(x => x.getMessage()).ToArray()),
                                DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        var rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);

                        // Any earlier rewards payment is removed first, so the remaining amount
                        // below leaves it out and only one rewards payment can exist.
                        var rewardsPointSalesPayment = salesPayments.Where(x => x.Origin == (int)Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentOrigin.RedeemRewardsPoint).FirstOrDefault();
                        if (rewardsPointSalesPayment != null) salesPayments.Remove(rewardsPointSalesPayment);

                        // The entered value is cast to int before being converted to a money
                        // amount, which truncates any fraction, for example 12.7 becomes 12
                        // points.
                        var rewardsPointAmount = rewardsPointController.GetEquivalentAmount((int)RedeemRewardsPointDnnNumericTextBox.Value.Value, PortalId);
                        // For example, a total of 100 with other payments of 30 leaves 70 to pay.
                        var remainingAmount = salesOrderSet.TotalAmount - salesPayments.Sum(x => x.Amount);

                        // A payment is created only when something is still owed and the points
                        // entered are above zero and no more than the user's balance.
                        if (remainingAmount > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value > 0 && RedeemRewardsPointDnnNumericTextBox.Value.Value <= rewardsPoint.Points)
                        {
                            rewardsPointSalesPayment = new Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment();
                            rewardsPointSalesPayment.SalesPaymentGUID = Guid.NewGuid();
                            rewardsPointSalesPayment.PaymentDate = DateTime.UtcNow;
                            rewardsPointSalesPayment.CreateDate = DateTime.UtcNow;
                            rewardsPointSalesPayment.UpdateDate = DateTime.UtcNow;
                            rewardsPointSalesPayment.Origin = (int)Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentOrigin.RedeemRewardsPoint;
                            // The amount is capped at what is still owed. With 70 owed, points
                            // worth 90 give a payment of 70, while points worth 40 give 40.
                            rewardsPointSalesPayment.Amount = rewardsPointAmount > remainingAmount ? remainingAmount : rewardsPointAmount;
                            // The payment copies the billing name and address from the sales order
                            // set. It has no payment method and no gateway, because it is paid
                            // with points.
                            rewardsPointSalesPayment.FirstName = salesOrderSet.BillingFirstName;
                            rewardsPointSalesPayment.LastName = salesOrderSet.BillingLastName;
                            rewardsPointSalesPayment.Company = salesOrderSet.BillingCompany;
                            rewardsPointSalesPayment.Street = salesOrderSet.BillingStreet;
                            rewardsPointSalesPayment.City = salesOrderSet.BillingCity;
                            rewardsPointSalesPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                            rewardsPointSalesPayment.PostalCode = salesOrderSet.BillingPostalCode;
                            rewardsPointSalesPayment.CountryCode = salesOrderSet.BillingCountryCode;
                            rewardsPointSalesPayment.Phone = salesOrderSet.BillingPhone;
                            rewardsPointSalesPayment.Email = salesOrderSet.BillingEmail;
                            rewardsPointSalesPayment.PaymentMethod = (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.Undefined;
                            rewardsPointSalesPayment.PaymentGateway = null;
                            rewardsPointSalesPayment.UserHostAddress = Request.UserHostAddress;
                            salesPayments.Add(rewardsPointSalesPayment);

                            // The box is cleared and its panel refreshed so the same points are
                            // not submitted again on the next postback.
                            RedeemRewardsPointDnnNumericTextBox.Value = null;

                            RedeemRewardsPointPanel_AjaxUpdatePanel();
                            // The payment list is stored in the session before rebinding, so the
                            // summary, payments and payment method bindings all use the updated
                            // list.
                            Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                            BindSalesOrderSummary();
                            BindSalesPayments();
                            BindPaymentMethods();
                            BindSalesOrderSummary();
                            VoucherCodePanel_AjaxUpdatePanel();
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message
                            , DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        #endregion

        #region Voucher Code

        /// <summary>
        /// Spaces are removed and the code is upper-cased before validation, so a code typed with
        /// spacing or in lower case matches the same voucher. An empty box fails validation with no
        /// message.
        /// </summary>
        protected void VoucherCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (VoucherCodeTextBox.Text != "")
            {
                var validationResults = new Fenrotor.Business.Fenrotor.SolmeTec.VoucherController().Validate(VoucherCodeTextBox.Text.Replace(" ", "").ToUpper()
                        , salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);

                if (validationResults.Count > 0)
                {
                    VoucherCodeCustomValidator.ErrorMessage = string.Join(Environment.NewLine, validationResults.Select(x => x.getMessage()).ToArray());
                    args.IsValid = false;
                }
                else
                {
                    args.IsValid = true;
                }
            }
            else
            {
                VoucherCodeCustomValidator.ErrorMessage = "";
                args.IsValid = false;
            }
        }

        #endregion

        #endregion Events 
    }
}
