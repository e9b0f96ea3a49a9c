/*
 * Checks small local behaviours of several providers, none of which sends a request: USPS address
 * validation, Sift Science page tracking, fraud and spam score ranges, the Google spam provider
 * and the OpenAI learner. Each test builds a provider or response object directly and asserts on
 * the result it returns or on the exception it throws.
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
            // A Canadian address is declined before any request, with a fixed message.
            var response = new USPSValidator("user", true).Validate(request);
            Assert.False(response.Approved);
            Assert.Equal("Only addresses in the United States can be validated.", response.Message);
        }

        [Fact]
        public void SiftScienceTracksThePageWithTheSnippetKeyOnly()
        {
            // With a snippet key the returned script sets the account to that key and the user ID
            // to CustomerID.
            var withKey = new SiftScienceProvider("api", "js-key").TrackPage(new FraudPageRequest { CustomerID = "42" });
            Assert.True(withKey.Approved);
            Assert.Contains("_sift.push(['_setAccount', 'js-key']);", withKey.ClientScriptBlock);
            Assert.Contains("_sift.push(['_setUserId', '42']);", withKey.ClientScriptBlock);

            // With an empty snippet key no script is produced at all.
            Assert.True(string.IsNullOrEmpty(new SiftScienceProvider("api", "").TrackPage(new FraudPageRequest()).ClientScriptBlock));
        }

        [Fact]
        public void FraudScoreKeepsTheNormalizedScoreWithinRange()
        {
            var response = new FraudScoreResponse { NormalizedScore = 100 };
            Assert.Equal(100, response.NormalizedScore);
            // A NormalizedScore of 100 is kept and 101 is refused, so 100 is the upper bound that
            // is accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => response.NormalizedScore = 101);
            Assert.Throws<NotImplementedException>(() => new TrackingOnlyProvider().GetFraudScore(new FraudScoreRequest()));
        }

        /// <summary>
        /// Overrides nothing, so GetFraudScore runs the base provider's code, which is expected to
        /// throw NotImplementedException.
        /// </summary>
        private class TrackingOnlyProvider : Fenrotor.Risk.Fraud.Provider { }

        [Fact]
        public void GoogleProviderIsTheSpamScoreProvider()
        {
            Fenrotor.Risk.Spam.Provider provider = new GoogleProvider("secret");
            Assert.True(provider.SupportedMethods.HasFlag(Fenrotor.Risk.Spam.SupportedMethodFlag.GetSpamScore));
            // A negative spam score is refused as soon as it is set in the initializer.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SpamScoreResponse { NormalizedScore = -1 });
        }

        [Fact]
        public void OpenAIRefusesAnUnknownModelBeforeSending()
        {
            var learner = new OpenAILearner("key");
            // An unknown model is answered with LocalError and not approved, so no request is
            // made.
            var response = learner.Query(new QueryRequest { Model = "no-such-model", Query = "Hello" });
            Assert.Equal(Fenrotor.Machine.ResponseCodeType.LocalError, response.ResponseCode);
            Assert.False(response.Approved);
            // Token counting runs locally; "Hello, world" is expected to count as 3.
            Assert.Equal(3, learner.CountTokens("Hello, world"));
        }
    }
}
