using System;
using System.Collections.Generic;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// Represents a physical piece of shippable packaging, including its dimensions, max weight and max capacity.
	/// </summary>
	[Serializable]
	public class ShippingPackage
	{
		// Required for Lists
		public ShippingPackage() { }

		/// <summary>
		/// Name starts empty. Several packages may share the same name.
		/// </summary>
		private string name = "";
		/// <summary>
		/// An user-friendly identifying name (not necessarily unique).
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// The list starts empty rather than null, but the setter accepts null, after which reading
		/// Items returns null.
		/// </summary>
		private List<ShippingItem> items = new List<ShippingItem>();
		/// <summary>
		/// All the items that this box contains 
		/// </summary>
		public List<ShippingItem> Items
		{
			get { return this.items; }
			set { this.items = value; }
		}

		/// <summary>
		/// The int.MaxValue default means no quantity limit until a carrier or caller sets one.
		/// </summary>
		private int maxQuantityCapacity = int.MaxValue;
		/// <summary>
		/// The maximum item quantity of this box.
		/// </summary>
		public int MaxQuantityCapacity
		{
			get { return this.maxQuantityCapacity; }
			set { this.maxQuantityCapacity = value; }
		}

		/// <summary>
		/// This default is the int maximum stored as a double, about 2.1 billion. It means no
		/// weight limit unless one is set.
		/// </summary>
		private double maxWeightCapacity = int.MaxValue;
		/// <summary>
		/// The maximum weight capacity of this box.
		/// </summary>
		public double MaxWeightCapacity
		{
			get { return this.maxWeightCapacity; }
			set { this.maxWeightCapacity = value; }
		}

		private double weight;
		/// <summary>
		/// The actual weight of this packaging .
		/// </summary>
		public double Weight
		{
			get { return this.weight; }
			set { this.weight = value; }
		}

		/// <summary>
		/// The exterior volume of this packaging.
		/// </summary>
		public double Volume
		{
			// Volume uses the exterior dimensions, so it is at least InternalVolume whenever the
			// interior sizes are no larger than the exterior ones. For example, 10 by 10 by 10
			// gives 1000.
			get { return this.Depth * this.Height * this.Width; }
		}

		/// <summary>
		/// The interior volume of this packaging.
		/// </summary>
		public double InternalVolume
		{
			get { return this.InternalDepth * this.InternalHeight * this.InternalWidth; }
		}
		
		private double width;
		/// <summary>
		/// The exterior width of this packaging.
		/// </summary>
		public double Width
		{
			get { return this.width; }
			set { this.width = value; }
		}

		private double depth;
		/// <summary>
		/// The exterior depth of this packaging.
		/// </summary>
		public double Depth
		{
			get { return this.depth; }
			set { this.depth = value; }
		}

		private double height;
		/// <summary>
		/// The exterior height of this packaging.
		/// </summary>
		public double Height
		{
			get { return this.height; }
			set { this.height = value; }
		}

		private double internalWidth;
		/// <summary>
		/// The usable interior width of this packaging.
		/// </summary>
		public double InternalWidth
		{
			get { return this.internalWidth; }
			set { this.internalWidth = value; }
		}

		private double internalDepth;
		/// <summary>
		/// The usable interior depth of this package.
		/// </summary>
		public double InternalDepth
		{
			get { return this.internalDepth; }
			set { this.internalDepth = value; }
		}

		private double internalHeight;
		/// <summary>
		/// The usable interior height of this packaging.
		/// </summary>
		public double InternalHeight
		{
			get { return this.internalHeight; }
			set { this.internalHeight = value; }
		}

		/// <summary>
		/// The chest size of this packaging.
		/// </summary>
		public double Girth
		{
			// Girth is twice height plus width, leaving out depth. For example, height 10 and
			// width 20 give 60.
			get { return (2 * (height + width)) ; }
		}

		/// <summary>
		/// Unlike ShippingItem, this amount applies to the whole package, in the currency named by
		/// CurrencyCultureCode.
		/// </summary>
		private decimal insurredAmount;
		/// <summary>
		/// The amount that the packaging is insured for.
		/// </summary>
		public decimal InsurredAmount
		{
			get { return this.insurredAmount; }
			set { this.insurredAmount = value; }
		}

		private string currencyCultureCode = "";
		/// <summary>
		/// The currency that the insurred amount is defined in.
		/// </summary>
		public string CurrencyCultureCode
		{
			get { return this.currencyCultureCode; }
			set { this.currencyCultureCode = value; }
		}

		private PackageType packageType = PackageType.Unspecified;
		/// <summary>
		/// The type of packaging this is.
		/// </summary>
		public PackageType PackageType
		{
			get { return this.packageType; }
			set { this.packageType = value; }
		}

		/// <summary>
		/// ShippingCode has no default, so it reads null until set.
		/// </summary>
		private string shippingCode;	// UPS = Package, USPS = Mailflat, etc
		/// <summary>
		/// The identifier specific to carrier requirements for this package type.
		/// </summary>
		public string ShippingCode
		{
			get { return this.shippingCode; }
			set { this.shippingCode = value; }
		}

		/// <summary>
		/// Exists defaults to false, and nothing in this class sets it to true.
		/// </summary>
		private bool exists;
		/// <summary>
		/// Helper flag to indicate if the shipping package has been created by the carrier.
		/// </summary>
		public bool Exists
		{
			get { return this.exists; }
			set { this.exists = value; }
		}
	}
}
