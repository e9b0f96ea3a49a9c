/*
 * Integration tests that set up, for the test portal, one processor-backed record per remote
 * service (shipping carrier, tax, address validation, fraud risk and currency rates) and then
 * drive the cart and checkout controllers against it. Each record names its processor by
 * assembly-qualified type in ProcessorType and passes credentials and testMode through the
 * Settings helper as alternating name and value strings. Orders come from Cart(), and
 * CartController.Instance.CalculateAll recomputes their amounts. The tests then assert on the
 * resulting totals or on the service's reply. The expected amounts assume that the cart from
 * Cart() totals 100.00 before shipping and tax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Xunit;

namespace Fenrotor.Checkout.Tests
{
    /// <summary>
    /// The remote services the cart and checkout reach through the SolmeTec business controllers, each
    /// processor made by ProcessorFactory from its configured method.
    /// </summary>
    public class CartServiceTests : CheckoutTest
    {
        [Fact]
        public void ACarrierShippingMethodIsPricedByTheCarrierForTheCheckoutAndTheCartTotal()
        {
            var usps = new ShippingMethod
            {
                PortalID = PortalID, Name = "USPS Priority International", Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow,
                UniversalServiceName = "PRIORITY MAIL INTERNATIONAL:PRIORITYMAIL",
                ProcessorType = "Fenrotor.Shipping.USPS.USPSProcessor, Fenrotor.Shipping.USPS",
                ProcessorSettings = Settings("testMode", "true", "userID", "user", "password", "pass", "OriginPostalCode", "95113", "OriginCountryCode", "US")
            };
            new ShippingMethodController().Insert(usps);
            var order = Cart();
            order.ShippingPostalCode = "M5V 2T6";
            order.ShippingCountryCode = "CA";
            order.ShippingSubdivisionCode = "CA-ON";
            // The cart is calculated before the methods are looked up, so availability and rate
            // estimation both see its Canadian destination and its totals.
            CartController.Instance.CalculateAll(order, null, null, "127.0.0.1", PortalID);

            var methods = new ShippingMethodController().GetActiveShippingMethodsByAvailability(order, null, "127.0.0.1", PortalID);
            new ShippingMethodController().EstimateShippingRates(methods, order, new List<SalesPayment>(), null, "127.0.0.1", PortalID);
            // Assert.Single also fails if any other active shipping method is available to this
            // order, so the estimated rate is always read from the USPS method inserted above.
            decimal rate = Assert.Single(methods).EstimatedRate.Value;
            Assert.True(rate > 0m);

            // Picking the method and recalculating moves the estimate into ShippingAmount. With an
            // estimate of 12.50, for example, the total becomes 100 + 12.50 = 112.50.
            order.ShippingMethodID = usps.ShippingMethodID;
            CartController.Instance.CalculateAll(order, null, null, "127.0.0.1", PortalID);
            Assert.Equal(rate, order.ShippingAmount);
            Assert.Equal(100m + rate, order.TotalAmount);
        }

        /// <summary>Virginia: 4.3% state and 1% county tax on the 100.00 of the cart.</summary>
        [Fact]
        public void ATaxClassWithATaxProcessorTaxesTheCart()
        {
            var taxJar = new TaxClass
            {
                PortalID = PortalID, Name = "TaxJar", Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow,
                ProcessorType = "Fenrotor.Tax.TaxJar.TaxJarProcessor, Fenrotor.Tax.TaxJar", ProcessorSettings = Settings("token", "token", "testMode", "true")
            };
            new TaxClassController().Insert(taxJar);
            var order = Cart(taxJar.TaxClassID);
            // Before the address step (as at the first add to cart) the service has no destination: no tax yet.
            string postalCode = order.ShippingPostalCode;
            // Clearing both postal codes leaves the processor with neither a billing nor a
            // shipping destination. The saved code is put back into both before the real
            // calculation.
            order.BillingPostalCode = order.ShippingPostalCode = null;
            CartController.Instance.CalculateAll(order, null, null, "127.0.0.1", PortalID);
            Assert.Equal(0m, order.TotalTaxAmount);
            order.BillingPostalCode = order.ShippingPostalCode = postalCode;

            CartController.Instance.CalculateAll(order, null, null, "127.0.0.1", PortalID);

            // TaxAmount2 and TaxAmount3 hold the state and county parts. So 4.30 + 1.00 = 5.30 of
            // total tax, and 100.00 + 5.30 = 105.30 in all.
            Assert.Equal(4.30m, order.TaxAmount2);
            Assert.Equal(1.00m, order.TaxAmount3);
            Assert.Equal(5.30m, order.TotalTaxAmount);
            Assert.Equal(105.30m, order.TotalAmount);
        }

        [Fact]
        public void TheCountrysAddressValidationMethodValidatesTheAddress()
        {
            // Address validation is switched on for the portal before the US method is inserted
            // and then fetched by country.
            Configure(c => c.AddressValidationActive = true);
            new AddressValidationMethodController().Insert(new AddressValidationMethod
            {
                PortalID = PortalID, Name = "USPS", CountryCodes = "US", Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow,
                ProcessorType = "Fenrotor.Globalization.Validation.USPS.USPSProcessor, Fenrotor.Globalization.Validation.USPS", ProcessorSettings = Settings("userID", "user", "testMode", "true")
            });
            var controller = new AddressValidationMethodController();
            var method = controller.GetSingleByCountry(PortalID, "US");
            var address = new Fenrotor.Globalization.Validation.Address { Street = "1 main street", City = "san jose", SubdivisionCode = "US-CA", PostalCode = "95113", CountryCode = "US" };

            var valid = controller.Validate(method, new Fenrotor.Globalization.Validation.ValidationRequest { Address = address }, PortalID);
            // The service's message doubles as the failure text. On approval it must contain the
            // standardized street, 1 MAIN ST for the given 1 main street.
            Assert.True(valid.Approved, valid.Message);
            Assert.Contains("1 MAIN ST", valid.Message);
            // The same address object is reused with only the postal code changed to 99999, and
            // that request must not be approved.
            address.PostalCode = "99999";
            Assert.False(controller.Validate(method, new Fenrotor.Globalization.Validation.ValidationRequest { Address = address }, PortalID).Approved);
        }

        /// <summary>The placed order is reported to the fraud service, then scored: billed in the US and shipped to Canada, 0.40.</summary>
        [Fact]
        public void TheRiskMethodScoresThePlacedOrder()
        {
            // Risk checking, fraud checking and the SiftScience gateway are all turned on, and the
            // inserted method names that same gateway.
            Configure(c => { c.RiskActive = true; c.RiskMethodsFraudActive = true; c.RiskMethodsFraudRiskGateway = "SiftScience"; });
            new RiskMethodController().Insert(new RiskMethod
            {
                PortalID = PortalID, RiskGateway = "SiftScience", Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow,
                ProcessorType = "Fenrotor.Risk.Fraud.SiftScience.SiftScienceProcessor, Fenrotor.Risk.Fraud.SiftScience", ProcessorSettings = Settings("apiKey", "key", "javascriptSnippetKey", "snippet")
            });
            var order = Cart();
            // The upper bound of Random.Next is exclusive, so the user id is a six-digit number
            // from 100000 to 999998.
            order.UserID = new Random().Next(100000, 999999);
            order.ShippingCountryCode = "CA";
            order.ShippingPostalCode = "M5V 2T6";
            var controller = new RiskMethodController();

            // The order is reported as completed before its score is requested, and both calls get
            // an empty payment list.
            controller.RegisterOrderCompletedEvent(order, new List<SalesPayment>(), PortalID);
            Assert.Equal(0.40m, controller.GetFraudScore(order, new List<SalesPayment>(), PortalID));
        }

        [Fact]
        public void TheCurrenciesExchangeRatesAreFetchedFromTheirCurrencyProcessor()
        {
            var currencies = new CurrencyController();
            currencies.Insert(new Currency { PortalID = PortalID, CultureCode = "en-US", ExchangeRate = 1m, Primary = true, Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow });
            // Only fr-FR has a currency processor. Both currencies are inserted at rate 1, so
            // reading 0.92 afterwards shows that UpdateExchangeRates replaced the stored rate.
            currencies.Insert(new Currency { PortalID = PortalID, CultureCode = "fr-FR", ExchangeRate = 1m, Active = true, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow, ProcessorType = "Fenrotor.Globalization.Currency.Yahoo.YahooProcessor, Fenrotor.Globalization.Currency.Yahoo" });

            new CurrencyController().UpdateExchangeRates(PortalID);

            // The rate is read through the cached lookup after NewRequest rather than from the
            // inserted object.
            NewRequest();
            Assert.Equal(0.92m, CurrencyController.Instance.GetCachedCurrency("fr-FR", PortalID).ExchangeRate);
        }
    }
}
