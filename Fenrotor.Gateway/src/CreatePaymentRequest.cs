/*
 * Carries what is needed to store a new payment method for a customer: identifiers, card or
 * bank-account details, a billing address and contact, a hint, a nonce and a currency culture
 * code. Stored values live in private fields behind plain get/set pairs with no checks, so the
 * object is a passive container filled by the caller and read by whatever builds the gateway call.
 * Two read-only properties derive values on demand: the card type from the current card number,
 * and a one-line street from street and unit.
 */
namespace Fenrotor.Gateway
{
    public class CreatePaymentRequest
    {
        /// <summary>
        /// String fields start as empty strings rather than null, so an unset value reads as "" and
        /// IsNullOrEmpty treats unset and blank alike; assigning null through a setter still stores
        /// null.
        /// </summary>
        private string customerID = "";
        private string profileNumber = "";
        private string paymentNumber = "";
        private string paymentHint = "";
        private string paymentNonce = "";
        private string creditCardNumber = "";
        /// <summary>
        /// Nullable so "not supplied" stays distinct from any real month or year; no range check is
        /// made, so 13 or a two-digit year is stored unchanged.
        /// </summary>
        private int? expiryMonth;
        private int? expiryYear;
        /// <summary>
        /// Null until assigned, which lets a request with no account type be told apart from any
        /// AccountType value.
        /// </summary>
        private AccountType? accountType;
        private string cvv = "";
        /// <summary>
        /// The billing fields below are kept as separate parts; only street and unit are combined
        /// here, in BillingStreetSingleLine.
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
        /// Read and written as a plain string; nothing here parses it as a culture or checks it.
        /// </summary>
        private string currencyCultureCode = "";
        /// <summary>
        /// Account, institution and routing numbers are held as strings, which keeps leading zeros
        /// a number type would drop, e.g. "004" stays "004".
        /// </summary>
        private string accountNumber = "";
        private string institutionNumber = "";
        private string institutionName = "";
        private string routingNumber = "";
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
        public string PaymentHint
        {
            get
            {
                return this.paymentHint;
            }
            set
            {
                this.paymentHint = value;
            }
        }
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
        public string RoutingNumber
        {
            get
            {
                return this.routingNumber;
            }
            set
            {
                this.routingNumber = value;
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
        /// <summary>
        /// Has no field or setter: each read passes the current card number to
        /// Processor.GetCreditCardTypeByCardNumber, so the result follows later changes to
        /// CreditCardNumber, and with nothing assigned the call receives "".
        /// </summary>
        public CreditCardType CreditCardType
        {
            get
            {
                return Processor.GetCreditCardTypeByCardNumber(this.creditCardNumber);
            }
        }
        /// <summary>
        /// Changing this also changes what CreditCardType returns on its next read.
        /// </summary>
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
        /// <summary>
        /// Stored as a string so leading zeros survive, e.g. "012".
        /// </summary>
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
        /// Joins street and unit with ", " only when the unit is non-empty; e.g. street "12 Main
        /// St" and unit "Apt 4" give "12 Main St, Apt 4", while an empty or null unit gives "12
        /// Main St". A null street concatenates as empty, so a null street with unit "4" gives ",
        /// 4".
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
        /// <summary>
        /// Held alongside BillingCountryCode but not checked against it here.
        /// </summary>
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
        /// <summary>
        /// Email and phone are stored as given, with no format checks or trimming.
        /// </summary>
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
    }
}
