/*
 * Gathers what a gateway needs to charge one order: the amount, card or bank-account details,
 * billing and shipping addresses, order identifiers and line items, customer and browser details,
 * return and notification URLs, culture codes, the current HTTP context, and references to a
 * stored payment or token. Stored values sit behind plain get/set pairs or auto-properties with no
 * validation, so the caller fills them and the consumer decides which matter. Three read-only
 * properties derive values on each read: the card type from the card number, and single-line
 * billing and shipping streets.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Fenrotor.Gateway
{
    public class InvoiceRequest
    {
        /// <summary>
        /// Starts as Guid.Empty, so comparing with Guid.Empty tells an unassigned payment ID from a
        /// real one.
        /// </summary>
        private Guid paymentGuID = Guid.Empty;
        private string institutionName = "";
        /// <summary>
        /// Decimal keeps exact cents, e.g. 19.99 stays 19.99 rather than a binary approximation;
        /// starting at 0 means an unset amount reads as zero, not as missing.
        /// </summary>
        private decimal amount = 0;
        /// <summary>
        /// Null until assigned, so a missing account type is distinct from every AccountType value.
        /// </summary>
        private AccountType? accountType;
        /// <summary>
        /// Bank numbers are strings so leading zeros survive; e.g. an institution number "001"
        /// would become 1 as an integer.
        /// </summary>
        private string accountNumber = "";
        private string institutionNumber = "";
        /// <summary>
        /// The card number also drives CreditCardType; the expiry parts are nullable so unset stays
        /// distinct from any month or year, and no range check is made.
        /// </summary>
        private string creditCardNumber = "";
        private int? expiryMonth;
        private int? expiryYear;
        /// <summary>
        /// A CVV kept as a string keeps leading zeros such as "042".
        /// </summary>
        private string cvv = "";
        /// <summary>
        /// Billing fields are separate parts; only street and unit are combined, in
        /// BillingStreetSingleLine.
        /// </summary>
        private string billingCompany = "";
        private string billingFirstName = "";
        private string billingLastName = "";
        private string billingStreet = "";
        private string billingUnit = "";
        private string billingDistrict = "";
        private string billingCity = "";
        private string billingSubdivisionCode = "";
        private string billingPostalCode = "";
        private string billingCountryCode = "";
        private string billingEmail = "";
        private string billingPhone = "";
        /// <summary>
        /// Shipping fields mirror the billing set one for one and are stored independently; nothing
        /// copies billing into shipping when these are empty.
        /// </summary>
        private string shippingCompany = "";
        private string shippingFirstName = "";
        private string shippingLastName = "";
        private string shippingStreet = "";
        private string shippingUnit = "";
        private string shippingDistrict = "";
        private string shippingCity = "";
        private string shippingSubdivisionCode = "";
        private string shippingPostalCode = "";
        private string shippingCountryCode = "";
        private string shippingEmail = "";
        private string shippingPhone = "";
        /// <summary>
        /// Two order identifiers: a string one defaulting to "" and a Guid one defaulting to
        /// Guid.Empty; neither is required or kept in step with the other.
        /// </summary>
        private string orderID = "";
        private Guid orderGuID = Guid.Empty;
        private string customerID = "";
        /// <summary>
        /// Held as text; nothing parses or checks it as an IP address.
        /// </summary>
        private string customerIPAddress = "";
        private string description = "";
        /// <summary>
        /// The three URLs start empty and are stored as given; nothing here checks that they are
        /// absolute or well formed.
        /// </summary>
        private string successReturnUrl = "";
        private string failureReturnUrl = "";
        private string notificationUrl = "";
        /// <summary>
        /// Two separate culture codes, one for currency and one for UI text; setting one does not
        /// change the other.
        /// </summary>
        private string currencyCultureCode = "";
        private string uiCultureCode = "";
        /// <summary>
        /// Defaults to Internet, so a request that never sets a channel reports that value.
        /// </summary>
        private PaymentChannelType paymentChannel = PaymentChannelType.Internet;
        /// <summary>
        /// Has no initializer, so it stays null unless the caller assigns it; it holds the caller's
        /// HttpContext reference, not a copy of its data.
        /// </summary>
        private HttpContext sourceHttpContext;
        private string purchaseOrderNumber = "";
        /// <summary>
        /// Starts as an empty list so line items can be added without first creating one; the
        /// setter can swap in another list or null.
        /// </summary>
        private List<OrderDetail> orderDetails = new List<OrderDetail>();
        /// <summary>
        /// References to a stored profile and payment, and a nonce, all starting empty; nothing
        /// here requires them to be set together.
        /// </summary>
        private string profileNumber = "";
        private string paymentNumber = "";
        private string paymentNonce = "";
        /// <summary>
        /// Browser details are nullable ints so an unreported value stays null rather than reading
        /// as 0, e.g. a screen width never sent is null, not zero.
        /// </summary>
        private int? clientTimeZoneOffset;
        private int? clientScreenHeight;
        private int? clientScreenWidth;
        private int? clientScreenColorDepth;
        /// <summary>
        /// Unlike the other string fields, this has no initializer, so it reads as null, not "",
        /// until assigned.
        /// </summary>
        private string clientLanguage;
        private string authenticationToken = "";
        public Guid PaymentGuID
        {
            get
            {
                return this.paymentGuID;
            }
            set
            {
                this.paymentGuID = value;
            }
        }
        public string InstitutionName
        {
            get
            {
                return this.institutionName;
            }
            set
            {
                this.institutionName = value;
            }
        }
        /// <summary>
        /// The setter accepts any decimal, including negative values, unchanged.
        /// </summary>
        public decimal Amount
        {
            get
            {
                return this.amount;
            }
            set
            {
                this.amount = value;
            }
        }
        public AccountType? AccountType
        {
            get
            {
                return this.accountType;
            }
            set
            {
                this.accountType = value;
            }
        }
        public string AccountNumber
        {
            get
            {
                return this.accountNumber;
            }
            set
            {
                this.accountNumber = value;
            }
        }
        public string InstitutionNumber
        {
            get
            {
                return this.institutionNumber;
            }
            set
            {
                this.institutionNumber = value;
            }
        }
        /// <summary>
        /// Not stored: each read hands the current card number to
        /// Processor.GetCreditCardTypeByCardNumber, so it tracks later changes to CreditCardNumber;
        /// with no number set the call receives "".
        /// </summary>
        public CreditCardType CreditCardType
        {
            get
            {
                return Processor.GetCreditCardTypeByCardNumber(this.creditCardNumber);
            }
        }
        public string CreditCardNumber
        {
            get
            {
                return this.creditCardNumber;
            }
            set
            {
                this.creditCardNumber = value;
            }
        }
        public int? ExpiryMonth
        {
            get
            {
                return this.expiryMonth;
            }
            set
            {
                this.expiryMonth = value;
            }
        }
        public int? ExpiryYear
        {
            get
            {
                return this.expiryYear;
            }
            set
            {
                this.expiryYear = value;
            }
        }
        public string Cvv
        {
            get
            {
                return this.cvv;
            }
            set
            {
                this.cvv = value;
            }
        }
        public string BillingCompany
        {
            get
            {
                return this.billingCompany;
            }
            set
            {
                this.billingCompany = value;
            }
        }
        public string BillingFirstName
        {
            get
            {
                return this.billingFirstName;
            }
            set
            {
                this.billingFirstName = value;
            }
        }
        public string BillingLastName
        {
            get
            {
                return this.billingLastName;
            }
            set
            {
                this.billingLastName = value;
            }
        }
        public string BillingStreet
        {
            get
            {
                return this.billingStreet;
            }
            set
            {
                this.billingStreet = value;
            }
        }
        public string BillingUnit
        {
            get
            {
                return this.billingUnit;
            }
            set
            {
                this.billingUnit = value;
            }
        }
        public string BillingDistrict
        {
            get
            {
                return this.billingDistrict;
            }
            set
            {
                this.billingDistrict = value;
            }
        }
        /// <summary>
        /// Adds ", " and the unit only when the unit is non-empty: "5 Oak Rd" with unit "Suite 2"
        /// gives "5 Oak Rd, Suite 2", and with an empty or null unit gives "5 Oak Rd". A null
        /// street concatenates as empty, so a null street with unit "2" yields ", 2".
        /// </summary>
        public string BillingStreetSingleLine
        {
            get
            {
                return this.billingStreet + (string.IsNullOrEmpty(this.billingUnit) ? "" : ", " + this.billingUnit);
            }
        }
        public string BillingCity
        {
            get
            {
                return this.billingCity;
            }
            set
            {
                this.billingCity = value;
            }
        }
        public string BillingSubdivisionCode
        {
            get
            {
                return this.billingSubdivisionCode;
            }
            set
            {
                this.billingSubdivisionCode = value;
            }
        }
        public string BillingPostalCode
        {
            get
            {
                return this.billingPostalCode;
            }
            set
            {
                this.billingPostalCode = value;
            }
        }
        public string BillingCountryCode
        {
            get
            {
                return this.billingCountryCode;
            }
            set
            {
                this.billingCountryCode = value;
            }
        }
        public string BillingEmail
        {
            get
            {
                return this.billingEmail;
            }
            set
            {
                this.billingEmail = value;
            }
        }
        public string BillingPhone
        {
            get
            {
                return this.billingPhone;
            }
            set
            {
                this.billingPhone = value;
            }
        }
        /// <summary>
        /// Shipping properties read and write their own fields only; setting a billing value leaves
        /// the shipping one unchanged.
        /// </summary>
        public string ShippingCompany
        {
            get
            {
                return this.shippingCompany;
            }
            set
            {
                this.shippingCompany = value;
            }
        }
        public string ShippingFirstName
        {
            get
            {
                return this.shippingFirstName;
            }
            set
            {
                this.shippingFirstName = value;
            }
        }
        public string ShippingLastName
        {
            get
            {
                return this.shippingLastName;
            }
            set
            {
                this.shippingLastName = value;
            }
        }
        public string ShippingStreet
        {
            get
            {
                return this.shippingStreet;
            }
            set
            {
                this.shippingStreet = value;
            }
        }
        public string ShippingUnit
        {
            get
            {
                return this.shippingUnit;
            }
            set
            {
                this.shippingUnit = value;
            }
        }
        public string ShippingDistrict
        {
            get
            {
                return this.shippingDistrict;
            }
            set
            {
                this.shippingDistrict = value;
            }
        }
        /// <summary>
        /// Same rule as BillingStreetSingleLine but on the shipping street and unit; e.g. "9 Pier
        /// St" with unit "" gives "9 Pier St".
        /// </summary>
        public string ShippingStreetSingleLine
        {
            get
            {
                return this.shippingStreet + (string.IsNullOrEmpty(this.shippingUnit) ? "" : ", " + this.shippingUnit);
            }
        }
        public string ShippingCity
        {
            get
            {
                return this.shippingCity;
            }
            set
            {
                this.shippingCity = value;
            }
        }
        public string ShippingSubdivisionCode
        {
            get
            {
                return this.shippingSubdivisionCode;
            }
            set
            {
                this.shippingSubdivisionCode = value;
            }
        }
        public string ShippingPostalCode
        {
            get
            {
                return this.shippingPostalCode;
            }
            set
            {
                this.shippingPostalCode = value;
            }
        }
        public string ShippingCountryCode
        {
            get
            {
                return this.shippingCountryCode;
            }
            set
            {
                this.shippingCountryCode = value;
            }
        }
        public string ShippingEmail
        {
            get
            {
                return this.shippingEmail;
            }
            set
            {
                this.shippingEmail = value;
            }
        }
        public string ShippingPhone
        {
            get
            {
                return this.shippingPhone;
            }
            set
            {
                this.shippingPhone = value;
            }
        }
        public string OrderID
        {
            get
            {
                return this.orderID;
            }
            set
            {
                this.orderID = value;
            }
        }
        /// <summary>
        /// Guid.Empty means unset; the getter returns the value unchanged, so comparing with
        /// Guid.Empty is how to test it.
        /// </summary>
        public Guid OrderGuID
        {
            get
            {
                return this.orderGuID;
            }
            set
            {
                this.orderGuID = value;
            }
        }
        /// <summary>
        /// Returns the live list, so items added through this getter belong to the request;
        /// assigning replaces the whole list.
        /// </summary>
        public List<OrderDetail> OrderDetails
        {
            get
            {
                return this.orderDetails;
            }
            set
            {
                this.orderDetails = value;
            }
        }
        public string CustomerID
        {
            get
            {
                return this.customerID;
            }
            set
            {
                this.customerID = value;
            }
        }
        public string CustomerIPAddress
        {
            get
            {
                return this.customerIPAddress;
            }
            set
            {
                this.customerIPAddress = value;
            }
        }
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
        public PaymentChannelType PaymentChannel
        {
            get
            {
                return this.paymentChannel;
            }
            set
            {
                this.paymentChannel = value;
            }
        }
        public string SuccessReturnUrl
        {
            get
            {
                return this.successReturnUrl;
            }
            set
            {
                this.successReturnUrl = value;
            }
        }
        public string FailureReturnUrl
        {
            get
            {
                return this.failureReturnUrl;
            }
            set
            {
                this.failureReturnUrl = value;
            }
        }
        public string NotificationUrl
        {
            get
            {
                return this.notificationUrl;
            }
            set
            {
                this.notificationUrl = value;
            }
        }
        /// <summary>
        /// Only stores the text; no CultureInfo is created from it here.
        /// </summary>
        public string CurrencyCultureCode
        {
            get
            {
                return this.currencyCultureCode;
            }
            set
            {
                this.currencyCultureCode = value;
            }
        }
        public string UICultureCode
        {
            get
            {
                return this.uiCultureCode;
            }
            set
            {
                this.uiCultureCode = value;
            }
        }
        /// <summary>
        /// The getter returns the stored reference as it is, null until assigned.
        /// </summary>
        public HttpContext SourceHttpContext
        {
            get
            {
                return this.sourceHttpContext;
            }
            set
            {
                this.sourceHttpContext = value;
            }
        }
        /// <summary>
        /// Separate from OrderID and OrderGuID; all three are stored independently.
        /// </summary>
        public string PurchaseOrderNumber
        {
            get
            {
                return this.purchaseOrderNumber;
            }
            set
            {
                this.purchaseOrderNumber = value;
            }
        }
        public string ProfileNumber
        {
            get
            {
                return this.profileNumber;
            }
            set
            {
                this.profileNumber = value;
            }
        }
        public string PaymentNumber
        {
            get
            {
                return this.paymentNumber;
            }
            set
            {
                this.paymentNumber = value;
            }
        }
        /// <summary>
        /// Stored beside ProfileNumber and PaymentNumber with no rule linking them; any combination
        /// may be set.
        /// </summary>
        public string PaymentNonce
        {
            get
            {
                return this.paymentNonce;
            }
            set
            {
                this.paymentNonce = value;
            }
        }
        /// <summary>
        /// Stored as a plain int; no unit or sign convention is applied here.
        /// </summary>
        public int? ClientTimeZoneOffset
        {
            get
            {
                return this.clientTimeZoneOffset;
            }
            set
            {
                this.clientTimeZoneOffset = value;
            }
        }
        /// <summary>
        /// Height, width and colour depth each stay null until set, so a reader should check
        /// HasValue before using them.
        /// </summary>
        public int? ClientScreenHeight
        {
            get
            {
                return this.clientScreenHeight;
            }
            set
            {
                this.clientScreenHeight = value;
            }
        }
        public int? ClientScreenWidth
        {
            get
            {
                return this.clientScreenWidth;
            }
            set
            {
                this.clientScreenWidth = value;
            }
        }
        public int? ClientScreenColorDepth
        {
            get
            {
                return this.clientScreenColorDepth;
            }
            set
            {
                this.clientScreenColorDepth = value;
            }
        }
        /// <summary>
        /// Returns null, not "", when never assigned, because its field has no initializer.
        /// </summary>
        public string ClientLanguage
        {
            get
            {
                return this.clientLanguage;
            }
            set
            {
                this.clientLanguage = value;
            }
        }
        /// <summary>
        /// Starts empty and is stored as given, with no format check.
        /// </summary>
        public string AuthenticationToken
        {
            get
            {
                return this.authenticationToken;
            }
            set
            {
                this.authenticationToken = value;
            }
        }
        /// <summary>
        /// An auto-property without initializer, so it reads as null until set, unlike most strings
        /// here, which start as "".
        /// </summary>
        public string ClientDevice { get; set; }
        /// <summary>
        /// Shipping and handling amounts and their tax default to 0 and are kept apart from Amount;
        /// nothing here adds them together or to the line items.
        /// </summary>
        public decimal ShippingAmount { get; set; }
        public decimal ShippingTaxAmount { get; set; }
        public decimal HandlingAmount { get; set; }
        public decimal HandlingTaxAmount { get; set; }
    }
}
