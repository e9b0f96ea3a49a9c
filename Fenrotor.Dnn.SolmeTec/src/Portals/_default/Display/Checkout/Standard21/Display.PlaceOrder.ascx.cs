/*
 * Handles the place-order click of a checkout page. It copies the billing fields of the shared
 * sales order set into a user payment and, for online payment, into a sales payment tender. It
 * re-checks business rules and validation, recalculates and saves the order, then passes it to the
 * cart controller as a quote, an online payment or a purchase order. On success it stores a
 * payment profile when future charges are needed, moves uploaded files, scores fraud, runs
 * place-order actions, awards points, assigns rights, issues vouchers, commits tax, clears the
 * cart, sends mail and redirects to the confirmation page. On failure the response code on the
 * first gateway tender chooses between sending the customer to the gateway and showing an error.
 * The partial class fields salesOrderSet, salesPayments, user, salesOrderController and
 * rewardsPointController are read and written throughout, as are session keys suffixed with the
 * portal id.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The order of steps matters: the session tender list and user payment are written before
        /// the business rule and validation checks, so they survive an early return. The
        /// transaction token is set before the return and confirmation URLs read it back. When
        /// simulate is true it is passed to the payment call, and the final redirect is done by
        /// client script instead of Response.Redirect.
        /// </summary>
        private void ProcessButtonClick(bool simulate)
        {
            // Every exception in this block ends in the outer catch at the end of the method. That
            // includes the invalid card ArgumentException and parse errors. The customer then sees
            // the generic localized processing error rather than the exception text, and the
            // exception is only logged.
            try
            {
                // Save the purchase order number
                salesOrderSet.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                // Create a new user payment instance
                Fenrotor.Business.Fenrotor.SolmeTec.UserPayment userPayment = new Fenrotor.Business.Fenrotor.SolmeTec.UserPayment();
                // The user payment is built for every order method, online or purchase order. It
                // is stored in session so that the recurring-profile step after processing can
                // read it back by the same portal-scoped key.
                userPayment.PortalID = PortalId;
                userPayment.UserID = user.UserID;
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

                // Check if order will be paid for online or offline
                if (SalesOrderMethodsRadioButtonList.SelectedValue == "0")
                {
                    // Create new sales payment instance
                    SalesPayment salesPayment = new SalesPayment();
                    // A fresh GUID per click means a retried checkout never reuses an earlier
                    // tender entity. The old tender for the same method is dropped from the list
                    // further down.
                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                    salesPayment.PaymentDate = DateTime.UtcNow;
                    salesPayment.CreateDate = DateTime.UtcNow;
                    salesPayment.UpdateDate = DateTime.UtcNow;
                    // Origin marks the tender as entered by the customer, as opposed to other
                    // origin types the enum may hold.
                    salesPayment.Origin = (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentOriginType.Customer;
                    // The tender amount is the order total as it stands now, read before
                    // CalculateAll runs further down in this method.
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
                    // The client address recorded on the tender is the same
                    // Request.UserHostAddress later passed to the business rule check, validation,
                    // calculation and place-order actions.
                    salesPayment.UserHostAddress = Request.UserHostAddress;
                    // Int32.Parse throws a FormatException when no payment method is selected,
                    // since SelectedValue is then an empty string. The outer catch turns that into
                    // the generic processing error.
                    salesPayment.PaymentMethod = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    // Enum.ToObject turns the parsed integer into the enum without checking that
                    // it is a defined member. The gateway is then looked up per portal for that
                    // method.
                    salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                    // Save payment method specific fields
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        // Validate credit card
                        if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace(" ", "")))
                        {
                            // The outer catch logs this message but does not show it to the
                            // customer, who sees the generic processing error instead.
                            throw new ArgumentException("Credit Card Number is invalid.");
                        }

                        // Save credit card data
                        salesPayment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""), Configuration.DecryptedSecurityEncryptionKey);
                        // Only the last four digits are kept as a plain hint. Remove(0, length -
                        // 4) drops everything before them: "4111 1111 1111 1234" loses its spaces
                        // to 16 characters, Remove(0, 12) leaves "1234". An input shorter than
                        // four characters makes the start index negative and Remove throws, which
                        // ends in the outer catch.
                        salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);

                        // The verification number is encrypted exactly as typed, without the space
                        // stripping applied to the card number, using the same decrypted security
                        // key.
                        salesPayment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);

                        // Expiry month and year are stored encrypted, as the selected dropdown
                        // values, so they can only be read back with the same key.
                        salesPayment.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.GatewayCsi)
                    {
                        // Profile fields are only set when a saved profile is selected. With none
                        // selected, the tender goes on with no profile or payment number.
                        if (PaymentProfileRadioButtonList.SelectedValue != null && PaymentProfileRadioButtonList.SelectedValue != "")
                        {
                            // The selected value carries two parts joined by '|': "A|B" gives
                            // parts[0] = "A" as profile number and parts[1] = "B" as payment
                            // number. A value with no '|' leaves a single part, and parts[1] then
                            // throws into the outer catch.
                            string[] parts = PaymentProfileRadioButtonList.SelectedValue.Split(new Char[] { '|' });

                            salesPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(parts[0], Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(parts[1], Configuration.DecryptedSecurityEncryptionKey);
                            // The hint is the visible text of the chosen list item, stored
                            // unencrypted for display.
                            salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                        }
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.EFT)
                    {
                        // For EFT only the chosen institution is recorded on the tender. No
                        // account data is taken from the form here.
                        salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                    }

                    // Map new sales payment to new user payment instance
                    userPayment.PaymentMethod = salesPayment.PaymentMethod;
                    // The user payment receives the same already-encrypted values as the tender,
                    // so both hold identical ciphertext under the one security key.
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                        userPayment.CreditCardHint = salesPayment.CreditCardHint;
                        userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                        userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                        userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.GatewayCsi)
                    {
                        // Saved-profile references are copied still encrypted. The hint is copied
                        // as the plain list text.
                        userPayment.ProfileNumber = salesPayment.ProfileNumber;
                        userPayment.PaymentNumber = salesPayment.PaymentNumber;
                        userPayment.PaymentHint = salesPayment.PaymentHint;
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.EFT)
                    {
                        userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                    }

                    // Remove previous entry for the payment method in the sales payment tender list 
                    SalesPayment s = salesPayments.Where(p => p.PaymentMethod == salesPayment.PaymentMethod).FirstOrDefault();
                    // At most one tender per payment method stays in the list. An earlier entry
                    // for the same method is replaced, and tenders of other methods are kept
                    // alongside the new one.
                    if (s != null)
                    {
                        salesPayments.Remove(s);
                    }

                    // Add new entry for the payment method in the sales payment tender list 
                    salesPayments.Add(salesPayment);

                    // Save payment options in session
                    CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                    // Save the user payment to session
                    SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId, userPayment);
                }
                else
                {
                    // Save the user payment to session
                    userPayment.PaymentMethod = (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PurchaseOrder;
                    // On the purchase order path the user payment is marked as PurchaseOrder and
                    // stored. It is written to the same key again below, after the tender list is
                    // emptied.
                    SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId, userPayment);

                    // Clear sales payment
                    salesPayments.Clear();
                    // All tenders are removed so that no earlier online tender goes along with a
                    // purchase order, and the empty list is pushed to the session.
                    CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                    // Update session user payment object
                    SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId, userPayment);
                }

                // Check that order still complies with all business rules
                XElement businessRuleResult = null;
                // IsAvailableForCheckout fills businessRuleResult by ref with a localizable XML
                // message. On failure the handler returns after the session writes above, so the
                // tender and user payment stay in session for the next attempt.
                if (!salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref businessRuleResult))
                {
                    // Extract the localized error message
                    string businessRuleMessage = ContentLocale.GetValue(businessRuleResult);
                    // An empty localized message means the method returns with no visible error
                    // shown.
                    if (!String.IsNullOrEmpty(businessRuleMessage))
                    {
                        // Display error message
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, businessRuleMessage, ModuleMessage.ModuleMessageType.RedError));
                    }

                    // Exit event handler
                    return;
                }

                // Check for sales order validation errors 
                List<ValidationResult> validationResults = salesOrderController.Validate(salesOrderSet, user, Request.UserHostAddress, PortalId);
                // Every validation message is joined with newlines into one red message box, and
                // nothing is processed further.
                if (validationResults.Count > 0)
                {
                    // Display error message
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join(Environment.NewLine, validationResults.Select(p => p.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));

                    // Exit event handler
                    return;
                }

                // Calculate sales order parameters
                CartController.Instance.CalculateAll(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);

                // Update the sales order
                salesOrderController.Update(salesOrderSet.SalesOrder);

                // Get the first gateway payment method of the set
                SalesPayment paymentMethod = salesPayments.Where(p => p.PaymentMethod <= 0 || p.PaymentMethod == (int)PaymentMethodType.GatewayCsi || p.PaymentMethod == (int)PaymentMethodType.CreditCard || p.PaymentMethod == (int)PaymentMethodType.EFT).FirstOrDefault();

                // Create the transaction token
                string transactionTokenKey = Global.SessionKeys.TransactionToken + PortalId;
                // Each click replaces the token for this portal with a new GUID stored as a
                // string. The payment return URL and the confirmation URL both read it back from
                // session, so they carry the token of this attempt.
                Guid transactionToken = Guid.NewGuid();
                SessionStore.SetValue(transactionTokenKey, transactionToken.ToString());

                // Determine the order checkout type and process accordingly
                bool orderProcessed = false;
            
                // A quoted product takes precedence over the chosen order method. Such an order
                // goes through ProcessQuotedOrder even when online payment was selected, and the
                // quote email is chosen further down by the same test.
                if ( salesOrderSet.HasQuotedProduct ) // Process a quote request
                {
                    // The quote result alone decides success here. The return, cancel and notify
                    // URLs are only built on the payment path below.
                    orderProcessed = CartController.Instance.ProcessQuotedOrder(salesOrderSet, PortalId, Context);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == "0") // Process a payment request
                {
                    // Generate the return url for successful payment
                    string transaction_return_url = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, new string[] {
                        Global.QueryStringKeys.PaymentReturnAction + "=" + Global.QueryStringValues.PaymentReturnAction.Return,
                        Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID,
                        Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId) })).ToString();

                    // Generate the return url for cancelled payment
                    string transaction_cancel_url = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, new string[] {
                        Global.QueryStringKeys.PaymentReturnAction + "=" + Global.QueryStringValues.PaymentReturnAction.Cancel,
                        Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID })).ToString();

                    // Generate the notify url for offline payment methods
                    string transaction_notify_url = (paymentMethod != null) ? new Uri(Request.Url, Page.ResolveUrl(Global.PaymentWebHandlerFilePath + "?" + Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(paymentMethod.PaymentGateway))).ToString() : null;

                    // Post data
                    orderProcessed = CartController.Instance.ProcessCheckoutPayment(salesOrderSet, salesPayments, user, PortalId, transaction_return_url, transaction_cancel_url, transaction_notify_url, simulate, Context);
                }
                else // Process a purchase order
                {
                    // The purchase order path neither builds gateway URLs nor uses the simulate
                    // flag.
                    orderProcessed = CartController.Instance.ProcessPurchaseOrder(salesOrderSet, PortalId, Context);
                }

                // When processing does not succeed, control falls to the response code branches at
                // the end, which read the first gateway tender found above.
                if (orderProcessed)
                {
                    // Determine whether any of the products in the order has a defer duration
                    bool orderHasDeferredProduct = false;
                    // Scans each order line's required products for a defer date or a positive
                    // defer interval. The loop stops at the first line that has one.
                    RequiredProductController requiredProductController = new RequiredProductController();
                    foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails)
                    {
                        var requiredProducts = requiredProductController.GetRequiredProductsByProductVariant(sod.ProductVariantID);
                        if (requiredProducts.Any(p => p.DeferDate.HasValue || p.DeferInterval > 0))
                        {
                            orderHasDeferredProduct = true;
                            break;
                        }
                    }

                    // A stored payment profile and a recurring order are only created when the
                    // order will lead to later charges, either deferred required products or
                    // recurring products.
                    if (orderHasDeferredProduct || salesOrderSet.HasRecurringProduct)
                    {
                        UserPaymentController userPaymentController = new UserPaymentController();
                        // The user payment is read back from session by the key written earlier in
                        // this call, so it is the object built from the form above.
                        userPayment = (Fenrotor.Business.Fenrotor.SolmeTec.UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + PortalId);

                        // With no gateway tender, as on the purchase order path where the list was
                        // cleared, no gateway references are copied and the profile is saved as
                        // built.
                        if (paymentMethod != null)
                        {
                            // Hosted page and saved-profile tenders both hand back gateway profile
                            // number, payment number and hint. These become the stored references
                            // for later charges.
                            if (paymentMethod.PaymentMethod == (int)PaymentMethodType.HostedPaymentPage)
                            {
                                userPayment.ProfileNumber = paymentMethod.PaymentGatewayProfileNumber;
                                userPayment.PaymentNumber = paymentMethod.PaymentGatewayPaymentNumber;
                                userPayment.PaymentHint = paymentMethod.PaymentGatewayPaymentHint;
                            }
                            else if (paymentMethod.PaymentMethod == (int)PaymentMethodType.GatewayCsi)
                            {
                                userPayment.ProfileNumber = paymentMethod.PaymentGatewayProfileNumber;
                                userPayment.PaymentNumber = paymentMethod.PaymentGatewayPaymentNumber;
                                userPayment.PaymentHint = paymentMethod.PaymentGatewayPaymentHint;
                            }
                            else if (paymentMethod.PaymentMethod == (int)PaymentMethodType.CreditCard)
                            {
                                // If token enabled update user payment with token reference and delete the credit card number and expiry
                                if (Configuration.PaymentMethodsCreditCardTokenActive)
                                {
                                    // A failure to create the gateway token is logged, and
                                    // checkout continues with the encrypted card fields still on
                                    // the user payment.
                                    try
                                    {
                                        // Create token, add payment number, hint and profile number
                                        UserPaymentController.Instance.CreatePayment(userPayment, PortalId);

                                        // Clear sensitive information
                                        userPayment.CreditCardNumber = null; // Delete Credit Card Number
                                        userPayment.CreditCardExpiryMonth = null; // Delete Credit Card Expiry Month
                                        userPayment.CreditCardExpiryYear = null; // Delete Credit Card Expiry Year
                                        userPayment.CreditCardHint = null; // Delete Credit Card Hint
                                        userPayment.CreditCardCvv = null; // Delete Credit Card CVV
                                        // After CreatePayment, the gateway references on the user
                                        // payment replace the cleared card fields as the stored
                                        // payment reference.
                                        userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber; // Add Payment Number 
                                        userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber; // Add Profile Number
                                        userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint; // Add Payment Hint 
                                    }
                                    catch (Exception ex)
                                    {
                                        Exceptions.ProcessModuleLoadException(this, ex, false); // Raise exception but continue to process checkout
                                    }
                                }
                            }
                            else if (paymentMethod.PaymentMethod == (int)PaymentMethodType.EFT)
                            {
                                // EFT keeps only the gateway payment number returned on the
                                // tender.
                                userPayment.PaymentNumber = paymentMethod.PaymentGatewayPaymentNumber;
                            }
                        }

                        // Save User Payment to database
                        var userPaymentFound = userPaymentController.FindMatchingUserPayment(userPayment);
                        // A matching stored payment is reused instead of inserting a second one.
                        // The matched record, not the new one, then goes into the recurring order.
                        if (userPaymentFound == null) // Create new user payment
                        {
                            // Check if the cvv is to be cleared
                            if (!Configuration.SecurityStoreCreditCardVerification)
                            {
                                // The verification number is cleared before insert unless
                                // configuration allows storing it. A reused match is not changed
                                // here.
                                userPayment.CreditCardCvv = null; // Clear Verification 
                            }

                            // Save the user payment
                            userPaymentController.Insert(userPayment);
                        }
                        else
                        {
                            userPayment = userPaymentFound;
                        }

                        // Save the recurring sales order profile
                        if (orderHasDeferredProduct || salesOrderSet.HasRecurringProduct)
                        {
                            // The recurring profile links the order set to the stored or matched
                            // user payment for this portal.
                            new RecurringSalesOrderController().CreateRecurringSalesOrder(salesOrderSet, userPayment, PortalId);
                        }
                    }

                    // Move files to user path after sales order has been placed
                    string userFileStoreFolder = Request.MapPath(Global.FilePaths.ModuleFolder + "Public/FileStores/" + PortalId + "/Users/" + Page.User.Identity.Name);
                    // Files posted with the order-level form and with each line's form are moved
                    // into a folder per portal and per logged-in user name, under the module's
                    // public file store.
                    CartController.Instance.MovePostedFiles(userFileStoreFolder, salesOrderSet.DynamicFormResult);
                    foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(userFileStoreFolder, sod.DynamicFormResult);
                    }

                    try
                    {
                        // Score fraud
                        if (Configuration.RiskMethodsFraudActive)
                        {
                            // Fraud scoring is skipped when the session user context equals the
                            // Ecommerce constant.
                            if (SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != Constants.StorefrontUserContext.Ecommerce)
                            {
                                RiskMethodController riskMethodController = new RiskMethodController();

                                // Register events for scoring
                                riskMethodController.RegisterOrderCompletedEvent(salesOrderSet, salesPayments, PortalId);

                                // The score and the configured fraud gateway are written to the
                                // set, and the order is saved a second time to keep them.
                                salesOrderSet.FraudScore = riskMethodController.GetFraudScore(salesOrderSet, salesPayments, PortalId);
                                salesOrderSet.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;

                                salesOrderController.Update(salesOrderSet.SalesOrder);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A fraud scoring failure is logged, and the order continues without a
                        // score.
                        Exceptions.ProcessModuleLoadException(this, ex, false); // Raise exception but continue to process purchase order
                    }

                    // Fetch the final sales payment statuses and the updated purchase order payment status, where applicable, after the payment and fraud checks
                    salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrderSet.SalesOrder.SalesOrderID).ToList();
                    // Place-order actions receive the tenders just reloaded from the database, so
                    // they see statuses set during payment and fraud checks rather than the
                    // session copies.
                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        // Call the place order action on the sales order
                        salesOrderController.PlaceOrderAction(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);

                        // Call the place order action on the detail items
                        ProductVariantController productVariantController = new ProductVariantController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            // Get the product variant
                            ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);

                            // The variant action runs once per unit: a line with quantity 3 calls
                            // it three times with the same detail and variant.
                            for (int counter = 0; counter < salesOrderDetail.Quantity; counter++)
                            {
                                productVariantController.PlaceOrderAction(salesOrderDetail, salesOrderDetail.SalesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                            }
                        }

                        // Clear the cache for the user to reflect the updated budget
                        DataCache.ClearUserCache(salesOrderSet.PortalID, base.UserInfo.Username);
                    }

                    // Reward points only if delay period has not been set
                    if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && Configuration.RewardsPointRewardOrderDelay == 0)
                    {
                        // Reward points if the sales order is approved or sales payment is authorized
                        if (salesOrderSet.Status == (int)SalesOrderStatusType.Approved || salesOrderSet.SalesPaymentStatus == (int)SalesPaymentStatusType.Authorized)
                        {
                            // Points are only awarded here when no reward delay is configured, and
                            // only if the order is approved or its payment authorized.
                            rewardsPointController.RewardPoints(salesOrderSet, PortalId);
                        }
                    }

                    // Create right holders, if applicable, only if the sales order is approved or authorized
                    if (salesOrderSet.Status == (int)SalesOrderStatusType.Approved || salesOrderSet.SalesPaymentStatus == (int)SalesPaymentStatusType.Authorized)
                    {
                        // Create new holders for any right items in the order
                        List<Right> assignedRights = new List<Right>();
                        // Rights and vouchers are only handed out when the order is approved or
                        // its payment authorized, the same test used for points.
                        RightController rightController = new RightController();
                        ProductVariantController productVariantController = new ProductVariantController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            // Get the product variant
                            ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);

                            // Only variants linked to a right definition take rights from the
                            // pool.
                            if (productVariant.RightDefinitionID != null)
                            {
                                // Takes the oldest unassigned rights by create date, up to the
                                // line quantity: with quantity 2 and five free rights, the two
                                // oldest are taken.
                                List<Right> unassignedRights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(p => p.CreateDate).Take(salesOrderDetail.Quantity).ToList();
                                // When fewer rights are free than the quantity, none are assigned
                                // for that line. A logged exception records the shortfall, and
                                // later lines are still processed.
                                if (unassignedRights.Count < salesOrderDetail.Quantity)
                                {
                                    Exceptions.ProcessModuleLoadException(this, new InvalidOperationException("RevShop does not have enough rights to assign to the right holder."), false); // Raise exception but continue to process checkout
                                }
                                else
                                {
                                    // Assign the user and remaining rights to each item in the order
                                    for (int counter = 0; counter < salesOrderDetail.Quantity; counter++)
                                    {
                                        // Each right is tied to the order's user and to this order
                                        // line, and stamped with the issue time.
                                        unassignedRights[counter].AssignedUserID = salesOrderSet.UserID;
                                        unassignedRights[counter].IssueDate = DateTime.UtcNow;
                                        unassignedRights[counter].UpdateDate = DateTime.UtcNow;
                                        unassignedRights[counter].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                        rightController.Update(unassignedRights[counter]);
                                    }
                                    // Collected rights feed the receipt email, which groups them
                                    // by sales order.
                                    assignedRights.AddRange(unassignedRights);
                                }
                            }
                        }

                        // Send right receipt email
                        try
                        {
                            // Right receipts are only sent when at least one right was assigned
                            // and the receipt email is enabled.
                            if (assignedRights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                            {
                                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                {
                                    // Rights are matched to each order of the set through their
                                    // detail's order, so each order with rights gets its own
                                    // email.
                                    List<Right> rights = assignedRights.Where(p => p.SalesOrderDetail.SalesOrder.SalesOrderID == salesOrder.SalesOrderID).ToList();

                                    if (rights.Count > 0)
                                    {
                                        // These empty values are filled by CreateRightReceiptEmail
                                        // through its ref parameters.
                                        string receiptToEmail = "";
                                        string receiptFromEmail = "";
                                        string receiptSubject = "";
                                        string receiptBody = "";
                                        string receiptCc = "";
                                        string receiptBcc = "";

                                        new CommunicationController().CreateRightReceiptEmail(salesOrder, rights, user, PortalId, ref receiptToEmail, ref receiptFromEmail, ref receiptCc, ref receiptSubject, ref receiptBody, ref receiptBcc);
                                        // The last value returned is the HTML body: when there
                                        // is one it is sent as HTML, otherwise the text body.
                                        if (String.IsNullOrEmpty(receiptBcc.Trim()))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(receiptToEmail, receiptFromEmail, receiptCc, receiptSubject, receiptBody, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            // The seventh argument, "HTML", marks the body as
                                            // HTML. The text branch above leaves it empty.
                                            DotNetNuke.Services.Mail.Mail.SendMail(receiptToEmail, receiptFromEmail, receiptCc, receiptSubject, receiptBcc, "", "HTML", "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A right receipt failure is logged, and vouchers and the rest of
                            // checkout still run.
                            Exceptions.ProcessModuleLoadException(this, ex, false); // Raise exception but continue to process checkout
                        }

                        // Create new holders for any voucher items in the order
                        List<Voucher> assignedVouchers = new List<Voucher>();
                        // One voucher is issued per unit for lines whose variant carries a voucher
                        // definition.
                        VoucherController voucherController = new VoucherController();
                        VoucherHistoryController voucherHistoryController = new VoucherHistoryController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            // Get the product variant
                            ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                            if (productVariant.VoucherDefinitionID != null)
                            {
                                VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);
                                for (int counter = 0; counter < salesOrderDetail.Quantity; counter++)
                                {
                                    Voucher voucher = new Voucher();
                                    voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                    // Amount and InitialAmount both start at the definition
                                    // amount, the current balance and its starting value.
                                    voucher.Amount = voucherDefinition.Amount;
                                    voucher.Status = (int)(VoucherStatusType.Valid);

                                    // Assign the user
                                    voucher.AssignedUserID = salesOrderSet.UserID;

                                    // Assign the remaining fields
                                    voucher.Deleted = false;
                                    voucher.AdminNotes = null;
                                    voucher.PortalID = PortalId;
                                    voucher.UpdateDate = DateTime.UtcNow;
                                    // The code comes from the 16 bytes of a new GUID, converted to
                                    // base32, cut to its first 16 characters and upper-cased. It
                                    // is then encrypted with the security key before storing.
                                    voucher.Code = Fenrotor.Security.Cryptography.StringCrypt.Encrypt(Fenrotor.Text.StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                    voucher.InitialAmount = voucherDefinition.Amount;
                                    voucher.IssueDate = DateTime.UtcNow;
                                    voucher.CreateDate = DateTime.UtcNow;
                                    voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                    // The history item reads voucher.VoucherID after this insert,
                                    // so the insert has to come first.
                                    voucherController.Insert(voucher);

                                    // Add history item
                                    VoucherHistory voucherHistory = new VoucherHistory();
                                    voucherHistory.AmountAdjustment = voucher.Amount;
                                    voucherHistory.CreateDate = DateTime.UtcNow;
                                    voucherHistory.HistoryDate = DateTime.UtcNow;
                                    // The issue history records the full voucher amount as its
                                    // adjustment, against the order that bought it.
                                    voucherHistory.Operation = (int)(VoucherOperationType.Issue);
                                    voucherHistory.UpdateDate = DateTime.UtcNow;
                                    voucherHistory.VoucherID = voucher.VoucherID;
                                    voucherHistory.SalesOrderID = salesOrderDetail.SalesOrderID;
                                    voucherHistoryController.Insert(voucherHistory);

                                    // Calculate issued voucher promotions
                                    voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                    // Update list for email receipt generation
                                    assignedVouchers.Add(voucher);
                                }
                            }
                        }

                        // Send voucher receipt email
                        try
                        {
                            // Voucher receipts are only sent when vouchers were issued and the
                            // email is enabled.
                            if (assignedVouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                            {
                                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                {
                                    // Vouchers are grouped per sales order through their detail's
                                    // order, so each order gets its own receipt.
                                    List<Voucher> vouchers = assignedVouchers.Where(p => p.SalesOrderDetail.SalesOrder.SalesOrderID == salesOrder.SalesOrderID).ToList();

                                    if (vouchers.Count > 0)
                                    {
                                        string receiptToEmail = "";
                                        string receiptFromEmail = "";
                                        string receiptSubject = "";
                                        string receiptBody = "";
                                        string receiptCc = "";
                                        string receiptBcc = "";

                                        new CommunicationController().CreateVoucherReceiptEmail(salesOrder, vouchers, user, PortalId, ref receiptToEmail, ref receiptFromEmail, ref receiptCc, ref receiptSubject, ref receiptBody, ref receiptBcc);
                                        if (String.IsNullOrEmpty(receiptBcc.Trim()))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(receiptToEmail, receiptFromEmail, receiptCc, receiptSubject, receiptBody, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(receiptToEmail, receiptFromEmail, receiptCc, receiptSubject, receiptBcc, "", "HTML", "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A voucher receipt failure is logged, and tax, cart clearing and the
                            // order emails still run.
                            Exceptions.ProcessModuleLoadException(this, ex, false); // Raise exception but continue to process checkout
                        }
                    }

                    // Commit tax if the sales order is approved
                    if (salesOrderSet.Status == (int)SalesOrderStatusType.Approved)
                    {
                        // Tax is committed only for approved orders. An order that is only
                        // payment-authorized does not reach this call.
                        new TaxClassController().CommitTax(salesOrderSet, PortalId);
                    }

                    // Clear shopping cart
                    CartController.Instance.DeleteCartCookie(PortalId);
                    // The cart cookie and session tenders are cleared only after a successful
                    // order. The failure and gateway redirect branches leave the cart in place.
                    CartController.Instance.ClearSalesPaymentSession(PortalId);

                    // Clear wishlist session variable
                    SessionStore.SetValue(Global.SessionKeys.WishListID + PortalId, null);

                    // Send email
                    try
                    {
                        // Customer email type follows the same order as processing: quote first,
                        // then online payment receipt, otherwise invoice.
                        if (salesOrderSet.HasQuotedProduct)
                        {
                            // Send quote request email
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                {
                                    string emailToEmail = "";
                                    string emailFromEmail = "";
                                    string emailSubject = "";
                                    string emailBody = "";
                                    string emailCc = "";
                                    string emailBcc = "";

                                    // One quote email per sales order in the set, built with the
                                    // reloaded tenders.
                                    new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, ref emailToEmail, ref emailFromEmail, ref emailCc, ref emailSubject, ref emailBody, ref emailBcc);
                                    if (String.IsNullOrEmpty(emailBcc.Trim()))
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBody, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBcc, "", "HTML", "", "", "", "");
                                    }
                                }
                            }
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue == "0")
                        {
                            // Send receipt email
                            if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                            {
                                // Receipt emails go out per sales order when the online payment
                                // method was chosen and no product is quoted.
                                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                {
                                    string emailToEmail = "";
                                    string emailFromEmail = "";
                                    string emailSubject = "";
                                    string emailBody = "";
                                    string emailCc = "";
                                    string emailBcc = "";

                                    new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, ref emailToEmail, ref emailFromEmail, ref emailCc, ref emailSubject, ref emailBody, ref emailBcc);
                                    if (String.IsNullOrEmpty(emailBcc.Trim()))
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBody, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBcc, "", "HTML", "", "", "", "");
                                    }
                                }
                            }
                        }

                        else
                        {
                            // Send invoice email
                            if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                            {
                                // Invoice emails cover the purchase order path, one per sales
                                // order.
                                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                {
                                    string emailToEmail = "";
                                    string emailFromEmail = "";
                                    string emailSubject = "";
                                    string emailBody = "";
                                    string emailCc = "";
                                    string emailBcc = "";

                                    new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, ref emailToEmail, ref emailFromEmail, ref emailCc, ref emailSubject, ref emailBody, ref emailBcc);
                                    if (String.IsNullOrEmpty(emailBcc.Trim()))
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBody, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBcc, "", "HTML", "", "", "", "");
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Ignore email errors
                    }

                    // Send alert email
                    try
                    {
                        // The alert email is sent per sales order for every order type, apart from
                        // the customer email block. Its failures are logged rather than ignored.
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                            {
                                string emailToEmail = "";
                                string emailFromEmail = "";
                                string emailSubject = "";
                                string emailBody = "";
                                string emailCc = "";
                                string emailBcc = "";

                                new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, ref emailToEmail, ref emailFromEmail, ref emailCc, ref emailSubject, ref emailBody, ref emailBcc);
                                if (String.IsNullOrEmpty(emailBcc.Trim()))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBody, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailToEmail, emailFromEmail, emailCc, emailSubject, emailBcc, "", "HTML", "", "", "", "");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed alert email is logged, and the redirect to confirmation still
                        // happens.
                        Exceptions.ProcessModuleLoadException(this, ex, false); // Log event but continue
                    }

                    // Redirect user to confirm page
                    string confirm_url = DotNetNuke.Common.Globals.NavigateURL(
                        Util.GetLocalizedTabID((new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID), PortalId), 
                        null, 
                        new string[] { 
                            Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID, 
                            Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId) });

                    // In simulate mode the browser is sent on by script once the page renders.
                    // Otherwise Response.Redirect with false lets the page lifecycle end normally
                    // without aborting the thread.
                    if (simulate)
                    {
                        // Redirect with a client script
                        Page.ClientScript.RegisterStartupScript(GetType(), "redirect", "document.location.href='" + confirm_url + "';", true);
                    }
                    else
                    {
                        // Redirect without ending response
                        Response.Redirect(confirm_url, false);
                    }
                }
                else if (paymentMethod.PaymentGatewayResponseCode == -1) // Redirect to get payment from customer
                {
                    // A gateway redirect URL takes precedence over a form post, and the redirect
                    // also leaves the request running to the end.
                    if (!String.IsNullOrEmpty(paymentMethod.PaymentGatewayPaymentRedirectUrl))
                    {
                        // Redirect to the redirect url, which must NEVER BE resource intensive or anything other than a basic processor that posts data to the gateway and returns
                        Response.Redirect(paymentMethod.PaymentGatewayPaymentRedirectUrl, false);
                    }
                    else if (!String.IsNullOrEmpty(paymentMethod.PaymentGatewayPaymentFormPost))
                    {
                        // Write a form to the page that will post the submission request to the payment gateway
                        if (paymentMethod.PaymentGatewayPaymentTarget == "iframe")
                        {
                            // Add the form to the dom
                            string jtmp = "jQuery('body').append(\"\\" + Environment.NewLine;
                            // Newlines become a backslash before the line break, so the JavaScript
                            // string continues across lines, and double quotes are escaped. Where
                            // a tag bracket meets such a backslash, the literal is closed and
                            // reopened with a plus sign.
                            string jsonencodedhtml = paymentMethod.PaymentGatewayPaymentFormPost.Replace(Environment.NewLine, "\\" + Environment.NewLine).Replace("\"", "\\\"").Replace(">\\", ">\" + \"\\").Replace("<\\", "<\" + \"\\");
                            // The script appends the escaped form markup to the body, so the form
                            // exists in the document before the submit call below.
                            jtmp = jtmp + @"" + jsonencodedhtml + "\");" + Environment.NewLine;

                            // Submit the form 
                            jtmp = jtmp + "jQuery('body').find('form').submit();";

                            // Add the form to the auto update panel on the page and run the script from there
                            ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "dynamicform", jtmp, true);
                        }
                        else
                        {
                            // Create the submit function that triggers when the page loads
                            string script = @"function SubmitForm() { " + Environment.NewLine;

                            // Add the form to the dom
                            script = script + "var html = " + Environment.NewLine + @"""" + paymentMethod.PaymentGatewayPaymentFormPost.Replace(@"""", @"\""").Replace(Environment.NewLine, string.Empty).Replace("<", "\"+\"<") + @""";" + Environment.NewLine;
                            // Outside the iframe target, the form markup is appended to the
                            // element with id main, then forms in the body are submitted.
                            script = script + @"agent = jQuery(" + @"""#main"");" + Environment.NewLine;
                            script = script + @"agent.append(html);" + Environment.NewLine;

                            // Submit the form 
                            script = script + "jQuery('body').find('form').submit();" + Environment.NewLine;
                            // SubmitForm is defined and then called at the end of this script.
                            script = script + "};" + Environment.NewLine + "SubmitForm();";

                            // Register the onload function to self execute and register
                            Page.ClientScript.RegisterStartupScript(GetType(), "dynamicform", script, true);
                        }
                    }
                }
                else if (paymentMethod.PaymentGatewayResponseCode == 100) // Invalid card number or CVV
                {
                    // The localized decline message is followed by the gateway's own response
                    // message, so the customer sees why the card was refused.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + " " + paymentMethod.PaymentGatewayResponseMessage, ModuleMessage.ModuleMessageType.RedError));
                }
                else if (paymentMethod.PaymentGatewayResponseCode == 200 || paymentMethod.PaymentGatewayResponseCode == 300) // Sales Order processing error
                {
                    // Only the generic localized error is shown, and the gateway message is logged
                    // as an exception for staff.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                    Exceptions.ProcessModuleLoadException(this, new Exception(paymentMethod.PaymentGatewayResponseMessage), false); // Log event but continue
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends here. The customer sees the generic
                // processing error, and the exception is logged without rethrowing.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false); // Log event but continue
            }
        }
    }
}
