/*
 * Prices shipments that start in the United States: it builds a rate request XML document, posts
 * it as a form body to the rate gateway chosen at construction, and turns the returned services
 * into shipping options. GetShippingOptions uses one request layout when origin and destination
 * are both US and another otherwise. Both layouts give each package a sequential ID, and the
 * international reply handler uses that ID to index back into the request's package list. Returned
 * service descriptions are cleaned and matched against the SupportedShippingMethods list built in
 * the constructor, and postage for the same service is summed across packages into one option.
 * Exceptions raised while posting or reading the reply become a ProcessorError response, and the
 * raw reply root is wrapped by BuildDetailedResponse.
 */
namespace Fenrotor.Shipping.USPS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;
    using System.Xml.Linq;

    using Fenrotor.Globalization;
    using Fenrotor.Math.Units;
    using Fenrotor.Net;

    /// <summary>
    /// This class is used to process USPS shipping rate requests.
    /// </summary>
    public class USPSProcessor : Processor
    {
        /// <summary>
        /// Indicates whether or not the processor is using the test gateway or not.
        /// </summary>
        private bool testMode;

        /// <summary>
        /// Contains the gateway URL of the processor.
        /// </summary>
        private string gatewayUrl;

        /// <summary>
        /// Stores the user id associated with the shipping processor.
        /// </summary>
        private string userID;

        /// <summary>
        /// Stores the password associated with the user id.
        /// </summary>
        private string password;

        /// <summary>
        /// Creates a new instance of the <see cref="USPSProcessor"/> class with the specified arguments.
        /// </summary>
        public USPSProcessor()
            : this(false, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="USPSProcessor"/> class with the specified arguments.
        /// </summary>
        /// <param name="testMode">Indicates whether or not the processor is using the test gateway.</param>
        /// <param name="userID">Stores the user id associated with the processor.</param>
        /// <param name="password">Stores the password associated with the specified user id.</param>
        public USPSProcessor(bool testMode, string userID, string password)
            : this(testMode, userID, password, 30000)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="USPSProcessor"/> class with the specified arguments.
        /// </summary>
        /// <param name="testMode">Indicates whether or not the processor is using the test gateway or not.</param>
        /// <param name="userID">Stores the user id associated with the shipping processor.</param>
        /// <param name="password">Stores the password associated with the user id.</param>
        /// <param name="timeout">The connection timeout in milliseconds.</param>
        public USPSProcessor(bool testMode, string userID, string password, int timeout)
        {
            // These empty defaults are replaced below by the chosen gateway address and the
            // caller's credentials, so after construction the fields hold the constructor
            // arguments.
            this.gatewayUrl = string.Empty;
            this.userID = string.Empty;
            this.password = string.Empty;

            // Only rate lookups are advertised; no other processor operation is flagged for this
            // class.
            this.SupportedMethods = SupportedMethodFlag.ShippingRates;
            // A returned service is priced only if its cleaned, upper-cased description equals the
            // Carrier of an entry here, so a renamed service drops out of the results until it is
            // added. Entries must stay in upper case because the description is upper-cased before
            // comparison.
            this.SupportedShippingMethods = new List<ShippingMethod>() 
                                            {
                                               new ShippingMethod("EXPRESS MAIL INTERNATIONAL (EMS)", "EMS", "HIGH"),
                                               new ShippingMethod("EMS FLAT RATE ENVELOPE", "EMS", "HIGH"),
                                               new ShippingMethod("GLOBAL EXPRESS GUARANTEED (GXG)", "GlobalDistribution", "HIGH"),
                                               new ShippingMethod("FIRST-CLASS MAIL INTERNATIONAL", "FirstClass", "MEDIUM"),
                                               new ShippingMethod("FIRST-CLASS MAIL INTERNATIONAL FLAT", "FirstClass", "MEDIUM"),
                                               new ShippingMethod("FIRST-CLASS MAIL INTERNATIONAL LARGE ENVELOPE", "FirstClass", "MEDIUM"),
                                               new ShippingMethod("FIRST-CLASS MAIL INTERNATIONAL LARGE ENVELOPE FLAT", "FirstClass", "MEDIUM"),
                                               new ShippingMethod("FIRST-CLASS MAIL INTERNATIONAL PACKAGE", "FirstClass", "MEDIUM"),
                                               new ShippingMethod("FIRST-CLASS MAIL INTERNATIONAL LETTERS", "FirstClass", "MEDIUM"),
                                               new ShippingMethod("FIRST-CLASS MAIL INTERNATIONAL PARCEL", "FirstClass", "MEDIUM"),
                                               new ShippingMethod("PRIORITY MAIL INTERNATIONAL FLAT RATE ENVELOPE", "PriorityMail", "MEDIUM"),
                                               new ShippingMethod("PRIORITY MAIL INTERNATIONAL FLAT RATE BOX", "PriorityMail", "MEDIUM"),
                                               new ShippingMethod("PRIORITY MAIL INTERNATIONAL", "PriorityMail", "MEDIUM"),
                                               new ShippingMethod("PRIORITY MAIL INTERNATIONAL SMALL FLAT RATE BOX", "PriorityMail", "MEDIUM"),
                                               new ShippingMethod("USPS GXG ENVELOPES", "USPSGXG Envelopes", "HIGH"),
                                               new ShippingMethod("USPS GXG FIXED WEIGHT ENVELOPES", "USPSGXG Fixed Weight Envelopes", "HIGH")
                                            };

            // The mode is fixed for the lifetime of the instance, because the gateway address is
            // chosen once here and never recomputed.
            this.testMode = testMode;
            if (this.testMode)
            {
                this.gatewayUrl = "http://testing.shippingapis.com/ShippingAPITest.dll";
            }
            else
            {
                this.gatewayUrl = "http://production.shippingapis.com/ShippingAPI.dll";
            }

            this.userID = userID;
            this.password = password;

            // Timeout is in milliseconds and is passed to every post in GetShippingOptions; the
            // two shorter constructors default it to 30000, which is 30 seconds.
            this.Timeout = timeout;
            
            // Enable support for TLS1.1 and TLS1.2
            // Related Links: 
            // http://stackoverflow.com/a/14222499
            // https://github.com/aspnet/Announcements/issues/55
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Get's the shipping costs for the specified shipping requests.
        /// </summary>
        /// <param name="shippingRequest">An instance of the <see cref="ShippingRequest"/> class containing the shipping request.</param>
        /// <param name="universalServiceNameFilter">An array containing the universal service names for which pricing will be retrieved. If this array is null, then pricing will be retrieved for all available universal service names.</param>
        /// <returns>An instance containing the response for the specified request.</returns>
        public override ShippingResponse GetShippingOptions(ShippingRequest shippingRequest, string[] universalServiceNameFilter)
        {
            ShippingResponse response = new ShippingResponse();

            // Requests from any other origin get InvalidCountry without contacting the gateway.
            // The codes are compared with exact, case-sensitive string equality, so an origin code
            // that differs only in letter case from the country's own code is rejected.
            if (shippingRequest.OriginCountryCode == Country.GetCountryByIsoAlpha2Code("US").IsoAlpha2Code)
            {
                var xmlString = string.Empty;

                // When both ends are domestic, the request lists ZIP codes and mail types.
                // Otherwise it names the destination country instead of a destination ZIP.
                if (shippingRequest.DestinationCountryCode == Country.GetCountryByIsoAlpha2Code("US").IsoAlpha2Code)
                {
                    // Create the request object.
                    XElement request = new XElement("GlobalShipmentResponseRequest", new XAttribute("USERID", this.userID));

                    // Add the revision.
                    request.Add(new XElement("Revision", "2"));

                    // Add the packages in order.
                    int packageCount = 0;

                    // Packages are numbered 0, 1, 2 in list order, so each ID equals the package's
                    // index in shippingRequest.Packages.
                    foreach (ShippingPackage package in shippingRequest.Packages)
                    {
                        XElement packageElement = new XElement("Package", new XAttribute("ID", packageCount++));
                        request.Add(packageElement);

                        // Asking for every service lets the reply list all prices, which are later
                        // filtered against the supported methods.
                        packageElement.Add(new XElement("Service", "ALL"));

                        if (package.PackageType == PackageType.Flat)
                        {
                            packageElement.Add(new XElement("FirstClassMailType", "FLAT"));
                        }
                        else
                        {
                            packageElement.Add(new XElement("FirstClassMailType", "PACKAGE"));
                        }

                        // Only the first five characters of each postal code are sent, so
                        // "12345-6789" becomes "12345" and shorter codes pass through unchanged. A
                        // null postal code throws here, outside the try block, so the exception
                        // reaches the caller.
                        packageElement.Add(new XElement("ZipOrigination", shippingRequest.OriginPostalCode.Length > 5 ? shippingRequest.OriginPostalCode.Substring(0, 5) : shippingRequest.OriginPostalCode));
                        packageElement.Add(new XElement("ZipDestination", shippingRequest.DestinationPostalCode.Length > 5 ? shippingRequest.DestinationPostalCode.Substring(0, 5) : shippingRequest.DestinationPostalCode));

                        // The whole weight is sent as ounces rounded to two decimals, and Pounds
                        // is fixed at 0 so the gateway does not add a second weight component.
                        double weightInOunce = System.Math.Round(Unit.Gram.Convert(package.Weight, Unit.Ounce), 2);

                        packageElement.Add(new XElement("Pounds", 0));
                        packageElement.Add(new XElement("Ounces", weightInOunce));

                        // Convert the measurements to inch.
                        double depthInInch = System.Math.Round(Unit.Centimeter.Convert(package.Depth, Unit.Inch), 2);
                        double heightInInch = System.Math.Round(Unit.Centimeter.Convert(package.Height, Unit.Inch), 2);
                        double widthInInch = System.Math.Round(Unit.Centimeter.Convert(package.Width, Unit.Inch), 2);
                        double girthInInch = System.Math.Round(Unit.Centimeter.Convert(package.Girth, Unit.Inch), 2);
                        // A package counts as dimensional when any of its three rounded sides
                        // exceeds 12 inches. For example, 13 x 5 x 5 is dimensional, while 12 x 12
                        // x 12 is not because the test is strictly greater than.
                        bool isDimensionalPackaging = depthInInch > 12 || heightInInch > 12 || widthInInch > 12;

                        // A dimensional package is flagged as not machinable; otherwise the
                        // element is sent empty.
                        if (isDimensionalPackaging)
                        {
                            packageElement.Add(new XElement("MachinableParcel", "False"));
                        }
                        else
                        {
                            packageElement.Add(new XElement("MachinableParcel"));
                        }

                        // This flag follows the same dimensional test as the machinable flag
                        // above.
                        if (isDimensionalPackaging)
                        {
                            packageElement.Add(new XElement("POBoxFlag", "Y"));
                        }
                        else
                        {
                            packageElement.Add(new XElement("POBoxFlag", "N"));
                        }

                        packageElement.Add(new XElement("Value", widthInInch));
                        packageElement.Add(new XElement("Length", depthInInch));
                        packageElement.Add(new XElement("Width", heightInInch));
                        packageElement.Add(new XElement("Girth", girthInInch));
                        packageElement.Add(new XElement("InsuredAmount", package.InsurredAmount));

                        if (package.PackageType == PackageType.FlatRateEnvelope)
                        {
                            packageElement.Add(new XElement("UseFlatRateEnvelope", "true")); 
                        }

                        // ExtraServices is false when any side is under 0.25 or over 34 inches, or
                        // when the weight is under 6 or over 560 ounces (35 * 16). For example, a
                        // 10 x 10 x 10 inch, 8 ounce package gets true, and the same box at 600
                        // ounces gets false.
                        if (depthInInch < 0.25 || widthInInch < 0.25 || heightInInch < 0.25 ||
                            depthInInch > 34 || widthInInch > 34 || heightInInch > 34 || 
                            weightInOunce < 6 || weightInOunce  > (35 * 16))
                        {
                            packageElement.Add(new XElement("ExtraServices", false));
                        }
                        else
                        {
                            packageElement.Add(new XElement("ExtraServices", true));
                        }

                        // ShipDate is added only when the request carries a date; otherwise the
                        // element is left out entirely.
                        if (shippingRequest.ShippingDate != null)
                        {
                            packageElement.Add(new XElement("ShipDate", shippingRequest.ShippingDate.Value.ToString("MM/dd/yyyy")));
                        }
                    }

                    // Convert the request to XML.
                    xmlString = "API=RateV2&XML=" + HttpUtility.UrlEncode(request.ToString(SaveOptions.DisableFormatting));
                }
                else
                {
                    // Create the request object.
                    XElement request = new XElement("IntlRateV2Request", new XAttribute("USERID", this.userID));

                    // Add the revision.
                    request.Add(new XElement("Revision", "2"));

                    // Add the packages.
                    int packageCount = 0;

                    // IDs are numbered the same way as in the domestic branch; the reply handler
                    // below relies on them being list indexes.
                    foreach (ShippingPackage package in shippingRequest.Packages)
                    {
                        XElement packageElement = new XElement("Package", new XAttribute("ID", packageCount++));
                        request.Add(packageElement);

                        double weightInOunce = System.Math.Round(Unit.Gram.Convert(package.Weight, Unit.Ounce), 2);

                        packageElement.Add(new XElement("Pounds", 0));
                        packageElement.Add(new XElement("Ounces", weightInOunce));

                        // Convert the measurements to inch.
                        double depthInInch = System.Math.Round(Unit.Centimeter.Convert(package.Depth, Unit.Inch), 2);
                        double heightInInch = System.Math.Round(Unit.Centimeter.Convert(package.Height, Unit.Inch), 2);
                        double widthInInch = System.Math.Round(Unit.Centimeter.Convert(package.Width, Unit.Inch), 2);
                        double girthInInch = System.Math.Round(Unit.Centimeter.Convert(package.Girth, Unit.Inch), 2);
                        // The same 12-inch test as in the domestic branch sets the machinable and
                        // PO box flags further down.
                        bool isDimensionalPackaging = depthInInch > 12 || heightInInch > 12 || widthInInch > 12;

                        // The thresholds match the domestic branch: 0.25 to 34 inches per side and
                        // 6 to 560 ounces.
                        if (depthInInch < 0.25 || widthInInch < 0.25 || heightInInch < 0.25 ||
                            depthInInch > 34 || widthInInch > 34 || heightInInch > 34 || 
                            weightInOunce < 6 || weightInOunce  > (35 * 16))
                        {
                            packageElement.Add(new XElement("ExtraServices", false));
                        }
                        else
                        {
                            packageElement.Add(new XElement("ExtraServices", true));
                        }

                        // Unlike the domestic branch, this flag is driven by PackageType.Flat and
                        // is always sent, as "true" or "false".
                        if (package.PackageType == PackageType.Flat)
                        {
                            packageElement.Add(new XElement("UseFlatRateEnvelope", "true")); 
                        }
                        else
                        {
                            packageElement.Add(new XElement("UseFlatRateEnvelope", "false"));
                        }

                        packageElement.Add(new XElement("InsuredAmount", package.InsurredAmount));
                        // The destination is sent as the country's Name looked up from its ISO
                        // alpha-2 code, not as the code itself.
                        packageElement.Add(new XElement("Country", Country.GetCountryByIsoAlpha2Code(shippingRequest.DestinationCountryCode).Name));

                        if (isDimensionalPackaging)
                        {
                            packageElement.Add(new XElement("MachinableParcel", "False"));
                        }
                        else
                        {
                            packageElement.Add(new XElement("MachinableParcel"));
                        }

                        if (isDimensionalPackaging)
                        {
                            packageElement.Add(new XElement("POBoxFlag", "Y"));
                        }
                        else
                        {
                            packageElement.Add(new XElement("POBoxFlag", "N"));
                        }

                        packageElement.Add(new XElement("Value", widthInInch));
                        packageElement.Add(new XElement("Length", depthInInch));
                        packageElement.Add(new XElement("Width", heightInInch));
                        packageElement.Add(new XElement("Girth", girthInInch));
                        // The origin postal code is sent as given, without the five-character cut
                        // used in the domestic request.
                        packageElement.Add(new XElement("OriginZip", shippingRequest.OriginPostalCode));
                    }

                    // Convert the request to XML.
                    xmlString = "API=IntlRateV2&XML=" + HttpUtility.UrlEncode(request.ToString(SaveOptions.DisableFormatting));
                }

                // Everything from the post to building the detailed response runs inside this try,
                // so a timeout, unparsable reply or missing element ends in the ProcessorError
                // branch below.
                try
                {
                    // Post the request.
                    XDocument doc = XDocument.Parse(NetUtil.HttpWebPost(this.gatewayUrl, xmlString, this.Timeout));

                    // An Error root carries no prices; its Description text becomes the response
                    // message, and ResponseCode is set to InvalidRequest.
                    if (doc.Root.Name == "Error")
                    {
                        response.ResponseCode = ResponseCodeType.InvalidRequest;

                        response.Message = doc.Root.Element("Description").Value;
                    }
                    else if (doc.Root.Name == "IntlRateV2Response")
                    {
                        // Each Package in the reply is walked separately, so a service quoted for
                        // several packages is met once per package.
                        foreach (XElement package in doc.Descendants("Package"))
                        {
                            foreach (XElement serviceElement in package.Descendants("Service"))
                            {
                                // The description is upper-cased, and the listed markup fragments
                                // and asterisks are removed, so that it can equal a Carrier in
                                // SupportedShippingMethods exactly.
                                string mailService = serviceElement.Element("SvcDescription").Value.ToUpper();
                                mailService = mailService.Replace("&lt;SUP&gt;&#174;&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("&lt;SUP&gt;&#8482;&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("&lt;SUP&gt;&#174;&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("&lt;SUP&gt;SM&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("*", string.Empty);

                                // Unmatched services give null here and are ignored, so they add
                                // nothing to the response.
                                ShippingMethod method = this.SupportedShippingMethods.Where(s => s.Carrier == mailService).FirstOrDefault();

                                if (method != null)
                                {
                                    try
                                    {
                                        // Skip the services whose volume limit is exceeded by the package.
                                        if (package.Attribute("ID") != null)
                                        {
                                            // The reply's package ID is parsed back into an index
                                            // into the request's package list. This works because
                                            // the request numbered packages from 0 in list order.
                                            int packageID = int.Parse(package.Attribute("ID").Value);
                                            ShippingPackage shippingPackage = shippingRequest.Packages[packageID];

                                            // The size limits below are checked only for packages
                                            // of type FlatRateEnvelope; other package types are
                                            // priced for every matched service.
                                            if (shippingPackage.PackageType == PackageType.FlatRateEnvelope)
                                            {
                                                double depthInInch = System.Math.Round(Unit.Centimeter.Convert(shippingPackage.Depth, Unit.Inch), 2);
                                                double heightInInch = System.Math.Round(Unit.Centimeter.Convert(shippingPackage.Height, Unit.Inch), 2);
                                                double widthInInch = System.Math.Round(Unit.Centimeter.Convert(shippingPackage.Width, Unit.Inch), 2);
                                                // The value is the product of the three rounded inch
                                                // dimensions. For example, 4 x 4 x 4 gives 64, which
                                                // passes the flat rate box limit of 75.333984375,
                                                // while 5 x 5 x 5 gives 125, which skips that
                                                // service for this package.
                                                double volumeInCubicMeter = depthInInch * heightInInch * widthInInch;

                                                if (mailService == "PRIORITY MAIL INTERNATIONAL FLAT RATE BOX" && volumeInCubicMeter > 75.333984375)
                                                {
                                                    // The continue moves on to the next service of the
                                                    // same package, so this package's postage is not
                                                    // added to that service's total.
                                                    continue;
                                                }

                                                if (mailService == "PRIORITY MAIL INTERNATIONAL" && volumeInCubicMeter > 514.25)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // Options are keyed by Carrier, so the same service quoted for
                                    // several packages accumulates into one option. For example,
                                    // postage of 12.50 for package 0 and 8.25 for package 1 gives
                                    // a TotalAmount of 20.75.
                                    ShippingOption shippingOption = response.ShippingOptions.Where(so => so.ShippingMethod.Carrier == mailService).FirstOrDefault();

                                    if (shippingOption == null)
                                    {
                                        // A new option starts at zero with no delivery date and US
                                        // dollar culture, and it is added to the response before
                                        // its first postage is summed in.
                                        shippingOption = new ShippingOption();
                                        shippingOption.ShippingMethod = method;

                                        shippingOption.DeliveryDate = null;

                                        shippingOption.CurrencyCultureCode = "en-US";
                                        shippingOption.TotalAmount = decimal.Zero;

                                        response.ShippingOptions.Add(shippingOption);
                                    }

                                    // Postage is parsed with the invariant culture's decimal.Parse,
                                    // so a format that culture does not accept throws and sends the
                                    // whole call to the ProcessorError branch, leaving options
                                    // added so far in the response.
                                    shippingOption.TotalAmount += decimal.Parse(serviceElement.Element("Postage").Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }

                        // Success is set even when no returned service matched a supported method,
                        // in which case the response carries no options.
                        response.ResponseCode = ResponseCodeType.Success;
                    }
                    else
                    {
                        // Replies whose root is neither Error nor IntlRateV2Response are searched
                        // for IntlRateV2Response elements at any depth. If none exist, the loop
                        // does nothing and the result is Success with no options.
                        foreach (XElement packageElement in doc.Descendants("IntlRateV2Response"))
                        {
                            foreach (XElement serviceElement in packageElement.Descendants("Service"))
                            {
                                string mailService = serviceElement.Element("SvcDescription").Value.ToUpper();
                                mailService = mailService.Replace("&lt;SUP&gt;&#174;&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("&lt;SUP&gt;&#8482;&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("&lt;SUP&gt;&#174;&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("&lt;SUP&gt;SM&lt;&#47;SUP&gt;", string.Empty);
                                mailService = mailService.Replace("*", string.Empty);

                                ShippingMethod method = this.SupportedShippingMethods.Where(s => s.Carrier == mailService).FirstOrDefault();

                                if (method != null)
                                {
                                    // The same merging by Carrier applies here as in the branch
                                    // above, but without the package size checks.
                                    ShippingOption shippingOption = response.ShippingOptions.Where(so => so.ShippingMethod.Carrier == mailService).FirstOrDefault();

                                    if (shippingOption == null)
                                    {
                                        shippingOption = new ShippingOption();
                                        shippingOption.ShippingMethod = method;

                                        shippingOption.DeliveryDate = null;

                                        shippingOption.CurrencyCultureCode = "en-US";
                                        shippingOption.TotalAmount = decimal.Zero;

                                        response.ShippingOptions.Add(shippingOption);
                                    }

                                    shippingOption.TotalAmount += decimal.Parse(serviceElement.Element("Postage").Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }

                        response.ResponseCode = ResponseCodeType.Success;
                    }

                    // Create the detailed response.
                    response.DetailedResponse = this.BuildDetailedResponse(doc.Root);
                }
                catch (Exception ex)
                {
                    // The exception text becomes the message. Any options already added stay in
                    // the response with their partial totals.
                    response.ResponseCode = ResponseCodeType.ProcessorError;
                    response.Message = ex.Message;
                }
            }
            else
            {
                // No request is built or sent for a non-US origin.
                response.ResponseCode = ResponseCodeType.InvalidCountry;
                response.Message = "The origin country must be the United States.";
            }

            return response;
        }

        /// <summary>
        /// Builds the detail response.
        /// </summary>
        /// <param name="input">The processor's original response.</param>
        /// <returns>An XML string containing the original input and processor details.</returns>
        private string BuildDetailedResponse(XElement input)
        {
            // Create a detailed response.
            XElement detailedResponse = new XElement("DetailedResponse");

            // Add the original input to the response.
            detailedResponse.Add(input);

            // Because input already belongs to the parsed document, LINQ to XML adds a copy of it,
            // so the caller's document is left unchanged. The result is the indented XML text of
            // the wrapper element.
            return detailedResponse.ToString();
        }
    }
}
