using System;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// The type is serializable, but all three values are read-only after construction. Only the
	/// three-argument constructor sets them, so the default constructor leaves them null.
	/// </summary>
	[Serializable]
	public class ShippingMethod
	{
		// Default constructor
		public ShippingMethod() { }

		/// <summary>
		/// Instantiates a new instance of a shipping method.
		/// </summary>
		/// <param name="carrier"></param>
		/// <param name="serviceName"></param>
		/// <param name="friendlyName"></param>
		public ShippingMethod(string carrier, string serviceName, string friendlyName)
		{
			this.carrier = carrier;
			this.serviceName = serviceName;
			this.friendlyName = friendlyName;
		}

		private string serviceName;
		private string friendlyName;
		private string carrier;

		/// <summary>
		/// The name of the carrier that provides this service
		/// </summary>
		public string Carrier
		{
			get { return this.carrier; }
		}

		/// <summary>
		/// The name of this shipping service (can be anything)
		/// </summary>
		public string ServiceName
		{
			get { return this.serviceName; }
		}

		/// <summary>
		/// The name of the shipping method that can be presented to end-users
		/// </summary>
		public string FriendlyName
		{
			get { return this.friendlyName; }
		}

		/// <summary>
		/// A dynamically generated Carrier:Service string that can be used to compare across shipping methods
		/// to determine if they are the same or not. Specified service names are typically not going to be the
		/// same across shipping carriers
		/// </summary>
		public string UniversalServiceName
		{
			// Both parts are upper-cased so that a comparison ignores case. For example, "ups" and
			// "Ground" become "UPS:GROUND". A null carrier or serviceName throws
			// NullReferenceException here. ToUpper uses the current culture.
			get { return carrier.ToUpper() + ":" + serviceName.ToUpper(); }
		}
	}
}
