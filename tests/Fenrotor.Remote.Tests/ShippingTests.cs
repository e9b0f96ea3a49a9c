/*
 * Prices one package with each carrier's processor, shipping from a store in one country to an
 * address in the same or another country, and creates one Pargo shipment with its label.
 * Request<T> fills in the addresses and a single 30 × 20 × 15 box for any request type that has a
 * public parameterless constructor. Priced runs the shared checks: an approved answer with
 * positive amounts, then a second request that differs only in weight. The USPS culture test swaps
 * the thread's culture and always restores it.
 */
namespace Fenrotor.Remote.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Fenrotor.Shipping;
    using Xunit;

    /// <summary>Each carrier prices a package (2 kg, 30 x 20 x 15 cm) through the remote services stand-in.</summary>
    [Collection("remote")]
    public class ShippingTests
    {
        /// <summary>
        /// The store and origin addresses both take the from country and postal code, and grams
        /// defaults to 2000 (Priced passes 20000 for the heavy case). T may be a subclass such as
        /// CreateShipmentRequest, whose extra fields are left for the caller to set.
        /// </summary>
        static T Request<T>(string fromCountry, string fromPostal, string toCountry, string toPostal, double grams = 2000) where T : ShippingRequest, new()
        {
            T request = new T
            {
                StoreName = "Lee Tools", StoreEmail = "shop@example.com", StoreStreet = "1 Main St", StoreCity = "San Jose", StorePostalCode = fromPostal, StoreCountryCode = fromCountry,
                OriginStreet = "1 Main St", OriginCity = "Origin", OriginPostalCode = fromPostal, OriginCountryCode = fromCountry,
                DestinationFirstName = "Ann", DestinationLastName = "Lee", DestinationStreet = "9 High St", DestinationCity = "Destination",
                DestinationPostalCode = toPostal, DestinationCountryCode = toCountry, DestinationPhone = "5550100", DestinationEmail = "ann@example.com",
            };
            request.Packages.Add(new ShippingPackage { Name = "Box", Weight = grams, Depth = 30, Width = 20, Height = 15, PackageType = PackageType.Box, ShippingCode = "100" });
            return request;
        }

        /// <summary>The options' amounts: all positive, and a heavier package costs more.</summary>
        static void Priced(Processor processor, string fromCountry, string fromPostal, string toCountry, string toPostal)
        {
            ShippingResponse light = processor.GetShippingOptions(Request<ShippingRequest>(fromCountry, fromPostal, toCountry, toPostal), null);
            Assert.True(light.Approved, light.Message);
            Assert.NotEmpty(light.ShippingOptions);
            Assert.All(light.ShippingOptions, o => Assert.True(o.TotalAmount > 0));
            ShippingResponse heavy = processor.GetShippingOptions(Request<ShippingRequest>(fromCountry, fromPostal, toCountry, toPostal, 20000), null);
            // Only the first option of each answer is compared, so this relies on both answers
            // listing their options in the same order.
            Assert.True(heavy.ShippingOptions.First().TotalAmount > light.ShippingOptions.First().TotalAmount);
        }

        [Fact]
        public void USPS() => Priced(new Fenrotor.Shipping.USPS.USPSProcessor(true, "user", "pass"), "US", "95113", "CA", "M5V 2T6");

        [Fact]
        public void USPSPostageIsTheSameInACommaDecimalCulture()
        {
            var processor = new Fenrotor.Shipping.USPS.USPSProcessor(true, "user", "pass");
            // The reference price is taken in whatever culture the thread has when the test
            // starts. The second call repeats it under de-DE, where the decimal separator is a
            // comma, so any amount written or parsed with the current culture would come out
            // different.
            decimal invariant = processor.GetShippingOptions(Request<ShippingRequest>("US", "95113", "CA", "M5V 2T6"), null).ShippingOptions.First().TotalAmount;
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                ShippingResponse german = processor.GetShippingOptions(Request<ShippingRequest>("US", "95113", "CA", "M5V 2T6"), null);
                Assert.True(german.Approved, german.Message);
                Assert.Equal(invariant, german.ShippingOptions.First().TotalAmount);
            }
            finally
            {
                // Restoring the culture in finally means a failed assertion cannot leave later
                // tests on the same thread running in de-DE.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TForce()
        {
            Priced(new Fenrotor.Shipping.TForce.TForceFreightProcessor("client", "secret"), "US", "95113", "US", "10001");
            // An empty client ID and secret must give an unapproved answer rather than options.
            Assert.False(new Fenrotor.Shipping.TForce.TForceFreightProcessor("", "").GetShippingOptions(Request<ShippingRequest>("US", "95113", "US", "10001"), null).Approved);
        }

        [Fact]
        public void ABF() => Priced(new Fenrotor.Shipping.ABF.ABFProcessor("secure"), "AU", "2000", "AU", "3000");

        [Fact]
        public void Purolator() => Priced(new Fenrotor.Shipping.Purolator.PurolatorProcessor(true, "key", "pass", "account", "activation"), "CA", "M5V 2T6", "CA", "H2X 1Y4");

        /// <summary>
        /// This carrier is given three-letter country codes, unlike the others.
        /// </summary>
        [Fact]
        public void Southeastern() => Priced(new Fenrotor.Shipping.Southeastern.SoutheasternProcessor("user", "pass", "account"), "USA", "30303", "USA", "23233");

        [Fact]
        public void PargoShipmentWithLabel()
        {
            var processor = new Fenrotor.Shipping.Pargo.PargoProcessor(true, "user", "pass");
            CreateShipmentRequest request = Request<CreateShipmentRequest>("ZA", "8001", "ZA", "2001");
            request.ServiceName = "Pickup";
            request.DestinationPoint = "pup1234";
            request.OrderID = "1001";
            CreateShipmentResponse shipment = processor.CreateShipment(request);
            Assert.True(shipment.Approved, shipment.Message);
            Assert.False(string.IsNullOrEmpty(shipment.TrackingCode));
            // A PDF file begins with the bytes "%PDF". The ?? turns a missing label into an empty
            // string, so the assertion fails instead of throwing; it also means the next line only
            // runs when the label is not null.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(shipment.ShippingLabelData ?? new byte[0]));
            Assert.Contains(shipment.TrackingCode, Encoding.ASCII.GetString(shipment.ShippingLabelData));
        }
    }
}
