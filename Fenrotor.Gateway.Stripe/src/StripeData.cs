/*
 * Data contracts that map a charge event payload onto typed objects: the event holds its version,
 * creation value and type, and nests the charge under data.object through StripeChargeData.
 * StripeMetadata reads the session and paymentid keys. Only DataMember properties are serialized,
 * each under its quoted key name.
 */
using System;
using System.Runtime.Serialization;
namespace Fenrotor.Gateway.Stripe
{
    [DataContract]
    public class StripeChargeData
    {
        [DataMember(Name = "object")]
        public StripeCharge Object
        {
            get;
            set;
        }
    }

    [DataContract]
    public class StripeChargeEvent : StripeId
    {
        [DataMember(Name = "api_version")]
        public string ApiVersion
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so a payload without a created key leaves this null instead of zero.
        /// </summary>
        [DataMember(Name = "created")]
        public int? Created
        {
            get;
            set;
        }
        [DataMember(Name = "data")]
        public StripeChargeData Data
        {
            get;
            set;
        }
        [DataMember(Name = "type")]
        public string Type
        {
            get;
            set;
        }
    }

    [DataContract]
    public class StripeMetadata : StripeObject
    {
        [DataMember(Name = "session")]
        public string Session
        {
            get;
            set;
        }
        [DataMember(Name = "paymentid")]
        public string PaymentID
        {
            get;
            set;
        }
    }
}
