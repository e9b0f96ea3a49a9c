/*
 * Identifies a sales order by GUID, with an optional user ID that may be null.
 */
using System;

namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class SalesOrderData
    {
        public Guid SalesOrderGUID
        {
            get;
            set;
        }

        public int? UserID
        {
            get;
            set;
        }
    }
}
