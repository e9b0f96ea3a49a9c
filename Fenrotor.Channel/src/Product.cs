/*
 * A product as sent to a channel: name and description as XML elements, and lists of categories,
 * variants, listing options, galleries and payment methods. It also holds a listing type, optional
 * start and stop dates, and return rules made of three flags, each with a period. Only AllowReturn
 * is derived; every other member is stored as set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	[Serializable]
	public class Product
	{
		public string ProductID { get; set; }
		public XElement Name { get; set; }
		public XElement Description { get; set; }
		/// <summary>
		/// Like the other list fields here, it starts empty rather than null, so a new Product can
		/// be filled by Add calls.
		/// </summary>
		private List<Category> categories = new List<Category>();
		public List<Category> Categories {
			get { return this.categories; }
			set { this.categories = value; }
		}
		private List<ProductVariant> productVariants = new List<ProductVariant>();
		public List<ProductVariant> ProductVariants {
			get { return this.productVariants; }
			set { this.productVariants = value; }
		}
		public ProductListingType ListingType { get; set; }
		/// <summary>
		/// Both dates are nullable; no check here keeps StartDate before StopDate.
		/// </summary>
		public DateTime? StartDate { get; set; }
		public DateTime? StopDate { get; set; }
		private List<String> listingOptions = new List<string>();
		public List<String> ListingOptions {
			get { return this.listingOptions; }
			set { this.listingOptions = value; }
		}
		private List<Gallery> galleries = new List<Gallery>();
		public List<Gallery> Galleries {
			get { return this.galleries; }
			set { this.galleries = value; }
		}
		/// <summary>
		/// True when any of the three flags is set. For example, AllowRefund false, AllowExchange
		/// true and AllowCredit false gives true; all three false gives false.
		/// </summary>
		public bool AllowReturn { get { return this.AllowCredit || this.AllowExchange || this.AllowRefund; } }
		public bool AllowRefund { get; set; }
		/// <summary>
		/// Each period is stored apart from its flag, so a period can hold a value while its flag
		/// is false.
		/// </summary>
		public TimeSpan RefundPeriod { get; set; }
		public bool AllowExchange { get; set; }
		public TimeSpan ExchangePeriod { get; set; }
		public bool AllowCredit { get; set; }
		public TimeSpan CreditPeriod { get; set; }
		public XElement ReturnDescription { get; set; }
		/// <summary>
		/// Payment methods are plain strings with no check against Store.PaymentMethods.
		/// </summary>
		private List<String> paymentMethods = new List<string>();
		public List<String> PaymentMethods {
			get { return this.paymentMethods; }
			set { this.paymentMethods = value; }
		}
		public ProductDetail ProductDetail { get; set; }
	}
}
