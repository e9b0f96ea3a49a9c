/*
 * Shares one remote services server across every class in the "remote" collection. xUnit creates
 * RemoteServer once before the collection's first test and disposes it after the last. Cards
 * supplies the filled requests those tests send. Capture and Refund copy ids from an earlier
 * response, so they must be built from the response of the authorization or purchase being
 * followed up.
 */
namespace Fenrotor.Remote.Tests
{
    using System;
    using System.IO;
    using Fenrotor.Gateway;
    using RemoteServices;
    using Xunit;

    /// <summary>
    /// Starts the remote services stand-in on 127.0.0.1:8888 (the proxy app.config names), making
    /// its CA and certificate first when they are missing; a stand-in already running there is used.
    /// </summary>
    public sealed class RemoteServer : IDisposable
    {
        readonly Server server;

        public RemoteServer()
        {
            // Reads app.config's proxy now: a processor assembly that loads System.Web's
            // configuration later would leave the default proxy unset.
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            // The script path climbs five folders from the test output folder to the stubs folder,
            // so moving the build output changes the depth needed.
            this.server = Server.StartUnlessRunning(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/RemoteServices/make-ca.sh")));
        }

        public void Dispose()
        {
            // The null-conditional call lets disposal pass when no server instance is held.
            this.server?.Dispose();
        }
    }

    /// <summary>
    /// The name must match the Collection attribute on the test classes. That ties them to the one
    /// shared RemoteServer and keeps them from running in parallel with each other.
    /// </summary>
    [CollectionDefinition("remote")]
    public sealed class RemoteCollection : ICollectionFixture<RemoteServer>
    {
    }

    /// <summary>Requests as the store's payment method fills them.</summary>
    public static class Cards
    {
        /// <summary>
        /// The card every test expects to be approved.
        /// </summary>
        public const string Good = "4111111111111111";

        /// <summary>Declined by the stand-in's rule (a card ending in 0002).</summary>
        public const string Declined = "4000000000000002";

        /// <summary>
        /// Builds a complete request with every billing and shipping field filled, so no processor
        /// refuses it for a missing field. Ids are new on each call so payments stay distinct, and
        /// the expiry is two years ahead. card may be null when a stored payment is charged
        /// instead.
        /// </summary>
        public static T Payment<T>(string card, decimal amount) where T : PurchaseRequest, new()
        {
            return new T
            {
                PaymentGuID = Guid.NewGuid(),
                Amount = amount,
                CreditCardNumber = card,
                ExpiryMonth = 12,
                ExpiryYear = DateTime.Now.Year + 2,
                Cvv = "123",
                OrderID = "1001",
                OrderGuID = Guid.NewGuid(),
                CustomerID = "7",
                CustomerIPAddress = "127.0.0.1",
                Description = "Order 1001",
                CurrencyCultureCode = "en-US",
                UICultureCode = "en-US",
                BillingFirstName = "Ann",
                BillingLastName = "Lee",
                BillingCompany = "Lee Tools",
                BillingStreet = "1 Main St",
                BillingUnit = "Suite 2",
                BillingCity = "San Jose",
                BillingSubdivisionCode = "US-CA",
                BillingPostalCode = "95113",
                BillingCountryCode = "US",
                BillingEmail = "ann@example.com",
                BillingPhone = "4085550100",
                ShippingFirstName = "Ann",
                ShippingLastName = "Lee",
                ShippingCompany = "Lee Tools",
                ShippingStreet = "1 Main St",
                ShippingUnit = "Suite 2",
                ShippingCity = "San Jose",
                ShippingSubdivisionCode = "US-CA",
                ShippingPostalCode = "95113",
                ShippingCountryCode = "US",
                ShippingEmail = "ann@example.com",
                ShippingPhone = "4085550100",
            };
        }

        /// <summary>The capture of an approved authorization.</summary>
        public static CaptureRequest Capture(AuthorizationResponse auth, decimal amount)
        {
            // Ids, token and authorization code come from the authorization, whichever of them the
            // processor set. The card is always Good, whatever card the authorization used.
            return new CaptureRequest
            {
                PaymentGuID = Guid.NewGuid(),
                Amount = amount,
                TransactionID = auth.TransactionID,
                ReferenceID = auth.ReferenceID,
                Token = auth.Token,
                AuthorizationCode = auth.AuthorizationCode,
                CreditCardNumber = Good,
                ExpiryMonth = 12,
                ExpiryYear = DateTime.Now.Year + 2,
                OrderID = "1001",
                Description = "Order 1001",
                CurrencyCultureCode = "en-US",
                BillingStreet = "1 Main St",
                BillingCity = "San Jose",
                BillingSubdivisionCode = "US-CA",
                BillingPostalCode = "95113",
                BillingCountryCode = "US",
            };
        }

        /// <summary>The refund of a captured (or charged) payment.</summary>
        public static RefundRequest Refund(PurchaseResponse payment, decimal amount)
        {
            // Accepts any PurchaseResponse, and an AuthorizationResponse is passed here too. The
            // card hint ends in the same four digits as Good.
            return new RefundRequest
            {
                PaymentGuID = Guid.NewGuid(),
                Amount = amount,
                TransactionID = payment.TransactionID,
                ReferenceID = payment.ReferenceID,
                Token = payment.Token,
                CreditCardNumber = Good,
                CreditCardHint = "xxxxxxxxxxxx1111",
                ExpiryMonth = 12,
                ExpiryYear = DateTime.Now.Year + 2,
                OrderID = "1001",
                Description = "Order 1001",
                CurrencyCultureCode = "en-US",
                BillingStreet = "1 Main St",
                BillingCity = "San Jose",
                BillingSubdivisionCode = "US-CA",
                BillingPostalCode = "95113",
                BillingCountryCode = "US",
            };
        }
    }
}
