/*
 * Runs each payment gateway processor through the same short scripts against remote endpoints, so
 * a single helper call per processor covers its whole flow. AuthorizeCaptureRefund feeds each
 * response into the next request through the Cards helpers. PurchaseRefund does the same for
 * processors that charge on purchase, adding a repeated refund that must be refused. MendedRules,
 * SageCardVault and SageVoidsByReference check single behaviours in sequence, where each step uses
 * the id, reference or payment number returned by the step before. The "remote" collection makes
 * xUnit run its tests one after another instead of in parallel.
 */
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
        /// <summary>
        /// Authorizes a good card, captures and refunds that authorization for the same amount,
        /// then authorizes the declined card. declinedAs lets processors that report the refusal as
        /// Error share the script, as TotalApps and Cardstream do below.
        /// </summary>
        static void AuthorizeCaptureRefund(Processor processor, ResponseCodeType declinedAs = ResponseCodeType.Declined, decimal amount = 25.00m)
        {
            AuthorizationResponse auth = processor.Authorize(Cards.Payment<AuthorizationRequest>(Cards.Good, amount));
            Assert.True(auth.Approved, auth.Message);
            // C# concatenates null as empty, so this passes when either id is set and fails only
            // when both are null or empty.
            Assert.False(string.IsNullOrEmpty(auth.TransactionID + auth.ReferenceID));
            // Capture and refund are both built from the authorization response, so they depend on
            // the ids it returned.
            CaptureResponse capture = processor.Capture(Cards.Capture(auth, amount));
            Assert.True(capture.Approved, capture.Message);
            RefundResponse refund = processor.Refund(Cards.Refund(auth, amount));
            Assert.True(refund.Approved, refund.Message);
            // For the declined card, only the response code tells the kind of failure, and it must
            // equal declinedAs.
            AuthorizationResponse declined = processor.Authorize(Cards.Payment<AuthorizationRequest>(Cards.Declined, amount));
            Assert.False(declined.Approved);
            Assert.Equal(declinedAs, declined.ResponseCode);
        }

        /// <summary>For processors whose authorization charges at once: purchase, refund, decline.</summary>
        static void PurchaseRefund(Processor processor, decimal amount = 25.00m)
        {
            // The purchase must be approved before its response is used to build the refund.
            PurchaseResponse purchase = processor.Purchase(Cards.Payment<PurchaseRequest>(Cards.Good, amount));
            Assert.True(purchase.Approved, purchase.Message);
            RefundResponse refund = processor.Refund(Cards.Refund(purchase, amount));
            Assert.True(refund.Approved, refund.Message);
            // Refunding the same purchase for the full amount a second time must be refused.
            Assert.False(processor.Refund(Cards.Refund(purchase, amount)).Approved);
            PurchaseResponse declined = processor.Purchase(Cards.Payment<PurchaseRequest>(Cards.Declined, amount));
            Assert.False(declined.Approved);
        }

        [Fact]
        public void Elavon() => AuthorizeCaptureRefund(new Fenrotor.Gateway.Elavon.ElavonVirtualMerchantProcessor(true, "acct", "user", "pin"));

        [Fact]
        public void USAePay() => AuthorizeCaptureRefund(new Fenrotor.Gateway.USAePay.USAePayProcessor(true, "key", "pin"));

        /// <summary>USAePay's AVS code A (street matched, postal code not) is only an address match.</summary>
        [Fact]
        public void USAePayStreetOnlyAvs()
        {
            AuthorizationRequest request = Cards.Payment<AuthorizationRequest>(Cards.Good, 25.00m);
            // Clears the postal code, so only the street is sent for address verification.
            request.BillingPostalCode = null;
            AuthorizationResponse auth = new Fenrotor.Gateway.USAePay.USAePayProcessor(true, "key", "pin").Authorize(request);
            Assert.True(auth.Approved, auth.Message);
            Assert.Equal(AvsResponseCodeType.AddressMatchOnly, auth.AvsResponseCode);
        }

        [Fact]
        public void InternetSecure() => AuthorizeCaptureRefund(new Fenrotor.Gateway.InternetSecure.InternetSecureProcessor(true, "gateway"));

        [Fact]
        public void NMI() => AuthorizeCaptureRefund(new Fenrotor.Gateway.NMI.NMIProcessor("1", "key", "user", "pass", null));

        /// <summary>
        /// TotalApps reports the declined card as Error, hence the second argument.
        /// </summary>
        [Fact]
        public void TotalApps() => AuthorizeCaptureRefund(new Fenrotor.Gateway.TotalApps.TotalAppsDirectPostProcessor("user", "pass"), ResponseCodeType.Error);

        /// <summary>
        /// eWay runs the purchase script, which has no separate capture step.
        /// </summary>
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

        /// <summary>
        /// Rules mended after use: PayflowPro sends a dollar amount's cents (44.13 meets the
        /// stand-in's 13-cent decline); InternetSecure's purchase is captured, so it is refunded
        /// in part, then the rest, and then refused, and its authorization is voided by its id; Sift
        /// Science takes an order over 2147.48 (its micros pass int).
        /// </summary>
        [Fact]
        public void MendedRules()
        {
            var payflow = new Fenrotor.Gateway.PayPal.PayflowProPaymentProcessor(true, "user", "vendor", "PayPal", "pass");
            // Only the response code is checked: it must be Declined, not Error, even though the
            // card is the good one.
            Assert.Equal(ResponseCodeType.Declined, payflow.Authorize(Cards.Payment<AuthorizationRequest>(Cards.Good, 44.13m)).ResponseCode);
            var isecure = new Fenrotor.Gateway.InternetSecure.InternetSecureProcessor(true, "gateway");
            PurchaseResponse sale = isecure.Purchase(Cards.Payment<PurchaseRequest>(Cards.Good, 25.00m));
            // 10.00 and then 15.00 add up to the whole 25.00 sale, so the third refund of 1.00
            // exceeds what is left and must fail.
            Assert.True(isecure.Refund(Cards.Refund(sale, 10.00m)).Approved);
            Assert.True(isecure.Refund(Cards.Refund(sale, 15.00m)).Approved);
            Assert.False(isecure.Refund(Cards.Refund(sale, 1.00m)).Approved);
            AuthorizationResponse auth = isecure.Authorize(Cards.Payment<AuthorizationRequest>(Cards.Good, 25.00m));
            // The void names the authorization only by its TransactionID, with the same 25.00
            // amount.
            Assert.True(isecure.Void(new VoidRequest { TransactionID = auth.TransactionID, Amount = 25.00m }).Approved);
            var sift = new Fenrotor.Risk.Fraud.SiftScience.SiftScienceProcessor("key", "snippet");
            // A fresh customer id, "c" plus the Guid's 32 hex digits in "N" format, keeps each
            // run's events apart from earlier runs.
            var order = new Fenrotor.Risk.Fraud.FraudOrderCompletedEventRequest { CustomerID = "c" + System.Guid.NewGuid().ToString("N"), OrderID = "1001", Amount = 2500m, CurrencyCultureCode = "en-US", BillingCountryCode = "US", ShippingCountryCode = "US" };
            var registered = sift.RegisterOrderCompletedEvent(order);
            Assert.True(registered.Approved, registered.Message);
            // The score is read back under the same customer id the 2500 order was registered
            // with.
            Assert.Equal(0.30m, sift.GetFraudScore(new Fenrotor.Risk.Fraud.FraudScoreRequest { CustomerID = order.CustomerID }).Score);
        }

        /// <summary>Sage's card vault: a stored card is charged by its payment number, replaced, and deleted once.</summary>
        [Fact]
        public void SageCardVault()
        {
            var processor = new Fenrotor.Gateway.Sage.SageDirectProcessor("merchant", "key");
            // Two years ahead, so the stored card has not expired whenever the test runs.
            int year = System.DateTime.Now.Year + 2;
            CreatePaymentResponse stored = processor.CreatePayment(new CreatePaymentRequest { CreditCardNumber = Cards.Good, ExpiryMonth = 12, ExpiryYear = year });
            Assert.Equal(ResponseCodeType.Success, stored.ResponseCode);
            // No card number is given, so the charge goes only by the stored PaymentNumber set
            // next.
            AuthorizationRequest charge = Cards.Payment<AuthorizationRequest>(null, 25.00m);
            charge.PaymentNumber = stored.PaymentNumber;
            Assert.True(processor.Authorize(charge).Approved);
            // Replaces the stored card with the declined number under the same PaymentNumber, so
            // the unchanged charge request must now be refused.
            var update = new UpdatePaymentRequest { PaymentNumber = stored.PaymentNumber, CreditCardNumber = Cards.Declined, ExpiryMonth = 12, ExpiryYear = year };
            Assert.Equal(ResponseCodeType.Success, processor.UpdatePayment(update).ResponseCode);
            Assert.False(processor.Authorize(charge).Approved);
            var delete = new DeletePaymentRequest { PaymentNumber = stored.PaymentNumber };
            Assert.Equal(ResponseCodeType.Success, processor.DeletePayment(delete).ResponseCode);
            // Deleting the same PaymentNumber a second time must not report success.
            Assert.NotEqual(ResponseCodeType.Success, processor.DeletePayment(delete).ResponseCode);
        }

        /// <summary>Sage voids an authorization by the reference its reply handed out.</summary>
        [Fact]
        public void SageVoidsByReference()
        {
            var processor = new Fenrotor.Gateway.Sage.SageDirectProcessor("merchant", "key");
            AuthorizationResponse auth = processor.Authorize(Cards.Payment<AuthorizationRequest>(Cards.Good, 25.00m));
            // Only ReferenceID identifies the authorization here; TransactionID is left unset.
            VoidResponse voided = processor.Void(new VoidRequest { ReferenceID = auth.ReferenceID, Amount = 25.00m });
            Assert.True(voided.Approved, voided.Message);
        }

        [Fact]
        public void PXPost() => AuthorizeCaptureRefund(new Fenrotor.Gateway.PaymentExpress.PXPostProcessor(false, "user", "pass"));
    }
}
