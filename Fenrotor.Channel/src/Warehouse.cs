/*
 * Warehouse location held as city, subdivision, postal and country code strings.
 */
using System;

namespace Fenrotor.Channel
{
	[Serializable]
	public class Warehouse
	{
		public string City { get; set; }
		public string SubdivisionCode { get; set; }
		public string PostalCode { get; set; }
		public string CountryCode { get; set; }
	}
	
}
