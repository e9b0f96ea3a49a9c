namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    using System;
    using System.Linq;
    using System.Web.UI.WebControls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

    public partial class Display : StorefrontPortalModuleBase
    {
        private const string VIEW_STATE_PREVIOUS_VALIDATION_REQUEST_BILLING = "PreviousValidationRequestBilling";
        private const string VIEW_STATE_PREVIOUS_VALIDATION_REQUEST_SHIPPING = "PreviousValidationRequestShipping";

        #region Views

        /// <summary>
        /// The address step: the form is filled from the user on its first showing, then from the order.
        /// </summary>
        private void ShowAccordionView()
        {
            if (BillingCountryDropDownList.Items.Count == 0)
                PopulateAddressInformation();
            ViewBillingShippingOnly();
            BindSalesOrderForm();
        }

        /// <summary>
        /// The payment step.
        /// </summary>
        private void ShowTabView()
        {
            if (BillingCountryDropDownList.Items.Count == 0)
                PopulateAddressInformation();
            ViewPlaceOrderOnly();
            BindSalesOrderForm();
        }

        private void ShowBillingAndShipping()
        {
            ShowAccordionView();
        }

        private void ShowOrderReview()
        {
            ViewPlaceOrderOnly();
            BindSalesOrderForm();
        }

        /// <summary>
        /// Selects the method of the buyer's pending payment again, when it is still offered; with
        /// showPanel its panel is shown.
        /// </summary>
        private void SelectPaymentMethod(bool showPanel)
        {
            var salesPayment = salesPayments.FirstOrDefault(p => p.Active);
            var item = salesPayment == null ? null : PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString());
            if (item == null || !item.Enabled)
                return;
            PaymentMethodRadioButtonList.ClearSelection();
            item.Selected = true;
            if (showPanel)
                PaymentMethodRadioButtonList_SelectedIndexChanged(this, EventArgs.Empty);
        }

        private void UpdateCheckoutView()
        {
            ValidateSalesOrder();
        }

        #endregion

        #region Addresses

        private void LoadBillingAddressBook()
        {
            if (user.UserID > 0)
                BillingUserAddressDropDownListControl.Populate(user.UserID);
        }

        /// <summary>
        /// With same-as-billing the shipping address follows the billing one, else the buyer may
        /// pick it from the address book; the shipping rates follow.
        /// </summary>
        private void UpdateShippingAddressBook()
        {
            if (SameAsBillingCheckBox.Checked)
                SameAsBilling();
            else if (user.UserID > 0)
                ShippingUserAddressDropDownListControl.Populate(user.UserID);
            ShippingUserAddressBookPanel.Visible = !SameAsBillingCheckBox.Checked && ShippingUserAddressDropDownListControl.Items.Count > 1;
            UpdateShippingInformation();
        }

        private void DisableShippingAddress()
        {
            SameAsBillingCheckBox.Checked = true;
            ShippingAddressPanel.Visible = false;
        }

        private void ForceSalesOrderShipping()
        {
            SameAsBilling();
        }

        /// <summary>
        /// The order gets the billing address as its shipping address.
        /// </summary>
        private void UpdateShippingFromBilling()
        {
            SameAsBilling();
            SaveSalesOrderData();
        }

        /// <summary>
        /// The addresses of the form go to the order when the form was posted; on a first showing the
        /// form does not hold the buyer's entries yet.
        /// </summary>
        private void UpdateSalesOrderAddresses()
        {
            if (IsPostBack)
                SaveSalesOrderData();
        }

        private void UpdateBillingInformation()
        {
            UpdateSalesOrderAddresses();
        }

        private void UpdateSalesOrderFromForm()
        {
            SaveSalesOrderData();
            SaveSalesOrderItemData();
            CalculateSalesOrderSet();
        }

        private void AssignSalesOrderUser()
        {
            if (user.UserID > 0)
                salesOrderSet.UserID = user.UserID;
        }

        #endregion

        #region Shipping

        private void UpdateShippingInformation()
        {
            if (salesOrderSet.RequireShipping)
                BindShippingMethods();
        }

        /// <summary>
        /// After an address or shipping method change: the order takes the addresses and the chosen
        /// methods, is priced again (with the shipping methods for the new address) and shown.
        /// </summary>
        private void SalesOrderSetParameter()
        {
            UpdateSalesOrderAddresses();
            if (IsPostBack)
                SaveSalesOrderItemData();
            if (salesOrderSet.RequireShipping)
                BindShippingMethods();
            else
                CalculateSalesOrder();
            BindSalesOrderForm();
        }

        private void UpdateShippingRates()
        {
            SalesOrderSetParameter();
        }

        private void BindShippingMethodForm()
        {
            SalesOrderSetParameter();
        }

        #endregion

        #region Totals

        private void CalculateSalesOrderSet()
        {
            CartController.Instance.CalculateAll(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);
        }

        private void RecalculateOrderAmounts()
        {
            CalculateSalesOrderSet();
        }

        private void CalculateOrderTotal()
        {
            CalculateSalesOrder();
            BindSalesOrderForm();
        }

        private void BindSalesItems()
        {
            BindSalesOrderForm();
        }

        private void BindSalesOrderSummary()
        {
            CalculateSalesOrderSet();
            BindSalesOrderForm();
        }

        private void BindOrderSummary()
        {
            BindSalesOrderSummary();
        }

        private void UpdateOrderInformation()
        {
            BindSalesOrderForm();
        }

        private void UpdateOrderSetInformation()
        {
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        #endregion

        #region Coupons

        private void DisplayCouponsForm()
        {
            PopulateCoupon();
        }

        private void BindCoupons()
        {
            PopulateCoupon();
        }

        private void BindCouponCodes()
        {
            PopulateCoupon();
        }

        #endregion

        #region Payments

        private void BindSalesPayments()
        {
            BindRewardsPoints();
            BindVouchers();
        }

        private void RedeemRewardsPointPanel_AjaxUpdatePanel()
        {
            BindRewardsPoints();
        }

        private void VoucherCodePanel_AjaxUpdatePanel()
        {
            BindVouchers();
        }

        private void PopulatePayments()
        {
            BindSalesPayments();
            BindPaymentMethods();
        }

        private void UpdatePaymentInformation()
        {
            BindSalesPayments();
        }

        private void ApplySalesPayments()
        {
            CalculateSalesOrderSet();
            RemoveExcessSalesPayments();
        }

        private void UpdateSalesPayments()
        {
            SaveSalesPaymentData();
        }

        private void BindPaymentMethods()
        {
            RefreshData();
        }

        private void UpdatePaymentMethod()
        {
            RefreshData();
        }

        private void BindRadioButtonsAndDataSources()
        {
            RefreshData();
        }

        private void BindFormFieldsData()
        {
            SaveSalesOrderData();
        }

        private void BindSalesOrderMethodsData()
        {
            SaveSalesPaymentData();
        }

        private void BindSalesOrderControls()
        {
            BindSalesOrderForm();
        }

        /// <summary>
        /// A purchase order hides the payment methods and asks for its number where configured.
        /// </summary>
        private void UpdateSalesOrderMethod()
        {
            bool purchaseOrder = SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.PurchaseOrder;
            PaymentMethodsPanel.Visible = !purchaseOrder;
            PurchaseOrderPanel.Visible = purchaseOrder && Configuration.CheckoutPurchaseOrderNumberShow;
        }

        private void UpdatePaymentProfile()
        {
            if (PaymentProfilePanel.Visible)
                PaymentProfilesUserPaymentProfiles();
        }

        private void UpdatePaymentProfileInformation()
        {
            PaymentProfilesUserPaymentProfiles();
        }

        private void PaymentProfileDataBind()
        {
            PaymentProfilesUserPaymentProfiles();
        }

        /// <summary>
        /// The card fields are required only while the card panel is shown.
        /// </summary>
        private void UpdateCreditCardRequiredFields()
        {
            CreditCardNumberRequiredFieldValidator.Enabled = CreditCardPanel.Visible;
            CreditCardRegularExpressionValidator.Enabled = CreditCardPanel.Visible;
            CreditCardVerificationNumberRequiredFieldValidator.Enabled = CreditCardPanel.Visible;
            CreditCardVerificationNumberRegularExpressionValidator.Enabled = CreditCardPanel.Visible;
        }

        private void PopulateCreditCardInformation()
        {
            UpdateCreditCardRequiredFields();
        }

        /// <summary>
        /// Mollie needs an institution: its panel shows only when the list holds one.
        /// </summary>
        private void UpdateMollieRequiredFields()
        {
            MolliePanel.Visible = MolliePanel.Visible && InstitutionNumberDropDownList.Items.Count > 0;
        }

        private void UpdateMolliePaymentMethod()
        {
            UpdateMollieRequiredFields();
        }

        #endregion

        #region Placing the order

        /// <summary>
        /// On the one-page checkout: the addresses are checked, the form goes to the order and the
        /// user is saved. False when an address warning stops the step.
        /// </summary>
        private bool ProcessPayment()
        {
            if (!ValidateAddresses())
                return false;
            UpdateSalesOrderFromForm();
            SaveUserAndSalesOrder();
            return true;
        }

        private void ProcessOrder()
        {
            PrepareSalesOrderSet();
        }

        private void SubmitLinkButton_Click(bool simulate)
        {
            ProcessButtonClick(simulate);
        }

        /// <summary>
        /// Each order of the set gets the portal's next order number when it has none yet.
        /// </summary>
        private void SaveAndIncrementConfirmationCode()
        {
            foreach (var salesOrder in salesOrderSet.SalesOrders.Where(so => String.IsNullOrEmpty(so.SalesOrderNumber)))
                salesOrder.SalesOrderNumber = salesOrderController.GetNextSalesOrderNumber(PortalId);
        }

        /// <summary>
        /// The order's notes keep the token of the checkout transaction, once.
        /// </summary>
        private void AddTransactionOrderComment()
        {
            var token = SessionStore.GetValue(SessionKeys.TransactionToken + PortalId) as string;
            var note = SessionKeys.TransactionToken + ": " + token;
            if (String.IsNullOrEmpty(token) || (salesOrderSet.SalesOrder.AdminNotes ?? "").Contains(note))
                return;
            salesOrderSet.SalesOrder.AdminNotes = String.IsNullOrEmpty(salesOrderSet.SalesOrder.AdminNotes) ? note : salesOrderSet.SalesOrder.AdminNotes + Environment.NewLine + note;
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        /// <summary>
        /// The points the orders earn are worked out for the order summary.
        /// </summary>
        private void SaveRewardsPointTransaction()
        {
            if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive)
                rewardsPointController.CalculatePointEarnings(salesOrderSet, PortalId);
        }

        /// <summary>
        /// The order is credited to the affiliate of the buyer's affiliate cookie, when it has none.
        /// </summary>
        private void AffiliateCommissionProcessOrderPayment()
        {
            int affiliateID;
            var cookie = Request.Cookies[CookieKeys.AffiliateID];
            if (salesOrderSet.AffiliateID.HasValue || cookie == null || !int.TryParse(cookie.Value, out affiliateID))
                return;
            salesOrderSet.AffiliateID = affiliateID;
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        #endregion
    }
}
