using System;

namespace Fenrotor.Fulfillment
{
	/// <summary>
	/// Flag enumerator to define supported functions within the gateway.
	/// </summary>
    [Flags]
    public enum SupportedMethodFlag
    {
		/// <summary>
		/// A flags value; any new member needs its own power of two, such as 2 or 4, so combined
		/// values stay distinct.
		/// </summary>
		AvailableShippingMethods = 1
	}
}
