/*
 * One sellable variant of a Product: pricing, stock, condition, source warehouse, parcel size and
 * weight, shipping options, and manufacturer. Prices and inventory are nullable, so unset is kept
 * apart from zero.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Fenrotor.Shipping;

namespace Fenrotor.Channel
{
	[Serializable]
	public class ProductVariant
	{
		public String ProductVariantID { get; set; }
		public XElement Name { get; set; }
		public string Sku { get; set; }
		/// <summary>
		/// The four prices are nullable; null means not given, which differs from a price of 0.
		/// </summary>
		public decimal? Price { get; set; }
		public decimal? PromotionPrice { get; set; }
		public decimal? ReservePrice { get; set; }
		public decimal? StartPrice { get; set; }
		public ProductConditionType Condition { get; set; }
		public Warehouse Warehouse { get; set; }
		public TimeSpan DispatchTime { get; set; }
		/// <summary>
		/// Null means no stock figure was given; 0 means a count of none.
		/// </summary>
		public int? Inventory { get; set; }
		public string UniversalProductCode { get; set; }
		/// <summary>
		/// Weight and dimensions are doubles with no unit stated here, and they default to 0.
		/// </summary>
		public Double Weight { get; set; }
		public Double Height { get; set; }
		public Double Depth { get; set; }
		public Double Width { get; set; }
		public bool RequireShipping { get; set; }
		/// <summary>
		/// Starts empty rather than null, so shipping methods can be added at once.
		/// </summary>
		private List<ShippingMethod> shippingMethods = new List<ShippingMethod>();
		public List<ShippingMethod> ShippingMethods {
			get { return this.shippingMethods; }
			set { this.shippingMethods = value; }
		}
		public PackageType PackageType { get; set; }
		public Manufacturer Manufacturer { get; set; }
		public ProductDetail ProductDetail { get; set; }
	}
	
}
