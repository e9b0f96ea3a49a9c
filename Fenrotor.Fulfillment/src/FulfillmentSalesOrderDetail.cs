/*
 * Holds one line item of a sales order: identifiers, product name, quantity, unit price, line
 * amount, discount amount and a weight as a double. All values pass through unchanged except
 * TotalAmount, which is computed on each read.
 */
namespace Fenrotor.Fulfillment
{
	public class FulfillmentSalesOrderDetail
	{
		public FulfillmentSalesOrderDetail()
		{
		}

		public string SalesOrderDetailNumber
		{
			get
			{
				return salesOrderDetailNumber;
			}
			set
			{
				salesOrderDetailNumber = value;
			}
		}

		public string ProductNumber
		{
			get
			{
				return productNumber;
			}
			set
			{
				productNumber = value;
			}
		}

		public string ProductSKU
		{
			get
			{
				return productSKU;
			}
			set
			{
				productSKU = value;
			}
		}

		public string ProductName
		{
			get
			{
				return productName;
			}
			set
			{
				productName = value;
			}
		}

		public int Quantity
		{
			get
			{
				return quantity;
			}
			set
			{
				quantity = value;
			}
		}

		public decimal Price
		{
			get
			{
				return price;
			}
			set
			{
				price = value;
			}
		}

		public decimal Amount
		{
			get
			{
				return amount;
			}
			set
			{
				amount = value;
			}
		}

		public decimal DiscountAmount
		{
			get
			{
				return discountAmount;
			}
			set
			{
				discountAmount = value;
			}
		}

        /// <summary>
        /// Adds DiscountAmount to Amount rather than subtracting it, so Amount 20.00 with
        /// DiscountAmount -5.00 gives 15.00, while 5.00 gives 25.00; Quantity and Price are not
        /// used.
        /// </summary>
        public decimal TotalAmount
        {
            get
            {
                return Amount + DiscountAmount;
            }
        }

		public double Weight
		{
			get
			{
				return weight;
			}
			set
			{
				weight = value;
			}
		}

		private string salesOrderDetailNumber;
		private string productNumber;
		private string productSKU;
		private string productName;
		private int quantity;
		private decimal price;
		private decimal amount;
		private decimal discountAmount;
		private double weight;
	}
}
