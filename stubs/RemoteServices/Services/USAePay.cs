// Stands in for the USAePay gateway (/gate, sandbox and live): form fields in (UMcommand, UMcard,
// UMamount, UMrefTrans), one pipe-delimited line out in the field order USAePayProcessor
// reads: [0] A/D/E, [2] result code (0000 = approved), [3] text, [4] auth code, [5] AVS (A,
// street only, for a card sent without UMzip), [6] reference number, [38] CVV code.
namespace RemoteServices.Services
{
    public sealed class USAePay : Service
    {
        protected override string[] Hosts => new[] { "sandbox.usaepay.com", "www.usaepay.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/gate") return null;
            var form = request.Form;
            decimal amount = Book.Amount(form["UMamount"]);
            string refTrans = form["UMrefTrans"];
            Transaction t;
            string error;
            switch (form["UMcommand"])
            {
                case "sale":
                case "cc:sale":
                case "authonly":
                case "cc:authonly":
                    t = Book.Charge(form["UMcard"], amount, form["UMcommand"].EndsWith("sale"));
                    return t == null ? Reply("D", "0005", "Card declined", "", Book.NewId()) : Reply("A", "0000", "Approved", t.AuthCode, t.Id, string.IsNullOrEmpty(form["UMzip"]) ? "A" : "Y");
                case "cc:capture":
                case "capture":
                    error = Book.Capture(refTrans, amount);
                    break;
                case "cc:refund":
                case "refund":
                    error = Book.Refund(refTrans, amount);
                    break;
                case "cc:void":
                case "void":
                    error = Book.Void(refTrans);
                    break;
                default:
                    return Reply("E", "0010", "Unknown command", "", "");
            }
            return error == null ? Reply("A", "0000", "Approved", Book.Find(refTrans).AuthCode, refTrans) : Reply("E", "0011", error, "", refTrans ?? "");
        }

        static Response Reply(string status, string code, string text, string authCode, string refNum, string avs = "Y")
        {
            string[] fields = new string[40];
            for (int i = 0; i < fields.Length; i++) fields[i] = string.Empty;
            fields[0] = status;
            fields[1] = "USAePay";
            fields[2] = code;
            fields[3] = text;
            // The AVS and CVV results in fields 5, 38 and 39 depend only on the reply status and
            // on whether UMzip was sent. No address or card code is compared, unlike the real
            // gateway, whose results come from the issuer's check.
            fields[4] = authCode;
            fields[5] = status == "A" ? avs : "N";
            fields[6] = refNum;
            fields[38] = status == "A" ? "M" : "N";
            fields[39] = status == "A" ? "Match" : "No Match";
            return Response.Text(200, string.Join("|", fields));
        }
    }
}
