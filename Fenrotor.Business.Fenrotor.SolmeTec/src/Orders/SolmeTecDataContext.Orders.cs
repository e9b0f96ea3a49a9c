/*
 * Exposes the order-side tables of the store as typed, queryable tables on the shared data
 * context: sales orders and their details, payments, stored user payments, payment, shipping,
 * handling, tax, risk and address-validation methods, currencies, recurring orders, returns and
 * registers. Each property calls GetTable for its entity type, which returns the context's table
 * for that type, so every read of the same property works through one table. Reading a property
 * loads nothing. Rows are fetched when a query over the table is enumerated, and changes made
 * through a table are written only when the context submits them.
 */
namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	public partial class SolmeTecDataContext
	{
		public System.Data.Linq.Table<SalesOrder> SalesOrders
		{
			get { return this.GetTable<SalesOrder>(); }
		}

		public System.Data.Linq.Table<SalesOrderDetail> SalesOrderDetails
		{
			get { return this.GetTable<SalesOrderDetail>(); }
		}

		public System.Data.Linq.Table<SalesPayment> SalesPayments
		{
			get { return this.GetTable<SalesPayment>(); }
		}

		public System.Data.Linq.Table<UserPayment> UserPayments
		{
			get { return this.GetTable<UserPayment>(); }
		}

		public System.Data.Linq.Table<PaymentMethod> PaymentMethods
		{
			get { return this.GetTable<PaymentMethod>(); }
		}

		public System.Data.Linq.Table<ShippingMethod> ShippingMethods
		{
			get { return this.GetTable<ShippingMethod>(); }
		}

		public System.Data.Linq.Table<HandlingMethod> HandlingMethods
		{
			get { return this.GetTable<HandlingMethod>(); }
		}

		public System.Data.Linq.Table<TaxClass> TaxClasses
		{
			get { return this.GetTable<TaxClass>(); }
		}

		public System.Data.Linq.Table<RiskMethod> RiskMethods
		{
			get { return this.GetTable<RiskMethod>(); }
		}

		public System.Data.Linq.Table<AddressValidationMethod> AddressValidationMethods
		{
			get { return this.GetTable<AddressValidationMethod>(); }
		}

		public System.Data.Linq.Table<Currency> Currencies
		{
			get { return this.GetTable<Currency>(); }
		}

		public System.Data.Linq.Table<RecurringSalesOrder> RecurringSalesOrders
		{
			get { return this.GetTable<RecurringSalesOrder>(); }
		}

		public System.Data.Linq.Table<SalesReturn> SalesReturns
		{
			get { return this.GetTable<SalesReturn>(); }
		}

		public System.Data.Linq.Table<SalesReturnDetail> SalesReturnDetails
		{
			get { return this.GetTable<SalesReturnDetail>(); }
		}

		public System.Data.Linq.Table<SalesRegister> SalesRegisters
		{
			get { return this.GetTable<SalesRegister>(); }
		}

	}
}
