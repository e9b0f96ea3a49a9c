/*
 * Connects a checkout's sales payments and a user's stored payment methods to the payment gateway
 * configured for each portal and payment method. PaymentMethodController finds the active method
 * row and builds its processor. SalesPaymentController then either records a payment without a
 * gateway or sends it through Send, which fills a request from the payment and order, picks the
 * gateway call, maps the answer to a response code, and saves everything through Record. A hosted
 * payment page can leave a payment pending; Notification or a later return postback settles it.
 * UserPaymentController creates, updates, verifies and soft-deletes stored methods with the
 * gateway, decrypting card fields through Plain just before they are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using DotNetNuke.Entities.Users;
using Fenrotor.Data.Linq;
using Fenrotor.Gateway;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The gateway each payment method of a portal uses (table SolmeTec_PaymentMethod).
    /// </summary>
    public class PaymentMethodController : ControllerBase<PaymentMethod, DataContextManager>
    {
        public PaymentMethodController() : base() { }

        public PaymentMethodController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Returns the first active row for the portal whose type matches, or null when none is
        /// active; if several match, whichever the query yields first wins.
        /// </summary>
        public PaymentMethod GetActivePaymentMethod(PaymentMethodType paymentMethodType, int portalID)
        {
            // The enum is cast before the query so the lambda compares the stored int column with
            // a plain int.
            int type = (int)paymentMethodType;
            return GetAll().Where(pm => pm.PortalID == portalID && pm.PaymentMethodType == type && pm.Active).FirstOrDefault();
        }

        /// <summary>
        /// The processor the payment method's settings name, or null for a method without a gateway.
        /// </summary>
        public Processor CreateProcessor(PaymentMethod paymentMethod)
        {
            // A null method gives a null processor. Callers treat null as "no gateway", so Send,
            // Initialize and the stored-payment calls all fall back on that path.
            return paymentMethod == null ? null : ProcessorFactory.Create<Processor>(paymentMethod.ProcessorType, paymentMethod.ProcessorSettings);
        }
    }

    public class SalesPaymentController : ControllerBase<SalesPayment, DataContextManager>
    {
        /// <summary>
        /// The shared instance is built once, through the private constructor with false, and every
        /// caller of Instance gets that same controller.
        /// </summary>
        private static readonly SalesPaymentController instance = new SalesPaymentController(false);

        public static SalesPaymentController Instance
        {
            get { return instance; }
        }

        public SalesPaymentController() : base() { }

        private SalesPaymentController(bool newDataContextInstance) : base(newDataContextInstance) { }

        public SalesPaymentController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Payment methods paid outside a gateway: they are recorded and settled by the store.
        /// </summary>
        private static readonly PaymentMethodType[] OfflineMethods =
        {
            PaymentMethodType.None, PaymentMethodType.Cash, PaymentMethodType.CashOnDelivery, PaymentMethodType.Check, PaymentMethodType.MoneyOrder,
            PaymentMethodType.WireTransfer, PaymentMethodType.PurchaseOrder, PaymentMethodType.Account, PaymentMethodType.Other
        };

        /// <summary>
        /// The gateway name a payment method keeps for the gateway type.
        /// </summary>
        public string PaymentGatewayTypeToPaymentGateway(PaymentGatewayType paymentGatewayType)
        {
            // Returns the enum member's name, so the stored gateway name is exactly that member's
            // identifier; a value with no named member comes back as its number.
            return paymentGatewayType.ToString();
        }

        public IQueryable<SalesPayment> GetSalesPaymentsBySalesOrder(int? salesOrderID)
        {
            // The query is deferred and is only run when the caller enumerates it.
            return GetAll().Where(sp => sp.SalesOrderID == salesOrderID);
        }

        /// <summary>
        /// The name of the gateway the portal uses for a payment method (null when it has none).
        /// </summary>
        public string GetPaymentGatewayByPaymentMethod(PaymentMethodType paymentMethodType, int portalID)
        {
            // A fresh PaymentMethodController runs the lookup; null means the portal has no active
            // method of this type.
            var paymentMethod = new PaymentMethodController().GetActivePaymentMethod(paymentMethodType, portalID);
            return paymentMethod != null ? paymentMethod.PaymentGateway : null;
        }

        /// <summary>
        /// Whether a payment method can pay the order: it is switched on in the configuration, a
        /// gateway method has its gateway set up, and a purchase order needs the purchase order method.
        /// </summary>
        public bool IsPaymentMethodAvailable(PaymentMethodType paymentMethodType, SalesOrder salesOrder, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            // Wraps the single order in a SalesOrderSet so both overloads share one set of rules.
            return IsPaymentMethodAvailable(paymentMethodType, new SalesOrderSet(salesOrder), salesPayments, user, userHostAddress, portalID);
        }

        public bool IsPaymentMethodAvailable(PaymentMethodType paymentMethodType, SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            // Portal configuration is read from the cache on every call, so configuration switches
            // take effect here only as that cache allows.
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            // The switch comes before the offline list, so PurchaseOrder and the other cases here
            // follow their own rule even if they also appear in OfflineMethods; for example,
            // PurchaseOrder is unavailable when the configuration switch is off.
            switch (paymentMethodType)
            {
                case PaymentMethodType.PurchaseOrder:
                    return configuration.SalesOrderMethodsPurchaseOrderActive;
                case PaymentMethodType.Voucher:
                    return configuration.VoucherActive;
                case PaymentMethodType.PointRedemption:
                    // Point redemption needs both the rewards switch and a signed-in user; a null
                    // user or UserID 0 (anonymous) gives false.
                    return configuration.RewardsPointActive && user != null && user.UserID > 0;
                case PaymentMethodType.StoreCreditAccountBalance:
                case PaymentMethodType.StoredCreditCard:
                    return user != null && user.UserID > 0;
            }
            // Offline methods need no gateway, so they are always available once past the switch.
            if (OfflineMethods.Contains(paymentMethodType))
                return true;
            // Any other method, GiftCard included, is available only when the portal has an active
            // row for it that names a processor type.
            var paymentMethod = new PaymentMethodController().GetActivePaymentMethod(paymentMethodType, portalID);
            return paymentMethod != null && !String.IsNullOrEmpty(paymentMethod.ProcessorType);
        }

        public bool Purchase(SalesPayment salesPayment, SalesOrder salesOrder, int portalID)
        {
            // No return, cancel or notification addresses and no context are passed, so
            // FillRequest's HttpContext.Current stays the request's context and a hosted-page
            // gateway has no addresses to send the buyer back to.
            return Send(salesPayment, salesOrder, portalID, false, null, null, null, false, null);
        }

        public bool Authorize(SalesPayment salesPayment, SalesOrder salesOrder, int portalID)
        {
            // Same as Purchase but the true flag makes Send build an AuthorizationRequest and
            // record the transaction as Authorize.
            return Send(salesPayment, salesOrder, portalID, true, null, null, null, false, null);
        }

        /// <summary>
        /// Records a payment taken by hand (approved, no gateway).
        /// </summary>
        public bool ManualPurchase(SalesPayment salesPayment, SalesOrder salesOrder, int portalID)
        {
            // The payment is marked approved without any gateway call, so its status becomes
            // Received and AmountReceived equals Amount.
            return Record(salesPayment, salesOrder, true, (int)SalesPaymentTransactionType.Purchase);
        }

        public bool ManualAuthorize(SalesPayment salesPayment, SalesOrder salesOrder, int portalID)
        {
            // Approved Authorize transaction type makes Record set the status to Authorized, not
            // Received.
            return Record(salesPayment, salesOrder, true, (int)SalesPaymentTransactionType.Authorize);
        }

        /// <summary>
        /// Takes a checkout payment: vouchers, points and offline methods are recorded (offline ones
        /// as not yet received), gateway methods go to their gateway, with the checkout's addresses
        /// for a hosted payment page (the buyer's return and cancel, the gateway's notification);
        /// returnPostBack tells that this request is the buyer's return from that page, whose answer
        /// the gateway reads from the context.
        /// </summary>
        public bool Process(SalesPayment salesPayment, SalesOrder salesOrder, int portalID, string returnUrl, string cancelUrl, string notificationUrl, bool returnPostBack, HttpContext context)
        {
            // PaymentMethod is stored as an int and is cast here; the checks below depend on the
            // enum value it holds.
            var type = (PaymentMethodType)salesPayment.PaymentMethod;
            // Anything that is not a plain payment, and vouchers, gift cards, points and store
            // credit, is recorded as an approved purchase right away, with no gateway call.
            if (salesPayment.PaymentType != (int)SalesPaymentType.Payment || type == PaymentMethodType.Voucher || type == PaymentMethodType.GiftCard
                || type == PaymentMethodType.PointRedemption || type == PaymentMethodType.StoreCreditAccountBalance)
                return Record(salesPayment, salesOrder, true, (int)SalesPaymentTransactionType.Purchase);
            // Offline methods are recorded as not approved (status Payment, AmountReceived 0), yet
            // Process still returns true, so the checkout goes on and the store settles the money
            // later.
            if (OfflineMethods.Contains(type))
                return Record(salesPayment, salesOrder, false, (int)SalesPaymentTransactionType.Purchase) || true;
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            // Authorize if the payment itself asks for it, or if it is a credit card and the
            // portal's credit card transaction type is Authorization; any other gateway method is
            // a purchase unless the payment flag is set.
            bool authorize = salesPayment.AuthorizeTransaction || (type == PaymentMethodType.CreditCard && configuration.PaymentMethodsCreditCardTransactionType == (int)CreditCardTransactionType.Authorization);
            return Send(salesPayment, salesOrder, portalID, authorize, returnUrl, cancelUrl, notificationUrl, returnPostBack, context);
        }

        /// <summary>
        /// A gateway's notification, posted to the checkout's notification address (which names the
        /// portal and gateway), of a payment on its hosted page: the gateway's Notification names the
        /// payment; one still waiting there is taken as paid when approved, so the buyer's return
        /// places the order (else the return asks the gateway, as before).
        /// </summary>
        public bool Notification(int portalID, string paymentGateway, HttpContext context)
        {
            // The notification address gives only portal and gateway name, so the first active
            // method of that portal using that gateway is taken, whatever its payment type.
            var paymentMethod = new PaymentMethodController().GetAll().FirstOrDefault(pm => pm.PortalID == portalID && pm.PaymentGateway == paymentGateway && pm.Active);
            var processor = new PaymentMethodController().CreateProcessor(paymentMethod);
            // Gateways without notification support get false here, and the buyer's return
            // postback is left to settle the payment through PostPurchase.
            if (processor == null || !processor.SupportedMethods.HasFlag(SupportedMethodFlag.Notification))
                return false;
            var response = processor.Notification(new NotificationRequest { SourceHttpContext = context });
            Guid salesPaymentGuid;
            // The gateway's ReferenceID must parse as the payment's GUID; any other value leaves
            // salesPayment null and the notification is refused.
            var salesPayment = Guid.TryParse(response.ReferenceID, out salesPaymentGuid) ? GetAll().FirstOrDefault(p => p.SalesPaymentGUID == salesPaymentGuid) : null;
            // Only an approved answer for a payment still Pending goes through. A repeated
            // notification finds the code already Approved and returns false, so the payment is
            // not recorded twice.
            if (!response.Approved || salesPayment == null || salesPayment.PaymentGatewayResponseCode != (int)PaymentGatewayResponseCodeType.Pending)
                return false;
            salesPayment.PaymentGatewayResponseCode = (int)PaymentGatewayResponseCodeType.Approved;
            salesPayment.PaymentGatewayResponseMessage = response.Message;
            salesPayment.PaymentGatewayDetailedResponse = response.DetailedResponse;
            salesPayment.PaymentNumber = response.TransactionID;
            // The payment's stored transaction type is reused, so a pending authorization becomes
            // Authorized and a pending purchase becomes Received.
            return Record(salesPayment, salesPayment.SalesOrder, true, salesPayment.TransactionType);
        }

        /// <summary>
        /// Starts a gateway session for a payment method (a client token for the payment form).
        /// </summary>
        /// <summary>
        /// Opens a payment with the method's gateway for the amount the checkout's payment of that
        /// method holds, else for the balance due.
        /// </summary>
        public InitializeResponse Initialize(PaymentMethodType paymentMethodType, SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, int portalID)
        {
            // Both the method lookup and the processor creation use fresh controllers; a missing
            // method or a processor without Initialize support gives null.
            var processor = new PaymentMethodController().CreateProcessor(new PaymentMethodController().GetActivePaymentMethod(paymentMethodType, portalID));
            if (processor == null || !processor.SupportedMethods.HasFlag(SupportedMethodFlag.Initialize))
                return null;
            var request = new InitializeRequest();
            // Uses the first checkout payment of this method if there is one. For example, a 40.00
            // payment in the list sends 40.00 even when the balance due is 65.00; with no such
            // payment it sends 65.00.
            var salesPayment = salesPayments == null ? null : salesPayments.FirstOrDefault(p => p.PaymentMethod == (int)paymentMethodType);
            // Only Amount is set on the new SalesPayment, so the request carries no card, account
            // or nonce from the checkout, only the order's billing, shipping and line data.
            FillRequest(request, new SalesPayment { Amount = salesPayment != null ? salesPayment.Amount : salesOrderSet.BalanceDue }, salesOrderSet.SalesOrder);
            return processor.Initialize(request);
        }

        private bool Send(SalesPayment salesPayment, SalesOrder salesOrder, int portalID, bool authorize, string returnUrl, string cancelUrl, string notificationUrl, bool returnPostBack, HttpContext context)
        {
            // The gateway is chosen by the payment's method and portal, not by any gateway name
            // already on the payment.
            var paymentMethod = new PaymentMethodController().GetActivePaymentMethod((PaymentMethodType)salesPayment.PaymentMethod, portalID);
            var processor = new PaymentMethodController().CreateProcessor(paymentMethod);
            if (processor == null)
            {
                // With no processor the payment is saved as an Error and as not approved.
                salesPayment.PaymentGatewayResponseCode = (int)PaymentGatewayResponseCodeType.Error;
                salesPayment.PaymentGatewayResponseMessage = "No gateway is set up for this payment method.";
                // Record runs for its side effect of saving the failed attempt; the && false makes
                // Send report failure whatever Record returns.
                return Record(salesPayment, salesOrder, false, authorize ? (int)SalesPaymentTransactionType.Authorize : (int)SalesPaymentTransactionType.Purchase) && false;
            }
            // The method's gateway name is copied onto the payment before sending, so later
            // returns and notifications can tell which gateway holds it.
            salesPayment.PaymentGateway = paymentMethod.PaymentGateway;

            InvoiceResponse response;
            bool invoiced = false;
            try
            {
                // AuthorizationRequest is used as a PurchaseRequest here, and the Authorize branch
                // below casts it back, so that cast only holds because this line picked the type
                // from the same flag.
                PurchaseRequest request = authorize ? new AuthorizationRequest() : new PurchaseRequest();
                // FillRequest sets SourceHttpContext to HttpContext.Current; the lines after it
                // must follow FillRequest, or they would be overwritten.
                FillRequest(request, salesPayment, salesOrder);
                request.SuccessReturnUrl = returnUrl;
                request.FailureReturnUrl = cancelUrl;
                request.NotificationUrl = notificationUrl;
                // A context passed in replaces the current one; a null context keeps
                // HttpContext.Current.
                request.SourceHttpContext = context ?? request.SourceHttpContext;
                // A payment that brings no card, account, nonce or stored method, to a gateway that
                // invoices, is paid on the gateway's page; the buyer's return with it waiting there
                // asks the gateway for the outcome.
                if (returnPostBack && salesPayment.PaymentGatewayResponseCode == (int)PaymentGatewayResponseCodeType.Pending && processor.SupportedMethods.HasFlag(SupportedMethodFlag.PostPurchase))
                    response = processor.PostPurchase(request);
                else if (processor.SupportedMethods.HasFlag(SupportedMethodFlag.Invoice) && String.IsNullOrEmpty(request.CreditCardNumber) && String.IsNullOrEmpty(request.AccountNumber)
                    && String.IsNullOrEmpty(request.PaymentNonce) && String.IsNullOrEmpty(request.PaymentNumber))
                {
                    // Marks the answer as an invoice so an approved invoice is recorded as pending
                    // rather than paid.
                    invoiced = true;
                    response = processor.Invoice(request);
                }
                else
                    response = authorize ? processor.Authorize((AuthorizationRequest)request) : processor.Purchase(request);
            }
            catch (Exception ex)
            {
                // Any exception from building the request or from the gateway becomes a
                // NetworkError answer, so it ends up below as an Error code with the exception
                // message, and the payment is still saved.
                response = new PurchaseResponse { ResponseCode = ResponseCodeType.NetworkError, Message = ex.Message };
            }

            // An approved invoice is not a payment yet: the money is only taken once the buyer
            // finishes on the gateway's page.
            bool approved = response.Approved && !invoiced;
            salesPayment.IsApproval = approved;
            // Approved if paid. Pending if an invoice was accepted or the gateway returned a
            // redirect address or a form to post. Declined if the gateway said so. Any other
            // answer, network errors included, is Error. For example, an invoice answered with
            // Approved and a redirect address is stored as Pending with approved false.
            salesPayment.PaymentGatewayResponseCode = approved ? (int)PaymentGatewayResponseCodeType.Approved
                : response.Approved || !String.IsNullOrEmpty(response.PaymentRedirectUrl) || !String.IsNullOrEmpty(response.PaymentFormPost) ? (int)PaymentGatewayResponseCodeType.Pending
                : response.ResponseCode == ResponseCodeType.Declined ? (int)PaymentGatewayResponseCodeType.Declined : (int)PaymentGatewayResponseCodeType.Error;
            salesPayment.PaymentGatewayResponseMessage = response.Message;
            salesPayment.PaymentGatewayDetailedResponse = response.DetailedResponse;
            salesPayment.PaymentNumber = response.TransactionID;
            // Falls back to the transaction ID when the gateway gives no separate payment number.
            salesPayment.PaymentGatewayPaymentNumber = response.PaymentNumber ?? response.TransactionID;
            salesPayment.PaymentGatewayProfileNumber = response.ProfileNumber;
            salesPayment.PaymentGatewayPaymentHint = response.PaymentHint;
            // The redirect address, form post and target are kept on the payment so the checkout
            // can send the buyer to the hosted page.
            salesPayment.PaymentGatewayPaymentRedirectUrl = response.PaymentRedirectUrl;
            salesPayment.PaymentGatewayPaymentFormPost = response.PaymentFormPost;
            salesPayment.PaymentGatewayPaymentTarget = response.PaymentTarget;
            // The card itself is not kept once the gateway has answered.
            salesPayment.CreditCardNumber = null;
            salesPayment.CreditCardCvv = null;
            // Record's own result is ignored; Send reports the approval computed above.
            Record(salesPayment, salesOrder, approved, authorize ? (int)SalesPaymentTransactionType.Authorize : (int)SalesPaymentTransactionType.Purchase);
            return approved;
        }

        private bool Record(SalesPayment salesPayment, SalesOrder salesOrder, bool approved, int transactionType)
        {
            // One timestamp is used for payment, create and update dates, so they match exactly on
            // a new row.
            var now = DateTime.Now;
            // A GUID is assigned only once; the gateway request and Notification find the payment
            // by it, so it must not change on later saves.
            if (salesPayment.SalesPaymentGUID == Guid.Empty)
                salesPayment.SalesPaymentGUID = Guid.NewGuid();
            salesPayment.IsApproval = approved;
            salesPayment.TransactionType = transactionType;
            // Approved Authorize becomes Authorized, any other approved transaction becomes
            // Received, and an unapproved one stays Payment. For example, a declined 25.00
            // purchase is saved as Payment with AmountReceived 0.
            salesPayment.PaymentStatus = approved ? (transactionType == (int)SalesPaymentTransactionType.Authorize ? Global.SalesPaymentStatusType.Authorized : Global.SalesPaymentStatusType.Received) : Global.SalesPaymentStatusType.Payment;
            salesPayment.AmountReceived = approved ? salesPayment.Amount : 0m;
            salesPayment.Active = true;
            salesPayment.PaymentDate = now;
            // CreateDate is only set when it still holds its default value, so a retry keeps the
            // first date.
            if (salesPayment.CreateDate == DateTime.MinValue)
                salesPayment.CreateDate = now;
            salesPayment.UpdateDate = now;
            // SalesPaymentID 0 means the row has not been saved yet. It is tied to the order and
            // the current data context submits it; a saved row goes through Update instead.
            if (salesPayment.SalesPaymentID == 0)
            {
                salesPayment.SalesOrder = salesOrder;
                CurrentDataContext.SubmitChanges();
            }
            else
            {
                Update(salesPayment);
            }
            // Returns the approved flag passed in, not anything read back from the database.
            return approved;
        }

        private static void FillRequest(InvoiceRequest request, SalesPayment salesPayment, SalesOrder salesOrder)
        {
            // Expiry fields that fail to decrypt into a number, or are empty, become null rather
            // than 0.
            int month, year;
            request.PaymentGuID = salesPayment.SalesPaymentGUID;
            request.Amount = salesPayment.Amount;
            // Card fields are decrypted with the order's portal key just before being placed in
            // the request.
            request.CreditCardNumber = UserPaymentController.Plain(salesPayment.CreditCardNumber, salesOrder.PortalID);
            request.ExpiryMonth = Int32.TryParse(UserPaymentController.Plain(salesPayment.CreditCardExpiryMonth, salesOrder.PortalID), out month) ? month : (int?)null;
            request.ExpiryYear = Int32.TryParse(UserPaymentController.Plain(salesPayment.CreditCardExpiryYear, salesOrder.PortalID), out year) ? year : (int?)null;
            request.Cvv = UserPaymentController.Plain(salesPayment.CreditCardCvv, salesOrder.PortalID);
            request.InstitutionName = salesPayment.InstitutionName;
            request.InstitutionNumber = salesPayment.InstitutionNumber;
            request.AccountNumber = salesPayment.AccountNumber;
            // An account type of 0 or less means none and is sent as null.
            request.AccountType = salesPayment.AccountType > 0 ? (AccountType)salesPayment.AccountType : (AccountType?)null;
            request.ProfileNumber = salesPayment.ProfileNumber;
            request.PaymentNumber = salesPayment.PaymentNumber;
            request.PaymentNonce = salesPayment.PaymentNonce;
            request.AuthenticationToken = salesPayment.AuthenticationToken;
            request.ClientTimeZoneOffset = salesPayment.ClientTimeZoneOffset;
            request.ClientScreenHeight = salesPayment.ClientScreenHeight;
            request.ClientScreenWidth = salesPayment.ClientScreenWidth;
            request.ClientScreenColorDepth = salesPayment.ClientScreenColorDepth;
            request.ClientLanguage = salesPayment.ClientLanguage;
            request.ClientDevice = salesPayment.ClientDevice;
            // Billing fields on the payment win and the order's billing fields fill in where the
            // payment holds null; an empty string on the payment is not replaced.
            request.BillingCompany = salesPayment.Company ?? salesOrder.BillingCompany;
            request.BillingFirstName = salesPayment.FirstName ?? salesOrder.BillingFirstName;
            request.BillingLastName = salesPayment.LastName ?? salesOrder.BillingLastName;
            request.BillingStreet = salesPayment.Street ?? salesOrder.BillingStreet;
            request.BillingUnit = salesPayment.Unit ?? salesOrder.BillingUnit;
            request.BillingCity = salesPayment.City ?? salesOrder.BillingCity;
            request.BillingSubdivisionCode = salesPayment.SubdivisionCode ?? salesOrder.BillingSubdivisionCode;
            request.BillingPostalCode = salesPayment.PostalCode ?? salesOrder.BillingPostalCode;
            request.BillingCountryCode = salesPayment.CountryCode ?? salesOrder.BillingCountryCode;
            request.BillingEmail = salesPayment.Email ?? salesOrder.BillingEmail;
            request.BillingPhone = salesPayment.Phone ?? salesOrder.BillingPhone;
            request.ShippingCompany = salesOrder.ShippingCompany;
            request.ShippingFirstName = salesOrder.ShippingFirstName;
            request.ShippingLastName = salesOrder.ShippingLastName;
            request.ShippingStreet = salesOrder.ShippingStreet;
            request.ShippingUnit = salesOrder.ShippingUnit;
            request.ShippingCity = salesOrder.ShippingCity;
            request.ShippingSubdivisionCode = salesOrder.ShippingSubdivisionCode;
            request.ShippingPostalCode = salesOrder.ShippingPostalCode;
            request.ShippingCountryCode = salesOrder.ShippingCountryCode;
            request.ShippingEmail = salesOrder.ShippingEmail;
            request.ShippingPhone = salesOrder.ShippingPhone;
            // Uses the order number when one exists, else the numeric order ID as text, e.g. order
            // 1042 with no number sends "1042".
            request.OrderID = salesOrder.SalesOrderNumber ?? salesOrder.SalesOrderID.ToString();
            request.OrderGuID = salesOrder.SalesOrderGUID;
            // Anonymous orders send no customer ID.
            request.CustomerID = salesOrder.UserID.HasValue ? salesOrder.UserID.Value.ToString() : null;
            request.CustomerIPAddress = salesPayment.UserHostAddress ?? salesOrder.UserHostAddress;
            request.CurrencyCultureCode = salesOrder.CurrencyCultureCode;
            request.UICultureCode = salesOrder.CultureCode;
            request.PurchaseOrderNumber = salesOrder.PurchaseOrderNumber;
            request.PaymentChannel = PaymentChannelType.Internet;
            request.ShippingAmount = salesOrder.TotalShippingAmount;
            request.ShippingTaxAmount = salesOrder.ShippingTaxAmount;
            request.HandlingAmount = salesOrder.TotalHandlingAmount;
            request.HandlingTaxAmount = salesOrder.HandlingTaxAmount;
            // Send may replace this context afterwards with the one passed to Process.
            request.SourceHttpContext = HttpContext.Current;
            // Only lines that are not deleted and have no parent line are sent, so child lines are
            // left out of the gateway's item list; product names are read in the order's culture.
            request.OrderDetails = salesOrder.SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted && !d.ParentSalesOrderDetailID.HasValue)
                .Select(d => new OrderDetail(d.Quantity, d.SKU, global::Fenrotor.Data.Dnn.ContentLocale.GetValue(d.ProductName, salesOrder.CultureCode), d.TotalAmount, d.RequireShipping, d.RecurringOption)).ToList();
        }
    }

    public class UserPaymentController : ControllerBase<UserPayment, DataContextManager>
    {
        /// <summary>
        /// Shared instance built once with the private constructor and false, returned by Instance.
        /// </summary>
        private static readonly UserPaymentController instance = new UserPaymentController(false);

        public static UserPaymentController Instance
        {
            get { return instance; }
        }

        public UserPaymentController() : base() { }

        private UserPaymentController(bool newDataContextInstance) : base(newDataContextInstance) { }

        public UserPaymentController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public UserPayment GetUserPayment(int userPaymentID)
        {
            // Queries the table directly, so deleted rows are found too; null when the ID does not
            // exist.
            return CurrentDataContext.GetTable<UserPayment>().Where(up => up.UserPaymentID == userPaymentID).FirstOrDefault();
        }

        public UserPayment GetUserPayment(Guid userPaymentGUID)
        {
            return CurrentDataContext.GetTable<UserPayment>().Where(up => up.UserPaymentGUID == userPaymentGUID).FirstOrDefault();
        }

        public IEnumerable<UserPayment> GetAllowedUserPaymentsByUser(int userID, int portalID)
        {
            // Materialized with ToList, so the query runs here; rows marked deleted are left out.
            return GetAll().Where(up => up.UserID == userID && up.PortalID == portalID && !up.Deleted).ToList();
        }

        /// <summary>
        /// The stored payment of the same user, method and card or account, if there is one.
        /// </summary>
        public UserPayment FindMatchingUserPayment(UserPayment userPayment)
        {
            // Stored values are compared as they are kept, so hints and expiry must be in the same
            // stored form as the saved row to match; deleted rows never match.
            return GetAll().Where(up => up.UserID == userPayment.UserID && up.PortalID == userPayment.PortalID && !up.Deleted && up.PaymentMethod == userPayment.PaymentMethod
                && up.PaymentHint == userPayment.PaymentHint && up.CreditCardHint == userPayment.CreditCardHint
                && up.CreditCardExpiryMonth == userPayment.CreditCardExpiryMonth && up.CreditCardExpiryYear == userPayment.CreditCardExpiryYear).FirstOrDefault();
        }

        private Processor GetProcessor(UserPayment userPayment, int portalID)
        {
            var paymentMethodController = new PaymentMethodController();
            // Uses the portal passed in, not the row's own PortalID, to find the active method and
            // its processor.
            return paymentMethodController.CreateProcessor(paymentMethodController.GetActivePaymentMethod((PaymentMethodType)userPayment.PaymentMethod, portalID));
        }

        /// <summary>
        /// Stores a payment method with the gateway (a profile) and keeps its hint; the card or
        /// account number is not kept here once the gateway holds it. The caller saves the row.
        /// </summary>
        public bool CreatePayment(UserPayment userPayment, int portalID)
        {
            // When the gateway cannot store payments, the row keeps its data as given and only its
            // GUID and portal are set below.
            var processor = GetProcessor(userPayment, portalID);
            if (processor != null && processor.SupportedMethods.HasFlag(SupportedMethodFlag.CreatePayment))
            {
                // Card number, CVV and expiry are decrypted for the gateway; the customer ID is
                // the user's ID as text.
                var request = new CreatePaymentRequest
                {
                    ProfileNumber = userPayment.PaymentGatewayProfileNumber,
                    CustomerID = userPayment.UserID.ToString(),
                    PaymentNonce = userPayment.PaymentNonce,
                    CreditCardNumber = Plain(userPayment.CreditCardNumber, portalID),
                    Cvv = Plain(userPayment.CreditCardCvv, portalID),
                    ExpiryMonth = ToInt(Plain(userPayment.CreditCardExpiryMonth, portalID)),
                    ExpiryYear = ToInt(Plain(userPayment.CreditCardExpiryYear, portalID)),
                    AccountNumber = userPayment.AccountNumber,
                    InstitutionNumber = userPayment.InstitutionNumber,
                    BillingFirstName = userPayment.FirstName,
                    BillingLastName = userPayment.LastName,
                    BillingStreet = userPayment.Street,
                    BillingCity = userPayment.City,
                    BillingSubdivisionCode = userPayment.SubdivisionCode,
                    BillingPostalCode = userPayment.PostalCode,
                    BillingCountryCode = userPayment.CountryCode,
                    BillingEmail = userPayment.Email,
                    BillingPhone = userPayment.Phone
                };
                var response = processor.CreatePayment(request);
                // Any unapproved answer is stored as Declined, and false returns before the GUID
                // and portal are set.
                userPayment.PaymentGatewayResponseCode = response.Approved ? (int)PaymentGatewayResponseCodeType.Approved : (int)PaymentGatewayResponseCodeType.Declined;
                userPayment.PaymentGatewayResponseMessage = response.Message;
                if (!response.Approved)
                    return false;
                userPayment.PaymentGatewayProfileNumber = response.ProfileNumber;
                userPayment.PaymentGatewayPaymentNumber = response.PaymentNumber;
                userPayment.PaymentGatewayPaymentHint = response.PaymentHint;
                // Number and CVV are cleared only after approval; expiry and billing fields stay
                // on the row.
                userPayment.CreditCardNumber = null;
                userPayment.CreditCardCvv = null;
            }
            // An existing GUID is kept, so calling this again does not change the row's identity.
            if (userPayment.UserPaymentGUID == Guid.Empty)
                userPayment.UserPaymentGUID = Guid.NewGuid();
            userPayment.PortalID = portalID;
            return true;
        }

        public bool UpdatePayment(UserPayment userPayment, int portalID)
        {
            var processor = GetProcessor(userPayment, portalID);
            // Rows with no gateway payment number skip the gateway and are only saved locally.
            if (processor != null && processor.SupportedMethods.HasFlag(SupportedMethodFlag.UpdatePayment) && !String.IsNullOrEmpty(userPayment.PaymentGatewayPaymentNumber))
            {
                var response = processor.UpdatePayment(new UpdatePaymentRequest
                {
                    ProfileNumber = userPayment.PaymentGatewayProfileNumber,
                    PaymentNumber = userPayment.PaymentGatewayPaymentNumber,
                    PaymentNonce = userPayment.PaymentNonce,
                    ExpiryMonth = ToInt(Plain(userPayment.CreditCardExpiryMonth, portalID)),
                    ExpiryYear = ToInt(Plain(userPayment.CreditCardExpiryYear, portalID)),
                    BillingFirstName = userPayment.FirstName,
                    BillingLastName = userPayment.LastName,
                    BillingStreet = userPayment.Street,
                    BillingCity = userPayment.City,
                    BillingSubdivisionCode = userPayment.SubdivisionCode,
                    BillingPostalCode = userPayment.PostalCode,
                    BillingCountryCode = userPayment.CountryCode
                });
                // A declined update stores the message and returns false without saving, so the
                // caller's changes stay unsaved.
                userPayment.PaymentGatewayResponseMessage = response.Message;
                if (!response.Approved)
                    return false;
                // A gateway may replace the stored method (Braintree does): keep the number it answers.
                if (!String.IsNullOrEmpty(response.PaymentNumber))
                    userPayment.PaymentGatewayPaymentNumber = response.PaymentNumber;
                if (!String.IsNullOrEmpty(response.PaymentHint))
                    userPayment.PaymentGatewayPaymentHint = response.PaymentHint;
            }
            // Reached after an approved gateway update or when no gateway call applies; the row is
            // then saved through Update.
            userPayment.UpdateDate = DateTime.Now;
            Update(userPayment);
            return true;
        }

        /// <summary>
        /// Removes the stored payment from the gateway, then marks it deleted.
        /// </summary>
        public bool DeletePayment(UserPayment userPayment, int portalID)
        {
            // The gateway copy is removed first; if the gateway refuses, the row is left as it is
            // and false is returned.
            var processor = GetProcessor(userPayment, portalID);
            if (processor != null && processor.SupportedMethods.HasFlag(SupportedMethodFlag.DeletePayment) && !String.IsNullOrEmpty(userPayment.PaymentGatewayPaymentNumber))
            {
                var response = processor.DeletePayment(new DeletePaymentRequest { ProfileNumber = userPayment.PaymentGatewayProfileNumber, PaymentNumber = userPayment.PaymentGatewayPaymentNumber });
                if (!response.Approved)
                    return false;
            }
            // Rows the gateway never held, or whose gateway cannot delete, are still marked
            // deleted locally.
            DeleteUserPayment(userPayment);
            return true;
        }

        public void DeleteUserPayment(UserPayment userPayment)
        {
            // The row is kept and flagged; the list and match queries above skip flagged rows.
            userPayment.Deleted = true;
            userPayment.UpdateDate = DateTime.Now;
            Update(userPayment);
        }

        public List<Payment> GetPayments(UserPayment userPayment, int portalID)
        {
            var processor = GetProcessor(userPayment, portalID);
            // Returns an empty list rather than null when there is no gateway or it cannot list
            // payments.
            if (processor == null || !processor.SupportedMethods.HasFlag(SupportedMethodFlag.GetPayments))
                return new List<Payment>();
            var response = processor.GetPayments(new GetPaymentsRequest { ProfileNumber = userPayment.PaymentGatewayProfileNumber });
            // A null list from the gateway is also turned into an empty list.
            return response.Payments ?? new List<Payment>();
        }

        /// <summary>
        /// Verifies a new stored payment by authorizing the configured verification amount and
        /// voiding it again.
        /// </summary>
        public bool Verify(int portalID, UserPayment userPayment, UserInfo user, string userHostAddress, HttpContext context, string cultureCode)
        {
            // Reads the configured verification amount and passes it to the overload that does the
            // work.
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            return Verify(portalID, userPayment, configuration.UserPaymentVerificationAmount, cultureCode, context, userHostAddress);
        }

        /// <summary>
        /// As above, authorizing the given amount.
        /// </summary>
        public bool Verify(int portalID, UserPayment userPayment, decimal verificationAmount, string cultureCode, HttpContext context, string userHostAddress)
        {
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            var processor = GetProcessor(userPayment, portalID);
            // Verification off, no processor, or no Authorize support all count as verified, so
            // the caller sees true.
            if (!configuration.UserPaymentVerificationActive || processor == null || !processor.SupportedMethods.HasFlag(SupportedMethodFlag.Authorize))
                return true;
            // A new GUID is used, so this check is not tied to any sales payment; both stored
            // gateway numbers and decrypted card fields are sent.
            var response = processor.Authorize(new AuthorizationRequest
            {
                PaymentGuID = Guid.NewGuid(),
                Amount = verificationAmount,
                ProfileNumber = userPayment.PaymentGatewayProfileNumber,
                PaymentNumber = userPayment.PaymentGatewayPaymentNumber,
                CreditCardNumber = Plain(userPayment.CreditCardNumber, portalID),
                Cvv = Plain(userPayment.CreditCardCvv, portalID),
                ExpiryMonth = ToInt(Plain(userPayment.CreditCardExpiryMonth, portalID)),
                ExpiryYear = ToInt(Plain(userPayment.CreditCardExpiryYear, portalID)),
                BillingPostalCode = userPayment.PostalCode,
                BillingCountryCode = userPayment.CountryCode,
                CustomerIPAddress = userHostAddress,
                UICultureCode = cultureCode,
                SourceHttpContext = context
            });
            userPayment.PaymentGatewayResponseMessage = response.Message;
            // An approved check is voided at once when the gateway can void; the void's answer
            // does not change what is returned.
            if (response.Approved && processor.SupportedMethods.HasFlag(SupportedMethodFlag.Void))
                processor.Void(new VoidRequest { TransactionID = response.TransactionID, ReferenceID = response.ReferenceID, Amount = verificationAmount });
            // The result is the authorization's approval alone.
            return response.Approved;
        }

        private static int? ToInt(string value)
        {
            int result;
            // Null, empty or non-numeric text gives null, e.g. "07" gives 7 and "" gives null.
            return Int32.TryParse(value, out result) ? result : (int?)null;
        }

        /// <summary>
        /// The screens keep a card's number, verification number and expiry encrypted with the
        /// store's key (Configuration.DecryptedSecurityEncryptionKey); the gateway gets them plain.
        /// </summary>
        internal static string Plain(string value, int portalID)
        {
            // Null or empty values are returned unchanged without reading the configuration;
            // anything else is decrypted with the portal's key from the cached configuration.
            return String.IsNullOrEmpty(value) ? value
                : global::Fenrotor.Security.Cryptography.SymmetricStringCrypt.Decrypt(value, new ConfigurationController().GetCachedConfigurationByPortal(portalID).DecryptedSecurityEncryptionKey);
        }
    }
}
