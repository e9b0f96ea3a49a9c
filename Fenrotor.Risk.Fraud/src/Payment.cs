/*
 * Describes one payment toward an order: the gateway and method used, the amount, and account,
 * card, expiry and institution details where they apply. Several can be attached to one request.
 */
namespace Fenrotor.Risk.Fraud
{
  public class Payment
  {
    /// <summary>
    /// An unset payment reads as a Manual gateway paid in Cash rather than as null or an error.
    /// </summary>
    private PaymentGatewayType paymentGateway = PaymentGatewayType.Manual;
    private PaymentMethodType paymentMethod = PaymentMethodType.Cash;
    private decimal amount = 0.00M;
    /// <summary>
    /// Account, card and institution numbers are strings, which keeps leading zeros and spacing
    /// exactly as given.
    /// </summary>
    private string accountNumber = "";
    private string creditCardNumber = "";
    /// <summary>
    /// Nullable and unchecked. Null means the value was not given, and values such as month 13 pass
    /// through unchanged.
    /// </summary>
    private int? expiryMonth = null;
    private int? expiryYear = null;
    private string institutionNumber = "";

    public PaymentGatewayType PaymentGateway { set { this.paymentGateway = value; } get { return this.paymentGateway; } }
    public PaymentMethodType PaymentMethod { set { this.paymentMethod = value; } get { return this.paymentMethod; } }
    public decimal Amount { set { this.amount = value; } get { return this.amount; } }
    public string AccountNumber { set { this.accountNumber = value; } get { return this.accountNumber; } }
    public string CreditCardNumber { set { this.creditCardNumber = value; } get { return this.creditCardNumber; } }
    public int? ExpiryMonth { set { this.expiryMonth = value; } get { return this.expiryMonth; } }
    public int? ExpiryYear { set { this.expiryYear = value; } get { return this.expiryYear; } }
    public string InstitutionNumber { set { this.institutionNumber = value; } get { return this.institutionNumber; } }
  }
}
