/*
 * Fetches one exchange rate by downloading an HTML page whose address joins stored strings with
 * the request's two currency symbols, then extracting the number from a result span with a regular
 * expression. Failures are reported through the response code and message instead of being thrown.
 */
#region Using Directives
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Fenrotor.Net;
#endregion
namespace Fenrotor.Globalization.Currency.FareBookings {
	public class FareBookingsProcessor : Processor {
		#region Constructors
		public FareBookingsProcessor() {
		}
		#endregion
		#region Methods
		#region GetExchangeRate
		public override CurrencyResponse GetExchangeRate(CurrencyRequest request) {
			var response = new CurrencyResponse();
			try {
				var lookupUrl = StringLookup.GetString(0) + request.SourceISOCurrencySymbol + 
				                StringLookup.GetString(98) + request.TargetISOCurrencySymbol +
				                StringLookup.GetString(104);
				var html = NetUtil.HttpWebGet(lookupUrl, Timeout);
				// Matches only a span named after the target symbol whose FBCurrency attribute is
				// GBP. Group 1 takes digits and dots only, so "1.2345" matches but a signed or
				// comma-grouped value does not.
				var match = Regex.Match(html, "<span id=\"result\" name=" +
				                              request.TargetISOCurrencySymbol + " FBCurrency=GBP >([0-9.]+)</span>");
				if (match.Success) {
					response.ResponseCode = ResponseCodeType.Success;
					// Invariant culture keeps the dot as the decimal separator whatever the local
					// culture. A capture such as "1.2.3" passes the pattern but throws here,
					// ending in the general catch.
					response.ExchangeRate = decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
				} else {
					response.ResponseCode = ResponseCodeType.ResponseMessageError;
					response.Message = "Unable to locate exchange rate in source HTML.";
				}
			} catch (WebException wex) {
				response.ResponseCode = ResponseCodeType.TransportError;
				response.Message = wex.Message;
			} catch (Exception ex) {
				response.ResponseCode = ResponseCodeType.ResponseMessageError;
				response.Message = ex.Message;
			}
			return response;
		}
		#endregion
		#endregion
	}
}
