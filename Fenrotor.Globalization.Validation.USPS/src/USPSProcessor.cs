/*
 * Checks a US postal address against a USPS address-validation gateway and maps the reply onto the
 * shared ValidationResponse type. The constructors fix the user ID, the timeout and the test or
 * live gateway URL, and Validate reads them on each call. Validate builds one XML request from the
 * caller's address, posts it URL-encoded, and then sorts the reply into success, error or a list
 * of candidate addresses. Any exception on the way becomes a Failure response rather than escaping
 * to the caller.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Fenrotor.Net;
using System.Web;

namespace Fenrotor.Globalization.Validation.USPS
{
    public class USPSProcessor : Processor
    {
        /// <summary>
        /// Sent with each request as the user ID attribute on the XML root.
        /// </summary>
        private string userID;
        private string password;
        /// <summary>
        /// Chosen once in the constructor from testMode, so a processor cannot switch gateways
        /// later.
        /// </summary>
        private string gatewayUrl;
        private bool testMode;

        /// <summary>
        /// Initializes a new instance of the USPSProcessor class.
        /// </summary>
        public USPSProcessor()
            : this("", false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the USPSProcessor class.
        /// </summary>
        public USPSProcessor(string userID, bool testMode)
            : this(userID, 30000, testMode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the USPSProcessor class.
        /// </summary>
        public USPSProcessor(string userID,
               int timeout, bool testMode)
        {
            this.userID = "";
            this.password = "";
            this.gatewayUrl = "";

            this.userID = userID;
            this.testMode = testMode;
            // Stores the timeout in the inherited Timeout, which Validate passes to the HTTP post.
            this.Timeout = timeout;            

            if (this.testMode)
            {
                gatewayUrl = USPSStrings.Gateway_Url_Test;
            }
            else
            {
                gatewayUrl = USPSStrings.Gateway_Url;
            }

            // This setting belongs to ServicePointManager for the whole process, so building any
            // processor also changes TLS settings for other HTTP callers in the application.
            System.Net.ServicePointManager.SecurityProtocol =
               System.Net.SecurityProtocolType.Tls |
               System.Net.SecurityProtocolType.Tls11 | 
               System.Net.SecurityProtocolType.Tls12;
        } // end of public USPSProcessor(string, int, bool)

        public override ValidationResponse Validate(ValidationRequest request)
        {
            ValidationResponse response = new ValidationResponse();

            try
            {
                // Non-US addresses are rejected before any network call is made.
                if (request.Address.CountryCode != "US")
                {
                    response.Message = USPSStrings.Error_Not_US_Address;
                    response.ResponseCode = ResponseCodeType.Failure;
                    return response;
                }

                string parsedPostalCode = request.Address.PostalCode;
                string parsedPaddOn = "";

                // Splits at the first hyphen, so "12345-6789" gives Zip5 "12345" and Zip4 "6789",
                // and a code without a hyphen keeps an empty Zip4. A null PostalCode throws here
                // and ends in the catch below as a Failure.
                if (parsedPostalCode.Contains("-"))
                {
                    parsedPaddOn = parsedPostalCode.Substring(parsedPostalCode.IndexOf("-") + 1);
                    parsedPostalCode = parsedPostalCode.Substring(0, parsedPostalCode.IndexOf("-"));
                }
                

                // The caller's Unit goes into Address1 and Street into Address2, and the reply
                // parsing below maps them back the same way.
                XElement reqXml = new XElement(USPSStrings.Xml_AddressValidationRequest,
                                    new XAttribute(USPSStrings.Attr_Name_User_Id, this.userID),
                                        new XElement(USPSStrings.Xml_Request_Revision, USPSStrings.Request_Revision),
                                        new XElement(USPSStrings.Xml_Address, new XAttribute(USPSStrings.Attr_Name_Id, USPSStrings.Attr_Value_Args_Id),
                                            new XElement(USPSStrings.Xml_Address1, request.Address.Unit),
                                            new XElement(USPSStrings.Xml_Address2, request.Address.Street),
                                            new XElement(USPSStrings.Xml_City, request.Address.City),
                                            new XElement(USPSStrings.Xml_State, string.IsNullOrEmpty(request.Address.SubdivisionCode) ? "" : request.Address.SubdivisionCode.Substring(3)),
                                            new XElement(USPSStrings.Xml_Zip5, parsedPostalCode),
                                            new XElement(USPSStrings.Xml_Zip4, parsedPaddOn)                                                                                        
                                        )
                                    );

                
                // The XML is serialized without indentation and URL-encoded, then appended to the
                // Api prefix to form the posted body.
                string strReq = USPSStrings.Api + HttpUtility.UrlEncode(reqXml.ToString(SaveOptions.DisableFormatting));                


                string xmlResponse = NetUtil.HttpWebPost(this.gatewayUrl, strReq, this.Timeout);
                XDocument xmlDoc = XDocument.Parse(xmlResponse);

                // When the root has this name, the text of the first Address element becomes the
                // message, and no Address list is filled. If there is no Address element, .Value
                // throws and the catch turns it into a Failure.
                if (xmlDoc.Root.Name.ToString() == USPSStrings.Xml_AddressValidationResponse)
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    response.Message = xmlDoc.Descendants(USPSStrings.Xml_Address).FirstOrDefault().Value;
                }
                else if (xmlDoc.Descendants(USPSStrings.Xml_IsError).Count() > 0)
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                    response.Message = xmlDoc.Descendants(USPSStrings.Xml_Description).FirstOrDefault().Value;
                }
                else
                {
                    // Each Address element becomes one candidate. City and State must be present,
                    // because reading their .Value without a null check throws and ends in the
                    // catch.
                    foreach (XElement element in xmlDoc.Descendants(USPSStrings.Xml_Address))
                    {
                        Address address = new Address();
                        address.City = element.Element(USPSStrings.Xml_City).Value;
                        address.CountryCode = request.Address.CountryCode;

                        if (element.Element(USPSStrings.Xml_Zip5) != null
                            && !string.IsNullOrEmpty(element.Element(USPSStrings.Xml_Zip5).Value))
                        {
                            address.PostalCode = element.Element(USPSStrings.Xml_Zip5).Value;
                        }

                        if (element.Element(USPSStrings.Xml_Zip4) != null
                            && !string.IsNullOrEmpty(element.Element(USPSStrings.Xml_Zip4).Value))
                        {
                            // Appended after Zip5, so "12345" and "6789" become "12345-6789".
                            address.PostalCode += "-" + element.Element(USPSStrings.Xml_Zip4).Value;
                        }

                        if (element.Element(USPSStrings.Xml_Address1) != null
                            && !string.IsNullOrEmpty(element.Element(USPSStrings.Xml_Address1).Value))
                        {
                            address.Unit = element.Element(USPSStrings.Xml_Address1).Value;
                        }

                        if (element.Element(USPSStrings.Xml_Address2) != null
                            && !string.IsNullOrEmpty(element.Element(USPSStrings.Xml_Address2).Value))
                        {
                            address.Street = element.Element(USPSStrings.Xml_Address2).Value;
                        }

                        address.SubdivisionCode = USPSStrings.Prefix_Subdivision_Code + element.Element(USPSStrings.Xml_State).Value.ToUpper();

                        address.AddressType = AddressType.Unknown;

                        // The type stays Unknown unless DPV_Confirmation matches the Y constant,
                        // which gives Carrier, or the N constant, which gives PostOfficeBox.
                        if (element.Element(USPSStrings.Xml_DPV_Confirmation) != null)
                        {
                            if (element.Element(USPSStrings.Xml_DPV_Confirmation).Value == USPSStrings.Uspds_DPV_Confirmation_Y)
                            {
                                address.AddressType = AddressType.Carrier;
                            }
                            else if (element.Element(USPSStrings.Xml_DPV_Confirmation).Value == USPSStrings.Uspds_DPV_Confirmation_N)
                            {
                                address.AddressType = AddressType.PostOfficeBox;
                            }
                        }              

                        response.Addresses.Add(address);
                    }

                    // Candidates found through this branch are reported as PartialSuccess and
                    // never as Success.
                    if (response.Addresses.Count > 0)
                    {
                        response.ResponseCode = ResponseCodeType.PartialSuccess;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Failure;                    
                    }
                }

                // Wraps the reply root inside a new AddressValidationResponse element, so callers
                // see the raw reply under a fixed outer name.
                XElement detElement = new XElement(USPSStrings.Xml_AddressValidationResponse, xmlDoc.Root);
                response.DetailedResponse = detElement.ToString();

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failure;
                response.Message = ex.Message;
                return response;
            }
            
        } // end of public override ValidationResponse Validate(ValidationRequest request)
    }
}
