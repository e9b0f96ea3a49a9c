/*
 * Adapts the Moneris payment library to the gateway's Processor contract, turning each generic
 * request into a Moneris transaction object, posting it, and mapping the returned Receipt back
 * into a generic response. The constructor fixes the host, store ID and API token that every later
 * call reuses, so one instance serves either the test or the production host. Authorize and
 * Purchase build the richest requests (billing, shipping, AVS and CVD data), while Capture, Void
 * and Refund refer back to an earlier transaction by order ID and transaction ID. Each receipt
 * passes through a moneris2* mapper that classifies the numeric response code through
 * interpretResponse and keeps the raw receipt fields as an XML string. Network and library
 * exceptions raised inside each call's try block come back as an Error response instead of being
 * thrown.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Moneris;
using Fenrotor.Globalization;

namespace Fenrotor.Gateway.Moneris
{
    /// <summary>
    /// Holds no per-call state beyond the four fields set in the constructor, so the same instance
    /// can serve several requests in a row.
    /// </summary>
    public class MonerisProcessor : Processor
    {
        /// <summary>
        /// Only decides which host is chosen in the constructor; nothing else reads it afterwards.
        /// </summary>
        private bool _testMode;
        /// <summary>
        /// Passed to every HttpsPostRequest; it is either the test or the production host constant.
        /// </summary>
        private string _host;
        private string _storeID;
        private string _apiToken;

        public MonerisProcessor(bool testMode, string storeID, string apiToken)
        {
            // These empty defaults are overwritten further down, so they only matter if code is
            // later inserted before those assignments.
            _host = "";
            _storeID = "";
            _apiToken = "";

            // Invoice is not among these flags, yet Invoice is still overridden below and answers
            // Approved without contacting Moneris.
            SupportedMethods = SupportedMethodFlag.Authorize | SupportedMethodFlag.Purchase | SupportedMethodFlag.Capture | SupportedMethodFlag.Refund | SupportedMethodFlag.Void;

            _testMode = testMode;

            if (_testMode)
            {
                // Which Moneris host a given credential set works against depends on this flag, so
                // test credentials need testMode true.
                _host = Constants.MonerisHostTest;
            }
            else
            {
                _host = Constants.MonerisHostProduction;
            }

            _storeID = storeID;
            _apiToken = apiToken;
            
            // Tell .NET which SSL/TLS protocols to use when sending messages
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Maps the gateway's channel enum to the Moneris channel string; each of the five listed
        /// channels has a fixed constant.
        /// </summary>
        private string toMonerisPaymentChannel(PaymentChannelType n)
        {
            switch (n)
            {
                case PaymentChannelType.Telephone:
                    return Constants.MonerisPaymentChannelPhone;
                case PaymentChannelType.Fax:
                    return Constants.MonerisPaymentChannelFax;
                case PaymentChannelType.Mail:
                    return Constants.MonerisPaymentChannelMail;
                case PaymentChannelType.Internet:
                    return Constants.MonerisPaymentChannelWeb;
                case PaymentChannelType.Mobile:
                    return Constants.MonerisPaymentChannelMobile;
            }

            // Any other enum value, including an undefined cast integer, throws here; every caller
            // invokes this before its try block, so the exception reaches the caller rather than
            // becoming an Error response.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Builds AVS data from the billing address; callers only reach it when BillingStreet and
        /// BillingPostalCode are both non-empty, which keeps Regex.Match from receiving null.
        /// </summary>
        private AvsInfo fillAvsInfo(PurchaseRequest n)
        {
            AvsInfo ret = new AvsInfo();

            // The first capture group of the parser pattern is used as the street number and the
            // second as the street name.
            Match matchStreetNameAndNumber = Regex.Match(n.BillingStreet, Constants.RegexpStreetParser, RegexOptions.IgnoreCase);
            if (matchStreetNameAndNumber.Success)
            {
                ret.SetAvsStreetNumber(matchStreetNameAndNumber.Groups[1].Captures[0].Value);
                string street = matchStreetNameAndNumber.Groups[2].Captures[0].Value.Trim();
                // The unit is appended after the street name with a space, so a name of "Main St"
                // with unit "4B" is sent as "Main St 4B".
                if (!string.IsNullOrEmpty(n.BillingUnit))
                {
                    street += " " + n.BillingUnit;
                }
                ret.SetAvsStreetName(street);
            }
            // The postal code is set even when the street pattern fails to match, so AVS then
            // carries a postal code but no street number or name.
            ret.SetAvsZipCode(n.BillingPostalCode);

            return ret;
        }

        /// <summary>
        /// Lets Authorize share the purchase AVS logic; overload resolution picks this version for
        /// an AuthorizationRequest, and the cast relies on that type converting to PurchaseRequest.
        /// </summary>
        private AvsInfo fillAvsInfo(AuthorizationRequest n)
        {
            return fillAvsInfo((PurchaseRequest)n);
        }

        /// <summary>
        /// Turns a purchase-style receipt into a PurchaseResponse; a null receipt yields a response
        /// with every property left at its default.
        /// </summary>
        private PurchaseResponse moneris2Purchase(Receipt n)
        {
            PurchaseResponse ret = new PurchaseResponse();
            if (null != n) 
            {
                // The response code string is classified by interpretResponse, while Message,
                // ReferenceID and TransactionID are copied straight from the receipt.
                ret.ResponseCode = interpretResponse(n.GetResponseCode());
                ret.Message = n.GetMessage();
                ret.ReferenceID = n.GetReferenceNum();
                ret.TransactionID = n.GetTxnNumber();
                string cvdResponse = n.GetCvdResultCode();
                // The whole CVD result string is compared, so only these exact single-character
                // values count as Match; a null or unlisted value ends up NotAvailable.
                if ("1" == cvdResponse || "M" == cvdResponse || "S" == cvdResponse || "Y" == cvdResponse)
                {
                    ret.CvvResponseCode = CvvResponseCodeType.Match;
                }
                else if ("2" == cvdResponse || "N" == cvdResponse || "U" == cvdResponse || "P" == cvdResponse)
                {
                    ret.CvvResponseCode = CvvResponseCodeType.NoMatch;
                }
                else
                {
                    ret.CvvResponseCode = CvvResponseCodeType.NotAvailable;
                }

                string avsResponse = n.GetAvsResultCode();
                // AVS letters are grouped as follows: Y is Match, A, B and X are Partial, Z
                // and W are ResponseOk, and N, R and S are No. Any other value falls through to
                // ResponseBusinessError.
                if ("Y" == avsResponse)
                {
                    ret.AvsResponseCode = AvsResponseCodeType.Match;
                }
                else if ("A" == avsResponse || "B" == avsResponse || "X" == avsResponse)
                {
                    ret.AvsResponseCode = AvsResponseCodeType.Partial;
                }
                else if ("Z" == avsResponse || "W" == avsResponse)
                {
                    ret.AvsResponseCode = AvsResponseCodeType.PostalCodeMatchOnly;
                }
                else if ("N" == avsResponse || "R" == avsResponse || "S" == avsResponse)
                {
                    ret.AvsResponseCode = AvsResponseCodeType.No;
                }
                else
                {
                    ret.AvsResponseCode = AvsResponseCodeType.NotAvailable;
                }

                // Every receipt getter is kept as a child element so callers can inspect raw
                // Moneris data; LINQ to XML leaves an element empty when its getter returns null.
                XElement responseXml = new XElement("moneris_response");
                responseXml.Add(new XElement("AuthCode", n.GetAuthCode()));
                responseXml.Add(new XElement("AvsResultCode", n.GetAvsResultCode()));
                responseXml.Add(new XElement("BankTotals", n.GetBankTotals()));
                responseXml.Add(new XElement("CardType", n.GetCardType()));
                responseXml.Add(new XElement("Complete", n.GetComplete()));
                responseXml.Add(new XElement("CvdResultCode", n.GetCvdResultCode()));
                responseXml.Add(new XElement("ISO", n.GetISO()));
                responseXml.Add(new XElement("Message", n.GetMessage()));
                responseXml.Add(new XElement("ReceiptId", n.GetReceiptId()));
                responseXml.Add(new XElement("RecurSuccess", n.GetRecurSuccess()));
                responseXml.Add(new XElement("ReferenceNum", n.GetReferenceNum()));
                responseXml.Add(new XElement("ResponseCode", n.GetResponseCode()));
                responseXml.Add(new XElement("Ticket", n.GetTicket()));
                responseXml.Add(new XElement("TimedOut", n.GetTimedOut()));
                responseXml.Add(new XElement("TransAmount", n.GetTransAmount()));
                responseXml.Add(new XElement("TransDate", n.GetTransDate()));
                responseXml.Add(new XElement("TransTime", n.GetTransTime()));
                responseXml.Add(new XElement("TransType", n.GetTransType()));
                responseXml.Add(new XElement("TxnNumber", n.GetTxnNumber()));
                // The XML is stored as text, so consumers must parse DetailedResponse again to
                // read individual fields.
                ret.DetailedResponse = responseXml.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Reuses the purchase mapping for the shared fields and adds only the authorization code,
        /// which Capture later needs together with the transaction ID.
        /// </summary>
        private AuthorizationResponse moneris2Auth(Receipt n)
        {
            AuthorizationResponse ret = new AuthorizationResponse(moneris2Purchase(n));

            ret.AuthorizationCode = n.GetAuthCode();

            return ret;
        }

        /// <summary>
        /// Classifies the numeric Moneris response code by range: for example "27" gives Approved,
        /// "50" Declined, "150" GatewayError, "799" Declined and "800" GatewayError.
        /// </summary>
        private ResponseCodeType interpretResponse(string code)
        {
            try
            {
                // Int32.Parse throws for a missing code and for text that is not a number, such as
                // "null", so both fall through to Error.
                int numberCode = Int32.Parse(code);

                // Any parsed value below 50 counts as approved, including negative numbers, since
                // Int32.Parse accepts a leading minus sign.
                if (numberCode < 50)
                {
                    return ResponseCodeType.Approved;
                }

                if (numberCode < 150)
                {
                    return ResponseCodeType.Declined;
                }

                // Exactly 150 is singled out between two Declined ranges; 149 and 151 both come
                // out Declined.
                if (numberCode == 150)
                {
                    return ResponseCodeType.GatewayError;
                }

                if (numberCode < 800)
                {
                    return ResponseCodeType.Declined;
                }

                // Reached for 800 and everything above, up to Int32.MaxValue; values beyond the
                // Int32 range make Parse throw and land in the catch instead.
                return ResponseCodeType.GatewayError;

            }
            catch
            {
                // The bare catch turns every parse failure into Error, so a missing code never
                // surfaces as an exception.
                return ResponseCodeType.Error;
            }
        }

        /// <summary>
        /// Same shape as the purchase mapper but without CVD or AVS classification, and the XML
        /// leaves out the AvsResultCode and CvdResultCode elements.
        /// </summary>
        private CaptureResponse moneris2Capture(Receipt n)
        {
            CaptureResponse ret = new CaptureResponse();
            if (null != n)
            {
                ret.ResponseCode = interpretResponse(n.GetResponseCode());
                ret.Message = n.GetMessage();
                ret.ReferenceID = n.GetReferenceNum();
                ret.TransactionID = n.GetTxnNumber();

                XElement responseXml = new XElement("moneris_response");
                responseXml.Add(new XElement("AuthCode", n.GetAuthCode()));
                responseXml.Add(new XElement("BankTotals", n.GetBankTotals()));
                responseXml.Add(new XElement("CardType", n.GetCardType()));
                responseXml.Add(new XElement("Complete", n.GetComplete()));
                responseXml.Add(new XElement("ISO", n.GetISO()));
                responseXml.Add(new XElement("Message", n.GetMessage()));
                responseXml.Add(new XElement("ReceiptId", n.GetReceiptId()));
                responseXml.Add(new XElement("RecurSuccess", n.GetRecurSuccess()));
                responseXml.Add(new XElement("ReferenceNum", n.GetReferenceNum()));
                responseXml.Add(new XElement("ResponseCode", n.GetResponseCode()));
                responseXml.Add(new XElement("Ticket", n.GetTicket()));
                responseXml.Add(new XElement("TimedOut", n.GetTimedOut()));
                responseXml.Add(new XElement("TransAmount", n.GetTransAmount()));
                responseXml.Add(new XElement("TransDate", n.GetTransDate()));
                responseXml.Add(new XElement("TransTime", n.GetTransTime()));
                responseXml.Add(new XElement("TransType", n.GetTransType()));
                responseXml.Add(new XElement("TxnNumber", n.GetTxnNumber()));
                ret.DetailedResponse = responseXml.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Maps a purchase-correction receipt; like the capture and refund mappers, it sets no AVS
        /// or CVV codes, so those stay at their defaults.
        /// </summary>
        private VoidResponse moneris2Void(Receipt n)
        {
            VoidResponse ret = new VoidResponse();
            if (null != n)
            {
                ret.ResponseCode = interpretResponse(n.GetResponseCode());
                ret.Message = n.GetMessage();
                ret.ReferenceID = n.GetReferenceNum();
                ret.TransactionID = n.GetTxnNumber();

                XElement responseXml = new XElement("moneris_response");
                responseXml.Add(new XElement("AuthCode", n.GetAuthCode()));
                responseXml.Add(new XElement("BankTotals", n.GetBankTotals()));
                responseXml.Add(new XElement("CardType", n.GetCardType()));
                responseXml.Add(new XElement("Complete", n.GetComplete()));
                responseXml.Add(new XElement("ISO", n.GetISO()));
                responseXml.Add(new XElement("Message", n.GetMessage()));
                responseXml.Add(new XElement("ReceiptId", n.GetReceiptId()));
                responseXml.Add(new XElement("RecurSuccess", n.GetRecurSuccess()));
                responseXml.Add(new XElement("ReferenceNum", n.GetReferenceNum()));
                responseXml.Add(new XElement("ResponseCode", n.GetResponseCode()));
                responseXml.Add(new XElement("Ticket", n.GetTicket()));
                responseXml.Add(new XElement("TimedOut", n.GetTimedOut()));
                responseXml.Add(new XElement("TransAmount", n.GetTransAmount()));
                responseXml.Add(new XElement("TransDate", n.GetTransDate()));
                responseXml.Add(new XElement("TransTime", n.GetTransTime()));
                responseXml.Add(new XElement("TransType", n.GetTransType()));
                responseXml.Add(new XElement("TxnNumber", n.GetTxnNumber()));
                ret.DetailedResponse = responseXml.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Maps a refund receipt the same way; a null receipt returns an empty RefundResponse
        /// rather than throwing.
        /// </summary>
        private RefundResponse moneris2Refund(Receipt n)
        {
            RefundResponse ret = new RefundResponse();
            if (null != n)
            {
                ret.ResponseCode = interpretResponse(n.GetResponseCode());
                ret.Message = n.GetMessage();
                ret.ReferenceID = n.GetReferenceNum();
                ret.TransactionID = n.GetTxnNumber();

                XElement responseXml = new XElement("moneris_response");
                responseXml.Add(new XElement("AuthCode", n.GetAuthCode()));
                responseXml.Add(new XElement("BankTotals", n.GetBankTotals()));
                responseXml.Add(new XElement("CardType", n.GetCardType()));
                responseXml.Add(new XElement("Complete", n.GetComplete()));
                responseXml.Add(new XElement("ISO", n.GetISO()));
                responseXml.Add(new XElement("Message", n.GetMessage()));
                responseXml.Add(new XElement("ReceiptId", n.GetReceiptId()));
                responseXml.Add(new XElement("RecurSuccess", n.GetRecurSuccess()));
                responseXml.Add(new XElement("ReferenceNum", n.GetReferenceNum()));
                responseXml.Add(new XElement("ResponseCode", n.GetResponseCode()));
                responseXml.Add(new XElement("Ticket", n.GetTicket()));
                responseXml.Add(new XElement("TimedOut", n.GetTimedOut()));
                responseXml.Add(new XElement("TransAmount", n.GetTransAmount()));
                responseXml.Add(new XElement("TransDate", n.GetTransDate()));
                responseXml.Add(new XElement("TransTime", n.GetTransTime()));
                responseXml.Add(new XElement("TransType", n.GetTransType()));
                responseXml.Add(new XElement("TxnNumber", n.GetTxnNumber()));
                ret.DetailedResponse = responseXml.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Sends nothing to Moneris and answers Approved, so callers must not read this as proof
        /// that any funds moved.
        /// </summary>
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            // Moneris does not support Invoice only, always returns success.
            return new InvoiceResponse()
            {
                ResponseCode = ResponseCodeType.Approved
            };
        }

        /// <summary>
        /// Builds a Moneris PreAuth; everything up to the try block runs unguarded, so a null
        /// ExpiryYear or ExpiryMonth, or an unknown channel, throws to the caller.
        /// </summary>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            // Expiry is sent as YYMM: year 2027 and month 3 give "27" + "03" = "2703"; a year with
            // fewer than two digits makes Substring throw.
            string expDate = request.ExpiryYear.Value.ToString();
            expDate = expDate.Substring(expDate.Length - 2, 2) + request.ExpiryMonth.Value.ToString("00");
            // Rounding to two places and formatting with the invariant culture always gives a dot
            // decimal separator, so 10.5 becomes "10.50" and 19.999 becomes "20.00" even under a
            // comma-decimal culture.
            PreAuth preAuth = new PreAuth(request.OrderID, request.CustomerID, Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture), request.CreditCardNumber, expDate, toMonerisPaymentChannel(request.PaymentChannel));

            if (!string.IsNullOrEmpty(request.BillingEmail))
            {
                preAuth.SetEmail(request.BillingEmail);
            }

            // Moneris uses subdivision names (not ISO codes).  They do not do any address validation so we will just use the full name.
            string billingSubdivisionName = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name;
            // Both names are looked up before the country checks below, so a subdivision code is
            // resolved even when its address block is later sent as blanks.
            string shippingSubdivisionName = string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name;

            // Moneris dll requires both of these to be set, so we fill them with empty strings if not provided.
            if (!string.IsNullOrEmpty(request.BillingCountryCode))
            {
                // Only the country code decides whether the real billing block is sent; the other
                // billing fields pass through as they are, and the last five arguments are always
                // empty strings.
                preAuth.SetBilling(request.BillingFirstName, request.BillingLastName, request.BillingCompany, request.BillingStreetSingleLine, request.BillingCity, billingSubdivisionName, request.BillingPostalCode, Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).Name, request.BillingPhone, "", "", "", "", "");
            }
            else
            {
                preAuth.SetBilling("", "", "", "", "", "", "", "", "", "", "", "", "", "");
            }

            // Moneris dll requires both of these to be set, so we fill them with empty strings if not provided.
            if (!string.IsNullOrEmpty(request.ShippingCountryCode))
            {
                preAuth.SetShipping(request.ShippingFirstName, request.ShippingLastName, request.ShippingCompany, request.ShippingStreetSingleLine, request.ShippingCity, shippingSubdivisionName, request.ShippingPostalCode, Country.GetCountryByIsoAlpha2Code(request.ShippingCountryCode).Name, request.ShippingPhone, "", "", "", "", "");
            }
            else
            {
                preAuth.SetShipping("", "", "", "", "", "", "", "", "", "", "", "", "", "");
            }

            // AVS is attached only when both street and postal code are present, which is also the
            // precondition fillAvsInfo relies on.
            if (!string.IsNullOrEmpty(request.BillingStreet) && !string.IsNullOrEmpty(request.BillingPostalCode))
            {
                preAuth.SetAvsInfo(fillAvsInfo(request));
            }

            // A CvdInfo object is always attached; indicator "1" goes with the supplied value, and
            // indicator "0" is sent with no value.
            CvdInfo monerisCvdInfo = new CvdInfo();
            if (!string.IsNullOrEmpty(request.Cvv))
            {
                monerisCvdInfo.SetCvdIndicator("1");
                monerisCvdInfo.SetCvdValue(request.Cvv);
            }
            else
            {
                monerisCvdInfo.SetCvdIndicator("0");
            }
            preAuth.SetCvdInfo(monerisCvdInfo);

            try
            {
                // Any exception from building the post request or reading its receipt, such as a
                // network failure, is caught below and returned as an Error response carrying the
                // exception message.
                var postRequest = new HttpsPostRequest(_host, _storeID, _apiToken, preAuth);
                return moneris2Auth(postRequest.GetReceipt());
            }
            catch (Exception e)
            {
                return new AuthorizationResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// Mirrors Authorize field for field but sends a Moneris Purchase and maps the receipt
        /// without adding an authorization code.
        /// </summary>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            string expDate = request.ExpiryYear.Value.ToString();
            expDate = expDate.Substring(expDate.Length - 2, 2) + request.ExpiryMonth.Value.ToString("00");
            // global:: is needed because inside this namespace, Moneris resolves to the enclosing
            // Fenrotor.Gateway.Moneris namespace, and a bare Purchase would name this method.
            global::Moneris.Purchase purch = new global::Moneris.Purchase(request.OrderID, request.CustomerID, Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture), request.CreditCardNumber, expDate, toMonerisPaymentChannel(request.PaymentChannel));
            if (!string.IsNullOrEmpty(request.BillingEmail))
            {
                purch.SetEmail(request.BillingEmail);
            }

            // Moneris uses subdivision names (not ISO codes).  They do not do any address validation so we will just use the full name.
            string billingSubdivisionName = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name;
            // Same subdivision-name lookup as in Authorize; an empty code becomes an empty name
            // instead of a lookup.
            string shippingSubdivisionName = string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name;

            // Moneris dll requires both of these to be set, so we fill them with empty strings if not provided.
            if (!string.IsNullOrEmpty(request.BillingCountryCode))
            {
                purch.SetBilling(request.BillingFirstName, request.BillingLastName, request.BillingCompany, request.BillingStreetSingleLine, request.BillingCity, billingSubdivisionName, request.BillingPostalCode, Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).Name, request.BillingPhone, "", "", "", "", "");
            }
            else
            {
                purch.SetBilling("", "", "", "", "", "", "", "", "", "", "", "", "", "");
            }

            // Moneris dll requires both of these to be set, so we fill them with empty strings if not provided.
            if (!string.IsNullOrEmpty(request.ShippingCountryCode))
            {
                purch.SetShipping(request.ShippingFirstName, request.ShippingLastName, request.ShippingCompany, request.ShippingStreetSingleLine, request.ShippingCity, shippingSubdivisionName, request.ShippingPostalCode, Country.GetCountryByIsoAlpha2Code(request.ShippingCountryCode).Name, request.ShippingPhone, "", "", "", "", "");
            }
            else
            {
                purch.SetShipping("", "", "", "", "", "", "", "", "", "", "", "", "", "");
            }

            // The same AVS precondition as in Authorize: without both values, no AVS block is
            // attached to the purchase.
            if (!string.IsNullOrEmpty(request.BillingStreet) && !string.IsNullOrEmpty(request.BillingPostalCode))
            {
                purch.SetAvsInfo(fillAvsInfo(request));
            }

            // CVD handling matches Authorize, so changes to CVV rules must be made in both
            // methods.
            CvdInfo monerisCvdInfo = new CvdInfo();
            if (!string.IsNullOrEmpty(request.Cvv))
            {
                monerisCvdInfo.SetCvdIndicator("1");
                monerisCvdInfo.SetCvdValue(request.Cvv);
            }
            else
            {
                monerisCvdInfo.SetCvdIndicator("0");
            }
            purch.SetCvdInfo(monerisCvdInfo);

            try
            {
                var postRequest = new HttpsPostRequest(_host, _storeID, _apiToken, purch);
                return moneris2Purchase(postRequest.GetReceipt());
            }
            catch (Exception e)
            {
                return new PurchaseResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// Completes an earlier authorization identified by OrderID and TransactionID; the amount
        /// goes through the same two-place invariant formatting and may differ from the authorized
        /// amount.
        /// </summary>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            // The Completion is built outside the try block, so an invalid payment channel throws
            // to the caller.
            Completion completion = new Completion(request.OrderID, Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture), request.TransactionID, toMonerisPaymentChannel(request.PaymentChannel));
            try
            {
                var postRequest = new HttpsPostRequest(_host, _storeID, _apiToken, completion);
                return moneris2Capture(postRequest.GetReceipt());
            }
            catch (Exception e)
            {
                return new CaptureResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// Corrects an earlier purchase by OrderID and TransactionID alone; no amount is sent, so
        /// the correction covers the referenced transaction as a whole.
        /// </summary>
        public override VoidResponse Void(VoidRequest request)
        {
            PurchaseCorrection preq = new PurchaseCorrection(request.OrderID, request.TransactionID, toMonerisPaymentChannel(request.PaymentChannel));
            try
            {
                var postRequest = new HttpsPostRequest(_host, _storeID, _apiToken, preq);
                return moneris2Void(postRequest.GetReceipt());
            }
            catch (Exception e)
            {
                return new VoidResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// Refunds against an earlier transaction; the amount uses the same rounding and formatting
        /// as Purchase, so 5 becomes "5.00".
        /// </summary>
        public override RefundResponse Refund(RefundRequest request)
        {
            // global:: keeps Refund pointing at the library type and not at this method, for the
            // same reason as in Purchase.
            global::Moneris.Refund refund = new global::Moneris.Refund(request.OrderID, Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture), request.TransactionID, toMonerisPaymentChannel(request.PaymentChannel));
            try
            {
                var postRequest = new HttpsPostRequest(_host, _storeID, _apiToken, refund);
                return moneris2Refund(postRequest.GetReceipt());
            }
            catch (Exception e)
            {
                return new RefundResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = e.Message
                };
            }
        }

    }
}
