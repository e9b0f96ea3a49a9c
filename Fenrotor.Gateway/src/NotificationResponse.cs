/*
 * Holds what was learned from a notification: a response code that decides Approved, message and
 * detailed text, transaction, reference and session IDs, an echo-response string, and the stored
 * profile number, payment number and hint. Every string starts empty and the code starts as
 * GatewayError, so any field can be read before it is filled.
 */
namespace Fenrotor.Gateway
{
    public class NotificationResponse
    {
        /// <summary>
        /// GatewayError until assigned; Approved follows whichever code was set last.
        /// </summary>
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string message = "";
        /// <summary>
        /// Transaction, reference and session IDs are independent strings; any may stay empty while
        /// the others are set.
        /// </summary>
        private string transactionID = "";
        private string referenceID = "";
        private string detailedResponse = "";
        private string sessionID = "";
        /// <summary>
        /// Empty by default and stored as given, with no encoding or formatting applied here.
        /// </summary>
        private string echoResponse = "";
        /// <summary>
        /// Profile number, payment number and hint start empty and are not tied to the approval
        /// code.
        /// </summary>
        private string profileNumber = "";
        private string paymentNumber = "";
        private string paymentHint = "";
        public bool Approved
        {
            get
            {
                // Compares the code's integer value with 100; e.g. 10 gives true and 100 gives
                // false.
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
        public string SessionID
        {
            get
            {
                return this.sessionID;
            }
            set
            {
                this.sessionID = value;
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
        public string EchoResponse
        {
            get
            {
                return this.echoResponse;
            }
            set
            {
                this.echoResponse = value;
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
