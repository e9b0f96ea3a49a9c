/*
 * Holds the outcome of one exchange-rate lookup: a response code, detail and message text, and the
 * rate. Approved is derived from ResponseCode, not stored, and a new response starts as
 * GatewayError, so it reads as not approved until a code below 100 is set.
 */
#region using Directives
#endregion

namespace Fenrotor.Globalization.Currency {
	public class CurrencyResponse {
		#region Attributes and Properties
		// Response codes
		ResponseCodeType responseCode = ResponseCodeType.GatewayError;
		public bool Approved {
			get {
				// Only Approved (1), also named Success, is below 100. Declined (100) and every
				// higher code give false.
				return ((int)this.ResponseCode) < 100;
			}
		}
		public ResponseCodeType ResponseCode {
			get {
				return this.responseCode;
			}
			set {
				this.responseCode = value;
			}
		}

		// Detailed response code
		string detailedResponse = "";
		public string DetailedResponse {
			get {
				return this.detailedResponse;
			}
			set {
				this.detailedResponse = value;
			}
		}

		// Response message
		string message = "";
		public string Message {
			get {
				return this.message;
			}
			set {
				this.message = value;
			}
		}

		// Currency response
		decimal exchangeRate;
		public decimal ExchangeRate {
			get {
				return this.exchangeRate;
			}
			set {
				this.exchangeRate = value;
			}
		}
		#endregion

	} // CurrencyResponse

	#region Enumeration: ResponseCodeType
	public enum ResponseCodeType {
		Approved = 1,
		Declined = 100,
		GatewayError = 200,
		NetworkError = 300,

		// Names used by processors written against another version of this enumeration.
		Success = Approved,
		/// <summary>
		/// Aliases share their target's number, so they compare equal to it.
		/// </summary>
		Failure = GatewayError,
		ResponseMessageError = GatewayError,
		TransportError = NetworkError,
		ServiceNotAvailable = NetworkError
	} // ResponseCodeType
	#endregion
}
