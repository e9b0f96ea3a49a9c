/*
 * Holds a provider's reply to an order-completed event.
 */
namespace Fenrotor.Risk.Fraud
{
  [System.Serializable]
  public class FraudOrderCompletedEventResponse
  {
    /// <summary>
    /// Starts as GatewayError (200), so an unfilled response counts as not approved.
    /// </summary>
    private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
    private string detailedResponse = "";
    private string message = "";

    /// <summary>
    /// True only when the code is below 100, which among the defined codes means Approved (1).
    /// </summary>
    public bool Approved { get { return (int)this.ResponseCode < 100; } }
    public ResponseCodeType ResponseCode { set { this.responseCode = value; } get { return this.responseCode; } }
    public string Message { set { this.message = value; } get { return this.message; } }
    public string DetailedResponse { set { this.detailedResponse = value; } get { return this.detailedResponse; } }
  }
}
