/*
 * Presents one order line with its ID, quantity and total amount. The map method copies these
 * three fields and leaves the order back-reference and the variant model null for the caller to
 * attach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SalesOrderDetailModel
    {
        public int SalesOrderDetailID { get; set; }
        public int Quantity { get; set; }
        public decimal TotalAmount { get; set; }
        public SalesOrderModel SalesOrder { get; set; }
        public ProductVariantModel ProductVariant { get; set; }

        public SalesOrderDetailModel MapSalesOrderDetail(SalesOrderDetail salesOrderDetail)
        {
            SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
            Quantity = salesOrderDetail.Quantity;
            TotalAmount = salesOrderDetail.TotalAmount;
            return this;
        }
    }
}
