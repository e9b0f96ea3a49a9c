/*
 * Carries a request to mark a customer as fraudulent or not, with a reason, a free-text
 * description, and order and score identifiers that tie the label to an order and a score. Every
 * string starts empty and the GUID starts as Guid.Empty, so fields left unset never read as null.
 */
using System;

namespace Fenrotor.Risk.Fraud
{
  [System.Serializable]
  public class FraudLabelRequest
  {
    // Customer
    private string customerID = "";

    // Details
    private bool isFraud = true;
    /// <summary>
    /// FraudReasonType is a flags enum, so several reasons can be combined with |, for example
    /// Chargeback | Duplicate gives 33. None (0) means no reason bit is set.
    /// </summary>
    private FraudReasonType reason = FraudReasonType.None;
    private string description = "";

    // Linking
    private string orderID = "";
    private Guid orderGuID = Guid.Empty;
    private string scoreID = "";

    // Customer
    public string CustomerID { set { this.customerID = value; } get { return this.customerID; } }

    // Details
    public bool IsFraud { set { this.isFraud = value; } get { return this.isFraud; } }
    public FraudReasonType Reason { set { this.reason = value; } get { return this.reason; } }
    public string Description { set { this.description = value; } get { return this.description; } }

    // Linking
    public string OrderID { set { this.orderID = value; } get { return this.orderID; } }
    public Guid OrderGuID { set { this.orderGuID = value; } get { return this.orderGuID; } }
    public string ScoreID { set { this.scoreID = value; } get { return this.scoreID; } }
  }
}
