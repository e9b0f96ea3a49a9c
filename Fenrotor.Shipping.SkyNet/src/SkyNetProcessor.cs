/*
 * Gets shipping rates from the Sky Net web service and creates shipments there, using JSON HTTP
 * posts. Each public call first gets a security token through GetToken using the stored
 * credentials. It then posts either one rate request per allowed shipping method or a single
 * shipment request, and maps the JSON reply onto the shared response types. The constructor sets
 * the method list, the gateway base address and the credentials that later calls read. Both public
 * methods catch every exception raised in their main work and return it as a
 * GeneralApplicationError carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Fenrotor.Net;
using Newtonsoft.Json;
using Fenrotor.Shipping;
using System.Xml.Linq;

namespace Fenrotor.Shipping.SkyNet
{
    using _ = global::StringTable.StringLookup;

    /// <summary>
    /// Shipping processor for the Sky Net system
    /// </summary>
    public class SkyNetProcessor : Processor
    {   
        /// <summary>
        /// Base address for all requests; each call appends its own path from the string table.
        /// </summary>
        private string gatewayUrl = "";
        private string username = "";
        private string password = "";
        private string systemID = "";
        private string accountNumber = "";
        /// <summary>
        /// Composite format used with String.Format, where {0} receives the ShipmentID to build the
        /// unique key and the package codes.
        /// </summary>
        private string customerReferenceFormat;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public SkyNetProcessor()
            : this("", "", "", "", "")
        { }
      
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="systemID"></param>
        /// <param name="accountNumber"></param>
        /// <param name="customerReferenceFormat"></param>
        public SkyNetProcessor(string username, string password, string systemID, string accountNumber, string customerReferenceFormat)
            : this(username, password, systemID, accountNumber, customerReferenceFormat, 30000)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="systemID"></param>
        /// <param name="accountNumber"></param>
        /// <param name="customerReferenceFormat"></param>
        /// <param name="timeout"></param>
        public SkyNetProcessor(string username, string password, string systemID, string accountNumber, string customerReferenceFormat, int timeout)
        {
            // The table default is set before the argument is looked at, so a null or empty
            // customerReferenceFormat keeps this default.
            this.customerReferenceFormat = _.GetString(3000);

            this.SupportedMethods = SupportedMethodFlag.Prioritized;
            // The order of this list sets the order of the rate requests and of the options
            // returned by GetShippingOptions.
            this.SupportedShippingMethods = new List<ShippingMethod>()
            {
                new ShippingMethod(_.GetString(3010), _.GetString(3026), _.GetString(3036)),
                new ShippingMethod(_.GetString(3110), _.GetString(3126), _.GetString(3136)),
                new ShippingMethod(_.GetString(3210), _.GetString(3226), _.GetString(3236)),
                new ShippingMethod(_.GetString(3300), _.GetString(3316), _.GetString(3326)),
                new ShippingMethod(_.GetString(3398), _.GetString(3414), _.GetString(3424)),
                new ShippingMethod(_.GetString(3506), _.GetString(3522), _.GetString(3532)),
                new ShippingMethod(_.GetString(3610), _.GetString(3626), _.GetString(3636)),
                new ShippingMethod(_.GetString(3714), _.GetString(3730), _.GetString(3738)),
                new ShippingMethod(_.GetString(3784), _.GetString(3800), _.GetString(3810))
            };
            this.gatewayUrl = _.GetString(3844);

            this.username = username;
            this.password = password;
            this.systemID = systemID;
            this.accountNumber = accountNumber;
            
            if (!String.IsNullOrEmpty(customerReferenceFormat))
            {
                this.customerReferenceFormat = customerReferenceFormat;
            }

            // This value is passed to every HttpWebPost call made by this instance, including the
            // token request.
            this.Timeout = timeout;

            // ServicePointManager.SecurityProtocol is a process-wide static, so creating any
            // instance changes the allowed protocols for all later connections in the process.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | 
                                                              SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Posts the stored username, password and system ID as JSON and reads only the
        /// SecurityToken property from the reply. It has no try block, so network or parse
        /// exceptions reach the caller's catch and become a GeneralApplicationError there.
        /// </summary>
        private string GetToken()
        {
            string url = gatewayUrl + _.GetString(3914);
            var requestParams = new
            {
                Username = username,
                Password = password,
                SystemID = systemID
            };

            string responseJson = NetUtil.HttpWebPost("", "", "", url, JsonConvert.SerializeObject(requestParams),
                                                      base.Timeout, _.GetString(3970));
            var ex = new { SecurityToken = "" };
            var data = JsonConvert.DeserializeAnonymousType(responseJson, ex);

            return data.SecurityToken;
        }
        
        /// <summary>
        /// Calculates the shipping options available
        /// </summary>
        /// <param name="shippingRequest"></param>
        /// <param name="universalServiceNameFilter"></param>
        /// <returns></returns>
        public override ShippingResponse GetShippingOptions(ShippingRequest shippingRequest, string[] universalServiceNameFilter)
        {
            ShippingResponse shippingResponse = new ShippingResponse();

            try
            {
                string securityToken = GetToken();
                // The rate URL is built once and reused for every method in the loop.
                string url = gatewayUrl + _.GetString(4006);
                
                foreach (var shippingMethod in this.SupportedShippingMethods)
                {
                    // A null filter allows every supported method. Otherwise only methods whose
                    // UniversalServiceName is in the array are quoted.
                    if (universalServiceNameFilter == null || universalServiceNameFilter.Contains(shippingMethod.UniversalServiceName))
                    {
                        // Declared inside the loop, so parcel numbering starts again for each
                        // method's request.
                        int parcelCount = 0;
                        // Parcels are numbered by incrementing the counter as ToArray enumerates
                        // the packages. For example, three packages get ParcelCode "1", "2" and
                        // "3". Depth is sent as Length, and package weight is divided by 1000
                        // before it is sent.
                        var requestParams = new
                        {
                            SecurityToken = securityToken,
                            AccountNo = accountNumber,
                            OriginCityCode = shippingRequest.OriginDistrict,
                            DistrictCode = shippingRequest.DestinationDistrict,
                            ServiceCode = shippingMethod.ServiceName,
                            IsDocumentCOD = _.GetString(4048),
                            InsurancePaid = _.GetString(4054),
                            POSCode = shippingRequest.DestinationPostalCode,
                            Parcels = shippingRequest.Packages.Select(package => new
                            {
                                ParcelCode = (++parcelCount).ToString(),
                                Length = package.Depth,
                                Width = package.Width,
                                Height = package.Height,
                                Weight = package.Weight / 1000,
                                Note = package.Name
                            }).ToArray(),
                            ReferenceCode = "",
                            PaymentType = "",
                            CurrencyValue = "",
                            CurrencyConvert = "",
                            Volumne = "",
                            PaymentMethod = "",
                            GoodsType = "",
                            SpecialServiceType = ""
                        };

                        // Each permitted method costs a separate round trip that reuses the one
                        // token fetched above.
                        string responseJson = NetUtil.HttpWebPost("", "", "", url, JsonConvert.SerializeObject(requestParams),
                                                                  base.Timeout, _.GetString(4060));
                        var ex1 = new { errorCode = "", errorDescription = "", charges = "", CheckWeightMsg = "" };
                        var data = JsonConvert.DeserializeAnonymousType(responseJson, ex1);
                        
                        // Only a reply whose errorCode matches the table value adds an option. Any
                        // other reply is skipped without a message, so the overall result can
                        // still be Success with fewer options.
                        if (data.errorCode == _.GetString(4096))
                        {
                            ShippingOption shippingOption = new ShippingOption();
                            shippingOption.CurrencyCultureCode = _.GetString(4102);
                            shippingOption.DeliveryDate = null;
                            shippingOption.ShippingMethod = shippingMethod;
                            // Parsing with the invariant culture reads a value such as "12.50" the
                            // same way whatever the server culture. A non-numeric charge throws,
                            // which stops the loop and skips any remaining methods.
                            shippingOption.TotalAmount = decimal.Parse(data.charges, CultureInfo.InvariantCulture);
                            
                            shippingResponse.ShippingOptions.Add(shippingOption);
                        }
                    }
                }

                // Reached only if every method was processed without an exception, even when no
                // option was added.
                shippingResponse.ResponseCode = ResponseCodeType.Success;
                shippingResponse.DetailedResponse = "";
            }
            catch (Exception ex)
            {
                // Options added before the failure stay in ShippingOptions, but the response code
                // reports an error.
                shippingResponse.ResponseCode = ResponseCodeType.GeneralApplicationError;
                shippingResponse.Message = ex.Message;
            }
            
            return shippingResponse;
        }
    
        /// <summary>
        /// Submit shipment to the Sky Net 
        /// </summary>
        /// <param name="createShipmentRequest"></param>
        /// <returns></returns>
        public override CreateShipmentResponse CreateShipment(CreateShipmentRequest createShipmentRequest)
        {
            CreateShipmentResponse createShipmentResponse = new CreateShipmentResponse();

            try
            {
                // A new token is fetched for each shipment. It is not shared with
                // GetShippingOptions.
                string securityToken = GetToken();
                string url = gatewayUrl + _.GetString(4116);
                // Used by the Parcels projection below. PackageCode reads the counter after
                // ParcelCode has incremented it, so both carry the same number.
                int parcelCount = 0;
                // With a format such as "S{0}" and ShipmentID 42, the result is "S42". A format
                // that refers to {1} or higher throws a FormatException, which the catch below
                // reports.
                string uniqueCustomerReference = String.Format(this.customerReferenceFormat, createShipmentRequest.ShipmentID);
                // SendingDate is the current UTC time formatted with a table format string under
                // the current culture. The receiver name joins the first and last names with a
                // table separator. For the second package, PackageCode is the unique reference
                // plus the table separator plus "2".
                var requestParams = new
                {
                    SecurityToken = securityToken,
                    AccountNo = accountNumber,
                    OrderNo = createShipmentRequest.OrderID,
                    UniqueKey = uniqueCustomerReference,
                    ServiceCode = createShipmentRequest.ServiceName,
                    SendingDate = DateTime.UtcNow.ToString(_.GetString(4164)),
                    SpecialServiceType = "",
                    SpecialServiceNote = "",
                    SenderName = createShipmentRequest.StoreName,
                    SenderAddressStreet = createShipmentRequest.OriginStreet,
                    SenderAddressNumber = createShipmentRequest.OriginUnit,
                    SenderAddressWard = "",
                    SenderAddressDistrict = "",
                    SenderAddressCity = createShipmentRequest.OriginDistrict,
                    SenderCountryCode = "",
                    SenderPostalCode = createShipmentRequest.OriginPostalCode,
                    SenderPhoneNumber = createShipmentRequest.StorePhone,
                    SenderItentifiCate = "",
                    ReceiverName = createShipmentRequest.DestinationFirstName + _.GetString(4188) + createShipmentRequest.DestinationLastName,
                    ReceiverAddressStreet = createShipmentRequest.DestinationStreet,
                    ReceiverAddressNumber = createShipmentRequest.DestinationUnit,
                    ReceiverAddressWard = "",
                    ReceiverAddressDistrict = "",
                    ReceiverAddressCity = createShipmentRequest.DestinationDistrict,
                    ReceiverCountryCode = "",
                    ReceiverPostalCode = createShipmentRequest.DestinationPostalCode,
                    ReceiverPhoneNumber = createShipmentRequest.DestinationPhone,
                    ReceiverFAXNumber = "",
                    ReceiverIdentifyCode = "",
                    ReceiverNote = "",
                    DangerGoods = "",
                    Volumn = "",
                    Type_Request = _.GetString(4194),
                    Parcels = createShipmentRequest.Packages.Select(package => new
                    {
                        ParcelCode = (++parcelCount).ToString(),
                        Length = package.Depth,
                        Width = package.Width,
                        Height = package.Height,
                        Weight = package.Weight / 1000,
                        PackageCode = uniqueCustomerReference + _.GetString(4262) + parcelCount.ToString(),
                        Value = package.Name
                    }).ToArray()
                };

                // The reply is kept as raw JSON so it can be stored in DetailedResponse whatever
                // the result.
                string responseJson = NetUtil.HttpWebPost("", "", "", url, JsonConvert.SerializeObject(requestParams),
                                                          base.Timeout, _.GetString(4200));
                var ex1 = new { errorCode = "", waybillNumber = "", errorDescription = "" };
                var data = JsonConvert.DeserializeAnonymousType(responseJson, ex1);
                
                // The waybill number is used as both the waybill and the tracking code. Any
                // non-matching errorCode is reported with the service's own description.
                if (data.errorCode == _.GetString(4236))
                {
                    createShipmentResponse.ResponseCode = ResponseCodeType.Success;
                    createShipmentResponse.WaybillNumber = data.waybillNumber;
                    createShipmentResponse.TrackingCode = data.waybillNumber;
                }
                else
                {
                    // Kept separate from GeneralApplicationError so callers can tell a refusal by
                    // the service from a local exception.
                    createShipmentResponse.ResponseCode = ResponseCodeType.GeneralWebServiceError;
                    createShipmentResponse.Message = data.errorDescription;
                }
                
                // The raw JSON is stored as the text content of an XML element, so characters such
                // as < and & are escaped in the output. This is set for both the success and the
                // error reply, but not when an exception occurs.
                createShipmentResponse.DetailedResponse = new XElement(_.GetString(4242), responseJson).ToString();
            }
            catch (Exception ex)
            {
                // No DetailedResponse is set here, because the exception may come before any reply
                // arrives.
                createShipmentResponse.ResponseCode = ResponseCodeType.GeneralApplicationError;
                createShipmentResponse.Message = ex.Message;
            }

            return createShipmentResponse;
        }
    }
}
