/*
 * Calls the tax, currency, address, fraud, spam and AI providers against remote endpoints and
 * checks fixed answers. These cover exact tax amounts, an exchange rate, a standardized street,
 * fraud and spam scores, and a chat answer. TaxRequest builds the shared request for both tax
 * providers, and Cosine compares embedding vectors so the OpenAI test can check which sentence a
 * question lies nearest. Several tests make calls in order where the later one depends on the
 * first, such as labelling after registering, verifying a token twice, or validating again after
 * changing the postal code. Sharing the "remote" collection with GatewayTests makes xUnit run
 * these tests one at a time.
 */
namespace Fenrotor.Remote.Tests
{
    using System.Collections.Specialized;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Fenrotor.Machine;
    using Fenrotor.Tax;
    using Newtonsoft.Json.Linq;
    using Xunit;

    /// <summary>Tax, currency, address validation, fraud, spam and AI providers through the remote services stand-in.</summary>
    [Collection("remote")]
    public class ServiceTests
    {
        /// <summary>
        /// Builds a new request on each call, so a test can alter its copy without touching
        /// another's. The request has one sales-tax line of quantity 2 and amount 100, from a
        /// California origin to a Virginia destination.
        /// </summary>
        static TaxRateRequest TaxRequest()
        {
            TaxRateRequest request = new TaxRateRequest
            {
                OriginStreet = "1 Main St", OriginCity = "San Jose", OriginSubdivisionCode = "US-CA", OriginPostalCode = "95113", OriginCountryCode = "US",
                DestinationStreet = "10638 Patterson Ave", DestinationCity = "Richmond", DestinationSubdivisionCode = "US-VA", DestinationPostalCode = "23233", DestinationCountryCode = "US",
                UserID = "7",
            };
            // The rates are later read by index 0, so this single detail is the only one the tests
            // look at.
            request.RequestDetails.Add(new TaxRateRequestDetail { UniqueKey = "A", SKU = "A", Description = "Hammer", Quantity = 2, Amount = 100m, TaxType = TaxType.Sales });
            return request;
        }

        /// <summary>Virginia: 4.3% state and 1% county on 100.00.</summary>
        [Fact]
        public void TaxJarRate()
        {
            var processor = new Fenrotor.Tax.TaxJar.TaxJarProcessor("token", true);
            TaxRateResponse response = processor.GetTaxRates(TaxRequest());
            Assert.True(response.Approved, response.Message);
            // Decimal equality ignores scale, so 4.30m matches a returned 4.3m.
            Assert.Equal(4.30m, response.ResponseDetails[0].TaxAmount2);
            Assert.Equal(1.00m, response.ResponseDetails[0].TaxAmount3);
            // TestConnection runs on the same processor after the rate lookup.
            Assert.True(processor.TestConnection());
        }

        [Fact]
        public void Zip2TaxRate()
        {
            var processor = new Fenrotor.Tax.Zip2Tax.Zip2TaxProcessor("user", "pass");
            TaxRateResponse response = processor.GetTaxRates(TaxRequest());
            Assert.True(response.Approved, response.Message);
            Assert.Equal(4.30m, response.ResponseDetails[0].TaxAmount2);
            Assert.Equal(1.00m, response.ResponseDetails[0].TaxAmount3);
            TaxRateRequest unknown = TaxRequest();
            // Changing only the destination postal code to one the service does not know must make
            // the same lookup unapproved.
            unknown.DestinationPostalCode = "23299";
            Assert.False(processor.GetTaxRates(unknown).Approved);
        }

        [Fact]
        public void YahooExchangeRate()
        {
            var response = new Fenrotor.Globalization.Currency.Yahoo.YahooProcessor().GetExchangeRate(new Fenrotor.Globalization.Currency.CurrencyRequest { SourceISOCurrencySymbol = "USD", TargetISOCurrencySymbol = "EUR" });
            Assert.True(response.Approved, response.Message);
            Assert.Equal(0.92m, response.ExchangeRate);
        }

        [Fact]
        public void USPSAddressValidation()
        {
            var processor = new Fenrotor.Globalization.Validation.USPS.USPSProcessor("user", true);
            var address = new Fenrotor.Globalization.Validation.Address { Street = "1 main street", City = "san jose", SubdivisionCode = "US-CA", PostalCode = "95113", CountryCode = "US" };
            var valid = processor.Validate(new Fenrotor.Globalization.Validation.ValidationRequest { Address = address });
            Assert.True(valid.Approved, valid.Message);
            // The standardized address comes back inside Message, upper-cased and with "street"
            // shortened to "ST".
            Assert.Contains("1 MAIN ST", valid.Message);
            // The same address object is changed and sent again in a new request.
            address.PostalCode = "99999";
            Assert.False(processor.Validate(new Fenrotor.Globalization.Validation.ValidationRequest { Address = address }).Approved);
        }

        /// <summary>An order billed in the US and shipped to Canada scores 0.40; labelled fraud, 0.95.</summary>
        [Fact]
        public void SiftScienceScore()
        {
            var processor = new Fenrotor.Risk.Fraud.SiftScience.SiftScienceProcessor("key", "snippet");
            // A fresh customer id per run, so the score reflects only this run's order and label.
            string customer = "c" + System.Guid.NewGuid().ToString("N");
            var order = new Fenrotor.Risk.Fraud.FraudOrderCompletedEventRequest
            {
                CustomerID = customer, OrderID = "1001", Amount = 25m, CurrencyCultureCode = "en-US", CustomerIPAddress = "127.0.0.1",
                BillingCountryCode = "US", ShippingCountryCode = "CA", BillingEmail = "ann@example.com",
            };
            Assert.True(processor.RegisterOrderCompletedEvent(order).Approved);
            var score = processor.GetFraudScore(new Fenrotor.Risk.Fraud.FraudScoreRequest { CustomerID = customer });
            Assert.True(score.Approved, score.Message);
            Assert.Equal(0.40m, score.Score);
            Assert.True(processor.LabelFraud(new Fenrotor.Risk.Fraud.FraudLabelRequest { CustomerID = customer, IsFraud = true, Description = "chargeback" }).Approved);
            Assert.Equal(5, processor.GetFraudScore(new Fenrotor.Risk.Fraud.FraudScoreRequest { CustomerID = customer }).NormalizedScore);
        }

        /// <summary>
        /// A token the stand-in issued (at its own issuing endpoint, in the browser widget's place)
        /// is verified once; a second use is refused.
        /// </summary>
        [Fact]
        public void RecaptchaToken()
        {
            string token;
            using (WebClient client = new WebClient())
            {
                // UploadValues posts the two fields form-encoded and returns the raw reply bytes.
                // These are decoded as UTF-8 JSON to read the "token" property.
                byte[] answer = client.UploadValues("https://www.google.com/recaptcha/api/token", new NameValueCollection { { "sitekey", "site" }, { "action", "login" } });
                token = (string)JObject.Parse(Encoding.UTF8.GetString(answer))["token"];
            }
            var provider = new Fenrotor.Risk.Spam.Google.GoogleProvider("secret");
            var request = new Fenrotor.Risk.Spam.SpamScoreRequest { Token = token, UserHostAddress = "127.0.0.1" };
            // The first verification must be approved with normalized score 90.
            var verified = provider.GetSpamScore(request);
            Assert.True(verified.Approved, verified.Message);
            Assert.Equal(90, verified.NormalizedScore);
            // Sending the same request again is no longer a valid verification, and its code falls
            // to Unknown.
            Assert.Equal(Fenrotor.Risk.Spam.ResponseCodeType.Unknown, provider.GetSpamScore(request).ResponseCode);
        }

        [Fact]
        public void OpenAIChatAndEmbedding()
        {
            var learner = new Fenrotor.Machine.OpenAI.OpenAILearner("key");
            var chat = new ChatRequest();
            // The system prompt supplies the only facts, the user prompt asks about one of them,
            // and the answer must be that sentence word for word.
            chat.Prompts.Add(new Prompt { Role = RoleType.System, Text = "The store opens at nine. Returns are accepted within thirty days of delivery." });
            chat.Prompts.Add(new Prompt { Role = RoleType.User, Text = "When are returns accepted?" });
            ChatResponse answer = learner.Chat(chat);
            Assert.True(answer.Approved, answer.Message);
            Assert.Equal("Returns are accepted within thirty days of delivery.", answer.Result);

            // Two reference sentences are embedded as arrays, and the question's cosine must be
            // higher against the returns sentence than against the opening-hours one.
            float[] returns = learner.Embed(new EmbedRequest { Input = "Returns are accepted within thirty days of delivery." }).Vectors.ToArray();
            float[] hours = learner.Embed(new EmbedRequest { Input = "The store opens at nine in the morning." }).Vectors.ToArray();
            EmbedResponse question = learner.Embed(new EmbedRequest { Input = "returns within thirty days" });
            Assert.True(question.Approved, question.Message);
            Assert.True(Cosine(question.Vectors.ToArray(), returns) > Cosine(question.Vectors.ToArray(), hours));
        }

        /// <summary>An error page that is no JSON, as a proxy gives, is a remote error of each call.</summary>
        [Fact]
        public void OpenAIErrorPageThatIsNoJson()
        {
            var learner = new Fenrotor.Machine.OpenAI.OpenAILearner("key");
            // Reflection overwrites the private field gateway with a URL on the API host whose
            // path answers with a non-JSON page, so every call below meets that page.
            typeof(Fenrotor.Machine.OpenAI.OpenAILearner).GetField("gateway", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(learner, "https://api.openai.com/none");
            var chat = new ChatRequest();
            chat.Prompts.Add(new Prompt { Role = RoleType.User, Text = "When are returns accepted?" });
            // Query, Chat and Embed are each checked, so each method's own reply handling must
            // turn the page into RemoteError.
            Assert.Equal(Fenrotor.Machine.ResponseCodeType.RemoteError, learner.Query(new QueryRequest { Query = "When are returns accepted?" }).ResponseCode);
            Assert.Equal(Fenrotor.Machine.ResponseCodeType.RemoteError, learner.Chat(chat).ResponseCode);
            Assert.Equal(Fenrotor.Machine.ResponseCodeType.RemoteError, learner.Embed(new EmbedRequest { Input = "returns" }).ResponseCode);
        }

        /// <summary>
        /// Divides the dot product by the product of the two lengths, and Zip stops at the shorter
        /// array. For example, (1,0) and (1,1) give 1 / (1 × 1.414) ≈ 0.707.
        /// </summary>
        static float Cosine(float[] a, float[] b) => a.Zip(b, (x, y) => x * y).Sum() / (float)(System.Math.Sqrt(a.Sum(x => x * x)) * System.Math.Sqrt(b.Sum(x => x * x)));
    }
}
