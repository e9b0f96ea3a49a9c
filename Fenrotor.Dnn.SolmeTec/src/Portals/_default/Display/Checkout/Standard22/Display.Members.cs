namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using DotNetNuke.Common.Lists;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

    public partial class Display : StorefrontPortalModuleBase
    {
        #region Steps

        /// <summary>
        /// The billing and shipping step: the form is filled from the user's profile, then from the
        /// order; on the one-page checkout the payment step shows beside it.
        /// </summary>
        private void ClearWizardStepTwoData()
        {
            BindControls();
            LoadStandardCheckout();
            if (Configuration.CheckoutPageViewMode != PageViewMode.Wizard)
                LoadExpressCheckout();
        }

        private void MF_ViewBillingPanel()
        {
            ClearWizardStepTwoData();
        }

        /// <summary>
        /// Shows the step the buyer is on again: billing and shipping, or the order review with payment.
        /// </summary>
        private void UpdateDisplay(bool billingAndShipping)
        {
            if (billingAndShipping)
                LoadStandardCheckout();
            else
                LoadExpressCheckout();
            UpdateValidationMessages();
        }

        private void HideContainerAndRedirectToCart()
        {
            ((StorefrontPortalModuleBase)Parent.Parent).ContainerControl.Visible = false;
            NavigateToCartPage();
        }

        #endregion

        #region Addresses

        private void CopyBillingToShipping()
        {
            CopyBillingAddressToShippingAddress();
        }

        private void SyncShippingWithBilling()
        {
            CopyBillingAddressToShippingAddress();
        }

        private void SetShippingInformationFromBillingInformation()
        {
            CopyBillingAddressToShippingAddress();
        }

        private void SetShippingSameAsBilling()
        {
            SameAsBillingCheckBox.Checked = true;
            ShippingAddressPanel.Visible = false;
            CopyBillingAddressToShippingAddress();
        }

        /// <summary>
        /// Before the order is saved with same-as-billing, its shipping address becomes the billing one.
        /// </summary>
        private void ShippingAddress()
        {
            CopyBillingAddressToShippingAddress();
            ApplySalesOrderSet();
        }

        private void GetCustomerBillingUserAddresses()
        {
            if (user.UserID > 0)
                BillingUserAddressDropDownListControl.Populate(user.UserID);
        }

        /// <summary>
        /// The form's addresses and dynamic form go to the order, which is prepared for pricing.
        /// </summary>
        private void SaveCheckoutAttributes()
        {
            ApplySalesOrderSet();
            LoadSalesOrderSet();
        }

        /// <summary>
        /// After the account step the order is priced and saved, and the review step is shown.
        /// </summary>
        private void SaveUserInformation()
        {
            CacluateAll();
            if (Configuration.CheckoutPageViewMode == PageViewMode.Wizard)
                LoadExpressCheckout();
        }

        #endregion

        #region Shipping

        /// <summary>
        /// The shipping methods for the addresses of the form, and the order priced with them; a
        /// choice made in the shown lists is kept.
        /// </summary>
        private void BindShippingMethods()
        {
            if (ShippingMethodRepeater.Items.Count > 0)
                ProcessShipping();
            ApplySalesOrderSet();
            LoadShippingMethods();
            PopulateSalesOrderDetails();
        }

        private void LoadShippingOptions()
        {
            BindShippingMethods();
        }

        private void SetFreightServiceProviderItems()
        {
            BindShippingMethods();
        }

        private void SaveSelectedShippingMethods()
        {
            ProcessShipping();
        }

        /// <summary>
        /// The chosen shipping methods go to the orders, which are priced with them.
        /// </summary>
        private void SaveChanges()
        {
            ProcessShipping();
            CalculateSalesOrderSet();
        }

        #endregion

        #region Totals

        private void CalculateSalesOrderSet()
        {
            CartController.Instance.CalculateAll(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);
        }

        private void CalculateLineItemPackages()
        {
            CalculateSalesOrderSet();
        }

        private void LoadBasketTax()
        {
            CalculateSalesOrderSet();
        }

        private void GetSalesOrderTaxControl()
        {
            CalculateSalesOrderSet();
        }

        private void LoadLineItemsCollectionsPaging()
        {
            CalculateSalesOrderSet();
            PopulateSalesOrderDetails();
        }

        private void LoadOrderTotals()
        {
            LoadLineItemsCollectionsPaging();
        }

        private void BindSalesOrderSet()
        {
            PopulateSalesOrderDetails();
        }

        private void GetSalesOrderDetailControl()
        {
            PopulateSalesOrderDetails();
        }

        private void GetSalesOrderComponentControl()
        {
            PopulateSalesOrderDetails();
        }

        private void LoadTotals()
        {
            PopulateSalesOrderSet();
        }

        private void SetTotals()
        {
            PopulateSalesOrderSet();
        }

        private void RefreshPaymentSummary()
        {
            PopulateSalesOrderSet();
        }

        private void LoadTotalPaymentRemaining()
        {
            PopulateSalesOrderSet();
        }

        private void LoadPotentialLoyaltyPoints()
        {
            PopulateSalesOrderSet();
        }

        private void GetWarehouseShippingControl()
        {
            PopulateSalesOrderSet();
        }

        #endregion

        #region Coupons and payments

        private void LoadCoupons()
        {
            BindCoupon();
        }

        private void LoadSalesCoupons()
        {
            BindCoupon();
        }

        private void GetSalesOrderDiscountControl()
        {
            BindCoupon();
        }

        private void LoadRewardsPoints()
        {
            LoadRewardsPointsPayments();
        }

        private void LoadVouchers()
        {
            LoadVoucherPayments();
        }

        private void LoadSalesPayments()
        {
            LoadRewardsPointsPayments();
            LoadVoucherPayments();
        }

        private void LoadPayments()
        {
            LoadSalesPayments();
        }

        private void BindSalesPayments()
        {
            LoadSalesPayments();
        }

        private void LoadPaymentMethods()
        {
            BindControl();
        }

        private void RefreshPaymentGateways()
        {
            BindControl();
        }

        private void SetPaymentProviderItems()
        {
            BindControl();
        }

        private void GetPaymentMethodControl()
        {
            BindControl();
        }

        private void GetCreditCardTypeControl()
        {
            CreditCardPanel.Visible = PaymentMethodRadioButtonList.SelectedValue == ((int)PaymentMethodType.CreditCard).ToString();
        }

        private void GetExpirationDateControl()
        {
            if (ExpirationYearDropDownList.Items.Count == 0)
                BindControl();
        }

        private void GetInstitutionControl()
        {
            MolliePanel.Visible = MolliePanel.Visible && InstitutionNumberDropDownList.Items.Count > 0;
        }

        private void RefreshCheckoutOptions()
        {
            UpdateValidationMessages();
        }

        private void GetRequestQuoteControl()
        {
            UpdateValidationMessages();
        }

        private void RefreshSaveCardOption()
        {
            if (PaymentProfilePanel.Visible)
                UpdatePaymentProfilePanel();
        }

        private void BindPaymentProfileDropDownList()
        {
            UpdatePaymentProfilePanel();
        }

        private void GetSavedProfileOrders()
        {
            UpdatePaymentProfilePanel();
        }

        /// <summary>
        /// The order method is chosen: a purchase order when the order holds one and no payment is
        /// pending, else payment.
        /// </summary>
        private void SetSalesOrderMethods()
        {
            SalesOrderMethodsPanel.Visible = Configuration.SalesOrderMethodsPurchaseOrderActive && !salesOrderSet.HasQuotedProduct;
            bool purchaseOrder = Configuration.SalesOrderMethodsPurchaseOrderActive && salesPayments.Count == 0 && !String.IsNullOrEmpty(salesOrderSet.PurchaseOrderNumber);
            SalesOrderMethodsRadioButtonList.SelectedValue = purchaseOrder ? FenrotorConstants.FallbackSalesOrderMethod : FenrotorConstants.PaymentSalesOrderMethod;
            PurchaseOrderNumberTextBox.Text = salesOrderSet.PurchaseOrderNumber;
            UpdateSalesOrderSetSalesOrderMethod();
        }

        /// <summary>
        /// The payment methods offered; with restorePayment the method of the buyer's pending
        /// payment is selected again when it is still offered.
        /// </summary>
        private void SetPaymentMethods(bool restorePayment)
        {
            var salesPayment = salesPayments.FirstOrDefault(p => p.PaymentMethod != (int)PaymentMethodType.RewardsPoint && p.PaymentMethod != (int)PaymentMethodType.Voucher);
            var item = restorePayment && salesPayment != null ? PaymentMethodRadioButtonList.Items.FindByValue(salesPayment.PaymentMethod.ToString()) : null;
            if (item != null)
            {
                PaymentMethodRadioButtonList.ClearSelection();
                item.Selected = true;
            }
            BindControl();
        }

        /// <summary>
        /// A purchase order hides the payment methods; its number goes to the order.
        /// </summary>
        private void UpdateSalesOrderSetSalesOrderMethod()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == FenrotorConstants.FallbackSalesOrderMethod)
                HidePaymentMethodPanel();
            else
                ShowPaymentMethodPanel();
            salesOrderSet.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;
        }

        /// <summary>
        /// The order is priced with the pending payments and shown again.
        /// </summary>
        private void UpdateSalesOrderPaymentMethod()
        {
            CalculateSalesOrderSet();
            PopulateSalesOrderDetails();
        }

        private void Payment()
        {
            UpdateSalesOrderSetSalesOrderMethod();
        }

        #endregion

        #region Placing the order

        /// <summary>
        /// On the one-page checkout: the addresses are checked, the form goes to the order, the
        /// account is made and the order placed. False when an address warning stops it.
        /// </summary>
        private bool AddSalesOrder()
        {
            if (!ValidateAddresses())
                return false;
            ProcessShipping();
            CreateCheckoutAccount();
            CacluateAll();
            SalesOrderMethodsLinkButton_Click(false);
            return true;
        }

        /// <summary>
        /// The order and its pending payments as stored, after an attempt that did not leave the page.
        /// </summary>
        private void ReloadSalesOrder()
        {
            salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(PortalId);
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
        }

        /// <summary>
        /// The answers of the checkout's dynamic form go to the order.
        /// </summary>
        private void SubmitCheckoutDynamicForm()
        {
            if (dynamicFormControl == null)
                return;
            var result = new XElement("root");
            var folder = Request.MapPath(FilePaths.ModuleFolder) + "DynamicForms\\SalesOrder\\P" + PortalId + "_SalesOrder_CheckoutDisplayForm.xml";
            Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormListView, result, true, folder);
            Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, result, true, folder);
            salesOrderSet.DynamicFormResult = result;
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        /// <summary>
        /// A quote request (and a call for price) carries the checkout form's answers.
        /// </summary>
        private void SubmitQuoteRequestDynamicForm()
        {
            if (salesOrderSet.HasQuotedProduct)
                SubmitCheckoutDynamicForm();
        }

        private void SubmitCallForPriceRequestDynamicForm()
        {
            SubmitQuoteRequestDynamicForm();
        }

        /// <summary>
        /// The cart kept on file for the buyer follows the saved order.
        /// </summary>
        private void SubmitCartOnFileDynamicForm()
        {
            CartController.Instance.UpdateCartCookie(PortalId);
        }

        #endregion
    }

    /// <summary>
    /// The region list entries the checkout adds for the subdivisions of a country.
    /// </summary>
    internal static class RegionListControllerExtensions
    {
        public static int AddListEntry(this ListController listController, int portalID, string listName, string text, string value)
        {
            return listController.AddListEntry(new ListEntryInfo { PortalID = portalID, ListName = listName, Text = text, Value = value });
        }

        /// <summary>
        /// The region entry is put under its country ("Country.US"); status names the entry's state
        /// for the caller and is not kept by the list.
        /// </summary>
        public static void UpdateListEntryXml(this ListController listController, int entryID, string parentKey, string status)
        {
            var entry = listController.GetListEntryInfo(ListNames.Region, entryID);
            if (entry == null)
                return;
            entry.ParentKey = parentKey;
            listController.UpdateListEntry(entry);
        }
    }
}
