/*
 * Exposes the customer-side entity tables on the shared LINQ to SQL context. Queries over users,
 * addresses, wish lists, vouchers, coupons, rewards points, rights and sellers all go through one
 * DataContext and one change tracker.
 */
using System.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// The customer tables (Sql/Customers.sql) and DNN's Users table.
	/// </summary>
	public partial class SolmeTecDataContext
	{
		/// <summary>
		/// Each getter asks the context for the table of that entity type; inserts and deletes
		/// queued on a table reach the database only when this context's SubmitChanges runs.
		/// </summary>
		public Table<User> Users { get { return this.GetTable<User>(); } }
		public Table<UserAddress> UserAddresses { get { return this.GetTable<UserAddress>(); } }
		public Table<WishList> WishLists { get { return this.GetTable<WishList>(); } }
		public Table<WishListDetail> WishListDetails { get { return this.GetTable<WishListDetail>(); } }
		public Table<VoucherDefinition> VoucherDefinitions { get { return this.GetTable<VoucherDefinition>(); } }
		public Table<Voucher> Vouchers { get { return this.GetTable<Voucher>(); } }
		public Table<VoucherHistory> VoucherHistories { get { return this.GetTable<VoucherHistory>(); } }
		public Table<Coupon> Coupons { get { return this.GetTable<Coupon>(); } }
		public Table<RewardsPoint> RewardsPoints { get { return this.GetTable<RewardsPoint>(); } }
		public Table<RightDefinition> RightDefinitions { get { return this.GetTable<RightDefinition>(); } }
		public Table<Right> Rights { get { return this.GetTable<Right>(); } }
		public Table<Seller> Sellers { get { return this.GetTable<Seller>(); } }
	}
}
