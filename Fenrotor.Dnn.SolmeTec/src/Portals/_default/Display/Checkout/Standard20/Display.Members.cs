/*
 * Thin routing methods for the checkout display. Most steps, sections, address, total and payment
 * events forward to a small set of shared operations on the partial class: LoadSalesOrder,
 * SaveSalesOrderShippingMethod, UpdateShipping, CalculateAll, SalesOrderDetailGridViewDataBind,
 * BindCoupons, LoadPayments and ValidateForm, so many entry points end in the same work. They
 * share the class's salesOrder, salesPayments and user fields and its Configuration. Where the
 * form must reach the order before it is priced, the order is fixed: addresses are copied and
 * loaded, the shipping method is saved, and then everything is recalculated and rebound. A nested
 * static helper sends an order receipt mail for a portal without using page state.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    using System.Linq;
    using System.Xml.Linq;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Mail;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Data.Dnn;

    public partial class Display : StorefrontPortalModuleBase
    {
        #region Steps

        /// <summary>
        /// Shows one step of the multi-page checkout (0 billing and shipping, 1 place order) out of
        /// stepCount steps.
        /// </summary>
        private void SetActiveStep(int stepIndex, int stepCount)
        {
            // An index of 0 or below, or a count under 2, falls back to billing and shipping.
            // Every other index shows place order, so SetActiveStep(5, 2) also lands on that step.
            if (stepIndex <= 0 || stepCount < 2)
                ChangeBillingAndShippingStep();
            else
                ChangePlaceOrderStep();
        }

        /// <summary>
        /// Shows every section at once, as the one-page checkout does.
        /// </summary>
        private void SetActiveStep()
        {
            // Both step changers run so both views are prepared.
            ChangeBillingAndShippingStep();
            ChangePlaceOrderStep();
            // Setting billing and shipping visible after both changers means the one-page view
            // shows it, whatever ChangePlaceOrderStep left it as.
            BillingAndShippingPanel.Visible = true;
        }

        /// <summary>
        /// Fills the billing and shipping forms for the customer: address books, countries and
        /// the profile's address.
        /// </summary>
        private void BindSalesOrder()
        {
            // All of the binding is delegated to DisplayGuestUser.
            DisplayGuestUser();
        }

        private void RouteToMultiBilling()
        {
            // Index 0 of a two-step checkout: billing and shipping.
            SetActiveStep(0, 2);
        }

        private void ShowOrderReview()
        {
            // Index 1 of 2: the place order step.
            SetActiveStep(1, 2);
        }

        /// <summary>
        /// The place order step of the multi-page checkout submits the order; the one-page checkout
        /// has already submitted it through PlaceOrder.
        /// </summary>
        private void RouteToMultiPlaceOrder(bool isPopUp)
        {
            // In SinglePage mode this does nothing. In every other mode the caller's isPopUp is
            // passed straight through.
            if (Configuration.CheckoutPageViewMode != PageViewMode.SinglePage)
                SubmitOrder(isPopUp);
        }

        private void PlaceOrder()
        {
            // Always submits as a page post, so SubmitOrder reads the payment fields from the form
            // and ends with a redirect rather than a startup script.
            SubmitOrder(false);
        }

        private void GetData()
        {
            // Totals are calculated first, so CheckPayments runs against the amounts as they now
            // stand.
            CalculateAll();
            CheckPayments();
        }

        /// <summary>
        /// Binds every section; a first view that no step has been chosen for opens on billing
        /// and shipping.
        /// </summary>
        private void BindAll()
        {
            // A view with the place order panel hidden and an empty billing country list is
            // treated as not yet bound, and starts on step 0. Once countries are filled, later
            // binds keep the current step.
            if (!PlaceOrderPanel.Visible && BillingCountryDropDownList.Items.Count == 0)
                SetActiveStep(0, 2);
            SalesOrderDetailGridViewDataBind();
            BindCoupons();
            BindPaymentMethods();
            BindSalesPayments();
            // Validation comes last, after lines, coupons, payment methods and applied payments
            // have all been rebound.
            ValidateForm();
        }

        private void MasterMessageRadAjaxPanelSetFocus()
        {
            // Instead of focusing a panel, this resets the page's scroll position.
            Util.ResetScrollPosition(Page);
        }

        #endregion

        #region Sections

        private void ProcessAccountSection()
        {
            // Only a signed-in user with a positive id is put on the order. Otherwise the order
            // keeps whatever UserID it already had.
            if (user != null && user.UserID > 0)
                salesOrder.UserID = user.UserID;
        }

        private void ProcessBillingAndShippingSection()
        {
            // Orders that need no shipping skip the rate update.
            if (salesOrder.RequireShipping)
                UpdateShipping();
        }

        private void ProcessOtherInformationSection()
        {
            BindCoupons();
        }

        private void ProcessReviewOrderSection()
        {
            // Reviewing the order only recalculates totals and rebinds the lines grid.
            UpdateTotal();
        }

        private void ProcessPaymentSection()
        {
            // Same sequence as the tail of BindAll: payment methods, then applied payments, then
            // validation.
            BindPaymentMethods();
            BindSalesPayments();
            ValidateForm();
        }

        #endregion

        #region Addresses and shipping

        private void SetShippingSameAsBilling()
        {
            // The checkbox, the hidden panel and the copied address are set together, so the form
            // and the order agree that shipping equals billing.
            SameAsBillingCheckBox.Checked = true;
            ShippingAddressPanel.Visible = false;
            CopyBillingAddressToShippingAddress();
        }

        private void SetShippingInformationOnBillingController()
        {
            CopyBillingAddressToShippingAddress();
        }

        private void PerformSalesOrderDetailSameBilling()
        {
            CopyBillingAddressToShippingAddress();
            // The copy must come before LoadSalesOrder, so the order picks up the shipping fields
            // as they were just copied.
            LoadSalesOrder();
        }

        /// <summary>
        /// Puts the addresses of the form on the order, so shipping rates are worked out for the
        /// address on screen.
        /// </summary>
        private void BindShippingMethodAddress()
        {
            // The copy happens only when the box is ticked. Otherwise the separately entered
            // shipping address is loaded as it is.
            if (SameAsBillingCheckBox.Checked)
                CopyBillingAddressToShippingAddress();
            LoadSalesOrder();
        }

        private void UpdateShippingAddress()
        {
            UpdateShipping();
        }

        private void UpdateShippingMethods()
        {
            // Shipping is updated before UpdateTotal, so the recalculated totals follow the new
            // shipping.
            UpdateShipping();
            UpdateTotal();
        }

        private void SetShippingMethodDropDownListItems()
        {
            UpdateShipping();
        }

        private void ShippingAddressChanged()
        {
            // A changed address refreshes both shipping and totals.
            UpdateShippingMethods();
        }

        private void LoadAddressValidations()
        {
            // Loading address validations does the same refresh as a changed address.
            UpdateShippingMethods();
        }

        #endregion

        #region Totals

        /// <summary>
        /// Takes the chosen shipping method onto the order and works out its charges and taxes.
        /// </summary>
        private void UpdateTax()
        {
            // The method has to be saved onto the order before CalculateAll. Otherwise charges and
            // taxes would be worked out for the method stored earlier.
            SaveSalesOrderShippingMethod();
            CalculateAll();
        }

        private void UpdateTotal()
        {
            // Totals are computed before the grid is rebound, so the grid shows the new amounts.
            CalculateAll();
            SalesOrderDetailGridViewDataBind();
        }

        private void UpdateTotalAndDue()
        {
            UpdateTotal();
        }

        private void UpdatePromotion()
        {
            CalculateAll();
            // Coupons are rebound after recalculation, so they reflect the new totals.
            BindCoupons();
        }

        private void UpdateSalesOrderSummary()
        {
            CalculateAll();
        }

        private void UpdateCartItems()
        {
            SalesOrderDetailGridViewDataBind();
        }

        private void UpdateCoupons()
        {
            BindCoupons();
        }

        private void UpdateSalesOrder()
        {
            // The form is loaded first, so the shipping method is saved onto an order carrying the
            // current addresses.
            LoadSalesOrder();
            SaveSalesOrderShippingMethod();
        }

        private void LoadTaxTotal()
        {
            UpdateTax();
        }

        private void LoadShippingTotal()
        {
            // Same guard as the billing and shipping section: no shipping, no rate update.
            if (salesOrder.RequireShipping)
                UpdateShipping();
        }

        private void LoadTotal()
        {
            UpdateTotal();
        }

        private void LoadAddressTaxes()
        {
            // Loading the form first lets the tax step use the address on screen.
            LoadSalesOrder();
            UpdateTax();
        }

        private void DisplayCartAttributes()
        {
            BindCoupons();
            SalesOrderDetailGridViewDataBind();
        }

        private void DisplayAdditionalChargeListByLocation()
        {
            UpdateTotal();
        }

        private void DisplayTotals()
        {
            UpdateTotal();
        }

        private void DisplaySalesOrder()
        {
            SalesOrderDetailGridViewDataBind();
        }

        private void DisplaySalesOrderLineItems()
        {
            SalesOrderDetailGridViewDataBind();
        }

        private void DisplaySalesOrderDocument()
        {
            ValidateForm();
        }

        private void SetButtonVisibility()
        {
            ValidateForm();
        }

        private void UpdatePlaceOrder()
        {
            ValidateForm();
        }

        /// <summary>
        /// Tells whether the order as it stands may be placed; the reasons it may not are shown.
        /// </summary>
        private bool GetChargesResult()
        {
            // The form goes onto the order, the shipping method is saved, and then totals are
            // recalculated, so the availability check judges the order as shown.
            LoadSalesOrder();
            SaveSalesOrderShippingMethod();
            CalculateAll();
            XElement messages = null;
            // The check fills messages by reference. Only on failure are they localized and added
            // as a red module message, and then false is returned.
            if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref messages))
                return true;
            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ContentLocale.GetValue(messages), ModuleMessage.ModuleMessageType.RedError));
            return false;
        }

        #endregion

        #region Payments

        private void BindSalesOrderMethods()
        {
            // The purchase order choice is found by the text of its enum integer. A list without
            // that item is left untouched. Otherwise the item's enabled state follows the
            // configuration.
            var purchaseOrderItem = SalesOrderMethodsRadioButtonList.Items.FindByValue(((int)Global.SalesOrderMethodType.PurchaseOrder).ToString());
            if (purchaseOrderItem != null)
                purchaseOrderItem.Enabled = Configuration.SalesOrderMethodsPurchaseOrderActive;
        }

        private void ChangeSalesOrderMethod()
        {
            // List values are the enum integers as text, so the comparison is a string comparison.
            // Any other selection, including none, shows the payment methods.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)Global.SalesOrderMethodType.PurchaseOrder).ToString())
                SetPurchaseOrderVisible();
            else
                SetPaymentMethodsVisible();
        }

        private void AddPurchaseOrderMethodSalesPayment()
        {
            ChangeSalesOrderMethod();
        }

        private void SetPaymentViewVisibility()
        {
            ChangeSalesOrderMethod();
        }

        private void BindPaymentMethods()
        {
            LoadPayments();
        }

        private void DisplayPaymentMethods()
        {
            LoadPayments();
        }

        private void DisplayPaymentMethodsSection()
        {
            LoadPayments();
        }

        private void UpdateSalesPaymentMethods()
        {
            LoadPayments();
        }

        private void BindSalesPayments()
        {
            // Points are refreshed before the voucher every time payments are bound.
            UpdateRewardsPoint();
            UpdateVoucher();
        }

        private void DisplaySalesPaymentList()
        {
            BindSalesPayments();
        }

        private void DisplaySalesPayments()
        {
            BindSalesPayments();
        }

        private void UpdateSalesPayments()
        {
            // The page's list is written to the session before rebinding, so later requests read
            // the same payments.
            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
            BindSalesPayments();
        }

        private void UpdatePayment()
        {
            UpdateSalesPayments();
        }

        /// <summary>
        /// Empties the points and voucher entry fields of the payment form.
        /// </summary>
        private void UpdateSalesPaymentAddForm()
        {
            RedeemRewardsPointDnnNumericTextBox.Value = null;
            VoucherCodeTextBox.Text = "";
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The script files and client helpers of the storefront theme.
        /// </summary>
        private static class ThemePaths
        {
            /// <summary>
            /// Built as a compile-time constant from the module folder constant, so it moves with
            /// that folder.
            /// </summary>
            public const string ScriptsUtilFile = Global.FilePaths.ModuleFolder + "App_Themes/SolmeTec/Images/Storefront/Core.js";
        }

        private static class ThemeSupport
        {
            /// <summary>
            /// A client function that sets an element's background image, for template markup.
            /// </summary>
            public static string EmitClientBackgroundImageHelpers()
            {
                // The helper is emitted as plain JavaScript text. It does nothing when no element
                // has the given id.
                return "function rftbSetBackgroundImage(id, url) { var e = document.getElementById(id); if (e) { e.style.backgroundImage = 'url(' + url + ')'; } }";
            }
        }

        /// <summary>
        /// Sends the store's mails for an order of a portal.
        /// </summary>
        private static class EmailManager
        {
            public static void SendByPortal(string emailDefinition, int portalId, int salesOrderId, string locale)
            {
                // Configuration comes from the portal's cached copy, since this static method
                // holds no page state.
                var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalId);
                // Only the order receipt definition is handled, and only when receipt mails are on
                // for the portal. Any other definition returns without sending.
                if (emailDefinition != Global.EmailDefinition.OrderReceipt || !configuration.CommunicationSalesOrderReceiptEmailActive)
                    return;
                var salesOrder = new SalesOrderController().GetSalesOrder(salesOrderId);
                var salesPayments = SalesPaymentController.Instance.GetSalesPaymentsBySalesOrder(salesOrderId).ToList();
                // Orders without a UserID leave user null.
                var user = salesOrder.UserID.HasValue ? UserController.GetUserById(portalId, salesOrder.UserID.Value) : null;
                // The mail parts start empty and are filled by reference by the communication
                // controller.
                string from = "", to = "", bcc = "", subject = "", textBody = "", htmlBody = "";
                new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, portalId, ref from, ref to, ref bcc, ref subject, ref textBody, ref htmlBody);
                // An empty HTML body falls back to the text body in Text format. Otherwise the
                // HTML body is sent as HTML.
                Mail.SendMail(from, to, bcc, subject, string.IsNullOrEmpty(htmlBody) ? textBody : htmlBody, "", string.IsNullOrEmpty(htmlBody) ? "Text" : "HTML", "", "", "", "");
            }
        }

        #endregion
    }
}
