/*
 * Checks the provider classes that need no remote service, plus one path that captures an outgoing
 * HTTP post. The SiftScience payment tests build an order with one payment and pass the send to
 * Posted. Posted points the instance's private gatewayUrl field at a local HttpListener, runs the
 * send and returns the JSON body it received, so the assertions look for the payment-type field in
 * that body. The other tests check request validation, script output and score range checks
 * directly on the returned objects.
 */
using System;
using Fenrotor.Globalization.Validation;
using Fenrotor.Machine;
using Fenrotor.Machine.OpenAI;
using Fenrotor.Risk.Fraud;
using Fenrotor.Risk.Fraud.SiftScience;
using Fenrotor.Risk.Spam;
using Fenrotor.Risk.Spam.Google;
using Xunit;
using USPSValidator = Fenrotor.Globalization.Validation.USPS.USPSProcessor;

namespace Fenrotor.Providers.Tests
{
    public class OtherProviderTests
    {
        [Fact]
        public void UspsValidatesOnlyUnitedStatesAddresses()
        {
            var request = new ValidationRequest();
            request.Address.CountryCode = "CA";
            // A CountryCode of "CA" must come back unapproved with exactly this message; no
            // listener or proxy is set up for this call.
            var response = new USPSValidator("user", true).Validate(request);
            Assert.False(response.Approved);
            Assert.Equal("Only addresses in the United States can be validated.", response.Message);
        }

        [Fact]
        public void SiftScienceTracksThePageWithTheSnippetKeyOnly()
        {
            // The script block must carry the second constructor argument as the account and the
            // request's CustomerID as the user id.
            var withKey = new SiftScienceProvider("api", "js-key").TrackPage(new FraudPageRequest { CustomerID = "42" });
            Assert.True(withKey.Approved);
            Assert.Contains("_sift.push(['_setAccount', 'js-key']);", withKey.ClientScriptBlock);
            Assert.Contains("_sift.push(['_setUserId', '42']);", withKey.ClientScriptBlock);

            // With an empty second constructor argument, TrackPage must give no script at all,
            // whether null or empty.
            Assert.True(string.IsNullOrEmpty(new SiftScienceProvider("api", "").TrackPage(new FraudPageRequest()).ClientScriptBlock));
        }

        [Fact]
        public void SiftScienceProcessorSendsACardPaymentAsACreditCard()
        {
            var sift = new SiftScienceProcessor("key", "snippet");
            var order = new FraudOrderCompletedEventRequest { CustomerID = "7", OrderID = "1001", Amount = 25m, CurrencyCultureCode = "en-US", Payments = { new Payment { PaymentMethod = PaymentMethodType.CreditCard } } };
            // Payments holds a single credit card payment, and the posted JSON must name its type
            // as "Credit Card".
            Assert.Contains("\"$payment_type\":\"Credit Card\"", Posted(sift, "/v203/events", () => sift.RegisterOrderCompletedEvent(order)));
        }

        [Fact]
        public void SiftScienceProviderSendsABitcoinPaymentAsBitcoin()
        {
            var sift = new SiftScienceProvider("key", "snippet");
            var order = new FraudOrderCompletedEventRequest { CustomerID = "7", OrderID = "1001", Amount = 25m, CurrencyCultureCode = "en-US", Payments = { new Payment { PaymentMethod = PaymentMethodType.BitCoin } } };
            // The provider class gets the same order with a bitcoin payment, and its posted type
            // must read "BITCOIN".
            Assert.Contains("\"$payment_type\":\"BITCOIN\"", Posted(sift, "/v203", () => sift.RegisterOrderCompletedEvent(order)));
        }

        /// <summary>Points the Sift Science class at a local listener, runs send and returns the body it posted.</summary>
        private static string Posted(object sift, string path, Action send)
        {
            // Binding to port 0 lets the system pick a free port. The port is read back and the
            // socket released so HttpListener can claim the same port on the loopback address.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var listener = new System.Net.HttpListener())
            {
                // HttpListener accepts only prefixes that end with a slash.
                listener.Prefixes.Add(url + "/");
                listener.Start();
                // Reflection overwrites the private instance field gatewayUrl, so the object's
                // next send goes to this listener at the given path. If the type has no such
                // field, GetField returns null and SetValue throws a NullReferenceException.
                sift.GetType().GetField("gatewayUrl", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(sift, url + path);
                // On a worker thread, the listener accepts one request and reads its whole body.
                // It replies with a small JSON status object so the sender gets a well-formed
                // answer, then hands back the body.
                var posted = System.Threading.Tasks.Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] reply = System.Text.Encoding.UTF8.GetBytes("{\"status\":0,\"error_message\":\"OK\"}");
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                    return body;
                });
                // send runs on the test thread while the task above waits for the request it
                // makes.
                send();
                // Waits at most 10000 ms; if no request arrives, the assertion fails instead of
                // leaving the test hanging.
                Assert.True(posted.Wait(10000));
                return posted.Result;
            }
        }

        [Fact]
        public void FraudScoreKeepsTheNormalizedScoreWithinRange()
        {
            // 100 is the upper edge and is kept, while 101 must throw from the setter.
            var response = new FraudScoreResponse { NormalizedScore = 100 };
            Assert.Equal(100, response.NormalizedScore);
            Assert.Throws<ArgumentOutOfRangeException>(() => response.NormalizedScore = 101);
            // A provider subclass that overrides nothing must throw NotImplementedException from
            // GetFraudScore.
            Assert.Throws<NotImplementedException>(() => new TrackingOnlyProvider().GetFraudScore(new FraudScoreRequest()));
        }

        /// <summary>
        /// Empty subclass of the fraud base provider, used only to reach its default GetFraudScore.
        /// </summary>
        private class TrackingOnlyProvider : Fenrotor.Risk.Fraud.Provider { }

        [Fact]
        public void GoogleProviderIsTheSpamScoreProvider()
        {
            Fenrotor.Risk.Spam.Provider provider = new GoogleProvider("secret");
            // SupportedMethods is a flag set, and HasFlag checks that the spam-score bit is on.
            Assert.True(provider.SupportedMethods.HasFlag(Fenrotor.Risk.Spam.SupportedMethodFlag.GetSpamScore));
            // -1 is below the range and must throw inside the object initializer itself.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SpamScoreResponse { NormalizedScore = -1 });
        }

        [Fact]
        public void OpenAIRefusesAnUnknownModelBeforeSending()
        {
            var learner = new OpenAILearner("key");
            // An unknown model name must end as LocalError with no approval; the test supplies no
            // endpoint for it.
            var response = learner.Query(new QueryRequest { Model = "no-such-model", Query = "Hello" });
            Assert.Equal(Fenrotor.Machine.ResponseCodeType.LocalError, response.ResponseCode);
            Assert.False(response.Approved);
            // CountTokens works locally, and "Hello, world" is expected to count as 3 tokens.
            Assert.Equal(3, learner.CountTokens("Hello, world"));
        }
    }
}
