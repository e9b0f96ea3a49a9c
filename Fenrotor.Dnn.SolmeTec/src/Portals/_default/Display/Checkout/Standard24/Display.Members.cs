/*
 * Builds the steps of a checkout page: each step reads the form into the shared sales order set,
 * recalculates totals and payments, rebinds the summaries and toggles panels and buttons. Most
 * methods are thin names that forward to a few helpers of the class, so several names share one
 * behavior. Their shared state is the sales order set, the session's sales payments, the user and
 * the order controller, all changed in place. Order matters: the form is read before shipping
 * methods are set, totals come before payments, and both come before binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        private const string DnnUiProviderName = "DnnUiProvider";

        /// <summary>Joins the order and the method in a shipping method item's value (read back by LocalSetSalesOrderShippingMethods).</summary>
        private const string ShippingMethodValueSeparator = "|";

        /// <summary>The payment sales order method (the list's value the payment code checks for).</summary>
        private string Message_MoneyOut { get { return SalesOrderMethod.Payment; } }
        /// <summary>
        /// Returns the same payment method value as Message_MoneyOut.
        /// </summary>
        private string Message_PaymentMethodsUndefined { get { return SalesOrderMethod.Payment; } }
        private string Message_Spaces { get { return " "; } }
        /// <summary>
        /// Looked up in the shared resource file, unlike DisplayMessage, which uses
        /// LocalResourceFile.
        /// </summary>
        private string Message_CheckPaymentFormValidationError { get { return Localization.GetString(LocalizedStrings.Message_CreditCardNumberInvalid, FilePaths.LocalSharedResourceFile); } }

        /// <summary>The folder of the files posted with the checkout's dynamic form: one per order.</summary>
        private string DynamicFormResultFileName { get { return salesOrderSet.SalesOrder.SalesOrderGUID.ToString(); } }

        #region Steps

        /// <summary>
        /// An empty billing country list marks a page whose line items are not yet displayed, so
        /// DisplayLineItems runs only then. The billing and shipping panel is shown on every call.
        /// </summary>
        private void InitializeShippingAddress()
        {
            if (BillingCountryDropDownList.Items.Count == 0)
                DisplayLineItems();
            DisplayBillingAndShippingPanel();
        }

        /// <summary>On the single page the payment part shows with the addresses.</summary>
        private void InitializeBillingAddress()
        {
            // The payment method list is set up before payments are restored and the order is
            // bound, so the totals shown include the session's payments.
            LocalSetupPaymentMethodRadioButtonList();
            DisplayPayments();
            BindSalesOrder();
        }

        /// <summary>Back from a payment page: the payments and totals of the order.</summary>
        private void Fill()
        {
            DisplayPayments();
            BindSalesOrder();
        }

        /// <summary>
        /// Each call adds another control to the placeholder, so messages from one request stack
        /// rather than replace each other.
        /// </summary>
        private void DisplayMessage(ModuleMessage.ModuleMessageType type, string key)
        {
            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(key, LocalResourceFile), type));
        }

        /// <summary>On the address step, the steps ahead cannot be chosen.</summary>
        private void MarkNavigationMenu()
        {
            // Both are disabled only here and are not re-enabled in this class.
            PlaceOrderNavigationLinkButton.Enabled = false;
            ConfirmationNavigationLinkButton.Enabled = false;
        }

        /// <summary>
        /// The form is read into the order set and shipping methods are applied before the order is
        /// saved. Saving first would persist stale values. The payments are kept only in the
        /// session here, not saved with the order.
        /// </summary>
        private void SetSessions()
        {
            UpdateSalesOrderFromForm();
            salesOrderController.Update(salesOrderSet.SalesOrder);
            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
        }

        /// <summary>Keeps what was entered and goes back to the address step.</summary>
        private void SetSessionsAndRedirect()
        {
            SetSessions();
            DisplayBillingAndShippingPanel();
        }

        /// <summary>
        /// Same as ShowPlaceOrderPanel.
        /// </summary>
        private void ReviewShow()
        {
            ShowPlaceOrderPanel();
        }

        private void ShowPlaceOrderPanel()
        {
            LocalSetupPaymentMethodRadioButtonList();
            DisplayPayments();
            BindSalesOrder();
            // The panel is shown last, after the method list, payments and totals are bound.
            DisplayPlaceOrderPanel();
        }

        /// <summary>The order, addresses and payment taken from the form and checked; false (messages shown) when it cannot be placed.</summary>
        private bool CheckoutAction()
        {
            // The checkout form is set up, then the address is saved, then the payment is
            // processed. Revalidate runs last and decides which buttons stay visible. The result
            // is read from those buttons, so it is false when Revalidate hid both of them.
            SaveCheckoutForm();
            SaveAddress();
            LocalProcessPayment();
            Revalidate();
            return PlaceOrderLinkButton.Visible || RequestQuoteLinkButton.Visible;
        }

        private void PostCheckoutAction()
        {
            // True only when the Payment sales order method is selected.
            CompleteOrder(SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.Payment);
        }

        /// <summary>Multi-page: from the payment step the order is placed; a single page was placed by the click already.</summary>
        private void NavigateToNextStep(bool isCallback)
        {
            // Short-circuits: CheckoutAction runs only outside OnePage mode and while the
            // place-order panel is visible, and the order completes only when it returns true.
            if (Configuration.CheckoutPageViewMode != CheckoutPageViewMode.OnePage && PlaceOrderPanel.Visible && CheckoutAction())
                PostCheckoutAction();
        }

        #endregion

        #region Addresses

        private void CopyBillingToShipping()
        {
            CopyBillingAddressToShippingAddress();
        }

        /// <summary>Without a wish list's address, the shipping address is the billing one.</summary>
        private void DisplayShippingItems()
        {
            // The checkbox and the hidden panel are set to match the copied address, so the form
            // shows the same-as-billing state.
            SameAsBillingCheckBox.Checked = true;
            ShippingAddressPanel.Visible = false;
            CopyBillingAddressToShippingAddress();
        }

        /// <summary>
        /// Finds the first region whose value matches the code, ignoring case, and returns its
        /// text. When the list has no match, or is empty, the given name is returned.
        /// </summary>
        private string GetResourcedSubdivisionName(string code, string name, IEnumerable<ListEntryInfo> regionList)
        {
            return regionList.Where(r => string.Equals(r.Value, code, StringComparison.OrdinalIgnoreCase)).Select(r => r.Text).FirstOrDefault() ?? name;
        }

        private void CreateUserAddress(int userID, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            SaveUserAddress(userID, firstName, lastName, company, street, city, countryCode, subdivisionCode, postalCode, email, phone);
        }

        /// <summary>
        /// UpdateSalesOrderSetAddresses, UpdateSalesOrderSet and DisplayPaymentAddress all only
        /// read the form into the order set.
        /// </summary>
        private void UpdateSalesOrderSetAddresses()
        {
            LocalGetForm();
        }

        private void UpdateSalesOrderSet()
        {
            LocalGetForm();
        }

        /// <summary>
        /// Reads the form first, then applies the shipping methods chosen in the repeater.
        /// </summary>
        private void UpdateSalesOrderFromForm()
        {
            LocalGetForm();
            UpdateSalesOrderSetShared();
        }

        private void DisplayPaymentAddress()
        {
            LocalGetForm();
        }

        private void SaveCheckoutForm()
        {
            InitializeSalesOrderSet();
        }

        private void SaveSalesOrder()
        {
            // Shipping methods go on the orders before calculating, so their rates count in the
            // totals.
            UpdateSalesOrderSetShared();
            CalculateSalesOrderSet();
        }

        #endregion

        #region Shipping

        /// <summary>The shipping methods chosen in the repeater go on the orders.</summary>
        private void UpdateSalesOrderSetShared()
        {
            LocalSetSalesOrderShippingMethods();
        }

        /// <summary>One repeater item per order to ship: its methods with their estimated rates.</summary>
        private object CreateShippingMethodBinding(SalesOrder salesOrder)
        {
            // Each item's text is the localized method name, ": " and the rate. With PriceInclTax
            // the rate is formatted together with the rate with tax. The value joins the order and
            // the method, so order 12 with method 3 gives "12|3". Both estimated rates must have a
            // value, since .Value is read. ToList hands the repeater a built list.
            return new
            {
                salesOrder.SalesOrderID,
                ShippingMethods = salesOrder.AvailableShippingMethods.Select(sm => new ListItem(ContentLocale.GetValue(sm.Name) + ": "
                    + (Configuration.GeneralPriceDisplayMode == GeneralPriceDisplayMode.PriceInclTax ? CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value, sm.EstimatedRateWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value)),
                    salesOrder.SalesOrderID + ShippingMethodValueSeparator + sm.ShippingMethodID)).ToList()
            };
        }

        /// <summary>
        /// ShippingMethodRepeaterDataBind, BindShippingMethods and GenerateShippingMethodCollection
        /// all reassign shipping methods.
        /// </summary>
        private void ShippingMethodRepeaterDataBind()
        {
            AssignShippingMethods();
        }

        private void BindShippingMethods()
        {
            AssignShippingMethods();
        }

        private void GenerateShippingMethodCollection()
        {
            AssignShippingMethods();
        }

        /// <summary>
        /// Rates are assigned, then the totals are recalculated, then bound; binding earlier would
        /// show the old shipping cost.
        /// </summary>
        private void UpdateShippingRates()
        {
            AssignShippingMethods();
            CalculateSalesOrderSet();
            BindSalesOrder();
        }

        private void RecalculateTotalAndShippingCost()
        {
            UpdateShippingRates();
        }

        private void DisplayShippingInformationOverview()
        {
            // Method selection is shown only when the set needs shipping and holds no quoted
            // product.
            ShippingMethodSelectionPanel.Visible = salesOrderSet.RequireShipping && !salesOrderSet.HasQuotedProduct;
        }

        #endregion

        #region Totals

        /// <summary>
        /// Payments are recalculated after the totals they depend on.
        /// </summary>
        private void CalculateSalesOrderSet()
        {
            Recalculate();
            RecalculatePayments();
        }

        private void CalculateSalesOrder()
        {
            CalculateSalesOrderSet();
        }

        /// <summary>
        /// Recalculates only; the binding is left to BindSalesOrder.
        /// </summary>
        private void TaxSummaryRepeaterDataBind()
        {
            CalculateSalesOrderSet();
        }

        /// <summary>
        /// This method and all the binding names below simply rebind the order through
        /// BindSalesOrder.
        /// </summary>
        private void TotalLiteralDataBind()
        {
            BindSalesOrder();
        }

        private void BindOrderSummary()
        {
            BindSalesOrder();
        }

        private void DisplayOrderSummary()
        {
            BindSalesOrder();
        }

        private void DisplaySalesOrder()
        {
            BindSalesOrder();
        }

        private void BindReviewOrder()
        {
            BindSalesOrder();
        }

        private void DisplayPaymentOverview()
        {
            BindSalesOrder();
        }

        private void PaymentSummaryDataBind()
        {
            BindSalesOrder();
        }

        private void RequestQuoteTotalLiteralDataBind()
        {
            BindSalesOrder();
        }

        private void InitializeSalesPaymentDueControl()
        {
            BindSalesOrder();
        }

        #endregion

        #region Coupons, vouchers and points

        /// <summary>
        /// These coupon names all redisplay the applied coupon codes.
        /// </summary>
        private void BindDataRepeater()
        {
            DisplayCouponCodes();
        }

        private void RemoveCouponRepeaterDataBind()
        {
            DisplayCouponCodes();
        }

        private void DisplayIsCouponApplied()
        {
            DisplayCouponCodes();
        }

        /// <summary>
        /// Restores only the rewards points, not the vouchers.
        /// </summary>
        private void RemoveRewardsPointRepeaterDataBind()
        {
            RestoreRewardsPoints();
        }

        private void DisplayPayments()
        {
            // Vouchers are restored before rewards points.
            RestoreVouchers();
            RestoreRewardsPoints();
        }

        private void RedeemRewardsPointPanelDataBind()
        {
            // Rebuilds the payment method list, as do the payment names below.
            LocalSetupPaymentMethodRadioButtonList();
        }

        #endregion

        #region Payment

        private void BindPaymentMethods()
        {
            LocalSetupPaymentMethodRadioButtonList();
        }

        private void DisplayPaymentMethods()
        {
            LocalSetupPaymentMethodRadioButtonList();
        }

        private void DisplayPaymentMethod()
        {
            LocalSetupPaymentMethodRadioButtonList();
        }

        private void PaymentPanelDisplay()
        {
            LocalSetupPaymentMethodRadioButtonList();
        }

        private void BindPayment()
        {
            LocalSetupPaymentMethodRadioButtonList();
            DisplayPayments();
        }

        private void LocalSetupPaymentProfile()
        {
            GeneratePaymentMethodCollection();
        }

        private void ClearPaymentProfileControl()
        {
            // The saved-profile selection is cleared before the collection is regenerated.
            PaymentProfileRadioButtonList.ClearSelection();
            GeneratePaymentMethodCollection();
        }

        private void InitializeCreditCardControl()
        {
            // Both card fields are emptied, so card data is never left in the form.
            CreditCardNumberTextBox.Text = "";
            CreditCardVerificationNumberTextBox.Text = "";
        }

        /// <summary>The payment methods are asked for while vouchers and points leave a balance due.</summary>
        private void RestoreReceiptPanel()
        {
            // Balance = total − received − sum of session payments. For example, total 100,
            // received 30 and payments 70 give 0, so the panel is hidden; payments of 50 leave 20,
            // so it is shown.
            PaymentMethodsPanel.Visible = salesOrderSet.TotalAmount - salesOrderSet.TotalPaymentReceived - salesPayments.Sum(p => p.Amount) > 0;
        }

        private void RefreshPanels()
        {
            // Only the Payment sales order method recomputes the panel; other methods leave it as
            // it is.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.Payment)
                RestoreReceiptPanel();
        }

        private void CreditCardSalesOrderMethodVisualization()
        {
            PaymentShow();
        }

        private void PurchaseOrderSalesOrderMethodVisualization()
        {
            // The payment parts are hidden first, then the purchase order panel is shown.
            PaymentHide();
            PurchaseOrderPanel.Visible = true;
        }

        /// <summary>The account payment methods are offered only where the order may use them.</summary>
        private void AccountPurchaseSalesOrderMethodVisualization()
        {
            EnablePaymentMethod(PaymentMethodType.StoreCreditAccount);
        }

        private void AccountDepositSalesOrderMethodVisualization()
        {
            EnablePaymentMethod(PaymentMethodType.DepositAccount);
        }

        private void LayAwaySalesOrderMethodVisualization()
        {
            // Lay-away uses the same balance test as the receipt panel.
            RestoreReceiptPanel();
        }

        private void EnablePaymentMethod(PaymentMethodType type)
        {
            // Looked up by the enum's number as a string, the form in which the items are added;
            // without a matching item nothing changes.
            var item = PaymentMethodRadioButtonList.Items.FindByValue(((int)type).ToString());
            if (item != null)
                item.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(type, salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);
        }

        /// <summary>The order is placed only with the terms shown by the store accepted: none here, so the buttons follow the validation.</summary>
        private void TermsAndConditionsVisualization()
        {
            Revalidate();
        }

        #endregion
    }
}
