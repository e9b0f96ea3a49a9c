/*
 * Holds a provider's reply to page tracking. Besides the result code and messages, it can return
 * script text for the page.
 */
namespace Fenrotor.Risk.Fraud
{
  [System.Serializable]
  public class FraudPageResponse
  {
    /// <summary>
    /// Defaults to GatewayError (200), so Approved is false until a provider sets a lower code.
    /// </summary>
    private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
    private string detailedResponse = "";
    private string message = "";
    /// <summary>
    /// Both script strings start empty, so a caller that writes them into a page adds nothing when
    /// the provider returns none.
    /// </summary>
    private string clientScriptBlock = "";
    private string clientScriptInclude = "";

    /// <summary>
    /// True only for codes below 100, so Declined (100) and every error code read as not approved.
    /// </summary>
    public bool Approved { get { return (int)this.ResponseCode < 100; } }
    public ResponseCodeType ResponseCode { set { this.responseCode = value; } get { return this.responseCode; } }
    public string Message { set { this.message = value; } get { return this.message; } }
    public string DetailedResponse { set { this.detailedResponse = value; } get { return this.detailedResponse; } }
    public string ClientScriptBlock { set { this.clientScriptBlock = value; } get { return this.clientScriptBlock; } }
    public string ClientScriptInclude { set { this.clientScriptInclude = value; } get { return this.clientScriptInclude; } }
  }
}
