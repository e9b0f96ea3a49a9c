/*
 * Reports the result of deleting a stored payment: a response code that drives Approved, message
 * text, and redirect URL and form-post strings that start empty. Unlike the create and update
 * responses, it carries no profile number, payment number or hint.
 */
namespace Fenrotor.Gateway
{
    public class DeletePaymentResponse
    {
        /// <summary>
        /// Starts as GatewayError and keeps that code until a result code is assigned.
        /// </summary>
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string message = "";
        private string detailedResponse = "";
        private string paymentRedirectUrl = "";
        private string paymentFormPost = "";
        public bool Approved
        {
            get
            {
                // Approval is the integer value of ResponseCode being below 100; e.g. 42 passes,
                // 100 fails.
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
    }
}
