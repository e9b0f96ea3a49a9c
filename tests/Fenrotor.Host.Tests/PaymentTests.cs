using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The checkout (Checkout Standard11) through a gateway's hosted payment page.</summary>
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
            const string checkout = "Default.aspx?tabid=12";
            string page = ReviewOrder("Gift wrap");
            page = Submit(checkout, page, f => { f[Regex.Match(page, "name=\"([^\"]*PaymentMethodRadioButtonList)\"").Groups[1].Value] = "23"; f["__EVENTTARGET"] = f.Keys.First(k => k.EndsWith("$PaymentMethodRadioButtonList")); });
            var fields = HostFixture.Form(page);
            fields["__EVENTTARGET"] = "";
            fields[Regex.Match(page, "name=\"([^\"]*PlaceOrderDnnRadButton)\"").Groups[1].Value] = "Place order";
            string paymentPage = RedirectOf(HostFixture.BaseUrl + checkout, string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));

            Assert.StartsWith("https://www.sandbox.paypal.com/checkoutnow?token=", paymentPage);
            Assert.Equal("1|0", host.Scalar("SELECT COUNT(*) || '|' || SUM(p.IsApproval) FROM SolmeTec_SalesPayment p JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = p.SalesOrderID WHERE o.Status = 3 AND p.PaymentMethod = 23"));

            string back = RedirectOf(paymentPage + "&card=4111111111111111");
            Assert.StartsWith(HostFixture.BaseUrl, back);
            page = host.Get(back.Substring(HostFixture.BaseUrl.Length));

            Assert.Contains("/Confirmation", Regex.Match(page, "document.location.href=\"[^\"]*\"").Value);
            Assert.Equal("1|1", host.Scalar("SELECT COUNT(*) || '|' || SUM(p.IsApproval) FROM SolmeTec_SalesPayment p JOIN SolmeTec_SalesOrder o ON o.SalesOrderID = p.SalesOrderID "
                + "WHERE o.SalesOrderNumber IS NOT NULL AND o.Status <> 3 AND p.PaymentMethod = 23 AND p.PaymentGateway = 'PayPal Checkout' AND p.Amount = o.TotalAmount"));
        }
    }
}
