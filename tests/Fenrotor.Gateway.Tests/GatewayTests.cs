/*
 * Unit tests for the gateway processors. They check the static card-type, Luhn and routing-number
 * helpers. They rebuild the signatures that Cardlink and NMI return pages carry, to show that a
 * correct one approves and an altered one does not. They reach private mappings through
 * reflection. For TotalApps and Klarna, the processor is pointed at a one-shot local HttpListener
 * so the test can read the body it posts. Those tests start the listener before the processor
 * call, stop it afterwards, and only then read the task's result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Fenrotor.Gateway;
using Fenrotor.Gateway.Cardlink;
using Fenrotor.Gateway.Elavon;
using Fenrotor.Gateway.Klarna;
using Fenrotor.Gateway.Moneris;
using Fenrotor.Gateway.NMI;
using Fenrotor.Gateway.PayPal;
using Fenrotor.Gateway.Paystation;
using Fenrotor.Gateway.PSiGate;
using Fenrotor.Gateway.TotalApps;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fenrotor.Gateway.Tests
{
    public class ProcessorTests
    {
        /// <summary>
        /// The expected types depend on the order in which the prefix rules are tried, so a number
        /// that fits more than one rule shows which rule wins.
        /// </summary>
        [Fact]
        public void CardTypeFollowsPrefixRulesInOrder()
        {
            Assert.Equal(CreditCardType.AmericanExpress, Processor.GetCreditCardTypeByCardNumber("378282246310005"));
            Assert.Equal(CreditCardType.Discover, Processor.GetCreditCardTypeByCardNumber("6011111111111117"));
            Assert.Equal(CreditCardType.MasterCard, Processor.GetCreditCardTypeByCardNumber("5555555555554444"));
            Assert.Equal(CreditCardType.VisaDebit, Processor.GetCreditCardTypeByCardNumber("4013000000000000"));
            Assert.Equal(CreditCardType.Visa, Processor.GetCreditCardTypeByCardNumber("4111111111111111"));
            Assert.Equal(CreditCardType.Unknown, Processor.GetCreditCardTypeByCardNumber("9999"));
        }

        [Fact]
        public void LuhnCheckAcceptsValidAndRejectsAlteredOrNonNumeric()
        {
            // A valid Luhn number passes; changing only its last digit to 0 makes it fail, and a
            // letter or null is rejected rather than throwing.
            Assert.True(Processor.ValidateCreditCardNumber("79927398713"));
            Assert.False(Processor.ValidateCreditCardNumber("79927398710"));
            Assert.False(Processor.ValidateCreditCardNumber("4111a11111111111"));
            Assert.False(Processor.ValidateCreditCardNumber(null));
        }

        [Fact]
        public void RoutingNumberChecksumAndRange()
        {
            // Under the routing checksum with weights 3,7,1 repeated, 111000025 gives
            // 3+7+1+0+0+0+0+14+5 = 30, a multiple of 10, so it passes. Ending in 6 instead gives
            // 31, which fails.
            Assert.True(Processor.ValidateRoutingNumber("111000025"));
            Assert.False(Processor.ValidateRoutingNumber("111000026"));
            Assert.True(Processor.ValidateRoutingNumber("021000021"));
            // Eight digits are refused even though the checksum holds, and non-digits throw
            // FormatException instead of returning false.
            Assert.False(Processor.ValidateRoutingNumber("21000021"));
            Assert.Throws<FormatException>(() => Processor.ValidateRoutingNumber("abc"));
        }

        [Fact]
        public void ElavonInvoiceApprovesWithoutCall()
        {
            // No endpoint is set up, so approval here can only come from the invoice path itself,
            // without any remote call.
            var response = new ElavonVirtualMerchantProcessor(true, "a", "u", "p").Invoice(new InvoiceRequest());
            Assert.True(response.Approved);
        }

        [Fact]
        public void CardlinkInvoiceBuildsSignedForm()
        {
            var processor = new CardlinkRedirectProcessor("mid1", "secret", "https://127.0.0.1/pay", "");
            // The amount 12.346 is expected to post as 12.35, and the currency comes from the
            // en-GB culture as GBP.
            var response = processor.Invoice(new InvoiceRequest { UICultureCode = "en-GB", CurrencyCultureCode = "en-GB", Amount = 12.346m, Description = "d" });

            Assert.True(response.Approved);
            Assert.Contains("action=\"https://127.0.0.1/pay\"", response.PaymentFormPost);
            Assert.Contains("name=\"orderAmount\" value=\"12.35\"", response.PaymentFormPost);
            Assert.Contains("name=\"currency\" value=\"GBP\"", response.PaymentFormPost);
            Assert.Contains("name=\"digest\"", response.PaymentFormPost);
        }

        [Fact]
        public void CardlinkPostPurchaseChecksDigestAndStatus()
        {
            var processor = new CardlinkRedirectProcessor("mid1", "secret", "https://127.0.0.1/pay", "");
            Func<string, string, PurchaseResponse> post = (status, digest) =>
            {
                string query = "version=2&mid=mid1&orderid=o1&status=" + status + "&orderAmount=10&currency=EUR&txId=t1&digest=" + HttpUtility.UrlEncode(digest);
                var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/return", query), new HttpResponse(TextWriter.Null));
                return processor.PostPurchase(new PurchaseRequest { SourceHttpContext = context });
            };
            // The digest is Base64 of SHA-256 over version, mid, orderid, status, amount, currency
            // and txId, followed by the secret, matching the query built above.
            Func<string, string> sign = status => Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("2mid1o1" + status + "10EURt1secret")));

            Assert.True(post("CAPTURED", sign("CAPTURED")).Approved);
            Assert.False(post("REFUSED", sign("REFUSED")).Approved);
            // Here the status says CAPTURED but the digest was made for REFUSED, so the check must
            // fail. The TransactionID is still expected to be read back from the query.
            var forged = post("CAPTURED", sign("REFUSED"));
            Assert.False(forged.Approved);
            Assert.Equal("t1", forged.TransactionID);
        }

        [Fact]
        public void NMIRedirectReturnNeedsGatewayHash()
        {
            var processor = new NMIProcessor("1", "key", "user", "pass", null);
            Func<string, AuthorizationRequest> back = hash =>
            {
                string query = "response=1&responsetext=SUCCESS&authcode=123456&transactionid=t1&avsresponse=Y&cvvresponse=M&orderid=1001&time=1700000000&hash=" + hash;
                var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/return", query), new HttpResponse(TextWriter.Null));
                return new AuthorizationRequest { OrderID = "1001", Amount = 25m, SourceHttpContext = context };
            };
            // The hash is lowercase hex MD5 over the pipe-joined return fields, ending with the
            // key. Amount 25m must appear as 25.00 to match.
            string signed = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("1001|25.00|1|t1|Y|M||1700000000|key"))).Replace("-", "").ToLower();

            Assert.True(processor.PostAuthorize(back(signed)).Approved);
            Assert.True(processor.PostPurchase(back(signed)).Approved);
            // Both an empty hash and a well-formed but wrong one must be refused.
            Assert.False(processor.PostAuthorize(back("")).Approved);
            Assert.False(processor.PostPurchase(back("0123456789abcdef0123456789abcdef")).Approved);
        }

        [Fact]
        public void ProcessorsLeaveSsl3Off()
        {
            // Setting TLS 1.2 alone first means any Ssl3 flag seen afterwards was added by one of
            // the constructors.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            new Paystation3PartyProcessor(true, "id", "gateway");
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
            new NMIProcessor("1", "key", "user", "pass", null);
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
            new Fenrotor.Gateway.PayPal.PayPalCheckoutProcessor(true, "client", "secret");
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
        }

        [Fact]
        public void PSiGateCvvCodesKeepTheirMeaning()
        {
            // The mapping is private, so it is found by name; renaming it breaks this test at the
            // Invoke.
            MethodInfo map = typeof(PSiGateProcessor).GetMethod("ConvertPsiGateCvvResultToCvvResponseCodeType", BindingFlags.NonPublic | BindingFlags.Instance);
            var processor = new PSiGateProcessor(true, "store", "pass");
            Assert.Equal(CvvResponseCodeType.Match, map.Invoke(processor, new object[] { "M" }));
            Assert.Equal(CvvResponseCodeType.NoMatch, map.Invoke(processor, new object[] { "N" }));
            Assert.Equal(CvvResponseCodeType.NotAvailable, map.Invoke(processor, new object[] { "U" }));
        }

        [Fact]
        public void PayflowProCvvResultComesFromCvv2Match()
        {
            MethodInfo map = typeof(PayflowProPaymentProcessor).GetMethod("ProcessPurchaseResult", BindingFlags.NonPublic | BindingFlags.Instance);
            // AVS fields say Y while CVV2MATCH says N, so a NoMatch result can only come from
            // CVV2MATCH.
            var reply = new NameValueCollection { { "RESULT", "0" }, { "AVSADDR", "Y" }, { "AVSZIP", "Y" }, { "CVV2MATCH", "N" } };
            var response = (PurchaseResponse)map.Invoke(new PayflowProPaymentProcessor(true, "user", "vendor", "PayPal", "pass"), new object[] { reply });
            Assert.Equal(CvvResponseCodeType.NoMatch, response.CvvResponseCode);
        }

        [Fact]
        public void TotalAppsCvvMismatchIsNoMatch()
        {
            Assert.Equal(CvvResponseCodeType.NoMatch, new TotalAppsDirectPostProcessor("user", "pass").MapCvvResponse("N"));
        }

        /// <summary>Starts a listener at a free local address (url ends with "/"); the task gives the body of the one request it answers.</summary>
        static Task<string> ListenOnce(out string url, out HttpListener listener)
        {
            // Binding port 0 lets the OS pick a free port. The probe is stopped so the
            // HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener started = listener = new HttpListener();
            started.Prefixes.Add(url);
            started.Start();
            // GetContext blocks until the one request arrives. Closing the response lets the
            // processor's call finish, and the task's result is the raw request body.
            return Task.Run(() =>
            {
                HttpListenerContext context = started.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                return body;
            });
        }

        /// <summary>Points TotalApps at a listener here and returns the form the authorization posts.</summary>
        static NameValueCollection TotalAppsAuthorizationForm()
        {
            Task<string> posted = ListenOnce(out string url, out HttpListener listener);
            var processor = new TotalAppsDirectPostProcessor("user", "pass");
            // gatewayUrl is a private instance field, so this redirects the processor to the local
            // listener without any other setup.
            typeof(TotalAppsDirectPostProcessor).GetField("gatewayUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(processor, url);
            processor.Authorize(new AuthorizationRequest { Amount = 10.5m, Description = "Order 1001", CurrencyCultureCode = "en-GB", PaymentNumber = "r1" });
            listener.Stop();
            // The body is form-encoded, so ParseQueryString turns it into named fields.
            return HttpUtility.ParseQueryString(posted.Result);
        }

        [Fact]
        public void TotalAppsSendsTheIsoCurrency()
        {
            Assert.Equal("GBP", TotalAppsAuthorizationForm()["currency"]);
        }

        [Fact]
        public void TotalAppsAmountKeepsItsDecimalPointInACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // In de-DE, 10.5 would normally format as 10,50, so this shows the processor formats
            // amounts without the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("10.50", TotalAppsAuthorizationForm()["amount"]);
            }
            finally
            {
                // The thread's culture is restored even when the assert fails, so later tests are
                // not run under de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void KlarnaSendsAWholeUnitPrice()
        {
            Task<string> posted = ListenOnce(out string url, out HttpListener listener);
            // One order line at 10.00 matches the order total, so only the unit price's format is
            // under test.
            var request = new InitializeRequest { CurrencyCultureCode = "en-GB", Amount = 10.00m, OrderDetails = new List<OrderDetail> { new OrderDetail(3, "s", "p", 10.00m, false, false) } };
            new KlarnaPaymentsProcessor(url.TrimEnd('/'), "user", "pass").Initialize(request);
            listener.Stop();
            decimal unitPrice = (decimal)JObject.Parse(posted.Result)["order_lines"][0]["unit_price"];
            // The unit price is expected to have no fractional part, which Truncate leaving it
            // unchanged shows.
            Assert.Equal(decimal.Truncate(unitPrice), unitPrice);
        }

        [Fact]
        public void MonerisMissingResponseCodeIsNotApproved()
        {
            MethodInfo map = typeof(MonerisProcessor).GetMethod("interpretResponse", BindingFlags.NonPublic | BindingFlags.Instance);
            // Passing null as the response code must map to Error rather than to an approved code.
            Assert.Equal(ResponseCodeType.Error, map.Invoke(new MonerisProcessor(true, "store", "token"), new object[] { null }));
        }

        [Fact]
        public void MonerisRefusesChannelItCannotMap()
        {
            // The Recurring channel has no mapping in this processor, so the purchase is expected
            // to throw before anything is sent.
            var request = new PurchaseRequest { OrderID = "1", Amount = 1m, CreditCardNumber = "4242424242424242", ExpiryMonth = 1, ExpiryYear = 2030, PaymentChannel = PaymentChannelType.Recurring };
            Assert.Throws<ArgumentOutOfRangeException>(() => new MonerisProcessor(true, "store", "token").Purchase(request));
        }

        [Fact]
        public void PayPalDirectPaymentRefusesUnmappedCardType()
        {
            // This card number's type is not one the direct payment processor maps, so Purchase is
            // expected to throw ArgumentOutOfRangeException.
            var request = new PurchaseRequest { CurrencyCultureCode = "en-US", CreditCardNumber = "3530111333300000", ExpiryMonth = 1, ExpiryYear = 2030, Amount = 1m };
            Assert.Throws<ArgumentOutOfRangeException>(() => new DirectPaymentProcessor(true, "u", "p", "s").Purchase(request));
        }
    }
}
