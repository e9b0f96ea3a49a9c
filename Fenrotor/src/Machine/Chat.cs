namespace Fenrotor.Machine
{
    using System.Collections.Generic;

    /// <summary>
    /// One message of a conversation.
    /// </summary>
    public class Prompt
    {
        public RoleType Role { get; set; }

        /// <summary>
        /// The speaker's name, sent with the text when the request asks for names.
        /// </summary>
        public string Name { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// A conversation to be answered.
    /// </summary>
    public class ChatRequest
    {
        private List<Prompt> prompts = new List<Prompt>();

        /// <summary>
        /// The model name; empty uses the learner's default model.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// The messages so far, in order.
        /// </summary>
        public List<Prompt> Prompts
        {
            get { return this.prompts; }
            set { this.prompts = value; }
        }

        /// <summary>
        /// Sampling temperature; null uses the service default.
        /// </summary>
        public double? Randomness { get; set; }

        /// <summary>
        /// True to send each prompt's name with its text.
        /// </summary>
        public bool IncludeName { get; set; }
    }

    public class ChatResponse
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

        public int PromptTokens { get; set; }

        public int ResultTokens { get; set; }

        public int TotalTokens { get; set; }
    }
}
