/*
 * Answers catalog product queries in two ways: as deferred LINQ to SQL queries on the current data
 * context, and as in-memory filters over the portal's cached list of active products. The
 * publication test appears twice, written inline where a query must become SQL and as IsPublished
 * where products are already in memory; both use UTC now. Search and filter methods first collect
 * matching product IDs from cached variants or categories into hash sets, then filter the products
 * by membership. Purchase checks combine product flags with a rule evaluated on a generated XML
 * document, and any change must call RemoveCache so the cached list reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Entities.Users;

using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Products of the catalog. Active: not deleted and switched on; published: also published
    /// and within its start and stop dates. The Cached methods read the portal's active products
    /// from the cache; RemoveCache drops them after a change.
    /// </summary>
    public class ProductController : ControllerBase<Product, DataContextManager>
    {
        public const string MODULE_NAME = Global.DesktopModuleNames.ProductDetail;

        /// <summary>
        /// Cache key for the active-product list; each portal gets its own entry.
        /// </summary>
        private const string CacheName = "ActiveProducts";

        public ProductController() { }

        public ProductController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public static ProductController Instance
        {
            // Each access builds a new controller, so no instance is shared between callers.
            get { return new ProductController(); }
        }

        /// <summary>
        /// A missing start or stop date leaves that side open, and both bounds are inclusive: a
        /// product whose StartDate equals now is published.
        /// </summary>
        internal static bool IsPublished(Product p, DateTime now)
        {
            return p.Published && (p.StartDate == null || p.StartDate <= now) && (p.StopDate == null || p.StopDate >= now);
        }

        public Product GetProduct(int productID)
        {
            // Null when no row exists; the active and deleted flags are not checked.
            return this.CurrentDataContext.GetTable<Product>().Where(p => p.ProductID == productID).FirstOrDefault();
        }

        public Product GetActiveProduct(int productID)
        {
            return this.CurrentDataContext.GetTable<Product>().Where(p => p.ProductID == productID && p.Active && !p.Deleted).FirstOrDefault();
        }

        /// <summary>
        /// Deferred: nothing runs against the database until the result is enumerated.
        /// </summary>
        public IQueryable<Product> GetActiveProducts(int portalID)
        {
            return this.CurrentDataContext.GetTable<Product>().Where(p => p.PortalID == portalID && p.Active && !p.Deleted);
        }

        public Product GetActivePublishedProduct(int productID)
        {
            // The publication test is written inline rather than calling IsPublished, since LINQ
            // to SQL cannot translate that method into SQL; now is taken once, so every condition
            // uses the same instant.
            var now = DateTime.UtcNow;
            return this.CurrentDataContext.GetTable<Product>().Where(p => p.ProductID == productID && p.Active && !p.Deleted && p.Published
                && (p.StartDate == null || p.StartDate <= now) && (p.StopDate == null || p.StopDate >= now)).FirstOrDefault();
        }

        public IQueryable<Product> GetActivePublishedProducts(int portalID)
        {
            var now = DateTime.UtcNow;
            return this.GetActiveProducts(portalID).Where(p => p.Published && (p.StartDate == null || p.StartDate <= now) && (p.StopDate == null || p.StopDate >= now));
        }

        public IQueryable<Product> GetActivePublishedProducts(int portalID, List<int> productIDs)
        {
            // Contains on the list becomes an IN test in SQL, so an empty list yields no products.
            return this.GetActivePublishedProducts(portalID).Where(p => productIDs.Contains(p.ProductID));
        }

        /// <summary>
        /// The products in a category; no category means every product.
        /// </summary>
        public IQueryable<Product> GetActivePublishedProductsByCategory(int? categoryID, int portalID)
        {
            if (categoryID == null)
                return this.GetActivePublishedProducts(portalID);

            // The Any becomes a correlated EXISTS subquery, so a product linked to the category
            // more than once still appears once.
            return from p in this.GetActivePublishedProducts(portalID)
                   where this.CurrentDataContext.GetTable<ProductCategory>().Any(pc => pc.ProductID == p.ProductID && pc.CategoryID == categoryID.Value)
                   select p;
        }

        public IQueryable<Product> GetActivePublishedProductsByManufacturer(int manufacturerID, int portalID)
        {
            // Only variants that are not deleted make a product match.
            return from p in this.GetActivePublishedProducts(portalID)
                   where this.CurrentDataContext.GetTable<ProductVariant>().Any(pv => pv.ProductID == p.ProductID && !pv.Deleted && pv.ManufacturerID == manufacturerID)
                   select p;
        }

        public IQueryable<Product> GetActivePublishedProductsByDistributor(int distributorID, int portalID)
        {
            return from p in this.GetActivePublishedProducts(portalID)
                   where this.CurrentDataContext.GetTable<ProductVariant>().Any(pv => pv.ProductID == p.ProductID && !pv.Deleted && pv.DistributorID == distributorID)
                   select p;
        }

        public IQueryable<Product> GetActivePublishedRelatedProductsByProduct(int productID)
        {
            var product = this.GetProduct(productID);
            // An unknown product ID gives an empty result rather than null.
            if (product == null)
                return Enumerable.Empty<Product>().AsQueryable();

            // The source product's portal limits the results, RelationProductID names the related
            // product, and the relation's DisplayOrder sets the order.
            return from p in this.GetActivePublishedProducts(product.PortalID)
                   join rp in this.CurrentDataContext.GetTable<RelatedProduct>() on p.ProductID equals rp.RelationProductID
                   where rp.ProductID == productID
                   orderby rp.DisplayOrder
                   select p;
        }

        /// <summary>
        /// Published products whose name, summary or key holds the text (any language), or the SKU
        /// of one of their variants, in display order.
        /// </summary>
        public IEnumerable<Product> GetActivePublishedProductsBySearch(int portalID, string query)
        {
            var now = DateTime.UtcNow;
            // An empty query matches every variant's SKU, so every product ID goes into the set.
            var skuProductIDs = new HashSet<int>(new ProductVariantController().GetCachedActiveProductVariants(portalID).Where(pv => Matches(query, pv.SKU, null, null)).Select(pv => pv.ProductID));
            // ToList makes a fixed snapshot, ordered by DisplayOrder.
            return this.GetCachedActiveProducts(portalID).Where(p => IsPublished(p, now) && (Matches(query, p.ProductKey, p.Name, p.Summary) || skuProductIDs.Contains(p.ProductID))).OrderBy(p => p.DisplayOrder).ToList();
        }

        /// <summary>
        /// Active products whose key or name, or the SKU or part number of one of their variants,
        /// holds the text.
        /// </summary>
        public IEnumerable<Product> GetActiveProductsBySKUName(string query, int portalID)
        {
            // A variant matches on either its SKU or its part number; several matching variants of
            // one product add its ID only once.
            var variantProductIDs = new HashSet<int>(new ProductVariantController().GetCachedActiveProductVariants(portalID)
                .Where(pv => Matches(query, pv.SKU, null, null) || Matches(query, pv.PartNumber, null, null)).Select(pv => pv.ProductID));
            return this.GetCachedActiveProducts(portalID).Where(p => variantProductIDs.Contains(p.ProductID) || Matches(query, p.ProductKey, p.Name, null)).OrderBy(p => p.DisplayOrder).ToList();
        }

        /// <summary>
        /// The portal's products, sorted and paged: active ones from the cache (matched by key,
        /// name or a variant's SKU or part number), or deleted ones from the database (matched by
        /// key or name); each filter applies when given (productType when not 0).
        /// </summary>
        public IEnumerable<Product> GetCachedAll(string sortExpression, int maximumRows, int startRowIndex, bool deleted, int portalID, string query, int? categoryID, int? manufacturerID, int? distributorID, int productType, int? sellerID)
        {
            var variants = new ProductVariantController().GetCachedActiveProductVariants(portalID);
            // Deleted products are not cached, so they are loaded from the database, materialized,
            // and only then matched in memory, because Matches cannot run in SQL.
            IEnumerable<Product> products = deleted
                ? this.GetAll().Where(p => p.PortalID == portalID && p.Deleted).ToList().Where(p => Matches(query, p.ProductKey, p.Name, null))
                : this.GetActiveProductsBySKUName(query, portalID);
            if (categoryID.HasValue)
            {
                // Category links are read from the database here, not from a cache.
                var categoryProductIDs = new HashSet<int>(this.CurrentDataContext.GetTable<ProductCategory>().Where(pc => pc.CategoryID == categoryID.Value).Select(pc => pc.ProductID));
                products = products.Where(p => categoryProductIDs.Contains(p.ProductID));
            }
            if (manufacturerID.HasValue)
                products = products.Where(p => variants.Any(v => v.ProductID == p.ProductID && v.ManufacturerID == manufacturerID));
            if (distributorID.HasValue)
                products = products.Where(p => variants.Any(v => v.ProductID == p.ProductID && v.DistributorID == distributorID));
            if (productType != 0)
                products = products.Where(p => p.ProductType == productType);
            if (sellerID.HasValue)
                products = products.Where(p => p.SellerID == sellerID);
            // Sorting comes after all filters, then Skip drops the first startRowIndex rows: with
            // 20 it starts at the 21st product.
            return this.TakeMaximumRows(this.Sort(products.AsQueryable(), sortExpression).Skip(startRowIndex), maximumRows).ToList();
        }

        internal static bool Matches(string query, string key, XElement name, XElement text)
        {
            // A null or empty query matches everything.
            if (string.IsNullOrEmpty(query))
                return true;
            // A case-insensitive ordinal substring test, so the query "abc" matches "xABCy".
            Func<string, bool> has = s => s != null && s.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
            // The key is tested first, then every locale's value of name, then of text; a null
            // name or text is skipped.
            return has(key)
                || (name != null && ContentLocale.GetAllValueAnyLocale(name).Any(has))
                || (text != null && ContentLocale.GetAllValueAnyLocale(text).Any(has));
        }

        internal List<Product> GetCachedActiveProducts(int portalID)
        {
            // The loading query passed to the cache keeps only the portal's active, undeleted
            // products, ordered by DisplayOrder.
            return CatalogCache.GetList<Product>(CacheName, portalID, dc => dc.GetTable<Product>().Where(p => p.PortalID == portalID && p.Active && !p.Deleted).OrderBy(p => p.DisplayOrder));
        }

        /// <summary>
        /// The product from the cache when it is active, else from the database.
        /// </summary>
        public Product GetCachedProduct(int portalID, int productID)
        {
            // The database fallback finds inactive or deleted products too, and it does not check
            // the portal.
            return this.GetCachedActiveProducts(portalID).FirstOrDefault(p => p.ProductID == productID) ?? this.GetProduct(productID);
        }

        public Product GetCachedActiveProduct(int portalID, int productID)
        {
            // Null when the product is not in the portal's active list.
            return this.GetCachedActiveProducts(portalID).FirstOrDefault(p => p.ProductID == productID);
        }

        /// <summary>
        /// The product from the cache when it is active and published now, else null.
        /// </summary>
        public Product GetCachedActivePublishedProduct(int portalID, int productID)
        {
            var product = this.GetCachedActiveProduct(portalID, productID);
            // Null when the product is active but not published at this moment.
            return product != null && IsPublished(product, DateTime.UtcNow) ? product : null;
        }

        public List<Product> GetCachedActivePublishedProducts(int portalID, List<int> productIDs)
        {
            var now = DateTime.UtcNow;
            // A hash set makes each membership check constant-time; duplicate IDs in the list
            // change nothing.
            var ids = new HashSet<int>(productIDs);
            return this.GetCachedActiveProducts(portalID).Where(p => ids.Contains(p.ProductID) && IsPublished(p, now)).ToList();
        }

        public List<Product> GetCachedActivePublishedProductsByCategory(int? categoryID, int portalID)
        {
            var now = DateTime.UtcNow;
            // With no category, every active product published now is returned.
            if (categoryID == null)
                return this.GetCachedActiveProducts(portalID).Where(p => IsPublished(p, now)).ToList();

            // Category links come from the cached product categories of the portal.
            var ids = new HashSet<int>(new ProductCategoryController().GetCachedProductCategories(portalID).Where(pc => pc.CategoryID == categoryID.Value).Select(pc => pc.ProductID));
            return this.GetCachedActiveProducts(portalID).Where(p => ids.Contains(p.ProductID) && IsPublished(p, now)).ToList();
        }

        public List<Product> GetCachedActivePublishedProductsByManufacturer(int manufacturerID, int portalID)
        {
            // The hash set removes duplicate IDs when several variants share a product.
            var ids = new HashSet<int>(new ProductVariantController().GetCachedActiveProductVariants(portalID).Where(pv => pv.ManufacturerID == manufacturerID).Select(pv => pv.ProductID));
            return this.GetCachedActivePublishedProducts(portalID, ids.ToList());
        }

        public List<Product> GetCachedActivePublishedProductsByDistributor(int distributorID, int portalID)
        {
            var ids = new HashSet<int>(new ProductVariantController().GetCachedActiveProductVariants(portalID).Where(pv => pv.DistributorID == distributorID).Select(pv => pv.ProductID));
            return this.GetCachedActivePublishedProducts(portalID, ids.ToList());
        }

        public ProductVariantGroup GetProductVariantGroup(int productVariantGroupID)
        {
            // The group controller shares this controller's data context.
            return new ProductVariantGroupController(this.CurrentDataContext).GetProductVariantGroup(productVariantGroupID);
        }

        /// <summary>
        /// A product can be bought when it is active, published, ordered on the web, and its
        /// availability rule (if any) does not say false for the visitor.
        /// </summary>
        public bool IsAvailableForPurchase(Product product, XElement extension = null, UserInfo userInfo = null, string remoteAddress = null, int portalID = -1)
        {
            // A null product, or any failed flag or date, returns false before the rule is
            // evaluated.
            if (product == null || !product.Active || product.Deleted || !IsPublished(product, DateTime.UtcNow) || !product.AllowInternetOrder)
                return false;

            // The rule sees a product element with the product's ID and key, wrapped in the input
            // built by AvailabilityInput.
            return Rule.Evaluate(product.AvailabilityRule, AvailabilityInput(new XElement("product", new XElement("productId", product.ProductID), new XElement("productKey", product.ProductKey)), extension, userInfo, remoteAddress));
        }

        internal static XElement AvailabilityInput(XElement item, XElement extension, UserInfo userInfo, string remoteAddress)
        {
            // LINQ to XML drops null content, so a missing extension or remote address gives an
            // empty element and a null user omits the user element; the date uses the sortable
            // pattern without a time zone, and null roles give an empty roles element.
            return new XElement("data", item,
                new XElement("extension", extension),
                new XElement("remoteAddress", remoteAddress),
                new XElement("date", DateTime.UtcNow.ToString("s")),
                userInfo == null ? null : new XElement("user",
                    new XElement("userID", userInfo.UserID),
                    new XElement("userName", userInfo.Username),
                    new XElement("roles", (userInfo.Roles ?? new string[0]).Select(r => new XElement("role", r)))));
        }

        /// <summary>
        /// Products are marked deleted, not removed: orders keep pointing at them.
        /// </summary>
        public void DeleteProduct(Product product)
        {
            // A soft delete: the row stays and is only flagged.
            product.Deleted = true;
            product.UpdateDate = DateTime.UtcNow;
            this.Update(product);
            // Clearing the cache after saving makes the next cached read reload without the
            // deleted product.
            this.RemoveCache(product.PortalID);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(Product product, int portalID)
        {
            // Checks run in order and the first failure is returned; null means the product is
            // valid.
            if (product.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductEntity, "Product does not belong to the portal.");

            if (string.IsNullOrEmpty(ContentLocale.GetValue(product.Name, true)))
                return new ValidationResult(ValidationType.InvalidProductEntity, "Product name is required.");

            // A key must be unique among the portal's undeleted products, excluding this product;
            // an empty key skips the check, so many products may have none.
            if (!string.IsNullOrEmpty(product.ProductKey) && this.CurrentDataContext.GetTable<Product>().Any(p => p.PortalID == portalID && p.ProductKey == product.ProductKey && p.ProductID != product.ProductID && !p.Deleted))
                return new ValidationResult(ValidationType.InvalidProductEntity, "Product key is already used.");

            // Equal start and stop dates are allowed.
            if (product.StartDate != null && product.StopDate != null && product.StartDate > product.StopDate)
                return new ValidationResult(ValidationType.InvalidProductEntity, "Start date is after stop date.");

            return null;
        }
    }

    /// <summary>
    /// The store's product management module, named by its module definition.
    /// </summary>
    public static class ManageProductController
    {
        public const string MODULE_NAME = Global.DesktopModuleNames.ManageProduct;
    }
}
