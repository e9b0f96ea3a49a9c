using System;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// Contains response values regarding the creation of a shipment.
	/// </summary>
	[Serializable]
	public class CreateShipmentResponse
	{
		/// <summary>
		/// A new response reads as GatewayError until the processor sets a code, so it is never
		/// Approved by default.
		/// </summary>
		private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
		/// <summary>
		/// Contains the response code of the shipment request. This flag represents an overall success/failed indicator for the transaction.
		/// </summary>
		public ResponseCodeType ResponseCode
		{
			get { return this.responseCode; }
			set { this.responseCode = value; }
		}

		/// <summary>
		/// True if the shipment was created successfully, false if not (typically matches the ResponseCode).
		/// </summary>
		public bool Approved
		{
			// Success is any code below 100, so among the defined codes only Approved (1) passes.
			// Any added code below 100 would also count as success.
			get { return ((int)ResponseCode) < 100; }
		}

		/// <summary>
		/// The identifier denoting the end-to-end tracking number.
		/// </summary>
		public string WaybillNumber { get; set; }

		/// <summary>
		/// The count number identifier for the package or box within the shipment
		/// </summary>
		public string TrackingCode { get; set; }

		/// <summary>
		/// The raw data of the shipping label that was created.
		/// </summary>
		public byte[] ShippingLabelData { get; set; }

		/// <summary>
		/// The absolute file path containing the shipping label for a packbage
		/// </summary>
		public string ShippingLabelFile { get; set; }

		/// <summary>
		/// A string identifying the type of shippng label that has been created.
		/// </summary>
		public string ShippingLabelType { get; set; }
		
		/// <summary>
		/// Message and DetailedResponse start empty rather than null.
		/// </summary>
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
		/// A gateway response containing additional information about the shipment request. This can be for debugging purposes, or information the end-user may need to know.
		/// </summary>
		public string DetailedResponse
		{
			get { return this.detailedResponse; }
			set { this.detailedResponse = value; }
		}
	}
}
