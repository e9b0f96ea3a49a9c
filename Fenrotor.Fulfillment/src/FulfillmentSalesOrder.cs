/*
 * Holds one sales order as a plain data record: order number and dates, the user ID, billing and
 * shipping contact and address fields, shipping method, status and tracking code, a set of decimal
 * money amounts, and a list of FulfillmentSalesOrderDetail line items. Every property reads and
 * writes its own backing field with no checks or conversions, so any value, including null strings
 * or negative amounts, is kept as given. FulfillmentStoreBase returns these objects from its order
 * lookups and accepts one in UpdateSalesOrder.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Fulfillment
{
	public class FulfillmentSalesOrder
	{
		/// <summary>
		/// Sets nothing itself; strings start as null, numbers and amounts as zero, dates as
		/// DateTime.MinValue, and only the detail list is created, by its field initializer.
		/// </summary>
		public FulfillmentSalesOrder()
		{
		}

		public string OrderNumber
		{
			get
			{
				return orderNumber;
			}
			set
			{
				orderNumber = value;
			}
		}

		/// <summary>
		/// OrderDate and UpdateDate are non-nullable, so an order whose dates were never assigned
		/// reports DateTime.MinValue rather than null.
		/// </summary>
		public DateTime OrderDate
		{
			get
			{
				return orderDate;
			}
			set
			{
				orderDate = value;
			}
		}

		public DateTime UpdateDate
		{
			get
			{
				return updateDate;
			}
			set
			{
				updateDate = value;
			}
		}

		public string ShippingMethodName
		{
			get
			{
				return shippingMethodName;
			}
			set
			{
				shippingMethodName = value;
			}
		}

		/// <summary>
		/// Stored as free text; nothing here checks it against the integer-keyed
		/// ShippingStatusCodes map in FulfillmentStoreBase.
		/// </summary>
		public string ShippingStatusCode
		{
			get
			{
				return shippingStatusCode;
			}
			set
			{
				shippingStatusCode = value;
			}
		}

		public int UserID
		{
			get
			{
				return userID;
			}
			set
			{
				userID = value;
			}
		}

		public string BillingFirstName
		{
			get
			{
				return billingFirstName;
			}
			set
			{
				billingFirstName = value;
			}
		}

		public string BillingLastName
		{
			get
			{
				return billingLastName;
			}
			set
			{
				billingLastName = value;
			}
		}

		public string BillingCompany
		{
			get
			{
				return billingCompany;
			}
			set
			{
				billingCompany = value;
			}
		}

		/// <summary>
		/// The street is one string with the unit in its own property; unlike FulfillmentRequest,
		/// no first-line or second-line views are derived from it.
		/// </summary>
		public string BillingStreet
		{
			get
			{
				return billingStreet;
			}
			set
			{
				billingStreet = value;
			}
		}

		public string BillingUnit
		{
			get
			{
				return billingUnit;
			}
			set
			{
				billingUnit = value;
			}
		}

		public string BillingDistrict
		{
			get
			{
				return billingDistrict;
			}
			set
			{
				billingDistrict = value;
			}
		}

		/// <summary>
		/// Backed by the field billingSity, as ShippingCity is backed by shippingSity.
		/// </summary>
		public string BillingCity
		{
			get
			{
				return billingSity;
			}
			set
			{
				billingSity = value;
			}
		}

		public string BillingSubdivisionCode
		{
			get
			{
				return billingSubdivisionCode;
			}
			set
			{
				billingSubdivisionCode = value;
			}
		}

		public string BillingPostalCode
		{
			get
			{
				return billingPostalCode;
			}
			set
			{
				billingPostalCode = value;
			}
		}

		public string BillingCountryCode
		{
			get
			{
				return billingCountryCode;
			}
			set
			{
				billingCountryCode = value;
			}
		}

		public string BillingPhone
		{
			get
			{
				return billingPhone;
			}
			set
			{
				billingPhone = value;
			}
		}

		public string BillingEmail
		{
			get
			{
				return billingEmail;
			}
			set
			{
				billingEmail = value;
			}
		}

		public string ShippingFirstName
		{
			get
			{
				return shippingFirstName;
			}
			set
			{
				shippingFirstName = value;
			}
		}

		public string ShippingLastName
		{
			get
			{
				return shippingLastName;
			}
			set
			{
				shippingLastName = value;
			}
		}

		public string ShippingCompany
		{
			get
			{
				return shippingCompany;
			}
			set
			{
				shippingCompany = value;
			}
		}

		public string ShippingStreet
		{
			get
			{
				return shippingStreet;
			}
			set
			{
				shippingStreet = value;
			}
		}

		public string ShippingUnit
		{
			get
			{
				return shippingUnit;
			}
			set
			{
				shippingUnit = value;
			}
		}

		public string ShippingDistrict
		{
			get
			{
				return shippingDistrict;
			}
			set
			{
				shippingDistrict = value;
			}
		}

		public string ShippingCity
		{
			get
			{
				return shippingSity;
			}
			set
			{
				shippingSity = value;
			}
		}

		public string ShippingSubdivisionCode
		{
			get
			{
				return shippingSubdivisionCode;
			}
			set
			{
				shippingSubdivisionCode = value;
			}
		}

		public string ShippingPostalCode
		{
			get
			{
				return shippingPostalCode;
			}
			set
			{
				shippingPostalCode = value;
			}
		}

		public string ShippingCountryCode
		{
			get
			{
				return shippingCountryCode;
			}
			set
			{
				shippingCountryCode = value;
			}
		}

		public string ShippingPhone
		{
			get
			{
				return shippingPhone;
			}
			set
			{
				shippingPhone = value;
			}
		}

		public string ShippingEmail
		{
			get
			{
				return shippingEmail;
			}
			set
			{
				shippingEmail = value;
			}
		}

		public string ShippingTrackingCode
		{
			get
			{
				return shippingTrackingCode;
			}
			set
			{
				shippingTrackingCode = value;
			}
		}

		/// <summary>
		/// Getter only, returning the list created with the order, so it is never null and is the
		/// same instance on every read; line items are added or removed through it directly, and
		/// nothing in this class fills it from
		/// FulfillmentStoreBase.GetFulfillmentSalesOrderDetails.
		/// </summary>
		public List<FulfillmentSalesOrderDetail> FulfillmentSalesOrderDetails
		{
			get
			{
				return fulfillmentSalesOrderDetails;
			}
		}

		/// <summary>
		/// Each charge has a paired discount amount held in its own field; this class does not net
		/// them against each other.
		/// </summary>
		public decimal HandlingAmount
		{
			get
			{
				return handlingAmount;
			}
			set
			{
				handlingAmount = value;
			}
		}

		public decimal HandlingDiscountAmount
		{
			get
			{
				return handlingDiscountAmount;
			}
			set
			{
				handlingDiscountAmount = value;
			}
		}

		public decimal ShippingAmount
		{
			get
			{
				return shippingAmount;
			}
			set
			{
				shippingAmount = value;
			}
		}

		public decimal ShippingDiscountAmount
		{
			get
			{
				return shippingDiscountAmount;
			}
			set
			{
				shippingDiscountAmount = value;
			}
		}

		public decimal TaxAmount
		{
			get
			{
				return taxAmount;
			}
			set
			{
				taxAmount = value;
			}
		}

		public decimal TaxDiscountAmount
		{
			get
			{
				return taxDiscountAmount;
			}
			set
			{
				taxDiscountAmount = value;
			}
		}

		/// <summary>
		/// Stored as set and not derived from the line items or the handling, shipping or tax
		/// amounts, so it keeps whatever total the caller assigns even if those fields change
		/// later.
		/// </summary>
		public decimal TotalAmount
		{
			get
			{
				return totalAmount;
			}
			set
			{
				totalAmount = value;
			}
		}

		private string orderNumber;
		private DateTime orderDate;
		private DateTime updateDate;
		private string shippingMethodName;
		private string shippingStatusCode;
		private int userID;
		private string billingFirstName;
		private string billingLastName;
		private string billingCompany;
		private string billingStreet;
		private string billingUnit;
		private string billingDistrict;
		private string billingSity;
		private string billingSubdivisionCode;
		private string billingPostalCode;
		private string billingCountryCode;
		private string billingPhone;
		private string billingEmail;
		private string shippingFirstName;
		private string shippingLastName;
		private string shippingCompany;
		private string shippingStreet;
		private string shippingUnit;
		private string shippingDistrict;
		private string shippingSity;
		private string shippingSubdivisionCode;
		private string shippingPostalCode;
		private string shippingCountryCode;
		private string shippingPhone;
		private string shippingEmail;
		private string shippingTrackingCode;
		private decimal handlingAmount;
		private decimal handlingDiscountAmount;
		private decimal shippingAmount;
		private decimal shippingDiscountAmount;
		private decimal taxAmount;
		private decimal taxDiscountAmount;
		private decimal totalAmount;

		/// <summary>
		/// The only initialized field; the list exists from construction, which is what lets
		/// FulfillmentSalesOrderDetails have a getter only.
		/// </summary>
		private List<FulfillmentSalesOrderDetail> fulfillmentSalesOrderDetails = new List<FulfillmentSalesOrderDetail>();
	}
}
