/*
 * Pairs a coupon code with an optional sales order ID; a null ID means no order was given.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class CouponData
    {
        public int? SalesOrderID
        {
            get;
            set;
        }

        public string CouponCode
        {
            get;
            set;
        }
    }
}
