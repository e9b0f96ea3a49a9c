/*
 * Pairs a voucher code with a sales order GUID, which is Guid.Empty until set.
 */
using System;

namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class VoucherData
    {
        public Guid SalesOrderGUID
        {
            get;
            set;
        }

        public string VoucherCode
        {
            get;
            set;
        }
    }
}
