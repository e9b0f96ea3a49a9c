/*
 * Holds a sales return line's quantity and order-detail ID, filled from a SalesOrderDetail by a
 * mapper that returns the same instance so calls can chain.
 */
using System.Web;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class SalesReturnDetailData
    {
        /// <summary>
        /// Copies only Quantity and SalesOrderDetailID, so SalesReturnDetailID keeps its current
        /// value.
        /// </summary>
        public SalesReturnDetailData MapSalesOrderDetail(SalesOrderDetail salesOrderDetail)
        {
            Quantity = salesOrderDetail.Quantity;
            SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
            return this;
        }

        public int Quantity
        {
            get;
            set;
        }

        public int SalesOrderDetailID
        {
            get;
            set;
        }

        public int SalesReturnDetailID
        {
            get;
            set;
        }
    }
}
