/*
 * Result of a delete call: a response code, plus detail and message text that both start as empty
 * strings.
 */
using System;

namespace Fenrotor.Channel
{
	[Serializable]
	public class DeleteProductResponse
	{
		/// <summary>
		/// True only while ResponseCode is below Declined (100). The default GatewayError (200)
		/// reads false, and Approved (1) reads true.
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
