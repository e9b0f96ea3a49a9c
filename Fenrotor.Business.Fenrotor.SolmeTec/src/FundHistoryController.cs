using System;
using System.Linq;
using Fenrotor.Data.Linq;
using System.Linq.Expressions;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public class FundHistoryController : ControllerBase<FundHistory, DataContextManager>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FundHistoryController() : base() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        public FundHistoryController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Gets a FundHistory by its FundHistoryID.
        /// </summary>
        /// <param name="voucherHistoryID">The FundHistoryID.</param>
        /// <returns>A fund history.</returns>
        public FundHistory GetFundHistory(int voucherHistoryID)
        {
            // Returns null when no history row has this ID.
            return CurrentDataContext.GetTable<FundHistory>().Where(f => f.FundHistoryID == voucherHistoryID).FirstOrDefault();
        }

        public IQueryable<FundHistory> GetFundHistoriesBySalesOrderDetail(int salesOrderDetailID)
        {
            return CurrentDataContext.GetTable<FundHistory>().Where(f => f.SalesOrderDetailID == salesOrderDetailID);
        }

        /// <summary>
        /// Gets all of the FundHistory objects related to the specified Fund.
        /// </summary>
        /// <param name="fundID">The FundID.</param>
        /// <returns>A collection of FundHistory objects.</returns>
        public IQueryable<FundHistory> GetFundHistories(int fundID)
        {
            // History rows have no deleted filter, so every movement of the fund is returned.
            return GetAll().Where(f => f.FundID == fundID);
        }

        /// <summary>
        /// Gets a collection of FundHistory objects based on the criteria specified.
        /// </summary>
        /// <param name="sortExpression">The sort expression.</param>
        /// <param name="maximumRows">The maximum number of rows to return.</param>
        /// <param name="startRowIndex">The starting index for the collection.</param>
        /// <param name="fundID">The fund ID.</param>
        /// <returns>A collection of FundHistory objects.</returns>
        public IQueryable<FundHistory> GetAll(string sortExpression, int maximumRows, int startRowIndex, int fundID)
        {
            var v = GetAll().Where(u => u.FundID == fundID);
            // Sorting comes before Skip so that paging follows the order given by sortExpression.
            return TakeMaximumRows(Sort(v, sortExpression).Skip(startRowIndex), maximumRows);
        }

        public int GetCount(string sortExpression, int maximumRows, int startRowIndex, int fundID)
        {
            return GetFundHistories(fundID).Count();
        }
    }
}
