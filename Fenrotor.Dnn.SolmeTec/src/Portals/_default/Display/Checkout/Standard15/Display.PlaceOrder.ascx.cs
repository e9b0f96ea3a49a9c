/*
 * Completes the final checkout step of a storefront order within the page's partial Display class,
 * using its shared salesOrder, salesPayments, user and salesOrderController fields along with the
 * per-portal session. The order of work is fixed. First it copies the billing and payment choice
 * into session. Next it checks eligibility and validation, then recalculates and saves the order,
 * and hands it to one of three processors: quoted, gateway checkout or purchase order. After a
 * successful result it does the follow-up work: recurring orders, file moves, fraud scoring, order
 * actions, rights, vouchers and emails, then the redirect to confirmation. After an unsuccessful
 * result it shows or acts on the gateway response stored on the authorizing payment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Instrumentation;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using Fenrotor;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;
using Fenrotor.Xml.Linq;
using Configuration = Fenrotor.Business.Fenrotor.SolmeTec.Configuration;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Image = System.Web.UI.WebControls.Image;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Runs the whole place-order flow for the current postback. When quote is true, the
        /// payment-capture block is skipped and a successful result is answered with a browser-side
        /// script instead of a server redirect; quote is also passed on to the checkout processor.
        /// Any uncaught exception ends in the outer catch, which shows the generic processing-error
        /// message and logs the exception without rethrowing.
        /// </summary>
        private void PlaceOrder(bool quote)
        {
            try
            {
                if (!quote)
                {
                    // The purchase order number is copied whatever payment option is chosen, so it
                    // is on the order before the Update further down persists it.
                    salesOrder.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;
                    // Update user payment session
                    var userPayment = new UserPayment();
                    // This user payment mirrors the order's billing address. It is kept in session
                    // under a per-portal key and, after a successful order with deferred or
                    // promotion-required items, may become a stored payment record.
                    userPayment.PortalID = PortalId;
                    userPayment.UserID = user.UserID;
                    userPayment.FirstName = salesOrder.BillingFirstName;
                    userPayment.LastName = salesOrder.BillingLastName;
                    userPayment.Company = salesOrder.BillingCompany;
                    userPayment.CountryCode = salesOrder.BillingCountryCode;
                    userPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                    userPayment.Street = salesOrder.BillingStreet;
                    userPayment.City = salesOrder.BillingCity;
                    userPayment.PostalCode = salesOrder.BillingPostalCode;
                    userPayment.Phone = salesOrder.BillingPhone;
                    userPayment.Email = salesOrder.BillingEmail;
                    userPayment.BusinessTaxNumber = salesOrder.BusinessTaxNumber;
                    // Both dates get the current UTC time because this object is always newly
                    // built here; a matching stored record is later reused in its place rather
                    // than updated.
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.CreateDate = DateTime.UtcNow;
                    // Only the checkout option reads payment fields from the form. Any other
                    // selected value is treated as a purchase order, which records that method and
                    // empties the payment buffer.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == Constants.SalesOrderMethodCheckout)
                    {
                        // Determine if need to save sales payment
                        var salesPayment = new SalesPayment();
                        // Each submission builds a fresh payment with a new GUID. Its amount is
                        // the order total as it stands now, before CalculateAll runs further down.
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = (int)PaymentOriginType.User;
                        salesPayment.Amount = salesOrder.TotalAmount;
                        salesPayment.FirstName = salesOrder.BillingFirstName;
                        salesPayment.LastName = salesOrder.BillingLastName;
                        salesPayment.Company = salesOrder.BillingCompany;
                        salesPayment.Street = salesOrder.BillingStreet;
                        salesPayment.City = salesOrder.BillingCity;
                        salesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                        salesPayment.PostalCode = salesOrder.BillingPostalCode;
                        salesPayment.CountryCode = salesOrder.BillingCountryCode;
                        salesPayment.Phone = salesOrder.BillingPhone;
                        salesPayment.Email = salesOrder.BillingEmail;
                        // The client host address recorded here is the same value passed to
                        // eligibility, validation, calculation, order actions and voucher
                        // promotion below.
                        salesPayment.UserHostAddress = Request.UserHostAddress;
                        // int.Parse throws on an empty or non-numeric selection, which falls to
                        // the outer catch and shows the processing-error message.
                        salesPayment.PaymentMethod =
                            int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The stored int is converted back to PaymentMethodType to look up this
                        // portal's gateway; that gateway name is also placed in the cancel URL
                        // when this payment authorizes the transaction.
                        salesPayment.PaymentGateway =
                            SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(
                                (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType),
                                salesPayment.PaymentMethod),
                                PortalId);
                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // Spaces are stripped before validation and before every later use, so
                            // "1234 5678 9012 3456" is handled as a 16-digit string. An invalid
                            // number throws an ArgumentException with a localized message, but the
                            // outer catch replaces the label text with the generic
                            // processing-error message.
                            if (!Processor.ValidateCreditCardNumber(
                                CreditCardNumberTextBox.Text.Replace(" ", "")))
                            {
                                throw new ArgumentException(
                                    Localization.GetString(
                                    Global.LocalizedStrings.Message_CreditCardNumberInvalid,
                                    Global.FilePaths.LocalSharedResourceFile));
                            }

                            // Number, CVV, expiry month and expiry year are each passed through
                            // SymmetricStringCrypt.Encrypt with the configured key before being
                            // placed on the payment, and the session user payment copies these
                            // results.
                            salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""),
                                Configuration.DecryptedSecurityEncryptionKey);
                            // The hint keeps the last four digits by removing everything before
                            // them: a 16-digit number gives Remove(0, 12), leaving "3456". A
                            // number shorter than four characters makes the count negative, so
                            // Remove throws and the outer catch takes over.
                            salesPayment.CreditCardHint
                                =
                                CreditCardNumberTextBox.Text.Replace(" ", "").Remove(
                                    0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
                            salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(
                                CreditCardVerificationNumberTextBox.Text,
                                Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(
                                ExpirationMonthDropDownList.SelectedValue,
                                Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(
                                ExpirationYearTextBox.Text,
                                Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.OnlineBanking)
                        {
                            // Online banking keeps only the chosen institution; no card fields are
                            // set for this method.
                            salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                        }

                        // Update user payment session
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;
                        // The same method-specific fields are copied to the session user payment,
                        // so a later recurring order can be stored with the card data or
                        // institution used for this purchase.
                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = salesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.OnlineBanking)
                        {
                            userPayment.InstitutionNumber =
                                salesPayment.InstitutionNumber;
                        }

                        // Update payment buffer
                        var filteredSalesPayment =
                            salesPayments.Where(x => x.PaymentMethod
                            == salesPayment.PaymentMethod).FirstOrDefault();
                        // The buffer holds at most one payment per method. An earlier entry for
                        // the same method is removed before the new one is added, so submitting by
                        // card twice leaves one card payment, while entries for other methods
                        // stay.
                        if (filteredSalesPayment != null)
                        {
                            salesPayments.Remove(filteredSalesPayment);
                        }

                        salesPayments.Add(salesPayment);
                        // The updated list is written back to the cart session so that the session
                        // matches the in-memory list used by calculation and processing below.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        // Add customer details to session
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "_" + PortalId,
                            userPayment);
                    }
                    else
                    {
                        // Add sales purchase order to buffer
                        userPayment.PaymentMethod = (int)PaymentMethodType.PurchaseOrder;
                        // On the purchase-order path, the user payment is marked as a purchase
                        // order and the payment list is emptied, so no gateway payment takes part
                        // in calculation or processing.
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "_" + PortalId,
                            userPayment);
                        salesPayments.Clear();
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        // Add customer details to session
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "_" + PortalId,
                            userPayment);
                    }
                }

                // Determine sales order is eligible for checkout
                XElement result = null;
                // On refusal, the controller fills result with an XML message, which is rendered
                // through ContentLocale into the summary label. The method then returns with
                // nothing saved, no token created and no processing done, while the payment data
                // already put in session stays there.
                if (!salesOrderController.IsAvailableForCheckout(salesOrder, user,
                    Request.UserHostAddress, PortalId, ref result))
                {
                    SummaryLabel.Text = Fenrotor.Data.Dnn.ContentLocale.GetValue(result);
                    return;
                }

                // Validate
                List<ValidationResult> validationResults =
                    salesOrderController.Validate(salesOrder, user, Request.UserHostAddress,
                    PortalId);
                // All validation failures are joined into one label text with the configured
                // delimiter, so messages "A" and "B" become "A", delimiter, "B". The method stops
                // before recalculation or saving.
                if (validationResults.Count > 0)
                {
                    SummaryLabel.Text = String.Join(Configuration.SystemValidationMessageDelimitor,
                        validationResults.Select(
                        x => x.Message).ToArray());
                    return;
                }

                // Send to calculations to ensure amount does not change
                CartController.Instance.CalculateAll(salesOrder, salesPayments, user,
                    Request.UserHostAddress, PortalId);

                // Update
                salesOrderController.Update(salesOrder);

                // Identify sales payment that authorizes the transaction
                var tempSalesPayment = salesPayments.Where(x => x.AuthorizeTransaction
                    == true).FirstOrDefault();

                // Generate a token
                var transactionToken = Guid.NewGuid();
                // A new GUID token is stored per portal before processing. The same session value
                // is read back into the approved return URL and into the confirmation URL built
                // after a successful order.
                SessionStore.SetValue(Global.SessionKeys.TransactionToken + "_" + PortalId,
                    transactionToken.ToString());

                // Exactly one processor runs: quoted orders first, whatever payment option was
                // chosen, then the gateway checkout, otherwise the purchase order. A true result
                // leads to the completion work; false leaves the buyer's outcome to the gateway
                // response on the authorizing payment.
                bool processed = false;
                if (salesOrder.HasQuotedProduct)
                {
                    processed = CartController.Instance.ProcessQuotedOrder(salesOrder,
                        PortalId, HttpContext.Current);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue ==
                    Constants.SalesOrderMethodCheckout)
                {
                    // The approved return URL carries three parameters: the Approved return
                    // action, the order GUID and the session token. It is made absolute by
                    // resolving NavigateURL for the current tab against Request.Url, so it works
                    // when called from outside the site.
                    var queryStrings = new string[3];
                    queryStrings.SetValue(Global.QueryStringKeys.PaymentReturnAction + "=" +
                        DnnPaymentReturnReturnAction.Approved.ToString(), 0);
                    queryStrings.SetValue(Global.QueryStringKeys.SalesOrderGUID + "=" +
                        salesOrder.SalesOrderGUID, 1);
                    queryStrings.SetValue(
                        Global.QueryStringKeys.TransactionToken + "=" +
                        SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + PortalId),
                        2);

                    var returnUrl = new Uri(Request.Url,
                        Globals.NavigateURL(PortalSettings.ActiveTab.TabID, string.Empty,
                            queryStrings)).ToString();

                    // The failure URL reuses the variable with a new two-slot array holding the
                    // Failed action and the order GUID, without the transaction token.
                    queryStrings = new string[2];
                    queryStrings.SetValue(Global.QueryStringKeys.PaymentReturnAction + "=" +
                        DnnPaymentReturnReturnAction.Failed.ToString(), 0);
                    queryStrings.SetValue(Global.QueryStringKeys.SalesOrderGUID + "=" +
                        salesOrder.SalesOrderGUID, 1);

                    var returnFailUrl = new Uri(Request.Url,
                        Globals.NavigateURL(PortalSettings.ActiveTab.TabID, string.Empty,
                            queryStrings)).ToString();

                    // Cancel url to process callback and cancel rules
                    string cancelUrl = (tempSalesPayment != null)
                                           ? new Uri(Request.Url, Page.ResolveUrl("~/DesktopModules/" +
                                                                                  Global.FolderNames.
                                                                                      Store +
                                                                                  "/" +
                                                                                  Global.
                                                                                      FilePages.
                                                                                      Callback +
                                                                                  "?" +
                                                                                  Global.
                                                                                      QueryStringKeys.
                                                                                      PortalID +
                                                                                  "=" + PortalId +
                                                                                  "&" +
                                                                                  Global.
                                                                                      QueryStringKeys.
                                                                                      PaymentGateway +
                                                                                  "=" +
                                                                                  HttpUtility.
                                                                                      UrlEncode(tempSalesPayment.PaymentGateway)
                                                                                      )).ToString
                                                 () : null;
                    // The checkout processor receives both return URLs and the cancel URL. The
                    // cancel URL points at the store's callback page with the portal ID and the
                    // URL-encoded gateway name, and is null when no buffered payment authorizes
                    // the transaction.
                    processed = CartController.Instance.ProcessCheckoutPayment(salesOrder,
                        salesPayments,
                        user,
                        PortalId,
                        returnUrl,
                        returnFailUrl,
                        cancelUrl,
                        quote,
                        HttpContext.Current);
                }
                else
                {
                    // Purchase-order processing receives neither payments nor return URLs.
                    processed = CartController.Instance.ProcessPurchaseOrder(salesOrder, PortalId,
                        HttpContext.Current);
                }

                if (processed)
                {
                    // The scan stops at the first detail whose variant has a required product with
                    // a defer date or a positive defer interval. Such orders, and orders with any
                    // promotion-required detail, get a stored user payment and a recurring order
                    // record.
                    var anyRequiredProductPendingDefer = false;
                    var requiredProductController = new RequiredProductController();
                    foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        var requiredProducts =
                            requiredProductController.GetRequiredProductsByProductVariant(
                            salesOrderDetail.ProductVariantID);
                        if (requiredProducts.Any(x => x.DeferDate != null
                            || x.DeferInterval > 0))
                        {
                            anyRequiredProductPendingDefer = true;
                            break;
                        }
                    }

                    if (anyRequiredProductPendingDefer || salesOrder.SalesOrderDetails.Count(
                        x => x.PromotionRequired) > 0)
                    {
                        // The user payment is read back from session because the local built
                        // earlier is scoped to the payment-capture block and does not exist here.
                        var userPayment =
                            (UserPayment)
                            SessionStore.GetValue(Global.SessionKeys.UserPayment + "_" + PortalId);

                        if (tempSalesPayment != null)
                        {
                            if (tempSalesPayment.PaymentMethod == (int)PaymentMethodType.
                                CreditCard)
                            {
                                // With card tokens active, the gateway creates a stored payment
                                // from the session copy. The encrypted card fields are then
                                // cleared and replaced by the gateway's payment number, profile
                                // number and hint, so the record saved below keeps gateway
                                // references instead. If CreatePayment throws, the error is logged
                                // and the card fields stay as they were.
                                if (Configuration.PaymentMethodsCreditCardTokenActive)
                                {
                                    try
                                    {
                                        UserPaymentController.Instance.CreatePayment(userPayment, PortalId);
                                        userPayment.CreditCardNumber = null;
                                        userPayment.CreditCardExpiryMonth = null;
                                        userPayment.CreditCardExpiryYear = null;
                                        userPayment.CreditCardHint = null;
                                        userPayment.CreditCardCvv = null;
                                        userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                        userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                        userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                    }
                                    catch (Exception ex)
                                    {
                                        Exceptions.ProcessModuleLoadException(this, ex,
                                            false);
                                    }
                                }
                            }
                            else if (tempSalesPayment.PaymentMethod == (int)
                                PaymentMethodType.Ach)
                            {
                                // For ACH, the gateway payment number is taken from the
                                // authorizing sales payment rather than from a separate gateway
                                // call.
                                userPayment.PaymentNumber = tempSalesPayment.PaymentGatewayPaymentNumber;
                            }
                        }

                        // A matching stored payment is reused instead of inserting a second copy.
                        // Only a new record is inserted, with its CVV removed unless configuration
                        // allows keeping it. The recurring order then links to whichever record
                        // results.
                        var existingUserPayment = new UserPaymentController().FindMatchingUserPayment(userPayment);
                        if (existingUserPayment == null)
                        {
                            if (!(Configuration.SecurityStoreCreditCardVerification))
                            {
                                userPayment.CreditCardCvv = null;
                            }

                            new UserPaymentController().Insert(userPayment);
                        }
                        else
                        {
                            userPayment = existingUserPayment;
                        }

                        // Record existence of recurrance
                        var recurringSalesOrderController = new RecurringSalesOrderController();
                        recurringSalesOrderController.CreateRecurringSalesOrder(salesOrder,
                            userPayment,
                            PortalId);
                    }

                    // Move uploaded file from user folder to order folder
                    var orderFolderPath = string.Concat(Request.MapPath(Global.FilePaths.ModuleFolder),
                        Global.FilePaths.ForwardSlash, PortalId, Global.FilePaths.StorefrontOrderFolder);
                    // Uploaded files referenced by the order's dynamic form result and by each
                    // detail's result are moved into the order folder. Its path is the mapped
                    // module folder, a slash, the portal ID and the order-folder segment.
                    CartController.Instance.MovePostedFiles(orderFolderPath,
                        salesOrder.DynamicFormResult);
                    foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(orderFolderPath,
                            salesOrderDetail.DynamicFormResult);
                    }

                    // Calculate fraud score
                    try
                    {
                        // Fraud scoring runs only when enabled and the session user context is not
                        // Admin. The completed event is registered before the score is requested,
                        // then the order is saved again with the score and the gateway name. Any
                        // exception is logged without stopping the order.
                        if (Configuration.RiskMethodsFraudActive)
                        {
                            if (SessionStore.GetValue<string>(Global.SessionKeys.UserContext) !=
                                Global.UserContexts.Admin)
                            {
                                var riskMethodController = new RiskMethodController();
                                // Register the event where the sales order is completely saved 
                                // in the database
                                riskMethodController.RegisterOrderCompletedEvent(salesOrder,
                                    salesPayments,
                                    PortalId);

                                // Invoke the risk gateway to calculate the fraud score
                                salesOrder.FraudScore =
                                    riskMethodController.GetFraudScore(salesOrder, salesPayments,
                                    PortalId);
                                salesOrder.FraudRiskGateway =
                                    Configuration.RiskMethodsFraudRiskGateway;
                                salesOrderController.Update(salesOrder);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // Payments are reloaded from the database by order ID, so order actions and
                    // emails below use the stored rows for this order rather than the session
                    // buffer.
                    salesPayments =
                        new SalesPaymentController().GetSalesPaymentsBySalesOrder(
                        salesOrder.SalesOrderID).ToList();

                    // Run order action
                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        // With the rule enabled, the order-level action runs once, then each
                        // detail's variant action runs per unit. Afterwards the cache for the
                        // current user is cleared.
                        salesOrderController.PlaceOrderAction(salesOrder, salesPayments,
                            user,
                            Request.UserHostAddress,
                            PortalId);
                        var productVariantController = new ProductVariantController();
                        foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            var productVariant =
                                productVariantController.GetProductVariant(
                                salesOrderDetail.ProductVariantID);
                            // The variant action runs once for each unit ordered, so a detail with
                            // Quantity 3 triggers three calls with the same arguments.
                            for (var i = 0; i < salesOrderDetail.Quantity; i++)
                            {
                                productVariantController.PlaceOrderAction(salesOrderDetail,
                                    salesOrder,
                                    salesPayments,
                                    productVariant,
                                    user,
                                    Request.UserHostAddress,
                                    PortalId);
                            }
                        }

                        // Evict cache
                        DataCache.ClearUserCache(salesOrder.PortalID, base.UserInfo.Username);
                    }

                    // Assign right items
                    if (salesOrder.Status == (int)SalesOrderStatus.Processed ||
                        salesOrder.SalesPaymentStatus ==
                        (int)SalesPaymentStatus.Paid)
                    {
                        // Rights and vouchers are issued only when the order status is Processed
                        // or the payment status is Paid.
                        var rights = new List<Right>();
                        var rightController = new RightController();
                        foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            var productVariant =
                                new ProductVariantController().GetProductVariant(
                                salesOrderDetail.ProductVariantID);
                            if (productVariant.RightDefinitionID != null)
                            {
                                // Unassigned rights for the variant's definition are taken oldest
                                // first by CreateDate. If fewer exist than the quantity, for
                                // example 2 available for a quantity of 3, none are assigned for
                                // that detail. An InvalidOperationException is then logged, not
                                // thrown, so the other details and the order still complete.
                                var rights0 = rightController.GetUnassignedRights(
                                    productVariant.RightDefinitionID.Value);
                                var detailRights =
                                    rights0.OrderBy(x => x.CreateDate).Take(
                                    salesOrderDetail.Quantity).ToList();
                                if (detailRights.Count < salesOrderDetail.Quantity)
                                {
                                    Exceptions.ProcessModuleLoadException(this,
                                        new InvalidOperationException(
                                        "Number of reserved quantity is less than requested"),
                                        false);
                                }
                                else
                                {
                                    // Set as assigned
                                    for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                    {
                                        // Each right is bound to the ordering user and to this
                                        // detail. The SalesOrderDetailID is what later groups
                                        // rights per sub-order for the receipt email. UserID.Value
                                        // throws if the order has no user.
                                        detailRights[i].AssignedUserID = salesOrder.UserID.Value;
                                        detailRights[i].IssueDate = DateTime.UtcNow;
                                        detailRights[i].UpdateDate = DateTime.UtcNow;
                                        detailRights[i].SalesOrderDetailID =
                                            salesOrderDetail.SalesOrderDetailID;
                                        rightController.Update(detailRights[i]);
                                    }
                                    rights.AddRange(detailRights);
                                }
                            }
                        }

                        try
                        {
                            if (rights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                            {
                                // Receipt emails are sent per order in salesOrder.SalesOrders,
                                // each listing only rights whose detail belongs to it; a sub-order
                                // with none gets no email.
                                foreach (var so in salesOrder.SalesOrders)
                                {
                                    var rightsToEmail = rights.Where(x => so.SalesOrderDetails.Any(d => d.SalesOrderDetailID == x.SalesOrderDetailID)).ToList();
                                    if (rightsToEmail.Count > 0)
                                    {
                                        var communicationController =
                                            new CommunicationController();
                                        string displayName = "", fromEmail = "", replyToEmail = "",
                                               subject = "", toEmail = "";
                                        string cco = "";
                                        // The communication controller fills sender, reply-to,
                                        // subject, recipient and cco by reference. When cco is
                                        // blank, the mail goes to toEmail; otherwise cco becomes
                                        // the recipient and a fixed blind-copy recipient is added.
                                        // Every email below follows this pattern.
                                        communicationController.CreateRightReceiptEmail(so,
                                            rightsToEmail, user, PortalId, ref displayName,
                                            ref fromEmail,
                                            ref replyToEmail, ref subject, ref toEmail, ref cco);
                                        if (string.IsNullOrEmpty(cco.Trim()))
                                        {
                                            Mail.SendMail(displayName, fromEmail,
                                                replyToEmail,
                                                subject,
                                                toEmail,
                                                "",
                                                "", "", "", "", "");
                                        }
                                        else
                                        {
                                            Mail.SendMail(displayName, fromEmail, replyToEmail,
                                                subject, cco, "",
                                                "bccrecipient@domain.example", "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Mail failures are logged and do not undo the rights already assigned
                            // and updated.
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }

                        // Assign voucher items
                        var voucherController = new VoucherController();
                        var voucherHistoryController = new VoucherHistoryController();
                        var vouchers = new List<Voucher>();
                        foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            var productVariant =
                                new ProductVariantController().GetProductVariant(
                                salesOrderDetail.ProductVariantID);
                            if (productVariant.VoucherDefinitionID != null)
                            {
                                // For each unit, one voucher is created with the definition's
                                // amount as both current and initial amount, plus an Issue history
                                // row. The history row is inserted after the voucher and takes its
                                // VoucherID from it.
                                var voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);
                                for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    var voucher = new Voucher();
                                    voucher.VoucherDefinitionID =
                                        voucherDefinition.VoucherDefinitionID;
                                    voucher.Amount = voucherDefinition.Amount;
                                    voucher.Status = (int)VoucherStatus.Assigned;
                                    voucher.AssignedUserID = salesOrder.UserID.Value;
                                    voucher.Deleted = false;
                                    voucher.AdminNotes = null;
                                    voucher.PortalID = PortalId;
                                    voucher.UpdateDate = DateTime.UtcNow;
                                    // The voucher code is the first 16 characters of the base-32
                                    // text of a new GUID's bytes, upper-cased, then passed through
                                    // StringCrypt.Encrypt with the configured key before storage.
                                    voucher.Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                    voucher.InitialAmount = voucherDefinition.Amount;
                                    voucher.IssueDate = DateTime.UtcNow;
                                    voucher.CreateDate = DateTime.UtcNow;
                                    voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                    voucherController.Insert(voucher);

                                    var voucherHistory = new VoucherHistory();
                                    voucherHistory.AmountAdjustment = voucher.Amount;
                                    voucherHistory.CreateDate = DateTime.UtcNow;
                                    voucherHistory.HistoryDate = DateTime.UtcNow;
                                    voucherHistory.Operation = (int)StringOperation.Issue;
                                    voucherHistory.UpdateDate = DateTime.UtcNow;
                                    voucherHistory.VoucherID = voucher.VoucherID;
                                    voucherHistoryController.Insert(voucherHistory);

                                    // Calculate incomes
                                    voucherController.CalculateVoucherPromotion(voucher, PortalId,
                                        user, Request.UserHostAddress);

                                    // Collate the vouchers
                                    vouchers.Add(voucher);
                                }
                            }
                        }

                        try
                        {
                            // One voucher receipt email covers every voucher in the order, unlike
                            // rights receipts, which are split per sub-order.
                            if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                            {
                                string displayName = "", fromEmail = "", replyToEmail = "",
                                       subject = "", toEmail = "";
                                string cco = "";
                                new CommunicationController().CreateVoucherReceiptEmail(salesOrder,
                                    vouchers,
                                    user, PortalId, ref displayName, ref fromEmail, ref replyToEmail,
                                    ref subject, ref toEmail, ref cco);
                                if (string.IsNullOrEmpty(cco.Trim()))
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail,
                                        subject,
                                        toEmail,
                                        "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail, subject, cco, "",
                                        "bccrecipient@domain.example", "", "", "", "");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // Disable cookie generation for cart
                    CartController.Instance.DeleteCartCookie(PortalId);
                    // After success, the cart cookie and payment session are cleared and the
                    // session wish-list ID is set to null so it reloads from the database. This
                    // happens whether or not rights or vouchers were issued.
                    CartController.Instance.ClearSalesPaymentSession(PortalId);

                    // Clear wish list to reload from database
                    SessionStore.SetValue(Global.SessionKeys.WishListID + "_" + PortalId, null);

                    try
                    {
                        // Exactly one customer email type is chosen: a quote email for a Quoted
                        // order, a receipt for the checkout option, otherwise an invoice, each
                        // gated by its own setting. Failures in this block are swallowed by the
                        // empty catch and not logged, unlike the other email blocks.
                        if (salesOrder.Status == (int)SalesOrderStatus.Quoted)
                        {
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                string displayName = "", fromEmail = "", replyToEmail = "",
                                       subject = "", toEmail = "";
                                string cco = "";
                                new CommunicationController().CreateSalesOrderQuoteEmail(
                                    salesOrder,
                                    salesPayments,
                                    user, PortalId, ref displayName, ref fromEmail, ref replyToEmail
                                    , ref subject, ref toEmail, ref cco);
                                if (string.IsNullOrEmpty(cco.Trim()))
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail,
                                        subject, toEmail,
                                        "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail,
                                        subject, cco,
                                        "", "bccrecipient@domain.example", "", "", "", "");
                                }
                            }
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue ==
                            Constants.SalesOrderMethodCheckout)
                        {
                            if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                            {
                                string displayName = "", fromEmail = "", replyToEmail = "",
                                       subject = "", toEmail = "";
                                string cco = "";
                                new CommunicationController().CreateSalesOrderReceiptEmail(
                                    salesOrder,
                                    salesPayments,
                                    user, PortalId, ref displayName, ref fromEmail, ref replyToEmail
                                    , ref subject, ref toEmail, ref cco);
                                if (string.IsNullOrEmpty(cco.Trim()))
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail,
                                        subject, toEmail,
                                        "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail,
                                        subject, cco,
                                        "", "bccrecipient@domain.example", "", "", "", "");
                                }
                            }
                        }
                        else
                        {
                            if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                            {
                                string displayName = "", fromEmail = "", replyToEmail = "",
                                       subject = "", toEmail = "";
                                string cco = "";
                                new CommunicationController().CreateSalesOrderInvoiceEmail(
                                    salesOrder,
                                    salesPayments,
                                    user, PortalId, ref displayName, ref fromEmail, ref replyToEmail
                                    , ref subject, ref toEmail, ref cco);
                                if (string.IsNullOrEmpty(cco.Trim()))
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail,
                                        subject, toEmail,
                                        "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(displayName, fromEmail, replyToEmail,
                                        subject, cco,
                                        "", "bccrecipient@domain.example", "", "", "", "");
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The alert email does not depend on which customer email was chosen and
                        // is sent whenever enabled; its failures are logged.
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            string displayName = "", fromEmail = "", replyToEmail = "",
                                   subject = "", toEmail = "";
                            string cco = "";
                            new CommunicationController().CreateSalesOrderAlertEmail(salesOrder,
                                salesPayments,
                                user, PortalId, ref displayName, ref fromEmail, ref replyToEmail
                                , ref subject, ref toEmail, ref cco);
                            if (string.IsNullOrEmpty(cco.Trim()))
                            {
                                Mail.SendMail(displayName, fromEmail, replyToEmail, subject,
                                    toEmail,
                                    "", "", "", "", "", "");
                            }
                            else
                            {
                                Mail.SendMail(displayName, fromEmail, replyToEmail, subject,
                                    cco,
                                    "", "bccrecipient@domain.example", "", "", "", "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // Build confirmation url
                    var queryString = new string[2];
                    // The confirmation URL carries the order GUID and the session transaction
                    // token. It targets the tab holding the module with the confirmation
                    // definition, localized through Util.GetLocalizedTabID.
                    queryString.SetValue(Global.QueryStringKeys.SalesOrderGUID +
                                         "=" + salesOrder.SalesOrderGUID, 0);
                    queryString.SetValue(Global.QueryStringKeys.TransactionToken + "=" +
                        SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + PortalId),
                                         1);
                    var confirmationUrl = Globals.NavigateURL(
                        Util.GetLocalizedTabID(
                        (new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation)).TabID,
                        PortalId),
                        string.Empty, queryString);

                    // Response
                    if (quote)
                    {
                        // In quote mode, the browser performs the redirect through a startup
                        // script calling CloseAndRedir with the URL. Otherwise Response.Redirect
                        // with false lets the rest of the request finish instead of ending it at
                        // once.
                        Page.ClientScript.RegisterStartupScript(GetType(), "DnnAntiCheekSubmitPostBack",
                            "CloseAndRedir('" + confirmationUrl + "');", true);
                    }
                    else
                    {
                        Response.Redirect(confirmationUrl, false);
                    }
                }
                else
                {
                    // Response
                    if (tempSalesPayment.PaymentGatewayResponseCode.Value == 1)
                    {
                        // A response code of 1 sends the buyer onward: to the gateway's redirect
                        // URL when one is set, and only otherwise through the gateway's form post.
                        if (!string.IsNullOrEmpty(tempSalesPayment.PaymentGatewayPaymentRedirectUrl))
                        {
                            Response.Redirect(tempSalesPayment.PaymentGatewayPaymentRedirectUrl, false);
                        }
                        else if (!string.IsNullOrEmpty(tempSalesPayment.PaymentGatewayPaymentFormPost))
                        {
                            if (tempSalesPayment.PaymentGatewayPaymentTarget == "modal")
                            {
                                // The modal script adds a background div and a container div to
                                // the top window's document. The container holds a close link and
                                // an object element loading the given URL; clicking the container
                                // removes both and reloads the page.
                                const string modalScript =
                                    "function openModalWindow(url){var idocument=window.top.document;var modalBackgroundDiv=idocument.createElement('div');modalBackgroundDiv.id='modalBackgroundDiv';var modalContainerDiv=idocument.createElement('div');modalContainerDiv.id='modalContainerDiv';modalContainerDiv.onclick=function(){document.body.removeChild(modalBackgroundDiv);document.body.removeChild(modalContainerDiv);location.reload(true)};var modalCloseLink=idocument.createElement('a');modalCloseLink.href='javascript:;';modalCloseLink.id='modalCloseLink';modalCloseLink.title='click to close';modalCloseLink.innerHTML='';var modalIframe=idocument.createElement('object');modalIframe.data=url;modalIframe.width='100%';modalIframe.height='100%';modalContainerDiv.appendChild(modalCloseLink);modalContainerDiv.appendChild(modalIframe);idocument.body.appendChild(modalBackgroundDiv);idocument.body.appendChild(modalContainerDiv)};";
                                // The form-post script points the first form's action at the
                                // {{url}} placeholder, appends a hidden input whose id and name
                                // are the {{id}} placeholder with value 1, and submits the form.
                                // Both placeholders are replaced below with the gateway's post URL
                                // and token.
                                const string beanScript =
                                    "function submitBeanFilter(){var FilterForm=document.forms[0];FilterForm.setAttribute('action','{{url}}');var newInput=document.createElement('input');newInput.type='hidden';newInput.value='1';newInput.id='{{id}}';newInput.name='{{id}}';FilterForm.appendChild(newInput);FilterForm.submit()}";
                                var script = "\n<script type='text/javascript'>\n";
                                script += modalScript;
                                script += beanScript.Replace("{{url}}",
                                    tempSalesPayment.PaymentGatewayPaymentFormPostUrl).Replace(
                                        "{{id}}",
                                        tempSalesPayment.PaymentGatewayPaymentFormPostToken);
                                // The modal opens with an empty URL, then submitBeanFilter runs
                                // after a 1 ms timeout. The script is registered through
                                // ScriptManager on UpdatePanel1 with a key built from the post
                                // URL, so it also runs after a partial postback.
                                script += "openModalWindow('');setTimeout(submitBeanFilter,1);";
                                script += "</script>\n";
                                ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(),
                                    "ModalFileName:" + tempSalesPayment.PaymentGatewayPaymentFormPostUrl,
                                    script, false);
                            }
                            else
                            {
                                // For other targets, the gateway's own form-post script is wrapped
                                // in a script tag. Its references to document.forms[0],
                                // document.frm.submit and document.theForm are rewritten to the
                                // configured form index; with a target of 1, document.forms[0]
                                // becomes document.forms[1].
                                var html = "<script type='text/javascript'>" +
                                    tempSalesPayment.PaymentGatewayPaymentFormPost.Replace(
                                        "document.forms[0]",
                                        "document.forms[" +
                                        tempSalesPayment.PaymentGatewayPaymentFormPostTarget + "]")
                                        .Replace(
                                        "document.frm.submit", "document.forms[" +
                                        tempSalesPayment.PaymentGatewayPaymentFormPostTarget + "].submit")
                                        .Replace(
                                        "document.theForm", "document.forms[" +
                                        tempSalesPayment.PaymentGatewayPaymentFormPostTarget +
                                        "]") + "</script>";
                                Page.ClientScript.RegisterStartupScript(GetType(), "DnnAntiCheekSubmit",
                                    html, false);
                            }
                        }
                    }
                    else if (tempSalesPayment.PaymentGatewayResponseCode.Value == (int)ResponseCodes.Failure)
                        {
                            // A decline shows the localized declined message followed by " - " and
                            // the gateway's own response message.
                            SummaryLabel.Text = string.Concat(
                                Localization.GetString(
                                Global.LocalizedStrings.Message_PaymentDeclined,
                                Global.FilePaths.LocalSharedResourceFile), " - " +
                                tempSalesPayment.PaymentGatewayResponseMessage);
                        }
                    else if (tempSalesPayment.PaymentGatewayResponseCode.Value == (int)
                        ResponseCodes.ProcessingError ||
                        tempSalesPayment.PaymentGatewayResponseCode.Value == (int)
                        ResponseCodes.RequestError)
                    {
                        // Processing and request errors show the generic message to the buyer,
                        // while the gateway message is logged as an exception for administrators.
                        SummaryLabel.Text = Localization.GetString(
                            Global.LocalizedStrings.Message_SalesOrderProcessingError,
                            Global.FilePaths.LocalSharedResourceFile);
                        Exceptions.ProcessModuleLoadException(this, new Exception(
                            tempSalesPayment.PaymentGatewayResponseMessage), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown by the steps above ends here: the buyer sees the generic
                // processing-error message, and the exception is logged through the module error
                // handler without rethrowing. Work already done, such as a saved order or sent
                // mail, is not reversed.
                SummaryLabel.Text = Localization.GetString(
                    Global.LocalizedStrings.Message_SalesOrderProcessingError,
                    Global.FilePaths.LocalSharedResourceFile);
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
