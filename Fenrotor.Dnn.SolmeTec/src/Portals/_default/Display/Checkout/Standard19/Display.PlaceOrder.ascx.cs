/*
 * Places a storefront order from the checkout page and carries it through payment, fulfilment,
 * notification emails and the final redirect. On a normal postback it first builds a UserPayment
 * and, when the order method calls for one, a SalesPayment from the form controls, and stores both
 * in session. It then checks availability and validation, recalculates and saves the order, and
 * hands it to the quoted, checkout-payment or purchase-order processor. A successful result
 * triggers recurring orders, file moves, fraud scoring, per-unit order actions, rewards, rights
 * and vouchers, emails, cart cleanup and navigation to the confirmation tab. A failed result is
 * reported from the gateway payment's response code.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{
    using DotNetNuke.Services.Mail;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class Display : Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
    {
        /// <summary>
        /// When isCallback is true, the whole form-reading block is skipped and the method works
        /// only from this.salesPayments and the UserPayment already in session, so a non-callback
        /// run must have stored them first. Every exception not caught by an inner block ends at
        /// the outer catch, which shows the generic processing-error message.
        /// </summary>
        private void PlaceOrder(bool isCallback)
        {
            try
            {
                if (!isCallback)
                {
                    // The purchase order number is written onto the order before anything else, so
                    // it is present when the order is validated and saved further down.
                    this.salesOrder.PurchaseOrderNumber = this.PurchaseOrderNumberTextBox.Text;
                    // The UserPayment copies every billing field from the order, so it always
                    // reflects the billing address at the moment of submission, whatever payment
                    // method is chosen.
                    Business.Fenrotor.SolmeTec.UserPayment userPayment = new Business.Fenrotor.SolmeTec.UserPayment();
                    userPayment.PortalID = base.PortalId;
                    userPayment.UserID = this.user.UserID;
                    userPayment.FirstName = this.salesOrder.BillingFirstName;
                    userPayment.LastName = this.salesOrder.BillingLastName;
                    userPayment.Company = this.salesOrder.BillingCompany;
                    userPayment.CountryCode = this.salesOrder.BillingCountryCode;
                    userPayment.SubdivisionCode = this.salesOrder.BillingSubdivisionCode;
                    userPayment.Street = this.salesOrder.BillingStreet;
                    userPayment.City = this.salesOrder.BillingCity;
                    userPayment.PostalCode = this.salesOrder.BillingPostalCode;
                    userPayment.Phone = this.salesOrder.BillingPhone;
                    userPayment.Email = this.salesOrder.BillingEmail;
                    userPayment.BusinessTaxNumber = this.salesOrder.BusinessTaxNumber;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.CreateDate = DateTime.UtcNow;
                    // A SalesPayment is built only when the selected order method equals this
                    // StringTable value. Any other choice takes the else branch, which stores
                    // method 7 and empties the payment list.
                    if (this.SalesOrderMethodsRadioButtonList.SelectedValue == HiddenStrings.StringTable.GetString(823642))
                    {
                        Business.Fenrotor.SolmeTec.SalesPayment salesPayment = new Business.Fenrotor.SolmeTec.SalesPayment();
                        // Each submission gets a fresh GUID and UTC timestamps, so a resubmitted
                        // form produces a new payment object rather than editing the previous one.
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = 1;
                        salesPayment.Amount = this.salesOrder.TotalAmount;
                        salesPayment.FirstName = this.salesOrder.BillingFirstName;
                        salesPayment.LastName = this.salesOrder.BillingLastName;
                        salesPayment.Company = this.salesOrder.BillingCompany;
                        salesPayment.Street = this.salesOrder.BillingStreet;
                        salesPayment.City = this.salesOrder.BillingCity;
                        salesPayment.SubdivisionCode = this.salesOrder.BillingSubdivisionCode;
                        salesPayment.PostalCode = this.salesOrder.BillingPostalCode;
                        salesPayment.CountryCode = this.salesOrder.BillingCountryCode;
                        salesPayment.Phone = this.salesOrder.BillingPhone;
                        salesPayment.Email = this.salesOrder.BillingEmail;
                        salesPayment.UserHostAddress = base.Request.UserHostAddress;
                        // int.Parse throws on a blank or non-numeric selection, and that exception
                        // is handled by the outer catch like any other failure.
                        salesPayment.PaymentMethod = int.Parse(this.PaymentMethodRadioButtonList.SelectedValue);
                        // Enum.ToObject converts any integer to PaymentMethodType, including
                        // values the enum does not name. The gateway is then looked up from that
                        // method for the current portal.
                        salesPayment.PaymentGateway = Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((Business.Fenrotor.SolmeTec.PaymentMethodType) Enum.ToObject(typeof(Business.Fenrotor.SolmeTec.PaymentMethodType), salesPayment.PaymentMethod), base.PortalId);
                        if (salesPayment.PaymentMethod == 3)
                        {
                            // The card number has a StringTable substring removed before the
                            // check. A failed check throws an ArgumentException, but the outer
                            // catch shows only the generic processing-error message, not this
                            // text.
                            if (!Gateway.Processor.ValidateCreditCardNumber(this.CreditCardNumberTextBox.Text.Replace(HiddenStrings.StringTable.GetString(823678), "")))
                            {
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(823684));
                            }
                            // The same substring is removed again before encryption with the
                            // decrypted security key, so the stored number matches the one that
                            // was validated.
                            salesPayment.CreditCardNumber = Security.Cryptography.SymmetricStringCrypt.Encrypt(this.CreditCardNumberTextBox.Text.Replace(HiddenStrings.StringTable.GetString(823742), ""), Configuration.DecryptedSecurityEncryptionKey);
                            string strippedCardNumber = this.CreditCardNumberTextBox.Text.Replace(HiddenStrings.StringTable.GetString(823748), "");
                            // Remove(0, Length - 4) keeps the last four characters. For example, a
                            // 16-character stripped number loses its first 12 characters, leaving
                            // 4 for the hint.
                            salesPayment.CreditCardHint = strippedCardNumber.Remove(0, strippedCardNumber.Length - 4);
                            // The CVV and the two expiry selections are encrypted separately with
                            // the same key, so each can be decrypted on its own later.
                            salesPayment.CreditCardCvv = Security.Cryptography.SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryMonth = Security.Cryptography.SymmetricStringCrypt.Encrypt(this.ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryYear = Security.Cryptography.SymmetricStringCrypt.Encrypt(this.ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (salesPayment.PaymentMethod == 18)
                        {
                            // An empty selection leaves the profile fields unset. The payment is
                            // still added to the list below, without profile data.
                            if (this.PaymentProfileRadioButtonList.SelectedValue != "")
                            {
                                // The selected value is expected to look like "A|B". Part 0
                                // becomes the profile number and part 1 the payment number. A
                                // value without '|' makes index 1 throw, which lands in the outer
                                // catch.
                                string[] profileParts = this.PaymentProfileRadioButtonList.SelectedValue.Split(new char[] { '|' });
                                salesPayment.ProfileNumber = Security.Cryptography.SymmetricStringCrypt.Encrypt(profileParts[0], Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.PaymentNumber = Security.Cryptography.SymmetricStringCrypt.Encrypt(profileParts[1], Configuration.DecryptedSecurityEncryptionKey);
                                // The hint is the visible item text, not the value, so it is
                                // stored as readable text while the two numbers stay encrypted.
                                salesPayment.PaymentHint = this.PaymentProfileRadioButtonList.SelectedItem.Text;
                            }
                        }
                        else if (salesPayment.PaymentMethod == 11)
                        {
                            // For method 11 only the institution selection is recorded. It is
                            // stored without encryption, unlike the card and profile fields.
                            salesPayment.InstitutionNumber = this.InstitutionNumberDropDownList.SelectedValue;
                        }
                        // The same method-specific fields, already encrypted, are copied onto the
                        // UserPayment, so a saved payment profile holds exactly what the
                        // SalesPayment holds.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;
                        if (salesPayment.PaymentMethod == 3)
                        {
                            userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = salesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        }
                        else if (salesPayment.PaymentMethod == 18)
                        {
                            userPayment.ProfileNumber = salesPayment.ProfileNumber;
                            userPayment.PaymentNumber = salesPayment.PaymentNumber;
                            userPayment.PaymentHint = salesPayment.PaymentHint;
                        }
                        else if (salesPayment.PaymentMethod == 11)
                        {
                            userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                        }
                        // Any existing payment with the same method is removed before the new one
                        // is added. Repeated submissions therefore keep one payment per method,
                        // while payments with other methods stay in the list.
                        Business.Fenrotor.SolmeTec.SalesPayment existingPayment = this.salesPayments.Where<Business.Fenrotor.SolmeTec.SalesPayment>(e => e.PaymentMethod == salesPayment.PaymentMethod).FirstOrDefault<Business.Fenrotor.SolmeTec.SalesPayment>();
                        if (existingPayment != null)
                        {
                            this.salesPayments.Remove(existingPayment);
                        }
                        this.salesPayments.Add(salesPayment);
                        // The updated list goes back into the cart's session and the UserPayment
                        // into SessionStore, keyed by portal. The callback path and the
                        // deferred-product step read them from there.
                        Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(base.PortalId, this.salesPayments);
                        this.SessionStore.SetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(823754) + base.PortalId, userPayment);
                    }
                    else
                    {
                        // With no SalesPayment, the UserPayment still records method 7. The
                        // payment list is cleared so that no payment from an earlier attempt is
                        // charged for this order.
                        userPayment.PaymentMethod = 7;
                        this.SessionStore.SetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(823760) + base.PortalId, userPayment);
                        this.salesPayments.Clear();
                        Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(base.PortalId, this.salesPayments);
                        this.SessionStore.SetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(823766) + base.PortalId, userPayment);
                    }
                }
                // IsAvailableForCheckout fills availabilityMessage through the ref parameter when
                // the order cannot proceed. That element is localised, and an empty result adds no
                // message, so the page simply shows nothing new.
                System.Xml.Linq.XElement availabilityMessage = null;
                if (!this.salesOrderController.IsAvailableForCheckout(this.salesOrder, this.user, base.Request.UserHostAddress, base.PortalId, ref availabilityMessage))
                {
                    string message = Fenrotor.Data.Dnn.ContentLocale.GetValue(availabilityMessage);
                    if (!string.IsNullOrEmpty(message))
                    {
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                }
                else
                {
                    // Validation runs only after the availability check passes. All failure
                    // messages are joined with a StringTable separator into one red error, and the
                    // order is neither processed nor saved.
                    List<Business.Fenrotor.SolmeTec.ValidationResult> validationResults = this.salesOrderController.Validate(this.salesOrder, this.user, base.Request.UserHostAddress, base.PortalId);
                    if (validationResults.Count<Business.Fenrotor.SolmeTec.ValidationResult>() > 0)
                    {
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, string.Join(HiddenStrings.StringTable.GetString(823772), validationResults.Select<Business.Fenrotor.SolmeTec.ValidationResult, string>(e => e.LocalisedResultMessage).ToArray<string>()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        // Totals are recalculated against the current payments and saved before
                        // processing, so each processor below receives up-to-date amounts.
                        Business.Fenrotor.SolmeTec.CartController.Instance.CalculateAll(this.salesOrder, this.salesPayments, this.user, base.Request.UserHostAddress, base.PortalId);
                        this.salesOrderController.Update(this.salesOrder);
                        // gatewayPayment is the first payment that already has a gateway response
                        // code. It is null when no payment has one, which also leaves the
                        // intermediary callback URL null.
                        Business.Fenrotor.SolmeTec.SalesPayment gatewayPayment = this.salesPayments.Where<Business.Fenrotor.SolmeTec.SalesPayment>(e => e.PaymentGatewayResponseCode != null).FirstOrDefault<Business.Fenrotor.SolmeTec.SalesPayment>();
                        // A new transaction token is stored for every processing attempt. The same
                        // session value is read back into the payment success URL and, on success,
                        // into the confirmation URL.
                        this.SessionStore.SetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + HiddenStrings.StringTable.GetString(823778) + base.PortalId, Guid.NewGuid().ToString());
                        bool processed = false;
                        // Quoted products take precedence over the selected order method.
                        // Otherwise the StringTable match chooses payment processing, and any
                        // other choice is processed as a purchase order.
                        if (this.salesOrder.HasQuotedProduct)
                        {
                            processed = Business.Fenrotor.SolmeTec.CartController.Instance.ProcessQuotedOrder(this.salesOrder, base.PortalId, this.Context);
                        }
                        else if (this.SalesOrderMethodsRadioButtonList.SelectedValue == HiddenStrings.StringTable.GetString(823784))
                        {
                            // The success URL carries the return action, the order GUID and the
                            // transaction token. The callback URL below carries only the action
                            // and the GUID.
                            string[] parameters = new string[] { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction + HiddenStrings.StringTable.GetString(823820), Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID + HiddenStrings.StringTable.GetString(823840) + this.salesOrder.SalesOrderGUID, Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken + HiddenStrings.StringTable.GetString(823846) + this.SessionStore.GetValue<string>(Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + HiddenStrings.StringTable.GetString(823852) + base.PortalId) };
                            // NavigateURL builds the link to the current tab, and new
                            // Uri(Request.Url, ...) resolves it against the incoming request,
                            // producing an absolute URL for the processor.
                            string absoluteUriOnSuccess = new Uri(this.Request.Url, DotNetNuke.Common.Globals.NavigateURL(base.PortalSettings.ActiveTab.TabID, null, parameters)).ToString();
                            string[] callbackParameters = new string[] { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentReturnAction + HiddenStrings.StringTable.GetString(823858), Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID + HiddenStrings.StringTable.GetString(823876) + this.salesOrder.SalesOrderGUID };
                            string absoluteUriOnCallBackSuccess = new Uri(this.Request.Url, DotNetNuke.Common.Globals.NavigateURL(base.PortalSettings.ActiveTab.TabID, null, callbackParameters)).ToString();
                            // The intermediary URL is built only when a gateway payment exists. It
                            // adds the portal id and the URL-encoded gateway name as query values
                            // to a path resolved by Page.ResolveUrl.
                            string absoluteUriOnCallBackIntermediary = (gatewayPayment != null) ? new Uri(this.Request.Url, this.Page.ResolveUrl(HiddenStrings.StringTable.GetString(823882) + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PortalID + HiddenStrings.StringTable.GetString(824048) + base.PortalId + HiddenStrings.StringTable.GetString(824054) + Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PaymentGateway + HiddenStrings.StringTable.GetString(824060) + HttpUtility.UrlEncode(gatewayPayment.PaymentGateway))).ToString() : null;
                            // ProcessCheckoutPayment receives isCallback together with all three
                            // URLs. Its boolean result alone decides between the success branch
                            // and the response-code handling below.
                            processed = Business.Fenrotor.SolmeTec.CartController.Instance.ProcessCheckoutPayment(this.salesOrder, this.salesPayments, this.user, base.PortalId, absoluteUriOnSuccess, absoluteUriOnCallBackSuccess, absoluteUriOnCallBackIntermediary, isCallback, this.Context);
                        }
                        else
                        {
                            processed = Business.Fenrotor.SolmeTec.CartController.Instance.ProcessPurchaseOrder(this.salesOrder, base.PortalId, this.Context);
                        }
                        if (processed)
                        {
                            // A line counts as deferred when its variant has a required product
                            // with a DeferDate or a positive DeferInterval. The loop stops at the
                            // first match because one is enough.
                            bool hasDeferredProduct = false;
                            Business.Fenrotor.SolmeTec.RequiredProductController requiredProductController = new Business.Fenrotor.SolmeTec.RequiredProductController();
                            foreach (Business.Fenrotor.SolmeTec.SalesOrderDetail detail in this.salesOrder.SalesOrderDetails)
                            {
                                if (requiredProductController.GetRequiredProductsByProductVariant(detail.ProductVariantID).Where<Business.Fenrotor.SolmeTec.RequiredProduct>(e => e.DeferDate.HasValue || (e.DeferInterval > 0)).Any<Business.Fenrotor.SolmeTec.RequiredProduct>())
                                {
                                    hasDeferredProduct = true;
                                    break;
                                }
                            }
                            // Lines flagged Deferred also qualify. Either condition leads to a
                            // stored payment profile and a recurring sales order.
                            if (hasDeferredProduct || (this.salesOrder.SalesOrderDetails.Where<Business.Fenrotor.SolmeTec.SalesOrderDetail>(e => e.Deferred).Count<Business.Fenrotor.SolmeTec.SalesOrderDetail>() > 0))
                            {
                                Business.Fenrotor.SolmeTec.UserPaymentController userPaymentController = new Business.Fenrotor.SolmeTec.UserPaymentController();
                                // The UserPayment read here is the one stored in session by the
                                // form-reading block, whether in this request or an earlier
                                // non-callback one.
                                Business.Fenrotor.SolmeTec.UserPayment storedPayment = (Business.Fenrotor.SolmeTec.UserPayment) this.SessionStore.GetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(824074) + base.PortalId);
                                if (gatewayPayment != null)
                                {
                                    if (gatewayPayment.PaymentMethod == 3)
                                    {
                                        // When card tokens are active, CreatePayment runs first.
                                        // Then the card fields are cleared and the PaymentGateway*
                                        // number, profile and hint values on storedPayment are
                                        // copied into the plain fields.
                                        if (Configuration.PaymentMethodsCreditCardTokenActive)
                                        {
                                            try
                                            {
                                                Business.Fenrotor.SolmeTec.UserPaymentController.Instance.CreatePayment(storedPayment, base.PortalId);
                                                storedPayment.CreditCardNumber = null;
                                                storedPayment.CreditCardExpiryMonth = null;
                                                storedPayment.CreditCardExpiryYear = null;
                                                storedPayment.CreditCardHint = null;
                                                storedPayment.CreditCardCvv = null;
                                                storedPayment.PaymentNumber = storedPayment.PaymentGatewayPaymentNumber;
                                                storedPayment.ProfileNumber = storedPayment.PaymentGatewayProfileNumber;
                                                storedPayment.PaymentHint = storedPayment.PaymentGatewayPaymentHint;
                                            }
                                            catch (Exception exception)
                                            {
                                                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exception, false);
                                            }
                                        }
                                    }
                                    else if (gatewayPayment.PaymentMethod == 6)
                                    {
                                        // For gateway method 6, the gateway's payment number from
                                        // the SalesPayment replaces the stored payment number.
                                        storedPayment.PaymentNumber = gatewayPayment.PaymentGatewayPaymentNumber;
                                    }
                                }
                                // A matching saved payment is reused instead of inserting a
                                // duplicate. The recurring order is then tied to whichever record
                                // results.
                                Business.Fenrotor.SolmeTec.UserPayment matchingPayment = userPaymentController.FindMatchingUserPayment(storedPayment);
                                if (matchingPayment == null)
                                {
                                    // Before a new record is inserted, the CVV is dropped unless
                                    // the SecurityStoreCreditCardVerification setting is on.
                                    if (!Configuration.SecurityStoreCreditCardVerification)
                                    {
                                        storedPayment.CreditCardCvv = null;
                                    }
                                    userPaymentController.Insert(storedPayment);
                                }
                                else
                                {
                                    storedPayment = matchingPayment;
                                }
                                new Business.Fenrotor.SolmeTec.RecurringSalesOrderController().CreateRecurringSalesOrder(this.salesOrder, storedPayment, base.PortalId);
                            }
                            // The upload folder is the mapped module folder followed by
                            // StringTable segments around the portal id.
                            string uploadFolder = this.Request.MapPath(Business.Fenrotor.SolmeTec.Global.FilePaths.ModuleFolder) + HiddenStrings.StringTable.GetString(824080) + base.PortalId + HiddenStrings.StringTable.GetString(824100);
                            // Files are moved for the order-level form result and then for each
                            // line's own form result, all into the same folder.
                            Business.Fenrotor.SolmeTec.CartController.Instance.MovePostedFiles(uploadFolder, this.salesOrder.DynamicFormResult);
                            foreach (Business.Fenrotor.SolmeTec.SalesOrderDetail postedDetail in this.salesOrder.SalesOrderDetails)
                            {
                                Business.Fenrotor.SolmeTec.CartController.Instance.MovePostedFiles(uploadFolder, postedDetail.DynamicFormResult);
                            }
                            try
                            {
                                // Fraud scoring runs only when it is active and the session
                                // UserContext differs from this StringTable value. The score and
                                // gateway are saved with a second Update.
                                if (Configuration.RiskMethodsFraudActive && (this.SessionStore.GetValue<string>(Business.Fenrotor.SolmeTec.Global.SessionKeys.UserContext) != HiddenStrings.StringTable.GetString(824130)))
                                {
                                    Business.Fenrotor.SolmeTec.RiskMethodController riskMethodController = new Business.Fenrotor.SolmeTec.RiskMethodController();
                                    riskMethodController.RegisterOrderCompletedEvent(this.salesOrder, this.salesPayments, base.PortalId);
                                    this.salesOrder.FraudScore = riskMethodController.GetFraudScore(this.salesOrder, this.salesPayments, base.PortalId);
                                    this.salesOrder.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;
                                    this.salesOrderController.Update(this.salesOrder);
                                }
                            }
                            catch (Exception exception)
                            {
                                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exception, false);
                            }
                            // Payments are reloaded from storage by SalesOrderID, so every later
                            // step works from what was persisted rather than the session list.
                            this.salesPayments = new Business.Fenrotor.SolmeTec.SalesPaymentController().GetSalesPaymentsBySalesOrder(this.salesOrder.SalesOrderID).ToList<Business.Fenrotor.SolmeTec.SalesPayment>();
                            if (Configuration.CheckoutRunPlaceOrderActionRule)
                            {
                                // After the order-level action, the variant action runs once per
                                // unit. A line with Quantity 3 triggers three calls, each with the
                                // same detail and variant.
                                this.salesOrderController.PlaceOrderAction(this.salesOrder, this.salesPayments, this.user, base.Request.UserHostAddress, base.PortalId);
                                Business.Fenrotor.SolmeTec.ProductVariantController productVariantController = new Business.Fenrotor.SolmeTec.ProductVariantController();
                                foreach (Business.Fenrotor.SolmeTec.SalesOrderDetail orderDetail in this.salesOrder.SalesOrderDetails)
                                {
                                    Business.Fenrotor.SolmeTec.ProductVariant productVariant = productVariantController.GetProductVariant(orderDetail.ProductVariantID);
                                    for (int i = 0; i < orderDetail.Quantity; i++)
                                    {
                                        productVariantController.PlaceOrderAction(orderDetail, this.salesOrder, this.salesPayments, productVariant, this.user, base.Request.UserHostAddress, base.PortalId);
                                    }
                                }
                                // The DotNetNuke user cache for the order's portal and the current
                                // user name is cleared after these actions have run.
                                DotNetNuke.Common.Utilities.DataCache.ClearUserCache(this.salesOrder.PortalID, base.UserInfo.Username);
                            }
                            // Points are awarded here only when rewards and order rewards are both
                            // on and the delay is 0. Even then the order must have Status 4 or
                            // SalesPaymentStatus 2.
                            if ((Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive) && (Configuration.RewardsPointRewardOrderDelay == 0))
                            {
                                if (this.salesOrder.Status == 4 || this.salesOrder.SalesPaymentStatus == 2)
                                {
                                    this.rewardsPointController.RewardPoints(this.salesOrder, base.PortalId);
                                }
                            }
                            // Rights and vouchers are issued only under the same status condition.
                            // Otherwise this block is skipped entirely and only cleanup and emails
                            // follow.
                            if (this.salesOrder.Status == 4 || this.salesOrder.SalesPaymentStatus == 2)
                            {
                                List<Business.Fenrotor.SolmeTec.Right> orderRights;
                                List<Business.Fenrotor.SolmeTec.Voucher> vouchers = new List<Business.Fenrotor.SolmeTec.Voucher>();
                                Business.Fenrotor.SolmeTec.VoucherController voucherController = new Business.Fenrotor.SolmeTec.VoucherController();
                                Business.Fenrotor.SolmeTec.VoucherHistoryController voucherHistoryController = new Business.Fenrotor.SolmeTec.VoucherHistoryController();
                                List<Business.Fenrotor.SolmeTec.Right> rights = new List<Business.Fenrotor.SolmeTec.Right>();
                                List<Business.Fenrotor.SolmeTec.Right> assignedRights = new List<Business.Fenrotor.SolmeTec.Right>();
                                Business.Fenrotor.SolmeTec.RightController rightController = new Business.Fenrotor.SolmeTec.RightController();
                                foreach (Business.Fenrotor.SolmeTec.SalesOrderDetail rightDetail in this.salesOrder.SalesOrderDetails)
                                {
                                    Business.Fenrotor.SolmeTec.ProductVariant rightVariant = new Business.Fenrotor.SolmeTec.ProductVariantController().GetProductVariant(rightDetail.ProductVariantID);
                                    // The variant is fetched again for each line. Lines without a
                                    // RightDefinitionID issue no rights.
                                    if (rightVariant.RightDefinitionID.HasValue)
                                    {
                                        // The oldest unassigned rights by CreateDate are taken, up
                                        // to the line's Quantity.
                                        rights = rightController.GetUnassignedRights(rightVariant.RightDefinitionID.Value).OrderBy<Business.Fenrotor.SolmeTec.Right, DateTime>(e => e.CreateDate).Take<Business.Fenrotor.SolmeTec.Right>(rightDetail.Quantity).ToList<Business.Fenrotor.SolmeTec.Right>();
                                        // If fewer rights are available than ordered, the shortage
                                        // is logged and none are assigned for that line. For
                                        // example, Quantity 3 with 2 free rights assigns 0, and
                                        // the next line is still processed.
                                        if (rights.Count < rightDetail.Quantity)
                                        {
                                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, new InvalidOperationException(HiddenStrings.StringTable.GetString(824156)), false);
                                        }
                                        else
                                        {
                                            for (int j = 0; j < rightDetail.Quantity; j++)
                                            {
                                                // UserID.Value throws if the order has no user. Each
                                                // right is then saved and collected for the receipt
                                                // email.
                                                rights[j].AssignedUserID = new int?(this.salesOrder.UserID.Value);
                                                rights[j].IssueDate = new DateTime?(DateTime.UtcNow);
                                                rights[j].UpdateDate = DateTime.UtcNow;
                                                rights[j].SalesOrderDetailID = new int?(rightDetail.SalesOrderDetailID);
                                                rightController.Update(rights[j]);
                                                assignedRights.Add(rights[j]);
                                            }
                                        }
                                    }
                                }
                                try
                                {
                                    if ((assignedRights.Count > 0) && Configuration.CommunicationRightReceiptEmailActive)
                                    {
                                        // One receipt is sent per sub-order in
                                        // salesOrder.SalesOrders. Sub-orders with no matching
                                        // rights send nothing.
                                        using (IEnumerator<Business.Fenrotor.SolmeTec.SalesOrder> orderEnumerator = this.salesOrder.SalesOrders.GetEnumerator())
                                        {
                                            while (orderEnumerator.MoveNext())
                                            {
                                                Business.Fenrotor.SolmeTec.SalesOrder so = orderEnumerator.Current;
                                                // A right belongs to sub-order so when its
                                                // SalesOrderDetailID equals the id of that
                                                // sub-order's first line with the same
                                                // ProductVariantID. FirstOrDefault yields null when
                                                // no line matches, so such rights are left out.
                                                orderRights = assignedRights.Where<Business.Fenrotor.SolmeTec.Right>(e => e.SalesOrderDetailID == so.SalesOrderDetails.Where<Business.Fenrotor.SolmeTec.SalesOrderDetail>(s => s.ProductVariantID == e.ProductVariantID).Select<Business.Fenrotor.SolmeTec.SalesOrderDetail, int?>(s => s.SalesOrderDetailID).FirstOrDefault<int?>()).ToList<Business.Fenrotor.SolmeTec.Right>();
                                                if (orderRights.Count > 0)
                                                {
                                                    string from = "";
                                                    string sender = "";
                                                    string fromEmail = "";
                                                    string toEmail = "";
                                                    string subject = "";
                                                    string body = "";
                                                    // CreateRightReceiptEmail fills all six out
                                                    // parameters, and SendMail is then called with them.
                                                    new Business.Fenrotor.SolmeTec.CommunicationController().CreateRightReceiptEmail(so, orderRights, this.user, base.PortalId, out from, out sender, out fromEmail, out toEmail, out subject, out body);
                                                    // A blank body sends the subject-only form.
                                                    // Otherwise the body is passed with a StringTable
                                                    // value in the seventh argument. The same pattern
                                                    // repeats for every email below.
                                                    if (string.IsNullOrEmpty(body.Trim()))
                                                    {
                                                        Mail.SendMail(from, sender, fromEmail, toEmail, subject, "", "", "", "", "", "");
                                                    }
                                                    else
                                                    {
                                                        Mail.SendMail(from, sender, fromEmail, toEmail, body, "", HiddenStrings.StringTable.GetString(824408), "", "", "", "");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exception, false);
                                }
                                foreach (Business.Fenrotor.SolmeTec.SalesOrderDetail voucherDetail in this.salesOrder.SalesOrderDetails)
                                {
                                    Business.Fenrotor.SolmeTec.ProductVariant voucherVariant = new Business.Fenrotor.SolmeTec.ProductVariantController().GetProductVariant(voucherDetail.ProductVariantID);
                                    // One voucher is created per unit, taking amount and initial
                                    // amount from the definition. Quantity 2 therefore inserts two
                                    // vouchers and two history rows.
                                    if (voucherVariant.VoucherDefinitionID.HasValue)
                                    {
                                        Business.Fenrotor.SolmeTec.VoucherDefinition definition = new Business.Fenrotor.SolmeTec.VoucherDefinitionController().GetVoucherDefinition(voucherVariant.VoucherDefinitionID.Value);
                                        for (int k = 0; k < voucherDetail.Quantity; k++)
                                        {
                                            Business.Fenrotor.SolmeTec.Voucher voucher = new Business.Fenrotor.SolmeTec.Voucher();
                                            voucher.VoucherDefinitionID = definition.VoucherDefinitionID;
                                            voucher.Amount = definition.Amount;
                                            voucher.Status = 2;
                                            voucher.AssignedUserID = new int?(this.salesOrder.UserID.Value);
                                            voucher.Deleted = false;
                                            voucher.AdminNotes = null;
                                            voucher.PortalID = base.PortalId;
                                            voucher.UpdateDate = DateTime.UtcNow;
                                            Guid codeGuid = Guid.NewGuid();
                                            // The code is the first 16 characters of the Base32
                                            // form of a fresh GUID, uppercased and encrypted with
                                            // the security key before storage.
                                            voucher.Code = Security.Cryptography.StringCrypt.Encrypt(Text.StringConvert.ToBase32String(codeGuid.ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                            voucher.InitialAmount = definition.Amount;
                                            voucher.IssueDate = DateTime.UtcNow;
                                            voucher.CreateDate = DateTime.UtcNow;
                                            voucher.SalesOrderDetailID = new int?(voucherDetail.SalesOrderDetailID);
                                            voucherController.Insert(voucher);
                                            Business.Fenrotor.SolmeTec.VoucherHistory history = new Business.Fenrotor.SolmeTec.VoucherHistory();
                                            history.AmountAdjustment = voucher.Amount;
                                            history.CreateDate = DateTime.UtcNow;
                                            history.HistoryDate = DateTime.UtcNow;
                                            history.Operation = 3;
                                            history.UpdateDate = DateTime.UtcNow;
                                            // VoucherID is read from the voucher after Insert. The
                                            // history row records operation 3 with the full amount
                                            // as its adjustment and links to this order.
                                            history.VoucherID = voucher.VoucherID;
                                            history.SalesOrderID = new int?(this.salesOrder.SalesOrderID);
                                            voucherHistoryController.Insert(history);
                                            // The promotion calculation runs per voucher after its
                                            // history row is written, and the voucher is then
                                            // collected for one combined receipt.
                                            voucherController.CalculateVoucherPromotion(voucher, base.PortalId, this.user, base.Request.UserHostAddress);
                                            vouchers.Add(voucher);
                                        }
                                    }
                                }
                                try
                                {
                                    // A single voucher receipt covers all vouchers issued for the
                                    // order. It is sent only when some were issued and the setting
                                    // is on.
                                    if ((vouchers.Count > 0) && Configuration.CommunicationVoucherReceiptEmailActive)
                                    {
                                        string from = "";
                                        string sender = "";
                                        string fromEmail = "";
                                        string toEmail = "";
                                        string subject = "";
                                        string body = "";
                                        new Business.Fenrotor.SolmeTec.CommunicationController().CreateVoucherReceiptEmail(this.salesOrder, vouchers, this.user, base.PortalId, out from, out sender, out fromEmail, out toEmail, out subject, out body);
                                        if (string.IsNullOrEmpty(body.Trim()))
                                        {
                                            Mail.SendMail(from, sender, fromEmail, toEmail, subject, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            Mail.SendMail(from, sender, fromEmail, toEmail, body, "", HiddenStrings.StringTable.GetString(824420), "", "", "", "");
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exception, false);
                                }
                            }
                            // The cart cookie, the session payments and the wish list id are
                            // cleared only after the success steps above. An uncaught failure
                            // earlier goes to the outer catch and leaves the cart in place.
                            Business.Fenrotor.SolmeTec.CartController.Instance.DeleteCartCookie(base.PortalId);
                            Business.Fenrotor.SolmeTec.CartController.Instance.ClearSalesPaymentSession(base.PortalId);
                            this.SessionStore.SetValue(Business.Fenrotor.SolmeTec.Global.SessionKeys.WishListID + HiddenStrings.StringTable.GetString(824432) + base.PortalId, null);
                            try
                            {
                                // Status 9 sends the quote email. Otherwise the order method
                                // decides between receipt and invoice, each behind its own
                                // setting.
                                if (this.salesOrder.Status == 9)
                                {
                                    if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                                    {
                                        string from = "";
                                        string sender = "";
                                        string fromEmail = "";
                                        string toEmail = "";
                                        string subject = "";
                                        string body = "";
                                        new Business.Fenrotor.SolmeTec.CommunicationController().CreateSalesOrderQuoteEmail(this.salesOrder, this.salesPayments, this.user, base.PortalId, out from, out sender, out fromEmail, out toEmail, out subject, out body);
                                        if (string.IsNullOrEmpty(body.Trim()))
                                        {
                                            Mail.SendMail(from, sender, fromEmail, toEmail, subject, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            Mail.SendMail(from, sender, fromEmail, toEmail, body, "", HiddenStrings.StringTable.GetString(824438), "", "", "", "");
                                        }
                                    }
                                }
                                else if (this.SalesOrderMethodsRadioButtonList.SelectedValue == HiddenStrings.StringTable.GetString(824450))
                                {
                                    if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                                    {
                                        string from = "";
                                        string sender = "";
                                        string fromEmail = "";
                                        string toEmail = "";
                                        string subject = "";
                                        string body = "";
                                        new Business.Fenrotor.SolmeTec.CommunicationController().CreateSalesOrderReceiptEmail(this.salesOrder, this.salesPayments, this.user, base.PortalId, out from, out sender, out fromEmail, out toEmail, out subject, out body);
                                        if (string.IsNullOrEmpty(body.Trim()))
                                        {
                                            Mail.SendMail(from, sender, fromEmail, toEmail, subject, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            Mail.SendMail(from, sender, fromEmail, toEmail, body, "", HiddenStrings.StringTable.GetString(824486), "", "", "", "");
                                        }
                                    }
                                }
                                else if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                                {
                                    string from = "";
                                    string sender = "";
                                    string fromEmail = "";
                                    string toEmail = "";
                                    string subject = "";
                                    string body = "";
                                    new Business.Fenrotor.SolmeTec.CommunicationController().CreateSalesOrderInvoiceEmail(this.salesOrder, this.salesPayments, this.user, base.PortalId, out from, out sender, out fromEmail, out toEmail, out subject, out body);
                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        Mail.SendMail(from, sender, fromEmail, toEmail, subject, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(from, sender, fromEmail, toEmail, body, "", HiddenStrings.StringTable.GetString(824498), "", "", "", "");
                                    }
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                // The alert email is independent of the customer email above and
                                // is sent whenever its setting is on.
                                if (Configuration.CommunicationSalesOrderAlertEmailActive)
                                {
                                    string from = "";
                                    string sender = "";
                                    string fromEmail = "";
                                    string toEmail = "";
                                    string subject = "";
                                    string body = "";
                                    new Business.Fenrotor.SolmeTec.CommunicationController().CreateSalesOrderAlertEmail(this.salesOrder, this.salesPayments, this.user, base.PortalId, out from, out sender, out fromEmail, out toEmail, out subject, out body);
                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        Mail.SendMail(from, sender, fromEmail, toEmail, subject, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(from, sender, fromEmail, toEmail, body, "", HiddenStrings.StringTable.GetString(824510), "", "", "", "");
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exception, false);
                            }
                            // The confirmation link carries the order GUID and the session
                            // transaction token. It points to the localised tab holding the
                            // Confirmation module definition for this portal.
                            string[] confirmationParameters = new string[] { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID + HiddenStrings.StringTable.GetString(824522) + this.salesOrder.SalesOrderGUID, Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken + HiddenStrings.StringTable.GetString(824528) + this.SessionStore.GetValue<string>(Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + HiddenStrings.StringTable.GetString(824534) + base.PortalId) };
                            string absolutePath = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(new DotNetNuke.Entities.Modules.ModuleController().GetModuleByDefinition(base.PortalId, Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Confirmation).TabID, base.PortalId), null, confirmationParameters);
                            // A callback cannot use a server redirect, so navigation is done by a
                            // startup script. Otherwise Redirect with endResponse false lets the
                            // method reach return normally.
                            if (isCallback)
                            {
                                this.Page.ClientScript.RegisterStartupScript(base.GetType(), HiddenStrings.StringTable.GetString(824540), HiddenStrings.StringTable.GetString(824584) + absolutePath + HiddenStrings.StringTable.GetString(824630), true);
                            }
                            else
                            {
                                this.Response.Redirect(absolutePath, false);
                            }
                            return;
                        }
                        // This is reached only when processing returned false. Response code 1
                        // means the gateway wants further customer interaction through a redirect
                        // URL or a form post.
                        if (gatewayPayment.PaymentGatewayResponseCode.Value == 1)
                        {
                            if (!string.IsNullOrEmpty(gatewayPayment.PaymentGatewayPaymentRedirectUrl))
                            {
                                this.Response.Redirect(gatewayPayment.PaymentGatewayPaymentRedirectUrl, false);
                                return;
                            }
                            // The form post is used only when there is no redirect URL, because
                            // the redirect branch returns first.
                            if (!string.IsNullOrEmpty(gatewayPayment.PaymentGatewayPaymentFormPost))
                            {
                                // For this target the transformed form markup is registered
                                // through ScriptManager on UpdatePanel1, so it runs after a
                                // partial postback. There is no return here, so execution
                                // continues to the code checks below.
                                if (gatewayPayment.PaymentGatewayPaymentTarget == HiddenStrings.StringTable.GetString(824638))
                                {
                                    string scriptPrefix = HiddenStrings.StringTable.GetString(824656);
                                    string paymentGatewayPaymentFormPost = gatewayPayment.PaymentGatewayPaymentFormPost;
                                    paymentGatewayPaymentFormPost = paymentGatewayPaymentFormPost.Replace(HiddenStrings.StringTable.GetString(824886), HiddenStrings.StringTable.GetString(824900)).Replace(HiddenStrings.StringTable.GetString(824946), HiddenStrings.StringTable.GetString(824952)).Replace(HiddenStrings.StringTable.GetString(824960), HiddenStrings.StringTable.GetString(824966));
                                    string formScript = HiddenStrings.StringTable.GetString(824974) + paymentGatewayPaymentFormPost + HiddenStrings.StringTable.GetString(825042);
                                    System.Web.UI.ScriptManager.RegisterStartupScript(this.UpdatePanel1, this.UpdatePanel1.GetType(), HiddenStrings.StringTable.GetString(825140), scriptPrefix + formScript, true);
                                }
                                else
                                {
                                    // Other targets wrap the form markup, with its own
                                    // replacements, in a page startup script and return at once.
                                    string postScript = HiddenStrings.StringTable.GetString(825190) + gatewayPayment.PaymentGatewayPaymentFormPost.Replace(HiddenStrings.StringTable.GetString(825318), HiddenStrings.StringTable.GetString(825324)).Replace(HiddenStrings.StringTable.GetString(825332), HiddenStrings.StringTable.GetString(825338)) + HiddenStrings.StringTable.GetString(825346);
                                    this.Page.ClientScript.RegisterStartupScript(base.GetType(), HiddenStrings.StringTable.GetString(825418), postScript, true);
                                    return;
                                }
                            }
                        }
                        // Code 100 shows the localised declined message followed by the gateway
                        // message. Codes 200 and 300 show the generic error and log the gateway
                        // message. Any other code adds no message.
                        if (gatewayPayment.PaymentGatewayResponseCode.Value == 100)
                        {
                            this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_PaymentDeclined, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile) + HiddenStrings.StringTable.GetString(825468) + gatewayPayment.PaymentGatewayResponseMessage, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        }
                        else if ((gatewayPayment.PaymentGatewayResponseCode.Value == 200) || (gatewayPayment.PaymentGatewayResponseCode.Value == 300))
                        {
                            this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_SalesOrderProcessingError, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, new Exception(gatewayPayment.PaymentGatewayResponseMessage), false);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The catch-all shows only the generic processing-error text, including for card
                // validation or parsing failures, and logs the exception without rethrowing.
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_SalesOrderProcessingError, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exception, false);
            }
        }
    }
}
