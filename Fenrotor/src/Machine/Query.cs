namespace Fenrotor.Machine
{
    /// <summary>
    /// A single query.
    /// </summary>
    public class QueryRequest
    {
        /// <summary>
        /// The model name; empty uses the learner's default model.
        /// </summary>
        public string Model { get; set; }

        public string Query { get; set; }

        /// <summary>
        /// Sampling temperature; null uses the service default.
        /// </summary>
        public double? Randomness { get; set; }
    }

    public class QueryResponse
    {
        private ResponseCodeType responseCode = ResponseCodeType.RemoteError;
        private string message = "";
        private string detailedResponse = "";

        /// <summary>
        /// True for codes below 100.
        /// </summary>
        public bool Approved
        {
            get { return ((int)this.ResponseCode) < 100; }
        }

        public ResponseCodeType ResponseCode
        {
            get { return this.responseCode; }
            set { this.responseCode = value; }
        }

        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        public string DetailedResponse
        {
            get { return this.detailedResponse; }
            set { this.detailedResponse = value; }
        }

        public string Result { get; set; }

        public int QueryTokens { get; set; }

        public int ResultTokens { get; set; }

        public int TotalTokens { get; set; }
    }
}
