using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

using DotNetNuke.Common;

using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The site's address over plain http; the thumbnails are linked from it.
        /// </summary>
        private string UnsecureDomainUrl
        {
            get { return "http://" + Request.Url.Authority; }
        }

        #region Steps

        private void DisplayFirstAvailableSections()
        {
            ShowBillingAndShippingPanel();
        }

        private void ViewBillingAndShipping()
        {
            ShowBillingAndShippingPanel();
        }

        /// <summary>
        /// Back from a payment page: the place-order step, with the order method chosen before.
        /// </summary>
        private void DisplaySelectedSalesOrderMethod()
        {
            ShowPlaceOrderPanel();
        }

        private void EnablePlaceOrderPanel(bool enabled)
        {
            PlaceOrderPanel.Visible = enabled;
            BillingAndShippingPanel.Visible = !enabled;
        }

        /// <summary>
        /// The entries were saved by the review: the place-order step follows.
        /// </summary>
        private void PlaceSalesOrder()
        {
            ShowPlaceOrderPanel();
        }

        private void PlaceOrder(bool isPage)
        {
            ProcessSalesOrder(isPage);
        }

        private void RedirectToCartTab()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)), false);
        }

        #endregion

        #region Billing and shipping

        /// <summary>
        /// The countries, the address books and the buyer's own address.
        /// </summary>
        private void Bind_BillingCountryDropDownList()
        {
            BindUserData();
        }

        private void PutFormDataIntoSalesOrder()
        {
            UpdateSalesOrder();
        }

        private void CopyBillingAddressToShipping()
        {
            SetDefaultShippingDetails();
        }

        private void SetShippingAddressSameAsBilling()
        {
            SetDefaultShippingDetails();
        }

        /// <summary>
        /// Shipping follows billing while the two are linked; the methods are priced for the
        /// destination as it now is.
        /// </summary>
        private void RecalculateSalesOrder()
        {
            if (SameAsBillingCheckBox.Checked)
            {
                SetDefaultShippingDetails();
            }
            BindShippingMethodDropDownList();
        }

        /// <summary>
        /// Prices the shipping methods for the entered destination, keeping the method chosen
        /// where it is still offered.
        /// </summary>
        private void BindShippingMethodDropDownList()
        {
            CheckoutTemplate.RebindKeepingSelection(ShippingMethodDropDownList, BindShippingMethods);
        }

        private void Bind_ShippingMethodDropDownList()
        {
            BindShippingMethodDropDownList();
        }

        private void UpdateShippingOptions()
        {
            BindShippingMethodDropDownList();
        }

        private void ShippingCalculate()
        {
            BindShippingMethodDropDownList();
        }

        /// <summary>
        /// The list view itself is bound once in Page_Init (its items carry the form's controls);
        /// the coupon panel beside it lists the coupons applied.
        /// </summary>
        private void Bind_DynamicFormListView()
        {
            BindCouponDataList();
        }

        // The coupon removed: the list of coupons applied.
        private void KIEIKHPKJDNFAPKNBKJNOELOPPCCKEAPDDFD()
        {
            BindCouponDataList();
        }

        #endregion

        #region Place order

        private void Bind_ShoppingCart()
        {
            BindSalesOrder();
            BindSalesOrderDetailGridView();
        }

        /// <summary>
        /// The addresses the order was entered with, shown on the review step.
        /// </summary>
        private void Bind_SalesOrderAddress()
        {
            BillingAddressLabel.Text = FormatAddress(salesOrder.BillingFirstName, salesOrder.BillingLastName, salesOrder.BillingCompany, salesOrder.BillingStreet, salesOrder.BillingCity, salesOrder.BillingSubdivisionCode, salesOrder.BillingPostalCode, salesOrder.BillingCountryCode);
            ShippingAddressLabel.Visible = salesOrder.RequireShipping;
            ShippingAddressLabel.Text = FormatAddress(salesOrder.ShippingFirstName, salesOrder.ShippingLastName, salesOrder.ShippingCompany, salesOrder.ShippingStreet, salesOrder.ShippingCity, salesOrder.ShippingSubdivisionCode, salesOrder.ShippingPostalCode, salesOrder.ShippingCountryCode);
        }

        private static string FormatAddress(params string[] lines)
        {
            return string.Join("<br />", lines.Where(l => !string.IsNullOrEmpty(l)).Select(l => HttpUtility.HtmlEncode(l)));
        }

        /// <summary>
        /// The stores of the order (one per seller) that grant it savings, with the amount saved.
        /// </summary>
        private void Bind_StoresWithPromotionMessagesListView()
        {
            var stores = salesOrder.SalesOrders.Count > 0 ? salesOrder.SalesOrders.ToList() : new[] { salesOrder }.ToList();
            StoresWithPromotionMessagesListView.DataSource = stores.Where(s => s.TotalSavingsAmount > 0)
                .Select(s => new { StoreName = s.SellerName ?? PortalSettings.PortalName, Savings = CurrencyController.Instance.FormatCurrency(PortalId, s.TotalSavingsAmount) }).ToList();
            StoresWithPromotionMessagesListView.DataBind();
        }

        /// <summary>
        /// The order method chosen: payment methods, or a purchase order.
        /// </summary>
        private void ActiveSalesOrderMethodChanged()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
            {
                EnablePaymentOptions();
            }
            else
            {
                DisablePaymentOptions();
            }
        }

        private void ActivePurchaseOrderMethodChanged()
        {
            DisablePaymentOptions();
        }

        private void ActivePaymentMethodChanged()
        {
            int paymentMethod;
            int.TryParse(PaymentMethodRadioButtonList.SelectedValue, out paymentMethod);
            CreditCardPanel.Visible = paymentMethod == PaymentMethod.CreditCard;
            MolliePanel.Visible = paymentMethod == PaymentMethod.Mollie;
        }

        private void ResetPaymentMethodSelection()
        {
            ActivePaymentMethodChanged();
        }

        private void Bind_PaymentMethodsRadioButtonList()
        {
            BindPaymentMethods();
            BindVouchers();
        }

        private void BindPayments()
        {
            BindPaymentMethods();
        }

        private void BindVoucherDataList()
        {
            BindVouchers();
        }

        private void BindSalesOrderPayments()
        {
            BindVouchers();
        }

        /// <summary>
        /// The voucher box stays while the payments do not yet cover the order.
        /// </summary>
        private void HidePaymentStoreCreditEdit()
        {
            VoucherPanel.Visible = VoucherPanel.Visible && salesPayments.Sum(p => p.Amount) < salesOrder.TotalAmount;
        }

        /// <summary>
        /// The business tax number entered exempts the order from tax; it goes into the order
        /// before the order is calculated.
        /// </summary>
        private void BindUserTaxExemptCheckBox()
        {
            salesOrder.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim().ToUpper();
        }

        /// <summary>
        /// Calculates, saves and shows the order's totals with the payments gathered.
        /// </summary>
        private void CalculateSalesOrder()
        {
            BindSalesOrder();
            BindSummary();
        }

        private void BindAmounts()
        {
            CalculateSalesOrder();
        }

        // The payments changed: the order's totals again.
        private void GOKPDFACALBHCEDKNDMAOKOGNDHOGBMIMIOD()
        {
            CalculateSalesOrder();
        }

        // Whether the order, as it now is, can be placed.
        private void LDDFOKNKJFMADIMDFHIDEFMCHADFPAMHPAAL()
        {
            InitializePage();
        }

        private void InitializePage()
        {
            DisplaySalesOrderInformation();
        }

        private void ValidateAll()
        {
            DisplaySalesOrderInformation();
        }

        #endregion
    }
}
