/*
 * Runs the steps of a checkout page: moving between the billing/shipping step and the place-order
 * step, filling address and country controls, recalculating totals and showing or hiding the
 * payment controls. Most regions are thin layers, where several differently named methods end in
 * the same call (AllCalculate, BindSalesOrder, LoadCoupons, ShowHideInstruction or
 * PaymentProfileRadioButtonList_ListBind). The methods share the salesOrder, salesPayments and
 * user fields. The balance still due is always salesOrder.TotalAmount minus TotalPaymentReceived
 * minus the sum of salesPayments amounts. Totals are recalculated before the order is bound or the
 * page moves forward, so every binding shows current amounts.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Web.UI.WebControls;
    using DotNetNuke.Common;
    using DotNetNuke.Common.Lists;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Globalization;
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Creates the controllers kept in the salesOrderController, rewardsPointController and
        /// listController fields, once for each page instance, for use by the other parts of this
        /// partial class.
        /// </summary>
        public Display()
        {
            salesOrderController = new SalesOrderController();
            rewardsPointController = new RewardsPointController();
            listController = new ListController();
        }

        #region Steps

        /// <summary>
        /// Returning to the billing and shipping step reloads the references before the
        /// order-method choices are bound.
        /// </summary>
        private void LoadBillingShipping()
        {
            LoadReferences();
            BindSalesOrderMethods();
        }

        /// <summary>
        /// Builds the place-order step in a fixed order: the order method, then coupons, then the
        /// payments from points and vouchers, and only then the order and display bindings.
        /// </summary>
        private void LoadLocation()
        {
            PlaceOrderMethod();
            LoadCoupons();
            BindSalesPayment();
            BindSalesOrder();
            LoadDisplay();
        }

        private void LoadMessages(bool validate)
        {
            // When validate is false, nothing is reloaded.
            if (validate)
                LoadDisplay();
        }

        private void NavigateForward(bool isCallback)
        {
            // In view mode 1 the billing and shipping panel stays visible beside the place-order
            // step; in every other mode it is hidden.
            if (Configuration.CheckoutPageViewMode != 1)
                BillingAndShippingPanel.Visible = false;
            LoadLocation();
        }

        private void NavigateBackward()
        {
            // Hides the place-order panel and rebuilds the billing and shipping step.
            PlaceOrderPanel.Visible = false;
            LoadBillingShipping();
        }

        private void CollectSalesOrder()
        {
            // Recalculates first, so the next step binds current amounts.
            CalculateSalesOrder();
            NavigateForward(false);
        }

        private void RedirectToSalesOrderAccountTabID()
        {
            // With no order in the cart there is nothing to check out: the buyer goes back to the cart.
            int cartTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.Cart, true);
            // When no localized cart tab is found (an ID of 0 or less), the buyer goes to the
            // portal home tab instead; false lets the request finish rather than ending the
            // response at once.
            Response.Redirect(Globals.NavigateURL(cartTabID > 0 ? cartTabID : PortalSettings.HomeTabId), false);
        }

        #endregion

        #region Addresses

        private bool IsStorefrontCountry(Country country)
        {
            // This is a substring test on the configured text, so a setting of "DE,FR" allows "DE"
            // and "FR". A null setting allows no country.
            return (Configuration.GeneralCountryAllowed ?? "").Contains(country.IsoAlpha2Code);
        }

        private void BindCountryDropDown()
        {
            // The lists are filled only once: if the billing list already holds items, as after a
            // postback, nothing is added again.
            if (BillingCountryDropDownList.Items.Count > 0)
                return;
            // Both lists get the same active, allowed countries sorted by name, each item's value
            // being its two-letter ISO code.
            foreach (var country in Country.GetActiveCountries().Where(IsStorefrontCountry).OrderBy(c => c.Name))
            {
                BillingCountryDropDownList.Items.Add(new ListItem(country.Name, country.IsoAlpha2Code));
                ShippingCountryDropDownList.Items.Add(new ListItem(country.Name, country.IsoAlpha2Code));
            }
        }

        private void LoadShippingAddress()
        {
            // Guests (UserID 0 or less) have no saved addresses; for anyone else, the first
            // address flagged PrimaryShipping is used.
            var userAddress = user.UserID > 0 ? new UserAddressController().GetUserAddressesByUser(user.UserID).ToList().FirstOrDefault(a => a.PrimaryShipping) : null;
            SameAsBillingCheckBox.Checked = userAddress == null;
            ShippingAddressPanel.Visible = userAddress != null;
            // Without a primary shipping address the billing fields are copied. Otherwise that
            // address is selected and its change handler is called directly, as if the buyer had
            // picked it.
            if (userAddress == null)
            {
                CopyBillingToShipping();
                return;
            }
            ShippingUserAddressDropDownListControl.SelectedValue = userAddress.UserAddressID.ToString();
            ShippingUserAddressDropDownListControl_SelectedIndexChanged(this, EventArgs.Empty);
        }

        private void InsertUserAddress(int userID, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            // Passes every argument unchanged to SaveUserAddress.
            SaveUserAddress(userID, firstName, lastName, company, street, city, countryCode, subdivisionCode, postalCode, email, phone);
        }

        private void ConfigureAddressControlVisibility()
        {
            // The shipping section shows only for orders that need shipping, and the separate
            // address panel only when "same as billing" is not ticked.
            ShippingSectionPanel.Visible = salesOrder.RequireShipping;
            ShippingAddressPanel.Visible = salesOrder.RequireShipping && !SameAsBillingCheckBox.Checked;
            SetVatExemptionCheckboxState();
        }

        /// <summary>
        /// The business tax number (VAT exemption) is asked for where the configuration shows it;
        /// when it is validated as a European VAT number, only for a billing country in the Union.
        /// </summary>
        private void SetVatExemptionCheckboxState()
        {
            // With CheckoutBusinessTaxNumberShow on and validation off, the panel shows for every
            // billing country.
            BusinessTaxNumberPanel.Visible = Configuration.CheckoutBusinessTaxNumberShow
                && (!Configuration.SalesOrderBusinessTaxNumberValidate || Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue));
        }

        private static string UppercaseFirst(string text)
        {
            // Null or empty text gives an empty string. Only the first character is changed, so
            // "main street" becomes "Main street". ToUpper uses the current culture.
            return string.IsNullOrEmpty(text) ? "" : char.ToUpper(text[0]) + text.Substring(1);
        }

        private void UpdateSalesOrder()
        {
            // A logged-in user's ID replaces the order's UserID; for guests the existing value is
            // kept. The data context is reloaded before the shipping method is set.
            if (user != null && user.UserID > 0)
                salesOrder.UserID = user.UserID;
            LoadDataContext();
            SetShippingMethod();
        }

        #endregion

        #region Shipping

        private void BindShippingType()
        {
            LoadShippingMethods();
        }

        private void BindShippingQuote()
        {
            // The copy comes first, so the shipping quote uses the billing address when "same as
            // billing" is ticked; orders that need no shipping skip loading methods.
            if (SameAsBillingCheckBox.Checked)
                CopyBillingToShipping();
            if (salesOrder.RequireShipping)
                BindShippingType();
        }

        private void UpdateShippingMethods()
        {
            BindShippingQuote();
            // The order is recalculated and bound only after the shipping methods have been
            // reloaded.
            Calculate();
        }

        private void CopyBillingToShippingMethods()
        {
            UpdateShippingMethods();
        }

        #endregion

        #region Totals

        private void CalculateSalesOrder()
        {
            // AllCalculate is the single recalculation; the total, tax and summary methods below
            // only forward to it or to BindSalesOrder.
            AllCalculate();
        }

        private void Calculate()
        {
            CalculateSalesOrder();
            BindSalesOrder();
        }

        private void CalculateItemTax()
        {
            CalculateSalesOrder();
        }

        private void UpdateTaxAmounts()
        {
            CalculateSalesOrder();
        }

        private void UpdateSummary()
        {
            BindSalesOrder();
        }

        private void BindCheckoutSalesOrderItem()
        {
            BindSalesOrder();
        }

        private void LoadSalesOrderTotals()
        {
            BindSalesOrder();
        }

        private void GetSalesOrderItemPromotions()
        {
            LoadCoupons();
        }

        private void AttemptToConnectCouponToOrder()
        {
            LoadCoupons();
        }

        /// <summary>
        /// The payments so far and the balance left to pay.
        /// </summary>
        private void BindPaymentAmountTextBox()
        {
            // For example: total 100, already received 20 and payments of 30 give a paid amount of
            // 50.
            decimal paid = salesOrder.TotalPaymentReceived + salesPayments.Sum(p => p.Amount);
            // The amount paid is shown as a negative figure, -50 in that example.
            TotalPaymentLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, -paid);
            // The balance is 100 - 50 = 50 in that example; overpayment shows as a negative
            // balance.
            BalanceDueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount - paid);
            // The payment controls are then shown or hidden for the new balance.
            ShowHideInstruction();
        }

        private void BindPaymentAmountLiteral()
        {
            BindPaymentAmountTextBox();
        }

        #endregion

        #region Payments

        private void BindSalesPayment()
        {
            // Rewards points are loaded before vouchers.
            LoadRewardsPointList();
            LoadVouchers();
        }

        private void LoadSalesPayments()
        {
            BindSalesPayment();
        }

        /// <summary>
        /// The payment methods are offered while a balance is left once the vouchers and points are taken off.
        /// </summary>
        private void ShowHideInstruction()
        {
            // A zero or negative balance counts as nothing due; a total of 100 with 100 paid hides
            // the method choice.
            bool balanceDue = salesOrder.TotalAmount - salesOrder.TotalPaymentReceived - salesPayments.Sum(p => p.Amount) > 0;
            PaymentMethodLabelControl.Visible = balanceDue;
            PaymentMethodRadioButtonList.Visible = balanceDue;
            if (!balanceDue)
            {
                // With nothing left to pay, every payment detail panel is hidden as well, whatever
                // method was selected.
                CreditCardPanel.Visible = false;
                PaymentProfilePanel.Visible = false;
                MolliePanel.Visible = false;
            }
        }

        private void ShowHideVoucherPaymentBalanceOption()
        {
            ShowHideInstruction();
        }

        private void BindInstructionsLabel()
        {
            ShowHideInstruction();
        }

        private void LoadPaymentMethods()
        {
            LoadPayments();
        }

        private void BindPaymentMethodRadioButtonList()
        {
            LoadPayments();
        }

        private void LoadSalesOrderMethods()
        {
            BindSalesOrderMethodsPanels();
        }

        private void BindSalesOrderMethodsRadioButtonList()
        {
            var purchaseOrderItem = SalesOrderMethodsRadioButtonList.Items.FindByValue(((int)SalesOrderMethodType.PurchaseOrder).ToString());
            // The purchase order choice is removed when the configuration turns it off; if the
            // list has no such item, nothing changes.
            if (purchaseOrderItem != null && !Configuration.SalesOrderMethodsPurchaseOrderActive)
                SalesOrderMethodsRadioButtonList.Items.Remove(purchaseOrderItem);
        }

        private void BindSalesOrderMethodsPanels()
        {
            // List values are the enum values as numeric strings, so the selection is compared
            // with the enum cast to int.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)SalesOrderMethodType.PurchaseOrder).ToString())
                ShowPurchaseOrderPanel();
            else
                ShowPaymentMethodsPanel();
        }

        private void BindPurchaseOrderPanel()
        {
            ShowPurchaseOrderPanel();
        }

        private void BindPaymentMethodsPanels()
        {
            string selected = PaymentMethodRadioButtonList.SelectedValue;
            // At most one detail panel shows, matching the selected method. With nothing selected,
            // SelectedValue is empty and all three are hidden. MolliePanel also needs at least one
            // institution in its list.
            CreditCardPanel.Visible = selected == ((int)PaymentMethodType.CreditCard).ToString();
            PaymentProfilePanel.Visible = selected == ((int)PaymentMethodType.PaymentProfile).ToString();
            MolliePanel.Visible = selected == ((int)PaymentMethodType.Mollie).ToString() && InstitutionNumberDropDownList.Items.Count > 0;
        }

        private void BindPaymentProfilePanel()
        {
            // Profiles are bound only while the panel is visible.
            if (PaymentProfilePanel.Visible)
                BindPaymentProfiles();
        }

        private void BindPaymentProfileRadioButtonList()
        {
            PaymentProfileRadioButtonList_ListBind();
        }

        private void BindPaymentProfiles()
        {
            PaymentProfileRadioButtonList_ListBind();
        }

        private void PopulatePaymentProfilePanel()
        {
            PaymentProfileRadioButtonList_ListBind();
        }

        private void ReloadPayment()
        {
            PaymentProfileRadioButtonList_ListBind();
        }

        /// <summary>
        /// The institution list is filled in the template; the Mollie panel shows only when it holds one.
        /// </summary>
        private void BindMollieInstitutionNumbers()
        {
            // This can only hide the panel, never show it.
            MolliePanel.Visible = MolliePanel.Visible && InstitutionNumberDropDownList.Items.Count > 0;
        }

        private void UpdateRelatedActions()
        {
            bool purchaseOrder = SalesOrderMethodsRadioButtonList.SelectedValue == ((int)SalesOrderMethodType.PurchaseOrder).ToString();
            bool balanceDue = salesOrder.TotalAmount - salesOrder.TotalPaymentReceived - salesPayments.Sum(p => p.Amount) > 0;
            // Place order is enabled for purchase orders, when nothing is due, or once a payment
            // method is chosen (a SelectedIndex of -1 means none).
            PlaceOrderLinkButton.Enabled = purchaseOrder || !balanceDue || PaymentMethodRadioButtonList.SelectedIndex >= 0;
        }

        /// <summary>
        /// Every line is checked against the inventory before the order is placed; the messages are shown.
        /// </summary>
        private bool PerformOolInventoryValidation()
        {
            var salesOrderDetailController = new SalesOrderDetailController();
            // Each order line is validated with the buyer, host address and portal; messages from
            // all lines are pooled and duplicates removed, so a message given for two lines shows
            // once.
            var messages = salesOrder.SalesOrderDetails
                .SelectMany(d => salesOrderDetailController.Validate(d, salesOrder, user, Request.UserHostAddress, PortalId, true))
                .Select(v => v.Message).Distinct().ToList();
            if (messages.Count > 0)
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("<br />", messages), ModuleMessage.ModuleMessageType.RedError));
            // True only when no line reported a message.
            return messages.Count == 0;
        }

        #endregion

        #region Single page synchronization

        private void SynchronizeShippingWithBillingAddress()
        {
            CopyBillingToShipping();
        }

        private void SynchronizeSalesOrderDetailsWithCart()
        {
            // Reloads the data and the shipping method, then recalculates the order together with
            // its payments.
            LoadDataContext();
            SetShippingMethod();
            CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);
        }

        private void SynchronizeBillingAddressWithUserProfile()
        {
            // Only a logged-in user who ticked the box has the profile overwritten, using the
            // billing fields and the current culture name.
            if (user.UserID > 0 && UpdateUserProfileCheckBox.Checked)
                Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text,
                    BillingEmailTextBox.Text, BillingPhoneTextBox.Text, Thread.CurrentThread.CurrentCulture.Name, PortalSettings);
        }

        private void SynchronizeSalesOrderWithRewardsPointEntry()
        {
            LoadRewardsPointList();
        }

        private void SynchronizeSalesOrderWithPayments()
        {
            // The credit card payment is loaded before the amounts are summed and shown.
            LoadCreditCardPayment();
            BindPaymentAmountTextBox();
        }

        private void SynchronizeCouponWithDataList()
        {
            LoadCoupons();
        }

        #endregion
    }
}
