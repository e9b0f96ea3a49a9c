/*
 * Holds the fixed texts of a USPS Verify exchange as read-only properties, each returning one
 * literal, so that request building and reply parsing share a single spelling of every element,
 * attribute and value. The production and test gateways differ only in host and endpoint name.
 */
namespace Fenrotor.Globalization.Validation.USPS
{
    /// <summary>
    /// The texts of the USPS address validation request and reply (API=Verify), in the manner of a
    /// resource designer class: the gateway URLs, the XML element and attribute names, and messages.
    /// </summary>
    internal static class USPSStrings
    {
        internal static string Gateway_Url { get { return "http://production.shippingapis.com/ShippingAPI.dll"; } }
        internal static string Gateway_Url_Test { get { return "http://testing.shippingapis.com/ShippingAPITest.dll"; } }
        /// <summary>
        /// Ends with the XML= parameter name, so any text appended directly after it becomes that
        /// parameter's value.
        /// </summary>
        internal static string Api { get { return "API=Verify&XML="; } }
        internal static string Error_Not_US_Address { get { return "Only addresses in the United States can be validated."; } }

        internal static string Xml_AddressValidationRequest { get { return "AddressValidateRequest"; } }
        internal static string Xml_AddressValidationResponse { get { return "AddressValidateResponse"; } }
        internal static string Attr_Name_User_Id { get { return "USERID"; } }
        internal static string Xml_Request_Revision { get { return "Revision"; } }
        /// <summary>
        /// Value written into the Revision element of a request.
        /// </summary>
        internal static string Request_Revision { get { return "1"; } }
        internal static string Xml_Address { get { return "Address"; } }
        internal static string Attr_Name_Id { get { return "ID"; } }
        /// <summary>
        /// Value written to the ID attribute of the request's Address element.
        /// </summary>
        internal static string Attr_Value_Args_Id { get { return "0"; } }
        internal static string Xml_Address1 { get { return "Address1"; } }
        internal static string Xml_Address2 { get { return "Address2"; } }
        internal static string Xml_City { get { return "City"; } }
        internal static string Xml_State { get { return "State"; } }
        internal static string Xml_Zip5 { get { return "Zip5"; } }
        internal static string Xml_Zip4 { get { return "Zip4"; } }
        /// <summary>
        /// Name of the Error element in a reply, not a flag value.
        /// </summary>
        internal static string Xml_IsError { get { return "Error"; } }
        internal static string Xml_Description { get { return "Description"; } }
        internal static string Xml_DPV_Confirmation { get { return "DPVConfirmation"; } }
        /// <summary>
        /// The two DPVConfirmation values that have constants here, Y and N.
        /// </summary>
        internal static string Uspds_DPV_Confirmation_Y { get { return "Y"; } }
        internal static string Uspds_DPV_Confirmation_N { get { return "N"; } }
        /// <summary>
        /// Prefix of an ISO 3166-2 code for a US state, as in "US-CA"; adding or removing it
        /// converts between that form and the two-letter State element.
        /// </summary>
        internal static string Prefix_Subdivision_Code { get { return "US-"; } }
    }
}
