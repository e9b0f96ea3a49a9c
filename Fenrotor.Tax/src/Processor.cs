namespace Fenrotor.Tax {

    /// <summary>
    /// Base for tax providers; callers check SupportedMethods before calling an operation a
    /// provider may not implement.
    /// </summary>
    public abstract class Processor
    {
        /// <summary>
        /// Bitmask of SupportedMethodFlag values; for example GetTaxRates | CommitTax gives 3.
        /// Unset, it is 0 and no method is flagged.
        /// </summary>
        public SupportedMethodFlag SupportedMethods { get; set; }

        ///<summary>
        ///The amount of time in milliseconds that the handler will wait for a response from the server.
        ///</summary>
        public int Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }
        /// <summary>
        /// Defaults to 30000 milliseconds, which is 30 seconds.
        /// </summary>
        private int timeout = 30000;

        /// <summary>
        /// Sends a test request to the service and reports whether it answered.
        /// </summary>
        public virtual bool TestConnection()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets the tax amounts for each line of the request.
        /// </summary>
        public virtual TaxRateResponse GetTaxRates(TaxRateRequest request)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Records the tax of a completed order with the service.
        /// </summary>
        public virtual TaxCommitmentResponse CommitTax(TaxCommitmentRequest request)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Cancels a tax commitment made earlier for an order.
        /// </summary>
        public virtual TaxCancellationResponse CancelTax(TaxCancellationRequest request)
        {
            throw new System.NotImplementedException();
        }
    }
}
