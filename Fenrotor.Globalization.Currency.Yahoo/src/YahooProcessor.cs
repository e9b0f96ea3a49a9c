/*
 * Fetches one currency exchange rate by sending a single HTTP GET for a quote CSV and parsing the
 * one number it returns. Failures are reported through the response code and message rather than
 * thrown.
 */
using System;
using System.Threading;
using System.Net;
using System.Globalization;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

using Fenrotor.Net;


namespace Fenrotor.Globalization.Currency.Yahoo
{
    public class YahooProcessor : Processor{

        
        public YahooProcessor()
        {
        }
        public override CurrencyResponse GetExchangeRate(CurrencyRequest request)
        {
            CurrencyResponse responce = new CurrencyResponse();
            try
            {

                // The two symbols are joined into one pair code, so source USD and target EUR give
                // s=USDEUR=X.
                string requestString = "http://download.finance.yahoo.com/d/quotes.csv?e=.csv&s=" + request.SourceISOCurrencySymbol + request.TargetISOCurrencySymbol + "=X&f=l1&e=.csv"; 
 
                string val = NetUtil.HttpWebGet(requestString, base.Timeout)  ;

                
                val = val.Trim().TrimEnd("\r\n".ToCharArray());

                // Invariant culture keeps a dot decimal separator parsing the same under any
                // machine locale; a non-numeric body throws and ends up as Failure below.
                decimal rate = decimal.Parse(val, System.Globalization.CultureInfo.InvariantCulture);

                // Zero or a negative value counts as no usable rate.
                if (rate > 0)
                {
                    responce.ResponseCode = ResponseCodeType.Success;
                    responce.ExchangeRate = rate;
                }
                else
                {
                    responce.ResponseCode = ResponseCodeType.Failure;
                    responce.Message = "Unable to Retrieve Exchange Rate";
                }
            }
            catch (WebException ex)
            {
                // Web errors get ServiceNotAvailable, so callers can tell them apart from a bad or
                // unparseable reply.
                responce.ResponseCode = ResponseCodeType.ServiceNotAvailable;
                responce.Message = ex.Message;
            }
            catch (Exception ex)
            {
                responce.ResponseCode = ResponseCodeType.Failure;
                responce.Message = ex.Message;
            }
            return responce;
        }
    }

}
