/*
 * Holds a provider's scoring result: the result code, messages, an optional raw score and an
 * optional normalized score kept within 0 to 100.
 */
using System;

namespace Fenrotor.Risk.Fraud
{
  [System.Serializable]
  public class FraudScoreResponse
  {
    private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
    private string detailedResponse = "";
    private string message = "";
    /// <summary>
    /// Null until a provider sets it. No range is enforced on the raw score.
    /// </summary>
    private decimal? score = null;
    private int? normalizedScore = null;

    public bool Approved { get { return (int)this.ResponseCode < 100; } }
    public ResponseCodeType ResponseCode { set { this.responseCode = value; } get { return this.responseCode; } }
    public string Message { set { this.message = value; } get { return this.message; } }
    public string DetailedResponse { set { this.detailedResponse = value; } get { return this.detailedResponse; } }
    public decimal? Score { set { this.score = value; } get { return this.score; } }
    public int? NormalizedScore
    {
      set
      {
        // Lifted comparisons with null are false, so null passes the check and clears the score.
        // The values 0 and 100 are accepted, while -1 or 101 throw before anything is stored.
        if(value < 0 || value > 100)
        {
          throw new ArgumentOutOfRangeException("Normalized score must be between 0 to 100.");
        }
        this.normalizedScore = value;
      }
      get { return this.normalizedScore; }
    }
  }
}
