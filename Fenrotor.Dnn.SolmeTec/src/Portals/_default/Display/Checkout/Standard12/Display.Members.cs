using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

using DotNetNuke.Services.Localization;

using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Values of the PaymentReturnAction query string Page_Load reads: the return address this
        /// checkout gives the gateway carries "Process" (see ProcessOrder).
        /// </summary>
        private static class PaymentReturnActionNames
        {
            public const string Success = "Process";
            public const string Decline = "Decline";
        }

        #region Steps

        /// <summary>
        /// The first step: the country lists and the buyer's profile, then the order's own entries.
        /// </summary>
        private void ControlSectionPanelDataBind()
        {
            PlaceOrderPanel.Visible = false;
            PopulateComponents();
            ViewBillingAndShipping();
        }

        private void DisplayBilling()
        {
            PlaceOrderPanel.Visible = false;
            ViewBillingAndShipping();
        }

        /// <summary>
        /// The place-order step with the order priced as it stands.
        /// </summary>
        private void OrderSummaryPanelDataBind()
        {
            BillingAndShippingPanel.Visible = false;
            ViewPlaceOrder();
            UpdateEstimate();
            ValidateOrder();
        }

        /// <summary>
        /// Back from the gateway with a valid token: the order is placed as paid.
        /// </summary>
        private void ReviewOrderSectionPanelDataBind(bool alreadyPaid)
        {
            ProcessOrder(alreadyPaid);
        }

        private void ErrorCheckOut(bool alreadyPaid)
        {
            ProcessOrder(alreadyPaid);
        }

        /// <summary>
        /// Once billed, a reviewed order that may be checked out goes on to the place-order step.
        /// </summary>
        private void CheckOutSalesOrder()
        {
            if (PlaceOrderDnnRadButton.Enabled)
            {
                OrderSummaryPanelDataBind();
            }
        }

        /// <summary>
        /// With an empty cart only the way back to the cart is left.
        /// </summary>
        private void SetVisibleForControlAndNavigationViews()
        {
            UnAuthorizeView();
            BillingAndShippingNavigationLinkButton.Enabled = false;
            PlaceOrderNavigationLinkButton.Enabled = false;
            ConfirmationNavigationLinkButton.Enabled = false;
        }

        private void EnsureSalesOrder()
        {
            if (salesOrder == null)
            {
                salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            }
        }

        /// <summary>
        /// The order's billing and shipping addresses at the head of the place-order step; the
        /// shipping one only where the order ships.
        /// </summary>
        private void GetHeaderBillAndShipInformation()
        {
            BillingInformationLabel.Text = CheckoutTemplate.BillingAddressHtml(salesOrder);
            ShippingInformationLabel.Visible = salesOrder.RequireShipping;
            ShippingInformationLabel.Text = CheckoutTemplate.ShippingAddressHtml(salesOrder);
        }

        /// <summary>
        /// The store's terms, from the template's resource file, shown above the place-order button.
        /// </summary>
        private void GetTermsAndConditions()
        {
            TermsAndConditionsLabel.Text = Localization.GetString("TermsAndConditions", LocalResourceFile);
            TermsAndConditionsLabel.Visible = !string.IsNullOrEmpty(TermsAndConditionsLabel.Text);
        }

        #endregion

        #region Billing and shipping

        private void BindUserAddressBook()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);
        }

        private void ShippingAddressSameAsBilling()
        {
            SynchronizeShippingAddress();
        }

        private void CopyBillingAddressToShipping()
        {
            SynchronizeShippingAddress();
        }

        private void CopyBillingValuesToShippingControls()
        {
            SynchronizeShippingAddress();
        }

        private void InitializeSalesOrder()
        {
            UpdateSalesOrder();
        }

        private void BuildSalesOrder()
        {
            UpdateSalesOrder();
        }

        private void GetShippingLineItems()
        {
            BindShippingMethods();
        }

        /// <summary>
        /// Prices the shipping methods for the entered destination, keeping the method chosen
        /// where it is still offered.
        /// </summary>
        private void UpdateShippingMethods()
        {
            CheckoutTemplate.RebindKeepingSelection(ShippingMethodDropDownList, BindShippingMethods);
        }

        private void ShippingCountryAndSubdivisionInitialization()
        {
            UpdateShippingMethods();
        }

        /// <summary>
        /// A new destination: the shipping methods are priced again and the order's tax with them.
        /// </summary>
        private void CalculateSalesTaxAndVAT()
        {
            UpdateShippingMethods();
            CalculateAll();
        }

        #endregion

        #region Place order

        private void DisplaySalesOrderMethods()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.PurchaseOrder)
            {
                ShowPurchaseOrder();
            }
            else
            {
                ShowPaymentMethods();
            }
        }

        private void DisplaySelectedSalesOrderMethods()
        {
            DisplaySalesOrderMethods();
        }

        private void PopulatePaymentMethod()
        {
            BindPaymentMethods();
        }

        private void UpdateAvailablePaymentMethods()
        {
            BindPaymentMethods();
        }

        /// <summary>
        /// The card's expiry months, 01 to 12, when the list holds none yet.
        /// </summary>
        private void PopulateCreditCardPaymentMethods()
        {
            if (ExpirationMonthDropDownList.Items.Count == 0)
            {
                Enumerable.Range(1, 12).ToList().ForEach(month => ExpirationMonthDropDownList.Items.Add(new ListItem(month.ToString("00"))));
            }
        }

        /// <summary>
        /// The panels of the chosen way to pay: payment methods or purchase order, and within the
        /// payment methods the card or Mollie entries.
        /// </summary>
        private void UpdatePaymentPanels()
        {
            DisplaySalesOrderMethods();
            int paymentMethod;
            int.TryParse(PaymentMethodRadioButtonList.SelectedValue, out paymentMethod);
            CreditCardPanel.Visible = PaymentMethodsPanel.Visible && paymentMethod == (int)PaymentMethodType.CreditCard;
            MolliePanel.Visible = PaymentMethodsPanel.Visible && paymentMethod == (int)PaymentMethodType.Mollie;
            UpdateMollieIssuers();
        }

        /// <summary>
        /// The institution list is filled in the template; the Mollie panel shows only when it holds one.
        /// </summary>
        private void UpdateMollieIssuers()
        {
            MolliePanel.Visible = MolliePanel.Visible && InstitutionNumberDropDownList.Items.Count > 0;
        }

        private void BindCoupons()
        {
            BindCouponDataListControl();
        }

        private void BindPaymentsDataListControl()
        {
            BindVouchers();
        }

        private void BindCartItems()
        {
            RefreshSalesOrderDetailGridView();
        }

        private void BindSummary()
        {
            RefreshSalesOrderDetailGridView();
        }

        private void UpdateEstimate()
        {
            CalculateAll();
            RefreshSalesOrderDetailGridView();
        }

        private void CalculateSalesOrder()
        {
            CalculateAll();
        }

        private void CalculateSalesOrderFields()
        {
            CalculateAll();
        }

        /// <summary>
        /// The order's tax for its shipping and handling methods.
        /// </summary>
        private void CalculateTaxAmount()
        {
            ShippingMethod shippingMethod = salesOrder.RequireShipping && salesOrder.ShippingMethodID.HasValue ? new ShippingMethodController().GetShippingMethod(salesOrder.ShippingMethodID.Value) : null;
            HandlingMethod handlingMethod = salesOrder.HandlingMethodID.HasValue ? new HandlingMethodController().GetActiveHandlingMethod(PortalId, salesOrder.SellerID) : null;
            new TaxClassController().CalculateTax(salesOrder, shippingMethod, handlingMethod, PortalId);
        }

        /// <summary>
        /// The rate of the order's shipping method; nothing when the order does not ship.
        /// </summary>
        private void CalculateShippingAmount()
        {
            ShippingMethod shippingMethod = salesOrder.RequireShipping && salesOrder.ShippingMethodID.HasValue ? new ShippingMethodController().GetShippingMethod(salesOrder.ShippingMethodID.Value) : null;
            salesOrder.ShippingAmount = shippingMethod != null ? new ShippingMethodController().CalculateRate(shippingMethod, salesOrder) : 0m;
        }

        /// <summary>
        /// The totals after the order's rules (coupons, vouchers), and whether it can be placed.
        /// </summary>
        private void RenderSalesOrderRules()
        {
            RefreshSalesOrderDetailGridView();
            ValidateSalesOrder();
        }

        private void ValidateOrder()
        {
            ValidateSalesOrder();
        }

        #endregion
    }
}
