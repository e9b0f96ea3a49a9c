/*
 * Drives the payment, billing and shipping steps of a checkout control by working on two shared
 * fields, salesOrderSet and salesPayments. BindControl decides which payment choices the customer
 * sees, drops rewards point or voucher payments whose panels end up hidden, and makes sure an
 * enabled payment method is selected. ApplySalesOrderSet copies the posted billing and shipping
 * fields into salesOrderSet. ApplySalesOrderPayment builds a payment from the selected method and
 * stores the payment list in the session through CartController. ApplySalesOrderSet has to run
 * before ApplySalesOrderPayment for the new payment to carry the current billing name and address.
 * ProcessShipping writes the shipping method chosen in each repeater row onto the matching sales
 * order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Transactions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Framework.Providers;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Rebuilds the payment part of the form from configuration and from SalesPaymentController
        /// availability checks. Depending on the case, it also trims salesPayments, picks a default
        /// payment method, toggles the method-specific panels and, when nothing can be paid with on
        /// a place-order checkout, hides both submit buttons.
        /// </summary>
        private void BindControl()
        {
            // All three conditions must hold, and && short-circuits, so the availability call is
            // skipped whenever either configuration switch is off.
            RewardsPointPanel.Visible = Configuration.RewardsPointActive
                && Configuration.PaymentMethodsRewardsPointActive
                && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.RewardsPoint,
                    salesOrderSet, salesPayments, UserInfo, Request.UserHostAddress, PortalId);

            // A visible panel can still be hidden below when the user's points cannot be redeemed,
            // so the panel's final state is only known after this block.
            if (RewardsPointPanel.Visible)
            {
                var rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);

                // A null expiry from CalculateRewardsPointExpiry is treated as DateTime.MaxValue,
                // so a balance without an expiry never counts as expired. Example: 500 approved
                // points with a minimum of 100 pass, while 80 points, or any balance that is not
                // approved, hide the panel.
                if (rewardsPoint != null && rewardsPoint.Status == (int)RewardsPointStatus.Approved && rewardsPoint.Points > 0 &&
                    rewardsPoint.Points >= Configuration.RewardsPointRedeemMinPointQuantity &&
                    rewardsPointController.CalculateRewardsPointExpiry(rewardsPoint)
                        .GetValueOrDefault(DateTime.MaxValue) > DateTime.UtcNow)
                {
                    // Shows the full balance that can be redeemed.
                    AvailableRewardsPointsLabel.Text = rewardsPoint.Points
                        .ToString();
                    // The redeem box is bounded by the configured minimum and the balance. With a
                    // minimum of 100 and 500 points, it accepts 100 to 500.
                    RedeemRewardsPointDnnNumericTextBox.MinValue = Configuration
                        .RewardsPointRedeemMinPointQuantity;
                    RedeemRewardsPointDnnNumericTextBox.MaxValue = (double)rewardsPoint.Points;
                }
                else
                {
                    RewardsPointPanel.Visible = false;
                }
            }

            // Runs after the final visibility decision, so a rewards point payment picked on an
            // earlier request is dropped whenever redemption is no longer offered. The voucher
            // check and every later availability call then receive the trimmed list.
            if (!RewardsPointPanel.Visible)
            {
                // RemoveAll works in place on the shared list, so ApplySalesOrderPayment and
                // anything else that reads salesPayments later in the request see the same
                // removal.
                salesPayments.RemoveAll(salesPayment => salesPayment.PaymentMethod == (int)PaymentMethodType.RewardsPoint);
            }

            // Vouchers have no RewardsPointActive-style master switch, only the payment-method
            // switch and the availability check.
            VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive
                && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher,
                    salesOrderSet, salesPayments, UserInfo, Request.UserHostAddress, PortalId);

            // Same rule as for rewards points: an existing voucher payment is discarded whenever
            // the voucher panel is hidden.
            if (!VoucherPanel.Visible)
            {
                salesPayments.RemoveAll(salesPayment => salesPayment.PaymentMethod == (int)PaymentMethodType.Voucher);
            }

            // Every payment method below follows one pattern. If its list item is absent, nothing
            // happens. If the method is switched off in configuration, the item is removed so it
            // is never rendered. Otherwise the item stays but is enabled only when
            // SalesPaymentController reports the method available for this order, these payments,
            // this user, this address and this portal.
            var listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());

            // FindByValue returns null when the markup has no item for this method, so each block
            // tolerates a list that holds only some of the methods.
            if (listItem != null)
            {
                // Removing differs from disabling: a removed item is never rendered, while a
                // disabled item still appears in the list but cannot be chosen.
                if (!Configuration.PaymentMethodsNoneActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    // The availability result receives the current salesPayments, including any
                    // rewards point or voucher payment that survived the steps above.
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.None, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetCIM).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetCIMActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.AuthorizeNetCIM, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.AuthorizeNetSIM, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCashActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Cash, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCheckActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Check, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsCreditCardActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.CreditCard, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Dotpay).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsDotpayActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Dotpay, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MasterCardIGSHosted).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.MasterCardIGSHosted, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMollieActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Mollie, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsMoneyOrderActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.MoneyOrder, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPayFastActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayFast, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPayPalActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayPal, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPaystation3PartyActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Paystation3Party, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayUBusiness).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsPayUBusinessActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayUBusiness, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SagePayForm).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsSagePayFormActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.SagePayForm, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.SuomenVerkkomaksut, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsTowahActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Towah, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.VirtualCardServicesPay).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsVirtualCardServicesPayActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.VirtualCardServicesPay, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());

            if (listItem != null)
            {
                if (!Configuration.PaymentMethodsWireTransferActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.WireTransfer, salesOrderSet, salesPayments, UserInfo,
                        Request.UserHostAddress, PortalId);
                }
            }

            // All three method-specific panels start hidden so that at most one is switched back
            // on for the selected method.
            CreditCardPanel.Visible = false;
            MolliePanel.Visible = false;
            PaymentProfilePanel.Visible = false;

            // Only enabled items count. If every item is disabled or removed, no method is
            // selected and the else branch decides whether checkout is blocked.
            if (PaymentMethodRadioButtonList.Items.Cast<ListItem>()
                .Where(m => m.Enabled).Any())
            {
                // SelectedIndex is checked first because SelectedItem is null when nothing is
                // selected, and the || short-circuit keeps .Enabled from being read on null.
                if (PaymentMethodRadioButtonList.SelectedIndex == -1 ||
                    !PaymentMethodRadioButtonList.SelectedItem.Enabled)
                {
                    // Falls back to the first enabled item in list order. This keeps
                    // ApplySalesOrderPayment from reading an empty or disabled selection.
                    PaymentMethodRadioButtonList.SelectedValue = PaymentMethodRadioButtonList.Items.Cast<ListItem>()
                        .Where(m => m.Enabled)
                        .First().Value;
                }

                // Item values are the enum's integer values written as text by the FindByValue
                // lookups above, so parsing them and converting back gives the PaymentMethodType.
                var paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType),
                    int.Parse(PaymentMethodRadioButtonList.SelectedValue));

                // Only credit card, payment profile and the method behind MolliePanel have extra
                // input panels; any other selection leaves all three hidden.
                if (paymentMethod == PaymentMethodType.CreditCard)
                {
                    CreditCardPanel.Visible = true;
                }
                else if (paymentMethod == PaymentMethodType.AuthorizeNetCIM)
                {
                    PaymentProfilePanel.Visible = true;
                    // The profile list is filled only when its panel is shown, so its contents
                    // exist just for this method.
                    BindPaymentProfileDropDownList();
                }
                else if (paymentMethod == PaymentMethodType.Mollie)
                {
                    MolliePanel.Visible = true;
                }

                // Clearing first keeps repeated binds on later postbacks from stacking duplicate
                // years.
                ExpirationYearDropDownList.Items.Clear();

                // Offers the current UTC year and the nine years after it as card expiry years,
                // with each item's text and value both set to the year number.
                for (int i = 0; i < 10; i++)
                {
                    var val = DateTime.UtcNow.Year + i;
                    ExpirationYearDropDownList.Items.Add(new ListItem(val.ToString(), val.ToString()));
                }
            }
            else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.PlaceOrder.ToString())
            {
                // Shown only for a place-order checkout, because an order cannot be placed without
                // a usable payment method. Other sales order methods get no message here.
                MessagePlaceHolder.Controls.Add(
                    Skin.GetModuleMessageControl(
                        null,
                        Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile),
                        ModuleMessage.ModuleMessageType.RedError)
                );

                // Hiding both buttons stops the form from being submitted while no payment method
                // exists.
                PlaceOrderLinkButton.Visible = false;
                RequestQuoteLinkButton.Visible = false;
            }
        }

        /// <summary>
        /// Turns the selected payment method into a zero-amount SalesPayment and swaps it into
        /// salesPayments, then writes the list back to the session. Any sales order method other
        /// than OptionalPayment empties the list instead.
        /// </summary>
        private void ApplySalesOrderPayment()
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.OptionalPayment.ToString())
            {
                // With no enabled method, nothing is added or replaced, and the session is left as
                // it was.
                if (PaymentMethodRadioButtonList.Items.Cast<ListItem>()
                    .Any(m => m.Enabled))
                {
                    // A fresh GUID and fresh timestamps are created on every call, so each submit
                    // replaces the previous method payment instead of updating it.
                    var salesPaymentNew = new SalesPayment();
                    salesPaymentNew.SalesPaymentGUID = Guid.NewGuid();
                    salesPaymentNew.PaymentDate = DateTime.UtcNow;
                    salesPaymentNew.CreateDate = DateTime.UtcNow;
                    salesPaymentNew.UpdateDate = DateTime.UtcNow;
                    salesPaymentNew.Origin = (int)SalesPaymentOrigin.Manual;
                    // The amount is left at zero here and is not computed from the order in this
                    // method.
                    salesPaymentNew.Amount = 0.0M;
                    // These billing fields come from salesOrderSet, not from the text boxes, so
                    // they only reflect the form if ApplySalesOrderSet has already run in this
                    // request.
                    salesPaymentNew.FirstName = salesOrderSet.BillingFirstName;
                    salesPaymentNew.LastName = salesOrderSet.BillingLastName;
                    salesPaymentNew.Company = salesOrderSet.BillingCompany;
                    salesPaymentNew.Street = salesOrderSet.BillingStreet;
                    salesPaymentNew.City = salesOrderSet.BillingCity;
                    salesPaymentNew.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                    salesPaymentNew.PostalCode = salesOrderSet.BillingPostalCode;
                    salesPaymentNew.CountryCode = salesOrderSet.BillingCountryCode;
                    salesPaymentNew.Phone = salesOrderSet.BillingPhone;
                    salesPaymentNew.Email = salesOrderSet.BillingEmail;
                    salesPaymentNew.UserHostAddress = Request.UserHostAddress;
                    // Parsing relies on BindControl having selected an enabled item. The Any check
                    // above ensures at least one enabled item exists.
                    salesPaymentNew.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    // The gateway is looked up from the method and the portal, so the same method
                    // can map to different gateways per portal.
                    salesPaymentNew.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPaymentNew.PaymentMethod), PortalId);

                    if (salesPaymentNew.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        // Spaces typed between digit groups are stripped before validation and
                        // storage, so "1234 5678" is handled as "12345678".
                        var creditCardNumber = CreditCardNumberTextBox.Text.Replace(" ", string.Empty);

                        if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(creditCardNumber))
                        {
                            // Throwing here happens before the list is changed, so an invalid card
                            // number leaves salesPayments and the session untouched.
                            throw new ArgumentException(Localization.GetString(LocalizedStrings.Message_CreditCardNumberInvalid));
                        }

                        // The number, verification code, expiry month and expiry year are each
                        // encrypted with the configured key before being stored on the payment.
                        salesPaymentNew.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // Keeps the last four characters as a readable hint: for "12345678",
                        // Remove(0, 4) leaves "5678". A number of four characters or fewer gets an
                        // empty hint.
                        salesPaymentNew.CreditCardHint = (creditCardNumber.Length > 4 ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : string.Empty);
                        salesPaymentNew.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                        salesPaymentNew.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        salesPaymentNew.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPaymentNew.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM)
                    {
                        // With no profile selected, the payment is still created, only without
                        // profile, payment number or hint.
                        if (PaymentProfileRadioButtonList.SelectedValue != string.Empty)
                        {
                            // The selected value must hold at least two '|'-separated parts: the
                            // first is stored as the profile number and the second as the payment
                            // number.
                            var pp = PaymentProfileRadioButtonList.SelectedValue.Split('|');

                            salesPaymentNew.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(pp[0], Configuration.DecryptedSecurityEncryptionKey);
                            salesPaymentNew.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(pp[1], Configuration.DecryptedSecurityEncryptionKey);
                            // The hint is the visible item text, stored unencrypted, while the two
                            // numbers above are encrypted.
                            salesPaymentNew.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                        }
                    }
                    else if (salesPaymentNew.PaymentMethod == (int)PaymentMethodType.Mollie)
                    {
                        // The selected institution is stored as it is, without encryption.
                        salesPaymentNew.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                    }

                    // Only the first payment that is neither reward points nor a voucher is
                    // replaced, so a reward points or voucher payment already in the list survives
                    // and is combined with the newly chosen method.
                    var salesPayment = salesPayments.Where(m => m.PaymentMethod != (int)PaymentMethodType.RewardsPoint && m.PaymentMethod != (int)PaymentMethodType.Voucher).FirstOrDefault();

                    // On the first submit no such payment exists yet, so the new one is simply
                    // added.
                    if (salesPayment != null)
                    {
                        salesPayments.Remove(salesPayment);
                    }

                    salesPayments.Add(salesPaymentNew);
                    // Writing the list back to the session lets later requests see the replaced
                    // payment.
                    CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                }
            }
            else
            {
                // Clear also drops any rewards point and voucher payments, unlike the replacement
                // above, so no payment of any kind survives when optional payment is not the
                // chosen method.
                salesPayments.Clear();
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
            }
        }

        /// <summary>
        /// Copies every billing and shipping input into salesOrderSet. It writes no session data
        /// itself, so the values last only as long as salesOrderSet does unless other code stores
        /// it.
        /// </summary>
        private void ApplySalesOrderSet()
        {
            // The client address is refreshed on each call, so it reflects the latest request.
            salesOrderSet.UserHostAddress = Request.UserHostAddress;
            salesOrderSet.BillingFirstName = BillingFirstNameTextBox.Text;
            salesOrderSet.BillingLastName = BillingLastNameTextBox.Text;
            salesOrderSet.BillingCompany = BillingCompanyTextBox.Text;
            salesOrderSet.BillingStreet = BillingStreetTextBox.Text;
            salesOrderSet.BillingCity = BillingCityTextBox.Text;
            // An unselected subdivision is stored as null rather than an empty string. The
            // shipping subdivision below follows the same rule.
            salesOrderSet.BillingSubdivisionCode = ((BillingSubdivisionDropDownList.SelectedValue == string.Empty) ? null : BillingSubdivisionDropDownList.SelectedValue);
            // Postal codes are trimmed and upper-cased, so " ab1 2cd " becomes "AB1 2CD". Inner
            // spaces are kept.
            salesOrderSet.BillingPostalCode = BillingPostalCodeTextBox.Text.Trim()
                .ToUpper();
            salesOrderSet.BillingCountryCode = BillingCountryDropDownList.SelectedValue;
            salesOrderSet.BillingPhone = BillingPhoneTextBox.Text;
            salesOrderSet.BillingEmail = BillingEmailTextBox.Text;
            // The business tax number gets the same trim and upper-case step as the postal codes.
            salesOrderSet.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim()
                .ToUpper();
            salesOrderSet.ShippingFirstName = ShippingFirstNameTextBox.Text;
            salesOrderSet.ShippingLastName = ShippingLastNameTextBox.Text;
            salesOrderSet.ShippingCompany = ShippingCompanyTextBox.Text;
            salesOrderSet.ShippingStreet = ShippingStreetTextBox.Text;
            salesOrderSet.ShippingCity = ShippingCityTextBox.Text;
            salesOrderSet.ShippingSubdivisionCode = ((ShippingSubdivisionDropDownList.SelectedValue == string.Empty) ? null : ShippingSubdivisionDropDownList.SelectedValue);
            salesOrderSet.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim()
                .ToUpper();
            salesOrderSet.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            salesOrderSet.ShippingPhone = ShippingPhoneTextBox.Text;
            salesOrderSet.ShippingEmail = ShippingEmailTextBox.Text;
            // The order takes the culture of the thread handling this request.
            salesOrderSet.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
        }

        /// <summary>
        /// Clears every order's shipping choice and then applies the method selected in each
        /// repeater row. An order with no selection, or one that does not require shipping, ends up
        /// with no shipping method.
        /// </summary>
        private void ProcessShipping()
        {
            // ToList is needed only to call ForEach. The reset happens before reading the
            // selections, so a choice from an earlier submit cannot linger.
            salesOrderSet.SalesOrders.ToList().ForEach(salesOrder =>
                {
                    salesOrder.ShippingMethodID = null;
                    salesOrder.ShippingUniversalServiceName = null;
                });

            var controlItems = new List<RadioButtonList>();
            // Gathers every RadioButtonList nested anywhere inside the repeater, with one list per
            // rendered row.
            Util.FindControlsRecursiveByMatchingType(controlItems, ShippingMethodRepeater);

            controlItems.ForEach(radioButtonList =>
                {
                    // A row with nothing selected is skipped, and its order keeps the null values
                    // set above.
                    if (radioButtonList.SelectedValue != string.Empty)
                    {
                        // Each value holds the order ID and the shipping method ID separated by
                        // '|'. For example, "17|3" targets order 17 with method 3. A non-numeric
                        // part makes int.Parse throw a FormatException.
                        var args = radioButtonList.SelectedValue.Split('|');

                        var salesOrderID = int.Parse(args[0]);
                        var shippingMethodID = int.Parse(args[1]);

                        // An ID that matches no order in salesOrderSet is ignored rather than
                        // treated as an error.
                        var salesOrder = salesOrderSet.SalesOrders.Where(m => m.SalesOrderID == salesOrderID).FirstOrDefault();

                        // Orders that do not require shipping stay without a method even if a
                        // value was posted for them.
                        if (salesOrder != null && salesOrder.RequireShipping)
                        {
                            // The method's ID and universal service name are copied from the
                            // looked-up record, not from the posted text.
                            var shippingMethod = new ShippingMethodController().GetShippingMethod(shippingMethodID);
                            salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                            salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
                        }
                    }
                });
        }
    }
}
