using System;
using System.Linq;

namespace Fenrotor.Shipping
{
	/// <summary>
	/// Represents a potential shipping solution including a service level and a relevant fee.  Typically for a specific destination address.
	/// </summary>
	public class ShippingOption
	{
		/// <summary>
		/// The class is not marked Serializable, unlike the other shipping types, and it has no
		/// constructor, so ShippingMethod starts null.
		/// </summary>
		private ShippingMethod shippingMethod;
		/// <summary>
		/// The service level for this option.
		/// </summary>
		public ShippingMethod ShippingMethod
		{
			get { return this.shippingMethod; }
			set { this.shippingMethod = value; }
		}

		private decimal totalAmount;
		/// <summary>
		/// The total fee for this delivery service (Including tax and insurance.)
		/// </summary>
		public decimal TotalAmount
		{
			get { return this.totalAmount; }
			set { this.totalAmount = value; }
		}

		/// <summary>
		/// The code holds a culture name, not a currency code. It starts empty, so an unset value
		/// reads "" rather than null.
		/// </summary>
		private string currencyCultureCode = "";
		/// <summary>
		/// The currency that the shipping fee is quoted in.
		/// </summary>
		public string CurrencyCultureCode
		{
			get { return this.currencyCultureCode; }
			set { this.currencyCultureCode = value; }
		}

		/// <summary>
		/// DeliveryDate stays null when the carrier supplies no estimate, and callers must treat
		/// null as unknown.
		/// </summary>
		DateTime? deliveryDate;
		/// <summary>
		/// The estimated date delivery date for a shipment (not including processing times or transportation to/from pickup and dropoff locations) Null if not available.
		/// </summary>
		public DateTime? DeliveryDate
		{
			get { return this.deliveryDate; }
			set { this.deliveryDate = value; }
		}
	}
}
