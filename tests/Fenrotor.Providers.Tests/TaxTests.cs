/*
 * Checks tax types and two tax processors. A response mirrors its request line by line and totals
 * each line's tax amounts. TaxJar rejects a destination that lacks fields before it sends
 * anything. Zip2Tax answers a one-letter subdivision code with a failed network-error response.
 */
using Fenrotor.Tax;
using Fenrotor.Tax.TaxJar;
using Fenrotor.Tax.Zip2Tax;
using Xunit;

namespace Fenrotor.Providers.Tests
{
    public class TaxTests
    {
        [Fact]
        public void ResponseHasOneDetailPerRequestLineAndSumsItsTaxes()
        {
            // Two lines go in: a product line and a shipping line. The response is expected to
            // hold one detail per line, in the same order, each pointing at the same request
            // object.
            var request = new TaxRateRequest();
            request.RequestDetails.Add(new TaxRateRequestDetail { SKU = "A", Amount = 10m });
            request.RequestDetails.Add(new TaxRateRequestDetail { TaxType = TaxType.Shipping, Amount = 5m });

            var response = new TaxRateResponse(request);
            Assert.Equal(2, response.ResponseDetails.Count);
            Assert.Same(request.RequestDetails[1], response.ResponseDetails[1].RequestDetail);
            // A response built only from its request is not approved until a processor fills it.
            Assert.False(response.Approved);

            var detail = response.ResponseDetails[0];
            // Only two tax amounts are set, so the expected 1.50 is 1.20 + 0.30, and the amounts
            // left unset add nothing.
            detail.TaxAmount1 = 1.20m;
            detail.TaxAmount2 = 0.30m;
            Assert.Equal(1.50m, detail.TotalTaxAmount);
        }

        [Fact]
        public void TaxJarRefusesAnIncompleteDestinationWithoutSending()
        {
            // Only the postal code and city are given, so the processor answers with a gateway
            // error and this fixed message instead of a call.
            var request = new TaxRateRequest { DestinationPostalCode = "23233", DestinationCity = "Richmond" };
            var response = new TaxJarProcessor("token", true).GetTaxRates(request);
            Assert.Equal(ResponseCodeType.GatewayError, response.ResponseCode);
            Assert.Equal("Not all required destination address fields have been filled.", response.Message);
        }

        [Fact]
        public void Zip2TaxReportsAShortSubdivisionCodeAsAnError()
        {
            // The subdivision code has a single letter. The asserts expect an unapproved response
            // carrying NetworkError rather than a validation code.
            var request = new TaxRateRequest { DestinationPostalCode = "98203", DestinationSubdivisionCode = "W" };
            var response = new Zip2TaxProcessor("user", "pwd").GetTaxRates(request);
            Assert.False(response.Approved);
            Assert.Equal(ResponseCodeType.NetworkError, response.ResponseCode);
        }
    }
}
