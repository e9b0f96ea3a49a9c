using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DotNetNuke.Common.Lists;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The module's folder under DesktopModules.
        /// </summary>
        private string VirtualName
        {
            get { return Global.ModuleFriendlyName; }
        }

        #region Steps

        private void RedirectToCart()
        {
            CartTabRedirect();
        }

        /// <summary>
        /// The order on the page: on its first showing the form is filled (profile, then order) and
        /// the billing and shipping step shown; then the order is priced and summed up.
        /// </summary>
        private void BindSalesOrder()
        {
            if (BillingCountryDropDownList.Items.Count == 0)
            {
                InitIndex();
                BindBillingAndShippingPanelView();
            }
            CalculateSalesOrder();
            BindSalesOrderSummary();
        }

        private void BindPaymentStep()
        {
            BindPlaceOrderPanelView();
        }

        private void ViewBillingAndShippingSectionPanel()
        {
            PlaceOrderPanel.Visible = false;
            BindBillingAndShippingPanelView();
        }

        /// <summary>
        /// After the review: the order (addresses, shipping and payment) is priced, summed up and
        /// the place-order step shown with its checks; on the multi-page checkout it replaces the
        /// billing and shipping step.
        /// </summary>
        private void ContinueCheckout()
        {
            if (Configuration.CheckoutPageViewMode != 1)
                BillingAndShippingPanel.Visible = false;
            RecalculateSalesOrder();
            BindSalesOrderSummary();
            BindPlaceOrderPanelView();
            ValidateSalesOrder();
        }

        private void SubmitOrder(bool returnPostBack)
        {
            InitiateCheckout(returnPostBack);
        }

        private void RedirectToCheckoutStep(bool returnPostBack)
        {
            InitiateCheckout(returnPostBack);
        }

        /// <summary>
        /// The one-page checkout places the order from the form: the order is checked, then saved.
        /// </summary>
        private void CompletePlaceOrder()
        {
            if (Validate())
                Process();
        }

        /// <summary>
        /// The order is priced with its coupons and payments, payments beyond the total dropped;
        /// false when the order then fails its checks.
        /// </summary>
        private bool ApplyDiscountAmount()
        {
            CalculateSalesOrder();
            EnsurePaymentsWithinTotal();
            ValidateSalesOrder();
            return PlaceOrderLinkButton.Enabled;
        }

        private void BindCartNotification()
        {
            ValidateSalesOrder();
        }

        #endregion

        #region Addresses

        private void AddressBookProvider()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);
        }

        /// <summary>
        /// The portal's region list entry of a subdivision (matched on its code) names it; without
        /// one it keeps its own name.
        /// </summary>
        private static string MappedRegionName(IEnumerable<ListEntryInfo> regionList, Subdivision subdivision)
        {
            var entry = regionList.FirstOrDefault(region => region.Value == subdivision.SubdivisionCode);
            return entry == null ? subdivision.Name : entry.Text;
        }

        /// <summary>
        /// The portal's region list entry of that name (any case) gives the name shown; else the
        /// subdivision's own name.
        /// </summary>
        private static string GetRegionByName(IEnumerable<ListEntryInfo> regionList, string name, string countryCode)
        {
            var entry = regionList.FirstOrDefault(region => string.Equals(region.Text, name, StringComparison.OrdinalIgnoreCase) || region.Value == countryCode + "-" + name);
            return entry == null ? name : entry.Text;
        }

        private void CopyFromBillingAddress()
        {
            CopyBillingToShipping();
        }

        /// <summary>
        /// With same-as-billing the shipping fields follow the billing ones; the shipping rates follow.
        /// </summary>
        private void SameAsBillingChanged()
        {
            if (SameAsBillingCheckBox.Checked)
                CopyBillingToShipping();
            BindShippingMethods();
        }

        private void SalesOrderBillingAddressUpdate()
        {
            if (SameAsBillingCheckBox.Checked)
                CopyBillingToShipping();
            CollectAddresses();
        }

        private void SalesOrderShippingAddressUpdate()
        {
            BindShippingMethods();
        }

        private void Save_UserAddress(int userID, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            SaveUserAddress(PortalId, firstName, lastName, company, street, city, countryCode, subdivisionCode, postalCode, email, phone);
        }

        /// <summary>
        /// The form goes on the order, which is saved.
        /// </summary>
        private void UpdateSalesOrder()
        {
            CollectSalesOrder();
            salesOrderController.Update(salesOrder);
        }

        #endregion

        #region Shipping and totals

        private void CalculateSalesOrder()
        {
            CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
        }

        private void BindView()
        {
            BindShippingMethods();
        }

        private void RefreshShippingOptions()
        {
            BindShippingMethods();
        }

        private void BindShippingMethodDropDownList()
        {
            BindShippingMethods();
        }

        /// <summary>
        /// The rates for the address now entered, and the order priced with them.
        /// </summary>
        private void RecalculateShipping()
        {
            BindShippingMethods();
            CollectShippingMethod();
            CalculateSalesOrder();
            BindSalesOrderSummary();
        }

        /// <summary>
        /// The chosen shipping method goes on the order, which is priced again.
        /// </summary>
        private void ApplyShippingMethod()
        {
            CollectShippingMethod();
            CalculateSalesOrder();
        }

        private void BindShippingMethodFinancials()
        {
            BindSalesOrderSummary();
        }

        private void BindFinancialsListView()
        {
            CalculateSalesOrder();
        }

        private void DisplayShippingInformation()
        {
            BindSalesOrderSummary();
        }

        private void DisplayBillingInformation()
        {
            BindPaymentMethodPanels();
        }

        private void ShippingProvider()
        {
            CalculateSalesOrder();
            BindSalesOrderSummary();
        }

        private void TaxProvider()
        {
            ValidateSalesOrder();
        }

        private void PaymentAndShippingBinder()
        {
            CollectSalesPayment();
            CalculateSalesOrder();
        }

        #endregion

        #region Coupons and payments

        private void BindCoupons()
        {
            BindCouponDataList();
        }

        private void HidePanelsShowPopupCoupon()
        {
            BindCouponDataList();
        }

        private void DisplayCouponInformation()
        {
            BindCouponDataList();
        }

        private void BindPromotions()
        {
            CalculateSalesOrder();
        }

        private void DisplayRewardsPointInformation()
        {
            BindRewardsPoints();
        }

        private void BindSalesPayments()
        {
            BindRewardsPoints();
            BindVouchers();
        }

        private void BindPaymentMethods()
        {
            BindPaymentMethodRadioButtonList();
        }

        private void BindPaymentMethodList()
        {
            BindPaymentMethodRadioButtonList();
        }

        private void PaymentProvider()
        {
            BindPaymentMethodRadioButtonList();
        }

        private void RefreshSalesPaymentMethod()
        {
            CollectSalesPayment();
        }

        private void BindPaymentMethodFinancials()
        {
            CollectSalesPayment();
        }

        private void BindPaymentProfileList()
        {
            BindPaymentProfilePanel();
        }

        private void BindPaymentProfiles()
        {
            BindPaymentProfilePanel();
        }

        private void GetUserPayments()
        {
            BindPaymentProfilePanel();
        }

        /// <summary>
        /// The purchase order item is offered only where the store takes purchase orders; the
        /// chosen method shows its panels.
        /// </summary>
        private void BindSalesOrderMethodsRadioButtonList()
        {
            SalesOrderMethodsPanel.Visible = Configuration.SalesOrderMethodsPurchaseOrderActive;
            SalesOrderMethodsIndexedChanged();
        }

        private void SalesOrderMethodsIndexedChanged()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == "PurchaseOrder")
                ShowPurchaseOrderMethods();
            else
                ShowPaymentMethods();
        }

        private void PaymentMethodIndexedChanged()
        {
            BindPaymentMethodPanels();
        }

        private void BindPaymentSection()
        {
            BindPaymentMethodPanels();
        }

        /// <summary>
        /// The panel of the chosen payment method: card, stored payment profile or Mollie.
        /// </summary>
        private void BindPaymentMethodPanels()
        {
            int selected;
            int.TryParse(PaymentMethodRadioButtonList.SelectedValue, out selected);
            CreditCardPanel.Visible = selected == (int)PaymentMethodType.CreditCard;
            PaymentProfilePanel.Visible = selected == (int)PaymentMethodType.PaymentProfile;
            MolliePanel.Visible = selected == (int)PaymentMethodType.Mollie;
            if (PaymentProfilePanel.Visible)
                BindPaymentProfilePanel();
        }

        /// <summary>
        /// A purchase order: no payment method panel.
        /// </summary>
        private void SetupOrderNowButton()
        {
            ShowPurchaseOrderMethods();
            CreditCardPanel.Visible = false;
            PaymentProfilePanel.Visible = false;
            MolliePanel.Visible = false;
        }

        #endregion
    }

    /// <summary>
    /// Names translated by the store's translation service (Configuration.LocalizeTranslateType,
    /// Code, Key, Region): the Microsoft translator text API with the key and region, into the
    /// language code. Without that service configured, or when it fails, a name stays as it is;
    /// each translation is asked once.
    /// </summary>
    internal static class TextTranslation
    {
        private const string MicrosoftTranslatorType = "Microsoft";
        private const string MicrosoftTranslatorUrl = "https://api.cognitive.microsofttranslator.com/translate?api-version=3.0&to=";
        private const int Timeout = 10000;

        private static readonly ConcurrentDictionary<string, string> translations = new ConcurrentDictionary<string, string>();

        public static string Translate(this string text, string type, string code, string key, string region)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(code) || string.IsNullOrEmpty(key) || !string.Equals(type, MicrosoftTranslatorType, StringComparison.OrdinalIgnoreCase))
                return text;
            string translation;
            if (translations.TryGetValue(code + "|" + text, out translation))
                return translation;
            try
            {
                var headers = new NameValueCollection { { "Ocp-Apim-Subscription-Key", key } };
                if (!string.IsNullOrEmpty(region))
                    headers.Add("Ocp-Apim-Subscription-Region", region);
                string response = NetUtil.HttpWebPost(null, null, null, MicrosoftTranslatorUrl + Uri.EscapeDataString(code), JsonConvert.SerializeObject(new[] { new { Text = text } }), Timeout, "application/json", headers);
                translation = (string)JArray.Parse(response)[0]["translations"][0]["text"];
            }
            catch (Exception)
            {
                return text;
            }
            return string.IsNullOrEmpty(translation) ? text : translations.GetOrAdd(code + "|" + text, translation);
        }
    }
}
