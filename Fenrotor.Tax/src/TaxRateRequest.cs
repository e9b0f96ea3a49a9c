/*
 * Holds everything a Processor needs to price or record tax for one order: identifiers, an origin
 * and a destination address, the line items and up to five exemption numbers. It is passed to
 * GetTaxRates, and TaxCommitmentRequest extends it for CommitTax, so both calls read the same
 * fields. The TaxRateResponse constructor walks RequestDetails to build its lines, so the list has
 * to be filled before that response is created. String fields start as empty strings, so unset
 * values read as "" unless a caller assigns null.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Tax
{

    ///<summary>
    ///A request detailing information about a certain query of a taxing authority.
    ///</summary>
    [System.SerializableAttribute()]
    public class TaxRateRequest
    {
        ///<summary>
        ///Identifier corresponding to a shopping cart order. 
        ///</summary>
        public string OrderID
        {
            get { return this.orderID; }
            set { this.orderID = value; }
        }
        /// <summary>
        /// Like every string field in this class it starts as an empty string, and calling the
        /// setter with null replaces that default with null.
        /// </summary>
        private string orderID = "";

        public string UserID
        {
            get { return this.userID; }
            set { this.userID = value; }
        }
        private string userID = "";

        public string PurchaseOrderNumber
        {
            get { return this.purchaseOrderNumber; }
            set { this.purchaseOrderNumber = value; }
        }
        private string purchaseOrderNumber = "";

        public string OriginStreet
        {
            get { return this.originStreet; }
            set { this.originStreet = value; }
        }
        private string originStreet = "";
        
        public string OriginUnit
        {
            get { return this.originUnit; }
            set { this.originUnit = value; }
        }
        private string originUnit = "";

        public string OriginDistrict
        {
            get { return this.originDistrict; }
            set { this.originDistrict = value; }
        }
        private string originDistrict = "";

        /// <summary>
        /// Read-only and rebuilt from OriginStreet and OriginUnit on each read. The unit is
        /// appended after ", " only when it is neither null nor empty, so "12 Main St" with unit
        /// "Suite 4" gives "12 Main St, Suite 4", and with unit "" gives "12 Main St". A null
        /// street concatenates as empty, which gives ", Suite 4".
        /// </summary>
        public string OriginStreetSingleLine
        {
            get { return this.originStreet + (string.IsNullOrEmpty(this.originUnit) ? "" : ", " + this.originUnit); }
        }

        public string OriginCity
        {
            get { return this.originCity; }
            set { this.originCity = value; }
        }
        private string originCity = "";

        public string OriginSubdivisionCode
        {
            get { return this.originSubdivisionCode; }
            set { this.originSubdivisionCode = value; }
        }
        private string originSubdivisionCode = "";

        public string OriginPostalCode
        {
            get { return this.originPostalCode; }
            set { this.originPostalCode = value; }
        }
        private string originPostalCode = "";

        public string OriginCountryCode
        {
            get { return this.originCountryCode; }
            set { this.originCountryCode = value; }
        }
        private string originCountryCode = "";

        public string DestinationStreet
        {
            get { return this.destinationStreet; }
            set { this.destinationStreet = value; }
        }
        private string destinationStreet = "";

        public string DestinationUnit
        {
            get { return this.destinationUnit; }
            set { this.destinationUnit = value; }
        }
        private string destinationUnit = "";

        public string DestinationDistrict
        {
            get { return this.destinationDistrict; }
            set { this.destinationDistrict = value; }
        }
        private string destinationDistrict = "";

        /// <summary>
        /// Built the same way as OriginStreetSingleLine, from the destination street and unit.
        /// </summary>
        public string DestinationStreetSingleLine
        {
            get { return this.destinationStreet + (string.IsNullOrEmpty(this.destinationUnit) ? "" : ", " + this.destinationUnit); }
        }

        public string DestinationCity
        {
            get { return this.destinationCity; }
            set { this.destinationCity = value; }
        }
        private string destinationCity = "";

        public string DestinationSubdivisionCode
        {
            get { return this.destinationSubdivisionCode; }
            set { this.destinationSubdivisionCode = value; }
        }
        private string destinationSubdivisionCode = "";

        public string DestinationPostalCode
        {
            get { return this.destinationPostalCode; }
            set { this.destinationPostalCode = value; }
        }
        private string destinationPostalCode = "";

        public string DestinationCountryCode
        {
            get { return this.destinationCountryCode; }
            set { this.destinationCountryCode = value; }
        }
        private string destinationCountryCode = "";

        /// <summary>
        /// Starts as an empty list, so items can be added without creating one first. The
        /// TaxRateResponse constructor copies the items present at that moment into one response
        /// line each, so an item added later gets no line. If this property is set to null, that
        /// constructor throws when it enumerates the list.
        /// </summary>
        public List<TaxRateRequestDetail> RequestDetails
        {
            get { return this.requestDetails; }
            set { this.requestDetails = value; }
        }
        private List<TaxRateRequestDetail> requestDetails = new List<TaxRateRequestDetail>();

        /// <summary>
        /// There are five independent exemption slots, each defaulting to an empty string. Nothing
        /// in this class checks, orders or combines them.
        /// </summary>
        public string TaxExemptionNumber1
        {
            get { return this.taxExemptionNumber1; }
            set { this.taxExemptionNumber1 = value; }
        }
        private string taxExemptionNumber1 = "";

        public string TaxExemptionNumber2
        {
            get { return this.taxExemptionNumber2; }
            set { this.taxExemptionNumber2 = value; }
        }
        private string taxExemptionNumber2 = "";

        public string TaxExemptionNumber3
        {
            get { return this.taxExemptionNumber3; }
            set { this.taxExemptionNumber3 = value; }
        }
        private string taxExemptionNumber3 = "";

        public string TaxExemptionNumber4
        {
            get { return this.taxExemptionNumber4; }
            set { this.taxExemptionNumber4 = value; }
        }
        private string taxExemptionNumber4 = "";
        
        public string TaxExemptionNumber5
        {
            get { return this.taxExemptionNumber5; }
            set { this.taxExemptionNumber5 = value; }
        }
        private string taxExemptionNumber5 = "";

    }

}
