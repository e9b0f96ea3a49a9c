using System;

namespace Fenrotor.Risk.Spam
{
    public enum ResponseCodeType
    {
        /// <summary>
        /// Codes below 100 mean approval; see SpamScoreResponse.Approved.
        /// </summary>
        Approved = 1, // Approved
        Declined = 100, // generic decline
        GatewayError = 200, // generic error, can't connect, data error, etc
        NetworkError = 300, // generic network error/server problem.

        // Names used by providers written against another version of this enumeration.
        IsHuman = Approved,
        Unknown = Declined,
        Error = GatewayError
    }


    [Flags]
    public enum SupportedMethodFlag
    {
        GetSpamScore = 0x01,
        Recaptcha = GetSpamScore, // the name used by the reCAPTCHA provider
    }


    public abstract class Provider
    {
        public virtual SpamScoreResponse GetSpamScore(SpamScoreRequest request)
        {
            // Providers not overriding this throw, so check SupportedMethods before calling.
            throw new NotSupportedException();
        }

        public SupportedMethodFlag SupportedMethods
        {
            get;
            set;
        }

        /// <summary>
        /// Default timeout of 30000, presumably milliseconds, i.e. 30 seconds.
        /// </summary>
        private int timeout = 30000;
        public int Timeout { get { return timeout; } set { timeout = value; } }
    }
}
