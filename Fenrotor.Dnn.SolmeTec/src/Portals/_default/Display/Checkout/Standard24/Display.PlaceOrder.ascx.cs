/*
 * Finishes an order placed on the checkout page. It builds the customer's user payment from the
 * billing fields and, for the Checkout method, a new sales payment with encrypted card, bank or
 * stored-profile details. It then checks availability and validation, recalculates and saves the
 * order, and routes it to quote, gateway-payment or purchase-order processing. On success it
 * stores recurring payments, moves uploaded files, scores fraud, runs order and product actions,
 * issues rights, vouchers, rewards and tax, clears the cart and payment session, sends mails and
 * redirects to confirmation. On failure it follows the gateway's redirect or form post, or shows a
 * decline or error message.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.UI.Skins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Completes the order: records the payment, processes the order and redirects to the confirmation page.
        /// </summary>
        private void CompleteOrder(bool localCheckout)
        {
            // One catch around the whole flow turns any uncaught failure, including the invalid
            // card number exception thrown below, into the generic processing-error message plus a
            // logged exception.
            try
            {
                // When localCheckout is true no payment data is rebuilt: the current salesPayments
                // list and whatever user payment is already in session are used as they are.
                if (!localCheckout)
                {
                    // The purchase order number is copied for every non-local order, whichever
                    // method is selected.
                    salesOrderSet.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                    // The user payment copies the billing address. It is kept in session and
                    // becomes the stored payment when recurring or deferred billing is needed
                    // below.
                    UserPayment userPayment = new UserPayment();
                    userPayment.UserPaymentGUID = Guid.NewGuid();
                    userPayment.PortalID = this.PortalId;
                    userPayment.UserID = this.user.UserID;

                    userPayment.FirstName = salesOrderSet.BillingFirstName;
                    userPayment.LastName = salesOrderSet.BillingLastName;
                    userPayment.Company = salesOrderSet.BillingCompany;
                    userPayment.CountryCode = salesOrderSet.BillingCountryCode;
                    userPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                    userPayment.Street = salesOrderSet.BillingStreet;
                    userPayment.City = salesOrderSet.BillingCity;
                    userPayment.PostalCode = salesOrderSet.BillingPostalCode;
                    userPayment.Phone = salesOrderSet.BillingPhone;
                    userPayment.Email = salesOrderSet.BillingEmail;
                    userPayment.BusinessTaxNumber = salesOrderSet.BusinessTaxNumber;

                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.CreateDate = DateTime.UtcNow;

                    // Only the Checkout method collects payment details; any other selected method
                    // is recorded as cash on delivery.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.EnumTranslator.Translate(Global.SalesOrderMethodType.Checkout))
                    {
                        // create the new sales payment
                        SalesPayment salesPayment = new SalesPayment();
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = (int)Global.SalesPaymentOriginType.Checkout;
                        // The payment is set to the full order total here; CalculateAll later runs
                        // over the whole payment list before the order is saved.
                        salesPayment.Amount = salesOrderSet.TotalAmount;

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

                        // The selected value is parsed as the integer value of PaymentMethodType,
                        // so a non-numeric value throws and ends in the outer catch.
                        salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The gateway is looked up per portal from the payment method; its name is
                        // reused later in the error URL.
                        salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)(Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod)), this.PortalId);
                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.DebitCheque)
                        {
                            salesPayment.InstitutionName = InstitutionNameTextBox.Text;
                            salesPayment.InstitutionNumber = InstitutionNumberTextBox.Text;
                            salesPayment.AccountType = int.Parse(AccountTypeDropDownList.SelectedValue);
                            // The account number is stored only in encrypted form under the
                            // configured key; the hint alone keeps the last four digits in clear.
                            salesPayment.AccountNumber = SymmetricStringCrypt.Encrypt(AccountNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                            // Remove(0, Length - 4) keeps the last four characters, so
                            // "0012345678" gives "5678". Input shorter than four characters makes
                            // Remove throw, and the outer catch reports it.
                            salesPayment.PaymentHint = AccountNumberTextBox.Text.Remove(0, AccountNumberTextBox.Text.Length - 4);
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // Dashes are stripped before the number check and before encryption,
                            // so "4111-1111-1111-1111" is handled as sixteen digits. A failed
                            // check throws before anything is saved.
                            if (!Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace("-", "")))
                            {
                                throw new ArgumentException("The credit card number is invalid.");
                            }

                            salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace("-", ""), Configuration.DecryptedSecurityEncryptionKey);
                            // Applies the same last-four rule as the account number, to the card
                            // number without dashes.
                            salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace("-", "").Remove(0, CreditCardNumberTextBox.Text.Replace("-", "").Length - 4);
                            salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                            // Expiry month and year are encrypted separately, each as its
                            // drop-down value.
                            salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.StoredCreditCard && PaymentProfileRadioButtonList.SelectedValue != "")
                        {
                            // The selected value holds two parts joined by "|": part 0 is the
                            // profile number and part 1 the payment number, and each is encrypted
                            // on its own. A value without "|" makes part 1 out of range.
                            string[] paymentProfileType = PaymentProfileRadioButtonList.SelectedValue.Split(new char[] { '|' });

                            salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(paymentProfileType[0], Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentProfileType[1], Configuration.DecryptedSecurityEncryptionKey);
                            // For a stored card the hint is the list item's visible text rather
                            // than a digit suffix.
                            salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                        }

                        // The user payment receives the values already encrypted on the sales
                        // payment, so both hold the same ciphertext.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;
                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.DebitCheque)
                        {
                            userPayment.InstitutionName = salesPayment.InstitutionName;
                            userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                            userPayment.AccountType = salesPayment.AccountType;
                            userPayment.AccountNumber = salesPayment.AccountNumber;
                            userPayment.PaymentHint = salesPayment.PaymentHint;
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = salesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.StoredCreditCard)
                        {
                            userPayment.ProfileNumber = salesPayment.ProfileNumber;
                            userPayment.PaymentNumber = salesPayment.PaymentNumber;
                            userPayment.PaymentHint = salesPayment.PaymentHint;
                        }

                        // At most one direct payment is kept. The first payment that is neither a
                        // group nor a voucher payment is replaced, while group and voucher
                        // payments stay in the list.
                        SalesPayment foundSalesPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.Group && p.PaymentMethod != (int)PaymentMethodType.Voucher).FirstOrDefault();
                        if (foundSalesPayment != null)
                        {
                            this.salesPayments.Remove(foundSalesPayment);
                        }

                        this.salesPayments.Add(salesPayment);
                        // Writing the list back to session lets later requests, including a
                        // gateway return, see the new payment.
                        CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);

                        // need to do here to allow for error redirect
                        this.SessionStore.SetValue(Global.SessionKeys.UserPayment + Global.SessionValueDelimiter + PortalId.ToString(), userPayment);
                    }
                    else
                    {
                        // Non-checkout orders record the user payment as cash on delivery, so it
                        // is still available for an error redirect and for recurring billing
                        // below.
                        userPayment.PaymentMethod = (int)PaymentMethodType.CashOnDelivery;

                        // need to do here to allow for error redirect
                        this.SessionStore.SetValue(Global.SessionKeys.UserPayment + Global.SessionValueDelimiter + PortalId.ToString(), userPayment);

                        // clear any payments on the basket as this purchase order is set to zero.
                        this.salesPayments.Clear();
                        CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                        this.SessionStore.SetValue(Global.SessionKeys.UserPayment + Global.SessionValueDelimiter + PortalId.ToString(), userPayment);
                    }
                }

                // When the order cannot be checked out, the method returns before anything is
                // saved. The message comes back through the ref element; if its text for the
                // current locale is empty, no message is shown.
                XElement salesOrderMessage = null;
                if (!this.salesOrderController.IsAvailableForCheckout(this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId, ref salesOrderMessage))
                {
                    string message = ContentLocale.GetValue(salesOrderMessage);
                    if (!string.IsNullOrEmpty(message))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                    }

                    return;
                }

                // Runs the same validation as Revalidate, but here any failure appears as a yellow
                // warning and stops the order before it is saved.
                List<ValidationResult> results = this.salesOrderController.Validate(this.salesOrderSet, this.user, this.Request.UserHostAddress, this.PortalId, false, false);
                if (results.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(Global.StringDelimiters.Comma, results.Select(vr => vr.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                    return;
                }

                // recalculate just before saving
                CartController.Instance.CalculateAll(this.salesOrderSet, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);

                // update the sales order header
                this.salesOrderController.Update(this.salesOrderSet.SalesOrder);

                // determine if first payment used
                SalesPayment firstSalesPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.Group && p.PaymentMethod != (int)PaymentMethodType.Voucher).FirstOrDefault();

                // Create a transaction token.
                SessionStore.SetValue(Global.SessionKeys.TransactionToken + Global.SessionValueDelimiter + PortalId.ToString(), Guid.NewGuid().ToString());

                // Each branch sets saved from its processing call. True runs the fulfilment steps
                // below; false falls through to the gateway-response handling.
                bool saved = false;
                // Quotes take priority over the selected method, so an order with a quoted product
                // never goes to the payment gateway.
                if (salesOrderSet.HasQuotedProduct)
                {
                    saved = CartController.Instance.ProcessQuotedOrder(this.salesOrderSet, this.PortalId);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.EnumTranslator.Translate(Global.SalesOrderMethodType.Checkout))
                {
                    // Payment Processing 
                    // Create a return url to send to the payment gateway to return to this site
                    string[] returnQueryString = new string[]
                    {
                        Global.QueryStringKeys.PaymentReturnAction + Global.QueryStringValueDelimiter + Global.PaymentReturnActionTypeTranslator.Translate(Global.PaymentReturnActionType.PaymentReturn),
                        Global.QueryStringKeys.SalesOrderGUID + Global.QueryStringValueDelimiter + this.salesOrderSet.SalesOrder.SalesOrderGUID.ToString(),
                        Global.QueryStringKeys.TransactionToken + Global.QueryStringValueDelimiter + this.SessionStore.GetValue(Global.SessionKeys.TransactionToken + Global.SessionValueDelimiter + PortalId.ToString())?.ToString()
                    };

                    // NavigateURL can return a relative path; combining it with the request URL
                    // gives an absolute address that a remote gateway can call. It carries the
                    // order GUID and the new transaction token.
                    string returnUrl = new Uri(this.Request.Url, Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, null, returnQueryString)).ToString();

                    string[] postbackQueryString = new string[]
                    {
                        Global.QueryStringKeys.PaymentReturnAction + Global.QueryStringValueDelimiter + Global.PaymentReturnActionTypeTranslator.Translate(Global.PaymentReturnActionType.PaymentPostback),
                        Global.QueryStringKeys.SalesOrderGUID + Global.QueryStringValueDelimiter + this.salesOrderSet.SalesOrder.SalesOrderGUID.ToString()
                    };

                    // The postback URL carries only the action and the order GUID, with no token.
                    string postbackUrl = new Uri(this.Request.Url, Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, null, postbackQueryString)).ToString();

                    // Points at the payment redirect page and passes the portal ID and the
                    // URL-encoded gateway name of the first direct payment; it is null when there
                    // is no such payment.
                    string errorUrl = firstSalesPayment == null ? null : new Uri(this.Request.Url, this.Page.ResolveUrl("~/DesktopModules/Fenrotor/SolmeTec/PaymentRedirect.aspx?" + Global.QueryStringKeys.PortalID + Global.QueryStringValueDelimiter + this.PortalId.ToString() + Global.QueryStringDelimiter + Global.QueryStringKeys.PaymentGateway + Global.QueryStringValueDelimiter + HttpUtility.UrlEncode(firstSalesPayment.PaymentGateway))).ToString();

                    saved = CartController.Instance.ProcessCheckoutPayment(salesOrderSet, salesPayments, this.user, this.PortalId, returnUrl, postbackUrl, errorUrl, localCheckout);
                }
                else
                {
                    // Orders that are neither quotes nor Checkout go here, with no gateway and no
                    // URLs.
                    saved = CartController.Instance.ProcessPurchaseOrder(salesOrderSet, this.PortalId);
                }

                if (saved)
                {
                    // check if there is a recurring or deferred billing required, otherwise ignore
                    bool recurringOrDeferredProducts = false;
                    // The loop stops at the first order line whose active required products have a
                    // defer date or a positive defer interval; one such line is enough to need a
                    // stored payment.
                    RequiredProductController requiredProductController = new RequiredProductController();
                    foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                    {
                        if (requiredProductController.GetActiveRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID).Any(p => p.DeferDate.HasValue || p.DeferInterval > 0))
                        {
                            recurringOrDeferredProducts = true;
                            break;
                        }
                    }

                    if (recurringOrDeferredProducts || salesOrderSet.HasRecurringProduct)
                    {
                        // Store the payment separately so that it may be used for line item scheduled payments.
                        UserPaymentController userPaymentController = new UserPaymentController();
                        // Reads the user payment put in session earlier in this flow; the cast
                        // requires that value to be a UserPayment.
                        UserPayment storedPayment = (UserPayment)this.SessionStore.GetValue(Global.SessionKeys.UserPayment + Global.SessionValueDelimiter + PortalId.ToString());
                        if (firstSalesPayment != null)
                        {
                            // For PayPal Express, Payflow Pro, Google and Amazon, the gateway's
                            // references are copied onto the stored payment, so later scheduled
                            // charges use them instead of local details.
                            if (firstSalesPayment.PaymentMethod == (int)PaymentMethodType.PayPalExpressCheckout)
                            {
                                storedPayment.ProfileNumber = firstSalesPayment.PaymentGatewayProfileNumber;
                                storedPayment.PaymentNumber = firstSalesPayment.PaymentGatewayPaymentNumber;
                                storedPayment.PaymentHint = firstSalesPayment.PaymentGatewayPaymentHint;
                            }
                            else if (firstSalesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                            {
                                // With card tokenization on, the card is first registered with the
                                // gateway; then the raw card fields are blanked and the gateway's
                                // references copied in. If registration throws, the error is
                                // logged and the encrypted card fields stay.
                                if (Configuration.PaymentMethodsCreditCardTokenActive)
                                {
                                    try
                                    {
                                        UserPaymentController.Instance.CreatePayment(storedPayment, this.PortalId);
                                        storedPayment.CreditCardNumber = null;
                                        storedPayment.CreditCardExpiryMonth = null;
                                        storedPayment.CreditCardExpiryYear = null;
                                        storedPayment.CreditCardHint = null;
                                        storedPayment.CreditCardCvv = null;
                                        storedPayment.PaymentNumber = storedPayment.PaymentGatewayPaymentNumber;
                                        storedPayment.ProfileNumber = storedPayment.PaymentGatewayProfileNumber;
                                        storedPayment.PaymentHint = storedPayment.PaymentGatewayPaymentHint;
                                    }
                                    catch (Exception ex)
                                    {
                                        Exceptions.ProcessModuleLoadException(this, ex, false);
                                    }
                                }
                            }
                            else if (firstSalesPayment.PaymentMethod == (int)PaymentMethodType.PayPalPayflowPro)
                            {
                                storedPayment.ProfileNumber = firstSalesPayment.PaymentGatewayProfileNumber;
                                storedPayment.PaymentNumber = firstSalesPayment.PaymentGatewayPaymentNumber;
                            }
                            else if (firstSalesPayment.PaymentMethod == (int)PaymentMethodType.GoogleCheckout || firstSalesPayment.PaymentMethod == (int)PaymentMethodType.AmazonCheckout)
                            {
                                storedPayment.PaymentNumber = firstSalesPayment.PaymentGatewayPaymentNumber;
                            }
                        }

                        // An existing matching stored payment is reused rather than inserted
                        // again. Only a new one is inserted, and its CVV is dropped first unless
                        // the configuration allows storing it.
                        UserPayment existingStoredPayment = userPaymentController.FindMatchingUserPayment(storedPayment);

                        if (existingStoredPayment == null)
                        {
                            if (Configuration.SecurityStoreCreditCardVerification == false)
                            {
                                storedPayment.CreditCardCvv = null;
                            }

                            userPaymentController.Insert(storedPayment);
                        }
                        else
                        {
                            storedPayment = existingStoredPayment;
                        }

                        RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();
                        // The recurring order is built with whichever payment was inserted or
                        // matched.
                        recurringSalesOrderController.CreateRecurringSalesOrder(salesOrderSet, storedPayment, PortalId);
                    }

                    // move any saved files
                    string saveDirectory = Request.MapPath(Global.FilePaths.ModuleFolder) + "Files\\" + PortalId.ToString() + "\\";
                    // Files from the order form and from each line's form are moved into
                    // Files\<portal id>\ under the module folder.
                    CartController.Instance.MovePostedFiles(saveDirectory, salesOrderSet.DynamicFormResult);
                    foreach (SalesOrderDetail detail in salesOrderSet.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(saveDirectory, detail.DynamicFormResult);
                    }

                    // fraud prevention
                    try
                    {
                        // prior to fraud check but after order complete
                        if (Configuration.RiskMethodsFraudActive && this.SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != Global.UserContextType.Admin.ToString())
                        {
                            // Fraud scoring is skipped when the session's user context is Admin.
                            // The score and the configured risk gateway are saved with a second
                            // order update, and any failure is logged without stopping the order.
                            RiskMethodController riskMethodController = new RiskMethodController();

                            // add session scoped info to notes
                            riskMethodController.RegisterOrderCompletedEvent(salesOrderSet, salesPayments, PortalId);

                            // Run the stored risk models.
                            salesOrderSet.FraudScore = riskMethodController.GetFraudScore(salesOrderSet, salesPayments, PortalId);
                            salesOrderSet.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;
                            this.salesOrderController.Update(salesOrderSet.SalesOrder);
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // re-get the sessions (there might be a payment processor that saved them)
                    salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrderSet.SalesOrder.SalesOrderID).ToList();

                    // The order-level action runs once; then each line's product action runs once
                    // per unit, so a quantity of 3 calls it three times. The user's cache entry is
                    // cleared afterwards.
                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        this.salesOrderController.PlaceOrderAction(salesOrderSet, salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);

                        // product action
                        ProductVariantController productVariantController = new ProductVariantController();
                        foreach (SalesOrderDetail salesOrderDetail in this.salesOrderSet.SalesOrderDetails)
                        {
                            ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
                            for (int i = 0; i < salesOrderDetail.Quantity; i++)
                            {
                                productVariantController.PlaceOrderAction(salesOrderDetail, salesOrderDetail.SalesOrder, salesPayments, productVariant, this.user, this.Request.UserHostAddress, this.PortalId);
                            }
                        }

                        DataCache.ClearUserCache(this.salesOrderSet.PortalID, this.user.Username);
                    }

                    // rewards referrals
                    if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && Configuration.RewardsPointRewardOrderDelay == 0)
                    {
                        // Points are awarded here only when no delay is configured and the order
                        // is backordered or its payment status is Payment.
                        if (this.salesOrderSet.Status == (int)Global.SalesOrderStatusType.Backordered || this.salesOrderSet.SalesPaymentStatus == (int)Global.SalesPaymentStatusType.Payment)
                        {
                            this.rewardsPointController.RewardPoints(salesOrderSet, PortalId);
                        }
                    }

                    // rights assignment and emails
                    if (this.salesOrderSet.Status == (int)Global.SalesOrderStatusType.Backordered || this.salesOrderSet.SalesPaymentStatus == (int)Global.SalesPaymentStatusType.Payment)
                    {
                        // check if there are any rights needed
                        List<Right> rights = new List<Right>();
                        // Rights are issued only for backordered or paid orders. For each line
                        // with a right definition, the oldest unassigned rights by create date are
                        // taken, one per unit.
                        ProductVariantController productVariantController = new ProductVariantController();
                        RightController rightController = new RightController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.RightDefinitionID != null)
                            {
                                List<Right> detailRights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(r => r.CreateDate).Take(salesOrderDetail.Quantity).ToList();

                                // make sure there are enough assigned
                                if (detailRights.Count < salesOrderDetail.Quantity)
                                {
                                    // A shortfall is logged and that line is skipped entirely, so
                                    // it gets no rights while the other lines still proceed.
                                    Exceptions.ProcessModuleLoadException(this, new InvalidOperationException("There are not enough rights in inventory."), false);
                                    continue;
                                }

                                for (int j = 0; j < salesOrderDetail.Quantity; j++)
                                {
                                    // Each right is tied to the ordering user and to the order
                                    // line; the receipts below group rights by that line's sales
                                    // order.
                                    detailRights[j].AssignedUserID = salesOrderSet.UserID;
                                    detailRights[j].IssueDate = DateTime.UtcNow;
                                    detailRights[j].UpdateDate = DateTime.UtcNow;
                                    detailRights[j].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                    // Each right is saved as soon as it is assigned, so rights
                                    // assigned before a later failure stay assigned.
                                    rightController.Update(detailRights[j]);
                                }

                                rights.AddRange(detailRights);
                            }
                        }

                        // send a receipt to the user that the right is issued.
                        try
                        {
                            if (rights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                            {
                                // Receipts are sent per split sales order, each listing only the
                                // rights whose line belongs to it; a split order with no rights
                                // gets no mail.
                                foreach (SalesOrder splitSalesOrder in this.salesOrderSet.SalesOrders)
                                {
                                    List<Right> assignedRights = rights.Where(r => r.SalesOrderDetail.SalesOrderID == splitSalesOrder.SalesOrderID).ToList();

                                    if (assignedRights.Count > 0)
                                    {
                                        string from = "", displayName = "", to = "", cc = "", bcc = "", body = "";

                                        // generate the email
                                        new CommunicationController().CreateRightReceiptEmail(splitSalesOrder, assignedRights, this.user, this.PortalId, ref from, ref displayName, ref to, ref cc, ref bcc, ref body);

                                        // A body that is empty or only whitespace selects the
                                        // first SendMail form; otherwise the HTML form with the
                                        // body is used. The other mail blocks below make the same
                                        // check.
                                        if (string.IsNullOrEmpty(body.Trim()))
                                        {
                                            Mail.SendMail(from, displayName, to, cc, bcc, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                                        }
                                        else
                                        {
                                            Mail.SendMail(from, displayName, to, cc, body, string.Empty, Global.MailFormatType.Html, string.Empty, string.Empty, string.Empty, string.Empty);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // vouchers assignment and emails
                    if (this.salesOrderSet.Status == (int)Global.SalesOrderStatusType.Backordered || this.salesOrderSet.SalesPaymentStatus == (int)Global.SalesPaymentStatusType.Payment)
                    {
                        // check if there are any vouchers needed
                        List<Voucher> vouchers = new List<Voucher>();
                        // Vouchers follow the same backordered-or-paid rule. One voucher is
                        // created per unit for each line with a voucher definition, and the
                        // definition's amount sets both its amount and its initial amount.
                        ProductVariantController productVariantController = new ProductVariantController();
                        VoucherController voucherController = new VoucherController();
                        VoucherHistoryController voucherHistoryController = new VoucherHistoryController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.VoucherDefinitionID != null)
                            {
                                VoucherDefinitionController voucherDefinitionController = new VoucherDefinitionController();
                                VoucherDefinition voucherDefinition = voucherDefinitionController.GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

                                for (int j = 0; j < salesOrderDetail.Quantity; j++)
                                {
                                    Voucher voucher = new Voucher();
                                    voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                    voucher.Amount = voucherDefinition.Amount;
                                    voucher.Status = (int)VoucherStatusType.Active;
                                    voucher.AssignedUserID = salesOrderSet.UserID;
                                    voucher.Deleted = false;
                                    voucher.AdminNotes = null;
                                    voucher.PortalID = this.PortalId;
                                    voucher.UpdateDate = DateTime.UtcNow;
                                    // The code is the first 16 Base32 characters of a new GUID's
                                    // bytes, upper-cased, then encrypted with the configured key
                                    // before storage.
                                    voucher.Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                    voucher.InitialAmount = voucherDefinition.Amount;
                                    voucher.IssueDate = DateTime.UtcNow;
                                    voucher.CreateDate = DateTime.UtcNow;
                                    voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

                                    // The voucher is inserted before its history row because the
                                    // history reads voucher.VoucherID after this insert.
                                    voucherController.Insert(voucher);

                                    VoucherHistory voucherHistory = new VoucherHistory();
                                    voucherHistory.AmountAdjustment = voucher.Amount;
                                    voucherHistory.CreateDate = DateTime.UtcNow;
                                    voucherHistory.HistoryDate = DateTime.UtcNow;
                                    voucherHistory.Operation = (int)VoucherOperationType.Issue;
                                    voucherHistory.UpdateDate = DateTime.UtcNow;
                                    voucherHistory.VoucherID = voucher.VoucherID;
                                    voucherHistory.SalesOrderID = salesOrderDetail.SalesOrderID;
                                    // The history row records the issue as an adjustment equal to
                                    // the voucher amount, linked to the line's sales order.
                                    voucherHistoryController.Insert(voucherHistory);

                                    // calculate the promotion
                                    voucherController.CalculateVoucherPromotion(voucher, this.PortalId, this.user, this.Request.UserHostAddress);

                                    vouchers.Add(voucher);
                                }
                            }
                        }

                        // send a receipt to the user that the voucher is issued.
                        try
                        {
                            if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                            {
                                foreach (SalesOrder splitSalesOrder in this.salesOrderSet.SalesOrders)
                                {
                                    // Vouchers are grouped by split order through their line, as
                                    // the rights are.
                                    List<Voucher> assignedVouchers = vouchers.Where(r => r.SalesOrderDetail.SalesOrderID == splitSalesOrder.SalesOrderID).ToList();

                                    if (assignedVouchers.Count > 0)
                                    {
                                        string from = "", displayName = "", to = "", cc = "", bcc = "", body = "";

                                        // generate the email
                                        new CommunicationController().CreateVoucherReceiptEmail(splitSalesOrder, assignedVouchers, this.user, this.PortalId, ref from, ref displayName, ref to, ref cc, ref bcc, ref body);

                                        if (string.IsNullOrEmpty(body.Trim()))
                                        {
                                            Mail.SendMail(from, displayName, to, cc, bcc, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                                        }
                                        else
                                        {
                                            Mail.SendMail(from, displayName, to, cc, body, string.Empty, Global.MailFormatType.Html, string.Empty, string.Empty, string.Empty, string.Empty);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // tax actions
                    if (this.salesOrderSet.Status == (int)Global.SalesOrderStatusType.Backordered)
                    {
                        // Tax is committed only for backordered orders, not for orders whose
                        // payment status alone is Payment.
                        TaxClassController taxClassController = new TaxClassController();
                        taxClassController.CommitTax(this.salesOrderSet, PortalId);
                    }

                    // delete the shopping cart
                    CartController.Instance.DeleteCartCookie(this.PortalId);

                    // clear the sales payments
                    CartController.Instance.ClearSalesPaymentSession(PortalId);

                    // Remove wish in session so that it won't try to add back to cart on confirmation page
                    this.SessionStore.SetValue(Global.SessionKeys.WishListID + Global.SessionValueDelimiter + PortalId.ToString(), null);

                    // send emails
                    try
                    {
                        // The customer mail follows the same priority as processing: quote mail
                        // for quoted orders, receipt for the Checkout method, invoice otherwise,
                        // sent once per split order. The empty catch below drops any failure
                        // without logging it.
                        if (salesOrderSet.HasQuotedProduct)
                        {
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                foreach (SalesOrder splitSalesOrder in this.salesOrderSet.SalesOrders)
                                {
                                    string from = "", displayName = "", to = "", cc = "", bcc = "", body = "";

                                    // generate the email
                                    new CommunicationController().CreateSalesOrderQuoteEmail(splitSalesOrder, salesPayments, this.user, this.PortalId, ref from, ref displayName, ref to, ref cc, ref bcc, ref body);

                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        Mail.SendMail(from, displayName, to, cc, bcc, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                                    }
                                    else
                                    {
                                        Mail.SendMail(from, displayName, to, cc, body, string.Empty, Global.MailFormatType.Html, string.Empty, string.Empty, string.Empty, string.Empty);
                                    }
                                }
                            }
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.EnumTranslator.Translate(Global.SalesOrderMethodType.Checkout))
                        {
                            if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                            {
                                foreach (SalesOrder splitSalesOrder in this.salesOrderSet.SalesOrders)
                                {
                                    string from = "", displayName = "", to = "", cc = "", bcc = "", body = "";

                                    // generate the email
                                    new CommunicationController().CreateSalesOrderReceiptEmail(splitSalesOrder, salesPayments, this.user, this.PortalId, ref from, ref displayName, ref to, ref cc, ref bcc, ref body);

                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        Mail.SendMail(from, displayName, to, cc, bcc, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                                    }
                                    else
                                    {
                                        Mail.SendMail(from, displayName, to, cc, body, string.Empty, Global.MailFormatType.Html, string.Empty, string.Empty, string.Empty, string.Empty);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                            {
                                foreach (SalesOrder splitSalesOrder in this.salesOrderSet.SalesOrders)
                                {
                                    string from = "", displayName = "", to = "", cc = "", bcc = "", body = "";

                                    // generate the email
                                    new CommunicationController().CreateSalesOrderInvoiceEmail(splitSalesOrder, salesPayments, this.user, this.PortalId, ref from, ref displayName, ref to, ref cc, ref bcc, ref body);

                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        Mail.SendMail(from, displayName, to, cc, bcc, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                                    }
                                    else
                                    {
                                        Mail.SendMail(from, displayName, to, cc, body, string.Empty, Global.MailFormatType.Html, string.Empty, string.Empty, string.Empty, string.Empty);
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    try
                    {
                        // The alert mail is separate from the customer mail; it is sent per split
                        // order whenever it is enabled, and failures are logged.
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            foreach (SalesOrder splitSalesOrder in this.salesOrderSet.SalesOrders)
                            {
                                string from = "", displayName = "", to = "", cc = "", bcc = "", body = "";

                                // generate the email
                                new CommunicationController().CreateSalesOrderAlertEmail(splitSalesOrder, salesPayments, this.user, this.PortalId, ref from, ref displayName, ref to, ref cc, ref bcc, ref body);

                                if (string.IsNullOrEmpty(body.Trim()))
                                {
                                    Mail.SendMail(from, displayName, to, cc, bcc, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                                }
                                else
                                {
                                    Mail.SendMail(from, displayName, to, cc, body, string.Empty, Global.MailFormatType.Html, string.Empty, string.Empty, string.Empty, string.Empty);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // Complete the ordering process and redirect to a confirmation page.
                    string[] confirmationQueryString = new string[]
                    {
                        Global.QueryStringKeys.SalesOrderGUID + Global.QueryStringValueDelimiter + salesOrderSet.SalesOrder.SalesOrderGUID.ToString(),
                        Global.QueryStringKeys.TransactionToken + Global.QueryStringValueDelimiter + this.SessionStore.GetValue(Global.SessionKeys.TransactionToken + Global.SessionValueDelimiter + PortalId.ToString())?.ToString()
                    };
                    // The confirmation tab is found from the confirmation module's definition and
                    // localized for the portal. The query string carries the order GUID and the
                    // transaction token created earlier in this method.
                    string navigateConfirmation = Globals.NavigateURL(Util.GetLocalizedTabID(new DotNetNuke.Entities.Modules.ModuleController().GetModuleByDefinition(this.PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, this.PortalId), null, confirmationQueryString);

                    // In local checkout the redirect is done by script on window.top, so it also
                    // leaves an enclosing frame; otherwise the server redirects with endResponse
                    // false.
                    if (localCheckout)
                    {
                        Page.ClientScript.RegisterStartupScript(GetType(), "redirect", @"<script>window.top.location.href = '" + navigateConfirmation + @"';</script>", false);
                    }
                    else
                    {
                        Response.Redirect(navigateConfirmation, false);
                    }
                }
                else
                {
                    // When the order was not saved, the gateway response code on the first direct
                    // payment decides what happens. For a redirect, the browser is sent on by URL
                    // first, or by form post when only form markup is given.
                    if (firstSalesPayment.PaymentGatewayResponseCode.Value == (int)PaymentGatewayTransactionType.Redirect)
                    {
                        if (!string.IsNullOrEmpty(firstSalesPayment.PaymentGatewayPaymentRedirectUrl))
                        {
                            Response.Redirect(firstSalesPayment.PaymentGatewayPaymentRedirectUrl, false);
                            return;
                        }
                        else if (!string.IsNullOrEmpty(firstSalesPayment.PaymentGatewayPaymentFormPost))
                        {
                            // For target "Self", the gateway markup is submitted in the same
                            // window: its double quotes become "~" so it fits the script string,
                            // its post name and _blank target are removed, and a generated form is
                            // appended and submitted.
                            if (firstSalesPayment.PaymentGatewayPaymentTarget == "Self")
                            {
                                // Redirect via AJAX
                                string script = string.Empty;
                                string formPost = firstSalesPayment.PaymentGatewayPaymentFormPost.Replace("\"", "~").Replace("name=~post~", "").Replace("target=~_blank~", "");
                                script = script + "$('body').append('<form method=\"post\" action=\"" + formPost + "\"></form>');document.forms[document.forms.length-1].submit();";

                                // ScriptManager is used because this can be an UpdatePanel partial
                                // postback, where ClientScript registrations are not sent to the
                                // browser.
                                ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "jQueryManualSubmit", script, true);
                            }
                            else
                            {
                                // Redirect via post (to _blank)
                                string script = @"<script type=""text/javascript"">" + firstSalesPayment.PaymentGatewayPaymentFormPost.Replace("\"", "~").Replace("<div style=~display: none;~>", "") + @"</script>";

                                // Any other target emits the gateway markup inside a script block
                                // on the full page, with its hidden div wrapper removed.
                                Page.ClientScript.RegisterStartupScript(GetType(), "jQueryManualSubmit", script, false);
                            }

                            // After a form post nothing else is shown. A redirect response with
                            // neither a URL nor form markup shows no message either and simply
                            // ends the method.
                            return;
                        }
                    }
                    else if (firstSalesPayment.PaymentGatewayResponseCode.Value == (int)PaymentGatewayTransactionType.Declined)
                    {
                        // A decline shows the localized message followed by the gateway's response
                        // text, and logs that text as an exception.
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + " " + firstSalesPayment.PaymentGatewayResponseMessage, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                        Exceptions.ProcessModuleLoadException(this, new Exception(firstSalesPayment.PaymentGatewayResponseMessage), false);
                    }
                    else if (firstSalesPayment.PaymentGatewayResponseCode.Value == (int)PaymentGatewayTransactionType.Error || firstSalesPayment.PaymentGatewayResponseCode.Value == (int)PaymentGatewayTransactionType.Exception)
                    {
                        // Errors and exceptions show only the generic message and send the
                        // gateway's text to the log; any other response code shows nothing.
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                        Exceptions.ProcessModuleLoadException(this, new Exception(firstSalesPayment.PaymentGatewayResponseMessage), false);
                    }
                }
            }
            catch (Exception ex)
            {
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
