/*
 * Reports the outcome of charging an invoice: a response code that decides Approved, message and
 * detailed text, transaction and reference IDs, a token, redirect URL, form-post and target
 * strings, and the stored profile number, payment number and hint. All strings start empty and the
 * code starts as GatewayError, so every field is readable before a gateway fills it, and Approved
 * is recomputed from ResponseCode on each read.
 */
namespace Fenrotor.Gateway
{
    public class InvoiceResponse
    {
        /// <summary>
        /// GatewayError is the starting code; Approved changes only when a different code is
        /// assigned.
        /// </summary>
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string message = "";
        /// <summary>
        /// Two separate identifiers; each may be empty independently, and nothing here keeps them
        /// in step.
        /// </summary>
        private string transactionID = "";
        private string referenceID = "";
        private string detailedResponse = "";
        private string token = "";
        /// <summary>
        /// Redirect URL, form-post string and target start empty; a caller can test each with
        /// IsNullOrEmpty to see whether it was supplied.
        /// </summary>
        private string paymentRedirectUrl = "";
        private string paymentFormPost = "";
        private string paymentTarget = "";
        /// <summary>
        /// Profile number, payment number and hint start empty and are set independently of the
        /// approval code.
        /// </summary>
        private string profileNumber = "";
        private string paymentNumber = "";
        private string paymentHint = "";
        public bool Approved
        {
            get
            {
                // True when the code's integer value is under 100; e.g. 0 or 99 approves, while
                // 100 or 250 does not.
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
        public string TransactionID
        {
            get
            {
                return this.transactionID;
            }
            set
            {
                this.transactionID = value;
            }
        }
        public string ReferenceID
        {
            get
            {
                return this.referenceID;
            }
            set
            {
                this.referenceID = value;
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
        public string Token
        {
            get
            {
                return this.token;
            }
            set
            {
                this.token = value;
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
        public string PaymentTarget
        {
            get
            {
                return this.paymentTarget;
            }
            set
            {
                this.paymentTarget = value;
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
