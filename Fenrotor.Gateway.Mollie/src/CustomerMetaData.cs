/*
 * Holds JSON contracts that MollieProcessor nests inside Mollie calls. The two metadata classes
 * are serialized to JSON text and sent in a string Metadata field, and PaymentResponseLinks is
 * read from the links block of a payment response.
 */
using System;

using System.Runtime.Serialization;
using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Gateway.Mollie
{
    [Serializable]
    [DataContract]
    public class CustomerMetaData
    {
        [DataMember(Name = "CustomerID")]
        public string CustomerID { get; set; }

        public CustomerMetaData()
        { }
    }

    [Serializable]
    [DataContract]
    public class PaymentMetaData
    {
        /// <summary>
        /// Set from the web session only in Invoice; Purchase leaves it unset.
        /// </summary>
        [DataMember(Name = "SessionID")]
        public string SessionID { get; set; }

        [DataMember(Name = "PaymentGUID")]
        public string PaymentGUID { get; set; }

        public PaymentMetaData()
        { }
    }

    [Serializable]
    [DataContract]
    public class PaymentResponseLinks
    {
        /// <summary>
        /// Invoice returns this URL to its caller as PaymentRedirectUrl.
        /// </summary>
        [DataMember(Name = "paymentUrl")]
        public string PaymentUrl { get; set; }

        [DataMember(Name = "redirectUrl")]
        public string RedirectUrl { get; set; }

        [DataMember(Name = "webhookUrl")]
        public string WebhookUrl { get; set; }

        [DataMember(Name = "settlement")]
        public string Settlement { get; set; }

        [DataMember(Name = "refunds")]
        public string Refunds { get; set; }

        public PaymentResponseLinks()
        { }
    }
}
