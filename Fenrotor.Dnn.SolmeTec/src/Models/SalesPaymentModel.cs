/*
 * Presents one payment on an order, including a display name for its payment method looked up in
 * DNN's localization resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class SalesPaymentModel
    {
        public int SalesPaymentID { get; set; }
        public int PaymentMethod { get; set; }
        public string PaymentMethodName { get; set; }
        public decimal Amount { get; set; }
        public DateTime PaymentDate { get; set; }

        public SalesPaymentModel MapSalesPayment(SalesPayment salesPayment)
        {
            SalesPaymentID = salesPayment.SalesPaymentID;
            PaymentMethod = salesPayment.PaymentMethod;
            // The numeric method code, as a string, is the resource key in Global.ascx. For
            // example, code 3 is looked up under the key 3 for the current culture.
            PaymentMethodName = DotNetNuke.Services.Localization.Localization.GetString(salesPayment.PaymentMethod.ToString(), "Global.ascx");
            Amount = salesPayment.Amount;
            PaymentDate = salesPayment.PaymentDate;
            return this;
        }
    }
}
