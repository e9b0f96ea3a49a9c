/*
 * Builds the PayU Latam web checkout form and checks the gateway's replies. Invoice returns HTML
 * hidden fields signed with an MD5 of the API key, merchant, reference, amount and currency, and
 * sends the session ID in extra1. Notification reads a posted confirmation form. PostPurchase
 * reads a reply either as a form POST or from the query string. Both rebuild the signature from
 * the received fields, accept only state 4 with a matching signature, and copy every field into an
 * XML DetailedResponse. Failures are caught and returned as response codes rather than thrown.
 */
using Fenrotor.Security.Cryptography;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Xml.Linq;

namespace Fenrotor.Gateway.PayU
{
  public class PayULatamWebCheckoutProcessor : Processor
  {
    /// <summary>
    /// Name of the field that carries the ASP.NET session ID out in Invoice. Notification reads it
    /// back using the literal "extra1".
    /// </summary>
    private const string SessionIDKey = "extra1";

    private bool testMode;
    private string gatewayUrl;
    private string merchantID;
    private string accountID;
    private string apiKey;

    public PayULatamWebCheckoutProcessor(bool testMode, string merchantID, string accountID, string apiKey) :
      this(testMode, merchantID, accountID, apiKey, 30000) { }

    public PayULatamWebCheckoutProcessor(bool testMode, string merchantID, string accountID, string apiKey, int timeout)
    {
      this.gatewayUrl = "";
      this.merchantID = "";
      this.accountID = "";
      this.apiKey = "";

      this.SupportedMethods = SupportedMethodFlag.Invoice | SupportedMethodFlag.Notification | SupportedMethodFlag.PostPurchase;

      this.testMode = testMode;
      // testMode selects one of the two gateway URLs and also sets the "test" field posted by
      // Invoice.
      if (this.testMode)
        this.gatewayUrl = "https://gateway.payulatam.com/ppp-web-gateway/";
      else
        this.gatewayUrl = "https://checkout.payulatam.com/ppp-web-gateway/";

      this.merchantID = merchantID;
      this.accountID = accountID;
      this.apiKey = apiKey;

      this.Timeout = timeout;
      // This assignment replaces the protocol set for every ServicePointManager connection in the
      // process, not just this processor's, and it runs on each construction.
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
    }

    /// <summary>
    /// Re-renders the posted value the way the confirmation signature expects, parsing it with
    /// invariant culture. For 150.20, 15020 is divisible by 10, so the result is "150.2". For
    /// 150.25, 15025 is not, so it stays "150.25". A null or non-numeric value throws, and the
    /// callers turn that into an error response.
    /// </summary>
    private static string FormatConfirmationValue(string value)
    {
      decimal amount = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
      return amount.ToString(amount * 100 % 10 == 0 ? "0.0" : "0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    public override NotificationResponse Notification(NotificationRequest request)
    {
      NotificationResponse response = new NotificationResponse();
      try
      {
        bool isValidSignature = false;
        // Confirmation signature is MD5 over apiKey~merchantId~reference~value~currency~state. The
        // value keeps one decimal when its second decimal is zero, e.g. "150.00" becomes "150.0",
        // and two otherwise, so it must match the gateway's formatting exactly.
        string checkSignature = this.apiKey + "~" + this.merchantID + "~" + request.SourceHttpContext.Request.Form["reference_sale"] + "~" +
                                FormatConfirmationValue(request.SourceHttpContext.Request.Form["value"]) + "~" + request.SourceHttpContext.Request.Form["currency"] + "~" +
                                request.SourceHttpContext.Request.Form["state_pol"];
        // The computed sum is compared with the posted sign by case-sensitive equality, so
        // MD5Sum's text format must match the gateway's exactly.
        string sign = new MD5Sum().ComputeSum(checkSignature);
        if (sign == request.SourceHttpContext.Request.Form["sign"])
          isValidSignature = true;
        // Only state_pol "4" with a valid signature counts as success. Any other state, a missing
        // field or a signature mismatch gives Declined, and no identifiers are copied then.
        if (request.SourceHttpContext.Request.Form["state_pol"] == "4" && isValidSignature)
        {
          response.ResponseCode = ResponseCodeType.Success;
          // The session ID that Invoice sent in extra1 comes back here and is returned as
          // SessionID.
          response.SessionID = request.SourceHttpContext.Request.Form["extra1"];
          response.ReferenceID = request.SourceHttpContext.Request.Form["reference_pol"];
          response.TransactionID = request.SourceHttpContext.Request.Form["transaction_id"];
        }
        else
        {
          response.ResponseCode = ResponseCodeType.Declined;
        }
        response.Message = request.SourceHttpContext.Request.Form["response_message_pol"];
        XElement xmlResponseData = new XElement("responseData");
        // Each non-empty form key becomes an XML element. A key that is not a valid XML name
        // throws here, and the catch then turns even an accepted payment into Error.
        foreach (string key in request.SourceHttpContext.Request.Form.AllKeys)
        {
          if (!String.IsNullOrEmpty(key))
            xmlResponseData.Add(new XElement(key, request.SourceHttpContext.Request.Form[key]));
        }
        response.DetailedResponse = xmlResponseData.ToString();
        return response;
      }
      catch (Exception ex)
      {
        response.ResponseCode = ResponseCodeType.Error;
        response.Message = ex.Message;
        return response;
      }
    }

    public override InvoiceResponse Invoice(InvoiceRequest request)
    {
      InvoiceResponse response = new InvoiceResponse();
      try
      {
        NameValueCollection parameters = new NameValueCollection();
        parameters["merchantId"] = this.merchantID;
        parameters["accountId"] = this.accountID;
        parameters["description"] = request.Description;
        parameters["referenceCode"] = request.PaymentGuID.ToString();
        // Rounds to two places with banker's rounding (10.125 becomes 10.12) and keeps the
        // decimal's own scale, so 10.5 stays "10.5". The signature reuses this exact string, so
        // the signed and posted amounts always agree.
        parameters["amount"] = System.Math.Round(request.Amount, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
        parameters["tax"] = "0";
        parameters["taxReturnBase"] = "0";
        parameters["responseUrl"] = request.SuccessReturnUrl;
        parameters["confirmationUrl"] = request.NotificationUrl;
        // The currency comes from the region of CurrencyCultureCode, for example "es-CO" gives
        // "COP". A neutral or unknown code throws, and the invoice fails with Error.
        RegionInfo regionInfo = new System.Globalization.RegionInfo(request.CurrencyCultureCode);
        parameters["currency"] = regionInfo.ISOCurrencySymbol; 
        parameters["buyerFullName"] = request.BillingFirstName + " " + request.BillingLastName;
        parameters["buyerEmail"] = request.BillingEmail; 
        parameters["shippingAddress"] = request.ShippingStreetSingleLine;
        parameters["shippingCity"] = request.ShippingCity; 
        parameters["shippingCountry"] = request.ShippingCountryCode;
        parameters["telephone"] = request.BillingPhone; 
        // Any prefix other than Spanish or Portuguese falls back to English: "pt-BR" gives "pt"
        // and "fr-FR" gives "en". A null UICultureCode throws.
        if (request.UICultureCode.StartsWith("es"))
          parameters["lng"] = "es"; 
        else if (request.UICultureCode.StartsWith("pt"))
          parameters["lng"] = "pt";
        else
          parameters["lng"] = "en";
        // Needs an HTTP context with session state; without one this throws and the result is
        // Error.
        parameters[SessionIDKey] = HttpContext.Current.Session.SessionID;
        parameters["test"] = this.testMode == true ? "1" : "0";
        // The signature covers apiKey~merchantId~referenceCode~amount~currency, using the same
        // strings that are posted. It is computed before the signature and payerSource fields are
        // added.
        string checkSignature = this.apiKey + "~" + this.merchantID + "~" + parameters["referenceCode"] + "~" + parameters["amount"] + "~" +
                                parameters["currency"];
        parameters["signature"] = new MD5Sum().ComputeSum(checkSignature);
        parameters["payerSource"] = "440D8103F7F4264BFFC0675F6F477707";
        response.ResponseCode = ResponseCodeType.Success;
        // Only the form markup is returned. The action and every name and value are HTML-encoded,
        // and the fields follow the collection's insertion order.
        response.PaymentFormPost = "<form id=\"frm_payu_invoice\" action=\"" + HttpUtility.HtmlEncode(this.gatewayUrl) + "\" method=\"post\">";
        foreach (string key in parameters.AllKeys)
          response.PaymentFormPost += "<input type=\"hidden\" name=\"" + HttpUtility.HtmlEncode(key) + "\" value=\"" + HttpUtility.HtmlEncode(parameters[key]) + "\" />";
        response.PaymentFormPost += "</form>";
      }
      catch (Exception ex)
      {
        response.ResponseCode = ResponseCodeType.Error;
        response.Message = ex.Message;
      }
      return response;
    }

    public override PurchaseResponse PostPurchase(PurchaseRequest request)
    {
      PurchaseResponse response = new PurchaseResponse();
      // The POST branch reads the confirmation form fields, as Notification does but without
      // returning a session ID. The other branch reads query-string fields with different names.
      if (request.SourceHttpContext.Request.HttpMethod == "POST")
      {
        try
        {
          bool isValidSignature = false;
          string checkSignature = this.apiKey + "~" + this.merchantID + "~" + request.SourceHttpContext.Request.Form["reference_sale"] + "~" +
                                  FormatConfirmationValue(request.SourceHttpContext.Request.Form["value"]) + "~" + request.SourceHttpContext.Request.Form["currency"] + "~" +
                                  request.SourceHttpContext.Request.Form["state_pol"];

          string sign = new MD5Sum().ComputeSum(checkSignature);
          if (sign == request.SourceHttpContext.Request.Form["sign"])
            isValidSignature = true;
          if (request.SourceHttpContext.Request.Form["state_pol"] == "4" && isValidSignature)
          {
            response.ResponseCode = ResponseCodeType.Success;
            response.ReferenceID = request.SourceHttpContext.Request.Form["reference_pol"];
            response.TransactionID = request.SourceHttpContext.Request.Form["transaction_id"];
          }
          else
          {
            response.ResponseCode = ResponseCodeType.Declined;
          }
          response.Message = request.SourceHttpContext.Request.Form["response_message_pol"];
          XElement xmlResponseData = new XElement("responseData");
          foreach (string key in request.SourceHttpContext.Request.Form.AllKeys)
          {
            if (!String.IsNullOrEmpty(key))
              xmlResponseData.Add(new XElement(key, request.SourceHttpContext.Request.Form[key]));
          }
          response.DetailedResponse = xmlResponseData.ToString();
          return response;
        }
        catch (Exception ex)
        {
          // A failure in the POST branch is reported as Error. The query-string branch below
          // reports Unknown and sets the failure URL instead.
          response.ResponseCode = ResponseCodeType.Error;
          response.Message = ex.Message;
          return response;

        }
      }
      else
      {
        try
        {
          bool isValidSignature = false;
          // Here the value is rounded to one decimal with banker's rounding rather than passed
          // through FormatConfirmationValue: TX_VALUE "150.00" gives "150.0" and "150.26" gives
          // "150.3".
          string checkSignature = this.apiKey + "~" + this.merchantID + "~" + request.SourceHttpContext.Request.QueryString["referenceCode"] + "~" +
                                  (Math.Round(decimal.Parse(request.SourceHttpContext.Request.QueryString["TX_VALUE"], System.Globalization.CultureInfo.InvariantCulture), 1)).ToString(System.Globalization.CultureInfo.InvariantCulture) + "~" + request.SourceHttpContext.Request.QueryString["currency"] + "~" +
                                  request.SourceHttpContext.Request.QueryString["transactionState"];

          string sign = new MD5Sum().ComputeSum(checkSignature);
          if (sign == request.SourceHttpContext.Request.QueryString["signature"])
            isValidSignature = true;
          if (request.SourceHttpContext.Request.QueryString["transactionState"] == "4" && isValidSignature)
          {
            response.ResponseCode = ResponseCodeType.Success;
            response.ReferenceID = request.SourceHttpContext.Request.QueryString["referenceCode"];
            response.TransactionID = request.SourceHttpContext.Request.QueryString["transactionId"];
          }
          else
          {
            response.ResponseCode = ResponseCodeType.Declined;
            // A declined return gets the failure URL as its redirect; a success leaves
            // PaymentRedirectUrl unset.
            response.PaymentRedirectUrl = request.FailureReturnUrl;
          }
          response.Message = request.SourceHttpContext.Request.QueryString["message"];
          XElement xmlResponseData = new XElement("responseData");
          foreach (string key in request.SourceHttpContext.Request.QueryString.AllKeys)
          {
            if (!String.IsNullOrEmpty(key))
              xmlResponseData.Add(new XElement(key, request.SourceHttpContext.Request.QueryString[key]));
          }
          response.DetailedResponse = xmlResponseData.ToString();
          return response;
        }
        catch (Exception ex)
        {
          response.Message = ex.Message;
          // Any exception, such as a missing or malformed TX_VALUE, gives Unknown rather than
          // Error, again with the failure URL as the redirect.
          response.ResponseCode = ResponseCodeType.Unknown;
          response.PaymentRedirectUrl = request.FailureReturnUrl;
          return response;

        }

      }
    }
  }
}
