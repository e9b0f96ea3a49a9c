// Stands in for Paystation's 3-party payment (POST /direct/paystation.dll: paystation=_empty,
// pstn_pi, pstn_gi, pstn_ms, pstn_am in cents, pstn_cu, pstn_mr, pstn_mo, pstn_du, pstn_tm): answers
// <Invoice><DigitalOrder>hosted page URL</DigitalOrder>...</Invoice>, or <PaystationErrorCode>
// <Code/><E/></PaystationErrorCode> for a missing account or amount. The hosted page
// (/hosted/?ti=..., field card) charges by the decline rule and sends the buyer to the return URL
// of the stand-in's accounts (the host/ site, http://127.0.0.1:8080/) with pstn_du's pairs and ti,
// ec (0 approved, 5 declined), em, ms, am, merchant_ref. Called by Paystation3PartyProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;
    using System.Xml.Linq;

    public sealed class Paystation : Service
    {
        public const string ReturnUrl = "http://127.0.0.1:8080/";

        static readonly Dictionary<string, NameValueCollection> orders = new Dictionary<string, NameValueCollection>();

        protected override string[] Hosts => new[] { "www.paystation.co.nz" };

        public override Response Answer(Request request)
        {
            if (request.Path == "/direct/paystation.dll" && request.Method == "POST")
            {
                NameValueCollection f = request.Form;
                if (string.IsNullOrEmpty(f["pstn_pi"]) || string.IsNullOrEmpty(f["pstn_gi"]))
                    return Response.Xml(new XElement("PaystationErrorCode", new XElement("Code", "26"), new XElement("E", "Invalid Paystation ID or gateway ID")).ToString());
                if (Book.Amount(f["pstn_am"]) <= 0)
                    return Response.Xml(new XElement("PaystationErrorCode", new XElement("Code", "5"), new XElement("E", "Invalid amount")).ToString());
                string ti = Book.NewId("0");
                lock (orders) orders[ti] = f;
                return Response.Xml(new XElement("Invoice",
                    new XElement("PaystationTransactionID", ti),
                    new XElement("MerchantSession", f["pstn_ms"]),
                    new XElement("DigitalOrder", "https://www.paystation.co.nz/hosted/?ti=" + ti)).ToString());
            }
            if (request.Path == "/hosted/")
            {
                string ti = request.Query["ti"] ?? string.Empty;
                NameValueCollection o;
                lock (orders)
                {
                    if (!orders.TryGetValue(ti, out o)) return Response.Text(404, "unknown transaction");
                    orders.Remove(ti);
                }
                decimal cents = Book.Amount(o["pstn_am"]);
                Transaction t = Book.Charge(request.Form["card"] ?? request.Query["card"], cents / 100m, true);
                string back = (string.IsNullOrEmpty(o["pstn_du"]) ? string.Empty : o["pstn_du"] + "&")
                    + "ti=" + ti + "&ec=" + (t == null ? "5" : "0") + "&em=" + HttpUtility.UrlEncode(t == null ? "Insufficient Funds" : "Transaction successful")
                    + "&ms=" + HttpUtility.UrlEncode(o["pstn_ms"]) + "&am=" + o["pstn_am"] + "&merchant_ref=" + HttpUtility.UrlEncode(o["pstn_mr"]);
                return Response.Redirect(ReturnUrl + "?" + back);
            }
            return null;
        }
    }
}
