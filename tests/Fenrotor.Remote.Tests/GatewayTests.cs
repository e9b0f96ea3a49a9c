namespace Fenrotor.Remote.Tests
{
    using Fenrotor.Gateway;
    using Xunit;

    /// <summary>
    /// Each processor against the remote services stand-in, reached through the proxy setting of
    /// app.config: an approved authorization, its capture and refund, and a declined card.
    /// </summary>
    [Collection("remote")]
    public class GatewayTests
    {
        static void AuthorizeCaptureRefund(Processor processor, ResponseCodeType declinedAs = ResponseCodeType.Declined, decimal amount = 25.00m)
        {
            AuthorizationResponse auth = processor.Authorize(Cards.Payment<AuthorizationRequest>(Cards.Good, amount));
            Assert.True(auth.Approved, auth.Message);
            Assert.False(string.IsNullOrEmpty(auth.TransactionID + auth.ReferenceID));
            CaptureResponse capture = processor.Capture(Cards.Capture(auth, amount));
            Assert.True(capture.Approved, capture.Message);
            RefundResponse refund = processor.Refund(Cards.Refund(auth, amount));
            Assert.True(refund.Approved, refund.Message);
            AuthorizationResponse declined = processor.Authorize(Cards.Payment<AuthorizationRequest>(Cards.Declined, amount));
            Assert.False(declined.Approved);
            Assert.Equal(declinedAs, declined.ResponseCode);
        }

        /// <summary>For processors whose authorization charges at once: purchase, refund, decline.</summary>
        static void PurchaseRefund(Processor processor, decimal amount = 25.00m)
        {
            PurchaseResponse purchase = processor.Purchase(Cards.Payment<PurchaseRequest>(Cards.Good, amount));
            Assert.True(purchase.Approved, purchase.Message);
            RefundResponse refund = processor.Refund(Cards.Refund(purchase, amount));
            Assert.True(refund.Approved, refund.Message);
            Assert.False(processor.Refund(Cards.Refund(purchase, amount)).Approved);
            PurchaseResponse declined = processor.Purchase(Cards.Payment<PurchaseRequest>(Cards.Declined, amount));
            Assert.False(declined.Approved);
        }

        [Fact]
        public void Elavon() => AuthorizeCaptureRefund(new Fenrotor.Gateway.Elavon.ElavonVirtualMerchantProcessor(true, "acct", "user", "pin"));

        [Fact]
        public void USAePay() => AuthorizeCaptureRefund(new Fenrotor.Gateway.USAePay.USAePayProcessor(true, "key", "pin"));

        [Fact]
        public void InternetSecure() => AuthorizeCaptureRefund(new Fenrotor.Gateway.InternetSecure.InternetSecureProcessor(true, "gateway"));

        [Fact]
        public void NMI() => AuthorizeCaptureRefund(new Fenrotor.Gateway.NMI.NMIProcessor("1", "key", "user", "pass", null));

        [Fact]
        public void TotalApps() => AuthorizeCaptureRefund(new Fenrotor.Gateway.TotalApps.TotalAppsDirectPostProcessor("user", "pass"), ResponseCodeType.Error);

        [Fact]
        public void eWay() => PurchaseRefund(new Fenrotor.Gateway.eWay.eWayDirectPaymentProcessor(true, "87654321", "refund"));

        [Fact]
        public void Cardstream() => AuthorizeCaptureRefund(new Fenrotor.Gateway.Cardstream.CardstreamDirectProcessor("100001", "secret"), ResponseCodeType.Error);

        [Fact]
        public void CashFlows() => PurchaseRefund(new Fenrotor.Gateway.CashFlows.CashFlowsRemoteAPIProcessor(true, "profile", "key"));

        [Fact]
        public void Sage() => AuthorizeCaptureRefund(new Fenrotor.Gateway.Sage.SageDirectProcessor("merchant", "key"));

        [Fact]
        public void PayflowPro() => AuthorizeCaptureRefund(new Fenrotor.Gateway.PayPal.PayflowProPaymentProcessor(true, "user", "vendor", "PayPal", "pass"));

        [Fact]
        public void PXPost() => PurchaseRefund(new Fenrotor.Gateway.PaymentExpress.PXPostProcessor(false, "user", "pass"));
    }
}
