/*
 * Checks a reCAPTCHA token with Google's siteverify service and maps the JSON reply onto a
 * spam-score response. The constructors store the secret and timeout and change the static
 * ServicePointManager protocol settings. GetSpamScore posts a form-encoded body through
 * NetUtil.HttpWebPost, deserializes the reply and turns success, score or any thrown exception
 * into a response code.
 */
using System;
using Fenrotor.Net;
using Model = Fenrotor.Risk.Spam;
using Newtonsoft.Json;
using System.Web;

namespace Fenrotor.Risk.Spam.Google
{
    public class GoogleProvider : Provider
    {
        private string gatewayUrl = "";
        private string secretKey = "";

        public GoogleProvider()
            :this("")
        { }

        public GoogleProvider(string secretKey)
            : this(secretKey, 30 * 1000)
        { }

        public GoogleProvider(string secretKey, int timeout)
        {
            SupportedMethods = SupportedMethodFlag.Recaptcha;
            gatewayUrl = "https://www.google.com/recaptcha/api/siteverify?";
            this.secretKey = secretKey;
            // After this, the OR adds TLS 1.2 and the AND with the complement clears SSL 3,
            // keeping any other enabled flags, for every later connection in the application
            // domain.
            Timeout = timeout;
            //Set the security protocol
            System.Net.ServicePointManager.SecurityProtocol = (System.Net.ServicePointManager.SecurityProtocol |
                                                               System.Net.SecurityProtocolType.Tls12) &
                                                              ~System.Net.SecurityProtocolType.Ssl3;
        }        

        #region Common methods
        public override Model.SpamScoreResponse GetSpamScore(Model.SpamScoreRequest spamScoreRequest)
        {
            var response = new SpamScoreResponse();
            try
            {
                var reqUrl = gatewayUrl + "response";
                var reqString =  "secret=" + HttpUtility.UrlEncode(secretKey) +
                                 "&response=" + HttpUtility.UrlEncode(spamScoreRequest.Token) +
                                 "&remoteip=" + HttpUtility.UrlEncode(spamScoreRequest.UserHostAddress);
                // Only the property names and types of this template matter to
                // DeserializeAnonymousType; score is decimal so it can be copied straight into
                // Score.
                var definition = new { success = true, score = (decimal)(1.0), action = "", challenge_ts = DateTime.UtcNow, hostname = "" };
                var resp = JsonConvert.DeserializeAnonymousType(NetUtil.HttpWebPost(
                                    reqUrl, reqString, Timeout), definition);
                if (resp.success)
                {
                    response.ResponseCode = ResponseCodeType.IsHuman;
                    response.Score = resp.score;
                    if (response.Score != null)
                    {
                        // Scales the score to 0 to 100 using banker's rounding: 0.735 gives 73.5
                        // and then 74, while 0.725 gives 72.5 and then 72.
                        response.NormalizedScore = (int)Math.Round(response.Score.Value * 100);
                    }
                }
                else
                {
                    // A rejected token is reported as Unknown with zero scores rather than as an
                    // error.
                    response.ResponseCode = ResponseCodeType.Unknown;
                    response.Score = 0;
                    response.NormalizedScore = 0;
                }
            }
            catch (Exception ex)
            {
                // Network, timeout and JSON failures land here; Score and NormalizedScore are left
                // unset.
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = ex.Message;
            }
            return response;
        }
        #endregion

    }
}
