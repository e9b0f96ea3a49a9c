using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// Base for CreateShipmentRequest. Includes all data for requesting shipping methods and creating an actual shipment.
	/// </summary>
	[Serializable]
	public class ShippingRequest
	{
		/// <summary>
		/// Every string field starts empty, so the single-line getters below only meet null if a
		/// caller assigns null.
		/// </summary>
		private string storeName = "";
		/// <summary>
		/// The name of the retailer on delivered shipments.
		/// </summary>
		public string StoreName
		{
			get { return this.storeName; }
			set { this.storeName = value; }
		}

		private string storeEmail = "";
		/// <summary>
		/// The email of the store where shipments come from. Can be used by shipping carrier to send shipment status updates.
		/// </summary>
		public string StoreEmail
		{
			get { return this.storeEmail; }
			set { this.storeEmail = value; }
		}

		private string storeStreet = "";
		/// <summary>
		/// The street address of the sender on the shipment.  Only used when creating shipments.
		/// </summary>
		public string StoreStreet
		{
			get { return this.storeStreet; }
			set { this.storeStreet = value; }
		}

		private string storeUnit = "";
		/// <summary>
		/// The apartment, unit or suite number at the sender address.  Only used when creating shipments.
		/// </summary>
		public string StoreUnit
		{
			get { return this.storeUnit; }
			set { this.storeUnit = value; }
		}

		/// <summary>
		/// The street address and unit, if specified, concatenated together without a carriage return. i.e. 123 Fake Street, Unit #1
		/// </summary>
		public string StoreStreetSingleLine
		{
			// A unit is appended after a comma only when it is non-empty. For example, "1 Main St"
			// with unit "4" gives "1 Main St, 4", and with an empty unit gives "1 Main St". A null
			// street becomes an empty string in the concatenation.
			get { return this.storeStreet + (String.IsNullOrEmpty(this.storeUnit) ? "" : ", " + this.storeUnit); }
		}

		private string storeDistrict = "";
		/// <summary>
		/// Additional address line of the sender on the shipment.  i.e. Canada's "Address 2" or cities bordering the townships.
		/// </summary>
		public string StoreDistrict
		{
			get { return this.storeDistrict; }
			set { this.storeDistrict = value; }
		}

		private string storeCity = "";
		/// <summary>
		/// The city name of the sender on the shipment.  Only used when creating shipments.
		/// </summary>
		public string StoreCity
		{
			get { return this.storeCity; }
			set { this.storeCity = value; }
		}

		private string storeSubdivisionCode = "";
		/// <summary>
		/// ISO 3166-2 province, state or territory code
		/// </summary>
		public string StoreSubdivisionCode
		{
			get { return this.storeSubdivisionCode; }
			set { this.storeSubdivisionCode = value; }
		}

		private string storePostalCode = "";
		/// <summary>
		/// The ZIP code or postal code of the sender on the shipment.  Only used when creating shipments.
		/// </summary>
		public string StorePostalCode
		{
			get { return this.storePostalCode; }
			set { this.storePostalCode = value; }
		}

		private string storeCountryCode = "";
		/// <summary>
		///  Typically ISO 3166 alpha-2 uppercase country or territory code.
		/// </summary>
		public string StoreCountryCode
		{
			get { return this.storeCountryCode; }
			set { this.storeCountryCode = value; }
		}

		/// <summary>
		/// StorePhone has no origin counterpart, so the sender's phone always comes from the store
		/// fields.
		/// </summary>
		private string storePhone = "";
		/// <summary>
		/// The telephone number of the store where shipments come from.  Can be sent to the destination address and used as a meant to send shipment status updates.
		/// </summary>
		public string StorePhone
		{
			get { return this.storePhone; }
			set { this.storePhone = value; }
		}

		/// <summary>
		/// The origin fields are separate from the store fields, so a shipment can leave from a
		/// different place than the store's own address. This class does not copy one set into the
		/// other.
		/// </summary>
		private string originStreet = "";
		/// <summary>
		/// The street address of the sender on the shipment.  Only used when creating shipments.
		/// </summary>
		public string OriginStreet
		{
			get { return this.originStreet; }
			set { this.originStreet = value; }
		}

		private string originUnit = "";
		/// <summary>
		/// The apartment, unit or suite number at the sender address.  Only used when creating shipments.
		/// </summary>
		public string OriginUnit
		{
			get { return this.originUnit; }
			set { this.originUnit = value; }
		}

		/// <summary>
		/// The street address and unit, if specified, concatenated together without a carriage return. i.e. 123 Fake Street, Unit #1
		/// </summary>
		public string OriginStreetSingleLine
		{
			// This follows the same rule as StoreStreetSingleLine. A null originStreet yields the
			// unit alone, for example ", 4".
			get { return this.originStreet + (String.IsNullOrEmpty(this.originUnit) ? "" : ", " + this.originUnit); }
		}

		private string originDistrict = "";
		/// <summary>
		/// Additional address line of the sender on the shipment.  i.e. Canada's "Address 2" or cities bordering the townships.
		/// </summary>
		public string OriginDistrict
		{
			get { return this.originDistrict; }
			set { this.originDistrict = value; }
		}

		private string originCity = "";
		/// <summary>
		/// The city name of the sender on the shipment.  Only used when creating shipments.
		/// </summary>
		public string OriginCity
		{
			get { return this.originCity; }
			set { this.originCity = value; }
		}

		private string originSubdivisionCode = "";
		/// <summary>
		/// ISO 3166-2 province, state or territory code
		/// </summary>
		public string OriginSubdivisionCode
		{
			get { return this.originSubdivisionCode; }
			set { this.originSubdivisionCode = value; }
		}

		private string originPostalCode = "";
		/// <summary>
		/// The ZIP code or postal code of the sender on the shipment.  Only used when creating shipments.
		/// </summary>
		public string OriginPostalCode
		{
			get { return this.originPostalCode; }
			set { this.originPostalCode = value; }
		}

		private string originCountryCode = "";
		/// <summary>
		/// Typically ISO 3166 alpha-2 uppercase country or territory code.
		/// </summary>
		public string OriginCountryCode
		{
			get { return this.originCountryCode; }
			set { this.originCountryCode = value; }
		}

		private string destinationFirstName = "";
		/// <summary>
		/// The first name of the person to receive the shipment. Only used when creating shipments.
		/// </summary>
		public string DestinationFirstName
		{
			get { return this.destinationFirstName; }
			set { this.destinationFirstName = value; }
		}

		private string destinationLastName = "";
		/// <summary>
		/// The last name  of the person to receive the shipment. Only used when creating shipments.
		/// </summary>
		public string DestinationLastName
		{
			get { return this.destinationLastName; }
			set { this.destinationLastName = value; }
		}

		private string destinationStreet = "";
		/// <summary>
		/// The street address of the destination on the shipment.  Required for rate calculation.
		/// </summary>
		public string DestinationStreet
		{
			get { return this.destinationStreet; }
			set { this.destinationStreet = value; }
		}

		private string destinationUnit = "";
		/// <summary>
		/// The apartment, unit or suite number at the destination address.  Only used when creating shipments.
		/// </summary>
		public string DestinationUnit
		{
			get { return this.destinationUnit; }
			set { this.destinationUnit = value; }
		}

		/// <summary>
		/// The street address and unit, if specified, concatenated together without a carriage return. i.e. 123 Fake Street, Unit #1
		/// </summary>
		public string DestinationStreetSingleLine
		{
			// Unlike the store and origin versions, a null street returns null here instead of a
			// string that starts with the unit.
			get { return this.destinationStreet == null ? null : this.destinationStreet + (String.IsNullOrEmpty(this.destinationUnit) ? "" : ", " + this.destinationUnit); }
		}

		private string destinationDistrict = "";
		/// <summary>
		/// Additional address line of the destination on the shipment.  i.e. Canada's "Address 2" or cities bordering the townships.
		/// </summary>
		public string DestinationDistrict
		{
			get { return this.destinationDistrict; }
			set { this.destinationDistrict = value; }
		}

		private string destinationCity = "";
		/// <summary>
		/// The city name of the destination on the shipment.  Required for rate calculation.
		/// </summary>
		public string DestinationCity
		{
			get { return this.destinationCity; }
			set { this.destinationCity = value; }
		}

		private string destinationSubdivisionCode = "";
		/// <summary>
		/// ISO 3166-2 province, state or territory code
		/// </summary>
		public string DestinationSubdivisionCode
		{
			get { return this.destinationSubdivisionCode; }
			set { this.destinationSubdivisionCode = value; }
		}

		private string destinationPostalCode = "";
		/// <summary>
		/// The ZIP code or postal code of the destination on the shipment.  Required for rate calculation.
		/// </summary>
		public string DestinationPostalCode
		{
			get { return this.destinationPostalCode; }
			set { this.destinationPostalCode = value; }
		}

		private string destinationCountryCode = "";
		/// <summary>
		/// Typically ISO 3166 alpha-2 uppercase country or territory code.
		/// </summary>
		public string DestinationCountryCode
		{
			get { return this.destinationCountryCode; }
			set { this.destinationCountryCode = value; }
		}

		private string destinationPhone = "";
		/// <summary>
		/// The telephone number of the destination.  Used to facilitate delivery.
		/// </summary>
		public string DestinationPhone
		{
			get { return this.destinationPhone; }
			set { this.destinationPhone = value; }
		}

		private string destinationEmail = "";
		/// <summary>
		/// The email of the person receiving the shipment.
		/// </summary>
		public string DestinationEmail
		{
			get { return this.destinationEmail; }
			set { this.destinationEmail = value; }
		}
		
		/// <summary>
		/// Null means the rate calculation uses the current date. For shipment creation, the value
		/// is the retailer's ship date.
		/// </summary>
		private DateTime? shippingDate;
		/// <summary>
		/// If creating a shipment, the date when the shipment is being created (note: on the retailer side, this is the ship date, not the label creation date).
		/// If getting shipping options, the date from which to calculate delivery times, if null, today's date (the date when the rate is calculated) is used.
		/// </summary>
		public DateTime? ShippingDate
		{
			get { return this.shippingDate; }
			set { this.shippingDate = value; }
		}

		/// <summary>
		/// Rates are quoted for the combined weight of all packages. The list starts empty, and an
		/// empty list means no package weight is sent.
		/// </summary>
		private List<ShippingPackage> packages = new List<ShippingPackage>();
		/// <summary>
		/// All packages that are being shipped in this shipment. Rates are calculated for the combined weight if there are multiple packages.
		/// </summary>
		public List<ShippingPackage> Packages
		{
			get { return this.packages; }
			set { this.packages = value; }
		}

		public string CustomerID { get; set; }
	}
}
