/*
 * Drives the redirect and form-post processors end to end. Order builds a purchase tied to an
 * in-memory store session, and the processor's Invoice returns a redirect URL or an HTML form. Pay
 * posts the buyer's card to that page on the server and returns the Location it redirects to.
 * Context turns that return URL, or a callback form, into the HttpContext that Notification or
 * PostPurchase reads. Dotpay and PayU sign their own callback forms instead, and the loops run a
 * good and a declined card through one processor so both outcomes are checked.
 */
namespace Fenrotor.Remote.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Hosting;
    using System.Web.SessionState;
    using Fenrotor.Gateway;
    using Xunit;

    /// <summary>
    /// The hosted-page processors against the remote services stand-in: the invoice, the buyer
    /// paying on the gateway's page (a card field posted there), and the processor's own check when
    /// the buyer (or the gateway's callback) comes back, with the HttpContext the store's payment
    /// method hands them; one declined payment each.
    /// </summary>
    [Collection("remote")]
    public class HostedGatewayTests
    {
        /// <summary>
        /// The store's URLs are never fetched: Pay stops at the redirect, and Context builds the
        /// request in memory from the URL text.
        /// </summary>
        const string Site = "http://127.0.0.1:8080/";

        /// <summary>A request to the store as the buyer or the gateway's callback makes it, with a session; form makes it a POST.</summary>
        static HttpContext Context(string url, string form = null)
        {
            // The query is passed without its leading '?', because HttpRequest and
            // SimpleWorkerRequest take the raw query string.
            Uri uri = new Uri(url);
            // A request without a form uses the plain HttpRequest constructor. A form needs a
            // worker request so that Request.Form is parsed from a body sent with a POST verb.
            HttpContext context = form == null
                ? new HttpContext(new HttpRequest(string.Empty, url, uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()))
                : new HttpContext(new FormPost(uri.AbsolutePath.TrimStart('/'), uri.Query.TrimStart('?'), form));
            // Attaches a new in-process session with a 24-character id taken from a GUID, a
            // 20-minute timeout, cookie mode and write access. Tests compare this SessionID with
            // the one the processor reports back, so every context gets its own.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString("N").Substring(0, 24),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return context;
        }

        /// <summary>
        /// A worker request that supplies a URL-encoded body already fully loaded, so ASP.NET reads
        /// the form from these bytes without a connection.
        /// </summary>
        sealed class FormPost : SimpleWorkerRequest
        {
            readonly byte[] body;

            /// <summary>
            /// The app path "/" is mapped to the temp folder. The body is encoded as UTF-8 once,
            /// and its length serves the length header and every length override below.
            /// </summary>
            public FormPost(string page, string query, string form) : base("/", Path.GetTempPath(), page, query, new StringWriter()) { this.body = Encoding.UTF8.GetBytes(form); }

            public override string GetHttpVerbName() => "POST";

            /// <summary>
            /// Content type and length are the two headers the form parser needs; every other
            /// header comes from the base class.
            /// </summary>
            public override string GetKnownRequestHeader(int index) => index == HeaderContentType ? "application/x-www-form-urlencoded" : index == HeaderContentLength ? this.body.Length.ToString() : base.GetKnownRequestHeader(index);

            public override byte[] GetPreloadedEntityBody() => this.body;

            public override int GetPreloadedEntityBodyLength() => this.body.Length;

            public override int GetTotalEntityBodyLength() => this.body.Length;

            public override bool IsEntireEntityBodyIsPreloaded() => true;
        }

        [Fact]
        public void DotpayNotificationApprovesOnlyACompletedPayment()
        {
            var processor = new Fenrotor.Gateway.Dotpay.DotpayDirectProcessor(true, "1234", "pin", 30);
            // Builds a callback form for one t_status, signed with the processor's own checksum
            // over the semicolon-joined values ending in that status. Only the status differs
            // between the two calls.
            Func<string, NotificationResponse> notify = status =>
            {
                string md5 = processor.GenerateChecksum("pin;1234;c1;t1;10.00;;;;;;" + status);
                string form = "id=1234&control=c1&t_id=t1&amount=10.00&t_status=" + status + "&md5=" + md5;
                return processor.Notification(new NotificationRequest { SourceHttpContext = Context(Site + "notify", form) });
            };

            // Status "2" must approve and status "3" must not.
            Assert.Equal(ResponseCodeType.Approved, notify("2").ResponseCode);
            Assert.NotEqual(ResponseCodeType.Approved, notify("3").ResponseCode);
        }

        [Fact]
        public void PayUConfirmationApprovesAPaymentWithCentsSignedOverItsTwoDecimals()
        {
            var processor = new Fenrotor.Gateway.PayU.PayULatamWebCheckoutProcessor(true, "508029", "512321", "apikey");
            // The signature is computed outside the processor with MD5Sum over the api key, the
            // first id, the reference, the value with two decimals, the currency and the state,
            // joined by '~'. This compares the processor's check with an independent computation.
            string sign = new Fenrotor.Security.Cryptography.MD5Sum().ComputeSum("apikey~508029~r1~150.25~COP~4");
            string form = "reference_sale=r1&value=150.25&currency=COP&state_pol=4&sign=" + sign;
            // For state_pol 4 the confirmation is expected to yield Success, not Approved.
            Assert.Equal(ResponseCodeType.Success, processor.Notification(new NotificationRequest { SourceHttpContext = Context(Site + "notify", form) }).ResponseCode);
        }

        /// <summary>The buyer posts the form on the gateway's page; returns where the gateway sends the buyer back.</summary>
        static string Pay(string url, string form)
        {
            // Redirects are not followed, so the Location, the store URL with the gateway's query,
            // is returned instead of fetched.
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(url);
            web.Method = "POST";
            web.AllowAutoRedirect = false;
            web.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(form);
            using (Stream stream = web.GetRequestStream()) stream.Write(body, 0, body.Length);
            using (HttpWebResponse answer = (HttpWebResponse)web.GetResponse())
            {
                // An error status would already throw from GetResponse, so this only tells a 302
                // apart from other success codes.
                Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
                return answer.Headers["Location"];
            }
        }

        /// <summary>
        /// Every order gets a checkout context with its own session, the success, failure and
        /// notification URLs on Site, and one order line priced at the whole amount, which gives
        /// Invoice what it needs to build the hosted page.
        /// </summary>
        static T Order<T>(string card, decimal amount) where T : PurchaseRequest, new()
        {
            T order = Cards.Payment<T>(card, amount);
            order.SourceHttpContext = Context(Site + "checkout");
            order.SuccessReturnUrl = Site + "done";
            order.FailureReturnUrl = Site + "failed";
            order.NotificationUrl = Site + "notify";
            order.OrderDetails.Add(new OrderDetail(1, "SKU-1", "Hammer", amount, true, false));
            return order;
        }

        [Fact]
        public void Mollie()
        {
            var processor = new Fenrotor.Gateway.Mollie.MollieProcessor("test_key");
            PurchaseRequest order = Order<PurchaseRequest>(Cards.Good, 25.00m);
            // The line is marked recurring; PostPurchase below returns a ProfileNumber and
            // PaymentNumber that are then reused for a charge without a hosted page.
            order.OrderDetails[0].IsRecurring = true;
            InvoiceResponse invoice = processor.Invoice(order);
            Assert.True(invoice.Approved, invoice.Message);
            Assert.Equal(Site + "done", Pay(invoice.PaymentRedirectUrl, "card=" + Cards.Good));
            // The callback carries only the payment id. The processor must recover the order's
            // PaymentGuID and the checkout session id from it, as the next two asserts check.
            NotificationResponse paid = processor.Notification(new NotificationRequest { SourceHttpContext = Context(Site + "notify", "id=" + invoice.TransactionID) });
            Assert.Equal(ResponseCodeType.Approved, paid.ResponseCode);
            Assert.Equal(order.PaymentGuID.ToString(), paid.ReferenceID);
            Assert.Equal(order.SourceHttpContext.Session.SessionID, paid.SessionID);
            // A new order stands for the buyer's return to the done page with the same payment id,
            // and it has a PaymentGuID of its own.
            PurchaseRequest back = Order<PurchaseRequest>(Cards.Good, 25.00m);
            back.SourceHttpContext = Context(Site + "done", "id=" + invoice.TransactionID);
            PurchaseResponse first = processor.PostPurchase(back);
            Assert.True(first.Approved, first.Message);
            PurchaseRequest next = Order<PurchaseRequest>(Cards.Good, 25.00m);
            next.ProfileNumber = first.ProfileNumber;
            next.PaymentNumber = first.PaymentNumber;
            Assert.True(processor.Purchase(next).Approved);
            // Same stored payment with an amount ending in 13 cents; the assert expects this
            // charge to be declined.
            next.Amount = 10.13m;
            Assert.False(processor.Purchase(next).Approved);
        }

        [Fact]
        public void CustomHosted()
        {
            // POST runs with the good card and GET with the declined one, so each request method
            // is paired with one outcome.
            foreach (string method in new[] { "POST", "GET" })
            {
                var processor = new Fenrotor.Gateway.CustomHosted.CustomHostedProcessor("https://hosted-gateway.example/payment", "merchant", "secret", "secret", method);
                string card = method == "POST" ? Cards.Good : Cards.Declined;
                PurchaseRequest order = Order<PurchaseRequest>(card, 25.00m);
                InvoiceResponse invoice = processor.Invoice(order);
                Assert.True(invoice.Approved, invoice.Message);
                // back is the return URL with the gateway's result in its query. It serves as the
                // notification request and, for an approval, as the buyer's return below.
                string back = Pay(invoice.PaymentRedirectUrl, "card=" + card);
                NotificationResponse notified = processor.Notification(new NotificationRequest { SourceHttpContext = Context(back) });
                if (card == Cards.Declined)
                {
                    // A decline sends the buyer to the failure URL with a query, and the
                    // notification must read it as Declined; the return step is skipped.
                    Assert.StartsWith(Site + "failed?", back);
                    Assert.Equal(ResponseCodeType.Declined, notified.ResponseCode);
                    continue;
                }
                Assert.Equal(ResponseCodeType.Approved, notified.ResponseCode);
                Assert.Equal(order.PaymentGuID.ToString(), notified.ReferenceID);
                Assert.Equal(order.SourceHttpContext.Session.SessionID, notified.SessionID);
                order.SourceHttpContext = Context(back);
                // PostPurchase on the return must report the same transaction the notification
                // did.
                Assert.Equal(notified.TransactionID, processor.PostPurchase(order).TransactionID);
            }
        }

        [Fact]
        public void IPayAfrica()
        {
            var processor = new Fenrotor.Gateway.IPayAfrica.IPayAfricaWebProcessor("demo", "key", false);
            foreach (string card in new[] { Cards.Good, Cards.Declined })
            {
                PurchaseRequest order = Order<PurchaseRequest>(card, 25.00m);
                InvoiceResponse invoice = processor.Invoice(order);
                Assert.True(invoice.Approved, invoice.Message);
                // IPayAfrica's invoice is an HTML form rather than a redirect. Its action and its
                // name/value pairs are scraped, HTML-decoded and URL-encoded, then posted together
                // with the card as a browser would.
                string action = Regex.Match(invoice.PaymentFormPost, "action=\"([^\"]+)\"").Groups[1].Value;
                string fields = string.Join("&", Regex.Matches(invoice.PaymentFormPost, "name=\"([^\"]+)\" value=\"([^\"]*)\"").Cast<Match>()
                    .Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value))));
                // The Location the form post redirects to becomes the return request PostPurchase
                // checks, and approval must match the card used.
                order.SourceHttpContext = Context(Pay(action, fields + "&card=" + card));
                Assert.Equal(card == Cards.Good, processor.PostPurchase(order).Approved);
            }
        }

        [Fact]
        public void Paystation()
        {
            var processor = new Fenrotor.Gateway.Paystation.Paystation3PartyProcessor(true, "paystation", "gateway");
            foreach (string card in new[] { Cards.Good, Cards.Declined })
            {
                PurchaseRequest order = Order<PurchaseRequest>(card, 25.00m);
                // The return URL holds tabid/5/ctl/pay as path segments and mid as a query. The
                // check below expects the return URL to carry all three as query pairs, mid first.
                order.SuccessReturnUrl = Site + "tabid/5/ctl/pay/Default.aspx?mid=3";
                InvoiceResponse invoice = processor.Invoice(order);
                Assert.True(invoice.Approved, invoice.Message);
                string back = Pay(invoice.PaymentRedirectUrl, "card=" + card);
                Assert.Contains("mid=3&ctl=pay&tabid=5&", back);
                order.SourceHttpContext = Context(back);
                PurchaseResponse paid = processor.PostPurchase(order);
                Assert.Equal(card == Cards.Good, paid.Approved);
            }
        }

        [Fact]
        public void PXPay()
        {
            var processor = new Fenrotor.Gateway.PaymentExpress.PXPayProcessor(true, "pxpay", "key", "user", "pass");
            foreach (string card in new[] { Cards.Good, Cards.Declined })
            {
                PurchaseRequest order = Order<PurchaseRequest>(card, 25.00m);
                // Both return URLs already have a query, so the gateway's parameters must follow
                // with '&', as the StartsWith below checks.
                order.SuccessReturnUrl = Site + "done?tabid=5";
                order.FailureReturnUrl = Site + "failed?tabid=5";
                InvoiceResponse invoice = processor.Invoice(order);
                Assert.True(invoice.Approved, invoice.Message);
                string back = Pay(invoice.PaymentRedirectUrl, "card=" + card);
                Assert.StartsWith(Site + (card == Cards.Good ? "done" : "failed") + "?tabid=5&PayProcessor=PXPay&result=", back);
                NotificationResponse notified = processor.Notification(new NotificationRequest { SourceHttpContext = Context(back) });
                // The SessionID is compared with the checkout context before
                // order.SourceHttpContext is replaced two lines down; swapping these steps would
                // compare against the new context's session.
                Assert.Equal(order.SourceHttpContext.Session.SessionID, notified.SessionID);
                Assert.Equal(order.PaymentGuID.ToString(), notified.ReferenceID);
                order.SourceHttpContext = Context(back);
                PurchaseResponse paid = processor.PostPurchase(order);
                Assert.Equal(card == Cards.Good, paid.Approved);
                Assert.Equal(card == Cards.Good, notified.Approved);
            }
        }

        [Fact]
        public void PayPalCheckout()
        {
            var processor = new Fenrotor.Gateway.PayPal.PayPalCheckoutProcessor(true, "client", "secret");
            foreach (string card in new[] { Cards.Good, Cards.Declined })
            {
                PurchaseRequest order = Order<PurchaseRequest>(card, 25.00m);
                InvoiceResponse invoice = processor.Invoice(order);
                Assert.True(invoice.Approved, invoice.Message);
                // The buyer's return goes straight into PostPurchase without a notification step.
                // The declined card must give Declined, not just any failure.
                order.SourceHttpContext = Context(Pay(invoice.PaymentRedirectUrl, "card=" + card));
                PurchaseResponse paid = processor.PostPurchase(order);
                Assert.Equal(card == Cards.Good ? ResponseCodeType.Approved : ResponseCodeType.Declined, paid.ResponseCode);
            }
        }
    }
}
