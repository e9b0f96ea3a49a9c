/*
 * Result of a shipping-method lookup: a response code, detail and message text, and the methods
 * found.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Channel
{
	[Serializable]
	public class GetShippingMethodsResponse
	{
		/// <summary>
		/// True only for codes below Declined (100). A response left at its default GatewayError
		/// (200) reports false.
		/// </summary>
		public bool Approved { get { return this.ResponseCode < ResponseCodeType.Declined; } }
		
		private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
		public ResponseCodeType ResponseCode {
			get { return this.responseCode; }
			set { this.responseCode = value; }
		}
		
		private String detailedResponse = "";
		public String DetailedResponse {
			get { return this.detailedResponse; }
			set { this.detailedResponse = value; }
		}
		
		private String message = "";
		public String Message {
			get { return this.message; }
			set { this.message = value; }
		}
		
		/// <summary>
		/// Starts as an empty list, so a failed call yields zero methods rather than null, unless
		/// the setter assigns null.
		/// </summary>
		private List<ShippingMethod> shippingMethods = new List<ShippingMethod>();
		public List<ShippingMethod> ShippingMethods {
			get { return this.shippingMethods; }
			set { this.shippingMethods = value; }
		}
	}
	
}
