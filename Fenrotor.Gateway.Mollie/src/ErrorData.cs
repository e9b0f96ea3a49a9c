/*
 * Models the Mollie JSON replies that the processor parses: CustomerResponse after a customer is
 * created, and ErrorResponse from the body of a failed call. On a WebException, the processor
 * reads the error body, deserializes it to ErrorResponse and copies Error.Message into its own
 * response. If that parse fails, it uses the exception's message instead.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Gateway.Mollie
{
    [Serializable]
    [DataContract]
    public class ErrorData
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }

        public ErrorData()
        { }
    }

    [Serializable]
    [DataContract]
    public class CustomerResponse
    {
        [DataMember(Name = "resource")]
        public string Resource { get; set; }
        /// <summary>
        /// Becomes the CustomerId of the first payment request, paired with RecurringType "first".
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "mode")]
        public string Mode { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "locale")]
        public string Locale { get; set; }
        [DataMember(Name = "metadata")]
        public string Metadata { get; set; }
        [DataMember(Name = "recentlyUsedMethods")]
        public List<string> RecentlyUsedMethods { get; set; }
        [DataMember(Name = "createdDatetime")]
        public string CreatedDatetime { get; set; }

        public CustomerResponse()
        { }
    }

    [Serializable]
    [DataContract]
    public class ErrorResponse
    {
        /// <summary>
        /// Wraps the error details found under the "error" key.
        /// </summary>
        [DataMember(Name = "error")]
        public ErrorData Error { get; set; }

        public ErrorResponse()
        { }
    }
}
