/*
 * Reports a token refresh: a response code that decides Approved, message text, and new access and
 * refresh token strings. The tokens are auto-properties and read as null until set, unlike the
 * messages, which start empty.
 */
namespace Fenrotor.Gateway
{
    public class RefreshAccessTokenResponse
    {
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string message = "";
        private string detailedResponse = "";
        public bool Approved
        {
            get
            {
                // An integer value of ResponseCode below 100 means approved; e.g. 99 passes, 100
                // fails.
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
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
