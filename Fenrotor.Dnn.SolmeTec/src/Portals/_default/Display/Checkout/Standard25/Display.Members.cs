using System;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>The template's client script and the texts it reads.</summary>
        private static class CheckoutConstants
        {
            public const string file_ViewModel = "~/DesktopModules/SolmeTec/Portals/_default/Display/Checkout/Standard25/Checkout.js";
            public const string js_ContextVariables = "window.checkout = window.checkout || {};";
        }

        /// <summary>Subdivision names: the portal's region list entry where it has one.</summary>
        private static class DataCache
        {
            public static string PrioritizeRegion(string name, string regionName)
            {
                return string.IsNullOrEmpty(regionName) ? name : regionName;
            }
        }

        #region Steps

        /// <summary>The billing and shipping step: the profile's address, then what the order already holds.</summary>
        private void EnableCheckoutSteps()
        {
            PopulatePageControls();
            SetupCheckoutForm();
        }

        /// <summary>Back to the billing and shipping step.</summary>
        private void Billing()
        {
            SetupCheckoutForm();
        }

        /// <summary>The review and payment step.</summary>
        private void ShowStepPayment()
        {
            StartOrderPlacement();
        }

        private void ShowSalesPaymentPanel(bool show)
        {
            PaymentPanel.Visible = show;
            BindSalesPayments();
        }

        private void PaymentMethodsSetupTab()
        {
            ShowPaymentMethodsPanel();
        }

        private void PurchaseOrderMethodsSetupTab()
        {
            HidePaymentMethodsPanel();
        }

        /// <summary>
        /// Place order is offered while the order can be checked out; a quote is requested instead
        /// for quoted products. Otherwise the reason is shown and both buttons are hidden.
        /// </summary>
        private void PrepareTermsAndConditions()
        {
            System.Xml.Linq.XElement message = null;
            bool available = salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref message);
            PlaceOrderLinkButton.Visible = available && !salesOrderSet.HasQuotedProduct;
            RequestQuoteLinkButton.Visible = available && salesOrderSet.HasQuotedProduct;
            if (!available && !string.IsNullOrEmpty(ContentLocale.GetValue(message)))
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ContentLocale.GetValue(message), ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// A card payment kept from a stored profile is placed again with that profile (see
        /// ProcessPayment): its numbers go to the hidden fields.
        /// </summary>
        private void PreparePaymentItem()
        {
            SalesPayment stored = salesPayments.FirstOrDefault(p => p.PaymentMethod == (int)PaymentMethodType.CreditCard && !string.IsNullOrEmpty(p.ProfileNumber) && !string.IsNullOrEmpty(p.PaymentNumber));
            ProfileNumberHiddenField.Value = stored == null ? "" : SymmetricStringCrypt.Decrypt(stored.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
            PaymentNumberHiddenField.Value = stored == null ? "" : SymmetricStringCrypt.Decrypt(stored.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);
            PaymentHintHiddenField.Value = stored == null ? "" : stored.CreditCardHint;
        }

        #endregion

        #region Forms to the order

        private void UpdateSalesPaymentFromPaymentForm()
        {
            SaveSalesPayment();
        }

        private void UpdateSalesOrderSetFromAddressForm()
        {
            SaveSalesOrderSetAddresses();
        }

        private void UpdateSalesOrderSetFromShippingMethodForm()
        {
            SaveShippingMethods();
        }

        /// <summary>The payment methods panel follows the order method chosen.</summary>
        private void UpdateSalesOrderSetFromSalesOrderMethodForm()
        {
            PaymentMethodsPanel.Visible = SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment;
            salesOrderSet.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;
        }

        /// <summary>Totals follow the payments chosen; the order is stored.</summary>
        private void UpdateSalesOrderSetFromPaymentMethodForm()
        {
            RecalculateSalesOrderSet();
        }

        private void UpdateSalesOrderSet()
        {
            SaveSalesOrderSetAddresses();
            SaveShippingMethods();
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        private void BindCountriesAndSubdivisions()
        {
            SaveSalesOrderSetAddresses();
        }

        private void ApplyShippingMethods()
        {
            SaveShippingMethods();
        }

        private void FillSalesOrder()
        {
            HandleNewPageLoad();
        }

        /// <summary>The payment chosen is kept and the order stored with it.</summary>
        private void SaveSalesOrder()
        {
            SaveSalesPayment();
            salesOrderController.Update(salesOrderSet.SalesOrder);
        }

        /// <summary>Review order: the addresses are checked (a refused address throws) and applied.</summary>
        private void ProcessSalesOrder()
        {
            InvokeAddressValidation();
            UpdateSalesOrderSet();
        }

        /// <summary>The order filled from the forms is priced again and the payment step shown.</summary>
        private void ProcessPaymentButton()
        {
            RecalculateSalesOrderSet();
            StartOrderPlacement();
        }

        /// <summary>One-page checkout: the forms go to the order; false when an address stops it.</summary>
        private bool Save()
        {
            if (!InvokeAddressValidation())
            {
                return false;
            }
            ProcessCustomer();
            SaveSalesPayment();
            return true;
        }

        /// <summary>Totals are taken again with the payments saved, before the payment is processed.</summary>
        private void Redirect()
        {
            RecalculateSalesOrderSet();
        }

        /// <summary>Places the order: the payment is processed, the mails sent and the visitor sent on.</summary>
        private void SendEmail(bool timeoutHasExpired)
        {
            ProcessPayment(timeoutHasExpired);
        }

        #endregion

        #region Addresses

        private void CopyBillingAddressToShipping()
        {
            RefreshUIAndData();
        }

        private void InitializeShippingForm()
        {
            RefreshUIAndData();
        }

        private void SetShippingAddressSameAsBilling()
        {
            SameAsBillingCheckBox.Checked = true;
            ShippingAddressPanel.Visible = false;
            RefreshUIAndData();
        }

        /// <summary>The addresses go to the order and the shipping methods are rated for them.</summary>
        private void CopyShippingAddressToPayment()
        {
            ShipToNewAddress();
        }

        private void SetupPaymentForm()
        {
            ShipToNewAddress();
        }

        private void FillShippingMethodRepeater()
        {
            ShipToNewAddress();
        }

        private void SetBillingAndShippingInformation()
        {
            SaveSalesOrderSetAddresses();
        }

        private void LoadUserAddressBook()
        {
            BillingUserAddressDropDownListControl.Populate(UserId);
            ShippingUserAddressDropDownListControl.Populate(UserId);
        }

        private void CreateUserAddress(int userID, string firstName, string lastName, string company, string street, string city,
            string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            UpdateUserAddress(userID, firstName, lastName, company, street, city, countryCode, subdivisionCode, postalCode, email, phone);
        }

        /// <summary>A reward-point payment carries the address of the order's other payment.</summary>
        private void CopyPaymentAddressToRewardsPoint()
        {
            SalesPayment payment = salesPayments.FirstOrDefault(p => p.PaymentMethod != Global.PaymentMethods.Points && p.PaymentMethod != Global.PaymentMethods.Voucher);
            if (payment == null)
            {
                return;
            }
            foreach (SalesPayment points in salesPayments.Where(p => p.PaymentMethod == Global.PaymentMethods.Points))
            {
                points.FirstName = payment.FirstName;
                points.LastName = payment.LastName;
                points.Company = payment.Company;
                points.Street = payment.Street;
                points.City = payment.City;
                points.SubdivisionCode = payment.SubdivisionCode;
                points.PostalCode = payment.PostalCode;
                points.CountryCode = payment.CountryCode;
                points.Phone = payment.Phone;
                points.Email = payment.Email;
            }
            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
        }

        #endregion

        #region Totals, coupons, payments

        private void RefreshSalesOrderSet()
        {
            RecalculateSalesOrderSet();
        }

        private void CalculateOrder()
        {
            RecalculateSalesOrderSet();
        }

        private void ProcessCartList()
        {
            RecalculateSalesOrderSet();
        }

        /// <summary>Payments above what is due are dropped before the totals are taken.</summary>
        private void CalculateSalesPayments()
        {
            CheckSalesPayments();
        }

        private void DisplaySalesOrderSubTotal()
        {
            RecalculateSalesOrderSet();
        }

        private void DisplaySalesOrderSummary()
        {
            LoadData();
        }

        private void DisplaySalesLineItemCollection()
        {
            LoadData();
        }

        private void SetSalesOrderSetSummary()
        {
            LoadData();
        }

        private void UpdateTotalLabels()
        {
            LoadData();
        }

        private void BindPromotions()
        {
            LoadData();
        }

        private void BindCoupons()
        {
            GenerateCouponMarkup();
        }

        private void LoadSalesOrderCoupon()
        {
            GenerateCouponMarkup();
        }

        private void SetSalesOrderCoupon()
        {
            GenerateCouponMarkup();
        }

        private void ProcessCouponCodes()
        {
            GenerateCouponMarkup();
        }

        private void BindSalesPayments()
        {
            BindRewardPointPayments();
            BindVoucherPayments();
        }

        private void DisplaySalesPayment()
        {
            BindSalesPayments();
        }

        private void DisplayRewardsPoint()
        {
            BindRewardPointPayments();
        }

        private void DisplayPaymentMethod()
        {
            BindPaymentMethods();
        }

        private void SetupPaymentMethodRadioButtonList()
        {
            BindPaymentMethods();
        }

        private void DeleteRewardsPointSalesPayment()
        {
            salesPayments.RemoveAll(p => p.PaymentMethod == Global.PaymentMethods.Points);
            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
        }

        private void SetupAvailablePaymentProfiles()
        {
            FillPaymentProfileRadioButtonList();
        }

        private void BindPaymentProfiles()
        {
            FillPaymentProfileRadioButtonList();
        }

        /// <summary>Months 01-12 and ten years from this one.</summary>
        private void SetupExpirationDropDownLists()
        {
            ExpirationMonthDropDownList.Items.Clear();
            for (int month = 1; month <= 12; month++)
            {
                ExpirationMonthDropDownList.Items.Add(new ListItem(month.ToString("00"), month.ToString("00")));
            }
            ExpirationYearDropDownList.Items.Clear();
            for (int i = 0; i < 10; i++)
            {
                string year = (DateTime.UtcNow.Year + i).ToString();
                ExpirationYearDropDownList.Items.Add(new ListItem(year, year));
            }
        }

        private void SetupAccountTypeDropDownList()
        {
            AccountTypeDropDownList.Items.Clear();
            foreach (Fenrotor.Gateway.AccountType accountType in Enum.GetValues(typeof(Fenrotor.Gateway.AccountType)))
            {
                AccountTypeDropDownList.Items.Add(new ListItem(accountType.ToString(), ((int)accountType).ToString()));
            }
        }

        #endregion

        #region Messages

        // After a voucher is added: the payments, the totals and the payment methods still
        // available are shown again.

        private void SetInformationMessagePlaceHolder()
        {
            BindVoucherPayments();
        }

        private void SetPaymentAddressMessagePlaceHolder()
        {
            BindRewardPointPayments();
        }

        private void SetPaymentSummaryMessagePlaceHolder()
        {
            LoadData();
        }

        private void SetPromotionAlertMessagePlaceHolder()
        {
            BindPaymentMethods();
        }

        #endregion
    }
}
