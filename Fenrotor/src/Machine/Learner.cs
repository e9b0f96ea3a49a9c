namespace Fenrotor.Machine
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Base of the machine learning providers: a provider lists the methods and models it offers
    /// and overrides the operations it supports; the others throw.
    /// </summary>
    public abstract class Learner
    {
        private List<Model> models = new List<Model>();

        protected Learner() { }

        /// <summary>
        /// The operations this provider supports.
        /// </summary>
        public SupportedMethodFlag SupportedMethods { get; set; }

        /// <summary>
        /// The models this provider offers; a request names one of them, or gets the default model
        /// for its method.
        /// </summary>
        public List<Model> Models
        {
            get { return this.models; }
            set { this.models = value; }
        }

        /// <summary>
        /// Estimates the number of tokens in a text: each word and each punctuation mark counts as
        /// one. A null text throws ArgumentNullException.
        /// </summary>
        public int CountTokens(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            return Regex.Matches(text, @"\w+|[^\w\s]").Count;
        }

        /// <summary>
        /// Answers a single query.
        /// </summary>
        public virtual QueryResponse Query(QueryRequest request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Answers the last prompt of a conversation.
        /// </summary>
        public virtual ChatResponse Chat(ChatRequest request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the embedding vector of a text.
        /// </summary>
        public virtual EmbedResponse Embed(EmbedRequest request)
        {
            throw new NotImplementedException();
        }
    }
}
