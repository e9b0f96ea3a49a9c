/*
 * Defines result codes and a serializable response record whose Approved flag is derived from the
 * stored code rather than set directly. A new response starts as GatewayError with empty strings,
 * so it reports not approved until ResponseCode is assigned.
 */
using System;

namespace Fenrotor.Fulfillment
{
	/// <summary>
	/// Response code types.
    /// </summary>
    /// <remarks><c>Approved</c> response code must be less than <c>100</c>.</remarks>
	public enum ResponseCodeType
	{
		Approved = 1,
		Declined = 100,
		GatewayError = 200,
		NetworkError = 300,
	}

	/// <summary>
	/// Defines a fulfillment response.
	/// </summary>
	[Serializable]
	public class FulfillmentResponse
	{
		public bool Approved
		{
			get
			{
				// Any code below 100 counts as approved: Approved (1) gives true, Declined (100)
				// gives false.
				return (int)responseCode < 100;
			}
		}

		private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
		public ResponseCodeType ResponseCode
		{
			get
			{
				return responseCode;
			}
			set
			{
				responseCode = value;
			}
		}

		private string detailedResponse = "";
		public string DetailedResponse
		{
			get
			{
				return detailedResponse;
			}
			set
			{
				detailedResponse = value;
			}
		}

		private string message = "";
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		private string echoResponse = "";
		public string EchoResponse
		{
			get
			{
				return echoResponse;
			}
			set
			{
				echoResponse = value;
			}
		}
	}
}
