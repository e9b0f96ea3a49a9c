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
    }
}
