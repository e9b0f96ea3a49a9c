using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// Implements a shipping gateway.
	/// </summary>
	public abstract class Processor
	{
		// For lists
		protected Processor() { }

		/// <summary>
		/// Defaults to 30000 milliseconds, which is 30 seconds. The setter accepts any value, so
		/// zero or negative values reach whatever code reads Timeout unchanged.
		/// </summary>
		private int timeout = 30000;

		/// <summary>
		/// A list of shipping methods that this processor supports
		/// </summary>
		public List<ShippingMethod> SupportedShippingMethods { get; set; }

		/// <summary>
		/// Defines which shipping methods this processor supports (Predefined or Dynamic)
		/// </summary>
		public SupportedMethodFlag SupportedMethods { get; set; }

		/// <summary>
		/// Specifies the timeout in milliseconds to wait for a response from our service in calculating rates.  Note that shipping services have sub-second performance, getting rates from them can take several seconds.
		/// </summary>
		public int Timeout
		{
			get { return this.timeout; }
			set { this.timeout = value; }
		}

		/// <summary>
		/// Gets the available shipping options and their rates for a shipment, optionally limited to the given Carrier:Service names.
		/// </summary>
		public virtual ShippingResponse GetShippingOptions(ShippingRequest shippingRequest, string[] universalServiceNameFilter)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Creates a shipment with the carrier.
		/// </summary>
		public virtual CreateShipmentResponse CreateShipment(CreateShipmentRequest createShipmentRequest)
		{
			throw new NotImplementedException();
		}
	}
}
