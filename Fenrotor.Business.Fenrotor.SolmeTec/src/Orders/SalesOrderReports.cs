/*
 * Orders are read through GetSalesOrders or GetSalesOrdersByDateRange, filtered in memory by
 * seller and status, and grouped into report rows. The daily report gives one row per calendar day
 * that has orders, with the count and the summed TotalAmount. SalesSnapshotItem is built with two
 * date ranges, and LoadFromSalesPerformanceByDateReportItems then sums those daily rows into
 * current and previous totals. Its averages and changes are worked out on each read, so before the
 * load the counts are zero and those values are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class SalesOrderController
    {
        /// <summary>
        /// The placed orders of a portal (optionally of one seller) counted by order, payment and
        /// shipping status. An order's shipping status is the least advanced one of its lines.
        /// </summary>
        public List<StatusReportItem> GetSalesOrderStatusReportItems(int portalID, int? sellerID = null)
        {
            // ToList comes before GroupBy, so the grouping runs over loaded orders. An order with
            // no lines gets a null Min, which becomes NotRequired (2). Lines at Shipped (6) and
            // NotShipped (1) give 1. Orders that share all three statuses make one row, with their
            // TotalAmount summed.
            return GetSalesOrders(portalID).Where(so => sellerID == null || so.SellerID == sellerID).ToList()
                .GroupBy(so => new { so.Status, so.SalesPaymentStatus, ShippingStatus = so.SalesOrderDetails.Min(d => (int?)d.ShippingStatus) ?? ShippingStatusType.NotRequired })
                .Select(g => new StatusReportItem { Status = g.Key.Status, SalesPaymentStatus = g.Key.SalesPaymentStatus, ShippingStatus = g.Key.ShippingStatus, Count = g.Count(), Amount = g.Sum(so => so.TotalAmount) })
                .ToList();
        }

        public List<SalesPerformanceByDateReportItem> GetSalesPerformanceByDateReportItems(int portalID, DateTime startDate, DateTime stopDate)
        {
            // A null seller keeps the orders of every seller.
            return GetSalesPerformanceByDateReportItems(portalID, null, startDate, stopDate);
        }

        /// <summary>
        /// The number and revenue of the orders placed on each day of the range; carts, quotes,
        /// declined and cancelled orders are left out.
        /// </summary>
        public List<SalesPerformanceByDateReportItem> GetSalesPerformanceByDateReportItems(int portalID, int? sellerID, DateTime startDate, DateTime stopDate)
        {
            // Only orders whose Status is one of these four values are dropped; every other status
            // counts.
            int[] excluded = { Global.SalesOrderStatusType.Quote, Global.SalesOrderStatusType.Quoted, Global.SalesOrderStatusType.Declined, Global.SalesOrderStatusType.Cancelled };
            // Grouping on OrderDate.Date drops the time, so orders at 09:00 and 17:30 on the same
            // day share a row. A day with no orders gets no row, not a zero row.
            return GetSalesOrdersByDateRange(portalID, startDate, stopDate).Where(so => (sellerID == null || so.SellerID == sellerID) && !excluded.Contains(so.Status)).ToList()
                .GroupBy(so => so.OrderDate.Date)
                .Select(g => new SalesPerformanceByDateReportItem { Date = g.Key, NumberOfOrders = g.Count(), Revenue = g.Sum(so => so.TotalAmount) })
                .OrderBy(i => i.Date)
                .ToList();
        }
    }

    public partial class StatusReportItem
    {
        /// <summary>
        /// These hold the group key: a payment status value and a ShippingStatusType value.
        /// </summary>
        public int SalesPaymentStatus { get; set; }

        public int ShippingStatus { get; set; }
    }

    /// <summary>
    /// The orders of one day.
    /// </summary>
    public class SalesPerformanceByDateReportItem
    {
        public DateTime Date { get; set; }

        public int NumberOfOrders { get; set; }

        public decimal Revenue { get; set; }
    }

    /// <summary>
    /// The sales of a period set against those of the period before it.
    /// </summary>
    public class SalesSnapshotItem
    {
        /// <summary>
        /// Only keys and ranges are set here; revenue and counts stay zero until
        /// LoadFromSalesPerformanceByDateReportItems runs.
        /// </summary>
        public SalesSnapshotItem(string currentKey, string previousKey, DateTime currentStartDate, DateTime currentStopDate, DateTime previousStartDate, DateTime previousStopDate)
        {
            this.CurrentKey = currentKey;
            this.PreviousKey = previousKey;
            this.CurrentStartDate = currentStartDate;
            this.CurrentStopDate = currentStopDate;
            this.PreviousStartDate = previousStartDate;
            this.PreviousStopDate = previousStopDate;
        }

        public string CurrentKey { get; private set; }
        public string PreviousKey { get; private set; }
        public DateTime CurrentStartDate { get; private set; }
        public DateTime CurrentStopDate { get; private set; }
        public DateTime PreviousStartDate { get; private set; }
        public DateTime PreviousStopDate { get; private set; }

        public decimal CurrentRevenue { get; private set; }
        public decimal PreviousRevenue { get; private set; }
        public int CurrentNumberOfOrders { get; private set; }
        public int PreviousNumberOfOrders { get; private set; }

        public decimal? CurrentAvgOrderAmount
        {
            // With no orders this is null rather than a division by zero; revenue 1000 over 4
            // orders gives 250.
            get { return CurrentNumberOfOrders > 0 ? CurrentRevenue / CurrentNumberOfOrders : (decimal?)null; }
        }

        public decimal? PreviousAvgOrderAmount
        {
            get { return PreviousNumberOfOrders > 0 ? PreviousRevenue / PreviousNumberOfOrders : (decimal?)null; }
        }

        public decimal? PercentChangeRevenue
        {
            get { return PercentChange(CurrentRevenue, PreviousRevenue); }
        }

        public decimal? PercentChangeNumberOfOrders
        {
            get { return PercentChange(CurrentNumberOfOrders, PreviousNumberOfOrders); }
        }

        public decimal? PercentChangeAvgOrderAmount
        {
            // This is null when either period had no orders, because an average is then missing.
            get { return (CurrentAvgOrderAmount.HasValue && PreviousAvgOrderAmount.HasValue) ? PercentChange(CurrentAvgOrderAmount.Value, PreviousAvgOrderAmount.Value) : null; }
        }

        /// <summary>
        /// Sums the days of each period (both bounds included) from the report items.
        /// </summary>
        public void LoadFromSalesPerformanceByDateReportItems(IEnumerable<SalesPerformanceByDateReportItem> items)
        {
            // Both sides are cut to the day, so a stop date that carries a time still takes in
            // that whole day. A day inside both ranges is counted in each.
            var current = items.Where(i => i.Date.Date >= CurrentStartDate.Date && i.Date.Date <= CurrentStopDate.Date).ToList();
            var previous = items.Where(i => i.Date.Date >= PreviousStartDate.Date && i.Date.Date <= PreviousStopDate.Date).ToList();
            CurrentRevenue = current.Sum(i => i.Revenue);
            CurrentNumberOfOrders = current.Sum(i => i.NumberOfOrders);
            PreviousRevenue = previous.Sum(i => i.Revenue);
            PreviousNumberOfOrders = previous.Sum(i => i.NumberOfOrders);
        }

        // The change as a fraction of the previous value; none when there was nothing before.
        private static decimal? PercentChange(decimal current, decimal previous)
        {
            // The result is a fraction, not a percent: 150 against 120 gives 0.25, and 90 against
            // 120 gives -0.25. A previous value of zero gives null.
            return previous != 0 ? (current - previous) / previous : (decimal?)null;
        }
    }
}
