/*
 * Reports the result of updating a stored payment: a response code that decides Approved,
 * messages, redirect URL and form-post strings, and the profile number, payment number and hint.
 * It has the same members as CreatePaymentResponse, each string starting empty and the code at
 * GatewayError, so fields can be read before any result is written.
 */
namespace Fenrotor.Gateway
{
    public class UpdatePaymentResponse
    {
        /// <summary>
        /// Until a code is assigned, Approved reflects GatewayError's integer value.
        /// </summary>
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string message = "";
        private string detailedResponse = "";
        /// <summary>
        /// Both start as "", so a caller can tell with IsNullOrEmpty whether either was supplied.
        /// </summary>
        private string paymentRedirectUrl = "";
        private string paymentFormPost = "";
        /// <summary>
        /// Profile number, payment number and hint start empty and are set independently of
        /// ResponseCode.
        /// </summary>
        private string profileNumber = "";
        private string paymentNumber = "";
        private string paymentHint = "";
        public bool Approved
        {
            get
            {
                // Approved means the code's integer value is under 100; e.g. 5 gives true, 100
                // gives false.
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
        public string PaymentRedirectUrl
        {
            get
            {
                return this.paymentRedirectUrl;
            }
            set
            {
                this.paymentRedirectUrl = value;
            }
        }
        public string PaymentFormPost
        {
            get
            {
                return this.paymentFormPost;
            }
            set
            {
                this.paymentFormPost = value;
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
    }
}
