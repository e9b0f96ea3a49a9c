using System;
using System.Linq;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// The request inherits every address, date and package field from ShippingRequest and adds the
	/// identifiers used only when a shipment is created.
	/// </summary>
	[Serializable]
	public class CreateShipmentRequest : ShippingRequest
	{
		/// <summary>
		/// The ID of the shipment being delivered
		/// </summary>
		public int ShipmentID { get; set; }

		/// <summary>
		/// The lookup code of the type of shipping service being requested for this shipment
		/// </summary>
		public string ServiceName { get; set; }

		/// <summary>
		/// For end-to-end tracking. This may be a retailer ID or system-function identifier. Limit 35 characters.
		/// </summary>
		public string DestinationPoint { get; set; }

		/// <summary>
		/// A reference of the order from the retailer's systems.  Limit 35 characters.
		/// </summary>
		public string OrderID { get; set; }
	}
}
