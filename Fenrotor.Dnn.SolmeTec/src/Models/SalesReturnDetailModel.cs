/*
 * Presents one line of a sales return: the order line it refers to, its quantity and its numeric
 * request type. It also holds a link to the return management page, which MapManageReturn adds
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SalesReturnDetailModel
    {
        public int SalesReturnDetailID { get; set; }
        public int SalesOrderDetailID { get; set; }
        public int Quantity { get; set; }
        public int RequestType { get; set; }
        public ManageReturnModel ManageReturn { get; set; }

        public SalesReturnDetailModel MapSalesReturnDetail(SalesReturnDetail salesReturnDetail)
        {
            SalesReturnDetailID = salesReturnDetail.SalesReturnDetailID;
            SalesOrderDetailID = salesReturnDetail.SalesOrderDetailID;
            Quantity = salesReturnDetail.Quantity;
            RequestType = salesReturnDetail.RequestType;
            return this;
        }

        public SalesReturnDetailModel MapManageReturn(int tabID, Guid salesReturnGUID)
        {
            // The link is built from the tab and the return's GUID, not from this line's IDs, so
            // every line of one return gets the same link.
            ManageReturn = new ManageReturnModel().MapManageReturnModel(tabID, salesReturnGUID);
            return this;
        }
    }
}
