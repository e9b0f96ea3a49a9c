/*
 * Result of a product list call: a response code, detail and message text, and the channel
 * products returned.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Channel
{
	[Serializable]
	public class GetProductsResponse
	{
		/// <summary>
		/// Compares the code with Declined (100), so the default GatewayError (200) reads false,
		/// while Approved (1) reads true.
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
		/// Begins empty rather than null, so callers can add to it or loop over it at once, unless
		/// the setter assigns null.
		/// </summary>
		private List<ChannelProduct> channelProducts = new List<ChannelProduct>();
		public List<ChannelProduct> ChannelProducts {
			get { return this.channelProducts; }
			set { this.channelProducts = value; }
		}
	}
	
}
