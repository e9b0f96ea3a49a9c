/*
 * Result of a single-product lookup: a response code, detail and message text, and at most one
 * ChannelProduct.
 */
using System;

namespace Fenrotor.Channel
{
	[Serializable]
	public class GetProductResponse
	{
		/// <summary>
		/// Starts null and stays null until a result is assigned, so check Approved or null before
		/// using it.
		/// </summary>
		private ChannelProduct channelProduct;

		/// <summary>
		/// Only codes below Declined (100) count. The default GatewayError (200) reads false, and
		/// NetworkError (300) also reads false.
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
		public ChannelProduct ChannelProduct {
			get { return this.channelProduct; }
			set { this.channelProduct = value; }
		}
	}
}
