using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Values of the PaymentReturnAction query string: the gateway sends the buyer back with
        /// one of them and Page_Load reads it ("approved", "declined").
        /// </summary>
        private static class DnnPaymentReturnReturnAction
        {
            public const string Approved = "approved";
            public const string Failed = "declined";
        }

        #region Wizard

        /// <summary>
        /// A plain first visit: the form is set up at its first step.
        /// </summary>
        private void InitializeCheckoutWizardForm()
        {
            SetupCheckoutWizardForm();
        }

        /// <summary>
        /// Fills the address lists and fields (profile, then the order), the coupons and the
        /// vouchers, and opens the billing and shipping step.
        /// </summary>
        private void SetupCheckoutWizardForm()
        {
            LoadBillingAndShippingControls();
            LoadCoupons();
            BindData();
            ShowCheckoutWizardForm(Global.CheckoutWizardFormItemIndex.Wizard1);
        }

        /// <summary>
        /// Shows one step: Wizard2 is the place-order step, the order worked out again first;
        /// anything else the billing and shipping step with its shipping methods rated.
        /// </summary>
        private void ShowCheckoutWizardForm(string itemIndex)
        {
            if (itemIndex == Global.CheckoutWizardFormItemIndex.Wizard2)
            {
                CalculateOrder();
                PlaceOrderSection();
                BindDetails();
                BindData();
                ShowCheckoutWizardValidatingErrorMessages();
            }
            else
            {
                BillingAndShippingSection();
                GetShippingMethodList();
            }
        }

        private void NavigateToBillingAndShippingTab()
        {
            ShowCheckoutWizardForm(Global.CheckoutWizardFormItemIndex.Wizard1);
        }

        /// <summary>
        /// After the review: an order that may be checked out goes on to the place-order step;
        /// otherwise the buyer stays with the message ProcessOrder left.
        /// </summary>
        private void UpdatePageStatus()
        {
            if (PlaceOrderDnnRadButton.Enabled)
                ShowCheckoutWizardForm(Global.CheckoutWizardFormItemIndex.Wizard2);
        }

        #endregion

        #region Localization

        /// <summary>
        /// Sets each control's text (a validator's message) from the template's resource file
        /// under the control's ID; a control without an entry keeps its text.
        /// </summary>
        private void LocalizeTexts(params Control[] controls)
        {
            foreach (Control control in controls)
            {
                string text = Localization.GetString(control.ID, LocalResourceFile);
                if (string.IsNullOrEmpty(text))
                    continue;
                if (control is BaseValidator)
                    ((BaseValidator)control).ErrorMessage = text;
                else if (control is ITextControl)
                    ((ITextControl)control).Text = text;
                else if (control is IButtonControl)
                    ((IButtonControl)control).Text = text;
                else if (control is CheckBox)
                    ((CheckBox)control).Text = text;
                else if (control is LabelControl)
                    ((LabelControl)control).Text = text;
            }
        }

        private void Localize()
        {
            LocalizeCheckout();
            LocalizeCheckoutDetails();
            LocalizeTexts(ShippingMethodLabelControl);
        }

        private void LocalizeCheckout()
        {
            LocalizeTexts(ViewCartNavigationLinkButton, BillingAndShippingNavigationLinkButton, PlaceOrderNavigationLinkButton, ConfirmationNavigationLinkButton,
                AccountSectionLabel, AccountAnonymousWarningLabel, AccountRegistrationDnnRadButton, AccountLoginDnnRadButton,
                BillingSectionLabel, BillingFirstNameRequiredFieldValidator, BillingLastNameRequiredFieldValidator, BillingStreetRequiredFieldValidator,
                BillingStreetRegularExpressionValidator, BillingCityRequiredFieldValidator, BillingPostalCodeRequiredFieldValidator, BillingPhoneRequiredFieldValidator,
                BillingEmailRequiredFieldValidator, BillingEmailRegularExpressionValidator, SaveBillingUserAddressCheckBox, UpdateUserProfileCheckBox,
                OtherSectionLabel, ViewCartDnnRadButton, ReviewOrderDnnRadButton);
        }

        private void LocalizeCheckoutDetails()
        {
            LocalizeTexts(ShippingSectionLabel, SameAsBillingCheckBox, ShippingFirstNameRequiredFieldValidator, ShippingLastNameRequiredFieldValidator,
                ShippingStreetRequiredFieldValidator, ShippingStreetRegularExpressionValidator, ShippingCityRequiredFieldValidator,
                ShippingPostalCodeRequiredFieldValidator, ShippingPhoneRequiredFieldValidator, ShippingEmailRegularExpressionValidator, SaveShippingUserAddressCheckBox);
        }

        private void LocalizeCoupon()
        {
            LocalizeTexts(CouponLabelControl, AddCouponDnnRadButton);
        }

        private void LocalizeShippingInformation()
        {
            LocalizeTexts(ReviewOrderSectionLabel, ShippingLabelControl, HandlingLabelControl);
        }

        private void LocalizeBillingInformation()
        {
            LocalizeTexts(SubTotalLabelControl, TaxesLabelControl, TotalLabelControl, TotalDiscountLabelControl, TotalSalesOrderDetailDiscountLabelControl, ViewBillingDnnRadButton, PlaceOrderDnnRadButton);
        }

        private void LocalizeSalesOrderMethods()
        {
            LocalizeTexts(SalesOrderMethodsLabelControl, PurchaseOrderNumberLabelControl);
        }

        private void LocalizePaymentInformation()
        {
            LocalizeTexts(VoucherLabelControl, AddVoucherDnnRadButton, PaymentMethodLabelControl, CreditCardNumberRequiredFieldValidator, CreditCardRegularExpressionValidator,
                ExpirationYearRequiredFieldValidator, ExpirationYearRegularExpressionValidator, CreditCardVerificationNumberRequiredFieldValidator,
                CreditCardVerificationNumberRegularExpressionValidator, InstitutionNumberLabelControl);
        }

        #endregion

        #region Addresses

        private bool IsSupportedCountry(Country country)
        {
            return (Configuration.GeneralCountryAllowed ?? "").Contains(country.IsoAlpha2Code);
        }

        /// <summary>
        /// With "same as billing" the shipping fields follow the billing ones and are hidden.
        /// </summary>
        private void ToggleSameAsBilling()
        {
            ShippingAddressDetailsViewPanel.Visible = !SameAsBillingCheckBox.Checked;
            if (SameAsBillingCheckBox.Checked)
                CopyBillingToShipping();
        }

        private void CopyBillingAddressToShipping()
        {
            CopyBillingToShipping();
        }

        /// <summary>
        /// The shipping country followed the billing one: its methods are rated again.
        /// </summary>
        private void CopyBillingCountryToShippingMethod()
        {
            GetShippingMethodList();
        }

        /// <summary>
        /// Puts what the buyer entered on the order (see CreateSalesOrder).
        /// </summary>
        private void SyncBillingAndShippingDetails()
        {
            if (SameAsBillingCheckBox.Checked)
                CopyBillingToShipping();
            CreateSalesOrder();
        }

        /// <summary>
        /// The order takes the entered addresses and the buyer worked out by ProcessOrder.
        /// </summary>
        private void LoadSalesOrder()
        {
            CreateSalesOrder();
        }

        private void SaveUserAddress(int userID, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            AddShippingAddressIfNecessary(userID, firstName, lastName, company, street, city, countryCode, subdivisionCode, postalCode, email, phone);
        }

        /// <summary>
        /// The billing postal code is required only where the billing country has postal codes.
        /// </summary>
        private void SetUserProfileBillingValidations()
        {
            Country country = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            BillingPostalCodeRequiredFieldValidator.Enabled = country != null && country.HasPostalCodeSystem;
        }

        #endregion

        #region Shipping

        /// <summary>
        /// Rates the methods again for the address now entered; the choice is dropped.
        /// </summary>
        private void ResetShippingMethodListBox()
        {
            RateShipping();
        }

        /// <summary>
        /// Rates the methods again for the address now entered, keeping the chosen method (or the
        /// order's) where it is still offered.
        /// </summary>
        private void GetShippingMethodList()
        {
            CheckoutTemplate.RebindKeepingSelection(ShippingMethodDropDownList, RateShipping, salesOrder.ShippingMethodID?.ToString());
        }

        #endregion

        #region Coupons and payments

        private void BindCoupons()
        {
            LoadCoupons();
        }

        private void BindCouponCodes()
        {
            LoadCoupons();
        }

        private void UpdateSalesOrderMethodPanels()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
                ShowPaymentOptions();
            else
                ShowNoPaymentOptions();
        }

        private void UpdatePurchaseOrderPanels()
        {
            ShowNoPaymentOptions();
        }

        private void PopulatePaymentMethodsRadioButtonList()
        {
            BindPaymentMethods();
        }

        private void PopulatePaymentMethodDropDownList()
        {
            BindPaymentMethods();
        }

        /// <summary>
        /// The voucher list shows the payments now held.
        /// </summary>
        private void PopulatePayment()
        {
            BindData();
        }

        /// <summary>
        /// The inputs the chosen method's gateway needs.
        /// </summary>
        private void PopulateGateway()
        {
            ValidatePaymentControls();
        }

        /// <summary>
        /// The order's amounts (and the points it earns) are worked out again with the payments.
        /// </summary>
        private void PopulateRewardPoints()
        {
            CalculateOrder();
        }

        private void UpdateOrderSettlement()
        {
            BindDetails();
            ValidateOrderPage();
        }

        private void UpdatePaymentMethod()
        {
            CalculateOrder();
            BindDetails();
        }

        private void ValidatePaymentControls()
        {
            ConfigureCreditCardFields();
            ConfigureMollieFields();
        }

        /// <summary>
        /// The card fields are checked only while the card is the chosen payment; the expiry year
        /// starts at this year.
        /// </summary>
        private void ConfigureCreditCardFields()
        {
            bool creditCard = PaymentMethodsPanel.Visible && CreditCardPanel.Visible;
            foreach (BaseValidator validator in new BaseValidator[] { CreditCardNumberRequiredFieldValidator, CreditCardRegularExpressionValidator, ExpirationYearRequiredFieldValidator, ExpirationYearRegularExpressionValidator, CreditCardVerificationNumberRequiredFieldValidator, CreditCardVerificationNumberRegularExpressionValidator })
                validator.Enabled = creditCard;
            if (creditCard && ExpirationYearTextBox.Text == "")
                ExpirationYearTextBox.Text = DateTime.UtcNow.Year.ToString();
        }

        /// <summary>
        /// The institution list is filled in the template; the Mollie panel shows only when it
        /// holds one.
        /// </summary>
        private void ConfigureMollieFields()
        {
            MolliePanel.Visible = MolliePanel.Visible && InstitutionNumberDropDownList.Items.Count > 0;
        }

        private void ValidateOrderPage()
        {
            ShowCheckoutWizardValidatingErrorMessages();
        }

        #endregion
    }
}
