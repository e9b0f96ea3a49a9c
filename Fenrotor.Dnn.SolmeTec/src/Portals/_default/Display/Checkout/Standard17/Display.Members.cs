using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Grid columns

        // The columns of the order lines table; the grid's templates bind them by these names.
        private const string SalesOrderDetailIDColumnName = "SalesOrderDetailID";
        private const string ImageWidthColumnName = "ImageWidth";
        private const string ImageUrlColumnName = "ImageUrl";
        private const string ImageAlternateTextColumnName = "ImageAlternateText";
        private const string QuantityColumnName = "Quantity";
        private const string ImageVisibleColumnName = "ImageVisible";
        private const string ProductLinkableColumnName = "ProductLinkable";
        private const string ProductLinkUrlColumnName = "ProductLinkUrl";
        private const string ProductNameColumnName = "ProductName";
        private const string ProductVariantPartDescriptionColumnName = "ProductVariantPartDescription";
        private const string PriceColumnName = "Price";
        private const string TotalAmountColumnName = "TotalAmount";

        private string GlobalResourceFile
        {
            get { return Localization.GlobalResourceFile; }
        }

        #endregion

        #region Steps

        /// <summary>
        /// The first showing: an empty cart shows neither step; else the form is filled from the
        /// profile, then from the order, and the billing and shipping step is shown.
        /// </summary>
        private void RenderDisplays()
        {
            if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
            {
                DisplayPanelsInvisible();
                return;
            }
            BillingInformationAndPaymentMethodsRenderData();
            DisplayBillingAndShippingPanel();
        }

        private void ShowBillingAndShipping()
        {
            DisplayBillingAndShippingPanel();
        }

        /// <summary>
        /// Next from billing and shipping: the buyer, the addresses and the shipping method go on
        /// the order, which is priced again and reviewed.
        /// </summary>
        private void ShowReviewSection()
        {
            HandleNextClick();
            CalculateSalesOrder();
            ConfigureOrderSummarySection();
        }

        /// <summary>
        /// The place-order step from the order as saved (also when the gateway sends the buyer back).
        /// </summary>
        private void ConfigureOrderSummarySection()
        {
            DisplayPlaceOrderPanel();
            LoadSalesOrderDetailGridView();
        }

        /// <summary>
        /// The gateway accepted the payment but the cart still holds the order: it is checked
        /// again when asked; a failure is shown, not thrown.
        /// </summary>
        private void ValidateOrderCatchPayPal(bool validate)
        {
            try
            {
                if (validate)
                    ValidateOrder();
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        private void PlaceOrder(bool wishList)
        {
            ProcessOrder(wishList);
        }

        #endregion

        #region Addresses

        /// <summary>
        /// The country lists are filled (from the profile) when they are still empty, so the
        /// order's countries can be selected.
        /// </summary>
        private void PopulateSalesOrderCountryDropDownLists()
        {
            if (BillingCountryDropDownList.Items.Count == 0)
                BillingInformationAndPaymentMethodsRenderData();
        }

        /// <summary>
        /// Shipping goes to the billing address: the shipping fields follow the billing ones.
        /// </summary>
        private void ShippingValuesToBillingValues()
        {
            SameAsBillingCheckBox.Checked = true;
            ShippingAddressPanel.Visible = false;
            CopyVisitorToShipping();
        }

        private void ExpandOrCollapseShippingAddressForm()
        {
            ShippingAddressPanel.Visible = !SameAsBillingCheckBox.Checked;
            if (SameAsBillingCheckBox.Checked)
                CopyVisitorToShipping();
        }

        private void CopyBillingAddressToShipping()
        {
            CopyVisitorToShipping();
        }

        private void UpdateSalesOrderFromForm()
        {
            UpdateSalesOrder();
        }

        /// <summary>
        /// The order's addresses on the place-order step; the shipping one only where it ships.
        /// </summary>
        private void PopulateBillingAddress()
        {
            BillingAddressLiteral.Text = CheckoutTemplate.BillingAddressHtml(salesOrder);
        }

        private void PopulateShippingAddressSection()
        {
            ShippingAddressLiteral.Visible = salesOrder.RequireShipping;
            ShippingAddressLiteral.Text = CheckoutTemplate.ShippingAddressHtml(salesOrder);
        }

        /// <summary>
        /// The store's terms, from the template's resource file; hidden when there are none.
        /// </summary>
        private void PopulateWebsiteTermsAndConditionsLiteral()
        {
            WebsiteTermsAndConditionsLiteral.Text = Localization.GetString("WebsiteTermsAndConditions", LocalResourceFile);
            WebsiteTermsAndConditionsLiteral.Visible = !string.IsNullOrEmpty(WebsiteTermsAndConditionsLiteral.Text);
        }

        /// <summary>
        /// The order's number follows the heading of the place-order step.
        /// </summary>
        private void PopulateOrderNumberLiteral()
        {
            string number = string.IsNullOrEmpty(salesOrder.SalesOrderNumber) ? "" : " " + salesOrder.SalesOrderNumber;
            ReviewOrderSectionLabel.Text = Localization.GetString("ReviewOrderSection", LocalResourceFile) + number;
        }

        #endregion

        #region Shipping

        /// <summary>
        /// Rates the shipping methods again for the address now entered (the billing one when
        /// shipping follows it), keeping the chosen method, or the order's, where still offered.
        /// </summary>
        private void UpdateShippingMethods()
        {
            CheckoutTemplate.RebindKeepingSelection(ShippingMethodDropDownList, () =>
            {
                if (SameAsBillingCheckBox.Checked)
                    CopyVisitorToShipping();
                LoadShippingMethods();
            }, salesOrder.ShippingMethodID?.ToString());
        }

        private void CalculateShippingMethods()
        {
            UpdateShippingMethods();
        }

        private void RefreshShippingMethods()
        {
            UpdateShippingMethods();
        }

        private void CopyShippingToShippingMethod()
        {
            UpdateShippingMethods();
        }

        /// <summary>
        /// The chosen method goes on the order (shipping first following billing where asked) and
        /// the order is priced again.
        /// </summary>
        protected void ShippingMethodDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
                CopyVisitorToShipping();
            int shippingMethodID;
            salesOrder.ShippingMethodID = int.TryParse(ShippingMethodDropDownList.SelectedValue, out shippingMethodID) ? shippingMethodID : (int?)null;
            CalculateSalesOrder();
        }

        #endregion

        #region Totals and coupons

        private void CalculateSalesOrder()
        {
            CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
        }

        /// <summary>
        /// The order is priced again with its coupons, which are listed again.
        /// </summary>
        private void RecalculateSalesOrder()
        {
            CalculateSalesOrder();
            CouponCodesRenderData();
        }

        private void ApplyCheckoutCoupon()
        {
            RecalculateSalesOrder();
        }

        private void ApplyCheckoutPromotions()
        {
            CalculateSalesOrder();
        }

        private void ApplyCheckoutVouchers()
        {
            ApplyVoucherPayments(false);
        }

        private void ApplyCheckoutVoucherPromotions()
        {
            ApplyVoucherPayments(true);
        }

        /// <summary>
        /// Each voucher payment takes its voucher's amount (its promotion amount when asked and
        /// there is one), at most what the order still owes after the payments before it.
        /// </summary>
        private void ApplyVoucherPayments(bool promotion)
        {
            var voucherController = new VoucherController();
            decimal balance = salesOrder.TotalAmount - salesPayments.Where(p => p.PaymentMethod != PaymentMethod.Voucher).Sum(p => p.Amount);
            foreach (var salesPayment in salesPayments.Where(p => p.PaymentMethod == PaymentMethod.Voucher))
            {
                var voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);
                if (promotion)
                    voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);
                decimal amount = promotion && voucher.PromotionAmount != null ? voucher.PromotionAmount.Value : voucher.Amount;
                salesPayment.Amount = System.Math.Max(0m, System.Math.Min(amount, balance));
                balance -= salesPayment.Amount;
            }
            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
        }

        private void LoadTotals()
        {
            LoadSalesOrderDetailGridView();
        }

        private void BindOrderSummary()
        {
            LoadSalesOrderDetailGridView();
        }

        private void PopulateCouponCodeRepeater()
        {
            CouponCodesRenderData();
        }

        #endregion

        #region Payments

        private void BindRewardsPoint()
        {
            LoadRewardsPoints();
        }

        private void BindRewardsPoints()
        {
            LoadRewardsPoints();
        }

        private void BindVoucher()
        {
            LoadVouchers();
        }

        private void BindSalesPayments()
        {
            LoadRewardsPoints();
            LoadVouchers();
        }

        /// <summary>
        /// The payment methods offered for the order, with the card's expiry months and its checks.
        /// </summary>
        private void BindPaymentMethods()
        {
            PaymentMethodsRenderData();
            PopulateCreditCardExpirationDropDownLists();
            UpdatePaymentForms();
        }

        private void PopulatePaymentMethodRadioButtonList()
        {
            BindPaymentMethods();
            BindSalesPayments();
        }

        /// <summary>
        /// The chosen sales order method shows its panels: a sale the payment methods, else the
        /// purchase order.
        /// </summary>
        private void PopulateSalesOrderMethodsRadioButtonList()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.PurchaseOrder)
                ShowPurchaseOrderMode();
            else
                ShowSalesMode();
            UpdatePaymentForms();
        }

        private void DisplayNoPaymentPanel()
        {
            ShowPurchaseOrderMode();
            CreditCardPanel.Visible = false;
            MolliePanel.Visible = false;
            UpdatePaymentForms();
        }

        /// <summary>
        /// The card fields are checked only while the card is the chosen payment.
        /// </summary>
        private void UpdatePaymentForms()
        {
            bool creditCard = PaymentMethodsPanel.Visible && CreditCardPanel.Visible;
            foreach (BaseValidator validator in new BaseValidator[] { CreditCardNumberRequiredFieldValidator, CreditCardRegularExpressionValidator, CreditCardVerificationNumberRequiredFieldValidator, CreditCardVerificationNumberRegularExpressionValidator })
                validator.Enabled = creditCard;
        }

        /// <summary>
        /// The expiry months 01 to 12 (the years are filled with the payment methods).
        /// </summary>
        private void PopulateCreditCardExpirationDropDownLists()
        {
            if (ExpirationMonthDropDownList.Items.Count > 0)
                return;
            for (int month = 1; month <= 12; month++)
                ExpirationMonthDropDownList.Items.Add(new ListItem(month.ToString("00"), month.ToString("00")));
        }

        /// <summary>
        /// The institution list is filled in the template; the Mollie panel shows only when it
        /// holds one.
        /// </summary>
        private void PopulateInstitutionNumberDropDownList()
        {
            MolliePanel.Visible = MolliePanel.Visible && InstitutionNumberDropDownList.Items.Count > 0;
        }

        #endregion
    }
}
