/*
 * Checks that updating a stored card, through a gateway that replaces the stored payment method,
 * saves the new method's number. The payment is created from a nonce, saved, updated, then
 * reloaded in a new request and compared with the first number.
 */
using System;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Xunit;

namespace Fenrotor.Checkout.Tests
{
    /// <summary>
    /// A stored card updated through a gateway that replaces the stored method (Braintree,
    /// answered by the remote services stand-in) keeps the new method's number.
    /// </summary>
    public class StoredPaymentTests : CheckoutTest
    {
        [Fact]
        public void AnUpdatedStoredCardKeepsTheNumberTheGatewayAnswers()
        {
            new PaymentMethodController().Insert(new PaymentMethod
            {
                PortalID = PortalID, PaymentMethodType = (int)PaymentMethodType.CreditCard, PaymentGateway = "Braintree", Active = true,
                ProcessorType = "Fenrotor.Gateway.Braintree.BraintreeProcessor, Fenrotor.Gateway.Braintree",
                ProcessorSettings = Settings("testMode", "true", "publicKey", "public", "privateKey", "private"),
                CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow
            });
            var controller = new UserPaymentController();
            var userPayment = new UserPayment { UserID = 1, PaymentMethod = (int)PaymentMethodType.CreditCard, PaymentNonce = "fake-valid-nonce", CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow };
            // CreatePayment fills in the gateway number from the nonce; its response message is
            // shown on failure.
            Assert.True(controller.CreatePayment(userPayment, PortalID), userPayment.PaymentGatewayResponseMessage);
            string first = userPayment.PaymentGatewayPaymentNumber;
            // Saved before the update so that both the update and the reload by UserPaymentGUID
            // find a row.
            controller.Insert(userPayment);

            Assert.True(controller.UpdatePayment(userPayment, PortalID), userPayment.PaymentGatewayResponseMessage);
            NewRequest();
            string updated = new UserPaymentController().GetUserPayment(userPayment.UserPaymentGUID).PaymentGatewayPaymentNumber;
            Assert.False(String.IsNullOrEmpty(updated));
            // The number must change: the update replaced the stored method.
            Assert.NotEqual(first, updated);
        }
    }
}
