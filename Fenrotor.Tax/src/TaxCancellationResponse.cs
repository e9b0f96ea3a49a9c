namespace Fenrotor.Tax
{
    ///<summary>
    ///A response detailing the results of a query by a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxCancellationResponse
    {
        ///<summary>
        ///Gets whether the request was succesful or not.
        ///</summary>
        public bool Approved
        {
            get
            {
                // Approved is the only value below 100; Declined (100), GatewayError (200) and
                // NetworkError (300) all report false.
                return ((int)this.ResponseCode) < 100;
            }
        }

        public ResponseCodeType ResponseCode
        {
            get { return this.responseCode; }
            set { this.responseCode = value; }
        }
        /// <summary>
        /// Starts as GatewayError, so a response the provider never fills in reads as not approved.
        /// </summary>
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;

        ///<summary>
        ///Gets a description of the reason for the response.
        ///</summary>
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        ///<summary>
        ///Gets a custom description of the response.
        ///</summary>
        public string DetailedResponse
        {
            get { return this.detailedResponse; }
            set { this.detailedResponse = value; }
        }
        private string detailedResponse = "";
        private string message = "";
    }

}
