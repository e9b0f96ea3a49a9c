/*
 * Holds a provider's spam check result: a response code that decides approval, text messages and
 * optional raw and 0 to 100 scores.
 */
using System;

namespace Fenrotor.Risk.Spam
{
    [Serializable]
    public class SpamScoreResponse
    {
        /// <summary>
        /// Defaults to GatewayError, so a response whose code is never set reads as not approved.
        /// </summary>
        private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
        private string detailedResponse = "";
        private string message = "";
        private decimal? score = null;
        private int? normalizedScore = null;

        /// <summary>
        /// Only codes below 100 count: Approved (1) gives true; Declined (100) and the error codes
        /// give false.
        /// </summary>
        public bool Approved { get { return ((int)ResponseCode < 100); } }
        public ResponseCodeType ResponseCode { get { return responseCode; } set { responseCode = value; } }

        public string Message { get { return message; } set { message = value; } }

        public string DetailedResponse { get { return detailedResponse; } set { detailedResponse = value; } }

        public decimal? Score { get { return score; } set { score = value; } }

        public int? NormalizedScore
        {
            get { return normalizedScore; }
            set
            {
                // Null passes, since lifted comparisons with null are false, so the score can be
                // cleared; -1 or 101 throws.
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("Normalized score must be between 0 to 100.");
                }
                normalizedScore = value;
            }
        }
    }


}
