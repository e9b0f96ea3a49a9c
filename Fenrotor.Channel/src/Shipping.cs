/*
 * Shipping data for channels: a ShippingMethod with its rate, display order, service type and
 * allowed regions, and a Package with weight, dimensions and package type.
 */
using System;
using System.Collections.Generic;
using Fenrotor.Shipping;

namespace Fenrotor.Channel
{
	[Serializable]
	public class ShippingMethod
	{
		public string ShippingMethodID { get; set; }
		public string Name { get; set; }
		public string UniversalServiceName { get; set; }
		/// <summary>
		/// Nullable, so a method can be listed with no rate.
		/// </summary>
		public decimal? Rate { get; set; }
		public int DisplayOrder { get; set; }
		public ServiceType ServiceType { get; set; }
		/// <summary>
		/// Starts empty rather than null; region codes are plain strings with no format check.
		/// </summary>
		private List<string> availableRegionCodes = new List<string>();
		public List<string> AvailableRegionCodes {
			get { return this.availableRegionCodes; }
			set { this.availableRegionCodes = value; }
		}
	}
	
	[Serializable]
	public class Package
	{
		/// <summary>
		/// Package weight and dimensions are doubles with no unit stated, and they default to 0.
		/// </summary>
		public Double Weight { get; set; }
		public Double Height { get; set; }
		public Double Depth { get; set; }
		public Double Width { get; set; }
		public PackageType PackageType { get; set; }
	}
	
}
