/*
 * Partial checkout display code that matches the payment form to store configuration and the
 * current order, and copies the buyer's form input into the shared sales order set and the session
 * payment list. RefreshData decides which rewards-point, voucher and payment-method controls are
 * shown or enabled. It also drops rewards-point and voucher payments that no longer apply from
 * salesPayments, and picks a selectable method. SaveSalesOrderData writes billing, shipping and
 * culture fields onto salesOrderSet, and SaveSalesOrderItemData clears each order's shipping
 * choice and then reapplies it from the shipping radio lists. SaveSalesPaymentData builds a
 * payment for the selected method, copying billing fields from salesOrderSet, so it reflects the
 * form only after SaveSalesOrderData has run; it also relies on the Enabled flags RefreshData set
 * on the method list.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI.WebControls;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using Business.Fenrotor.SolmeTec;
    using Telerik.Web.UI;
    using Fenrotor.Gateway;
    using Fenrotor.Security.Cryptography;
    using Fenrotor.Web.UI.WebControls;
    using Global = Business.Fenrotor.SolmeTec.Global;

    #endregion

    public partial class Display : StorefrontPortalModuleBase
    {
        #region

        /// <summary>
        /// Recomputes the payment part of the form from configuration and from
        /// SalesPaymentController availability checks, which take the order set, the payments
        /// already held, the user, the host address and the portal. Besides toggling controls, it
        /// changes salesPayments and may select a different payment method, so the selection and
        /// the payment list read afterwards reflect its changes.
        /// </summary>
        private void RefreshData()
        {
            // The rewards panel needs both configuration switches on and the controller to report
            // rewards points as usable for this order; the balance checks below can still hide it.
            RewardsPointPanel.Visible = Configuration.RewardsPointActive &&
                                        Configuration.PaymentMethodsRewardsPointActive &&
                                        (SalesPaymentController.Instance.IsPaymentMethodAvailable(
                                            PaymentMethodType.RewardsPoint, 
                                            salesOrderSet,
                                            salesPayments, 
                                            UserInfo, 
                                            Request.UserHostAddress, 
                                            PortalId));

            if (RewardsPointPanel.Visible)
            {
                // The balance is looked up by the ID from the user field, while the availability
                // checks pass UserInfo.
                var rewardsPoint = rewardsPointController.GetRewardsPointByUser(user.UserID);
                // A balance qualifies only when it is present, active, positive and at least the
                // configured redeem minimum. For example, with a minimum of 100, a balance of 80
                // hides the panel even though it is positive.
                if (rewardsPoint != null &&
                    rewardsPoint.Status == (byte)RewardsPointStatus.Active &&
                    rewardsPoint.Points > 0 &&
                    rewardsPoint.Points >= Configuration.RewardsPointRedeemMinPointQuantity)
                {
                    DateTime? expiryDateUtc = rewardsPointController.CalculateRewardsPointExpiry(rewardsPoint);
                    // A null expiry means the points have no expiry to enforce; otherwise the
                    // expiry must still be later than the current UTC time.
                    if (expiryDateUtc == null || expiryDateUtc > DateTime.UtcNow)
                    {
                        AvailableRewardsPointsLabel.Text = rewardsPoint.Points.ToString();
                        // The numeric box is bounded to the redeemable range, from the configured
                        // minimum up to the whole balance. For example, a minimum of 100 and a
                        // balance of 250 allow 100 to 250.
                        RedeemRewardsPointDnnNumericTextBox.MinValue = Configuration.RewardsPointRedeemMinPointQuantity;
                        RedeemRewardsPointDnnNumericTextBox.MaxValue = rewardsPoint.Points;
                    }
                    else
                    {
                        // Expired points hide the panel even when the balance itself qualifies.
                        RewardsPointPanel.Visible = false;
                    }
                }
                else
                {
                    RewardsPointPanel.Visible = false;
                }
            }

            // Whatever hid the panel, any rewards-point payment left in the list is dropped so it
            // cannot be applied to the order. This runs before the later availability checks,
            // which are therefore passed the pruned list.
            if (RewardsPointPanel.Visible == false)
            {
                salesPayments.RemoveAll(
                sp => sp.PaymentMethod == System.Convert.ToInt32(PaymentMethodType.RewardsPoint));
            }

            // Voucher availability is checked against salesPayments after any rewards-point
            // payment was removed.
            VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(
                PaymentMethodType.Voucher, 
                salesOrderSet,
                salesPayments, 
                UserInfo, 
                Request.UserHostAddress, 
                PortalId);

            // Same pruning as for rewards points: when the voucher panel is hidden, stored voucher
            // payments are removed.
            if (VoucherPanel.Visible == false)
            {
                salesPayments.RemoveAll(
                    sp => sp.PaymentMethod == System.Convert.ToInt32(PaymentMethodType.Voucher));
            }
            #region payment methods

            // Each block below applies one rule per method. The list item is found by the method's
            // numeric enum value as a string; items not present in the list are skipped. If the
            // store has the method switched off, the item is removed; otherwise it stays but is
            // enabled only when the controller reports it available.
            ListItem listItem;

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsNoneActive == false)
                {
                    // Removed items no longer take part in the enabled check below; disabled items
                    // stay in the list but can be neither picked as the default nor counted as
                    // usable.
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    // Even the None method goes through the availability check; its item is
                    // enabled only when the controller allows it.
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.None, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetCIM).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsAuthorizeNetCIMActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    // Whether this item ends up enabled and selected decides whether the stored
                    // payment profile panel is shown and bound further down.
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.AuthorizeNetCIM, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsAuthorizeNetSIMActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.AuthorizeNetSIM, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsCashActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Cash, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsCheckActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Check, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            // The credit card item is the only one whose selection shows CreditCardPanel below,
            // and it is the method for which SaveSalesPaymentData validates and encrypts card
            // fields.
            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsCreditCardActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.CreditCard, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Dotpay).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsDotpayActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Dotpay, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MasterCardIGSHosted).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsMasterCardIGSHostedActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.MasterCardIGSHosted, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            // A Mollie selection later shows MolliePanel and makes SaveSalesPaymentData store the
            // chosen institution.
            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsMollieActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Mollie, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsMoneyOrderActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.MoneyOrder, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsPayFastActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayFast, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsPayPalActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayPal, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsPaystation3PartyActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Paystation3Party, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayUBusiness).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsPayUBusinessActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayUBusiness, 
                        salesOrderSet, 
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SagePayForm).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsSagePayFormActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.SagePayForm, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsSuomenVerkkomaksutActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.SuomenVerkkomaksut, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsTowahActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Towah, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.VirtualCardServicesPay).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsVirtualCardServicesPayActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.VirtualCardServicesPay, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }

            listItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());
            if (listItem != null)
            {
                if (Configuration.PaymentMethodsWireTransferActive == false)
                {
                    PaymentMethodRadioButtonList.Items.Remove(listItem);
                }
                else
                {
                    listItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.WireTransfer, 
                        salesOrderSet,
                        salesPayments, 
                        UserInfo, 
                        Request.UserHostAddress, 
                        PortalId);
                }
            }
#endregion
            // All method-specific panels start hidden, so only the one matching the final
            // selection is shown, even when the selection changed since the previous request.
            CreditCardPanel.Visible = false;
            MolliePanel.Visible = false;
            PaymentProfilePanel.Visible = false;

            // At least one enabled option is needed to pick a method; with none, the else branch
            // reports the problem instead.
            if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).Any())
            {
                // A missing selection, or one whose item was just disabled, is replaced by the
                // first enabled item in list order. The index test comes first, so SelectedItem is
                // never read when nothing is selected. For example, with Cash selected but now
                // disabled and Check the first enabled item, Check becomes the selection.
                if (PaymentMethodRadioButtonList.SelectedIndex == -1 || PaymentMethodRadioButtonList.SelectedItem.Enabled == false)
                {
                    PaymentMethodRadioButtonList.SelectedValue =
                        PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(li => li.Enabled).First().Value;
                }

                // Item values are the integer enum values, so parsing the selected value and
                // converting it back recovers the method type.
                var paymentMethodType =
                    (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(PaymentMethodRadioButtonList.SelectedValue));

                // Only three methods have their own panel; any other selection leaves all three
                // hidden.
                if (paymentMethodType == PaymentMethodType.CreditCard)
                {
                    CreditCardPanel.Visible = true;
                }
                else if (paymentMethodType == PaymentMethodType.AuthorizeNetCIM)
                {
                    PaymentProfilePanel.Visible = true;
                    // Stored payment profiles are bound only when this method is the selection.
                    PaymentProfileDataBind();
                }
                else if (paymentMethodType == PaymentMethodType.Mollie)
                {
                    MolliePanel.Visible = true;
                }

                // The expiry-year list is rebuilt on each refresh that has an enabled method,
                // covering the current UTC year and the nine following years. The previous choice
                // is kept when it still falls in that range; otherwise the first year shows as
                // selected.
                var selectedExpirationYear = ExpirationYearDropDownList.SelectedValue;
                ExpirationYearDropDownList.Items.Clear();
                for (var i = 0; i < 10; i++)
                {
                    var year = (DateTime.UtcNow.Year + i);
                    ExpirationYearDropDownList.Items.Add(new ListItem(year.ToString(), year.ToString()));
                }
                if (ExpirationYearDropDownList.Items.FindByValue(selectedExpirationYear) != null)
                {
                    ExpirationYearDropDownList.SelectedValue = selectedExpirationYear;
                }
            }
            else
            {
                // When no method can be enabled, the error shows and the order button is blocked
                // only when the sales order method is payment. The same payment condition
                // decides in SaveSalesPaymentData whether a payment is stored at all.
                if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
                {
                    // The message is added to the module's placeholder as a red error, using the
                    // localized text from the shared resource file.
                    MessagePlaceHolder.Controls.Add(
                        Skin.GetModuleMessageControl(
                            null,
                            Localization.GetString(Global.LocalizedStrings.Message_PaymentMethodsUndefined, Global.FilePaths.LocalSharedResourceFile),
                            ModuleMessage.ModuleMessageType.RedError));
                    // Disabling the place-order button stops submission of a payment order that
                    // has no usable method.
                    PlaceOrderLinkButton.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Builds the buyer's payment from the current form and stores it in the session list,
        /// replacing any earlier payment of the same method. When the sales order method is not
        /// payment, the stored payments are cleared instead.
        /// </summary>
        private void SaveSalesPaymentData()
        {
            // SelectedValue is compared as text with the payment constant; every other value,
            // including an empty selection, clears the stored payments.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
            {
                // When no method is enabled, RefreshData has already shown an error, and nothing
                // is stored here: salesPayments and the session stay as they were.
                if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Any(li => li.Enabled))
                {
                    var salesPayment = new SalesPayment();

                    // Each save creates a fresh GUID and fresh timestamps, so a replaced payment
                    // of the same method does not keep its earlier identity.
                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                    salesPayment.PaymentDate = DateTime.UtcNow;
                    salesPayment.CreateDate = DateTime.UtcNow;
                    salesPayment.UpdateDate = DateTime.UtcNow;
                    salesPayment.Origin = 1;

                    salesPayment.Amount = 0;
                    // The billing contact is taken from salesOrderSet, not from the form controls,
                    // so it holds whatever SaveSalesOrderData last wrote there.
                    salesPayment.FirstName = salesOrderSet.BillingFirstName;
                    salesPayment.LastName = salesOrderSet.BillingLastName;
                    salesPayment.Company = salesOrderSet.BillingCompany;
                    salesPayment.Street = salesOrderSet.BillingStreet;
                    salesPayment.City = salesOrderSet.BillingCity;
                    salesPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                    salesPayment.PostalCode = salesOrderSet.BillingPostalCode;
                    salesPayment.CountryCode = salesOrderSet.BillingCountryCode;
                    salesPayment.Phone = salesOrderSet.BillingPhone;
                    salesPayment.Email = salesOrderSet.BillingEmail;
                    salesPayment.UserHostAddress = Request.UserHostAddress;

                    // The selected value is the method's enum integer, and the gateway is resolved
                    // from that method for this portal.
                    salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(
                        (PaymentMethodType)
                        Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        // Demo information may be submitted by the user, this must be removed before processing
                        // the credit card
                        var creditCardNumber = CreditCardNumberTextBox.Text.Replace("(Demo Information)", "");

                        // Security: Validate the credit card number
                        if (Processor.ValidateCreditCardNumber(creditCardNumber) == false)
                        {
                            // Throwing here leaves salesPayments and the session unchanged,
                            // because the payment is only added to the list at the end.
                            throw new ArgumentException("Invalid credit card number.");
                        }

                        // Number, CVV, expiry month and expiry year are each encrypted with the
                        // configured key before the payment keeps them; only the hint below stays
                        // readable.
                        salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // The hint keeps the last four characters, so a 16-digit number ending in
                        // 1111 gives "1111". A number of four or fewer characters gives an empty
                        // hint.
                        salesPayment.CreditCardHint = creditCardNumber.Length > 4
                                                          ? creditCardNumber.Remove(0, creditCardNumber.Length - 4)
                                                          : ""; // Make sure we have an actual hint

                        salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text,
                                                                                         Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue,
                                                                                             Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue,
                                                                                            Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM && 
                        PaymentProfileRadioButtonList.SelectedValue != "")
                    {
                        // The selected profile value holds two parts separated by '|'. The first
                        // part becomes the encrypted profile number, the second the encrypted
                        // payment number, and the visible item text is kept as the hint. An empty
                        // selection skips this branch, and the payment is stored without profile
                        // data.
                        var textItems = PaymentProfileRadioButtonList.SelectedValue.Split('|');
                        salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(textItems[0], Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(textItems[1], Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie)
                    {
                        // For Mollie, only the chosen institution value is recorded, and it is
                        // stored unencrypted.
                        salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                    }

                    // The first earlier entry with the same method is removed before appending, so
                    // saving again replaces it rather than adding a second one; entries of other
                    // methods, such as voucher or rewards-point payments, stay in the list.
                    var item = salesPayments.Where(sp => sp.PaymentMethod == salesPayment.PaymentMethod).FirstOrDefault();
                    if (item != null)
                    {
                        salesPayments.Remove(item);
                    }

                    salesPayments.Add(salesPayment);

                    // The whole list, not only the new payment, is written back to the cart
                    // session for this portal.
                    CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                }
            }
            else
            {
                // Clear session
                salesPayments.Clear();
                // Writing the emptied list to the session stops later requests from seeing
                // payments left over from an earlier payment choice.
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
            }
        }

        /// <summary>
        /// Copies the address form into salesOrderSet. It only sets fields and persists nothing
        /// itself; SaveSalesPaymentData later reads the billing fields from here.
        /// </summary>
        private void SaveSalesOrderData()
        {
            // *******************************************************************************
            // Sales Order                                                                   *
            // *******************************************************************************

            salesOrderSet.UserHostAddress = Request.UserHostAddress;
            // Names, company, street, city, phone and email are copied exactly as typed, without
            // trimming.
            salesOrderSet.BillingFirstName = BillingFirstNameTextBox.Text;
            salesOrderSet.BillingLastName = BillingLastNameTextBox.Text;
            salesOrderSet.BillingCompany = BillingCompanyTextBox.Text;
            salesOrderSet.BillingStreet = BillingStreetTextBox.Text;
            salesOrderSet.BillingCity = BillingCityTextBox.Text;
            // An empty subdivision selection is stored as null rather than as an empty string.
            salesOrderSet.BillingSubdivisionCode = BillingSubdivisionDropDownList.SelectedValue == "" ? null : BillingSubdivisionDropDownList.SelectedValue;
            // Postal codes are trimmed and upper-cased, so " sw1a 1aa " becomes "SW1A 1AA"; the
            // business tax number below gets the same treatment.
            salesOrderSet.BillingPostalCode = BillingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrderSet.BillingCountryCode = BillingCountryDropDownList.SelectedValue;
            salesOrderSet.BillingPhone = BillingPhoneTextBox.Text;
            salesOrderSet.BillingEmail = BillingEmailTextBox.Text;
            salesOrderSet.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim().ToUpper();
            salesOrderSet.ShippingFirstName = ShippingFirstNameTextBox.Text;
            salesOrderSet.ShippingLastName = ShippingLastNameTextBox.Text;
            salesOrderSet.ShippingCompany = ShippingCompanyTextBox.Text;
            salesOrderSet.ShippingStreet = ShippingStreetTextBox.Text;
            salesOrderSet.ShippingCity = ShippingCityTextBox.Text;
            // Shipping fields follow the billing rules: an empty subdivision becomes null, and the
            // postal code is trimmed and upper-cased.
            salesOrderSet.ShippingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == "" ? null : ShippingSubdivisionDropDownList.SelectedValue; 
            salesOrderSet.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrderSet.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            salesOrderSet.ShippingPhone = ShippingPhoneTextBox.Text;
            salesOrderSet.ShippingEmail = ShippingEmailTextBox.Text;
            // The culture comes from the request thread, for example "en-US", not from a form
            // control.
            salesOrderSet.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            
        }
        /// <summary>
        /// Applies the shipping choices to the orders in salesOrderSet in two passes: first clear
        /// all of them, then set each one from the current selections.
        /// </summary>
        private void SaveSalesOrderItemData()
        {
            // Erase all shipping selections
            foreach (var salesOrder in salesOrderSet.SalesOrders)
            {
                // Clearing first means an order with no selected option ends up with no shipping
                // method instead of a stale one.
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
            }
            
            // Get all the shipping selections
            var radioButtonLists = new List<RadioButtonList>();
            // Every RadioButtonList nested anywhere inside the shipping repeater is collected into
            // the list, whatever its depth.
            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(radioButtonLists, ShippingMethodRepeater);
            foreach (var radioButtonList in radioButtonLists)
            {
                // Lists with nothing selected are skipped, which leaves their order cleared from
                // the first pass.
                if (radioButtonList.SelectedValue != "")
                {
                    // Values are an order ID and a shipping method ID joined by '|'. For example,
                    // "12|3" selects shipping method 3 for sales order 12.
                    var parameters = radioButtonList.SelectedValue.Split('|');

                    int salesOrderID = int.Parse(parameters[0]);
                    int shippingMethodID = int.Parse(parameters[1]);

                    var salesOrder = salesOrderSet.SalesOrders.Where(so => so.SalesOrderID == salesOrderID).FirstOrDefault();
                    // Selections for an order that is not in the set, or for one that does not
                    // require shipping, are ignored, so those orders keep the null values.
                    if (salesOrder != null && salesOrder.RequireShipping)
                    {
                        // Find the corresponding shipping method
                        var shippingMethod = new ShippingMethodController().GetShippingMethod(shippingMethodID);

                        // Set selections for the appropriate sales order
                        salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                        // The universal service name is copied from the looked-up method together
                        // with its ID.
                        salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
                    }
                }
            }
        }
        #endregion
    }
}
