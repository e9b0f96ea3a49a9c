using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.UI.WebControls;

using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Localization;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Set once the buyer's entries went into the order during a review: only then does the
        /// review go on to the place-order step.
        /// </summary>
        private bool contactValidated;

        private bool IsLoggedIn
        {
            get { return Request.IsAuthenticated; }
        }

        /// <summary>
        /// The display family and layout of this template, as its namespace names them
        /// (…Display.Checkout.Standard11).
        /// </summary>
        private string DisplayMode
        {
            get { return typeof(Display).Namespace.Split('.').Reverse().ElementAt(1); }
        }

        private string LayoutMode
        {
            get { return typeof(Display).Namespace.Split('.').Last(); }
        }

        /// <summary>
        /// The culture the region names are shown in; the region list is read for it.
        /// </summary>
        private string RevisionID
        {
            get { return Thread.CurrentThread.CurrentCulture.Name; }
        }

        #region Steps

        private void BindBillingAndShippingField()
        {
            PlaceOrderPanel.Visible = false;
            LoadProfile();
            DisplayBilling();
        }

        private void BindPlaceOrderField()
        {
            BillingAndShippingPanel.Visible = false;
            DisplayConfirm();
        }

        /// <summary>
        /// Back from the place-order step to the billing and shipping form, as it was entered.
        /// </summary>
        private void BillingAndShippingTabState()
        {
            PlaceOrderPanel.Visible = false;
            BillingAndShippingPanel.Visible = true;

            BillingAndShippingNavigationLinkButton.Enabled = false;
            BillingAndShippingNavigationLinkButton.Font.Bold = true;
            PlaceOrderNavigationLinkButton.Font.Bold = false;
        }

        private void PlaceOrder(bool paymentRequired)
        {
            SubmitSalesOrder(paymentRequired);
        }

        private void RedirectToHomePage()
        {
            Response.Redirect(Globals.NavigateURL(PortalSettings.HomeTabId), false);
        }

        /// <summary>
        /// The order's number follows the heading of each step.
        /// </summary>
        private void SalesOrderName()
        {
            string number = string.IsNullOrEmpty(salesOrder.SalesOrderNumber) ? "" : " " + salesOrder.SalesOrderNumber;
            BillingSectionLabel.Text = Localization.GetString("BillingSection", LocalResourceFile) + number;
            ReviewOrderSectionLabel.Text = Localization.GetString("ReviewOrderSection", LocalResourceFile) + number;
        }

        #endregion

        #region Billing and shipping

        private void UserAddressDropDownListsLoad()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);
        }

        private string GetSubdivisionNameInRevision(Subdivision subdivision, IEnumerable<ListEntryInfo> regionList, string revisionID)
        {
            return Fenrotor.Dnn.Util.GetLocalizedString(subdivision, regionList);
        }

        private void SameAsBillingCheckBoxIsCheckedChanged()
        {
            ShippingAddressDetailsViewPanel.Visible = !SameAsBillingCheckBox.Checked;
            if (SameAsBillingCheckBox.Checked)
            {
                ProcessSameAsBilling();
            }
        }

        private void CopyBillingToShipping()
        {
            ProcessSameAsBilling();
        }

        private void UpdateShippingFromBilling()
        {
            ProcessSameAsBilling();
        }

        /// <summary>
        /// The buyer's entries (contact, addresses, tax number) go into the order.
        /// </summary>
        private void UpdateAddresses()
        {
            UpdateSalesOrderContact();
        }

        /// <summary>
        /// Saves the entered addresses; where the order ships, the shipping methods are priced
        /// again for the new destination.
        /// </summary>
        private void UpdateSalesOrder()
        {
            if (salesOrder.RequireShipping)
            {
                UpdateShippingMethods();
            }
            else
            {
                UpdateSalesOrderContact();
            }
        }

        private void RebindSalesPayments()
        {
            UpdateSalesOrder();
        }

        private void ShippingMethodDropDownLoad()
        {
            BindShippingMethodDropDownList();
        }

        /// <summary>
        /// Prices the shipping methods for the entered destination, keeping the method chosen
        /// where it is still offered.
        /// </summary>
        private void UpdateShippingMethods()
        {
            CheckoutTemplate.RebindKeepingSelection(ShippingMethodDropDownList, BindShippingMethodDropDownList);
        }

        /// <summary>
        /// Called once the buyer is known: the entries go into the order, so the checks that
        /// follow read them.
        /// </summary>
        private void ValidateCustomAttributes()
        {
            UpdateAddresses();
            contactValidated = true;
        }

        /// <summary>
        /// The billing and shipping countries must be among the store's allowed countries (all,
        /// when none are set); a reviewed order then goes on to the place-order step.
        /// </summary>
        private void ValidateMarkets()
        {
            if (!contactValidated || !PlaceOrderDnnRadButton.Enabled)
            {
                return;
            }

            string allowed = Configuration.GeneralCountryAllowed;
            foreach (string countryCode in new[] { salesOrder.BillingCountryCode, salesOrder.RequireShipping ? salesOrder.ShippingCountryCode : null })
            {
                if (!string.IsNullOrEmpty(allowed) && !string.IsNullOrEmpty(countryCode) && !allowed.Contains(countryCode))
                {
                    Country country = Country.GetCountryByIsoAlpha2Code(countryCode);
                    SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_CountryNotAllowed, Global.FilePaths.LocalSharedResourceFile) + " " + (country != null ? country.Name : countryCode);
                    PlaceOrderDnnRadButton.Enabled = false;
                    return;
                }
            }

            BindPlaceOrderField();
        }

        /// <summary>
        /// The order keeps its shipping method only while the method is offered for its
        /// destination.
        /// </summary>
        private void ValidateShippingMethod()
        {
            if (!salesOrder.RequireShipping)
            {
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
                return;
            }

            var shippingMethods = new ShippingMethodController().GetActiveShippingMethodsByAvailability(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
            if (!shippingMethods.Any(s => s.ShippingMethodID == salesOrder.ShippingMethodID))
            {
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
                SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_ShippingMethodsUndefined, Global.FilePaths.LocalSharedResourceFile);
                PlaceOrderDnnRadButton.Enabled = false;
            }
        }

        private void ValidateHandlingMethod()
        {
            HandlingMethod handlingMethod = new HandlingMethodController().GetActiveHandlingMethod(PortalId, salesOrder.SellerID);
            salesOrder.HandlingMethodID = handlingMethod != null ? handlingMethod.HandlingMethodID : (int?)null;
        }

        #endregion

        #region Place order

        private void SalesOrderMethodsLoad()
        {
            ListItem purchaseOrder = SalesOrderMethodsRadioButtonList.Items.FindByValue(Global.SalesOrderMethod.PurchaseOrder);
            if (purchaseOrder != null)
            {
                purchaseOrder.Enabled = Configuration.SalesOrderMethodsPurchaseOrderActive;
            }
        }

        private void SalesOrderMethodSelectedIndexChanged()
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

        private void PurchaseOrderNumberSelectedIndexChanged()
        {
            ShowPurchaseOrder();
        }

        private void PaymentMethodSelectedIndexChanged()
        {
            int paymentMethod;
            int.TryParse(PaymentMethodRadioButtonList.SelectedValue, out paymentMethod);
            CreditCardPanel.Visible = paymentMethod == (int)PaymentMethodType.CreditCard;
            MolliePanel.Visible = paymentMethod == (int)PaymentMethodType.Mollie;
        }

        private void PaymentMethodsRadioButtonListPopulate()
        {
            BindPaymentPanel();
        }

        private void PaymentMethodsLoad()
        {
            PaymentMethodsRadioButtonListPopulate();
            BindVoucherDataList();
        }

        private void RebindPaymentMethods()
        {
            BindPaymentPanel();
        }

        /// <summary>
        /// The payment options that stay on the place-order step: coupons and vouchers applied.
        /// </summary>
        private void BillingPanelCommonMethodsLoad()
        {
            RebindCouponDataList();
            BindVoucherDataList();
        }

        /// <summary>
        /// The payment methods offered for the order as it is now, and whether it can be placed.
        /// </summary>
        private void ValidatePaymentMethods()
        {
            BindPaymentPanel();
            CalculateSalesOrderTotals();
            Validate();
        }

        private void CouponDiscountDropDownList()
        {
            RebindCouponDataList();
        }

        private void RebindSalesPaymentDataList()
        {
            BindVoucherDataList();
        }

        private void ReloadSalesOrder()
        {
            salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);
        }

        private void CalculateSalesOrder()
        {
            CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            RebindCouponDataList();
            PopulateSalesOrderDetailGridView();
        }

        private void CalculateSalesOrderTotals()
        {
            Calculate();
            PopulateSalesOrderDetailGridView();
        }

        private void OrderSummaryUpdate()
        {
            CalculateSalesOrderTotals();
        }

        private void RebindOrderTotal()
        {
            Calculate();
        }

        private void RebindAmountToPay()
        {
            CalculatePayment();
        }

        private void RebindAmountPaymentTotals()
        {
            PopulateSalesOrderDetailGridView();
        }

        private void EnableDisablePlaceOrderButton()
        {
            Validate();
        }

        #endregion
    }
}
