/*
 * Carries one payment on a sales order: its own GUID, the order by both GUID and ID, an optional
 * user payment GUID, the method and amount, and method-specific details such as bank account,
 * card, voucher, profile and payment numbers, a nonce, an authentication token and client device
 * values. It only holds values and checks none of them.
 */
using System;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class SalesPaymentData
    {
        public Guid SalesPaymentGUID
        {
            get;
            set;
        }

        public Guid SalesOrderGUID
        {
            get;
            set;
        }

        public int SalesOrderID
        {
            get;
            set;
        }

        public Guid? UserPaymentGUID
        {
            get;
            set;
        }

        /// <summary>
        /// TransactionType is nullable and PaymentMethod isn't, so an unset PaymentMethod reads as
        /// the enum's zero value rather than as missing.
        /// </summary>
        public SalesPaymentTransactionType? TransactionType
        {
            get;
            set;
        }

        public PaymentMethodType PaymentMethod
        {
            get;
            set;
        }

        public decimal Amount
        {
            get;
            set;
        }

        public string InstitutionName
        {
            get;
            set;
        }

        public string InstitutionNumber
        {
            get;
            set;
        }

        /// <summary>
        /// AccountType is a plain int, not an enum, so its range isn't checked here.
        /// </summary>
        public int AccountType
        {
            get;
            set;
        }

        public string AccountNumber
        {
            get;
            set;
        }

        public string PaymentHint
        {
            get;
            set;
        }

        public string CreditCardNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Expiry month and year are separate nullable ints and stay null unless they are set.
        /// </summary>
        public int? CreditCardExpiryMonth
        {
            get;
            set;
        }

        public int? CreditCardExpiryYear
        {
            get;
            set;
        }

        public string CreditCardCvv
        {
            get;
            set;
        }

        public string VoucherCode
        {
            get;
            set;
        }

        public string ProfileNumber
        {
            get;
            set;
        }

        public string PaymentNumber
        {
            get;
            set;
        }

        public string PaymentNonce
        {
            get;
            set;
        }

        public string AuthenticationToken
        {
            get;
            set;
        }

        public string ClientDevice
        {
            get;
            set;
        }

        public string ClientLanguage
        {
            get;
            set;
        }

        /// <summary>
        /// The four client screen and time-zone values are nullable, so each one can be missing on
        /// its own.
        /// </summary>
        public int? ClientScreenColorDepth
        {
            get;
            set;
        }

        public int? ClientScreenHeight
        {
            get;
            set;
        }

        public int? ClientScreenWidth
        {
            get;
            set;
        }

        public int? ClientTimeZoneOffset
        {
            get;
            set;
        }
    }
}
