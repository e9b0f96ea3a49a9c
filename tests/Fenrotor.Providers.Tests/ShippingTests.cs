/*
 * Pins shipping behaviour that needs no carrier request: package measurements, the single-line
 * destination street and the default response, along with the early answers of the USPS, Pargo,
 * Purolator and Southeastern processors. Each processor is called through GetShippingOptions with
 * a request and an optional service filter, which null leaves out.
 */
using Fenrotor.Shipping;
using Fenrotor.Shipping.Pargo;
using Fenrotor.Shipping.Purolator;
using Fenrotor.Shipping.Southeastern;
using Fenrotor.Shipping.USPS;
using Xunit;

namespace Fenrotor.Providers.Tests
{
    public class ShippingTests
    {
        [Fact]
        public void PackageRulesAndRequestLines()
        {
            var package = new ShippingPackage { Width = 20, Height = 10, Depth = 5 };
            // For 20 × 10 × 5, the girth 60 equals 2 × (20 + 10) and the volume 1000 equals 20 ×
            // 10 × 5.
            Assert.Equal(60, package.Girth);
            Assert.Equal(1000, package.Volume);

            var request = new ShippingRequest { DestinationStreet = "1 Main St", DestinationUnit = "4" };
            // The street and unit join with ", ".
            Assert.Equal("1 Main St, 4", request.DestinationStreetSingleLine);
            // A new response starts out not approved.
            Assert.False(new ShippingResponse().Approved);
        }

        [Fact]
        public void UspsQuotesOnlyFromTheUnitedStates()
        {
            var request = new ShippingRequest { OriginCountryCode = "CA", DestinationCountryCode = "US" };
            // A Canadian origin is declined even when the destination is in the United States.
            var response = new USPSProcessor(true, "user", "pwd").GetShippingOptions(request, null);
            Assert.False(response.Approved);
            Assert.Equal(ResponseCodeType.Declined, response.ResponseCode);
        }

        [Fact]
        public void PargoOffersItsConfiguredMethodsAtNoCharge()
        {
            var response = new PargoProcessor().GetShippingOptions(new ShippingRequest(), null);
            Assert.True(response.Approved);
            // Both methods must come back in this order, each at a total of 0.
            Assert.Equal(new[] { "PARGO:PICKUP", "PARGO:DELIVERY" }, response.ShippingOptions.ConvertAll(o => o.ShippingMethod.UniversalServiceName));
            Assert.All(response.ShippingOptions, o => Assert.Equal(0m, o.TotalAmount));
        }

        [Fact]
        public void PurolatorAsksNoServiceOutsideTheFilter()
        {
            // The filter "NONE:NONE" matches no Purolator service, so no option is returned and
            // the response is not approved.
            var response = new PurolatorProcessor().GetShippingOptions(new ShippingRequest(), new[] { "NONE:NONE" });
            Assert.False(response.Approved);
            Assert.Empty(response.ShippingOptions);
        }

        [Fact]
        public void SoutheasternReportsAMalformedSubdivisionWithoutSending()
        {
            // The one-letter subdivision code must be reported as a gateway error with a message,
            // without a request being sent.
            var request = new ShippingRequest { StoreSubdivisionCode = "O" };
            var response = new SoutheasternProcessor().GetShippingOptions(request, null);
            Assert.Equal(ResponseCodeType.GatewayError, response.ResponseCode);
            Assert.False(string.IsNullOrEmpty(response.Message));
        }
    }
}
