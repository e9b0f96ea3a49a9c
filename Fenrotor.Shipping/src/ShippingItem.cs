using System;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// Represents an item that should be shipped with specific dimensions and weight.
	/// </summary>
	[Serializable]
	public class ShippingItem
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public ShippingItem() { }

		/// <summary>
		/// Initializes a new instance of the ShippingItem class.
		/// </summary>
		/// <param name="sku">The stock keeping unit of the product being shipped.</param>
		/// <param name="quantity">The number of units to be shipped.</param>
		/// <param name="weight">The weight of each unit.</param>
		/// <param name="width">The width of a unit.</param>
		/// <param name="depth">The depth of a unit.</param>
		/// <param name="height">The height of a unit.</param>
		/// <param name="insurredAmount">Amount of insurance that should be applied for this item.</param>
		public ShippingItem(string sku, int quantity, double weight, double width, double depth, double height, decimal insurredAmount, string productID, string salesOrderDetailID)
		{
			// Fields are assigned as passed. A null sku, productID or salesOrderDetailID replaces
			// the empty-string default, and no range check is applied to quantity or dimensions.
			this.sku = sku;
			this.quantity = quantity;
			this.weight = weight;
			this.width = width;
			this.depth = depth;
			this.height = height;
			this.insurredAmount = insurredAmount;
			this.productID = productID;
			this.salesOrderDetailID = salesOrderDetailID;
		}

		/// <summary>
		/// String fields start empty rather than null, so an instance from the default constructor
		/// reads "" until a value is set.
		/// </summary>
		private string sku = "";
		private string productID = "";
		private string salesOrderDetailID = "";
		private int quantity;
		private double weight;
		private double width;
		private double depth;
		private double height;
		private decimal insurredAmount;

		/// <summary>
		/// The stock keeping unit of the product being shipped.
		/// </summary>
		public string SKU
		{
			get { return this.sku; }
			set { this.sku = value; }
		}

		public string ProductID
		{
			get { return productID; }
			set { productID = value; }
		}

		public string SalesOrderDetailID
		{
			get { return salesOrderDetailID; }
			set { salesOrderDetailID = value; }
		}

		/// <summary>
		/// The number of units being shipped.
		/// </summary>
		public int Quantity
		{
			get { return this.quantity; }
			set { this.quantity = value; }
		}

		/// <summary>
		/// The weight of each unit being shipped.
		/// </summary>
		public double Weight
		{
			get { return this.weight; }
			set { this.weight = value; }
		}

		/// <summary>
		/// The width of each unit being shipped.
		/// </summary>
		public double Width
		{
			get { return this.width; }
			set { this.width = value; }
		}

		/// <summary>
		/// The depth of each unit being shipped.
		/// </summary>
		public double Depth
		{
			get { return this.depth; }
			set { this.depth = value; }
		}

		/// <summary>
		/// The height of each unit being shipped.
		/// </summary>
		public double Height
		{
			get { return this.height; }
			set { this.height = value; }
		}

		/// <summary>
		/// The amount that the unit should be currently insured for.
		/// </summary>
		public decimal InsurredAmount
		{
			// InsurredAmount is per unit, as the summary states, so a caller wanting the item
			// total multiplies it by Quantity.
			get { return this.insurredAmount; }
			set { this.insurredAmount = value; }
		}

		/// <summary>
		/// The volume of a single unit.
		/// </summary>
		public double Volume
		{
			// Volume is per unit and ignores Quantity. For example, 2 by 3 by 4 gives 24 even when
			// Quantity is 5, and any zero dimension gives 0.
			get { return this.depth * this.width * this.height; }
		}
	}
}
