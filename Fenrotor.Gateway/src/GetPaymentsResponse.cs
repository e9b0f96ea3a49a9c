/*
 * Returns a response code, messages and the list of stored payments found for a customer. The list
 * starts empty, so a reader can enumerate it even when nothing is added, unless a caller assigns
 * null through the setter.
 */
using System.Collections.Generic;

namespace Fenrotor.Gateway
{
    public class GetPaymentsResponse
    {
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string message = "";
        private string detailedResponse = "";
        private List<Payment> payments = new List<Payment>();
        public bool Approved
        {
            get
            {
                // An integer value of ResponseCode below 100 counts as approved; e.g. 99 is
                // approved, 100 is not.
                return (int)this.ResponseCode < 100;
            }
        }
        public ResponseCodeType ResponseCode
        {
            get
            {
                return this.responseCode;
            }
            set
            {
                this.responseCode = value;
            }
        }
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }
        public string DetailedResponse
        {
            get
            {
                return this.detailedResponse;
            }
            set
            {
                this.detailedResponse = value;
            }
        }
        /// <summary>
        /// Returns the same list instance, so adding to the returned list changes this response.
        /// </summary>
        public List<Payment> Payments
        {
            get
            {
                return this.payments;
            }
            set
            {
                this.payments = value;
            }
        }
    }
}
