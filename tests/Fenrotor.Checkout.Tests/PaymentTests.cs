/*
 * Drives a full card checkout against the store. Each test inserts a credit card payment method,
 * builds the shared cart, calculates it, pays with one encrypted card and reloads the saved order
 * in a new request. The approved number must place the order with the payment received. The
 * declined number must keep the order a cart with nothing received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Xunit;

namespace Fenrotor.Checkout.Tests
{
    /// <summary>
    /// The checkout places the cart and pays it by card through the credit card payment
    /// method's gateway (Elavon, made by ProcessorFactory from the method's settings).
    /// </summary>
    public class PaymentTests : CheckoutTest
    {
        /// <summary>
        /// Inserted per test because every test starts on an empty database.
        /// </summary>
        public PaymentTests()
        {
            new PaymentMethodController().Insert(new PaymentMethod
            {
                PortalID = PortalID, PaymentMethodType = (int)PaymentMethodType.CreditCard, PaymentGateway = "Elavon", Active = true,
                ProcessorType = "Fenrotor.Gateway.Elavon.ElavonVirtualMerchantProcessor, Fenrotor.Gateway.Elavon",
                ProcessorSettings = Settings("testMode", "true", "accountID", "acct", "userID", "user", "pin", "pin"),
                CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow
            });
        }

        private static SalesPayment Card(string number)
        {
            // Encrypted with the store's key, as the checkout screens keep a card.
            Func<string, string> encrypt = v => Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(v, new ConfigurationController().GetCachedConfigurationByPortal(PortalID).DecryptedSecurityEncryptionKey);
            // An expiry two years ahead keeps the card from ever being expired, and every card
            // field goes through the same encryption.
            return new SalesPayment { PaymentMethod = (int)PaymentMethodType.CreditCard, CreditCardNumber = encrypt(number), CreditCardExpiryMonth = encrypt("12"), CreditCardExpiryYear = encrypt((DateTime.Now.Year + 2).ToString()), CreditCardCvv = encrypt("123") };
        }

        private static Tuple<bool, SalesOrder, SalesPayment> Checkout(string cardNumber)
        {
            var order = Cart();
            // Totals are calculated before paying, which gives the 100.00 the payment must carry.
            CartController.Instance.CalculateAll(order, null, null, "127.0.0.1", PortalID);
            var payment = Card(cardNumber);
            bool placed = CartController.Instance.ProcessCheckoutPayment(order, new List<SalesPayment> { payment }, null, PortalID, null, null, null, false);
            // The reload runs in a new request so it reads what was saved, not objects kept in the
            // old request.
            NewRequest();
            var saved = new SalesOrderController().GetSalesOrder(order.SalesOrderGUID);
            // Single fails the test unless exactly one payment was saved. The tuple holds: whether
            // the order was placed, the reloaded order, and its payment.
            return Tuple.Create(placed, saved, saved.SalesPayments.Single());
        }

        [Fact]
        public void AnApprovedCardPlacesTheOrderWithThePaymentReceived()
        {
            var result = Checkout("4111111111111111");

            // On failure the gateway's response message shows why.
            Assert.True(result.Item1, result.Item3.PaymentGatewayResponseMessage);
            Assert.Equal(Global.SalesOrderStatusType.Ordered, result.Item2.Status);
            Assert.Equal(Global.SalesPaymentStatusType.Received, result.Item2.SalesPaymentStatus);
            Assert.False(String.IsNullOrEmpty(result.Item2.SalesOrderNumber));
            Assert.Equal(100m, result.Item3.Amount);
            Assert.True(result.Item3.IsApproval);
            Assert.Equal(Global.SalesPaymentStatusType.Received, result.Item3.PaymentStatus);
            Assert.Equal((int)PaymentGatewayResponseCodeType.Approved, result.Item3.PaymentGatewayResponseCode);
            // After approval the stored card number is cleared.
            Assert.Null(result.Item3.CreditCardNumber);
        }

        [Fact]
        public void ADeclinedCardLeavesTheOrderInTheCartAndRecordsTheDecline()
        {
            var result = Checkout("4000000000000002");

            Assert.False(result.Item1);
            Assert.Equal(Global.SalesOrderStatusType.Cart, result.Item2.Status);
            Assert.Equal(Global.SalesPaymentStatusType.Payment, result.Item2.SalesPaymentStatus);
            Assert.False(result.Item3.IsApproval);
            // A declined payment records nothing received.
            Assert.Equal(0m, result.Item3.AmountReceived);
            Assert.Equal((int)PaymentGatewayResponseCodeType.Declined, result.Item3.PaymentGatewayResponseCode);
        }
    }
}
