using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;

using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Variants of the products. Active: not deleted; published: also published and within its
    /// dates. A variant is sold while its stock allows (see IsAvailableForPurchase).
    /// </summary>
    public class ProductVariantController : ControllerBase<ProductVariant, DataContextManager>
    {
        private const string CacheName = "ActiveProductVariants";

        public ProductVariantController() { }

        public ProductVariantController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        internal static bool IsPublished(ProductVariant pv, DateTime now)
        {
            return pv.Published && !pv.Deleted && (pv.StartDate == null || pv.StartDate <= now) && (pv.StopDate == null || pv.StopDate >= now);
        }

        public ProductVariant GetProductVariant(int productVariantID)
        {
            return this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => pv.ProductVariantID == productVariantID).FirstOrDefault();
        }

        public ProductVariant GetActiveProductVariant(int productVariantID)
        {
            return this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => pv.ProductVariantID == productVariantID && !pv.Deleted).FirstOrDefault();
        }

        public List<ProductVariant> GetActiveProductVariants(int productID)
        {
            return this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => pv.ProductID == productID && !pv.Deleted).OrderBy(pv => pv.DisplayOrder).ToList();
        }

        public List<ProductVariant> GetActiveProductVariantsByPortal(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => pv.PortalID == portalID && !pv.Deleted).OrderBy(pv => pv.DisplayOrder).ToList();
        }

        /// <summary>
        /// Active variants whose SKU, part number or name holds the text.
        /// </summary>
        public IEnumerable<ProductVariant> GetActiveProductVariantsBySearch(string query, int portalID)
        {
            return this.GetCachedActiveProductVariants(portalID)
                .Where(pv => ProductController.Matches(query, pv.SKU, pv.Name, null) || ProductController.Matches(query, pv.PartNumber, null, null)).ToList();
        }

        public List<ProductVariant> GetActivePublishedProductVariants(int productID)
        {
            var now = DateTime.UtcNow;
            return this.GetActiveProductVariants(productID).Where(pv => pv.Published && (pv.StartDate == null || pv.StartDate <= now) && (pv.StopDate == null || pv.StopDate >= now)).ToList();
        }

        public IQueryable<ProductVariant> GetActivePublishedProductVariants(List<int> productIDs)
        {
            var now = DateTime.UtcNow;
            return this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => productIDs.Contains(pv.ProductID) && !pv.Deleted && pv.Published
                && (pv.StartDate == null || pv.StartDate <= now) && (pv.StopDate == null || pv.StopDate >= now)).OrderBy(pv => pv.DisplayOrder);
        }

        public IQueryable<ProductVariant> GetActivePublishedProductVariants(List<int> productIDs, int portalID)
        {
            return this.GetActivePublishedProductVariants(productIDs).Where(pv => pv.PortalID == portalID);
        }

        /// <summary>
        /// The published variants that must be bought with the given one.
        /// </summary>
        public IQueryable<ProductVariant> GetActivePublishedRequiredProductVariantsByProductVariant(int productVariantID)
        {
            var now = DateTime.UtcNow;
            return from rp in this.CurrentDataContext.GetTable<RequiredProduct>()
                   join pv in this.CurrentDataContext.GetTable<ProductVariant>() on rp.RequiredProductVariantID equals pv.ProductVariantID
                   where rp.ProductVariantID == productVariantID && rp.Published && !pv.Deleted && pv.Published
                       && (pv.StartDate == null || pv.StartDate <= now) && (pv.StopDate == null || pv.StopDate >= now)
                   select pv;
        }

        internal List<ProductVariant> GetCachedActiveProductVariants(int portalID)
        {
            return CatalogCache.GetList<ProductVariant>(CacheName, portalID, dc => dc.GetTable<ProductVariant>().Where(pv => pv.PortalID == portalID && !pv.Deleted).OrderBy(pv => pv.DisplayOrder));
        }

        /// <summary>
        /// The variant from the cache when it is active, else from the database.
        /// </summary>
        public ProductVariant GetCachedProductVariant(int portalID, int productVariantID)
        {
            return this.GetCachedActiveProductVariants(portalID).FirstOrDefault(pv => pv.ProductVariantID == productVariantID) ?? this.GetProductVariant(productVariantID);
        }

        public List<ProductVariant> GetCachedActivePublishedProductVariants(List<int> productIDs, int portalID)
        {
            var now = DateTime.UtcNow;
            var ids = new HashSet<int>(productIDs);
            return this.GetCachedActiveProductVariants(portalID).Where(pv => ids.Contains(pv.ProductID) && IsPublished(pv, now)).ToList();
        }

        public List<ProductVariant> GetCachedActivePublishedProductVariantsByProduct(int portalID, int productID)
        {
            var now = DateTime.UtcNow;
            return this.GetCachedActiveProductVariants(portalID).Where(pv => pv.ProductID == productID && IsPublished(pv, now)).ToList();
        }

        /// <summary>
        /// The variants with a download file on the active lines of the user's placed orders
        /// (approved, shipped, delivered or completed).
        /// </summary>
        public IEnumerable<ProductVariant> GetActivePurchasedDownloadableProductVariants(int userID)
        {
            var placed = new[] { Global.SalesOrderStatusType.AuthorisedForProcessing, Global.SalesOrderStatusType.Shipped, Global.SalesOrderStatusType.PartiallyDelivered, Global.SalesOrderStatusType.Delivered, Global.SalesOrderStatusType.Completed };
            var ids = new SalesOrderDetailController(this.CurrentDataContext).GetAll()
                .Where(d => d.SalesOrder.UserID == userID && placed.Contains(d.SalesOrder.Status) && d.Status != Global.SalesOrderDetailStatus.Deleted && d.Status != Global.SalesOrderDetailStatus.Cancelled && d.Status != Global.SalesOrderDetailStatus.Returned)
                .Select(d => d.ProductVariantID).Distinct().ToList();
            return this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => ids.Contains(pv.ProductVariantID) && !pv.Deleted && pv.DownloadFile != null && pv.DownloadFile != "").ToList();
        }

        /// <summary>
        /// The days from startDate to stopDate that the variant's booking rule excludes: each value
        /// in the rule that reads as a date.
        /// </summary>
        public List<DateTime> GetBookingExclusionDates(ProductVariant variant, DateTime startDate, DateTime stopDate)
        {
            var dates = new List<DateTime>();
            if (variant.BookingRule == null)
                return dates;
            foreach (var element in variant.BookingRule.DescendantsAndSelf().Where(e => !e.HasElements))
            {
                DateTime date;
                if (DateTime.TryParse(element.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date) && date.Date >= startDate.Date && date.Date <= stopDate.Date)
                    dates.Add(date.Date);
            }
            return dates;
        }

        /// <summary>
        /// The days from startDate to stopDate on which placed orders have booked all of the
        /// variant's stock; none when the variant keeps no stock count.
        /// </summary>
        public List<DateTime> GetBookingUnavailableDates(ProductVariant variant, DateTime startDate, DateTime stopDate)
        {
            var dates = new List<DateTime>();
            var details = new SalesOrderDetailController(this.CurrentDataContext);
            if (!variant.Inventory.HasValue || details.GetMaxBookedQuantity(variant.ProductVariantID, startDate.Date, stopDate.Date.AddDays(1)) < variant.Inventory.Value)
                return dates;
            for (var day = startDate.Date; day <= stopDate.Date; day = day.AddDays(1))
            {
                if (details.GetMaxBookedQuantity(variant.ProductVariantID, day, day.AddDays(1)) >= variant.Inventory.Value)
                    dates.Add(day);
            }
            return dates;
        }

        /// <summary>
        /// Whether quantity can be booked from startDate to stopDate (UTC) as of now: the period
        /// runs forward from now, lies within the variant's booking dates and lengths, touches no
        /// excluded day and asks for no more than the variant's stock.
        /// </summary>
        public bool IsAvailableForBooking(ProductVariant variant, int quantity, DateTime now, DateTime startDate, DateTime stopDate)
        {
            if (stopDate <= startDate || startDate < now)
                return false;
            if ((variant.MinBookingDate.HasValue && startDate < variant.MinBookingDate.Value) || (variant.MaxBookingDate.HasValue && stopDate > variant.MaxBookingDate.Value))
                return false;
            var length = stopDate - startDate;
            if ((variant.MinBookingTime.HasValue && length < variant.MinBookingTime.Value) || (variant.MaxBookingTime.HasValue && length > variant.MaxBookingTime.Value))
                return false;
            if (variant.Inventory.HasValue && quantity > variant.Inventory.Value)
                return false;
            return this.GetBookingExclusionDates(variant, startDate, stopDate).Count == 0;
        }

        /// <summary>
        /// Stock on hand: the variant's own count plus its warehouse rows; null when the variant
        /// keeps no stock.
        /// </summary>
        public int? GetInventory(ProductVariant variant)
        {
            if (variant.InventoryUnitType != InventoryUnitType.Unit)
                return null;

            var warehouses = new ProductInventoryController().GetCachedProductInventoriesByProductVariant(variant.PortalID, variant.ProductVariantID).Where(pi => pi != null && pi.Inventory != null).ToList();
            if (variant.Inventory == null && warehouses.Count == 0)
                return null;
            return (variant.Inventory ?? 0) + warehouses.Sum(pi => pi.Inventory.Value);
        }

        /// <summary>
        /// A variant can be bought when it is published, its product can be bought, the stock
        /// allows it and its availability rule does not say false. Stock allows it when the
        /// variant keeps none, when sales go on with empty stock, or when more is on hand than
        /// the minimum.
        /// </summary>
        public bool IsAvailableForPurchase(ProductVariant variant, XElement extension = null, UserInfo userInfo = null, string remoteAddress = null, int portalID = -1)
        {
            if (variant == null || !IsPublished(variant, DateTime.UtcNow))
                return false;

            var product = new ProductController().GetCachedProduct(portalID < 0 ? variant.PortalID : portalID, variant.ProductID);
            if (product == null || !new ProductController().IsAvailableForPurchase(product, extension, userInfo, remoteAddress, portalID))
                return false;

            if (variant.InventoryEmptyBehavior != ProductInventoryEmptyBehaviorType.ContinueSelling)
            {
                var inventory = this.GetInventory(variant);
                if (inventory != null && inventory.Value <= (variant.MinInventory ?? 0))
                    return false;
            }

            return Rule.Evaluate(variant.AvailabilityRule, ProductController.AvailabilityInput(
                new XElement("productVariant", new XElement("productId", variant.ProductID), new XElement("productVariantId", variant.ProductVariantID), new XElement("sku", variant.SKU)),
                extension, userInfo, remoteAddress));
        }

        /// <summary>
        /// Runs the variant's place-order rule for a placed order line and returns its output
        /// (null without a rule). A failing rule is logged and does not stop the order.
        /// </summary>
        public System.Xml.Linq.XDocument PlaceOrderAction(SalesOrderDetail salesOrderDetail, SalesOrder salesOrder, List<SalesPayment> salesPayments, ProductVariant productVariant, UserInfo user, string remoteAddress, int portalID)
        {
            if (productVariant == null || productVariant.PlaceOrderActionRule == null || !productVariant.PlaceOrderActionRule.HasElements)
                return null;

            try
            {
                var input = ProductController.AvailabilityInput(
                    new XElement("productVariant", new XElement("productId", productVariant.ProductID), new XElement("productVariantId", productVariant.ProductVariantID), new XElement("sku", productVariant.SKU)),
                    productVariant.Extension, user, remoteAddress);
                input.Add(new XElement("salesOrder", new XElement("salesOrderId", salesOrder.SalesOrderID),
                    new XElement("salesOrderDetail", new XElement("salesOrderDetailId", salesOrderDetail.SalesOrderDetailID), new XElement("quantity", salesOrderDetail.Quantity))));
                return new Rule(productVariant.PlaceOrderActionRule).Transform(input);
            }
            catch (Exception e)
            {
                Exceptions.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Variants are marked deleted, not removed: orders keep pointing at them.
        /// </summary>
        public void DeleteProductVariant(ProductVariant productVariant)
        {
            productVariant.Deleted = true;
            productVariant.UpdateDate = DateTime.UtcNow;
            this.Update(productVariant);
            this.RemoveCache(productVariant.PortalID);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(ProductVariant pv, int portalID)
        {
            if (pv.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductVariantEntity, "Product variant does not belong to the portal.");

            var product = new ProductController(this.CurrentDataContext).GetProduct(pv.ProductID);
            if (product == null || product.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductVariantEntity, "Product is not valid.");

            if (pv.Price < decimal.Zero || pv.BasePrice < decimal.Zero)
                return new ValidationResult(ValidationType.InvalidProductVariantEntity, "Price may not be negative.");

            if (pv.MinOrderQuantity != null && pv.MaxOrderQuantity != null && pv.MinOrderQuantity > pv.MaxOrderQuantity)
                return new ValidationResult(ValidationType.InvalidProductVariantEntity, "Minimum order quantity is above the maximum.");

            if (pv.MinInventory != null && pv.MaxInventory != null && pv.MinInventory > pv.MaxInventory)
                return new ValidationResult(ValidationType.InvalidProductVariantEntity, "Minimum inventory is above the maximum.");

            if (!string.IsNullOrEmpty(pv.SKU) && this.CurrentDataContext.GetTable<ProductVariant>().Any(o => o.PortalID == portalID && o.SKU == pv.SKU && o.ProductVariantID != pv.ProductVariantID && !o.Deleted))
                return new ValidationResult(ValidationType.InvalidProductVariantEntity, "SKU is already used.");

            return null;
        }
    }
}
