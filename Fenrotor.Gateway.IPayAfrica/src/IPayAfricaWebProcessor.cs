/*
 * Sends a buyer to the iPay Africa hosted payment page, then checks the result when the buyer
 * comes back. Invoice builds a hidden HTML form whose fields are signed with HMAC-SHA1 under the
 * secret key. PostPurchase sends the values from the return query string, with the vendor ID, to
 * the transaction check endpoint and approves only on one exact reply. Both methods share the
 * credentials, the test flag and the Timeout set up in the constructor.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using System.Security.Cryptography;
using System.Collections.Specialized;
using System.Xml.Linq;
using System.Threading;
using Fenrotor.Net;
using System.Globalization;

namespace Fenrotor.Gateway.IPayAfrica
{
    public class IPayAfricaWebProcessor: Processor
    {
        private string gatewayUrl = "";
        private string vendorID = "";
        private string secretKey = "";
        private bool testMode = false;

        #region Constructors
        public IPayAfricaWebProcessor(string vendorID, string secretKey, bool testMode)
            : this(vendorID, secretKey, testMode, 30000) { }
        /// <summary>
        /// In test mode the vendorID and secretKey arguments are ignored and fixed values are used
        /// instead. The three-argument overload passes a timeout of 30000.
        /// </summary>
        public IPayAfricaWebProcessor(string vendorID, string secretKey, bool testMode, int timeout)
        {
            this.SupportedMethods = SupportedMethodFlag.Invoice | SupportedMethodFlag.PostPurchase;
            this.gatewayUrl = "https://www.ipayafrica.com/payments/process-payment/";

            this.testMode = testMode;
            if (this.testMode == true)
            {
                this.secretKey = "YOUR_TEST_SECRET_KEY";
                this.vendorID = "YOUR_TEST_VENDOR_ID";
            }else
            {
                this.secretKey = secretKey;
                this.vendorID = vendorID;
            }
            this.Timeout = timeout;
            // This sets the protocol for every outgoing connection in the process, not just for
            // this instance.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }
        #endregion

        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            InvoiceResponse response = new InvoiceResponse();
            try
            {
                NameValueCollection form = new NameValueCollection();
                // The live flag is "0" in test mode and "1" otherwise.
                form["live"] = testMode ? "0" : "1";
                form["oid"] = request.OrderID;
                form["inv"] = request.OrderID;
                // Rounds to two places and formats with the invariant culture, so the decimal
                // point is always a period, whatever the server's culture.
                form["amount"] = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture);
                form["tel"] = request.BillingPhone;
                form["eml"] = request.BillingEmail;
                form["vid"] = vendorID;

                // Turns a culture or region code into its ISO currency code, for example "en-KE"
                // gives "KES". An unknown code throws, and the catch below reports that as
                // SystemError.
                form["curr"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                form["cbk"] = request.SuccessReturnUrl;

                // p1 and p2 are empty, but they still take part in the hash and are posted as
                // fields.
                form["p1"] = "";
                form["p2"] = "";
                string KeyString = "";
                // Joins the values with no separator, in the order the keys were added: live, oid,
                // inv, amount, tel, eml, vid, curr, cbk, p1, p2. Changing the order or adding a
                // field changes the signature.
                foreach (var val in form.Keys)
                {
                    KeyString += form[val.ToString()];
                }

                // hsh is added after the string is built, so it is not part of its own input.
                form["hsh"] = HashCalculation(KeyString, secretKey);
                string PostForm = "<form method=\"POST\" action=\"" + gatewayUrl + "\">";
                foreach (var key in form.AllKeys)
                {
                    // Values are HTML-encoded; the keys are fixed literals.
                    PostForm += "<input type=\"hidden\" name=\"" + key + "\" value=\"" + HttpUtility.HtmlEncode(form[key]) + "\" />";
                }
                PostForm += "</form>";
                // Approved here only means the form was built; no payment has been made yet.
                response.ResponseCode = ResponseCodeType.Approved;
                response.PaymentFormPost = PostForm;
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.SystemError;
                response.Message = ex.Message;
            }
            return response;
        }

        private string HashCalculation(string stringhash, string API_KEY)
        {
            using (HMACSHA1 algo = new HMACSHA1(Encoding.UTF8.GetBytes(API_KEY)))
            {
                algo.ComputeHash(Encoding.UTF8.GetBytes(stringhash));
                // Writes each byte of the 20-byte digest as two lowercase hex digits, for example
                // 0x0a as "0a", giving 40 characters.
                return algo.Hash.Aggregate("", (s, y) => s + string.Format("{0:x2}", y), s => s);
            }
        }

        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();
            try
            {
                string status = request.SourceHttpContext.Request.QueryString["status"];
                string orderid = request.SourceHttpContext.Request.QueryString["id"];
                string invoice_id = request.SourceHttpContext.Request.QueryString["ivm"];
                string mc_gross = request.SourceHttpContext.Request.QueryString["mc"];
                string amount = request.SourceHttpContext.Request.QueryString["amt"];
                string currency = request.SourceHttpContext.Request.QueryString["currency"];
                string hsh = request.SourceHttpContext.Request.QueryString["hsh"];
                // Makes a GET request that is bounded by Timeout, and compares the whole reply
                // exactly with a fixed code.
                string ipay_txn_code = NetUtil.HttpWebGet("https://www.ipayafrica.com/api/transact/v3?vendor=" + HttpUtility.UrlEncode(this.vendorID) + "&status=" + HttpUtility.UrlEncode(status) + "&id=" + HttpUtility.UrlEncode(orderid) + "&ivm=" + HttpUtility.UrlEncode(invoice_id) + "&mc=" + HttpUtility.UrlEncode(mc_gross) + "&amt=" + HttpUtility.UrlEncode(amount) + "&currency=" + HttpUtility.UrlEncode(currency) + "&hsh=" + HttpUtility.UrlEncode(hsh), this.Timeout);
                if (ipay_txn_code == "aei7p7y")
                    response.ResponseCode = ResponseCodeType.Approved;
                else
                {
                    // Any other reply, including an empty one, sets Error and sends the buyer to
                    // the failure URL. An approval leaves PaymentRedirectUrl unset.
                    response.ResponseCode = ResponseCodeType.Error;
                    response.PaymentRedirectUrl = request.FailureReturnUrl;
                }



                // Records the raw returned values and the check reply whatever the outcome.
                XElement detailXml = new XElement("iPayAfricaDetailPostResponse",
                    new XElement("status", status),
                    new XElement("orderid", orderid),
                    new XElement("invoice_id", invoice_id),
                    new XElement("mc_gross", mc_gross),
                    new XElement("amount", amount),
                    new XElement("currency", currency),
                    new XElement("hsh", hsh),
                    new XElement("ipay_txn_code", ipay_txn_code)
                    );

                response.DetailedResponse = detailXml.ToString();
            }
            catch (Exception ex)
            {
                // Network failures and a missing request context end here, and DetailedResponse
                // stays unset.
                response.ResponseCode = ResponseCodeType.SystemError;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
