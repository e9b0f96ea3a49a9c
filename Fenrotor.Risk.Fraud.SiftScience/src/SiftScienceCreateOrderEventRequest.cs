/*
 * Carries the body of a create-order event posted to the events endpoint.
 * RegisterOrderCompletedEvent in the provider builds one from the generic order request and nests
 * billing and shipping addresses, one item per order detail and one payment method per payment. It
 * then serializes the object to JSON and posts it. Type must be "$create_order", and APIKey
 * travels in this body rather than in a query string. SellerUserID and ExpeditedShipping are never
 * set by the provider, so ExpeditedShipping goes out as false.
 */
namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;
	
	/// <summary>
	/// See http://siftscience.com/docs/v203/event-types/create-order
	/// </summary>
	[Serializable]
	[DataContract]
	public class SiftScienceCreateOrderEventRequest
	{
		/// <summary>
		/// The type of this event, in this case $create_order 
		/// </summary>
		[DataMember(Name = "$type")]
		public string Type { get; set; }

		/// <summary>
		/// Your REST API key 
		/// </summary>
		[DataMember(Name = "$api_key")]
		public string APIKey { get; set; }

		/// <summary>
		/// Your unique customer ID, which can be any UTF-8 string, up to 100 characters long. For example, you can use your database's customer ID value. This customer ID is the main handle for all actions the customer performs (i.e. "jsmith" in the URL "example.com/users/jsmith/update_account"). Do not use personal information (name, email address, phone number) for the user_id. 
		/// </summary>
		[DataMember(Name = "$user_id")]
		public string UserID { get; set; } 

		/// <summary>
		/// A unique identifier for the user's session (i.e. web browsing session), up to 100 characters long. It should be regenerated every time the user logs in. If you cannot track a session, you do not need to send this field. 
		/// </summary>
		[DataMember(Name = "$session_id")]
		public string SessionID { get; set; } 

		/// <summary>
		/// The unique ID for this order. Max length: 100 Valid characters: [ a-z , A-Z , 0-9 , - , _ , : ] 
		/// </summary>
		[DataMember(Name = "$order_id")]
		public string OrderID { get; set; } 

		/// <summary>
		/// An email address for the user. Must contain an "@" symbol. 
		/// </summary>
		[DataMember(Name = "$user_email")]
		public string UserEmail { get; set; } 

		/// <summary>
		/// The IP address for the logged-in user of your site (this should be the IP as seen by your web servers, not as a client may be self-reporting using headers like X-Forwarded-For). This supports both IPv6 and IPv4 addresses. 
		/// </summary>
		[DataMember(Name = "$ip")]
		public string IP { get; set; }

		/// <summary>
		/// Amount paid in currency micros of the currency, eg for $1.00 USD, the amount would be 1000000 
		/// </summary>
		[DataMember(Name = "$amount")]
		public long Amount { get; set; } 

		/// <summary>
		/// Three-letter currency code according ISO 4217 
		/// </summary>
		[DataMember(Name = "$currency_code")]
		public string CurrencyCode { get; set; } 

		/// <summary>
		/// Address 
		/// </summary>
		[DataMember(Name = "$billing_address")]
		public SiftScienceAddress BillingAddress { get; set; }

		/// <summary>
		/// List of Payment Method
		/// </summary>
		[DataMember(Name = "$payment_methods")]
		public List<SiftSciencePaymentMethod> PaymentMethods { get; set; }

		/// <summary>
		/// Address 
		/// </summary>
		[DataMember(Name = "$shipping_address")]
		public SiftScienceAddress ShippingAddress { get; set; }

		/// <summary>
		/// List of Item
		/// </summary>
		[DataMember(Name = "$items")]
		public List<SiftScienceItem> Items { get; set; }

		/// <summary>
		/// If you're a marketplace, ID of the seller or merchant. Sift Science will surface signals based on the history of your sellers . 
		/// </summary>
		[DataMember(Name = "$seller_user_id")]
		public string SellerUserID { get; set; } 

		/// <summary>
		/// True if the order was expedited. 
		/// </summary>
		[DataMember(Name = "$expedited_shipping")]
		public bool ExpeditedShipping { get; set; } 

		/// <summary>
		/// The constructor leaves both lists and both addresses null. The provider always assigns
		/// fresh instances, so an order with no details or payments still sends empty lists and
		/// both address objects.
		/// </summary>
		public SiftScienceCreateOrderEventRequest()
		{
		}
	}
}
