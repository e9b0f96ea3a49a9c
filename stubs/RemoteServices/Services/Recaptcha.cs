// Stands in for Google reCAPTCHA. POST /recaptcha/api/siteverify (form secret, response, remoteip)
// verifies a token: success with score 0.9 (0.1 for the action "bot") when this stand-in issued the
// token, it was not verified before and is under two minutes old; else success false with its
// error-codes. Tokens come from Google's widget in the browser, which has no stand-in here: the
// stand-in issues them itself at POST /recaptcha/api/token (form sitekey and action, answer
// {"token": ...}), the endpoint a test or the start script calls in the widget's place. Called by
// GoogleProvider.
namespace RemoteServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    public sealed class Recaptcha : Service
    {
        static readonly Dictionary<string, Tuple<DateTime, string>> issued = new Dictionary<string, Tuple<DateTime, string>>();

        protected override string[] Hosts => new[] { "www.google.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            var form = request.Form;
            if (request.Path == "/recaptcha/api/token" && request.Method == "POST")
            {
                if (string.IsNullOrEmpty(form["sitekey"])) return Response.Json(json.Serialize(new { error = "missing sitekey" }), 400);
                string fresh = "03A" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                lock (issued) issued[fresh] = Tuple.Create(DateTime.UtcNow, form["action"] ?? "submit");
                return Response.Json(json.Serialize(new { token = fresh }));
            }
            if (request.Path != "/recaptcha/api/siteverify" || request.Method != "POST") return null;
            if (string.IsNullOrEmpty(form["secret"])) return Fail(json, "missing-input-secret");
            if (string.IsNullOrEmpty(form["response"])) return Fail(json, "missing-input-response");
            Tuple<DateTime, string> token;
            lock (issued)
            {
                if (!issued.TryGetValue(form["response"], out token)) return Fail(json, "invalid-input-response");
                issued.Remove(form["response"]);
            }
            if (DateTime.UtcNow - token.Item1 > TimeSpan.FromMinutes(2)) return Fail(json, "timeout-or-duplicate");
            return Response.Json(json.Serialize(new Dictionary<string, object>
            {
                { "success", true }, { "score", token.Item2 == "bot" ? 0.1m : 0.9m }, { "action", token.Item2 },
                { "challenge_ts", token.Item1.ToString("yyyy-MM-ddTHH:mm:ssZ") }, { "hostname", "localhost" },
            }));
        }

        static Response Fail(JavaScriptSerializer json, string code)
        {
            return Response.Json(json.Serialize(new Dictionary<string, object> { { "success", false }, { "error-codes", new[] { code } } }));
        }
    }
}
