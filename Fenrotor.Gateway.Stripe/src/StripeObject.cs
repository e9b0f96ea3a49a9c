using System;
using System.Runtime.Serialization;
namespace Fenrotor.Gateway.Stripe
{
    /// <summary>
    /// Base of every object the notifications carry.
    /// </summary>
    [DataContract]
    public class StripeObject
    {
    }

    /// <summary>
    /// An object that has an identifier ("id").
    /// </summary>
    [DataContract]
    public class StripeId : StripeObject
    {
        [DataMember(Name = "id")]
        public string ID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The charge a charge event carries; its metadata ties it back to the shop's payment.
    /// </summary>
    [DataContract]
    public class StripeCharge : StripeId
    {
        [DataMember(Name = "metadata")]
        public StripeMetadata Metadata
        {
            get;
            set;
        }
    }
}
