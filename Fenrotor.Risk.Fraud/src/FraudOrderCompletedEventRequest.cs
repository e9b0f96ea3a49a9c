/*
 * Describes a finished order handed to a fraud provider. It holds the amount, the billing and
 * shipping contact and address fields, the order and customer identifiers, culture codes, line
 * items, payments, and the HTTP context the order came from. Every string starts empty and both
 * lists start empty, so a caller sets only what it has and readers see no nulls unless a setter
 * was given one. The two StreetSingleLine getters are the only derived values. The rest are plain
 * stored fields.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Fenrotor.Risk.Fraud
{
  [System.Serializable]
  public class FraudOrderCompletedEventRequest
  {
    // Order
    private decimal amount = 0;

    // Order Details
    private string billingCompany = "";
    private string billingFirstName = "";
    private string billingLastName = "";
    /// <summary>
    /// Holds the main street line. The unit part is kept apart in billingUnit and is only joined in
    /// by BillingStreetSingleLine.
    /// </summary>
    private string billingStreet = "";
    private string billingCity = "";
    private string billingDistrict = "";
    private string billingSubdivisionCode = "";
    private string billingPostalCode = "";
    /// <summary>
    /// No format is checked here. The code is passed on exactly as the caller set it, and the same
    /// holds for every string field in this class.
    /// </summary>
    private string billingCountryCode = "";
    private string billingEmail = "";
    private string billingPhone = "";
    private string billingUnit = "";
    private string shippingCompany = "";
    private string shippingFirstName = "";
    private string shippingLastName = "";
    private string shippingStreet = "";
    private string shippingCity = "";
    private string shippingDistrict = "";
    private string shippingSubdivisionCode = "";
    private string shippingPostalCode = "";
    private string shippingCountryCode = "";
    private string shippingEmail = "";
    private string shippingPhone = "";
    private string shippingUnit = "";
    /// <summary>
    /// Two separate order identifiers, a string and a GUID. Neither is derived from the other, so a
    /// caller that has only one leaves the other empty or Guid.Empty.
    /// </summary>
    private string orderID = "";
    private Guid orderGuID = Guid.Empty;
    private string customerID = "";
    /// <summary>
    /// Stored as a plain string with no parsing, so IPv4 text, IPv6 text or an empty string are all
    /// accepted alike.
    /// </summary>
    private string customerIPAddress = "";
    /// <summary>
    /// Both culture codes are kept as raw strings. Nothing in this class turns them into
    /// CultureInfo objects or checks that they exist.
    /// </summary>
    private string currencyCultureCode = "";
    private string uiCultureCode = "";
    private string purchaseOrderNumber = "";
    /// <summary>
    /// Starts as an empty list rather than null, so callers can Add lines at once without creating
    /// the list.
    /// </summary>
    private List<OrderDetail> orderDetails = new List<OrderDetail>();
    /// <summary>
    /// Also starts empty. Several Payment entries can describe one order, and nothing here checks
    /// that their amounts add up to Amount.
    /// </summary>
    private List<Payment> payments = new List<Payment>();

    // Misc
    private HttpContext sourceHttpContext;

    // Order
    public decimal Amount { set { this.amount = value; } get { return this.amount; } }

    // Details
    public string BillingCompany { set { this.billingCompany = value; } get { return this.billingCompany; } }
    public string BillingFirstName { set { this.billingFirstName = value; } get { return this.billingFirstName; } }
    public string BillingLastName { set { this.billingLastName = value; } get { return this.billingLastName; } }
    public string BillingStreet { set { this.billingStreet = value; } get { return this.billingStreet; } }
    public string BillingUnit { set { this.billingUnit = value; } get { return this.billingUnit; } }
    public string BillingDistrict { set { this.billingDistrict = value; } get { return this.billingDistrict; } }
    /// <summary>
    /// Joins street and unit with ", " only when the unit is non-empty. For example, "12 High St"
    /// and "Apt 4" give "12 High St, Apt 4", while an empty or null unit gives "12 High St". A null
    /// street concatenates as empty, so the result is never null.
    /// </summary>
    public string BillingStreetSingleLine { get { return this.billingStreet + (string.IsNullOrEmpty(this.billingUnit) ? "" : ", " + this.billingUnit); } }
    public string BillingCity { set { this.billingCity = value; } get { return this.billingCity; } }
    public string BillingSubdivisionCode { set { this.billingSubdivisionCode = value; } get { return this.billingSubdivisionCode; } }
    public string BillingPostalCode { set { this.billingPostalCode = value; } get { return this.billingPostalCode; } }
    public string BillingCountryCode { set { this.billingCountryCode = value; } get { return this.billingCountryCode; } }
    public string BillingEmail { set { this.billingEmail = value; } get { return this.billingEmail; } }
    public string BillingPhone { set { this.billingPhone = value; } get { return this.billingPhone; } }
    public string ShippingCompany { set { this.shippingCompany = value; } get { return this.shippingCompany; } }
    public string ShippingFirstName { set { this.shippingFirstName = value; } get { return this.shippingFirstName; } }
    public string ShippingLastName { set { this.shippingLastName = value; } get { return this.shippingLastName; } }
    public string ShippingStreet { set { this.shippingStreet = value; } get { return this.shippingStreet; } }
    public string ShippingUnit { set { this.shippingUnit = value; } get { return this.shippingUnit; } }
    public string ShippingDistrict { set { this.shippingDistrict = value; } get { return this.shippingDistrict; } }
    /// <summary>
    /// Same rule as BillingStreetSingleLine, applied to the shipping street and unit.
    /// </summary>
    public string ShippingStreetSingleLine { get { return this.shippingStreet + (string.IsNullOrEmpty(this.shippingUnit) ? "" : ", " + this.shippingUnit); } }
    public string ShippingCity { set { this.shippingCity = value; } get { return this.shippingCity; } }
    public string ShippingSubdivisionCode { set { this.shippingSubdivisionCode = value; } get { return this.shippingSubdivisionCode; } }
    public string ShippingPostalCode { set { this.shippingPostalCode = value; } get { return this.shippingPostalCode; } }
    public string ShippingCountryCode { set { this.shippingCountryCode = value; } get { return this.shippingCountryCode; } }
    public string ShippingEmail { set { this.shippingEmail = value; } get { return this.shippingEmail; } }
    public string ShippingPhone { set { this.shippingPhone = value; } get { return this.shippingPhone; } }

    // Detailed
    public string OrderID { set { this.orderID = value; } get { return this.orderID; } }
    public Guid OrderGuID { set { this.orderGuID = value; } get { return this.orderGuID; } }
    /// <summary>
    /// The setter stores the given list itself and the getter returns that same instance, so items
    /// added through either reference change this request. Assigning null replaces the empty
    /// default with null.
    /// </summary>
    public List<OrderDetail> OrderDetails { set { this.orderDetails = value; } get { return this.orderDetails; } }
    /// <summary>
    /// Same reference rule as OrderDetails: the list is shared, not copied.
    /// </summary>
    public List<Payment> Payments { set { this.payments = value; } get { return this.payments; } }

    // Customer
    public string CustomerID { set { this.customerID = value; } get { return this.customerID; } }
    /// <summary>
    /// Set by the caller; this class does not read it from SourceHttpContext.
    /// </summary>
    public string CustomerIPAddress { set { this.customerIPAddress = value; } get { return this.customerIPAddress; } }
    public string CurrencyCultureCode { set { this.currencyCultureCode = value; } get { return this.currencyCultureCode; } }
    public string UICultureCode { set { this.uiCultureCode = value; } get { return this.uiCultureCode; } }

    // Misc
    public HttpContext SourceHttpContext { set { this.sourceHttpContext = value; } get { return this.sourceHttpContext; } }

    // Misc details
    public string PurchaseOrderNumber { set { this.purchaseOrderNumber = value; } get { return this.purchaseOrderNumber; } }
  }
}
