namespace Fenrotor.Machine
{
    using System.Collections.Generic;

    /// <summary>
    /// A text to be turned into an embedding vector.
    /// </summary>
    public class EmbedRequest
    {
        /// <summary>
        /// The model name; empty uses the learner's default embedding model.
        /// </summary>
        public string Model { get; set; }

        public string Input { get; set; }
    }

    public class EmbedResponse
    {
        private ResponseCodeType responseCode = ResponseCodeType.RemoteError;
        private string message = "";
        private string detailedResponse = "";
        private List<float> vectors = new List<float>();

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

        /// <summary>
        /// The embedding vector; empty until the service answers.
        /// </summary>
        public List<float> Vectors
        {
            get { return this.vectors; }
            set { this.vectors = value; }
        }
    }
}
