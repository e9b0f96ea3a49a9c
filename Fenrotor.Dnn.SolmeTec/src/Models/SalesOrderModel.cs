/*
 * Presents one sales order: identifiers, number, date, numeric status and payment status codes,
 * totals, and optional related models. MapSalesOrder copies the order's own fields and, only when
 * asked, its lines and payments, each through that model's own map method. User, shipping method
 * and the manage-order link are not set here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SalesOrderModel
    {
        public SalesOrderModel()
        {
            // Both lists start empty, so an order mapped without details shows no lines or
            // payments rather than null.
            SalesOrderDetails = new List<SalesOrderDetailModel>();
            SalesPayments = new List<SalesPaymentModel>();
        }

        public int SalesOrderID { get; set; }
        public Guid SalesOrderGUID { get; set; }
        public string SalesOrderNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public int Status { get; set; }
        public int SalesPaymentStatus { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal BalanceDue { get; set; }
        public UserModel User { get; set; }
        public ShippingMethodModel ShippingMethod { get; set; }
        public ManageOrderModel ManageOrder { get; set; }
        public List<SalesOrderDetailModel> SalesOrderDetails { get; set; }
        public List<SalesPaymentModel> SalesPayments { get; set; }

        /// <summary>Maps the order's own fields; with includeDetails its items and payments are mapped too.</summary>
        public SalesOrderModel MapSalesOrder(SalesOrder salesOrder, bool includeDetails = false)
        {
            SalesOrderID = salesOrder.SalesOrderID;
            SalesOrderGUID = salesOrder.SalesOrderGUID;
            SalesOrderNumber = salesOrder.SalesOrderNumber;
            OrderDate = salesOrder.OrderDate;
            Status = salesOrder.Status;
            SalesPaymentStatus = salesOrder.SalesPaymentStatus;
            TotalAmount = salesOrder.TotalAmount;
            BalanceDue = salesOrder.BalanceDue;
            if (includeDetails)
            {
                // Lines and payments keep the entity's order. Each line model's SalesOrder and
                // ProductVariant stay null, because MapSalesOrderDetail copies only scalar fields.
                SalesOrderDetails = salesOrder.SalesOrderDetails.Select(sod => new SalesOrderDetailModel().MapSalesOrderDetail(sod)).ToList();
                SalesPayments = salesOrder.SalesPayments.Select(sp => new SalesPaymentModel().MapSalesPayment(sp)).ToList();
            }
            return this;
        }
    }
}
