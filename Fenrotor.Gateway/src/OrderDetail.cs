/*
 * Describes one order line: quantity, SKU, product text, amount, tax amount, and whether it needs
 * shipping and recurs. It can be built empty and filled through setters, or filled at once through
 * the six-argument constructor.
 */
namespace Fenrotor.Gateway
{
    public class OrderDetail
    {
        private int quantity;
        private string sku = "";
        private string product = "";
        private decimal amount = 0.00M;
        private bool requireShipping;
        /// <summary>
        /// A public field that IsRecurring also reads and writes, so a change through either one is
        /// seen by the other.
        /// </summary>
        public bool isRecurring;

        public OrderDetail()
        {

        }
        /// <summary>
        /// Copies each argument into its field; TaxAmount is not a parameter and stays 0 until set.
        /// </summary>
        public OrderDetail(int quantity, string sku, string product, decimal amount, bool requireShipping, bool isRecurring)
        {
            this.quantity = quantity;
            this.sku = sku;
            this.product = product;
            this.amount = amount;
            this.requireShipping = requireShipping;
            // Goes through the IsRecurring property, which writes the same isRecurring field.
            this.IsRecurring = isRecurring;
        }

        public int Quantity
        {
            get
            {
                return this.quantity;
            }
            set
            {
                this.quantity = value;
            }
        }
        public string SKU
        {
            get
            {
                return this.sku;
            }
            set
            {
                this.sku = value;
            }
        }
        public string Product
        {
            get
            {
                return this.product;
            }
            set
            {
                this.product = value;
            }
        }
        public decimal Amount
        {
            get
            {
                return this.amount;
            }
            set
            {
                this.amount = value;
            }
        }
        /// <summary>
        /// An auto-property defaulting to 0; kept apart from Amount, which nothing here adds it to.
        /// </summary>
        public decimal TaxAmount { get; set; }
        public bool RequireShipping
        {
            get
            {
                return this.requireShipping;
            }
            set
            {
                this.requireShipping = value;
            }
        }
        public bool IsRecurring
        {
            get
            {
                return this.isRecurring;
            }
            set
            {
                this.isRecurring = value;
            }
        }
    }
}
