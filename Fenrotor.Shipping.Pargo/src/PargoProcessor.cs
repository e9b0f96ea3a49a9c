/*
 * Turns shipping-module calls into requests to a carrier's JSON web API, running against a staging
 * or live host depending on the test flag. GetShippingOptions answers locally with fixed,
 * zero-priced options and makes no network call. CreateShipment first gets a bearer token from
 * GetAccessToken and then posts an order: a door-delivery order when the service name is
 * "delivery" in any letter case, otherwise a pickup-point order. It reads the reply, downloads the
 * label from the returned address with retries, and reports failures through response codes rather
 * than exceptions. The host, credentials and timeout are set once in the constructor and shared by
 * every call.
 */
using System;
using System.Collections.Generic;
using Fenrotor;
using Fenrotor.Globalization;
using Fenrotor.Net;
using System.Collections.Specialized;
using System.Xml.Linq;
using System.Net;
using Newtonsoft.Json;

namespace Fenrotor.Shipping.Pargo
{
    public class PargoProcessor : Processor
    {
        /// <summary>
        /// Base address for every request, such as "/auth" and "/orders". Only the constructor
        /// chooses it, from the test flag.
        /// </summary>
        private string gatewayUrl = "";
        /// <summary>
        /// Credentials are sent in plain JSON to the auth endpoint on each CreateShipment call.
        /// </summary>
        private string username = "";
        private string password = "";

        private bool testMode;

        /// <summary>
        /// Live mode with empty credentials, so GetAccessToken posts an empty username and
        /// password.
        /// </summary>
        public PargoProcessor()
            : this(false, "", "")
        {
        }

        /// <summary>
        /// Passes 30000 as the Timeout used by both the token request and the order request.
        /// </summary>
        public PargoProcessor(bool testMode, string username, string password)
            : this(testMode, username, password, 30000)
        {
        }

        public PargoProcessor(bool testMode, string username, string password, int timeout)
        {
            // Sets the operations this processor declares to callers of the shared Processor
            // contract.
            SupportedMethods = SupportedMethodFlag.GetShippingOptions | SupportedMethodFlag.CreateShipment | SupportedMethodFlag.PrintWaybill;
            // The service names "Pickup" and "Delivery" drive CreateShipment. Only a lower-cased
            // "delivery" takes the door route, so "Pickup" and any other name post a pickup-point
            // order.
            SupportedShippingMethods = new List<ShippingMethod>{
                        new ShippingMethod("Pargo", "Pickup", "Pargo - Pickup"),
                        new ShippingMethod("Pargo", "Delivery", "Pargo - Delivery")
                    };
            this.username = username;
            this.password = password;
            this.testMode = testMode;
            Timeout = timeout;

            // The test flag only switches the host. Credentials and request shapes are the same
            // for both hosts.
            if (this.testMode)
            {
                gatewayUrl = "https://api.staging.pargo.co.za";
            }
            else
            {
                gatewayUrl = "https://api.live.pargo.co.za";
            }

            // ServicePointManager is process-wide, so this assignment enables TLS 1.0, 1.1 and 1.2
            // for all HTTP traffic in the application domain. Each new instance writes it again.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Both the request and the service-name filter are ignored. The result always holds one
        /// option per supported method, in list order.
        /// </summary>
        public override ShippingResponse GetShippingOptions(ShippingRequest shippingRequest, string[] universalServiceNameFilter)
        {
            ShippingResponse response = new ShippingResponse();

            try
            {
                response.ResponseCode = ResponseCodeType.Ok;

                foreach (ShippingMethod shippingMethod in this.SupportedShippingMethods)
                {
                    ShippingOption shippingOption = new ShippingOption();
                    shippingOption.ShippingMethod = shippingMethod;
                    shippingOption.DeliveryDate = null;
                    // No rate is quoted, so every option carries a zero amount and no delivery
                    // date.
                    shippingOption.TotalAmount = 0.0m;
                    // The culture code sets how callers format the zero amount, here as South
                    // African rand.
                    shippingOption.CurrencyCultureCode = "en-ZA";
                    response.ShippingOptions.Add(shippingOption);
                }

                response.DetailedResponse = "";
            }
            catch (Exception ex)
            {
                // The loop only builds objects in memory, so this path covers unexpected
                // exceptions and turns them into a processor error with the exception text.
                response.ResponseCode = ResponseCodeType.ErrorFromProcessor;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Posts the credentials as JSON and returns the access_token field of the reply, or null
        /// when the body deserializes to nothing.
        /// </summary>
        private string GetAccessToken()
        {
            string url = gatewayUrl + "/auth";

            var tokenRequestParameters = new
            {
                username = username,
                password = password
            };

            string response = NetUtil.HttpWebPost(null, null, null, url, JsonConvert.SerializeObject(tokenRequestParameters), Timeout, "application/json");

            // DeserializeAnonymousType uses this object only as a shape to map JSON fields onto.
            // The placeholder values are not used as the result.
            var tokenDefinition = new
            {
                access_token = "",
                expires_in = 0,
                scope = "",
                token_type = ""
            };

            var tokenResponse = JsonConvert.DeserializeAnonymousType(response, tokenDefinition);

            if (tokenResponse != null)
            {
                return tokenResponse.access_token;
            }

            return null;
        }

        /// <summary>
        /// One call makes two POSTs: a token request, then the order. Exceptions from either, or
        /// from label parsing, end in the outer catch as ErrorFromProcessor.
        /// </summary>
        public override CreateShipmentResponse CreateShipment(CreateShipmentRequest createShipmentRequest)
        {
            CreateShipmentResponse response = new CreateShipmentResponse();

            try
            {
                // A new token is requested on every shipment, and nothing is cached between calls.
                string accessToken = GetAccessToken();

                string url = gatewayUrl + "/orders";

                // A null ServiceName throws here and is reported through the outer catch as
                // ErrorFromProcessor.
                if (createShipmentRequest.ServiceName.ToLower() == "delivery")
                {
                    // Door order of type "W2D". The code and tracking fields are sent empty, and
                    // the phone goes as a one-element array.
                    var toDoorOrderParameters = new
                    {
                        data = new
                        {
                            type = "W2D",
                            attributes = new
                            {
                                orderCode = "",
                                trackingCode = "",
                                barcodes = "",
                                orderNumber = createShipmentRequest.OrderID,
                                archived = "",
                                deliveryAddress = new
                                {
                                    firstName = createShipmentRequest.DestinationFirstName,
                                    lastName = createShipmentRequest.DestinationLastName,
                                    email = createShipmentRequest.DestinationEmail,
                                    phone = new[]{
                                        createShipmentRequest.DestinationPhone
                                    },
                                    streetAddress = createShipmentRequest.DestinationStreet,
                                    streetNumber = createShipmentRequest.DestinationUnit,
                                    suburb = createShipmentRequest.DestinationDistrict,
                                    city = createShipmentRequest.DestinationCity,
                                    province = String.IsNullOrEmpty(createShipmentRequest.DestinationSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(createShipmentRequest.DestinationSubdivisionCode).Name,
                                    postalCode = createShipmentRequest.DestinationPostalCode,
                                    country = createShipmentRequest.DestinationCountryCode,
                                }
                            }
                        }
                    };

                    // The token is attached as a Bearer Authorization header on the order request.
                    string rawResp = NetUtil.HttpWebPost(null, null, null, url, JsonConvert.SerializeObject(toDoorOrderParameters), Timeout, "application/json",
                        new NameValueCollection {
                            { "Authorization", "Bearer " + accessToken }
                        });

                    // Shape of the JSON:API-style reply. Only success and
                    // data.attributes.orderData are read below.
                    var orderResponseDefinition = new
                    {
                        jsonapi = new
                        {
                            version = ""
                        },
                        data = new
                        {
                            type = "",
                            id = 0,
                            attributes = new
                            {
                                orderData = new
                                {
                                    orderCode = "",
                                    trackingCode = "",
                                    orderNumber = "",
                                    orderLabel = ""
                                }
                            }
                        },
                        errors = new[]{
                            new
                            {
                                code = "",
                                title = "",
                                status = 0,
                                detail = ""
                            }
                        },
                        success = true
                    };

                    var orderResponse = JsonConvert.DeserializeAnonymousType(rawResp, orderResponseDefinition);

                    // A null result, for example from an empty body, counts as failure just like
                    // success being false.
                    if ((orderResponse != null) && orderResponse.success)
                    {
                        response.ResponseCode = ResponseCodeType.Ok;
                        // The carrier's tracking code fills both the waybill number and the
                        // tracking code.
                        response.WaybillNumber = orderResponse.data.attributes.orderData.trackingCode;
                        response.TrackingCode = orderResponse.data.attributes.orderData.trackingCode;
                        response.ShippingLabelType = "application/pdf";
                        // The label URL is kept even if the download below fails, so callers can
                        // fetch it later.
                        response.ShippingLabelFile = orderResponse.data.attributes.orderData.orderLabel;

                        // Tries the label download up to 50 times. Each WebException waits 500 ms,
                        // about 25 s of waiting at most, because the label may not be ready yet.
                        // Any other exception stops the loop at once. In both cases
                        // ShippingLabelData may stay unset while ResponseCode remains Ok.
                        for (int i = 0; i < 50; i++)
                        {
                            try
                            {
                                response.ShippingLabelData = (new WebClient()).DownloadData(orderResponse.data.attributes.orderData.orderLabel);
                                break;
                            }
                            catch (WebException)
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                            catch
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Fail;
                    }

                    // The raw JSON becomes the text content of a <response> element, so XElement
                    // escapes characters such as < and &. This runs for both success and failure.
                    response.DetailedResponse = new XElement("response", rawResp).ToString();
                }
                else
                {
                    // Pickup-point order of type "W2P". It sends the point code from
                    // DestinationPoint and only the recipient's name, email and phone, with no
                    // street address.
                    var toPointOrderParameters = new
                    {
                        data = new
                        {
                            type = "W2P",
                            attributes = new
                            {
                                orderCode = "",
                                trackingCode = "",
                                barcodes = "",
                                orderNumber = createShipmentRequest.OrderID,
                                pargoPointCode = createShipmentRequest.DestinationPoint,
                                recipient = new
                                {
                                    firstName = createShipmentRequest.DestinationFirstName,
                                    lastName = createShipmentRequest.DestinationLastName,
                                    email = createShipmentRequest.DestinationEmail,
                                    phone = new[]{
                                        createShipmentRequest.DestinationPhone
                                    }
                                }
                            }
                        }
                    };

                    string rawResp = NetUtil.HttpWebPost(null, null, null, url, JsonConvert.SerializeObject(toPointOrderParameters), Timeout, "application/json",
                        new NameValueCollection {
                            { "Authorization", "Bearer " + accessToken }
                        });

                    // Same reply shape as the door route except that orderData has no orderNumber,
                    // which is never read anyway.
                    var orderResponseDefinition = new
                    {
                        jsonapi = new
                        {
                            version = ""
                        },
                        data = new
                        {
                            type = "",
                            id = 0,
                            attributes = new
                            {
                                orderData = new
                                {
                                    orderCode = "",
                                    trackingCode = "",
                                    orderLabel = ""
                                }
                            }
                        },
                        errors = new[]{
                            new
                            {
                                code = "",
                                title = "",
                                status = 0,
                                detail = ""
                            }
                        },
                        success = true
                    };

                    var orderResponse = JsonConvert.DeserializeAnonymousType(rawResp, orderResponseDefinition);

                    if ((orderResponse != null) && orderResponse.success)
                    {
                        response.ResponseCode = ResponseCodeType.Ok;
                        response.WaybillNumber = orderResponse.data.attributes.orderData.trackingCode;
                        response.TrackingCode = orderResponse.data.attributes.orderData.trackingCode;
                        response.ShippingLabelType = "application/pdf";
                        response.ShippingLabelFile = orderResponse.data.attributes.orderData.orderLabel;

                        // Same retry rule as the door route: up to 50 attempts with 500 ms pauses
                        // after a WebException, and an early stop on any other error.
                        for (int i = 0; i < 50; i++)
                        {
                            try
                            {
                                response.ShippingLabelData = (new WebClient()).DownloadData(orderResponse.data.attributes.orderData.orderLabel);
                                break;
                            }
                            catch (WebException)
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                            catch
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Fail;
                    }

                    response.DetailedResponse = new XElement("response", rawResp).ToString();
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the token call, the order call or reply handling,
                // including exceptions from a null ServiceName, so the method returns a response
                // instead of throwing.
                response.ResponseCode = ResponseCodeType.ErrorFromProcessor;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
