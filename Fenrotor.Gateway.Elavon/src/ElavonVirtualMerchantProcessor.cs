/*
 * Sends card transactions as XML over HTTP POST to a remote card gateway and turns the XML replies
 * into the shared response types. The constructor fixes the credentials, endpoint and timeout, and
 * Authorize, Purchase, Capture, Refund and Void each build a txn element from those stored fields
 * plus request data. Each posts it with NetUtil.HttpWebPost and hands the parsed reply to a
 * matching parse method. Every parse method checks for an errorCode element, then an ssl_result
 * element, and otherwise reports Error, using small helpers to map result, AVS and CVV codes. In
 * those five operations any exception raised while building, posting or parsing is caught and
 * returned as an Exception response carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;
using Fenrotor.Gateway;

namespace Fenrotor.Gateway.Elavon
{
    /// <summary>
    /// Keeps only connection settings in private fields that every operation reads. In the shown
    /// code nothing writes them after construction, so calls do not depend on one another's order.
    /// </summary>
    public class ElavonVirtualMerchantProcessor : Processor
    {
        /// <summary>
        /// Read only in the constructor, where it picks which of the two endpoint URLs goes into
        /// gatewayUrl.
        /// </summary>
        private bool testMode;
        /// <summary>
        /// Target of every HttpWebPost call; fixed once by the constructor from testMode.
        /// </summary>
        private string gatewayUrl;
        /// <summary>
        /// Merchant credentials copied into the ssl_merchant_id, ssl_user_id and ssl_pin elements
        /// at the head of every request body.
        /// </summary>
        private string accountID;
        private string userID;
        private string pin;

        /// <summary>
        /// <see cref="Fenrotor.Gateway.Elavon.ElavonVirtualMerchantProcessor"/> 类的新实例。
        /// </summary>
        /// <param name="accountID">帐号ID。</param>
        /// <param name="userID">用户ID。</param>
        /// <param name="pin">PIN。</param>
        public ElavonVirtualMerchantProcessor(bool testMode, string accountID, string userID, string pin)
            : this(testMode, accountID, userID, pin, 30000)
        {
        }

        /// <summary>
        /// 初始化 <see cref="Fenrotor.Gateway.Elavon.ElavonVirtualMerchantProcessor"/> 类的新实例。
        /// </summary>
        /// <param name="accountID">帐号ID。</param>
        /// <param name="userID">用户ID。</param>
        /// <param name="pin">PIN。</param>
        /// <param name="timeout">超时时限。</param>
        public ElavonVirtualMerchantProcessor(bool testMode, string accountID, string userID, string pin, int timeout)
        {
            gatewayUrl = "";
            this.accountID = "";
            this.userID = "";
            this.pin = "";
            
            // Advertises the operations this processor overrides; Invoice is among them alongside
            // the five gateway-backed operations.
            SupportedMethods = SupportedMethodFlag.Authorize | SupportedMethodFlag.Capture | SupportedMethodFlag.Purchase | SupportedMethodFlag.Refund | SupportedMethodFlag.Void |
                               SupportedMethodFlag.Invoice;
            
            this.testMode = testMode;

            // The demo URL is chosen when testMode is true and the live URL otherwise; nothing
            // else in the class varies with the mode.
            if(this.testMode)
            {
                gatewayUrl = "https://demo.myvirtualmerchant.com/VirtualMerchantDemo/process.do";
            }
            else
            {
                gatewayUrl = "https://www.myvirtualmerchant.com/VirtualMerchant/process.do";
            }

            this.accountID = accountID;
            this.userID = userID;
            this.pin = pin;
            // Handed to every HttpWebPost call; the four-argument constructor supplies 30000.
            this.Timeout = timeout;

            // ServicePointManager.SecurityProtocol is a process-wide setting, so creating any
            // instance makes TLS 1.2 the only enabled protocol for every connection in the process
            // that relies on it, not just for this gateway.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        #region Methods

        /// <summary>
        /// 调用开票请求并返回响应数据。
        /// </summary>
        /// <param name="request">开票请求数据。</param>
        /// <returns>开票响应数据。</returns>
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            return new InvoiceResponse
            {
                ResponseCode = ResponseCodeType.Success
            };
        }

        /// <summary>
        /// 调用授权请求并返回响应数据。
        /// </summary>
        /// <param name="request">授权请求数据。</param>
        /// <returns>授权响应数据。</returns>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            // Building the XML, the HTTP post and the parsing all sit inside this try. A missing
            // nullable expiry value, a short card number, a failed lookup or an unparseable reply
            // therefore all end as an Exception response rather than propagating to the caller.
            try
            {
                XElement xRequest = new XElement("txn");
                xRequest.Add(new XElement("ssl_merchant_id", accountID));
                xRequest.Add(new XElement("ssl_user_id", userID));
                xRequest.Add(new XElement("ssl_pin", pin));
                xRequest.Add(new XElement("ssl_transaction_type", "AuthOnly"));
                xRequest.Add(new XElement("ssl_show_form", "false"));
                // Card numbers may arrive grouped with spaces; they are stripped once here and the
                // cleaned value is reused for both the card number and the invoice-number
                // fallback.
                string ccNumber = request.CreditCardNumber.Replace(" ", "");
                // Math.Round to two places followed by the "F" format in the invariant culture
                // always yields a dot decimal separator with two digits. For example, an amount of
                // 10.5 is sent as "10.50". Math.Round rounds midpoints to even by default, so a
                // decimal 2.345 becomes "2.34".
                xRequest.Add(new XElement("ssl_amount", Math.Round(request.Amount, 2).ToString("F", System.Globalization.CultureInfo.InvariantCulture)));
                xRequest.Add(new XElement("ssl_result_format", "XML"));
                xRequest.Add(new XElement("ssl_card_number", ccNumber));
                // Without a purchase order number the last four card digits stand in: "4111 1111
                // 1111 1111" becomes "1111". A cleaned number shorter than four characters makes
                // Remove throw, which the catch turns into an Exception response.
                xRequest.Add(new XElement("ssl_invoice_number", string.IsNullOrEmpty(request.PurchaseOrderNumber) ? ccNumber.Remove(0, ccNumber.Length - 4) : request.PurchaseOrderNumber));
                // Builds MMYY from the nullable month and year; month 3 and year 2027 give "03" +
                // "27" = "0327". The year is expected to have four digits. A null month or year
                // throws on .Value and ends in the catch.
                xRequest.Add(new XElement("ssl_exp_date", request.ExpiryMonth.Value.ToString("D2") + request.ExpiryYear.Value.ToString().Substring(2)));
                xRequest.Add(new XElement("ssl_cvv2cvc2", request.Cvv));
                xRequest.Add(new XElement("ssl_cvv2cvc2_indicator", "1"));
                xRequest.Add(new XElement("ssl_description", request.Description));

                // The request's OrderID is sent in the customer-code element, while the
                // invoice-number element carries the purchase order number or card digits.
                xRequest.Add(new XElement("ssl_customer_code", request.OrderID));
                xRequest.Add(new XElement("ssl_company", request.BillingCompany));
                xRequest.Add(new XElement("ssl_first_name", request.BillingFirstName));
                xRequest.Add(new XElement("ssl_last_name", request.BillingLastName));
                xRequest.Add(new XElement("ssl_avs_address", request.BillingStreet));
                xRequest.Add(new XElement("ssl_address2", request.BillingUnit));
                xRequest.Add(new XElement("ssl_city", request.BillingCity));
                // The state element is sent only when a subdivision code is given; an empty code
                // omits the element entirely instead of sending it blank.
                if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                {
                    // Substring(3) keeps what follows the country prefix of the looked-up ISO
                    // 3166-2 code, so "US-CA" is sent as "CA".
                    xRequest.Add(new XElement("ssl_state", Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).IsoCode.Substring(3)));
                }
                // Unlike the state, the country is always sent; the two-letter code is looked up
                // and its three-letter form is used, so "US" goes out as "USA".
                xRequest.Add(new XElement("ssl_country", Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha3Code));
                xRequest.Add(new XElement("ssl_avs_zip", request.BillingPostalCode));
                xRequest.Add(new XElement("ssl_email", request.BillingEmail));
                xRequest.Add(new XElement("ssl_phone", request.BillingPhone));
                xRequest.Add(new XElement("ssl_ship_to_company", request.ShippingCompany));
                xRequest.Add(new XElement("ssl_ship_to_first_name", request.ShippingFirstName));
                xRequest.Add(new XElement("ssl_ship_to_last_name", request.ShippingLastName));
                xRequest.Add(new XElement("ssl_ship_to_address1", request.ShippingStreet));
                xRequest.Add(new XElement("ssl_ship_to_address2", request.ShippingUnit));
                xRequest.Add(new XElement("ssl_ship_to_city", request.ShippingCity));
                if (!string.IsNullOrEmpty(request.ShippingSubdivisionCode))
                {
                    xRequest.Add(new XElement("ssl_ship_to_state", Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).IsoCode.Substring(3)));
                }
                xRequest.Add(new XElement("ssl_ship_to_country", Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(request.ShippingCountryCode).IsoAlpha3Code));
                xRequest.Add(new XElement("ssl_ship_to_zip", request.ShippingPostalCode));
                xRequest.Add(new XElement("ssl_ship_to_phone", request.ShippingPhone));

                // The serialized txn element is the whole POST body; the reply string must be XML
                // because XElement.Parse on the next line throws otherwise.
                string response = Fenrotor.Net.NetUtil.HttpWebPost(gatewayUrl, xRequest.ToString(), this.Timeout);

                // parseAuth reads the shared purchase fields and then the approval code a later
                // Capture needs.
                return parseAuth(XElement.Parse(response));
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; no transaction ID or detailed response is
                // set on this path.
                return new AuthorizationResponse
                {
                    ResponseCode = ResponseCodeType.Exception,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// 调用购买请求并返回响应数据。
        /// </summary>
        /// <param name="request">购买请求数据。</param>
        /// <returns>购买响应数据。</returns>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            try
            {
                XElement xRequest = new XElement("txn");
                xRequest.Add(new XElement("ssl_merchant_id", accountID));
                xRequest.Add(new XElement("ssl_user_id", userID));
                xRequest.Add(new XElement("ssl_pin", pin));
                // Apart from this transaction type and the parse method used, the request built
                // here matches Authorize field for field. A change to one builder normally needs
                // the same change in the other.
                xRequest.Add(new XElement("ssl_transaction_type", "ccsale"));
                xRequest.Add(new XElement("ssl_show_form", "false"));
                string ccNumber = request.CreditCardNumber.Replace(" ", "");
                xRequest.Add(new XElement("ssl_amount", Math.Round(request.Amount, 2).ToString("F", System.Globalization.CultureInfo.InvariantCulture)));
                xRequest.Add(new XElement("ssl_result_format", "XML"));
                xRequest.Add(new XElement("ssl_card_number", ccNumber));
                xRequest.Add(new XElement("ssl_invoice_number", string.IsNullOrEmpty(request.PurchaseOrderNumber) ? ccNumber.Remove(0, ccNumber.Length - 4) : request.PurchaseOrderNumber));
                xRequest.Add(new XElement("ssl_exp_date", request.ExpiryMonth.Value.ToString("D2") + request.ExpiryYear.Value.ToString().Substring(2)));
                xRequest.Add(new XElement("ssl_cvv2cvc2", request.Cvv));
                xRequest.Add(new XElement("ssl_cvv2cvc2_indicator", "1"));
                xRequest.Add(new XElement("ssl_description", request.Description));

                xRequest.Add(new XElement("ssl_customer_code", request.OrderID));
                xRequest.Add(new XElement("ssl_company", request.BillingCompany));
                xRequest.Add(new XElement("ssl_first_name", request.BillingFirstName));
                xRequest.Add(new XElement("ssl_last_name", request.BillingLastName));
                xRequest.Add(new XElement("ssl_avs_address", request.BillingStreet));
                xRequest.Add(new XElement("ssl_address2", request.BillingUnit));
                xRequest.Add(new XElement("ssl_city", request.BillingCity));
                if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                {
                    xRequest.Add(new XElement("ssl_state", Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).IsoCode.Substring(3)));
                }
                xRequest.Add(new XElement("ssl_country", Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha3Code));
                xRequest.Add(new XElement("ssl_avs_zip", request.BillingPostalCode));
                xRequest.Add(new XElement("ssl_email", request.BillingEmail));
                xRequest.Add(new XElement("ssl_phone", request.BillingPhone));
                xRequest.Add(new XElement("ssl_ship_to_company", request.ShippingCompany));
                xRequest.Add(new XElement("ssl_ship_to_first_name", request.ShippingFirstName));
                xRequest.Add(new XElement("ssl_ship_to_last_name", request.ShippingLastName));
                xRequest.Add(new XElement("ssl_ship_to_address1", request.ShippingStreet));
                xRequest.Add(new XElement("ssl_ship_to_address2", request.ShippingUnit));
                xRequest.Add(new XElement("ssl_ship_to_city", request.ShippingCity));
                if (!string.IsNullOrEmpty(request.ShippingSubdivisionCode))
                {
                    xRequest.Add(new XElement("ssl_ship_to_state", Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).IsoCode.Substring(3)));
                }
                xRequest.Add(new XElement("ssl_ship_to_country", Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(request.ShippingCountryCode).IsoAlpha3Code));
                xRequest.Add(new XElement("ssl_ship_to_zip", request.ShippingPostalCode));
                xRequest.Add(new XElement("ssl_ship_to_phone", request.ShippingPhone));

                string response = Fenrotor.Net.NetUtil.HttpWebPost(gatewayUrl, xRequest.ToString(), this.Timeout);

                // Unlike parseAuth, parsePurchase also fills the AVS and CVV results and needs no
                // approval code in the reply.
                return parsePurchase(XElement.Parse(response));
            }
            catch (Exception ex)
            {
                return new PurchaseResponse
                {
                    ResponseCode = ResponseCodeType.Exception,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// 调用拨款请求并返回响应数据。
        /// </summary>
        /// <param name="request">拨款请求数据。</param>
        /// <returns>拨款响应数据。</returns>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            try
            {
                XElement xRequest = new XElement("txn");
                xRequest.Add(new XElement("ssl_merchant_id", accountID));
                xRequest.Add(new XElement("ssl_user_id", userID));
                xRequest.Add(new XElement("ssl_pin", pin));
                // Completes an earlier authorization identified by the approval code below; the
                // amount sent here is rounded and formatted the same way as in Authorize.
                xRequest.Add(new XElement("ssl_transaction_type", "cccomplete"));
                xRequest.Add(new XElement("ssl_show_form", "false"));

                xRequest.Add(new XElement("ssl_amount", Math.Round(request.Amount, 2).ToString("F", System.Globalization.CultureInfo.InvariantCulture)));
                xRequest.Add(new XElement("ssl_result_format", "XML"));
                // AuthorizationCode is expected to hold the approval code that parseAuth read from
                // the authorization reply.
                xRequest.Add(new XElement("ssl_approval_code", request.AuthorizationCode));

                // Card number and expiry are optional here and travel together: when the number is
                // null or empty neither element is sent, and when it is present the expiry values
                // must be non-null.
                if (!string.IsNullOrEmpty(request.CreditCardNumber))
                {
                    xRequest.Add(new XElement("ssl_card_number", request.CreditCardNumber.Replace(" ", "")));
                    xRequest.Add(new XElement("ssl_exp_date", request.ExpiryMonth.Value.ToString("D2") + request.ExpiryYear.Value.ToString().Substring(2)));
                }

                // Only billing address and postal fields are sent for a capture, with no name,
                // email, phone or shipping data.
                xRequest.Add(new XElement("ssl_avs_address", request.BillingStreet));
                xRequest.Add(new XElement("ssl_address2", request.BillingUnit));
                xRequest.Add(new XElement("ssl_city", request.BillingCity));
                if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                {
                    xRequest.Add(new XElement("ssl_state", Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).IsoCode.Substring(3)));
                }
                xRequest.Add(new XElement("ssl_country", Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha3Code));
                xRequest.Add(new XElement("ssl_avs_zip", request.BillingPostalCode));

                string response = Fenrotor.Net.NetUtil.HttpWebPost(gatewayUrl, xRequest.ToString(), this.Timeout);

                // parseCapture reads result, message and transaction ID but no AVS or CVV codes.
                return parseCapture(XElement.Parse(response));
            }
            catch (Exception ex)
            {
                return new CaptureResponse
                {
                    ResponseCode = ResponseCodeType.Exception,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// 调用退款请求并返回响应数据。
        /// </summary>
        /// <param name="request">退款请求数据。</param>
        /// <returns>退款响应数据。</returns>
        public override RefundResponse Refund(RefundRequest request)
        {
            try
            {
                XElement xRequest = new XElement("txn");
                xRequest.Add(new XElement("ssl_merchant_id", accountID));
                xRequest.Add(new XElement("ssl_user_id", userID));
                xRequest.Add(new XElement("ssl_pin", pin));
                // A credit carries no transaction ID or approval code; only the amount, optional
                // card data and billing address are sent.
                xRequest.Add(new XElement("ssl_transaction_type", "cccredit"));
                xRequest.Add(new XElement("ssl_show_form", "false"));

                xRequest.Add(new XElement("ssl_amount", Math.Round(request.Amount, 2).ToString("F", System.Globalization.CultureInfo.InvariantCulture)));
                xRequest.Add(new XElement("ssl_result_format", "XML"));

                // Same rule as in Capture: the expiry is sent only together with a non-empty card
                // number.
                if (!string.IsNullOrEmpty(request.CreditCardNumber))
                {
                    xRequest.Add(new XElement("ssl_card_number", request.CreditCardNumber.Replace(" ", "")));
                    xRequest.Add(new XElement("ssl_exp_date", request.ExpiryMonth.Value.ToString("D2") + request.ExpiryYear.Value.ToString().Substring(2)));
                }

                xRequest.Add(new XElement("ssl_avs_address", request.BillingStreet));
                xRequest.Add(new XElement("ssl_address2", request.BillingUnit));
                xRequest.Add(new XElement("ssl_city", request.BillingCity));
                if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                {
                    xRequest.Add(new XElement("ssl_state", Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).IsoCode.Substring(3)));
                }
                xRequest.Add(new XElement("ssl_country", Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha3Code));
                xRequest.Add(new XElement("ssl_avs_zip", request.BillingPostalCode));

                string response = Fenrotor.Net.NetUtil.HttpWebPost(gatewayUrl, xRequest.ToString(), this.Timeout);

                // parseRefund follows the same three-way shape as parseCapture.
                return parseRefund(XElement.Parse(response));
            }
            catch (Exception ex)
            {
                return new RefundResponse
                {
                    ResponseCode = ResponseCodeType.Exception,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// 调用作废请求并返回响应数据。
        /// </summary>
        /// <param name="request">作废请求数据。</param>
        /// <returns>作废响应数据。</returns>
        public override VoidResponse Void(VoidRequest request)
        {
            try
            {
                XElement xRequest = new XElement("txn");
                xRequest.Add(new XElement("ssl_merchant_id", accountID));
                xRequest.Add(new XElement("ssl_user_id", userID));
                xRequest.Add(new XElement("ssl_pin", pin));
                xRequest.Add(new XElement("ssl_transaction_type", "ccvoid"));
                xRequest.Add(new XElement("ssl_show_form", "false"));

                xRequest.Add(new XElement("ssl_result_format", "XML"));
                // The transaction ID, typically taken from an earlier response's TransactionID, is
                // the only request-specific element a void sends.
                xRequest.Add(new XElement("ssl_txn_id", request.TransactionID));

                string response = Fenrotor.Net.NetUtil.HttpWebPost(gatewayUrl, xRequest.ToString(), this.Timeout);

                return parseVoid(XElement.Parse(response));
            }
            catch (Exception ex)
            {
                return new VoidResponse
                {
                    ResponseCode = ResponseCodeType.Exception,
                    Message = ex.Message
                };
            }
        }
        #endregion
        #region Parse

        /// <summary>
        /// Maps ssl_result for a transaction that ran: exactly "0" is Success, and any other text,
        /// including an empty value, is Failure.
        /// </summary>
        private ResponseCodeType getTxnBasicResultCode(string result)
        {
            if (result == "0")
            {
                return ResponseCodeType.Success;
            }
            else
            {
                return ResponseCodeType.Failure;
            }
        }

        /// <summary>
        /// Maps the CVV reply letter: "M" is Success, "N" is Failure, and the listed letters, any
        /// other value and null all fall to Unknown.
        /// </summary>
        private CvvResponseCodeType getCcvResultCode(string cvv)
        {
            switch (cvv)
            {
                case "M":
                    return CvvResponseCodeType.Success;
                case "N":
                    return CvvResponseCodeType.Failure;
                case "P":
                case "S":
                case "U":
                default:
                    return CvvResponseCodeType.Unknown;
            }
        }

        /// <summary>
        /// Maps the AVS reply letter onto five outcomes. For example, "Y" gives Success, "A" gives
        /// StreetMatch only, "Z" gives PostalCodeMatch only, "N" gives Failure, and unlisted
        /// letters or null give Unavailable.
        /// </summary>
        private AvsResponseCodeType getAvsResultCode(string avs)
        {
            switch (avs)
            {
                case "A":
                case "B":
                    return AvsResponseCodeType.StreetMatch;
                case "C":
                case "F":
                case "N":
                    return AvsResponseCodeType.Failure;
                case "D":
                case "M":
                case "X":
                case "Y":
                    return AvsResponseCodeType.Success;
                case "E":
                case "G":
                case "I":
                case "O":
                case "R":
                case "S":
                case "U":
                    return AvsResponseCodeType.Unavailable;
                case "P":
                case "W":
                case "Z":
                    return AvsResponseCodeType.PostalCodeMatch;
                default:
                    return AvsResponseCodeType.Unavailable;
            }
        }

        /// <summary>
        /// Maps a numeric errorCode. Values below 5000, and exactly 6038 or 6042, give Error, and
        /// all others give Failure: 4000 gives Error, 5000 gives Failure, and 6042 gives Error.
        /// Non-numeric text makes int.Parse throw, which surfaces as the caller's Exception
        /// response.
        /// </summary>
        private ResponseCodeType getResultCode(string result)
        {
            int value = int.Parse(result);
            if (value < 5000 || value == 6038 || value == 6042)
            {
                return ResponseCodeType.Error;
            }
            else
            {
                return ResponseCodeType.Failure;
            }
        }

        /// <summary>
        /// Reuses parsePurchase for the shared fields, then reads ssl_approval_code
        /// unconditionally. Element returns null when that child is absent, so a reply without it
        /// makes .Value throw and the caller returns an Exception response.
        /// </summary>
        private AuthorizationResponse parseAuth(XElement xResponse)
        {
            var response = new AuthorizationResponse(parsePurchase(xResponse));
            response.AuthorizationCode = xResponse.Element("ssl_approval_code").Value;
            return response;
        }

        /// <summary>
        /// Fills a purchase response from the reply root. errorCode is checked before ssl_result,
        /// so a reply containing both is treated as a gateway error.
        /// </summary>
        private PurchaseResponse parsePurchase(XElement xResponse)
        {
            PurchaseResponse response = new PurchaseResponse();

            if (xResponse.Element("errorCode") != null)     // Connection problem etc.
            {
                // This error branch sets only the code and message; the transaction ID, AVS and
                // CVV fields keep their defaults.
                response.ResponseCode = getResultCode(xResponse.Element("errorCode").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
            }
            else if (xResponse.Element("ssl_result") != null)     // endpoint executed
            {
                // Each of these elements must exist in a reply that has ssl_result; any missing
                // one makes .Value throw into the caller's catch.
                response.ResponseCode = getTxnBasicResultCode(xResponse.Element("ssl_result").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
                response.TransactionID = xResponse.Element("ssl_txn_id").Value;
                // Only purchase and authorization replies are read for AVS and CVV results; the
                // other parse methods skip these elements.
                response.AvsResponseCode = getAvsResultCode(xResponse.Element("ssl_avs_response").Value);
                response.CvvResponseCode = getCcvResultCode(xResponse.Element("ssl_cvv2_response").Value);
            }
            else                                              // Other : can't parse.
            {
                // Neither known element exists, so the code is Error with no message; the raw
                // reply is still kept below.
                response.ResponseCode = ResponseCodeType.Error;
            }

            // Runs on every branch, so the full reply is attached even when it could not be
            // interpreted.
            response.DetailedResponse = getXmlStr(xResponse);
            return response;
        }

        /// <summary>
        /// Same three-way check as parsePurchase, limited to result, message and transaction ID.
        /// </summary>
        private CaptureResponse parseCapture(XElement xResponse)
        {
            CaptureResponse response = new CaptureResponse();

            if (xResponse.Element("errorCode") != null)     // Connection problem etc.
            {
                response.ResponseCode = getResultCode(xResponse.Element("errorCode").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
            }
            else if (xResponse.Element("ssl_result") != null)     // endpoint executed
            {
                response.ResponseCode = getTxnBasicResultCode(xResponse.Element("ssl_result").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
                response.TransactionID = xResponse.Element("ssl_txn_id").Value;
            }
            else                                              // Other : can't parse.
            {
                response.ResponseCode = ResponseCodeType.Error;
            }

            response.DetailedResponse = getXmlStr(xResponse);
            return response;
        }

        /// <summary>
        /// Same shape as parseCapture; a void reply yields its result, message and transaction ID.
        /// </summary>
        private VoidResponse parseVoid(XElement xResponse)
        {
            VoidResponse response = new VoidResponse();

            if (xResponse.Element("errorCode") != null)     // Connection problem etc.
            {
                response.ResponseCode = getResultCode(xResponse.Element("errorCode").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
            }
            else if (xResponse.Element("ssl_result") != null)     // endpoint executed
            {
                response.ResponseCode = getTxnBasicResultCode(xResponse.Element("ssl_result").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
                response.TransactionID = xResponse.Element("ssl_txn_id").Value;
            }
            else                                              // Other : can't parse.
            {
                response.ResponseCode = ResponseCodeType.Error;
            }

            response.DetailedResponse = getXmlStr(xResponse);
            return response;
        }

        /// <summary>
        /// Same shape as parseCapture, applied to the credit reply.
        /// </summary>
        private RefundResponse parseRefund(XElement xResponse)
        {
            RefundResponse response = new RefundResponse();

            if (xResponse.Element("errorCode") != null)     // Connection problem etc.
            {
                response.ResponseCode = getResultCode(xResponse.Element("errorCode").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
            }
            else if (xResponse.Element("ssl_result") != null)     // endpoint executed
            {
                response.ResponseCode = getTxnBasicResultCode(xResponse.Element("ssl_result").Value);
                response.Message = xResponse.Element("ssl_result_message").Value;
                response.TransactionID = xResponse.Element("ssl_txn_id").Value;
            }
            else                                              // Other : can't parse.
            {
                response.ResponseCode = ResponseCodeType.Error;
            }

            response.DetailedResponse = getXmlStr(xResponse);
            return response;
        }

        /// <summary>
        /// Wraps the reply root in a DETAILED_RESPONSE element and serializes it, so
        /// DetailedResponse holds the whole gateway reply as XML text.
        /// </summary>
        private string getXmlStr(XElement xResponse)
        {
            return new XElement("DETAILED_RESPONSE", xResponse).ToString();
        }
        #endregion
    }
}
