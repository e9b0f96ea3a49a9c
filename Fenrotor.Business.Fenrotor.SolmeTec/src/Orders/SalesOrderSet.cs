/*
 * Treats a primary order and the per-seller orders under it as one order. Shared data such as the
 * user, status, culture and the billing and shipping addresses is written through AllSalesOrders
 * to the primary and every child. Reads come from the primary alone. Amounts, coupon codes and
 * rewards points live only on the primary. Questions about contents (lines, quoted, recurring or
 * shipped products, emptiness) go to SalesOrders: the children when there are any, otherwise the
 * primary by itself. Every collection is rebuilt on each access, so children added to the primary
 * later are seen by the next read or write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// An order with the orders of each seller under it (a marketplace order), handled as one: what
    /// is set on the set is set on every order in it; amounts are read from the primary order,
    /// into which CartController.CalculateAll adds up its children.
    /// </summary>
    public class SalesOrderSet
    {
        /// <summary>
        /// Starts from a fresh order with no children, so SalesOrders yields that single order and
        /// every setter writes to it alone.
        /// </summary>
        public SalesOrderSet()
            : this(new SalesOrder())
        {
        }

        /// <summary>
        /// The given order is kept, not copied, so changes made through the set show on it and the
        /// reverse. Nothing checks for null; with a null order, any member that reads SalesOrder
        /// throws NullReferenceException.
        /// </summary>
        public SalesOrderSet(SalesOrder salesOrder)
        {
            SalesOrder = salesOrder;
        }

        /// <summary>
        /// The primary order (the parent of the sellers' orders).
        /// </summary>
        public SalesOrder SalesOrder { get; set; }

        /// <summary>
        /// The orders holding the lines: the sellers' orders, or the primary order when it has none.
        /// </summary>
        public IEnumerable<SalesOrder> SalesOrders
        {
            // With two seller orders this returns those two and leaves the primary out, so
            // anything asked through it ignores lines the primary may hold itself. With no
            // children it returns the primary. ToList takes a fresh snapshot on every call, so a
            // returned list does not follow later changes to the children.
            get { return SalesOrder.SalesOrders.Count > 0 ? SalesOrder.SalesOrders.ToList() : new List<SalesOrder> { SalesOrder }; }
        }

        /// <summary>
        /// Primary first, then every child, in one list; this is the target of every setter that
        /// must keep the family in agreement. Unlike SalesOrders it always includes the primary, so
        /// with two children a write touches three orders.
        /// </summary>
        private IEnumerable<SalesOrder> AllSalesOrders
        {
            get { return new[] { SalesOrder }.Concat(SalesOrder.SalesOrders).ToList(); }
        }

        /// <summary>
        /// Flattens the lines of every line-holding order into a new list; adding to or removing
        /// from that list changes no order.
        /// </summary>
        public IEnumerable<SalesOrderDetail> SalesOrderDetails
        {
            get { return SalesOrders.SelectMany(so => so.SalesOrderDetails).ToList(); }
        }

        /// <summary>
        /// True when no line-holding order has an entry in PrimarySalesOrderDetails; entries found
        /// only in SalesOrderDetails do not count. With no children only the primary is asked.
        /// </summary>
        public bool IsEmpty()
        {
            return !SalesOrders.SelectMany(so => so.PrimarySalesOrderDetails).Any();
        }

        /// <summary>
        /// This and HasRecurringProduct are true as soon as one line-holding order reports it. The
        /// primary's own flag is consulted only when it has no children.
        /// </summary>
        public bool HasQuotedProduct { get { return SalesOrders.Any(so => so.HasQuotedProduct); } }

        public bool HasRecurringProduct { get { return SalesOrders.Any(so => so.HasRecurringProduct); } }

        /// <summary>
        /// Reads and writes reach different orders. The getter is true when any line-holding order
        /// needs shipping, while the setter writes the value into the primary and every child.
        /// Example: with two children where only the second requires shipping, the getter returns
        /// true, and setting false then clears the flag on all three orders.
        /// </summary>
        public bool RequireShipping
        {
            get { return SalesOrders.Any(so => so.RequireShipping); }
            set { foreach (var so in AllSalesOrders) so.RequireShipping = value; }
        }

        /// <summary>
        /// Kept on the primary only; the children's values are neither read nor written.
        /// </summary>
        public int RewardsPointsQualified
        {
            get { return SalesOrder.RewardsPointsQualified; }
            set { SalesOrder.RewardsPointsQualified = value; }
        }

        /// <summary>
        /// Coupon codes are held on the primary alone; these three methods never pass them to the
        /// children.
        /// </summary>
        public void AddCouponCode(string couponCode) { SalesOrder.AddCouponCode(couponCode); }

        public void DeleteCouponCode(string couponCode) { SalesOrder.DeleteCouponCode(couponCode); }

        public IEnumerable<string> GetCouponCodeList() { return SalesOrder.GetCouponCodeList(); }

        /// <summary>
        /// From here down to UserHostAddress every property follows one rule: the setter writes the
        /// primary and every child so they stay alike, and the getter trusts the primary. A value
        /// later set directly on one child is not seen through the set.
        /// </summary>
        public int? UserID
        {
            get { return SalesOrder.UserID; }
            set { foreach (var so in AllSalesOrders) so.UserID = value; }
        }

        public int? AffiliateID
        {
            get { return SalesOrder.AffiliateID; }
            set { foreach (var so in AllSalesOrders) so.AffiliateID = value; }
        }

        public int? WishListID
        {
            get { return SalesOrder.WishListID; }
            set { foreach (var so in AllSalesOrders) so.WishListID = value; }
        }

        public int? PreferredUserPaymentID
        {
            get { return SalesOrder.PreferredUserPaymentID; }
            set { foreach (var so in AllSalesOrders) so.PreferredUserPaymentID = value; }
        }

        public int PortalID
        {
            get { return SalesOrder.PortalID; }
            set { foreach (var so in AllSalesOrders) so.PortalID = value; }
        }

        public int Status
        {
            get { return SalesOrder.Status; }
            set { foreach (var so in AllSalesOrders) so.Status = value; }
        }

        public int SalesPaymentStatus
        {
            get { return SalesOrder.SalesPaymentStatus; }
            set { foreach (var so in AllSalesOrders) so.SalesPaymentStatus = value; }
        }

        public decimal ExchangeRate
        {
            get { return SalesOrder.ExchangeRate; }
            set { foreach (var so in AllSalesOrders) so.ExchangeRate = value; }
        }

        public decimal? FraudScore
        {
            get { return SalesOrder.FraudScore; }
            set { foreach (var so in AllSalesOrders) so.FraudScore = value; }
        }

        public System.Xml.Linq.XElement DynamicFormResult
        {
            get { return SalesOrder.DynamicFormResult; }
            set { foreach (var so in AllSalesOrders) so.DynamicFormResult = value; }
        }

        public string BillingCompany
        {
            get { return SalesOrder.BillingCompany; }
            set { foreach (var so in AllSalesOrders) so.BillingCompany = value; }
        }

        public string BillingFirstName
        {
            get { return SalesOrder.BillingFirstName; }
            set { foreach (var so in AllSalesOrders) so.BillingFirstName = value; }
        }

        public string BillingLastName
        {
            get { return SalesOrder.BillingLastName; }
            set { foreach (var so in AllSalesOrders) so.BillingLastName = value; }
        }

        public string BillingStreet
        {
            get { return SalesOrder.BillingStreet; }
            set { foreach (var so in AllSalesOrders) so.BillingStreet = value; }
        }

        public string BillingUnit
        {
            get { return SalesOrder.BillingUnit; }
            set { foreach (var so in AllSalesOrders) so.BillingUnit = value; }
        }

        public string BillingDistrict
        {
            get { return SalesOrder.BillingDistrict; }
            set { foreach (var so in AllSalesOrders) so.BillingDistrict = value; }
        }

        public string BillingCity
        {
            get { return SalesOrder.BillingCity; }
            set { foreach (var so in AllSalesOrders) so.BillingCity = value; }
        }

        public string BillingSubdivisionCode
        {
            get { return SalesOrder.BillingSubdivisionCode; }
            set { foreach (var so in AllSalesOrders) so.BillingSubdivisionCode = value; }
        }

        public string BillingPostalCode
        {
            get { return SalesOrder.BillingPostalCode; }
            set { foreach (var so in AllSalesOrders) so.BillingPostalCode = value; }
        }

        public string BillingCountryCode
        {
            get { return SalesOrder.BillingCountryCode; }
            set { foreach (var so in AllSalesOrders) so.BillingCountryCode = value; }
        }

        public string BillingEmail
        {
            get { return SalesOrder.BillingEmail; }
            set { foreach (var so in AllSalesOrders) so.BillingEmail = value; }
        }

        public string BillingPhone
        {
            get { return SalesOrder.BillingPhone; }
            set { foreach (var so in AllSalesOrders) so.BillingPhone = value; }
        }

        public string ShippingCompany
        {
            get { return SalesOrder.ShippingCompany; }
            set { foreach (var so in AllSalesOrders) so.ShippingCompany = value; }
        }

        public string ShippingFirstName
        {
            get { return SalesOrder.ShippingFirstName; }
            set { foreach (var so in AllSalesOrders) so.ShippingFirstName = value; }
        }

        public string ShippingLastName
        {
            get { return SalesOrder.ShippingLastName; }
            set { foreach (var so in AllSalesOrders) so.ShippingLastName = value; }
        }

        public string ShippingStreet
        {
            get { return SalesOrder.ShippingStreet; }
            set { foreach (var so in AllSalesOrders) so.ShippingStreet = value; }
        }

        public string ShippingUnit
        {
            get { return SalesOrder.ShippingUnit; }
            set { foreach (var so in AllSalesOrders) so.ShippingUnit = value; }
        }

        public string ShippingDistrict
        {
            get { return SalesOrder.ShippingDistrict; }
            set { foreach (var so in AllSalesOrders) so.ShippingDistrict = value; }
        }

        public string ShippingCity
        {
            get { return SalesOrder.ShippingCity; }
            set { foreach (var so in AllSalesOrders) so.ShippingCity = value; }
        }

        public string ShippingSubdivisionCode
        {
            get { return SalesOrder.ShippingSubdivisionCode; }
            set { foreach (var so in AllSalesOrders) so.ShippingSubdivisionCode = value; }
        }

        public string ShippingPostalCode
        {
            get { return SalesOrder.ShippingPostalCode; }
            set { foreach (var so in AllSalesOrders) so.ShippingPostalCode = value; }
        }

        public string ShippingCountryCode
        {
            get { return SalesOrder.ShippingCountryCode; }
            set { foreach (var so in AllSalesOrders) so.ShippingCountryCode = value; }
        }

        public string ShippingEmail
        {
            get { return SalesOrder.ShippingEmail; }
            set { foreach (var so in AllSalesOrders) so.ShippingEmail = value; }
        }

        public string ShippingPhone
        {
            get { return SalesOrder.ShippingPhone; }
            set { foreach (var so in AllSalesOrders) so.ShippingPhone = value; }
        }

        public string BusinessTaxNumber
        {
            get { return SalesOrder.BusinessTaxNumber; }
            set { foreach (var so in AllSalesOrders) so.BusinessTaxNumber = value; }
        }

        public string CultureCode
        {
            get { return SalesOrder.CultureCode; }
            set { foreach (var so in AllSalesOrders) so.CultureCode = value; }
        }

        public string CurrencyCultureCode
        {
            get { return SalesOrder.CurrencyCultureCode; }
            set { foreach (var so in AllSalesOrders) so.CurrencyCultureCode = value; }
        }

        public string PurchaseOrderNumber
        {
            get { return SalesOrder.PurchaseOrderNumber; }
            set { foreach (var so in AllSalesOrders) so.PurchaseOrderNumber = value; }
        }

        public string FraudRiskGateway
        {
            get { return SalesOrder.FraudRiskGateway; }
            set { foreach (var so in AllSalesOrders) so.FraudRiskGateway = value; }
        }

        public string AdminNotes
        {
            get { return SalesOrder.AdminNotes; }
            set { foreach (var so in AllSalesOrders) so.AdminNotes = value; }
        }

        public string UserHostAddress
        {
            get { return SalesOrder.UserHostAddress; }
            set { foreach (var so in AllSalesOrders) so.UserHostAddress = value; }
        }

        /// <summary>
        /// From here down to TaxDiscountAmount the setters write the primary only. The children
        /// keep their own amounts, so a value set here is not spread across sellers.
        /// </summary>
        public decimal ShippingAmount
        {
            get { return SalesOrder.ShippingAmount; }
            set { SalesOrder.ShippingAmount = value; }
        }

        public decimal ShippingDiscountAmount
        {
            get { return SalesOrder.ShippingDiscountAmount; }
            set { SalesOrder.ShippingDiscountAmount = value; }
        }

        public decimal HandlingAmount
        {
            get { return SalesOrder.HandlingAmount; }
            set { SalesOrder.HandlingAmount = value; }
        }

        public decimal HandlingDiscountAmount
        {
            get { return SalesOrder.HandlingDiscountAmount; }
            set { SalesOrder.HandlingDiscountAmount = value; }
        }

        public decimal TaxAmount1
        {
            get { return SalesOrder.TaxAmount1; }
            set { SalesOrder.TaxAmount1 = value; }
        }

        public decimal TaxAmount2
        {
            get { return SalesOrder.TaxAmount2; }
            set { SalesOrder.TaxAmount2 = value; }
        }

        public decimal TaxAmount3
        {
            get { return SalesOrder.TaxAmount3; }
            set { SalesOrder.TaxAmount3 = value; }
        }

        public decimal TaxAmount4
        {
            get { return SalesOrder.TaxAmount4; }
            set { SalesOrder.TaxAmount4 = value; }
        }

        public decimal TaxAmount5
        {
            get { return SalesOrder.TaxAmount5; }
            set { SalesOrder.TaxAmount5 = value; }
        }

        public decimal TaxDiscountAmount
        {
            get { return SalesOrder.TaxDiscountAmount; }
            set { SalesOrder.TaxDiscountAmount = value; }
        }

        /// <summary>
        /// The totals are read-only and come from the primary as it stands at the moment of the
        /// read. Nothing in this class recomputes them after lines or amounts change.
        /// </summary>
        public decimal SubTotalAmount { get { return SalesOrder.SubTotalAmount; } }

        public decimal TotalAmount { get { return SalesOrder.TotalAmount; } }

        public decimal TotalPaymentReceived { get { return SalesOrder.TotalPaymentReceived; } }

        public decimal SubTotalAmountWithTax { get { return SalesOrder.SubTotalAmountWithTax; } }

        public decimal TotalShippingAmount { get { return SalesOrder.TotalShippingAmount; } }

        public decimal TotalShippingAmountWithTax { get { return SalesOrder.TotalShippingAmountWithTax; } }

        public decimal TotalHandlingAmount { get { return SalesOrder.TotalHandlingAmount; } }

        public decimal TotalHandlingAmountWithTax { get { return SalesOrder.TotalHandlingAmountWithTax; } }

        public decimal TotalTaxAmount { get { return SalesOrder.TotalTaxAmount; } }

        public decimal TotalSalesOrderDetailDiscountAmount { get { return SalesOrder.TotalSalesOrderDetailDiscountAmount; } }

        public decimal TotalSavingsAmount { get { return SalesOrder.TotalSavingsAmount; } }

        /// <summary>
        /// Read straight from the primary like the totals above, with no check against the
        /// children.
        /// </summary>
        public decimal BalanceDue { get { return SalesOrder.BalanceDue; } }

    }
}
