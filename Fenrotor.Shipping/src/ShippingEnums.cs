using System;
using System.Linq;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// Codes used to determine if the action was successful at the gateway.
	/// </summary>
	public enum ResponseCodeType
	{
		/// <summary>
		/// The attempt was successful.
		/// </summary>
		Approved = 1,
		/// <summary>
		/// The gateway has declined the attempt.
		/// </summary>
		Declined = 100,
		/// <summary>
		/// The gateway is unavailable, does not exist or has communicated in a way which cannot be completed. The gateway may contain additional details on inner errors.
		/// </summary>
		GatewayError = 200,
		/// <summary>
		///  This application was unable to connect to the gateway. Connectivity problems or service outages are often the cause.
		/// </summary>
		NetworkError = 300,
		/// <summary>
		/// The outcome of the request is not yet known.
		/// </summary>
		Pending = 400,

		// Names used by processors written against other versions of this enumeration.
		Success = Approved,
		Ok = Approved,
		RequestOk = Approved,
		Fail = Declined,
		InvalidRequest = Declined,
		InvalidCountry = Declined,
		ValidateError = Declined,
		Error = GatewayError,
		ErrorFromProcessor = GatewayError,
		ProcessorError = GatewayError,
		ProcessException = GatewayError,
		GeneralError = GatewayError,
		GeneralApplicationError = GatewayError,
		GeneralWebServiceError = GatewayError,
		UnknownError = GatewayError,
		ConnectionError = NetworkError,
	}

	/// <summary>
	/// ServiceType is a Flags enum with power-of-two values, so combinations are valid. For
	/// example, International | Freight is 6.
	/// </summary>
	[Flags]
	public enum ServiceType
	{
		Domestic = 1,	// Intra-country, not an international bundle
		International = 2, // Cross-border delivery  (may include freight if it's from an international origin, but not if they are domestic in the origin country but international to our account-home country)
		Freight = 4 // Intracountry LTL (Less than Truckload) delivery or crossborder for bundles/containers (sea-routed international, don't handle shipping costs on pallet ourselves)
	}

	/// <summary>
	/// Each value is a distinct power of two, so HasFlag tests each capability separately and a
	/// value of 0 means that no capability is supported.
	/// </summary>
	[Flags]
	public enum SupportedMethodFlag
	{
		/// <summary>
		/// The processor can create shipments
		/// </summary>
		CreateShipment = 4,
		/// <summary>
		/// The processor can provide a list of available shipping methods
		/// </summary>
		AvailableShippingMethods = 1,
		/// <summary>
		/// The processor can print the waybill (shipping label) of a shipment
		/// </summary>
		PrintWaybill = 2,

		// Names used by processors written against other versions of this enumeration.
		GetShippingOptions = AvailableShippingMethods,
		ShippingRates = AvailableShippingMethods,
		Rate = AvailableShippingMethods,
		Shipping = AvailableShippingMethods,
		Prioritized = AvailableShippingMethods
	}

	/// <summary>
	/// The values are spaced by 1000, and Unspecified is 1 rather than 0. A default(PackageType) of
	/// 0 therefore matches no named member.
	/// </summary>
	[Serializable]
	public enum PackageType
	{
		/// <summary>
		/// Used when weight or quantity-based capacity of the package specified is not recognized or supported by a carrier, or if unknown
		/// </summary>
		Unspecified = 1,
		/// <summary>
		/// i.e. Usually have maximum weight capacity and no max quantity of items. Homogenous item types (or a mix of packaging size and type and items) supported
		/// </summary>
		Envelope = 1000,
		/// <summary>
		/// i.e. Usually have maximum weight and Max Quantity of items. i.e. To be homogenous item types (or a mix of packaging size and type and items) supported
		/// </summary>
		Box = 2000,
		/// <summary>
		/// i.e. Usually have maximum weight capacity and no max quantity of items. Homogenous item types (or a mix of packaging size and type and items) supported
		/// </summary>
		Bag = 3000,
		/// <summary>
		/// i.e. Usually have maximum weight and Max Quantity of items. i.e. To be homogenous item types (or a mix of packaging size and type and items) supported
		/// </summary>
		Tube = 4000,				// i.e. For shipping rugs, posters, etc
		/// <summary>
		/// i.e. Usually have maximum weight and Max Quantity of items. i.e. To be homogenous item types (or a mix of packaging size and type and items) supported
		/// </summary>
		Pallet = 5000,			// Usually have maximum weight and Max Quantity of items.
		/// <summary>
		/// A carrier's flat rate envelope (one price regardless of weight, within the envelope's limits)
		/// </summary>
		FlatRateEnvelope = 6000,
		/// <summary>
		/// i.e. Usually have maximum weight capacity. For liquids or bulk goods
		/// </summary>
		Barrel = 7000,
		/// <summary>
		/// i.e. Usually have maximum weight and Max Quantity of items. A wooden or rigid freight container
		/// </summary>
		Crate = 8000,

		// Names used by processors written against other versions of this enumeration.
		Flat = Envelope,		// A large envelope (USPS "flat")
		Pall = Pallet,
	}
}
