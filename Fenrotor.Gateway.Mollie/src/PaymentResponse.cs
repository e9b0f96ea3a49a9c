/*
 * Maps the payment JSON that Mollie returns both when a payment is created and when one is fetched
 * by id. Callers base their outcome on Status, take Id as the transaction id, decode Metadata back
 * into PaymentMetaData, and read CustomerId and MandateId for later recurring charges.
 */
using System;

using System.Runtime.Serialization;
using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Gateway.Mollie
{
    [Serializable]
    [DataContract]
    public class PaymentResponse
    {
        //Please mind several variable types!
        [DataMember(Name = "resource")]
        public string Resource { get; set; }
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "mode")]
        public string Mode { get; set; }
        [DataMember(Name = "createdDatetime")]
        public string CreatedDatetime { get; set; }
        /// <summary>
        /// Compared as exact text: "paid" means success in Notification and PostPurchase, and
        /// "open" means success in Purchase. Any other value, or a difference in case, counts as
        /// failure.
        /// </summary>
        [DataMember(Name = "status")]
        public string Status { get; set; }
        [DataMember(Name = "canBeCancelled")]
        public bool CanBeCancelled { get; set; }
        [DataMember(Name = "paidDatetime")]
        public string PaidDatetime { get; set; }
        [DataMember(Name = "cancelledDatetime")]
        public string CancelledDatetime { get; set; }
        [DataMember(Name = "expiredDatetime")]
        public string ExpiredDatetime { get; set; }
        [DataMember(Name = "expiryPeriod")]
        public string ExpiryPeriod { get; set; }
        [DataMember(Name = "amount")]
        public decimal Amount { get; set; }
        /// <summary>
        /// Nullable, unlike Amount and CanBeCancelled, so these two can hold null.
        /// </summary>
        [DataMember(Name = "amountRefunded")]
        public Decimal? AmountRefunded { get; set; }
        [DataMember(Name = "amountRemaining")]
        public Decimal? AmountRemaining { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        [DataMember(Name = "method")]
        public string Method { get; set; }
        /// <summary>
        /// Kept as a string because callers deserialize this text a second time into
        /// PaymentMetaData.
        /// </summary>
        [DataMember(Name = "metadata")]
        public string Metadata { get; set; }
        [DataMember(Name = "locale")]
        public string Locale { get; set; }
        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }
        [DataMember(Name = "profileId")]
        public string ProfileId { get; set; }
        [DataMember(Name = "settlementId")]
        public string SettlementId { get; set; }
        /// <summary>
        /// PostPurchase stores this as ProfileNumber and MandateId as PaymentNumber; Purchase sends
        /// both back to charge the same customer again.
        /// </summary>
        [DataMember(Name = "customerId")]
        public string CustomerId { get; set; }
        [DataMember(Name = "recurringType")]
        public string RecurringType { get; set; }
        [DataMember(Name = "mandateId")]
        public string MandateId { get; set; }
        [DataMember(Name = "subscriptionId")]
        public string SubscriptionId { get; set; }
        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }
        [DataMember(Name = "failureReason")]
        public string FailureReason { get; set; }

        /// <summary>
        /// Invoice reads PaymentUrl from here.
        /// </summary>
        [DataMember(Name = "links")]
        public PaymentResponseLinks Links { get; set; }

        public PaymentResponse()
        { }
    }
}
