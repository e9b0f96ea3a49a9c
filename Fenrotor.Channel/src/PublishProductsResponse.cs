/*
 * Result of a publish call, with only a response code and detail and message text, and no
 * per-product results.
 */
using System;


namespace Fenrotor.Channel
{
	[Serializable]
	public class PublishProductsResponse
	{
		/// <summary>
		/// True only for codes below Declined (100); the default GatewayError (200) reads false.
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
	}
	
}
