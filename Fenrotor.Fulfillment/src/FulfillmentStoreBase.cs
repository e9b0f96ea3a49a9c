/*
 * Base for a store that supplies orders: derived classes implement date-range, single-order and
 * line-item lookups plus an order update, while the store name, email and address members return
 * empty strings unless overridden.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Fulfillment
{
	public abstract class FulfillmentStoreBase
	{
		public abstract List<FulfillmentSalesOrder> GetFulfillmentSalesOrdersByLastModifiedDate(DateTime startDate,
			DateTime stopDate);
		
		public abstract List<FulfillmentSalesOrderDetail> GetFulfillmentSalesOrderDetails(string orderNumber);
		
		public abstract FulfillmentSalesOrder GetFulfillmentSalesOrder(string orderNumber);
		
		public abstract void UpdateSalesOrder(FulfillmentSalesOrder fulfillmentSalesOrder);

		public virtual string StoreName => string.Empty;

		public virtual string StoreEmail => string.Empty;

		public virtual string StoreStreet => string.Empty;
		
		public virtual string StoreUnit => string.Empty;

		public virtual string StoreDistrict => string.Empty;

		public virtual string StoreCity => string.Empty;

		public virtual string StoreSubdivisionCode => string.Empty;

		public virtual string StorePostalCode => string.Empty;

		public virtual string StoreCountryCode => string.Empty;

	   	/// <summary>
	   	/// Text before the first newline with carriage returns removed, or the whole street if
	   	/// there is none; a null StoreStreet throws here and in StoreStreet2.
	   	/// </summary>
	   	public virtual string StoreStreet1 => StoreStreet.Split("\n".ToCharArray(), 2)[0].Replace("\r", "");

	   	public virtual string StoreStreet2
	   	{
	   		get
	   		{
		   		// Three CRLF-separated lines "12 Main St", "Suite 4" and "Rear" yield "Suite 4,
		   		// Rear".
		   		string[] lines = this.StoreStreet.Split("\n".ToCharArray(), 2);
	   			if (lines.Length == 2)
	   				return lines[1].Replace("\r", "").Replace("\n", ", ");
		   		else
			   		return "";
	   		}
	   	}

	    /// <summary>
	    /// A new empty dictionary on every read; additions to it are not kept.
	    /// </summary>
	    public virtual Dictionary<int, string> ShippingStatusCodes => new Dictionary<int, string>();
	}
}
