/*
 * Body that Invoice posts to the customers endpoint when any order line is recurring.
 */
using System;

using System.Runtime.Serialization;
using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Gateway.Mollie
{
    [Serializable]
    [DataContract]
    public class CustomerRequest
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "locale")]
        public string Locale { get; set; }

        /// <summary>
        /// Holds CustomerMetaData serialized to JSON text, not a nested object.
        /// </summary>
        [DataMember(Name = "metadata")]
        public string Metadata { get; set; }

        public CustomerRequest()
        { }
    }
}
