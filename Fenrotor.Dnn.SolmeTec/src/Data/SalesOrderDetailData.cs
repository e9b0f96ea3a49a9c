/*
 * Carries one order line with its dynamic form result kept as plain text, and converts to and from
 * the SalesOrderDetail entity. MapSalesOrderDetail serializes the XElement to a string and
 * ToSalesOrderDetail parses it back, so a line mapped out and back ends up with equivalent form
 * XML.
 */
using System;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class SalesOrderDetailData
    {
        /// <summary>
        /// A new order line with these values; the dynamic form result is parsed when given.
        /// </summary>
        public SalesOrderDetail ToSalesOrderDetail()
        {
            return new SalesOrderDetail
            {
                SalesOrderDetailID = SalesOrderDetailID,
                SalesOrderID = SalesOrderID ?? 0,
                ParentSalesOrderDetailID = ParentSalesOrderDetailID,
                ProductVariantID = ProductVariantID,
                ProductPartID = ProductPartID,
                Quantity = Quantity,
                BookingStartDate = BookingStartDate,
                BookingStopDate = BookingStopDate,
                DynamicFormResult = string.IsNullOrEmpty(DynamicFormResult) ? null : XElement.Parse(DynamicFormResult)
            };
        }

        /// <summary>
        /// Copies the values of an order line; returns this same instance.
        /// </summary>
        public SalesOrderDetailData MapSalesOrderDetail(SalesOrderDetail salesOrderDetail)
        {
            SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
            SalesOrderID = salesOrderDetail.SalesOrderID;
            ParentSalesOrderDetailID = salesOrderDetail.ParentSalesOrderDetailID;
            ProductVariantID = salesOrderDetail.ProductVariantID;
            ProductPartID = salesOrderDetail.ProductPartID;
            Quantity = salesOrderDetail.Quantity;
            BookingStartDate = salesOrderDetail.BookingStartDate;
            BookingStopDate = salesOrderDetail.BookingStopDate;
            // XElement.ToString writes indented XML, so the text stored here can differ in
            // whitespace from the text first parsed, though it parses back to the same elements.
            DynamicFormResult = salesOrderDetail.DynamicFormResult != null ? salesOrderDetail.DynamicFormResult.ToString() : null;
            return this;
        }

        public int SalesOrderDetailID
        {
            get;
            set;
        }

        public int? SalesOrderID
        {
            get;
            set;
        }

        public int? ParentSalesOrderDetailID
        {
            get;
            set;
        }

        public int ProductVariantID
        {
            get;
            set;
        }

        public int? ProductPartID
        {
            get;
            set;
        }

        public int Quantity
        {
            get;
            set;
        }

        public DateTime? BookingStartDate
        {
            get;
            set;
        }

        public DateTime? BookingStopDate
        {
            get;
            set;
        }

        public string DynamicFormResult
        {
            get;
            set;
        }
    }
}
