using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrotor.Shipping
{
	[Serializable]
	public class ShippingResponse
	{
		/// <summary>
		/// ShippingResponse starts as GatewayError, so a response that is never filled in reports
		/// failure.
		/// </summary>
		ResponseCodeType responseCode = ResponseCodeType.GatewayError;
		/// <summary>
		/// Contains the response code of the rate request. This flag represents an overall success/failed indicator for the transaction.
		/// </summary>
		public ResponseCodeType ResponseCode
		{
			get { return this.responseCode; }
			set { this.responseCode = value; }
		}

		/// <summary>
		/// Contains a boolean value derived from the ResponseCode. This flag represents an overall success/failed indicator for the transaction.
		/// </summary>
		public bool Approved
		{
			// This uses the same below-100 rule as CreateShipmentResponse.
			get { return ((int)ResponseCode) < 100; }
		}

		/// <summary>
		/// The list of options starts empty, so a declined response still returns an empty list
		/// rather than null.
		/// </summary>
		private List<ShippingOption> shippingOptions = new List<ShippingOption>();
		/// <summary>
		/// The list of all available shipping methods and pricing.
		/// </summary>
		public List<ShippingOption> ShippingOptions
		{
			get { return this.shippingOptions; }
			set { this.shippingOptions = value; }
		}

		private string message = "";
		/// <summary>
		/// Contains the description of the response code.
		/// </summary>
		public string Message
		{
			get { return this.message; }
			set { this.message = value; }
		}

		private string detailedResponse = "";
		/// <summary>
		/// A gateway response containing additional information about the rate request. This can be for debugging purposes, or information the end-user may need to know.
		/// </summary>
		public string DetailedResponse
		{
			get { return this.detailedResponse; }
			set { this.detailedResponse = value; }
		}
	}
}
