/*
 * Presents a sales register by its ID and key, with optional order and user IDs that stay null
 * when the entity has none. The map method copies all four fields unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SalesRegisterModel
    {
        public int SalesRegisterID { get; set; }
        public string SalesRegisterKey { get; set; }
        public int? SalesOrderID { get; set; }
        public int? UserID { get; set; }

        public SalesRegisterModel MapSalesRegister(SalesRegister salesRegister)
        {
            SalesRegisterID = salesRegister.SalesRegisterID;
            SalesRegisterKey = salesRegister.SalesRegisterKey;
            SalesOrderID = salesRegister.SalesOrderID;
            UserID = salesRegister.UserID;
            return this;
        }
    }
}
