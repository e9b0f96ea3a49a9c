/*
 * Builds the payment step of a checkout page and turns what the shopper posted into order and
 * payment data, all kept in the fields this.salesOrderSet and this.salesPayments.
 * LocalSetupPaymentMethodRadioButtonList decides whether the rewards point and voucher panels show
 * and which payment method items stay in the list. Removed items are dropped, and the rest are
 * enabled or disabled. It then picks a selection and shows the detail panel that fits it.
 * LocalProcessPayment reads that list and builds one SalesPayment, copying billing details from
 * this.salesOrderSet, so it uses whatever LocalGetForm last wrote there. It stores the resulting
 * list through CartController. LocalSetSalesOrderShippingMethods maps the shipping choices from
 * the repeater onto the individual sales orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Methods

        /// <summary>
        /// Sets up the rewards point, voucher and payment method choices available for the order
        /// </summary>
        private void LocalSetupPaymentMethodRadioButtonList()
        {
            // The panel shows only if rewards points are on in general, rewards point payment is
            // on, and the controller reports the method as available for this order, payment list,
            // user, client address and portal. Because && short-circuits, the controller is asked
            // only when both configuration flags are true.
            RewardsPointPanel.Visible = Configuration.RewardsPointActive && Configuration.PaymentMethodsRewardsPointActive && Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.RewardsPoint, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
            if (RewardsPointPanel.Visible)
            {
                // Loads the user's rewards point record. A null result hides the panel through the
                // else branch below.
                RewardsPoint rewardsPoint = this.rewardsPointController.GetRewardsPointByUser(this.user.UserID);

                // All four tests must pass before redemption is offered. For example, with a
                // minimum of 100, an active record with 150 points passes, while 80 points or an
                // inactive status hides the panel.
                if (rewardsPoint != null && rewardsPoint.Status == (int)RewardsPointStatus.Active && rewardsPoint.Points > 0 && rewardsPoint.Points >= Configuration.RewardsPointRedeemMinPointQuantity)
                {
                    // A null expiry is treated as never expiring. Otherwise the points must still
                    // be valid at the current UTC time, and an expiry at or before now hides the
                    // panel.
                    DateTime? expiryDate = this.rewardsPointController.CalculateRewardsPointExpiry(rewardsPoint);
                    if (!expiryDate.HasValue || expiryDate > DateTime.UtcNow)
                    {
                        this.AvailableRewardsPointsLabel.Text = rewardsPoint.Points.ToString();
                        // The redeem box is limited to the range from the configured minimum to
                        // the points the user holds. For example, a minimum of 100 and a balance
                        // of 150 allow 100 to 150.
                        this.RedeemRewardsPointDnnNumericTextBox.MinValue = (double)Configuration.RewardsPointRedeemMinPointQuantity;
                        this.RedeemRewardsPointDnnNumericTextBox.MaxValue = (double)rewardsPoint.Points;
                    }
                    else
                    {
                        // The points have expired, so redemption is not offered even though the
                        // balance is large enough.
                        this.RewardsPointPanel.Visible = false;
                    }
                }
                else
                {
                    // Covers a missing record, an inactive status, zero points, or a balance below
                    // the redeem minimum.
                    this.RewardsPointPanel.Visible = false;
                }
            }

            // This check runs after every branch above, so it sees the final visibility. It
            // applies whether the panel was off from the start or was hidden by the balance or
            // expiry tests.
            if (!RewardsPointPanel.Visible)
            {
                // Drops any rewards point payment already in the list, so a redemption made
                // earlier does not stay applied once the option is no longer offered.
                this.salesPayments.RemoveAll(sp => sp.PaymentMethod == (int)PaymentMethodType.RewardsPoint);
            }

            // Vouchers depend on a single configuration flag plus the same availability check that
            // is used for rewards points.
            this.VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);

            if (!VoucherPanel.Visible)
            {
                // Drops any voucher payment already applied, just as the rewards point entries are
                // dropped above.
                this.salesPayments.RemoveAll(sp => sp.PaymentMethod == (int)PaymentMethodType.Voucher);
            }

            /* None */

            ListItem paymentMethodTypeNoneListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());

            // Each block below follows the same pattern. The item is found by the integer value of
            // its enum as a string, and a null result means the list markup has no such item. If
            // the method's configuration flag is off, the item is removed entirely. Otherwise it
            // stays visible, and the controller's availability answer decides whether it can be
            // chosen.
            if (paymentMethodTypeNoneListItem != null)
            {
                if (!Configuration.PaymentMethodsNoneActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeNoneListItem);
                }
                else
                {
                    // A disabled item still shows but cannot be selected, and the fallback
                    // selection below skips it.
                    paymentMethodTypeNoneListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.None, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Bank Account (ACH) */

            ListItem paymentMethodTypeBankAccountListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.BankAccount).ToString());

            // The configuration flag checked for this item is the ACH flag, while the list item is
            // keyed by PaymentMethodType.BankAccount.
            if (paymentMethodTypeBankAccountListItem != null)
            {
                if (!Configuration.PaymentMethodsACHActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeBankAccountListItem);
                }
                else
                {
                    paymentMethodTypeBankAccountListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.BankAccount, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Authorize.Net CIM */

            ListItem paymentMethodTypeAuthorizeNetCIMListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetCIM).ToString());

            // Choosing this item later shows PaymentProfilePanel and loads the stored profiles
            // through LocalSetupPaymentProfile.
            if (paymentMethodTypeAuthorizeNetCIMListItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetCIMActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeAuthorizeNetCIMListItem);
                }
                else
                {
                    paymentMethodTypeAuthorizeNetCIMListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetCIM, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Authorize.Net SIM */

            ListItem paymentMethodTypeAuthorizeNetSIMListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString());

            // Follows the same remove-or-enable rule as the other gateway items.
            if (paymentMethodTypeAuthorizeNetSIMListItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeAuthorizeNetSIMListItem);
                }
                else
                {
                    paymentMethodTypeAuthorizeNetSIMListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSIM, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Cash */

            ListItem paymentMethodTypeCashListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());

            // If Cash is turned off in configuration, its item is removed from the list rather
            // than disabled.
            if (paymentMethodTypeCashListItem != null)
            {
                if (!Configuration.PaymentMethodsCashActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeCashListItem);
                }
                else
                {
                    paymentMethodTypeCashListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Check */

            ListItem paymentMethodTypeCheckListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());

            // If Check is active, the controller decides whether its item can be chosen for this
            // order.
            if (paymentMethodTypeCheckListItem != null)
            {
                if (!Configuration.PaymentMethodsCheckActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeCheckListItem);
                }
                else
                {
                    paymentMethodTypeCheckListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Credit Card */

            ListItem paymentMethodTypeCreditCardListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());

            // Choosing this item later shows CreditCardPanel. LocalProcessPayment then validates
            // and encrypts the card fields.
            if (paymentMethodTypeCreditCardListItem != null)
            {
                if (!Configuration.PaymentMethodsCreditCardActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeCreditCardListItem);
                }
                else
                {
                    paymentMethodTypeCreditCardListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Dotpay */

            ListItem paymentMethodTypeDotpayListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Dotpay).ToString());

            // Follows the same pattern as the items above: removed when its flag is off, and
            // enabled by the controller otherwise.
            if (paymentMethodTypeDotpayListItem != null)
            {
                if (!Configuration.PaymentMethodsDotpayActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeDotpayListItem);
                }
                else
                {
                    paymentMethodTypeDotpayListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Dotpay, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* MasterCard IGS Hosted */

            ListItem paymentMethodTypeMasterCardIGSHostedListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MasterCardIGSHosted).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypeMasterCardIGSHostedListItem != null)
            {
                if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeMasterCardIGSHostedListItem);
                }
                else
                {
                    paymentMethodTypeMasterCardIGSHostedListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIGSHosted, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Mollie */

            ListItem paymentMethodTypeMollieListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypeMollieListItem != null)
            {
                if (!Configuration.PaymentMethodsMollieActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeMollieListItem);
                }
                else
                {
                    paymentMethodTypeMollieListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Money Order */

            ListItem paymentMethodTypeMoneyOrderListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypeMoneyOrderListItem != null)
            {
                if (!Configuration.PaymentMethodsMoneyOrderActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeMoneyOrderListItem);
                }
                else
                {
                    paymentMethodTypeMoneyOrderListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Payment Express */

            ListItem paymentMethodTypePaymentExpressListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PaymentExpress).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypePaymentExpressListItem != null)
            {
                if (!Configuration.PaymentMethodsPaymentExpressActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypePaymentExpressListItem);
                }
                else
                {
                    paymentMethodTypePaymentExpressListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PaymentExpress, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* PayFast */

            ListItem paymentMethodTypePayFastListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypePayFastListItem != null)
            {
                if (!Configuration.PaymentMethodsPayFastActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypePayFastListItem);
                }
                else
                {
                    paymentMethodTypePayFastListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* PayPal */

            ListItem paymentMethodTypePayPalListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypePayPalListItem != null)
            {
                if (!Configuration.PaymentMethodsPayPalActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypePayPalListItem);
                }
                else
                {
                    paymentMethodTypePayPalListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Paystation 3 Party */

            ListItem paymentMethodTypePaystation3PartyListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypePaystation3PartyListItem != null)
            {
                if (!Configuration.PaymentMethodsPaystation3PartyActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypePaystation3PartyListItem);
                }
                else
                {
                    paymentMethodTypePaystation3PartyListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Paystation3Party, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* PayU Business */

            ListItem paymentMethodTypePayUBusinessListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayUBusiness).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypePayUBusinessListItem != null)
            {
                if (!Configuration.PaymentMethodsPayUBusinessActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypePayUBusinessListItem);
                }
                else
                {
                    paymentMethodTypePayUBusinessListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayUBusiness, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Sage Pay Form */

            ListItem paymentMethodTypeSagePayFormListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SagePayForm).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypeSagePayFormListItem != null)
            {
                if (!Configuration.PaymentMethodsSagePayFormActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeSagePayFormListItem);
                }
                else
                {
                    paymentMethodTypeSagePayFormListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SagePayForm, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Suomen Verkkomaksut */

            ListItem paymentMethodTypeSuomenVerkkomaksutListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypeSuomenVerkkomaksutListItem != null)
            {
                if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeSuomenVerkkomaksutListItem);
                }
                else
                {
                    paymentMethodTypeSuomenVerkkomaksutListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SuomenVerkkomaksut, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Towah */

            ListItem paymentMethodTypeTowahListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypeTowahListItem != null)
            {
                if (!Configuration.PaymentMethodsTowahActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeTowahListItem);
                }
                else
                {
                    paymentMethodTypeTowahListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Towah, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Virtual Card Services Pay */

            ListItem paymentMethodTypeVirtualCardServicesPayListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.VirtualCardServicesPay).ToString());

            // Follows the same remove-or-enable rule as the other items.
            if (paymentMethodTypeVirtualCardServicesPayListItem != null)
            {
                if (!Configuration.PaymentMethodsVirtualCardServicesPayActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeVirtualCardServicesPayListItem);
                }
                else
                {
                    paymentMethodTypeVirtualCardServicesPayListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.VirtualCardServicesPay, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            /* Wire Transfer */

            ListItem paymentMethodTypeWireTransferListItem = this.PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());

            // This is the last item checked. After it, the list holds only items whose
            // configuration flag is on.
            if (paymentMethodTypeWireTransferListItem != null)
            {
                if (!Configuration.PaymentMethodsWireTransferActive)
                {
                    this.PaymentMethodRadioButtonList.Items.Remove(paymentMethodTypeWireTransferListItem);
                }
                else
                {
                    paymentMethodTypeWireTransferListItem.Enabled = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
                }
            }

            // All three detail panels are hidden first, so at most the one matching the current
            // selection is shown below. A panel from an earlier selection therefore never stays
            // visible.
            this.ACHPanel.Visible = false;
            this.CreditCardPanel.Visible = false;
            this.PaymentProfilePanel.Visible = false;

            // Counts only enabled items. Disabled ones still sit in the list but cannot be paid
            // with.
            if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).Any())
            {
                // If nothing is selected, or the selected item has just been disabled, the first
                // enabled item in list order is chosen instead. For example, if None is disabled
                // and Check and CreditCard are enabled with no selection, Check is selected.
                if (this.PaymentMethodRadioButtonList.SelectedIndex == -1 || !this.PaymentMethodRadioButtonList.SelectedItem.Enabled)
                {
                    this.PaymentMethodRadioButtonList.SelectedValue = this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).First().Value;
                }

                // The selected value is the enum's integer as text, so parsing it and mapping it
                // back gives the payment method type.
                var paymentMethodType = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue));

                // Only bank account, credit card and Authorize.Net CIM have detail panels. Every
                // other method leaves all three hidden.
                if (paymentMethodType == PaymentMethodType.BankAccount)
                {
                    this.ACHPanel.Visible = true;
                }
                else if (paymentMethodType == PaymentMethodType.CreditCard)
                {
                    this.CreditCardPanel.Visible = true;
                }
                else if (paymentMethodType == PaymentMethodType.AuthorizeNetCIM)
                {
                    this.PaymentProfilePanel.Visible = true;
                    // Profile setup runs only when CIM is the selected method.
                    this.LocalSetupPaymentProfile();
                }

                // The year list is cleared and rebuilt on every call, so items never pile up
                // across postbacks. It holds the current UTC year and the next nine years, Y
                // through Y+9.
                this.ExpirationYearDropDownList.Items.Clear();
                for (int i = 0; i < 10; i++)
                {
                    int year = DateTime.UtcNow.Year + i;
                    this.ExpirationYearDropDownList.Items.Add(new ListItem(year.ToString(), year.ToString()));
                }
            }
            else
            {
                // No method can be chosen. The error is shown only when the order method selection
                // equals Message_MoneyOut, and in every other case nothing is shown.
                if (this.SalesOrderMethodsRadioButtonList.SelectedValue == this.Message_MoneyOut)
                {
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                    // Both ordering buttons are hidden, so the shopper cannot go on without a
                    // payment method.
                    this.PlaceOrderLinkButton.Visible = false;
                    this.RequestQuoteLinkButton.Visible = false;
                }
            }
        }

        /// <summary>
        /// Validates and creates the sales payment from the form
        /// </summary>
        private void LocalProcessPayment()
        {
            // On the first, non-postback request that carries the payment return action query key,
            // the stored payments are left exactly as they are. On postbacks this key has no
            // effect.
            if (!this.IsPostBack && !String.IsNullOrEmpty(this.Request.QueryString[QueryStringKeys.PaymentReturnAction]))
            {
                return;
            }

            // A payment is built only when the order method selection equals Message_MoneyOut. Any
            // other selection goes to the else branch and clears all payments, vouchers and
            // rewards points included.
            if (this.SalesOrderMethodsRadioButtonList.SelectedValue == this.Message_MoneyOut)
            {
                // If no payment method is enabled, neither the list nor the session is changed.
                if (this.PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).Any())
                {
                    // Every call creates a new payment with a fresh GUID. All three dates are
                    // taken from UTC now, in separate calls.
                    SalesPayment salesPayment = new SalesPayment();

                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                    salesPayment.PaymentDate = DateTime.UtcNow;
                    salesPayment.CreateDate = DateTime.UtcNow;
                    salesPayment.UpdateDate = DateTime.UtcNow;

                    salesPayment.Origin = (int)SalesPaymentOrigin.Default;

                    // The amount starts at zero, and nothing in this method sets it afterwards.
                    salesPayment.Amount = decimal.Zero;

                    // The billing fields are copied from the sales order set, not from the text
                    // boxes, so they hold whatever LocalGetForm last assigned there.
                    salesPayment.FirstName = this.salesOrderSet.BillingFirstName;
                    salesPayment.LastName = this.salesOrderSet.BillingLastName;
                    salesPayment.Company = this.salesOrderSet.BillingCompany;
                    salesPayment.Street = this.salesOrderSet.BillingStreet;
                    salesPayment.City = this.salesOrderSet.BillingCity;
                    salesPayment.SubdivisionCode = this.salesOrderSet.BillingSubdivisionCode;
                    salesPayment.PostalCode = this.salesOrderSet.BillingPostalCode;
                    salesPayment.CountryCode = this.salesOrderSet.BillingCountryCode;
                    salesPayment.Phone = this.salesOrderSet.BillingPhone;
                    salesPayment.Email = this.salesOrderSet.BillingEmail;
                    salesPayment.UserHostAddress = this.Request.UserHostAddress;

                    // Int32.Parse throws a FormatException if the list has no selection, because
                    // its SelectedValue is then an empty string.
                    salesPayment.PaymentMethod = Int32.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
                    // The gateway is looked up from the chosen method and the current portal.
                    salesPayment.PaymentGateway = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), this.PortalId);

                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.BankAccount)
                    {
                        // Bank details are taken from the text boxes as entered, and the account
                        // type is parsed as an integer from the drop-down list.
                        salesPayment.InstitutionName = this.InstitutionNameTextBox.Text;
                        salesPayment.InstitutionNumber = this.InstitutionNumberTextBox.Text;
                        salesPayment.AccountType = Int32.Parse(this.AccountTypeDropDownList.SelectedValue);

                        // The account number is stored only in encrypted form, using the
                        // configured encryption key. Only its last four characters are kept in
                        // readable form, as the hint.
                        salesPayment.AccountNumber = SymmetricStringCrypt.Encrypt(this.AccountNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                        // Remove(0, length - 4) keeps the last four characters. For example,
                        // "123456789" has length 9, so Remove(0, 5) gives "6789". An input of four
                        // characters or fewer gives an empty hint.
                        salesPayment.PaymentHint = this.AccountNumberTextBox.Text.Length > 4 ? this.AccountNumberTextBox.Text.Remove(0, this.AccountNumberTextBox.Text.Length - 4) : "";
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        // Every occurrence of Message_Spaces is removed before the number is
                        // validated, encrypted and cut down to a hint.
                        string creditCardNumber = this.CreditCardNumberTextBox.Text.Replace(this.Message_Spaces, "");

                        if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(creditCardNumber))
                        {
                            // Throwing here stops the method before the payment list or the
                            // session is touched, so the earlier payments stay as they were.
                            throw new ArgumentException(this.Message_CheckPaymentFormValidationError);
                        }

                        salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // Works like the account hint: the last four digits, or empty when the
                        // number is four characters or shorter.
                        salesPayment.CreditCardHint = creditCardNumber.Length > 4 ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "";

                        // The verification number and both expiry parts are each encrypted with
                        // the same key, using the drop-down values as raw strings.
                        salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(this.ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(this.ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM && this.PaymentProfileRadioButtonList.SelectedValue != "")
                    {
                        // The profile value has the form "profile|payment". For example, "A|B"
                        // becomes ProfileNumber "A" and PaymentNumber "B". A value without '|'
                        // makes index 1 throw. When CIM is chosen with no profile selected, this
                        // branch is skipped and the payment carries no profile numbers.
                        string[] paymentProfileNumbers = this.PaymentProfileRadioButtonList.SelectedValue.Split('|');

                        salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(paymentProfileNumbers[0], Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentProfileNumbers[1], Configuration.DecryptedSecurityEncryptionKey);
                        // The hint shown to the shopper is the item's display text, and it is not
                        // encrypted.
                        salesPayment.PaymentHint = this.PaymentProfileRadioButtonList.SelectedItem.Text;
                    }

                    // Only the first payment that is neither a voucher nor a rewards point payment
                    // is replaced. Voucher and rewards point entries stay, so the list can hold
                    // one main payment alongside them.
                    SalesPayment currentSalesPayment = this.salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.Voucher && p.PaymentMethod != (int)PaymentMethodType.RewardsPoint).FirstOrDefault();

                    if (currentSalesPayment != null)
                    {
                        this.salesPayments.Remove(currentSalesPayment);
                    }

                    this.salesPayments.Add(salesPayment);

                    // The whole list, not just the new payment, is written to the cart session for
                    // this portal.
                    CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                }
            }
            else
            {
                // The payment list is emptied and the empty list is stored in the session, so no
                // earlier payment carries over.
                this.salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);                
            }
        }

        /// <summary>
        /// Get form values and assign them to the sales order set
        /// </summary>
        private void LocalGetForm()
        {
            /* SalesOrderSet */
            this.salesOrderSet.UserHostAddress = this.Request.UserHostAddress;
            // Name, address, phone and email fields are copied exactly as typed, with no trimming.
            this.salesOrderSet.BillingFirstName = this.BillingFirstNameTextBox.Text;
            this.salesOrderSet.BillingLastName = this.BillingLastNameTextBox.Text;
            this.salesOrderSet.BillingCompany = this.BillingCompanyTextBox.Text;
            this.salesOrderSet.BillingStreet = this.BillingStreetTextBox.Text;
            this.salesOrderSet.BillingCity = this.BillingCityTextBox.Text;
            // An empty selection is stored as null, not as an empty string.
            this.salesOrderSet.BillingSubdivisionCode = this.BillingSubdivisionDropDownList.SelectedValue == "" ? null : this.BillingSubdivisionDropDownList.SelectedValue;
            // Trim and ToUpper() normalise the postal code. ToUpper() without arguments uses the
            // current culture, so for example " ab1 2cd " becomes "AB1 2CD".
            this.salesOrderSet.BillingPostalCode = this.BillingPostalCodeTextBox.Text.Trim().ToUpper();
            this.salesOrderSet.BillingCountryCode = this.BillingCountryDropDownList.SelectedValue;
            this.salesOrderSet.BillingPhone = this.BillingPhoneTextBox.Text;
            this.salesOrderSet.BillingEmail = this.BillingEmailTextBox.Text;

            // The tax number is normalised in the same way as the postal codes.
            this.salesOrderSet.BusinessTaxNumber = this.BusinessTaxNumberTextBox.Text.Trim().ToUpper();

            this.salesOrderSet.ShippingFirstName = this.ShippingFirstNameTextBox.Text;
            this.salesOrderSet.ShippingLastName = this.ShippingLastNameTextBox.Text;
            this.salesOrderSet.ShippingCompany = this.ShippingCompanyTextBox.Text;
            this.salesOrderSet.ShippingStreet = this.ShippingStreetTextBox.Text;
            this.salesOrderSet.ShippingCity = this.ShippingCityTextBox.Text;
            // As on the billing side, an empty shipping subdivision becomes null.
            this.salesOrderSet.ShippingSubdivisionCode = this.ShippingSubdivisionDropDownList.SelectedValue == "" ? null : this.ShippingSubdivisionDropDownList.SelectedValue;
            // Normalised the same way as the billing postal code.
            this.salesOrderSet.ShippingPostalCode = this.ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            this.salesOrderSet.ShippingCountryCode = this.ShippingCountryDropDownList.SelectedValue;
            this.salesOrderSet.ShippingPhone = this.ShippingPhoneTextBox.Text;
            this.salesOrderSet.ShippingEmail = this.ShippingEmailTextBox.Text;
            // Stores the name of the current thread's culture, such as "en-US".
            this.salesOrderSet.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
        }

        /// <summary>
        /// Update the sales order collection based on the selected shipping methods
        /// </summary>
        private void LocalSetSalesOrderShippingMethods()
        {
            /* Reset shipping methods */
            foreach (SalesOrder salesOrder in this.salesOrderSet.SalesOrders)
            {
                // Every order is cleared first, so an order whose list has no selection ends up
                // with no shipping method. A choice from an earlier postback does not linger.
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
            }

            // Collects every RadioButtonList nested anywhere under the repeater, whatever its
            // depth.
            List<RadioButtonList> radioButtonLists = new List<RadioButtonList>();

            Util.FindControlsRecursiveByMatchingType<RadioButtonList>(radioButtonLists, this.ShippingMethodRepeater);

            foreach (RadioButtonList radioButtonList in radioButtonLists)
            {
                // Lists with no selection are skipped, so their orders keep the null values set
                // above.
                if (radioButtonList.SelectedValue != "")
                {
                    // Each value has the form "salesOrderID|shippingMethodID". For example, "12|3"
                    // gives order 12 and method 3. A non-numeric part makes int.Parse throw.
                    int salesOrderID = int.Parse(radioButtonList.SelectedValue.Split('|')[0]);
                    int shippingMethodID = int.Parse(radioButtonList.SelectedValue.Split('|')[1]);

                    // If the ID does not match any order in the set, FirstOrDefault returns null
                    // and the value is ignored.
                    SalesOrder salesOrder = this.salesOrderSet.SalesOrders.Where(so => so.SalesOrderID == salesOrderID).FirstOrDefault();

                    // Orders that do not require shipping stay without a shipping method even when
                    // a value was posted for them.
                    if (salesOrder != null && salesOrder.RequireShipping)
                    {
                        ShippingMethod shippingMethod = new ShippingMethodController().GetShippingMethod(shippingMethodID);

                        // Both values come from the loaded shipping method rather than from the
                        // posted text. The universal service name is stored next to the ID.
                        salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                        salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
                    }
                }
            }
        }

        #endregion
    }
}
