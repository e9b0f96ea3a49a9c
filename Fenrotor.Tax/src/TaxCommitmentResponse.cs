namespace Fenrotor.Tax
{
    ///<summary>
    ///A response detailing the results of a query by a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxCommitmentResponse
    {
        ///<summary>
        ///Gets whether the request was succesful or not.
        ///</summary>
        public bool Approved
        {
            get
            {
                // Any code below 100 counts as success, so only Approved (1) returns true here.
                return ((int)this.ResponseCode) < 100;
            }
        }

        public ResponseCodeType ResponseCode
        {
            get { return this.responseCode; }
            set { this.responseCode = value; }
        }
        /// <summary>
        /// Defaults to a failure code; a provider must set Approved explicitly for the commitment
        /// to count as successful.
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
