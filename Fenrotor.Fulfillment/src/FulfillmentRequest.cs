using System;

namespace Fenrotor.Fulfillment
{
	/// <summary>
	/// Defines a fulfillment request.
	/// </summary>
	[Serializable]
	public class FulfillmentRequest
	{
		private string originStreet = "";
		private string originCity = "";
		private string originSubdivisionCode = "";
		private string originPostalCode = "";
		private string originCountryCode = "";

		private string destinationStreet = "";
		private string destinationCity = "";
		private string destinationSubdivisionCode = "";
		private string destinationPostalCode = "";
		private string destinationCountryCode = "";

		#region Origin Properties

		/// <summary>
		/// Gets or sets the sender street address.
		/// </summary>
		public string OriginStreet
		{
			get
			{
				return originStreet;
			}
			set
			{
				originStreet = value;
			}
		}

		/// <summary>
		/// Throws if OriginStreet was set to null, since there is no null check here, unlike
		/// DestinationStreet1.
		/// </summary>
		public string OriginStreet1 => originStreet.Split("\n".ToCharArray(), 2)[0].Replace("\r", "");

	    public string OriginStreet2
	    {
	        get
	        {
	            string[] lines = this.originStreet.Split("\n".ToCharArray(), 2);
	            // Unlike StoreStreet2, newlines past the second line are kept. Example: "A\nB\nC"
	            // gives "B\nC".
	            if (lines.Length == 2)
	                return lines[1].Replace("\r", "");
	            else
	                return "";
	        }
	    }

	   	/// <summary>
	   	/// Only "\r\n" pairs are replaced; a bare "\n" is left as it is. Example: "A\r\nB" gives
	   	/// "A, B".
	   	/// </summary>
	   	public string OriginStreetSingleLine => originStreet.Replace("\r\n", ", ");

	    /// <summary>
		/// Gets or sets the sender city.
		/// </summary>
		public string OriginCity
		{
			get
			{
				return originCity;
			}
			set
			{
				originCity = value;
			}
		}

		/// <summary>
		/// Gets or sets the sender subdivision.
		/// </summary>
		public string OriginSubdivisionCode
		{
			get
			{
				return originSubdivisionCode;
			}
			set
			{
				originSubdivisionCode = value;
			}
		}


		/// <summary>
		/// Gets or sets the sender postal code.
		/// </summary>
		public string OriginPostalCode
		{
			get
			{
				return originPostalCode;
			}
			set
			{
				originPostalCode = value;
			}
		}

		/// <summary>
		/// Gets or sets the sender country.
		/// </summary>
		public string OriginCountryCode
		{
			get
			{
				return originCountryCode;
			}
			set
			{
				originCountryCode = value;
			}
		}
		#endregion

		#region Destination Properities

        public string DestinationStreet
        {
            get
            {
                return destinationStreet;
            }
            set
            {
                destinationStreet = value;
            }
        }

	    /// <summary>
	    /// Passes null through when DestinationStreet was set to null; the field starts as "".
	    /// </summary>
	    public string DestinationStreet1
	    {
	        get
	        {
	            if (destinationStreet == null)
	                return null;

	            return destinationStreet.Split("\n".ToCharArray(), 2)[0].Replace("\r", "");
	        }
	    }

	    public string DestinationStreet2
	    {
	        get
	        {
	            if (destinationStreet == null)
	                return null;

	            string[] lines = this.destinationStreet.Split("\n".ToCharArray(), 2);
	            if (lines.Length == 2)
	                return lines[1].Replace("\r", "");
	            else
	                return "";
	        }
	    }

	   	/// <summary>
	   	/// Null-conditional, so a null street yields null and does not throw.
	   	/// </summary>
	   	public string DestinationStreetSingleLine =>
		   	destinationStreet?.Replace("\r\n", ", ");

	    /// <summary>
        /// Gets or sets the destination city.
        /// </summary>
        public string DestinationCity
		{
			get
			{
				return destinationCity;
			}
			set
			{
				destinationCity = value;
			}
		}

		/// <summary>
		/// Gets or sets the destination state/province.
		/// </summary>
		public string DestinationSubdivisionCode
		{
			get
			{
				return destinationSubdivisionCode;
			}
			set
			{
				destinationSubdivisionCode = value;
			}
		}

		/// <summary>
		/// Gets or sets the destination postal code.
		/// </summary>
		public string DestinationPostalCode
		{
			get
			{
				return destinationPostalCode;
			}
			set
			{
				destinationPostalCode = value;
			}
		}

		/// <summary>
		/// Gets or sets the destination country.
		/// </summary>
		public string DestinationCountryCode
		{
			get
			{
				return destinationCountryCode;
			}
			set
			{
				destinationCountryCode = value;
			}
		}
		#endregion

		/// <summary>
		/// Null means no shipping date has been set.
		/// </summary>
		private DateTime? shippingDate;

		public DateTime? ShippingDate
		{
			get
			{
				return shippingDate;
			}
			set
			{
				shippingDate = value;
			}
		}
	}
}
