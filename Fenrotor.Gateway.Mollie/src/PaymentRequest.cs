/*
 * Body posted to the payments endpoint by both Invoice and Purchase. Invoice fills the redirect
 * and webhook URLs. Purchase instead sets MandateId and RecurringType "recurring" to charge an
 * existing mandate.
 */
using System;

using System.Runtime.Serialization;
using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Gateway.Mollie
{
    [Serializable]
    [DataContract]
    public class PaymentRequest
    {
        /// <summary>
        /// Both callers round this to two decimal places before sending. For example, 12.345
        /// becomes 12.34 under Math.Round's default to-even rounding.
        /// </summary>
        [DataMember(Name = "amount")]
        public decimal Amount { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "redirectUrl")]
        public string RedirectUrl { get; set; }

        [DataMember(Name = "webhookUrl")]
        public string WebhookUrl { get; set; }

        [DataMember(Name = "metadata")]
        public string Metadata { get; set; }

        [DataMember(Name = "locale")]
        public string Locale { get; set; }

        [DataMember(Name = "customerId")]
        public string CustomerId { get; set; }

        [DataMember(Name = "recurringType")]
        public string RecurringType { get; set; }

        [DataMember(Name = "mandateId")]
        public string MandateId { get; set; }

        public PaymentRequest()
        { }
    }
}
