/*
 * Runs a second set of card processors through authorize, capture, refund, repeated refund and
 * decline. A per-processor fill action adds what each one needs beyond the common request, such as
 * a nonce or a payment channel. Klarna, which opens a session before placing an order, has its own
 * flow.
 */
namespace Fenrotor.Remote.Tests
{
    using Fenrotor.Gateway;
    using Xunit;

    /// <summary>
    /// The processors of the second group against the remote services stand-in: an approved
    /// authorization, its capture and refund, and a declined card (or amount).
    /// </summary>
    [Collection("remote")]
    public class MoreGatewayTests
    {
        /// <summary>
        /// fill runs on both the good and the declined request, so it must work from the request's
        /// own card. declinedCard lets a processor swap in another failing card.
        /// </summary>
        static void AuthorizeCaptureRefund(Processor processor, System.Action<AuthorizationRequest> fill, string declinedCard = Cards.Declined)
        {
            AuthorizationRequest request = Cards.Payment<AuthorizationRequest>(Cards.Good, 25.00m);
            fill(request);
            AuthorizationResponse auth = processor.Authorize(request);
            Assert.True(auth.Approved, auth.Message);
            CaptureRequest capture = Cards.Capture(auth, 25.00m);
            // The channel chosen by fill is copied to capture and refund, because Cards.Capture
            // and Cards.Refund leave it unset.
            capture.PaymentChannel = request.PaymentChannel;
            Assert.True(processor.Capture(capture).Approved);
            RefundRequest refund = Cards.Refund(auth, 25.00m);
            refund.PaymentChannel = request.PaymentChannel;
            RefundResponse refunded = processor.Refund(refund);
            Assert.True(refunded.Approved, refunded.Message);
            // Refunding the same full amount again must be refused.
            Assert.False(processor.Refund(refund).Approved);
            AuthorizationRequest bad = Cards.Payment<AuthorizationRequest>(declinedCard, 25.00m);
            fill(bad);
            Assert.False(processor.Authorize(bad).Approved);
        }

        [Fact]
        public void Braintree() => AuthorizeCaptureRefund(new Fenrotor.Gateway.Braintree.BraintreeProcessor(true, "public", "private"),
            r => r.PaymentNonce = r.CreditCardNumber == Cards.Good ? "fake-valid-nonce" : "fake-processor-declined-visa-nonce");

        [Fact]
        public void PayPalDirectPayment() => AuthorizeCaptureRefund(new Fenrotor.Gateway.PayPal.DirectPaymentProcessor(true, "user", "pass", "signature"),
            r => { });

        [Fact]
        public void Peach() => AuthorizeCaptureRefund(new Fenrotor.Gateway.PeachPayments.PeachXmlIntegratorProcessor(true, "sender", "login", "pass", "registration", "payment"),
            r => { });

        [Fact]
        public void Moneris() => AuthorizeCaptureRefund(new Fenrotor.Gateway.Moneris.MonerisProcessor(true, "store", "token"),
            r => r.PaymentChannel = PaymentChannelType.Internet);

        [Fact]
        public void Klarna()
        {
            var processor = new Fenrotor.Gateway.Klarna.KlarnaPaymentsProcessor("https://api.playground.klarna.com", "user", "pass");
            // The session needs only country, cultures and amount. The server must answer with a
            // token and the pay_later type.
            InitializeRequest start = new InitializeRequest { BillingCountryCode = "US", CurrencyCultureCode = "en-US", UICultureCode = "en-US", Amount = 25.00m };
            InitializeResponse session = processor.Initialize(start);
            Assert.True(session.Approved, session.Message);
            Assert.Equal("pay_later", session.PaymentType);
            InvoiceRequest order = Cards.Payment<PurchaseRequest>(Cards.Good, 25.00m);
            // The order is placed against the session's token, and the redirect must return to
            // SuccessReturnUrl with an order_id appended.
            order.PaymentNonce = session.Token;
            order.SuccessReturnUrl = "http://127.0.0.1:8080/done";
            InvoiceResponse placed = processor.Invoice(order);
            Assert.True(placed.Approved, placed.Message);
            Assert.StartsWith("http://127.0.0.1:8080/done?order_id=", placed.PaymentRedirectUrl);
            InvoiceRequest declined = Cards.Payment<PurchaseRequest>(Cards.Good, 10.13m);
            // A fresh session token is started for the 10.13 order, which must come back Declined.
            declined.PaymentNonce = processor.Initialize(start).Token;
            Assert.Equal(ResponseCodeType.Declined, processor.Invoice(declined).ResponseCode);
        }
    }
}
