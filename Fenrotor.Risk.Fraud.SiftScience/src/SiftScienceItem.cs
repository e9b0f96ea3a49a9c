/*
 * Describes one order line in the create-order event. The provider creates one per order detail
 * and sets only ProductTitle, SKU, Quantity and Price, so the rest stay null. Price is per unit in
 * micros, derived from the detail's line total divided by its quantity. CurrencyCode is not set
 * per item, because the currency travels once on the order. Tags is one comma-separated string,
 * not a list.
 */
namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;

	/// <summary>
	/// http://siftscience.com/docs/rest-api#item_object
	/// </summary>
	[Serializable]
	[DataContract()]
	public class SiftScienceItem
	{
		/// <summary>
		/// ID of the product, can match in catalog. (Sift Science does not encourage sending full product catalog data.) 
		/// </summary>
		[DataMember(Name = "$item_id")]
		public string ItemID { get; set; } 

		/// <summary>
		/// Full product title, for searching purpose (Max length: 128 characters).
		/// </summary>
		[DataMember(Name = "$product_title")]
		public string ProductTitle { get; set; } 

		/// <summary>
		/// Per item price, in "micros" of the currency (e.g.: in USD, this is millionths of a dollar). For example, $1.00 USD = 1,000,000 
		/// </summary>
		[DataMember(Name = "$price")]
		public long Price { get; set; } 

		/// <summary>
		/// Three-letter currency code according ISO 4217 
		/// </summary>
		[DataMember(Name = "$currency_code")]
		public string CurrencyCode { get; set; } 

		/// <summary>
		/// Quantity purchased in this order, unitless. 
		/// </summary>
		[DataMember(Name = "$quantity")]
		public int Quantity { get; set; }
		
		/// <summary>
		/// UPC (or other country equivalent), for product identification (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$upc")]
		public string UPC { get; set; } 

		/// <summary>
		/// SKU, product identification code issued by retailer (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$sku")]
		public string SKU { get; set; }

		/// <summary>
		/// ISBN, product identification code for books (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$isbn")]
		public string ISBN { get; set; } 

		/// <summary>
		/// Product brand (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$brand")]
		public string Brand { get; set; } 

		/// <summary>
		/// Manufacturer of the product (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$manufacturer")]
		public string Manufacturer { get; set; } 

		/// <summary>
		/// Product category, largest grouping (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$category")]
		public string Category { get; set; }

		/// <summary>
		/// List of product tags, comma separeted (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$tags")]
		public string Tags { get; set; }

		/// <summary>
		/// Color of the product (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$color")]
		public string Color { get; set; } 

		/// <summary>
		/// Size of the product (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$size")]
		public string Size { get; set; }

		/// <summary>
		/// Nothing is initialised here, so Price and Quantity default to 0 and every string to null
		/// until assigned.
		/// </summary>
		public SiftScienceItem()
		{
		}
	}
}
