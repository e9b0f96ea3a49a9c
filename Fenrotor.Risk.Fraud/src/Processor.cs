/*
 * Abstract base for fraud processors that holds a supported-methods flag and a timeout, and
 * declares four fraud operations for subclasses to override as needed.
 */
using System;

namespace Fenrotor.Risk.Fraud
{
    public abstract class Processor
    {
        public SupportedMethodFlag SupportedMethods { get; set; }
        /// <summary>
        /// Starts at 30000, and the Timeout setter stores any value as given, including zero or
        /// negative.
        /// </summary>
        private int timeout = 30000;
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        /// <summary>
        /// Each of these four operations throws NotImplementedException unless a subclass overrides
        /// it.
        /// </summary>
        public virtual FraudScoreResponse GetFraudScore(FraudScoreRequest request) { throw new NotImplementedException(); }
        public virtual FraudLabelResponse LabelFraud(FraudLabelRequest request) { throw new NotImplementedException(); }
        public virtual FraudOrderCompletedEventResponse RegisterOrderCompletedEvent(FraudOrderCompletedEventRequest request) { throw new NotImplementedException(); }
        public virtual FraudPageResponse TrackPage(FraudPageRequest request) { throw new NotImplementedException(); }
    }
}
