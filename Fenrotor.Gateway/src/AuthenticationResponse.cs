/*
 * Holds the result of an authentication step: a response code, two message strings, and optional
 * redirect URL, authorization code, realm, session state and token pair. Approved is not stored
 * but worked out from ResponseCode on each read, so assigning a code is the only way to change it.
 */
namespace Fenrotor.Gateway
{
    public class AuthenticationResponse
    {
        /// <summary>
        /// Starts as GatewayError, so a response whose code is never assigned reports that code.
        /// </summary>
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string message = "";
        private string detailedResponse = "";
        public bool Approved
        {
            get
            {
                // Casts the enum to its integer value; e.g. a code numbered 99 yields true, while
                // 100 or more yields false.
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
        public string AuthenticationRedirectUrl { get; set; }
        public string AuthorizationCode { get; set; }
        public string Realm { get; set; }
        public string SessionState { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
