using System.Collections.Generic;

namespace Fenrotor.Tax
{
    ///<summary>
    ///A response detailing the results of a query by a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxRateResponse
    {
        /// <summary>
        /// Pre-fills one response line per request line, in the same order, each linking back to
        /// its request line. The request and its RequestDetails must not be null. An empty list
        /// gives an empty ResponseDetails list.
        /// </summary>
        public TaxRateResponse(TaxRateRequest request)
        {
            foreach (TaxRateRequestDetail item in request.RequestDetails)
            {
                var detail = new TaxRateResponseDetail();
                // Stores a reference to the request line, not a copy, so later changes to the
                // request show through the response.
                detail.RequestDetail = item;
                this.ResponseDetails.Add(detail);
            }
        }

        ///<summary>
        ///Gets whether the request was succesful or not.
        ///</summary>
        public bool Approved
        {
            get
            {
                // True only for Approved (1); every other defined code is 100 or above.
                return ((int)this.ResponseCode) < 100;
            }
        }

        public ResponseCodeType ResponseCode
        {
            get { return this.responseCode; }
            set { this.responseCode = value; }
        }
        /// <summary>
        /// Stays a failure until a provider sets Approved, even though the lines already exist.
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


        public List<TaxRateResponseDetail> ResponseDetails
        {
            get { return this.responseDetails; }
            set { this.responseDetails = value; }
        }
        /// <summary>
        /// This initial list is filled by the constructor. Assigning a new list through the setter
        /// drops those pre-filled lines.
        /// </summary>
        private List<TaxRateResponseDetail> responseDetails = new List<TaxRateResponseDetail>();
    }
}
