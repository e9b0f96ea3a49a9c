/*
 * Requests rate estimates from the Purolator Estimating web service and turns them into shipping
 * options. The constructor picks the development or production endpoint from the test flag, stores
 * the credentials and fixes the list of supported methods. GetShippingOptions builds one estimate
 * request from the ShippingRequest and reuses it for every supported method that passes the name
 * filter and the country rules, changing only the service ID before each call. Successful replies
 * become ShippingOption entries and error text builds up in Message. Every reply is also copied by
 * WriteCalculateResponse into one XML tree, which is returned as DetailedResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Xml.Linq;
using System.Xml.Serialization;
using Fenrotor.Shipping.Purolator.PurolatorService;

namespace Fenrotor.Shipping.Purolator
{
    /// <summary>
    /// Shipping-only processor; all of its configuration is set in the constructor and is read by
    /// GetShippingOptions on each call.
    /// </summary>
    public class PurolatorProcessor : Processor
    {
        #region Fields

        /// <summary>
        /// Chooses between the development and production endpoints; it is read only in the
        /// constructor.
        /// </summary>
        private bool testMode;
        /// <summary>
        /// Endpoint assigned to the service proxy on every GetShippingOptions call; it is derived
        /// from testMode and never changed afterwards.
        /// </summary>
        private string gatewayUrl;
        /// <summary>
        /// Sent as the user name of the NetworkCredential, with password as its password.
        /// </summary>
        private string key;
        private string password;
        /// <summary>
        /// Sent as both the registered and the billing account number of each estimate request.
        /// </summary>
        private string accountNumber;
        /// <summary>
        /// Sent as the UserToken of the request context, not as part of the credentials.
        /// </summary>
        private string activationKey;

        #endregion

        #region Constructors

        /// <summary>
        /// Production endpoint with empty credentials, because testMode is false and every string
        /// is empty.
        /// </summary>
        public PurolatorProcessor()
            : this(false, "", "", "", "") { }

        /// <summary>
        /// Uses a default timeout of 30 * 1000, which is 30000, in whatever unit base.Timeout
        /// expects.
        /// </summary>
        public PurolatorProcessor(bool testMode, string key, string password, string accountNumber, string activationKey)
            : this(testMode, key, password, accountNumber, activationKey, 30 * 1000) { }

        public PurolatorProcessor(bool testMode, string key, string password, string accountNumber, string activationKey, int timeout)
        {
            gatewayUrl = "";
            this.key = "";
            this.password = "";
            this.accountNumber = "";
            this.activationKey = "";

            base.SupportedMethods = SupportedMethodFlag.Shipping;

            // GetShippingOptions walks this list in this order, so it sets both which estimates
            // are requested and the order of the returned options.
            base.SupportedShippingMethods = new List<ShippingMethod>()
            {
                new ShippingMethod("0", "22", "58"),
                new ShippingMethod("100", "122", "156"),
                new ShippingMethod("196", "218", "262"),
                new ShippingMethod("312", "334", "376"),
                new ShippingMethod("424", "446", "508")
            };

            this.testMode = testMode;
            // The endpoint is fixed at construction; switching between test and live needs a new
            // instance.
            if (this.testMode)
            {
                gatewayUrl = "https://devwebservices.purolator.com/EWS/V1/Estimating/EstimatingService.asmx";
            }
            else
            {
                gatewayUrl = "https://webservices.purolator.com/EWS/V1/Estimating/EstimatingService.asmx";
            }
            this.key = key;
            this.password = password;
            this.accountNumber = accountNumber;
            this.activationKey = activationKey;
            // The security protocol is set on the process-wide ServicePointManager, so it also
            // applies to every other connection made through that class in the process.
            base.Timeout = timeout;

            // Set the security protocol to ensure it can connect to the gateway server
            // Security Protocols
            //   SSL 3.0 = 48
            //   TLS 1.0 = 192
            //   TLS 1.1 = 768
            //   TLS 1.2 = 3072
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        #endregion

        #region Methods

        #region Overriden Methods

        /// <summary>
        /// Makes one web service call for each eligible method, so a request can cost up to five
        /// round trips. A failure on one method is caught and only appended to Message, and the
        /// loop goes on; the result is Success when at least one option was added.
        /// </summary>
        public override ShippingResponse GetShippingOptions(ShippingRequest shippingRequest,
            string[] universalServiceNameFilter)
        {
            EstimatingService estimatingService = new EstimatingService();

            // Service setup
            estimatingService.Url = gatewayUrl;
            estimatingService.Credentials = new NetworkCredential(key, password);
            estimatingService.RequestContextValue = new RequestContext();
            estimatingService.RequestContextValue.Version = "1.0";
            estimatingService.RequestContextValue.Language = Language.en;
            estimatingService.RequestContextValue.GroupID = "";
            // A new GUID is made once per GetShippingOptions call, so all method calls in that
            // call share the same reference.
            estimatingService.RequestContextValue.RequestReference = Guid.NewGuid().ToString();
            estimatingService.RequestContextValue.UserToken = activationKey;

            GetFullEstimateRequestContainer fullEstimateRequst = new GetFullEstimateRequestContainer();
            GetFullEstimateResponseContainer fullEstimateResponse = new GetFullEstimateResponseContainer();

            // Shipment setup
            fullEstimateRequst.Shipment = new Shipment();
            fullEstimateRequst.Shipment.InternationalInformation = new InternationalInformation();
            // Under XmlSerializer rules each *Specified flag set to true makes the serializer emit
            // the matching value-type field with whatever value it holds; without the flag that
            // field is left out of the request.
            fullEstimateRequst.Shipment.InternationalInformation.CustomsInvoiceDocumentIndicatorSpecified = true;
            fullEstimateRequst.Shipment.InternationalInformation.ImportExportTypeSpecified = true;
            fullEstimateRequst.Shipment.InternationalInformation.ContentDetails = new ContentDetail[1];
            fullEstimateRequst.Shipment.InternationalInformation.ContentDetails[0] = new ContentDetail();
            fullEstimateRequst.Shipment.InternationalInformation.ContentDetails[0].FDADocumentIndicatorSpecified = true;
            fullEstimateRequst.Shipment.InternationalInformation.ContentDetails[0].FCCDocumentIndicatorSpecified = true;
            fullEstimateRequst.Shipment.InternationalInformation.ContentDetails[0].NAFTADocumentIndicatorSpecified = true;
            fullEstimateRequst.Shipment.InternationalInformation.ContentDetails[0].SenderIsProducerIndicatorSpecified = true;
            fullEstimateRequst.Shipment.InternationalInformation.ContentDetails[0].TextileIndicatorSpecified = true;

            fullEstimateRequst.Shipment.SenderInformation = new SenderInformation();
            fullEstimateRequst.Shipment.SenderInformation.Address = new Address();
            fullEstimateRequst.Shipment.SenderInformation.Address.City = shippingRequest.OriginCity;
            // Drops the first three characters of the subdivision code, so "CA-ON" becomes "ON". A
            // code of exactly three characters yields "", and a shorter non-empty code makes
            // Substring throw before the method loop, so the exception leaves the method uncaught.
            fullEstimateRequst.Shipment.SenderInformation.Address.Province = shippingRequest.OriginSubdivisionCode == null || shippingRequest.OriginSubdivisionCode == "" ?
                "" : shippingRequest.OriginSubdivisionCode.Substring(3);
            fullEstimateRequst.Shipment.SenderInformation.Address.Country = shippingRequest.OriginCountryCode;
            fullEstimateRequst.Shipment.SenderInformation.Address.PostalCode = shippingRequest.OriginPostalCode;

            fullEstimateRequst.Shipment.ReceiverInformation = new ReceiverInformation();
            fullEstimateRequst.Shipment.ReceiverInformation.Address = new Address();
            fullEstimateRequst.Shipment.ReceiverInformation.Address.City = shippingRequest.DestinationCity;
            fullEstimateRequst.Shipment.ReceiverInformation.Address.Province = shippingRequest.DestinationSubdivisionCode == null || shippingRequest.DestinationSubdivisionCode == "" ?
                "" : shippingRequest.DestinationSubdivisionCode.Substring(3);
            fullEstimateRequst.Shipment.ReceiverInformation.Address.Country = shippingRequest.DestinationCountryCode;
            fullEstimateRequst.Shipment.ReceiverInformation.Address.PostalCode = shippingRequest.DestinationPostalCode;

            fullEstimateRequst.Shipment.PackageInformation = new PackageInformation();
            fullEstimateRequst.Shipment.PackageInformation.TotalWeight = new TotalWeight();
            // The total weight is always sent as 1 lb; the real weights are sent per piece below.
            fullEstimateRequst.Shipment.PackageInformation.TotalWeight.Value = 1;
            fullEstimateRequst.Shipment.PackageInformation.TotalWeight.WeightUnit = WeightUnit.lb;

            fullEstimateRequst.Shipment.PackageInformation.TotalPieces = 1;
            fullEstimateRequst.Shipment.PackageInformation.PiecesInformation = new Piece[shippingRequest.Packages.Count];
            // One Piece per package; with no packages the array is empty and only the fixed total
            // weight is sent.
            for (int i = 0; i < shippingRequest.Packages.Count; i++)
            {
                ShippingPackage package = shippingRequest.Packages[i];
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i] = new Piece();
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Weight = new Weight();
                // Treats package weight as grams: a weight of 2500 is sent as 2.5 kg.
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Weight.Value = (decimal)package.Weight / 1000;
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Weight.WeightUnit = WeightUnit.kg;
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Length = new Dimension();
                // Depth is sent as the piece length; all three dimensions are passed on
                // unconverted and labelled as centimetres.
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Length.Value = (decimal)package.Depth;
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Length.DimensionUnit = DimensionUnit.cm;
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Width = new Dimension();
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Width.Value = (decimal)package.Width;
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Width.DimensionUnit = DimensionUnit.cm;
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Height = new Dimension();
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Height.Value = (decimal)package.Height;
                fullEstimateRequst.Shipment.PackageInformation.PiecesInformation[i].Height.DimensionUnit = DimensionUnit.cm;
            }
            fullEstimateRequst.Shipment.PackageInformation.DangerousGoodsDeclarationDocumentIndicator = true;

            fullEstimateRequst.Shipment.PaymentInformation = new PaymentInformation();
            fullEstimateRequst.Shipment.PaymentInformation.PaymentType = PaymentType.Sender;
            fullEstimateRequst.Shipment.PaymentInformation.RegisteredAccountNumber = accountNumber;
            fullEstimateRequst.Shipment.PaymentInformation.BillingAccountNumber = accountNumber;

            fullEstimateRequst.Shipment.PickupInformation = new PickupInformation();
            fullEstimateRequst.Shipment.PickupInformation.PickupType = PickupType.DropOff;

            // Collects the options and the error text from every method call; Message is built by
            // plain concatenation with no separator.
            ShippingResponse shippingResponse = new ShippingResponse();
            // Root of the diagnostic XML; each method that reaches WriteCalculateResponse adds one
            // CalculateResponse child.
            XElement requestResponse = new XElement("Purolator");

            // Go through each shipping method to find the best match
            foreach (ShippingMethod method in base.SupportedShippingMethods)
            {
                try
                {
                    // Service filter if one is provided
                    if (universalServiceNameFilter != null && !universalServiceNameFilter.Contains(method.UniversalServiceName))
                    {
                        continue;
                    }

                    // Country codes are compared exactly, so "ca" or "Ca" matches none of these
                    // rules and no service is excluded.
                    if (shippingRequest.OriginCountryCode == "CA" && shippingRequest.DestinationCountryCode == "US")
                    {
                        // For Canada to US, services with these names are skipped.
                        if (method.ServiceName == "PurolatorInternational" ||
                            method.ServiceName == "PurolatorExpressInternational" ||
                            method.ServiceName == "PurolatorExpressEnvelopeInternational")
                        {
                            continue;
                        }
                    }

                    // For shipments between Canada and the US in either direction, services with
                    // these ground names are skipped.
                    if ((shippingRequest.OriginCountryCode == "CA" && shippingRequest.DestinationCountryCode == "US") ||
                        (shippingRequest.OriginCountryCode == "US" && shippingRequest.DestinationCountryCode == "CA"))
                    {
                        if (method.ServiceName == "Ground" ||
                            method.ServiceName == "PurolatorGround" ||
                            method.ServiceName == "PurolatorGroundEnvelope")
                        {
                            continue;
                        }
                    }

                    // For any destination outside Canada and the US the ground variants are
                    // skipped; a null destination code also counts as outside.
                    if (shippingRequest.DestinationCountryCode != "CA" && shippingRequest.DestinationCountryCode != "US")
                    {
                        if (method.ServiceName == "PurolatorGround" ||                          // Ground Inter-US and Canada only
                            method.ServiceName == "PurolatorGroundUS" ||                        // Ground Inter-US and Canada only
                            method.ServiceName == "PurolatorGroundEnvelope" ||                  // Ground Inter-US and Canada only
                            method.ServiceName == "PurolatorGroundEnvelopeUS")                  // Ground Inter-US and Canada only
                        {
                            continue;
                        }
                    }

                    // Make the call
                    fullEstimateRequst.Shipment.PackageInformation.ServiceID = method.ServiceName;
                    // The same request object is sent on each pass; only ServiceID differs between
                    // the calls.
                    fullEstimateResponse = estimatingService.GetFullEstimate(fullEstimateRequst);

                    // If no errors are returned add shipping method
                    if (fullEstimateResponse.ResponseInformation.Errors.Count() == 0)
                    {
                        ShippingOption shippingOption = new ShippingOption();
                        shippingOption.ShippingMethod = method;
                        // Only the first estimate is read; an empty or null estimate array throws
                        // here and is caught, so no option is added for this method.
                        if (!String.IsNullOrEmpty(fullEstimateResponse.ShipmentEstimates[0].ExpectedDeliveryDate))
                        {
                            // DateTime.Parse uses the current culture, and an unparsable date
                            // throws, is caught, and leaves this method without an option.
                            shippingOption.DeliveryDate = DateTime.Parse(fullEstimateResponse.ShipmentEstimates[0].ExpectedDeliveryDate);
                        }
                        // Not provided in Purolator response
                        shippingOption.CurrencyCultureCode = "en-CA";
                        shippingOption.TotalAmount = fullEstimateResponse.ShipmentEstimates[0].TotalPrice;
                        shippingResponse.ShippingOptions.Add(shippingOption);
                    }
                    else
                    {
                        // Only the first error is reported; any further errors appear only in the
                        // DetailedResponse XML.
                        shippingResponse.Message += fullEstimateResponse.ResponseInformation.Errors[0].Code + " " + fullEstimateResponse.ResponseInformation.Errors[0].Description;
                    }

                    // Runs after the option is added, so if writing the XML throws, the option
                    // stays in the list while the exception text is still appended to Message.
                    WriteCalculateResponse(fullEstimateResponse, requestResponse);
                }
                catch (Exception e)
                {
                    // Catching inside the loop lets the remaining methods still be tried after one
                    // call fails.
                    shippingResponse.Message += e.Message;
                }
            }

            // Success depends only on the option count, so Message may hold errors from other
            // methods even when the code is Success.
            if (shippingResponse.ShippingOptions.Count > 0)
            {
                shippingResponse.ResponseCode = ResponseCodeType.Success;
            }
            else
            {
                shippingResponse.ResponseCode = ResponseCodeType.Error;
            }

            // Methods skipped by the filter or the country rules, and calls that threw before
            // reaching WriteCalculateResponse, leave no entry here.
            shippingResponse.DetailedResponse = requestResponse.ToString();

            return shippingResponse;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies one estimate reply into a CalculateResponse element under requestResponse,
        /// listing the errors first and then each estimate with its taxes, surcharges and option
        /// prices. It is called inside the caller's try block, so a null Errors or
        /// ShipmentEstimates array throws there and only adds to Message.
        /// </summary>
        private void WriteCalculateResponse(GetFullEstimateResponseContainer response, XElement requestResponse)
        {
            XElement calculateResponse = new XElement("CalculateResponse");
            // Attached before it is filled, so the child elements added below appear in the tree
            // built by the caller.
            requestResponse.Add(calculateResponse);

            // ResponseInformation (errors)

            XElement responseInformation = new XElement("ResponseInformation");
            calculateResponse.Add(responseInformation);

            XElement errors = new XElement("Errors");

            // Each Error becomes an element with its additional information, code and description,
            // in that order.
            foreach (Error error in response.ResponseInformation.Errors)
            {
                errors.Add(new XElement("Error",
                    new XElement("AdditionalInformation", error.AdditionalInformation),
                    new XElement("Code", error.Code),
                    new XElement("Description", error.Description)
                    ));
            }

            responseInformation.Add(errors);

            // ShipmentEstimates
            XElement shipmentEstimates = new XElement("ShipmentEstimates");
            calculateResponse.Add(shipmentEstimates);

            // Every estimate in the reply is written here, not only the first one that
            // GetShippingOptions uses for the price.
            foreach (ShipmentEstimate shipmentEstimate in response.ShipmentEstimates)
            {
                XElement estimate = new XElement("ShipmentEstimate",
                    new XElement("BasePrice", shipmentEstimate.BasePrice),
                    new XElement("EstimatedTransitDays", shipmentEstimate.EstimatedTransitDays),
                    new XElement("EstimatedTransitDaysSpecified", shipmentEstimate.EstimatedTransitDaysSpecified),
                    new XElement("ExpectedDeliveryDate", shipmentEstimate.ExpectedDeliveryDate),
                    new XElement("ServiceID", shipmentEstimate.ServiceID),
                    new XElement("ShipmentDate", shipmentEstimate.ShipmentDate),
                    new XElement("TotalPrice", shipmentEstimate.TotalPrice)
                    );

                // Taxes
                if (shipmentEstimate.Taxes != null)
                {
                    // The query yields one Tax element per entry, and XElement takes the resulting
                    // sequence as its children.
                    estimate.Add(new XElement("Taxes", (from t in shipmentEstimate.Taxes
                                                        select new XElement("Tax",
                                                            new XElement("Amount", t.Amount),
                                                            new XElement("Description", t.Description),
                                                            new XElement("Type", t.Type)
                                                            ))));
                }

                // Surcharges
                if (shipmentEstimate.Surcharges != null)
                {
                    estimate.Add(new XElement("Surcharges", (from s in shipmentEstimate.Surcharges
                                                             select new XElement("Surcharge",
                                                                 new XElement("Amount", s.Amount),
                                                                 new XElement("Description", s.Description),
                                                                 new XElement("Type", s.Type)
                                                                 ))));
                }

                // Option Prices
                if (shipmentEstimate.OptionPrices != null)
                {
                    estimate.Add(new XElement("OptionPrices", (from o in shipmentEstimate.OptionPrices
                                                               select new XElement("OptionPrice",
                                                                   new XElement("Amount", o.Amount),
                                                                   new XElement("Description", o.Description),
                                                                   new XElement("ID", o.ID)
                                                                   ))));
                }

                // Each estimate element is attached only after its optional sections are added, so
                // it is complete when it joins the tree.
                shipmentEstimates.Add(estimate);
            }
            responseInformation.Add(shipmentEstimates);
        }

        #endregion

        #endregion
    }
}
