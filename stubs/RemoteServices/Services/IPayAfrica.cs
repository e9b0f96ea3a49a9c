// Stands in for iPay Africa's hosted payment (POST /payments/process-payment/ with the merchant's
// form: live, oid, inv, amount, tel, eml, vid, curr, cbk, p1, p2, hsh, and the buyer's card) and its
// payment check (GET /api/transact/v3?vendor=&status=&id=&ivm=&mc=&amt=&currency=&hsh=). The page
// charges by the decline rule and sends the buyer to cbk with status (aei7p7y paid, fe2707etr5s4wq
// failed), id, ivm, mc, amt, currency and hsh (the stand-in's check code of the payment); the
// check answers the payment's status code when vendor, order, amount and check code match, else
// fe2707etr5s4wq. Called by IPayAfricaWebProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;

    public sealed class IPayAfrica : Service
    {
        const string Paid = "aei7p7y", Failed = "fe2707etr5s4wq";

        static readonly Dictionary<string, string[]> payments = new Dictionary<string, string[]>();

        protected override string[] Hosts => new[] { "www.ipayafrica.com" };

        public override Response Answer(Request request)
        {
            if (request.Path == "/payments/process-payment/" && request.Method == "POST")
            {
                NameValueCollection f = request.Form;
                if (string.IsNullOrEmpty(f["vid"]) || string.IsNullOrEmpty(f["hsh"]) || string.IsNullOrEmpty(f["cbk"])) return Response.Text(400, "missing vendor, hash or callback");
                Transaction t = Book.Charge(f["card"] ?? f["tel"], Book.Amount(f["amount"]), true);
                string code = Book.NewId("H");
                string status = t == null ? Failed : Paid;
                lock (payments) payments[code] = new[] { f["vid"], f["oid"], f["amount"], status };
                string back = "status=" + status + "&id=" + HttpUtility.UrlEncode(f["oid"]) + "&ivm=" + HttpUtility.UrlEncode(f["inv"])
                    + "&txncd=" + (t?.Id ?? string.Empty) + "&mc=" + f["amount"] + "&amt=" + f["amount"] + "&currency=" + f["curr"] + "&hsh=" + code;
                return Response.Redirect(f["cbk"] + (f["cbk"].Contains("?") ? "&" : "?") + back);
            }
            if (request.Path == "/api/transact/v3")
            {
                NameValueCollection q = request.Query;
                string[] p;
                lock (payments) payments.TryGetValue(q["hsh"] ?? string.Empty, out p);
                bool match = p != null && p[0] == q["vendor"] && p[1] == q["id"] && Book.Amount(p[2]) == Book.Amount(q["mc"]);
                return Response.Text(200, match ? p[3] : Failed);
            }
            return null;
        }
    }
}
