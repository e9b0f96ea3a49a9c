/*
 * Presents a set of sales orders as one unit with a shared GUID, status, payment status and
 * totals. Optionally it also holds every order of the set with its lines and payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SalesOrderSetModel
    {
        public SalesOrderSetModel()
        {
            SalesOrders = new List<SalesOrderModel>();
        }

        public Guid SalesOrderGUID { get; set; }
        public int Status { get; set; }
        public int SalesPaymentStatus { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal BalanceDue { get; set; }
        public List<SalesOrderModel> SalesOrders { get; set; }

        /// <summary>Maps the set's totals; with includeDetails each order of the set is mapped too.</summary>
        public SalesOrderSetModel MapSalesOrderSet(SalesOrderSet salesOrderSet, bool includeDetails = false)
        {
            // The GUID comes from the set's SalesOrder rather than from the set itself, so that
            // order must be present or this line throws.
            SalesOrderGUID = salesOrderSet.SalesOrder.SalesOrderGUID;
            Status = salesOrderSet.Status;
            SalesPaymentStatus = salesOrderSet.SalesPaymentStatus;
            TotalAmount = salesOrderSet.TotalAmount;
            BalanceDue = salesOrderSet.BalanceDue;
            if (includeDetails)
            {
                // Each order is mapped with includeDetails true, so asking for the set's details
                // always brings in every order's lines and payments too.
                SalesOrders = salesOrderSet.SalesOrders.Select(so => new SalesOrderModel().MapSalesOrder(so, true)).ToList();
            }
            return this;
        }
    }
}
