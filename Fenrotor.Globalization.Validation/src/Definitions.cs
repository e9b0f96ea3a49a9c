/*
 * Holds the data passed through address validation. A ValidationRequest wraps one Address, and a
 * Processor subclass turns it into a ValidationResponse that carries a response code, messages and
 * candidate Addresses. Address stores its parts as strings and builds one-line forms by joining
 * them with commas, looking up subdivision and country names from their codes. ValidationResponse
 * derives approval from the numeric value of its response code. Several ResponseCodeType names are
 * aliases that share values with the main codes.
 */
using System;
using System.Collections.Generic;


namespace Fenrotor.Globalization.Validation
{
  #region Address Class
  [Serializable]
  public class Address
  {
    #region Proprieties
    public AddressType AddressType
    {
      get { return addressType; }
      set { addressType = value; }
    }

    public string Street
    {
      get { return street; }
      set { street = value; }
    }

    public string Unit
    {
      get { return unit; }
      set { unit = value; }
    }

    public string District
    {
      get { return district; }
      set { district = value; }
    }

    public string StreetSingleLine
    {
      get
      {
        // Unit is appended after a comma only when non-empty, so Street "1 Main St" with Unit "Apt
        // 2" gives "1 Main St, Apt 2", and with no unit just "1 Main St".
        return street + (String.IsNullOrEmpty(unit) ? "" : ", " + unit);
      }
    }

    public string AddressSingleLine
    {
      get
      {
        // District and subdivision are added only when non-empty, but City, PostalCode and the
        // country name are always appended, so an empty city still leaves its comma. The
        // subdivision and country parts are names looked up from their codes, not the codes
        // themselves.
        string address = StreetSingleLine;
        if (!String.IsNullOrEmpty(District))
            address += ", " + District;
        address += ", " + City;
        if (!String.IsNullOrEmpty(SubdivisionCode))
          address += ", " + Subdivision.GetSubdivisionByIsoCode(SubdivisionCode).Name;
        address += ", " + PostalCode;
        address += ", " + Country.GetCountryByIsoAlpha2Code(CountryCode).Name;

        return address;
      }
    }

    public string City
    {
      get { return city; }
      set { city = value; }
    }

    public string SubdivisionCode
    {
      get { return subdivisionCode; }
      set { subdivisionCode = value; }
    }

    public string PostalCode
    {
      get { return postalCode; }
      set { postalCode = value; }
    }

    public string CountryCode
    {
      get { return countryCode; }
      set { countryCode = value; }
    }
    #endregion

    #region Attributes
    /// <summary>
    /// Fields start as empty strings, so the concatenations and IsNullOrEmpty checks above see
    /// empty text on a freshly created Address.
    /// </summary>
    private string street = "";
    private string unit = "";
    private string district = "";
    private string city = "";
    private string subdivisionCode = "";
    private string postalCode = "";
    private string countryCode = "";
    /// <summary>
    /// AddressType has no member with value 0, so this initializer gives new addresses a named
    /// value.
    /// </summary>
    private AddressType addressType = Validation.AddressType.Undetermined;
    #endregion
  }
  #endregion

  #region Validation Request
  [Serializable]
  public class ValidationRequest : IComparable<ValidationRequest>
  {
    #region Proprieties
    public Address Address
    {
      get { return address; }
      set { address = value; }
    }
    #endregion

    #region Public functions
    /// <summary>
    /// Returns 0 when AddressType, City, CountryCode, PostalCode, Street and SubdivisionCode all
    /// match, and 1 otherwise. Unit and District are not compared, so two requests that differ only
    /// in unit compare as 0.
    /// </summary>
    public int CompareTo(ValidationRequest validationRequest)
    {
      int response = 1;

      if (address.AddressType == validationRequest.Address.AddressType
          && address.City == validationRequest.Address.City
          && address.CountryCode == validationRequest.Address.CountryCode
          && address.PostalCode == validationRequest.Address.PostalCode
          && address.Street == validationRequest.Address.Street
          && address.SubdivisionCode == validationRequest.Address.SubdivisionCode)
        response = 0;

      return response;
    }
    #endregion

    #region Attributes
    private Address address = new Address();
    #endregion
  }
  #endregion

  #region Validation Response
  public class ValidationResponse
  {
    #region Proprieties
    public bool Approved
    {
      // Approval comes from the numeric code. Approved (1) and PartialSuccess (2) are below 100
      // and give true, while Declined (100), GatewayError (200) and NetworkError (300) give false.
      get { return (int)responseCode < 100; }
    }

    public ResponseCodeType ResponseCode
    {
      get { return responseCode; }
      set { responseCode = value; }
    }

    public string Message
    {
      get { return message; }
      set { message = value; }
    }

    public string DetailedResponse
    {
      get { return detailedResponse; }
      set { detailedResponse = value; }
    }

    public List<Address> Addresses
    {
      get { return addresses; }
      set { addresses = value; }
    }
    #endregion

    #region Attributes
    /// <summary>
    /// Starting at GatewayError means a response whose code is never set reports Approved as false.
    /// </summary>
    private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
    private string detailedResponse = "";
    private string message = "";
    private List<Address> addresses = new List<Address>();
    #endregion
  }
  #endregion

  #region Processor Definitions
  /// <summary>
  /// Base for validation back ends. Validate and TestConnection are virtual and throw
  /// NotImplementedException here, so a subclass overrides them to supply behaviour.
  /// </summary>
  public class Processor
  {
    #region Processing functions
    public virtual ValidationResponse Validate(ValidationRequest request)
    {
      throw new NotImplementedException();
    }

    public virtual bool TestConnection()
    {
      throw new NotImplementedException();
    }
    #endregion

    #region Timeout
    public int Timeout
    {
      get { return timeout; }
      set { timeout = value; }
    }
    private int timeout = 30000;
    #endregion
  }
  #endregion

  #region Enumerations
  [Serializable]
  public enum AddressType
  {
    Undetermined = 1,
    Residential,
    Commercial,
    PostOfficeBox,
    Carrier,

    // The name used by processors written against another version of this enumeration.
    Unknown = Undetermined
  }

  /// <summary>
  /// Values below 100 are the approving codes read by ValidationResponse.Approved. The aliases
  /// below share values with earlier members, so Enum.ToString on such a value may return either
  /// name.
  /// </summary>
  public enum ResponseCodeType
  {
    Approved = 1,
    Declined = 100,
    GatewayError = 200,
    NetworkError = 300,

    // Candidate addresses were returned instead of an exact match; counts as approved (below 100).
    PartialSuccess = 2,

    // Names used by processors written against another version of this enumeration.
    Success = Approved,
    Failure = Declined,
    /// <summary>
    /// Unknown shares the value of Declined, so a response set to it is not approved.
    /// </summary>
    Unknown = Declined
  }
  #endregion
}
