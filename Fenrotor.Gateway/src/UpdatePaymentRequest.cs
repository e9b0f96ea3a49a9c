/*
 * Carries the new details for an existing stored payment, named by customer ID, profile number and
 * payment number: card or bank-account details, a billing address and contact, a hint, a nonce and
 * a currency culture code. Its fields match CreatePaymentRequest one for one but live in separate
 * storage, so nothing is shared between the two types. Values are held behind plain get/set pairs
 * without checks, and two read-only properties derive the card type and a single-line billing
 * street on each read.
 */
namespace Fenrotor.Gateway
{
    public class UpdatePaymentRequest
    {
        /// <summary>
        /// Strings start as "", so unset values read as empty rather than null; a setter given null
        /// stores null, so IsNullOrEmpty is the test that covers both.
        /// </summary>
        private string customerID = "";
        private string profileNumber = "";
        private string paymentNumber = "";
        private string paymentHint = "";
        private string paymentNonce = "";
        private string creditCardNumber = "";
        /// <summary>
        /// Nullable so an unsent month or year stays null rather than 0; values such as 0 or 13 are
        /// stored without complaint.
        /// </summary>
        private int? expiryMonth;
        private int? expiryYear;
        /// <summary>
        /// Null until assigned, so an absent account type cannot be mistaken for any AccountType
        /// value.
        /// </summary>
        private AccountType? accountType;
        /// <summary>
        /// Kept as text so a code like "007" keeps its leading zeros.
        /// </summary>
        private string cvv = "";
        /// <summary>
        /// Billing parts stay separate; only street and unit are joined, in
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
        /// Plain text; nothing here turns it into a CultureInfo or checks it.
        /// </summary>
        private string currencyCultureCode = "";
        /// <summary>
        /// Bank numbers are strings, so "0012" stays "0012" instead of the 12 an integer would
        /// hold.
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
        /// <summary>
        /// None of the three identifiers is required by this class; an unset one reads as "".
        /// </summary>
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
        /// <summary>
        /// Hint and nonce are independent strings; setting one leaves the other unchanged.
        /// </summary>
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
        /// Computed, not stored: every read calls Processor.GetCreditCardTypeByCardNumber with the
        /// card number as it is at that moment, so it follows any later change; before a number is
        /// set the call receives "".
        /// </summary>
        public CreditCardType CreditCardType
        {
            get
            {
                return Processor.GetCreditCardTypeByCardNumber(this.creditCardNumber);
            }
        }
        /// <summary>
        /// Setting a new number changes the next CreditCardType result.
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
        /// Appends ", " and the unit only if the unit is non-empty: "7 Elm St" plus "Unit 3" gives
        /// "7 Elm St, Unit 3", and plus "" or null gives "7 Elm St". A null street is treated as
        /// empty by concatenation, so a null street with unit "3" gives ", 3".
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
        /// Stored next to BillingCountryCode with no check that the two agree.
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
        /// Email and phone are kept exactly as set, without trimming or format checks.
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
