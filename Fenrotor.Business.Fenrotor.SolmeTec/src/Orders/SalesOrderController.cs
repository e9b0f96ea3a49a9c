/*
 * Handles sales orders and their lines: database lookups, listings, order numbering and the checks
 * an order must pass before checkout. SalesOrderController.Validate passes each primary line to
 * SalesOrderDetailController.Validate. That method recurses into child lines and uses
 * GetMaxBookedQuantity to find overlapping bookings. IsAvailableForCheckout turns the validation
 * results into Message XML elements, and PlaceOrderAction runs each ordered variant's place-order
 * rule. The overloads that take one SalesOrder wrap it in a SalesOrderSet, so single orders and
 * order sets share one implementation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Entities.Users;
using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class SalesOrderController : ControllerBase<SalesOrder, DataContextManager>
    {
        public SalesOrderController() : base() { }

        public SalesOrderController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Saves the order; a visitor's cart that was never saved (no line added yet) is inserted.
        /// </summary>
        public new void Update(SalesOrder salesOrder)
        {
            // An ID of 0 means the row was never stored, so it is inserted rather than updated.
            // Because this method hides the base Update with new, a call made through a
            // ControllerBase-typed reference still goes to base.Update and skips this check.
            if (salesOrder.SalesOrderID == 0)
                Insert(salesOrder);
            else
                base.Update(salesOrder);
        }

        public SalesOrder GetSalesOrder(int salesOrderID)
        {
            // FirstOrDefault gives null when no order has the ID. The lookups below behave the
            // same way.
            return CurrentDataContext.GetTable<SalesOrder>().Where(so => so.SalesOrderID == salesOrderID).FirstOrDefault();
        }

        public SalesOrder GetSalesOrder(Guid salesOrderGUID)
        {
            return CurrentDataContext.GetTable<SalesOrder>().Where(so => so.SalesOrderGUID == salesOrderGUID).FirstOrDefault();
        }

        /// <summary>
        /// The number is matched together with the portal, so the same number in another portal is
        /// not returned.
        /// </summary>
        public SalesOrder GetSalesOrder(string salesOrderNumber, int portalID)
        {
            return CurrentDataContext.GetTable<SalesOrder>().Where(so => so.SalesOrderNumber == salesOrderNumber && so.PortalID == portalID).FirstOrDefault();
        }

        public bool SalesOrderGUIDExists(Guid salesOrderGUID)
        {
            // Any only asks whether a matching row exists and does not load the order.
            return CurrentDataContext.GetTable<SalesOrder>().Any(so => so.SalesOrderGUID == salesOrderGUID);
        }

        /// <summary>
        /// The placed orders of a portal (carts are not orders).
        /// </summary>
        public IQueryable<SalesOrder> GetSalesOrders(int portalID)
        {
            // ParentSalesOrderID == null leaves out child orders, so only top-level placed orders
            // are listed and counted.
            return GetAll().Where(so => so.PortalID == portalID && so.Status != Global.SalesOrderStatusType.Cart && so.ParentSalesOrderID == null);
        }

        public int GetSalesOrderCount(int portalID)
        {
            return GetSalesOrders(portalID).Count();
        }

        public IQueryable<SalesOrder> GetSalesOrdersByDateRange(int portalID, DateTime startDate, DateTime stopDate)
        {
            // Both bounds are inclusive and compare full date-times, so a stopDate at midnight
            // leaves out orders placed later that day.
            return GetSalesOrders(portalID).Where(so => so.OrderDate >= startDate && so.OrderDate <= stopDate);
        }

        public IQueryable<SalesOrder> GetSalesOrdersByPreferredUserPayment(int userPaymentID)
        {
            // Unlike GetSalesOrders, this has no portal, status or parent filter, so carts and
            // child orders are included.
            return GetAll().Where(so => so.PreferredUserPaymentID == userPaymentID);
        }

        public IQueryable<SalesOrder> GetOrderedSalesOrdersByWishList(int wishListID)
        {
            // Carts are left out, but child orders are not, unlike GetSalesOrders.
            return GetAll().Where(so => so.WishListID == wishListID && so.Status != Global.SalesOrderStatusType.Cart);
        }

        public IQueryable<SalesOrder> GetAllByUser(string sortExpression, int maximumRows, int startRowIndex, int portalID, int userID)
        {
            var query = GetSalesOrders(portalID).Where(so => so.UserID == userID);
            // With no sort expression, the newest orders come first.
            query = String.IsNullOrEmpty(sortExpression) ? query.OrderByDescending(so => so.OrderDate) : Sort(query, sortExpression);
            // A negative start index is treated as 0 before the rows are skipped.
            return TakeMaximumRows(query.Skip(System.Math.Max(0, startRowIndex)), maximumRows);
        }

        public int GetCountByUser(string sortExpression, int maximumRows, int startRowIndex, int portalID, int userID)
        {
            // Counts all of the user's placed orders in the portal, with the same filter
            // GetAllByUser pages through.
            return GetSalesOrders(portalID).Count(so => so.UserID == userID);
        }

        /// <summary>
        /// The next order number of a portal: one more than the highest numeric number given.
        /// </summary>
        public string GetNextSalesOrderNumber(int portalID)
        {
            // The numbers are brought into memory with ToList because Int32.TryParse runs on the
            // client. Numbers that are not integers count as 0, and an empty portal gives 0, so
            // the first number is "1". For example, "1000", "1002" and "A7" give a maximum of 1002
            // and the result "1003". GetAll includes carts, so numbers already given to carts are
            // counted too.
            int max = GetAll().Where(so => so.PortalID == portalID && so.SalesOrderNumber != null).Select(so => so.SalesOrderNumber).ToList()
                .Select(n => { int v; return Int32.TryParse(n, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; })
                .DefaultIfEmpty(0).Max();
            return (max + 1).ToString(CultureInfo.InvariantCulture);
        }

        public List<ValidationResult> Validate(SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID)
        {
            // The two false flags skip the address and shipping-method checks.
            return Validate(new SalesOrderSet(salesOrder), user, userHostAddress, portalID, false, false);
        }

        public List<ValidationResult> Validate(SalesOrderSet salesOrderSet, UserInfo user, string userHostAddress, int portalID)
        {
            return Validate(salesOrderSet, user, userHostAddress, portalID, false, false);
        }

        /// <summary>
        /// Checks the order can be placed: it has lines, each line is valid, and (when asked) the
        /// billing and shipping addresses and the shipping method are given.
        /// </summary>
        public List<ValidationResult> Validate(SalesOrderSet salesOrderSet, UserInfo user, string userHostAddress, int portalID, bool validateAddresses, bool validateShippingMethod)
        {
            var results = new List<ValidationResult>();
            // An empty set returns one result at once, and no line checks run.
            if (salesOrderSet.IsEmpty())
            {
                results.Add(new ValidationResult(ValidationType.InvalidSalesOrderEntity, "The order has no products."));
                return results;
            }

            var salesOrderDetailController = new SalesOrderDetailController();
            foreach (var salesOrder in salesOrderSet.SalesOrders)
            {
                // Only primary lines are passed here; their child lines are checked by the
                // recursion in SalesOrderDetailController.Validate. Inventory is not checked at
                // this stage because validateInventory is false.
                foreach (var salesOrderDetail in salesOrder.PrimarySalesOrderDetails)
                    results.AddRange(salesOrderDetailController.Validate(salesOrderDetail, salesOrder, user, userHostAddress, portalID, false));

                // A missing shipping method matters only for orders that require shipping.
                if (validateShippingMethod && salesOrder.RequireShipping && !salesOrder.ShippingMethodID.HasValue)
                    results.Add(new ValidationResult(ValidationType.InvalidSalesOrderEntity, "A shipping method is required."));
            }

            if (validateAddresses)
            {
                // The billing address counts as complete when just the email and the country code
                // are filled in.
                if (String.IsNullOrWhiteSpace(salesOrderSet.BillingEmail) || String.IsNullOrWhiteSpace(salesOrderSet.BillingCountryCode))
                    results.Add(new ValidationResult(ValidationType.InvalidSalesOrderEntity, "The billing address is not complete."));
                if (salesOrderSet.RequireShipping && (String.IsNullOrWhiteSpace(salesOrderSet.ShippingStreet) || String.IsNullOrWhiteSpace(salesOrderSet.ShippingCountryCode)))
                    results.Add(new ValidationResult(ValidationType.InvalidSalesOrderEntity, "The shipping address is not complete."));
            }

            // The tax number is checked only when the portal configuration asks for it and a
            // number was entered, so a blank number is never reported.
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            if (configuration.SalesOrderBusinessTaxNumberValidate && !String.IsNullOrWhiteSpace(salesOrderSet.BusinessTaxNumber)
                && !new TaxClassController().ValidateEuropeVATNumber(salesOrderSet.BusinessTaxNumber))
                results.Add(new ValidationResult(ValidationType.InvalidSalesOrderEntity, "The business tax number is not valid."));
            return results;
        }

        public bool IsAvailableForCheckout(SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID, ref XElement messages)
        {
            return IsAvailableForCheckout(new SalesOrderSet(salesOrder), user, userHostAddress, portalID, ref messages);
        }

        /// <summary>
        /// Whether the cart can go to checkout; the reasons it cannot are added to
        /// <paramref name="messages"/> as Message elements.
        /// </summary>
        public bool IsAvailableForCheckout(SalesOrderSet salesOrderSet, UserInfo user, string userHostAddress, int portalID, ref XElement messages)
        {
            var results = Validate(salesOrderSet, user, userHostAddress, portalID, false, false);
            // The element is created when the caller passes null. Because messages is passed by
            // ref, the caller receives the new element. An existing element keeps its children,
            // and the new messages are appended after them.
            if (messages == null)
                messages = new XElement("Messages");
            foreach (var result in results)
                messages.Add(new XElement("Message", result.Message));
            // The cart is available only when validation produced no results at all.
            return results.Count == 0;
        }

        public void PlaceOrderAction(SalesOrder salesOrder, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            PlaceOrderAction(new SalesOrderSet(salesOrder), salesPayments, user, userHostAddress, portalID);
        }

        /// <summary>
        /// Runs the place order action rule of each ordered product variant.
        /// </summary>
        public void PlaceOrderAction(SalesOrderSet salesOrderSet, List<SalesPayment> salesPayments, UserInfo user, string userHostAddress, int portalID)
        {
            var productVariantController = new ProductVariantController();
            // Unlike Validate, this loops over all non-deleted lines, child lines included. It
            // iterates a copied list, so changes to SalesOrderDetails during an action do not
            // break the loop. Lines without a cached variant or without a rule are skipped.
            foreach (var salesOrder in salesOrderSet.SalesOrders)
                foreach (var salesOrderDetail in salesOrder.SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted).ToList())
                    if (salesOrderDetail.CachedProductVariant != null && salesOrderDetail.CachedProductVariant.PlaceOrderActionRule != null)
                        productVariantController.PlaceOrderAction(salesOrderDetail, salesOrder, salesPayments, salesOrderDetail.CachedProductVariant, user, userHostAddress, portalID);
        }
    }

    public class SalesOrderDetailController : ControllerBase<SalesOrderDetail, DataContextManager>
    {
        public SalesOrderDetailController() : base() { }

        public SalesOrderDetailController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public SalesOrderDetail GetSalesOrderDetail(int salesOrderDetailID)
        {
            return CurrentDataContext.GetTable<SalesOrderDetail>().Where(d => d.SalesOrderDetailID == salesOrderDetailID).FirstOrDefault();
        }

        public IQueryable<SalesOrderDetail> GetOrderedSalesOrderDetailsByWishList(int wishListID)
        {
            // Lines of carts and deleted lines are left out.
            return GetAll().Where(d => d.SalesOrder.WishListID == wishListID && d.SalesOrder.Status != Global.SalesOrderStatusType.Cart && d.Status != Global.SalesOrderDetailStatus.Deleted);
        }

        /// <summary>
        /// Removes a line and its parts from its order.
        /// </summary>
        public void DeleteSalesOrderDetail(SalesOrderDetail salesOrderDetail)
        {
            // Children are removed first, depth-first. ToList copies the collection because the
            // recursive deletes change it during the loop.
            foreach (var child in salesOrderDetail.ChildSalesOrderDetails.ToList())
                DeleteSalesOrderDetail(child);
            // A line with ID 0 was never stored, so it is only detached from its order's
            // collection instead of being deleted from the table.
            if (salesOrderDetail.SalesOrderDetailID == 0)
            {
                if (salesOrderDetail.SalesOrder != null)
                    salesOrderDetail.SalesOrder.SalesOrderDetails.Remove(salesOrderDetail);
                return;
            }
            Delete(salesOrderDetail);
        }

        /// <summary>
        /// The most units of a product booked at once between two dates by placed orders.
        /// </summary>
        public int GetMaxBookedQuantity(int productVariantID, DateTime startDate, DateTime stopDate, int? excludedSalesOrderDetailID = null)
        {
            // Two bookings overlap when each one starts before the other ends. A booking that ends
            // exactly when the range starts does not count. Lines with a missing date fail these
            // comparisons, which is why .Value is reached only for rows that have both dates. The
            // excluded ID lets a line be checked without counting its own stored booking.
            var bookings = GetAll().Where(d => d.ProductVariantID == productVariantID && d.BookingStartDate < stopDate && d.BookingStopDate > startDate
                    && d.Status != Global.SalesOrderDetailStatus.Deleted && d.Status != Global.SalesOrderDetailStatus.Cancelled
                    && d.SalesOrder.Status != Global.SalesOrderStatusType.Cart && d.SalesOrder.Status != Global.SalesOrderStatusType.Cancelled
                    && (excludedSalesOrderDetailID == null || d.SalesOrderDetailID != excludedSalesOrderDetailID))
                .Select(d => new { Start = d.BookingStartDate.Value, Stop = d.BookingStopDate.Value, d.Quantity }).ToList();
            // The peak is reached at the start of some booking.
            return bookings.Select(b => bookings.Where(o => o.Start <= b.Start && o.Stop > b.Start).Sum(o => o.Quantity)).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// Checks a line: a quantity above zero, a variant that can be bought in the quantities the
        /// variant allows, and free dates for a booking.
        /// </summary>
        public List<ValidationResult> Validate(SalesOrderDetail salesOrderDetail, SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID, bool validateInventory)
        {
            var results = new List<ValidationResult>();
            var productVariant = salesOrderDetail.CachedProductVariant;
            // The quantity check does not stop validation, so its result can come together with
            // the others.
            if (salesOrderDetail.Quantity <= 0)
                results.Add(new ValidationResult(ValidationType.InvalidSalesOrderDetailEntity, "Quantity must be above zero."));
            // An unavailable or missing variant ends the checks early, because the checks that
            // follow read the variant.
            if (productVariant == null || !new ProductVariantController().IsAvailableForPurchase(productVariant, salesOrderDetail.DynamicFormResult, user, userHostAddress, portalID))
            {
                results.Add(new ValidationResult(ValidationType.InvalidSalesOrderDetailEntity, "The product is not available."));
                return results;
            }
            if (productVariant.MinOrderQuantity.HasValue && salesOrderDetail.Quantity < productVariant.MinOrderQuantity.Value)
                results.Add(new ValidationResult(ValidationType.InvalidSalesOrderDetailEntity, "The quantity is below the minimum order quantity."));
            if (productVariant.MaxOrderQuantity.HasValue && salesOrderDetail.Quantity > productVariant.MaxOrderQuantity.Value)
                results.Add(new ValidationResult(ValidationType.InvalidSalesOrderDetailEntity, "The quantity is above the maximum order quantity."));
            if (validateInventory)
            {
                // A null inventory skips the stock check.
                int? inventory = new ProductVariantController().GetInventory(productVariant);
                if (inventory.HasValue && salesOrderDetail.Quantity > inventory.Value)
                    results.Add(new ValidationResult(ValidationType.InvalidSalesOrderDetailEntity, "The quantity is above the inventory."));
            }
            // Booking checks run only when both dates are set.
            if (salesOrderDetail.BookingStartDate.HasValue && salesOrderDetail.BookingStopDate.HasValue)
            {
                if (salesOrderDetail.BookingStopDate <= salesOrderDetail.BookingStartDate)
                    results.Add(new ValidationResult(ValidationType.InvalidSalesOrderDetailEntity, "The booking ends before it starts."));
                else if (productVariant.Inventory.HasValue && GetMaxBookedQuantity(productVariant.ProductVariantID, salesOrderDetail.BookingStartDate.Value, salesOrderDetail.BookingStopDate.Value, salesOrderDetail.SalesOrderDetailID) + salesOrderDetail.Quantity > productVariant.Inventory.Value)
                    results.Add(new ValidationResult(ValidationType.InvalidSalesOrderDetailEntity, "The product is already booked for these dates."));
            }
            // Child lines that are not deleted are checked with the same flags, and their results
            // are added after the parent's.
            foreach (var child in salesOrderDetail.ChildSalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted))
                results.AddRange(Validate(child, salesOrder, user, userHostAddress, portalID, validateInventory));
            return results;
        }
    }
}
