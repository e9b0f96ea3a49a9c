// Stands in for the Network Merchants (NMI) direct post API (/api/transact.php): form fields in
// (type sale/auth/capture/refund/void, add_customer/update_customer/delete_customer), query
// string out (response 1 = approved, 2 = declined, 3 = error). Called by NMIProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;

    public sealed class NMI : Service
    {
        protected override string[] Hosts => new[] { "secure.networkmerchants.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/api/transact.php") return null;
            // No credential field is read, so any request is answered, unlike NMI's direct post
            // API, which refuses a request without a valid security key or username and password.
            NameValueCollection form = request.Form;
            decimal amount = Book.Amount(form["amount"]);
            // A follow-up names its transaction by transactionid (or the authorization code).
            string reference = form["transactionid"] ?? form["authorization_code"];
            string error;
            switch (form["type"])
            {
                case "sale":
                case "auth":
                    string card = form["customer_vault_id"] != null ? Book.Stored(form["customer_vault_id"]) : form["ccnumber"];
                    Transaction t = Book.Charge(card, amount, form["type"] == "sale");
                    return t == null
                        ? Reply("2", "DECLINE", "200", Book.NewId(), "", form["orderid"])
                        : Reply("1", "SUCCESS", "100", t.Id, t.AuthCode, form["orderid"], "&avsresponse=Y&cvvresponse=M");
                case "add_customer":
                case "update_customer":
                    string id = Book.Store(form["customer_vault_id"], form["ccnumber"]);
                    return Reply("1", "Customer Added", "100", "", "", null, "&customer_vault_id=" + id);
                case "delete_customer":
                    return Book.Forget(form["customer_vault_id"])
                        ? Reply("1", "Customer Deleted", "100", "", "", null)
                        : Reply("3", "Invalid Customer Vault Id REFID:" + Book.NewId(), "300", "", "", null);
                case "capture": error = Book.Capture(reference, amount); break;
                case "refund": error = Book.Refund(reference, amount); break;
                case "void": error = Book.Void(reference); break;
                default: return Reply("3", "Invalid Transaction Type", "300", "", "", null);
            }
            Transaction done = Book.Find(reference);
            return error == null
                ? Reply("1", "SUCCESS", "100", done.Id, done.AuthCode, null)
                : Reply("3", error, "300", done?.Id ?? string.Empty, string.Empty, null);
        }

        static Response Reply(string response, string text, string code, string id, string authCode, string orderId, string more = "")
        {
            return Response.Form("response=" + response + "&responsetext=" + HttpUtility.UrlEncode(text) + "&authcode=" + authCode
                + "&transactionid=" + id + "&response_code=" + code + "&orderid=" + HttpUtility.UrlEncode(orderId ?? string.Empty) + more);
        }
    }
}
