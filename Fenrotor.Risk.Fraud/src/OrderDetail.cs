/*
 * Describes one order line: quantity, SKU, product, amount and whether it needs shipping. It is
 * built either empty and filled through setters, or all at once through the five-argument
 * constructor.
 */
namespace Fenrotor.Risk.Fraud
{
  public class OrderDetail
  {
    private int quantity = 0;
    private string sku = "";
    private string product = "";
    private decimal amount = 0.00M;
    private bool requireShipping = false;

    /// <summary>
    /// Leaves the field defaults: zero quantity and amount, empty strings, and no shipping.
    /// </summary>
    public OrderDetail() { }

    /// <summary>
    /// Stores each argument as given. Null strings, negative quantities and negative amounts are
    /// not checked.
    /// </summary>
    public OrderDetail(int quantity, string sku, string product, decimal amount, bool requireShipping)
    {
      this.quantity = quantity;
      this.sku = sku;
      this.product = product;
      this.amount = amount;
      this.requireShipping = requireShipping;
    }

    public int Quantity { set { this.quantity = value; } get { return this.quantity; } }
    public string SKU { set { this.sku = value; } get { return this.sku; } }
    public string Product { set { this.product = value; } get { return this.product; } }
    /// <summary>
    /// Amount is not multiplied by Quantity anywhere in this class.
    /// </summary>
    public decimal Amount { set { this.amount = value; } get { return this.amount; } }
    public bool RequireShipping { set { this.requireShipping = value; } get { return this.requireShipping; } }
  }
}
