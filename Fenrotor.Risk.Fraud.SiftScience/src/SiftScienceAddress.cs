/*
 * Holds one postal address as a JSON data contract, keyed by the dollar-prefixed names the service
 * expects. The provider fills one instance for billing and one for shipping from the generic order
 * request. It joins first and last name with a space, turns a subdivision code into its name for
 * Region, and sets every member except ZipCode.
 */
namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Runtime.Serialization;

	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;

	/// <summary>
	/// http://siftscience.com/docs/rest-api#address_object
	/// </summary>
	[Serializable]
	[DataContract]
	public class SiftScienceAddress
	{
		/// <summary>
		/// Name (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$name")]
		public string Name { get; set; } 
 
		/// <summary>
		/// Phone number (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$phone")]
		public string Phone { get; set; } 

		/// <summary>
		/// Address line 1 (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$address_1")]
		public string Address1 { get; set; } 

		/// <summary>
		/// Address line 2 (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$address_2")]
		public string Address2 { get; set; } 

		/// <summary>
		/// City (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$city")]
		public string City { get; set; } 

		/// <summary>
		/// State, Region (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$region")]
		public string Region { get; set; } 
 
		/// <summary>
		/// Country, two-letter code according to ISO 3166-1 alpha-2 
		/// </summary>
		[DataMember(Name = "$country")]
		public string Country { get; set; } 

		/// <summary>
		/// ZIP or postal code (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$zipcode")]
		public string ZipCode { get; set; }

		/// <summary>
		/// The constructor sets nothing, so every member is null until a caller assigns it, and a
		/// caller sets only the fields it has.
		/// </summary>
		public SiftScienceAddress()
		{
		}
	}
}
