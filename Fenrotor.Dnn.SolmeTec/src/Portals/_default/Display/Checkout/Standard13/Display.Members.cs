using System;
using System.Linq;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.DynamicControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Steps

        /// <summary>
        /// The order and its payments as the cart holds them now.
        /// </summary>
        private void ReloadShoppingCart()
        {
            salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
        }

        /// <summary>
        /// The first step: the country lists and the buyer's profile, then the order's own entries.
        /// </summary>
        private void LoadShoppingCart()
        {
            PopulateSessionPartial();
            InitializeViewBillingAndShipping();
        }

        /// <summary>
        /// Back from the gateway: the form as the order holds it, and the place-order step.
        /// </summary>
        private void LoadEverything()
        {
            LoadShoppingCart();
            InitializeViewPlaceOrder();
        }

        private void ShowBillingView()
        {
            InitializeViewBillingAndShipping();
        }

        /// <summary>
        /// Once billed, a reviewed order that may be checked out goes on to the place-order step.
        /// </summary>
        private void BindReview()
        {
            if (PlaceOrderDnnRadButton.Enabled)
            {
                InitializeViewPlaceOrder();
                ValidateSalesOrder();
            }
        }

        private void HideAllViews()
        {
            UpdateContent();
        }

        private void PlaceOrder(bool alreadyPaid)
        {
            ProcessPlaceOrder(alreadyPaid);
        }

        private string GetValidationResultMessage(ValidationResult validationResult)
        {
            return validationResult.Message;
        }

        #endregion

        #region Billing and shipping

        private void RefreshUserAddressBook()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);
        }

        private void PopulateShippingFields()
        {
            BindAddressFields();
        }

        private void CopyBillingToShipping()
        {
            BindAddressFields();
        }

        /// <summary>
        /// While the shipping address is the billing one, the shipping form holds no entries of its own.
        /// </summary>
        private void ClearShippingInformation()
        {
            ShippingFirstNameTextBox.Text = "";
            ShippingLastNameTextBox.Text = "";
            ShippingCompanyTextBox.Text = "";
            ShippingStreetTextBox.Text = "";
            ShippingCityTextBox.Text = "";
            ShippingPostalCodeTextBox.Text = "";
            ShippingPhoneTextBox.Text = "";
            ShippingEmailTextBox.Text = "";
        }

        private void UpdateSalesOrderAddresses()
        {
            LoadOrder();
        }

        private void InitializeShippingMethodDropDownList()
        {
            BindShippingMethods();
        }

        /// <summary>
        /// Prices the shipping methods for the entered destination, keeping the method chosen
        /// where it is still offered.
        /// </summary>
        private void RefreshShippingMethods()
        {
            CheckoutTemplate.RebindKeepingSelection(ShippingMethodDropDownList, BindShippingMethods);
        }

        /// <summary>
        /// A new address: the shipping methods, and the prices they are shown with, for it.
        /// </summary>
        private void UpdateDisclaimer()
        {
            RefreshShippingMethods();
        }

        private void InitializeCouponsTextBox()
        {
            CouponCodeTextBox.Text = "";
            PopulateCouponList();
        }

        private void BindCoupons()
        {
            PopulateCouponList();
        }

        #endregion

        #region Place order

        private void InitializeSalesOrder()
        {
            PrimeData();
        }

        private void InitializeShow()
        {
            BindVouchers();
        }

        private void InitializePlaceOrderListView()
        {
            BindData();
        }

        private void RefreshSalesOrderMethodsPanels()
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

        private void RefreshPurchaseOrderPanel()
        {
            ShowPurchaseOrder();
        }

        private void RefreshPaymentMethodList()
        {
            BindPaymentMethods();
        }

        private void RefreshPaymentMethods()
        {
            BindPaymentMethods();
        }

        /// <summary>
        /// The entries of the chosen payment method: card or Mollie.
        /// </summary>
        private void RefreshPaymentMethodPanels()
        {
            int paymentMethod;
            int.TryParse(PaymentMethodRadioButtonList.SelectedValue, out paymentMethod);
            CreditCardPanel.Visible = PaymentMethodsPanel.Visible && paymentMethod == (int)PaymentMethodType.CreditCard;
            MolliePanel.Visible = PaymentMethodsPanel.Visible && paymentMethod == (int)PaymentMethodType.Mollie && InstitutionNumberDropDownList.Items.Count > 0;
        }

        /// <summary>
        /// The card number is entered in groups of four, split by dashes (the dashes are taken out
        /// when it is read).
        /// </summary>
        private void ApplyCreditCardMask()
        {
            CreditCardNumberTextBox.Attributes["pattern"] = "[0-9]{4}(-?[0-9]{4}){2}-?[0-9]{1,7}";
            CreditCardNumberTextBox.Attributes["placeholder"] = "0000-0000-0000-0000";
        }

        /// <summary>
        /// The payments as the session holds them, so a check that follows sees the ones applied.
        /// </summary>
        private void GetSalesPaymentsFlag()
        {
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);
        }

        private void ResetVoucherCodeVisibility()
        {
            BindVouchers();
        }

        private void RefreshDynamicForm()
        {
            DynamicForm.RestoreControlValuesFromResult(DynamicFormPlaceHolder, salesOrder.DynamicFormResult);
            DynamicForm.RestoreControlValuesFromResult(DynamicFormListView, salesOrder.DynamicFormResult);
        }

        /// <summary>
        /// The order priced again with its payments, and saved.
        /// </summary>
        private void RefreshSalesOrder()
        {
            PrimeData();
        }

        private void UpdateOrder()
        {
            PrimeData();
            BindData();
        }

        private void RefreshOrder()
        {
            PrimeData();
            BindData();
        }

        private void RefreshSummary()
        {
            BindData();
        }

        private void BindSummary()
        {
            BindData();
        }

        /// <summary>
        /// The order's lines (courses and event bookings among them) with their prices.
        /// </summary>
        private void BindCourseData()
        {
            BindData();
        }

        private void BindEventData()
        {
            BindData();
        }

        /// <summary>
        /// The gift certificates (vouchers) applied to the order.
        /// </summary>
        private void BindGiftCertificateData()
        {
            BindVouchers();
        }

        #endregion
    }
}
