/*
 * Sends credit card operations to the USAePay gateway and turns its pipe-delimited replies into
 * the framework's response objects. Each public operation builds a NameValueCollection of UM
 * fields, form-encodes it with httpUrlEncode, posts it to gatewayUrl through NetUtil.HttpWebPost,
 * splits the reply on '|' and hands the array to a mapper. The mappers read the array by fixed
 * position, share mapPnRefResult for the status and share convertToXml for the detailed response.
 * Credentials and the gateway URL are set once in the constructor and reused by every call, and
 * Invoice makes no request at all.
 */
using System;
using System.Web;
using System.Globalization;
using System.Collections.Specialized;
using System.Xml.Linq;
using Fenrotor.Net;
using Fenrotor.Globalization;
using Fenrotor.Gateway;

namespace Fenrotor.Gateway.USAePay {

  public class USAePayProcessor : Processor {

    private bool testMode;
    /// <summary>
    /// Set by the constructor to the sandbox or live endpoint according to testMode; every
    /// operation posts here.
    /// </summary>
    private string gatewayUrl = "";
    /// <summary>
    /// Sent as UMkey in every request.
    /// </summary>
    private string login = "";
    /// <summary>
    /// Sent as UMpin in every request.
    /// </summary>
    private string tranKey = "";

    /// <summary>
    /// Delegates to the full constructor with a timeout of 30000, which is stored in base.Timeout
    /// and passed to every post.
    /// </summary>
    public USAePayProcessor(bool testMode, string login, string tranKey)
      : this(testMode, login, tranKey, 30000) {}

    public USAePayProcessor(bool testMode, string login, string tranKey, int timeout) {

      // Declares the six operations this processor implements.
      base.SupportedMethods = SupportedMethodFlag.Invoice | SupportedMethodFlag.Purchase |
                              SupportedMethodFlag.Authorize | SupportedMethodFlag.Capture |
                              SupportedMethodFlag.Refund | SupportedMethodFlag.Void;

      this.testMode = testMode;
      // Only the host changes with testMode; the UMtest field is sent as "0" in both cases.
      if (this.testMode) {
        gatewayUrl = "https://sandbox.usaepay.com/gate";
      }
      else {
        gatewayUrl = "https://www.usaepay.com/gate";
      }
      this.login = login;
      this.tranKey = tranKey;
      base.Timeout = timeout;
      // This assigns a static, process-wide setting, so it replaces the protocol choice for every
      // ServicePointManager connection in the application, not just this processor's.
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
    }


    /// <summary>
    /// Status comes from field 0, and field 2 refines an "A". For example, "A" with "0000" gives
    /// Approved, "A" with "0005" gives Declined, "D", "N" or "W" gives Declined, and any other
    /// value, including an empty one, gives Unknown.
    /// </summary>
    private ResponseCodeType mapPnRefResult(string[] resultfields) {

      if (resultfields[0] == "A") {
        if (resultfields[2] == "0000") {
          return ResponseCodeType.Approved;
        }
        else {
          return ResponseCodeType.Declined;
        }
      }
      else if (resultfields[0] == "D" || resultfields[0] == "N" || resultfields[0] == "W") {
        return ResponseCodeType.Declined;
      }
      else {
        return ResponseCodeType.Unknown;
      }
    }
    
    /// <summary>
    /// Builds a PurchaseResponse from the split reply: status from mapPnRefResult, message as
    /// "(field 2) field 3", transaction ID from field 6, CVV from field 38 and AVS from field 5. A
    /// reply shorter than 40 fields throws IndexOutOfRangeException here or in convertToXml, and
    /// the caller's catch turns it into an Error response.
    /// </summary>
    private PurchaseResponse mapResponse(string[] resultfields) {

      PurchaseResponse rs = new PurchaseResponse();

      if (resultfields.Length != 0) {

        rs.ResponseCode = mapPnRefResult(resultfields);

        rs.Message = "(" + resultfields[2] + ") " + resultfields[3];
        rs.TransactionID = resultfields[6];

        // Only "M" and "N" are distinguished; every other CVV code, including blank, becomes
        // NotAvailable.
        switch (resultfields[38]) {
          case "M":
            rs.CvvResponseCode = CvvResponseCodeType.Match;
            break;
          case "N":
            rs.CvvResponseCode = CvvResponseCodeType.NoMatch;
            break;
          default:
            rs.CvvResponseCode = CvvResponseCodeType.NotAvailable;
            break;
        }

        // Any code not listed, including blank, falls to NoMatch, the same as "N".
        switch (resultfields[5]) {
          case "Y":
            rs.AvsResponseCode = AvsResponseCodeType.Match;
            break;
          case "N":
          case "Z":
          case "C":
          case "E":
          case "P":
          case "R":
          case "S":
            rs.AvsResponseCode = AvsResponseCodeType.NoMatch;
            break;
          case "W":
          case "X":
            rs.AvsResponseCode = AvsResponseCodeType.PostalCodeMatchOnly;
            break;
          case "A":
          case "D":
          case "F":
            rs.AvsResponseCode = AvsResponseCodeType.AddressMatchOnly;
            break;
          default:
            rs.AvsResponseCode = AvsResponseCodeType.NoMatch;
            break;
        }
       
        rs.DetailedResponse = convertToXml(resultfields);
      }
      return rs;
    }

    /// <summary>
    /// Joins every key and value as URL-encoded "key=value&amp;" in the collection's insertion
    /// order, leaving a trailing "&amp;". For example, UMcommand="sale" and UMamount="7.00" give
    /// "UMcommand=sale&amp;UMamount=7.00&amp;".
    /// </summary>
    private string httpUrlEncode(NameValueCollection rfData) {
      string ret = "";

      foreach (string key in rfData.AllKeys) {
        ret += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(rfData[key]) + "&";
      }
      return ret;
    }

    /// <summary>
    /// Returns Approved without contacting the gateway or reading the request.
    /// </summary>
    public override InvoiceResponse Invoice(InvoiceRequest request) {
      
      InvoiceResponse result = new InvoiceResponse();
      result.ResponseCode = ResponseCodeType.Approved;
      return result;
    }
    
    public override PurchaseResponse Purchase(PurchaseRequest request) {

      // Any exception from building the fields, posting or mapping is caught and returned as an
      // Error response carrying the exception message, so callers never see a throw.
      try {
        NameValueCollection rfData = rfRequest(request);
        // The command is added after the shared fields, so rfRequest can serve both sale and
        // authorize-only.
        rfData["UMcommand"] = "sale";

        string rfResp = NetUtil.HttpWebPost(gatewayUrl, httpUrlEncode(rfData), base.Timeout);
        string[] rfResults = rfResp.Split(new char[] { '|' } );

        return mapResponse(rfResults);

      }
      catch (Exception ex) {
        PurchaseResponse result = new PurchaseResponse();
        result.ResponseCode = ResponseCodeType.Error;
        result.Message = ex.Message;
        return result;
      }
    }

    /// <summary>
    /// Builds the fields shared by Purchase and Authorize: credentials, card data, amount and order
    /// details, then billing and shipping addresses. UMrefnum and UMauthcode are sent as empty
    /// strings.
    /// </summary>
    private NameValueCollection rfRequest(PurchaseRequest request) {

      NameValueCollection rfData = new NameValueCollection();

      rfData["UMkey"] = login;
      rfData["UMpin"] = tranKey;
      rfData["UMtest"] = "0";
      rfData["UMresult"] = "HTML";
      rfData["UMrefnum"] = "";
      rfData["UMauthcode"] = "";
      // Dashes are removed, so "4111-1111-1111-1111" becomes "4111111111111111".
      rfData["UMcard"] = request.CreditCardNumber.Replace("-", "");
      // The month is zero-padded to two digits and the year is appended as it is, so month 3 and
      // year 2027 give "032027". A missing month or year makes .Value throw, and the caller's
      // catch reports it as an error.
      rfData["UMexpir"] =
        request.ExpiryMonth.Value.ToString("00") +
        request.ExpiryYear.Value.ToString();
      rfData["UMcvv2"] = request.Cvv;
      rfData["UMinvoice"] = request.OrderID;
      rfData["UMcustid"] = request.CustomerID;
      // The amount is rounded to two places and formatted with the invariant culture, so 7 becomes
      // "7.00" and the separator is always "." whatever the thread's culture.
      rfData["UMamount"] = Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture);
      rfData["UMdescription"] = request.Description;

      rfData["UMcompany"] = request.BillingCompany;
      rfData["UMfirstname"] = request.BillingFirstName;
      rfData["UMlastname"] = request.BillingLastName;
      rfData["UMstreet"] = request.BillingStreetSingleLine;
      rfData["UMcity"] = request.BillingCity;
      // The subdivision's name is sent, not its ISO code. An empty code sends "".
      rfData["UMstate"] = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name;
      rfData["UMzip"] = request.BillingPostalCode;
      // The billing country code goes straight to the lookup with no empty check, unlike the
      // shipping country below, which sends "" when the code is empty.
      rfData["UMcountry"] = Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha2Code;
      rfData["UMemail"] = request.BillingEmail;
      rfData["UMip"] = request.CustomerIPAddress;

      rfData["UMshipcompany"] = request.ShippingCompany;
      rfData["UMshipfname"] = request.ShippingFirstName;
      rfData["UMshiplname"] = request.ShippingLastName;
      rfData["UMshipstreet"] = request.ShippingStreetSingleLine;
      rfData["UMshipcity"] = request.ShippingCity;
      rfData["UMshipstate"] = string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name;
      rfData["UMshipzip"] = request.ShippingPostalCode;
      rfData["UMshipcountry"] = string.IsNullOrEmpty(request.ShippingCountryCode) ? "" : Country.GetCountryByIsoAlpha2Code(request.ShippingCountryCode).IsoAlpha2Code;
      return rfData;
    }

    /// <summary>
    /// Reuses mapResponse for the shared fields and adds the authorization code from field 4.
    /// </summary>
    private AuthorizationResponse mapAuthResponse(string[] resultfields) {

      AuthorizationResponse result = new AuthorizationResponse(mapResponse(resultfields));
      result.AuthorizationCode = resultfields[4];
      return result;
    }
    
    public override AuthorizationResponse Authorize(AuthorizationRequest request) {

      try {

        // Passing an AuthorizationRequest to rfRequest compiles only because it derives from
        // PurchaseRequest, so authorize sends the same field set as a sale.
        NameValueCollection rfData = rfRequest(request);
        rfData["UMcommand"] = "cc:authonly";

        string rfResp = NetUtil.HttpWebPost(gatewayUrl, httpUrlEncode(rfData), base.Timeout);
        string[] rfResults = rfResp.Split(new char[] { '|' });

        return mapAuthResponse(rfResults);

      }
      catch (Exception ex) {
        AuthorizationResponse result = new AuthorizationResponse();
        result.ResponseCode = ResponseCodeType.Error;
        result.Message = ex.Message;
        return result;
      }
    }

    /// <summary>
    /// Copies fixed reply positions into named child elements of a RESPONSE element. The element
    /// order does not follow the field order, and the highest index read, 39, means the reply must
    /// have at least 40 fields.
    /// </summary>
    private string convertToXml(string[] rfResults) {

      XElement responseXml = new XElement("RESPONSE");
      responseXml.Add(new XElement("CLIENTIP", rfResults[16]));
      responseXml.Add(new XElement("BATCH", rfResults[9]));
      responseXml.Add(new XElement("AUTHRESULT", rfResults[4]));
      responseXml.Add(new XElement("AVSRESULT", rfResults[5]));
      responseXml.Add(new XElement("CVV2RESULT", rfResults[39]));
      responseXml.Add(new XElement("CVV2RESULTCODE", rfResults[38]));
      responseXml.Add(new XElement("CONVERTED13DIGITCARD", rfResults[17]));
      responseXml.Add(new XElement("CONVERTED16DIGITCARD", rfResults[15]));
      responseXml.Add(new XElement("CUSTOM02", rfResults[20]));
      responseXml.Add(new XElement("CUSTOM14", rfResults[12]));
      responseXml.Add(new XElement("AUTHCODE", rfResults[8]));
      responseXml.Add(new XElement("AUTHAMOUNT", rfResults[33]));
      responseXml.Add(new XElement("AUTHDATE", rfResults[23]));
      responseXml.Add(new XElement("AUTHTIME", rfResults[22]));
      responseXml.Add(new XElement("ENCRYPTEDTRANSACTIONID", rfResults[13]));
      responseXml.Add(new XElement("FULLAUTHTEXT", rfResults[34]));
      responseXml.Add(new XElement("FULLMERCHANTTEXT", rfResults[7]));
      responseXml.Add(new XElement("CUSTOM01", rfResults[14]));
      responseXml.Add(new XElement("REJECTREASON", rfResults[37]));
      responseXml.Add(new XElement("CUSTOM03", rfResults[10]));
      responseXml.Add(new XElement("CUSTOM13", rfResults[21]));
      responseXml.Add(new XElement("FIRSTAVAILABLERETURNDATE", rfResults[36]));
      responseXml.Add(new XElement("REF", rfResults[0]));
      responseXml.Add(new XElement("RESPONSEGATEWAY", rfResults[1]));
      responseXml.Add(new XElement("RESPONSERESULT", rfResults[2]));
      responseXml.Add(new XElement("RESPONSETEXT", rfResults[3]));
      responseXml.Add(new XElement("CUSTOM16", rfResults[27]));
      responseXml.Add(new XElement("CUSTOM17", rfResults[28]));
      responseXml.Add(new XElement("CUSTOM15", rfResults[26]));
      responseXml.Add(new XElement("CUSTOM06", rfResults[31]));
      responseXml.Add(new XElement("CUSTOM04", rfResults[24]));
      responseXml.Add(new XElement("CUSTOM05", rfResults[25]));
      responseXml.Add(new XElement("CUSTOM07", rfResults[29]));
      responseXml.Add(new XElement("CUSTOM10", rfResults[30]));
      responseXml.Add(new XElement("CUSTOM08", rfResults[18]));
      responseXml.Add(new XElement("CUSTOM09", rfResults[32]));
      responseXml.Add(new XElement("CUSTOM12", rfResults[35]));
      responseXml.Add(new XElement("CUSTOM18", rfResults[11]));
      responseXml.Add(new XElement("CUSTOM19", rfResults[6]));
      responseXml.Add(new XElement("CUSTOM20", rfResults[19]));

      return responseXml.ToString();
    }

    /// <summary>
    /// Same status, message, transaction ID and detailed-response mapping as mapResponse, without
    /// the CVV and AVS codes.
    /// </summary>
    private CaptureResponse mapCaptureResponse(string[] resultfields) {

      CaptureResponse result = new CaptureResponse();

      if (resultfields.Length != 0) {

        result.ResponseCode = mapPnRefResult(resultfields);

        result.Message = "(" + resultfields[2] + ") " + resultfields[3];
        result.TransactionID = resultfields[6];
        result.DetailedResponse = convertToXml(resultfields);
      }
      return result;
    }
    
    public override CaptureResponse Capture(CaptureRequest request) {

      // The fields are built outside the try block, so an exception while building them reaches
      // the caller instead of becoming an Error response.
      NameValueCollection rfData = new NameValueCollection();

      rfData["UMcommand"] = "cc:capture";
      rfData["UMkey"] = login;
      rfData["UMpin"] = tranKey;
      rfData["UMtest"] = "0";
      rfData["UMresult"] = "HTML";
      rfData["UMauthcode"] = "";
      rfData["UMrefnum"] = "";
      // The transaction to capture is identified only by the ID from the earlier authorization.
      rfData["UMrefTrans"] = request.TransactionID;

      try {
        string rfResp = NetUtil.HttpWebPost(gatewayUrl, httpUrlEncode(rfData), base.Timeout);
        string[] rfResults = rfResp.Split(new char[] { '|' });

        return mapCaptureResponse(rfResults);

      }
      catch (Exception ex) {
        CaptureResponse result = new CaptureResponse();
        result.ResponseCode = ResponseCodeType.Error;
        result.Message = ex.Message;
        return result;
      }
    }

    /// <summary>
    /// Same mapping as mapCaptureResponse, producing a RefundResponse.
    /// </summary>
    private RefundResponse mapRefundResponse(string[] resultfields) {

      RefundResponse result = new RefundResponse();

      if (resultfields.Length != 0) {

        result.ResponseCode = mapPnRefResult(resultfields);

        result.Message = "(" + resultfields[2] + ") " + resultfields[3];
        result.TransactionID = resultfields[6];
        result.DetailedResponse = convertToXml(resultfields);
      }
      return result;
    }
    
    public override RefundResponse Refund(RefundRequest request) {

      // As in Capture, the field setup sits outside the try block, so an exception from
      // CreditCardHint or the amount propagates to the caller.
      NameValueCollection rfData = new NameValueCollection();
      rfData["UMcommand"] = "cc:refund";
      rfData["UMkey"] = login;
      rfData["UMpin"] = tranKey;
      rfData["UMtest"] = "0";
      rfData["UMresult"] = "HTML";
      rfData["UMrefnum"] = "";
      rfData["UMauthcode"] = "";
      rfData["UMrefTrans"] = request.TransactionID;
      // Dashes are removed from the card hint before it is sent as UMcard.
      rfData["UMcard"] = request.CreditCardHint.Replace("-", "");
      // Uses the same rounding and invariant formatting as the sale amount, so 12.5 is sent as
      // "12.50".
      rfData["UMamount"] = Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture);

      try {
        string rfResp = NetUtil.HttpWebPost(gatewayUrl, httpUrlEncode(rfData), base.Timeout);
        string[] rfResults = rfResp.Split(new char[] { '|' });

        return mapRefundResponse(rfResults);

      }
      catch (Exception ex) {
        RefundResponse result = new RefundResponse();
        result.ResponseCode = ResponseCodeType.Error;
        result.Message = ex.Message;
        return result;
      }
    }

    /// <summary>
    /// Same mapping as mapCaptureResponse, producing a VoidResponse.
    /// </summary>
    private VoidResponse mapVoidResponse(string[] resultfields) {

      VoidResponse result = new VoidResponse();

      if (resultfields.Length != 0) {

        result.ResponseCode = mapPnRefResult(resultfields);

        result.Message = "(" + resultfields[2] + ") " + resultfields[3];
        result.TransactionID = resultfields[6];
        result.DetailedResponse = convertToXml(resultfields);
      }
      return result;
    }
    
    /// <summary>
    /// A void sends only the credentials and the referenced transaction ID, with no card data or
    /// amount.
    /// </summary>
    public override VoidResponse Void(VoidRequest request) {
      NameValueCollection rfData = new NameValueCollection();
      rfData["UMcommand"] = "cc:void";
      rfData["UMkey"] = login;
      rfData["UMpin"] = tranKey;
      rfData["UMtest"] = "0";
      rfData["UMresult"] = "HTML";
      rfData["UMrefnum"] = "";
      rfData["UMauthcode"] = "";
      rfData["UMrefTrans"] = request.TransactionID;

      try {
        string rfResp = NetUtil.HttpWebPost(gatewayUrl, httpUrlEncode(rfData), base.Timeout);
        string[] rfResults = rfResp.Split(new char[] { '|' });

        return mapVoidResponse(rfResults);

      }
      catch (Exception ex) {
        VoidResponse result = new VoidResponse();
        result.ResponseCode = ResponseCodeType.Error;
        result.Message = ex.Message;
        return result;
      }
    }
    
  }
}
