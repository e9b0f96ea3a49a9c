/*
 * Identifies the customer and carries the HTTP context of a page view to be tracked. The context
 * stays null until a caller sets it.
 */
using System.Web;

namespace Fenrotor.Risk.Fraud
{
  [System.Serializable]
  public class FraudPageRequest
  {
    private string customerID = "";
    private HttpContext sourceHttpContext;

    // Customer
    public string CustomerID { set { this.customerID = value; } get { return this.customerID; } }

    // Misc
    public HttpContext SourceHttpContext { set { this.sourceHttpContext = value; } get { return this.sourceHttpContext; } }
  }
}
