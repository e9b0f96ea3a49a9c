using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The checkout (Checkout Standard11, Standard23) through a gateway's hosted payment page.</summary>
    public partial class HostTests
    {
        /// <summary>Where a request is sent on (a 302's Location), without following it; through the remote stand-in for its pages.</summary>
        private string RedirectOf(string url, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            request.CookieContainer = host.Cookies;
            request.UserAgent = "Mozilla/5.0"; // as a browser: the host's browser file (App_Browsers) gives the optimizer's page state to a known browser only
            if (!url.StartsWith(HostFixture.BaseUrl)) request.Proxy = new WebProxy("http://127.0.0.1:8888");
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var writer = new System.IO.StreamWriter(request.GetRequestStream())) writer.Write(body);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
                return response.Headers["Location"];
        }

        /// <summary>Picks the payment method on the review page and posts Place order; returns where the checkout sends the buyer (the gateway's page).</summary>
        private string PlaceOrderOnTheGatewaysPage(string page, string paymentMethod)
        {
            const string checkout = "Default.aspx?tabid=12";
            page = Submit(checkout, page, f => { f[Regex.Match(page, "name=\"([^\"]*PaymentMethodRadioButtonList)\"").Groups[1].Value] = paymentMethod; f["__EVENTTARGET"] = f.Keys.First(k => k.EndsWith("$PaymentMethodRadioButtonList")); });
            var fields = HostFixture.Form(page);
            fields["__EVENTTARGET"] = "";
            fields[Regex.Match(page, "name=\"([^\"]*PlaceOrder(?:DnnRad)?Button)\"").Groups[1].Value] = "Place order";
            return RedirectOf(HostFixture.BaseUrl + checkout, string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
        }

        private static bool mollieStocked;

        /// <summary>The Mollie method (its hosted page the remote stand-in's), as the store's admin screens would set it up.</summary>
        private void StockMollie()
        {
            StockStore();
            if (mollieStocked) return;
            string now = "'" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            host.Execute("INSERT INTO SolmeTec_PaymentMethod (PortalID, PaymentMethodType, PaymentGateway, ProcessorType, ProcessorSettings, Active, CreateDate, UpdateDate) VALUES (0, 11, 'Mollie', 'Fenrotor.Gateway.Mollie.MollieProcessor, Fenrotor.Gateway.Mollie', "
                + "'<Settings><Setting Name=\"apiKey\">test_key</Setting></Settings>', 1, " + now + ", " + now + "); UPDATE SolmeTec_Configuration SET PaymentMethodsMollieActive = 1");
            host.Restart();
            mollieStocked = true;
        }

        /// <summary>
        /// PayPal (PayPal Checkout): Place order sends the buyer to the gateway's page, the order stays
        /// in the cart; paid there, the buyer comes back to the checkout, which has the gateway capture
        /// the payment, places the order and goes on to the confirmation.
        /// </summary>
        [Fact]
        public void ACustomerPaysOnPayPalsPageAndComesBackToTheConfirmation()
        {
            StockStore();
            AddToCart(3);
            string paymentPage = PlaceOrderOnTheGatewaysPage(ReviewOrder("Gift wrap"), "23");

            Assert.StartsWith("https://www.sandbox.paypal.com/checkoutnow?token=", paymentPage);
            Assert.Equal("1|0", host.Scalar("SELECT COUNT(*) || '|' || SUM(p.IsApproval) FROM SolmeTec_SalesPayment p JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = p.SalesOrderID WHERE o.Status = 3 AND p.PaymentMethod = 23"));

            string back = RedirectOf(paymentPage + "&card=4111111111111111");
            Assert.StartsWith(HostFixture.BaseUrl, back);
            string page = host.Get(back.Substring(HostFixture.BaseUrl.Length));

            Assert.Contains("/Confirmation", Regex.Match(page, "document.location.href=\"[^\"]*\"").Value);
            Assert.Equal("1|1", host.Scalar("SELECT COUNT(*) || '|' || SUM(p.IsApproval) FROM SolmeTec_SalesPayment p JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = p.SalesOrderID "
                + "WHERE o.SalesOrderNumber IS NOT NULL AND o.Status <> 3 AND p.PaymentMethod = 23 AND p.PaymentGateway = 'PayPal Checkout' AND p.Amount = o.TotalAmount"));
        }

        /// <summary>
        /// Mollie: Place order sends the buyer to the gateway's page; paid there, Mollie posts the payment's id to the
        /// checkout's notification address (PaymentNotify.ashx), which approves the payment, and the buyer's return
        /// places the order and goes on to the confirmation.
        /// </summary>
        [Fact]
        public void ACustomerPaysOnMolliesPageAndTheNotificationPaysTheOrder()
        {
            StockMollie();
            AddToCart(1);
            string paymentPage = PlaceOrderOnTheGatewaysPage(ReviewOrder("Gift wrap"), "11");
            Assert.StartsWith("https://www.mollie.com/checkout/select-method/tr_", paymentPage);

            string page = host.Get(RedirectOf(paymentPage + "?card=4111111111111111").Substring(HostFixture.BaseUrl.Length));
            Assert.Contains("/Confirmation", Regex.Match(page, "document.location.href=\"[^\"]*\"").Value);
            Assert.Equal("1|1", host.Scalar("SELECT COUNT(*) || '|' || SUM(p.IsApproval) FROM SolmeTec_SalesPayment p JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = p.SalesOrderID "
                + "WHERE o.SalesOrderNumber IS NOT NULL AND o.TotalPaymentReceived = o.TotalAmount AND p.PaymentMethod = 11 AND p.PaymentNumber LIKE 'tr_%'"));
        }

        /// <summary>Checkout Standard23 (the configuration's template, the host restarted): Mollie's notification of the payment paid on its page reaches the store and approves the payment.</summary>
        [Fact]
        public void MolliesNotificationReachesTheStoreFromCheckoutStandard23()
        {
            StockMollie();
            AddToCart(1);
            ReviewOrder("Gift wrap");
            host.Execute("UPDATE SolmeTec_Configuration SET CheckoutDisplayTemplate = 'Standard23'");
            host.Restart();
            try
            {
                string paymentPage = PlaceOrderOnTheGatewaysPage(host.Get("Default.aspx?tabid=12"), "11");
                RedirectOf(paymentPage + "?card=4111111111111111");
                Assert.Equal("1|1", host.Scalar("SELECT PaymentGatewayResponseCode || '|' || IsApproval FROM SolmeTec_SalesPayment WHERE PaymentNumber = '" + paymentPage.Substring(paymentPage.LastIndexOf('/') + 1) + "'"));
            }
            finally
            {
                host.Execute("UPDATE SolmeTec_Configuration SET CheckoutDisplayTemplate = 'Standard11'; UPDATE SolmeTec_SalesOrder SET Status = 9 WHERE Status = 3");
                host.Restart();
            }
        }
    }
}
