/*
 * Connects the gateway's Processor contract to the Klarna Payments REST API, sending JSON built
 * with Json.NET in authenticated posts. Initialize opens a payment session and returns its client
 * token and one chosen payment category. Invoice places the order for the authorization named by
 * the request's PaymentNonce and returns a redirect URL. PostPurchase reports approval without any
 * call. Initialize and Invoice build the same address and order-line body, post it through
 * NetUtil.HttpWebPost with the credentials and timeout fixed at construction, and turn HTTP
 * failures into Declined or Error in the same way.
 */
using System;
using System.Linq;
using Fenrotor.Net;
using Fenrotor.Gateway;
using Newtonsoft.Json;
using System.IO;
using System.Xml.Linq;
using System.Net;
using System.Globalization;
using Fenrotor.Gateway.Klarna;

namespace Fenrotor.Gateway.Klarna
{
    /// <summary>
    /// SupportedMethods lists Initialize, Invoice and PostPurchase; the three fields below are set
    /// once in the constructor and read by every call.
    /// </summary>
    public class KlarnaPaymentsProcessor : Processor
    {
        /// <summary>
        /// Paths that begin with a slash are appended straight onto this value, so a trailing slash
        /// here would produce a doubled slash in every endpoint.
        /// </summary>
        private string gatewayUrl = "";
        /// <summary>
        /// Passed with the password as credentials on every NetUtil.HttpWebPost call.
        /// </summary>
        private string username = "";
        private string password = "";

        /// <summary>
        /// Supplies 30000 as the timeout that every post receives.
        /// </summary>
        public KlarnaPaymentsProcessor(string gatewayUrl, string username, string password)
            : this(gatewayUrl, username, password, 30000)
        {
            
        }

        public KlarnaPaymentsProcessor(string gatewayUrl, string username, string password, int timeout)
        {
            SupportedMethods = SupportedMethodFlag.Initialize | SupportedMethodFlag.Invoice | SupportedMethodFlag.PostPurchase;

            this.gatewayUrl = gatewayUrl;
            this.username = username;
            this.password = password;
            this.Timeout = timeout;
            // ServicePointManager.SecurityProtocol is process-wide, so this replaces the enabled
            // protocol set for every connection in the process, not just this processor's.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public override InitializeResponse Initialize(InitializeRequest request)
        {
            var response = new InitializeResponse();
            try
            {
                // Session creation endpoint; its response carries the client token and the payment
                // method categories read below.
                var endpoint = this.gatewayUrl + "/payments/v1/sessions";
                // Property names become the JSON field names. The currency comes from RegionInfo,
                // so a culture name such as "nb-NO" yields "NOK", and an invalid or neutral
                // culture throws and ends in Error. Region keeps the subdivision code after its
                // first three characters, so "NO-03" becomes "03"; a code shorter than three
                // characters throws. Amounts are multiplied by 100 and rounded half-to-even, so
                // 12.345 gives 1234.
                var postObj = new
                {
                    purchase_country = request.BillingCountryCode,
                    purchase_currency = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol,
                    locale = request.UICultureCode,
                    billing_address = new
                    {
                        given_name = request.BillingFirstName,
                        family_name = request.BillingLastName,
                        email = request.BillingEmail,
                        street_address = request.BillingStreet,
                        street_address2 = request.BillingUnit,
                        postal_code = request.BillingPostalCode,
                        city = request.BillingCity,
                        region = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3),
                        phone = request.BillingPhone,
                        country = request.BillingCountryCode
                    },
                    shipping_address = new
                    {
                        given_name = request.ShippingFirstName,
                        family_name = request.ShippingLastName,
                        email = request.ShippingEmail,
                        street_address = request.ShippingStreet,
                        street_address2 = request.ShippingUnit,
                        postal_code = request.ShippingPostalCode,
                        city = request.ShippingCity,
                        region = string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : request.ShippingSubdivisionCode.Substring(3),
                        phone = request.ShippingPhone,
                        country = request.ShippingCountryCode
                    },
                    order_amount = Math.Round(request.Amount * 100),
                    order_lines = request.OrderDetails.Select(sod =>
                    {
                        // Amount is the line total. unit_price is rounded up to whole minor units and
                        // total_discount_amount takes off what that adds, so 1000 over 3 gives 334
                        // each, less 2.
                        decimal total = Math.Round((sod.Amount + sod.TaxAmount) * 100);
                        // A Quantity of zero makes this division throw DivideByZeroException when
                        // the lines are enumerated, which the general catch reports as Error.
                        decimal unitPrice = Math.Ceiling(total / sod.Quantity);
                        return new
                        {
                            name = sod.Product,
                            quantity = sod.Quantity,
                            unit_price = unitPrice,
                            total_amount = total,
                            total_discount_amount = unitPrice * sod.Quantity - total
                        };
                    })
                    .Concat(new[] {
                        new {
                            // Handling plus its tax is appended after the order details as one
                            // fixed line with no discount; it is sent even when both amounts are
                            // zero.
                            name = "Pakningskostnad",
                            quantity = 1,
                            unit_price = Math.Round((request.HandlingAmount + request.HandlingTaxAmount) * 100),
                            total_amount = Math.Round((request.HandlingAmount + request.HandlingTaxAmount) * 100),
                            total_discount_amount = 0m
                        }
                    }).Concat(new[]{
                        new {
                            // Shipping plus its tax is always the last order line, built the same
                            // way as the handling line.
                            name = "Forsendelse",
                            quantity = 1,
                            unit_price = Math.Round((request.ShippingAmount + request.ShippingTaxAmount) * 100),
                            total_amount = Math.Round((request.ShippingAmount + request.ShippingTaxAmount) * 100),
                            total_discount_amount = 0m
                        }
                    })
                };

                // Select and Concat are lazy, so the per-line arithmetic above actually runs here
                // during serialization, still inside the try.
                var result = NetUtil.HttpWebPost(username, password, "", endpoint, JsonConvert.SerializeObject(postObj), Timeout, "application/json");
                // Template that only tells Json.NET which fields to read; fields absent from the
                // reply stay null.
                var tokenDef = new { client_token = "", payment_method_categories = new[] { new { asset_urls = new { descriptive = "", standard = "" }, identifier = "", name = "" } }, session_id = "" };
                var tokenObj = JsonConvert.DeserializeAnonymousType(result, tokenDef);

                // Reaching here means the post returned without a WebException and the body
                // parsed, so the session counts as approved.
                response.ResponseCode = ResponseCodeType.Approved;
                response.Token = tokenObj.client_token;

                // Picks one category: pay_later wins and stops the loop, invoice replaces slice_it
                // or nothing, and slice_it is taken only if nothing is chosen yet. For slice_it
                // then invoice the result is invoice; for invoice then slice_it it stays invoice;
                // if no listed identifier appears, PaymentType is left unset.
                foreach (var pmc in tokenObj.payment_method_categories)
                {
                    if (pmc.identifier == "pay_later")
                    {
                        response.PaymentType = pmc.identifier;
                        break;
                    }
                    else if (pmc.identifier == "invoice")
                    {
                        if (response.PaymentType == "slice_it" || string.IsNullOrEmpty(response.PaymentType))
                        {
                            response.PaymentType = pmc.identifier;
                            continue;
                        }
                    }
                    else if (pmc.identifier == "slice_it" && string.IsNullOrEmpty(response.PaymentType))
                    {
                        response.PaymentType = pmc.identifier;
                    }
                }
                // The raw JSON becomes the text content of an object element, so XML special
                // characters in it are escaped in DetailedResponse.
                var detailedResponse = new XElement("object", result);
                response.DetailedResponse = detailedResponse.ToString();
            }
            catch (WebException ex)
            {
                // No response object means no HTTP reply was received, so there is no body to read
                // and no message is set.
                if (ex.Response == null)
                {
                    response.ResponseCode = ResponseCodeType.Error;
                }
                else
                {
                    string message = "";
                    using (var sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        message = sr.ReadToEnd();
                    }

                    // Any HTTP reply that ended in a WebException counts as Declined, whatever its
                    // status code.
                    response.ResponseCode = ResponseCodeType.Declined;
                    var def = new { error_code = "", error_message = "", error_messages = new[] { "" } };
                    var objError = JsonConvert.DeserializeAnonymousType(message, def);
                    // The first entry of error_messages is preferred, with error_code as the
                    // fallback; the null check covers a body that deserializes to no object.
                    if (objError != null)
                        response.Message = objError.error_messages != null && objError.error_messages.Length > 0 ? objError.error_messages[0] : objError.error_code;

                    var detailedResponse = new XElement("object", message);
                    response.DetailedResponse = detailedResponse.ToString();
                }
            }
            catch (Exception ex)
            {
                // Everything else, including bad culture codes, short subdivision codes and zero
                // quantities, is reported as Error with the exception text.
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Turns an authorization into an order; the request must carry the same address and amount
        /// data as Initialize plus PaymentNonce and SuccessReturnUrl.
        /// </summary>
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            var response = new InvoiceResponse();
            try
            {
                // PaymentNonce forms the path segment between authorizations and order.
                var endpoint = this.gatewayUrl + "/payments/v1/authorizations/" + request.PaymentNonce + "/order";
                // Same body as Initialize apart from merchant_urls, whose confirmation entry is
                // the success return URL.
                var postObj = new
                {
                    purchase_country = request.BillingCountryCode,
                    purchase_currency = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol,
                    locale = request.UICultureCode,
                    billing_address = new
                    {
                        given_name = request.BillingFirstName,
                        family_name = request.BillingLastName,
                        email = request.BillingEmail,
                        street_address = request.BillingStreet,
                        street_address2 = request.BillingUnit,
                        postal_code = request.BillingPostalCode,
                        city = request.BillingCity,
                        region = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3),
                        phone = request.BillingPhone,
                        country = request.BillingCountryCode
                    },
                    shipping_address = new
                    {
                        given_name = request.ShippingFirstName,
                        family_name = request.ShippingLastName,
                        email = request.ShippingEmail,
                        street_address = request.ShippingStreet,
                        street_address2 = request.ShippingUnit,
                        postal_code = request.ShippingPostalCode,
                        city = request.ShippingCity,
                        region = string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : request.ShippingSubdivisionCode.Substring(3),
                        phone = request.ShippingPhone,
                        country = request.ShippingCountryCode
                    },
                    order_amount = Math.Round(request.Amount * 100),
                    order_lines = request.OrderDetails.Select(sod =>
                    {
                        // Same line arithmetic as Initialize: a total of 999 over 2 units gives
                        // 500 each with a discount of 1.
                        decimal total = Math.Round((sod.Amount + sod.TaxAmount) * 100);
                        decimal unitPrice = Math.Ceiling(total / sod.Quantity);
                        return new
                        {
                            name = sod.Product,
                            quantity = sod.Quantity,
                            unit_price = unitPrice,
                            total_amount = total,
                            total_discount_amount = unitPrice * sod.Quantity - total
                        };
                    })
                    .Concat(new[] {
                        new {
                            // Handling and shipping lines match those in Initialize, in the same
                            // order.
                            name = "Pakningskostnad",
                            quantity = 1,
                            unit_price = Math.Round((request.HandlingAmount + request.HandlingTaxAmount) * 100),
                            total_amount = Math.Round((request.HandlingAmount + request.HandlingTaxAmount) * 100),
                            total_discount_amount = 0m
                        }
                    }).Concat(new[]{
                        new {
                            name = "Forsendelse",
                            quantity = 1,
                            unit_price = Math.Round((request.ShippingAmount + request.ShippingTaxAmount) * 100),
                            total_amount = Math.Round((request.ShippingAmount + request.ShippingTaxAmount) * 100),
                            total_discount_amount = 0m
                        }
                    }),
                    merchant_urls = new
                    {
                        confirmation = request.SuccessReturnUrl
                    }
                };

                // Timeout, credentials and content type are the same as for session creation.
                var result = NetUtil.HttpWebPost(username, password, "", endpoint, JsonConvert.SerializeObject(postObj), Timeout, "application/json");
                var orderDef = new { authorized_payment_method_type = "", fraud_status = "", redirect_url = "", payment_method_reference = new { identifier = "" } };
                var orderObj = JsonConvert.DeserializeAnonymousType(result, orderDef);

                // Only redirect_url is copied onto the response; the other parsed fields stay on
                // the local object.
                response.ResponseCode = ResponseCodeType.Approved;
                response.PaymentRedirectUrl = orderObj.redirect_url;
            }
            catch (WebException ex)
            {
                // Error mapping repeats Initialize: no reply means Error, and a reply means
                // Declined with its parsed message.
                if (ex.Response == null)
                {
                    response.ResponseCode = ResponseCodeType.Error;
                }
                else
                {
                    string message = "";
                    using (var sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        message = sr.ReadToEnd();
                    }

                    response.ResponseCode = ResponseCodeType.Declined;
                    var def = new { error_code = "", error_message = "", error_messages = new[] { "" } };
                    var objError = JsonConvert.DeserializeAnonymousType(message, def);
                    if (objError != null)
                        response.Message = objError.error_messages != null && objError.error_messages.Length > 0 ? objError.error_messages[0] : objError.error_code;

                    var detailedResponse = new XElement("object", message);
                    response.DetailedResponse = detailedResponse.ToString();
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Makes no gateway call and always returns Approved with no other fields set, whatever the
        /// request holds.
        /// </summary>
        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            var response = new PurchaseResponse();
            response.ResponseCode = ResponseCodeType.Approved;
            return response;
        }
    }
}
