/*
 * Store settings: an XML element for the store name, string address parts, and the user name for a
 * payment gateway.
 */
using System;
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	[Serializable]
	public class Configuration
	{
		public XElement GeneralStoreName { get; set; }
		public string GeneralStoreStreet { get; set; }
		public string GeneralStoreUnit { get; set; }
		public string GeneralStoreDistrict { get; set; }
		public string GeneralStoreCity { get; set; }
		/// <summary>
		/// Subdivision, postal and country codes are plain strings, and nothing here checks their
		/// format.
		/// </summary>
		public string GeneralStoreSubdivisionCode { get; set; }
		public string GeneralStorePostalCode { get; set; }
		public string GeneralStoreCountryCode { get; set; }
		// PayPal payment gateway info
		public string PaymentGatewayPayPalUser { get; set; }
	}
}
