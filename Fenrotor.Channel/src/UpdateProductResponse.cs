/*
 * Result of an update call: the response code and texts, plus the external ID and XML data the
 * channel holds after the update.
 */
using System;
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	[Serializable]
	public class UpdateProductResponse
	{
		/// <summary>
		/// Starts as an empty string, not null, so a failed update gives "" here.
		/// </summary>
		private String externalID = "";
		public String ExternalID {
			get { return this.externalID; }
			set { this.externalID = value; }
		}

		/// <summary>
		/// Stays null unless the channel returns data.
		/// </summary>
		private XElement externalData;
		public XElement ExternalData {
			get { return this.externalData; }
			set { this.externalData = value; }
		}

		/// <summary>
		/// True only when ResponseCode is below Declined (100); the default GatewayError (200)
		/// reads false, Approved (1) reads true.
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
