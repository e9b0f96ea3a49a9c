/*
 * Gathers what the order management view shows: the user, related page links and currencies, a
 * single order and a page of orders with paging and sort settings, flags for the allowed actions,
 * payment methods and breadcrumbs. Only the three lists are created up front; every other
 * reference starts null, the numbers zero and the flags false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ManageOrderViewModel
    {
        public ManageOrderViewModel()
        {
            // Creating the lists here lets callers add payment methods, breadcrumbs and orders
            // without null checks.
            AvailablePaymentMethods = new List<PaymentMethodModel>();
            Breadcrumbs = new List<BreadcrumbModel>();
            PagedSalesOrders = new List<SalesOrderModel>();
        }

        public UserModel User { get; set; }
        public CartModel Cart { get; set; }
        public CheckoutModel Checkout { get; set; }
        public CurrencyModel Currency { get; set; }
        public CurrencyModel PrimaryCurrency { get; set; }
        public ManageReturnModel ManageReturn { get; set; }
        public Guid? SalesOrderGUID { get; set; }
        public SalesOrderModel SalesOrder { get; set; }
        public SalesOrderSetModel SalesOrderSet { get; set; }
        public List<SalesOrderModel> PagedSalesOrders { get; set; }
        public int SalesOrderPageViewSize { get; set; }
        public int SalesOrderPageViewIndex { get; set; }
        public int SalesOrderPageViewCount { get; set; }
        public string SalesOrderSortExpression { get; set; }
        public string SalesOrderSortDirection { get; set; }
        public string ReturnUrl { get; set; }
        public string TabUrl { get; set; }
        public string CartUrl { get; set; }
        public string PrintUrl { get; set; }
        public bool Visible { get; set; }
        public bool ListView { get; set; }
        public bool ShowRewardsPoint { get; set; }
        public bool AllowResume { get; set; }
        public bool AllowEmail { get; set; }
        public bool AllowPrint { get; set; }
        public bool AllowReorder { get; set; }
        public bool AllowPay { get; set; }
        public List<PaymentMethodModel> AvailablePaymentMethods { get; set; }
        /// <summary>
        /// Nullable, so having no primary method is kept apart from the enum's zero value.
        /// </summary>
        public PaymentMethodType? PrimaryPaymentMethod { get; set; }
        public List<BreadcrumbModel> Breadcrumbs { get; set; }
    }
}
