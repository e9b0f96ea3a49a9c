/*
 * Controllers for catalog categories, product-category links, manufacturers, distributors and
 * warehouses. Each works through the data context from its base class and keeps a per-portal list
 * in CatalogCache under its own cache name. Read methods either return deferred queries against
 * the table or filter the cached list in memory. Delete methods first clear rows that point at the
 * entity, then delete it, then remove every cache that may hold it, so the next cached read loads
 * again. Each ValidateEntity returns null when the entity is acceptable and otherwise a
 * ValidationResult naming the first problem it finds: wrong portal, a bad parent or a duplicate
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using DotNetNuke.Entities.Users;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The category tree. "Sorted" lists walk the tree depth first, siblings in display order;
    /// "Public" ones hold only published categories under published parents.
    /// </summary>
    public class CategoryController : ControllerBase<Category, DataContextManager>
    {
        /// <summary>
        /// Cache name used both when loading and when removing the portal's category list; the two
        /// must stay equal.
        /// </summary>
        private const string CacheName = "Categories";

        public CategoryController() { }

        public CategoryController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public Category GetCategory(int categoryID)
        {
            // Returns null when no row has the ID; GetAncestorCategories and ValidateEntity rely
            // on that null to stop.
            return this.CurrentDataContext.GetTable<Category>().Where(c => c.CategoryID == categoryID).FirstOrDefault();
        }

        /// <summary>
        /// The categories of a portal (the catalog export and import read them all).
        /// </summary>
        public IQueryable<Category> GetAll(int portalID)
        {
            // Narrows the base class's GetAll to one portal; the query stays deferred until
            // enumerated.
            return GetAll().Where(c => c.PortalID == portalID);
        }

        public List<Category> GetCachedCategories(int portalID)
        {
            // The lambda is the loader handed to CatalogCache: it reads all of the portal's
            // categories, ordered by DisplayOrder, from the data context it is given.
            return CatalogCache.GetList<Category>(CacheName, portalID, dc => dc.GetTable<Category>().Where(c => c.PortalID == portalID).OrderBy(c => c.DisplayOrder));
        }

        public List<Category> GetCachedSortedCategories(int portalID)
        {
            // Groups the cached categories by parent ID; the null key holds the roots, and looking
            // up a key with no children yields an empty sequence, which ends the recursion at
            // leaves.
            var lookup = this.GetCachedCategories(portalID).ToLookup(c => c.ParentCategoryID);
            var sorted = new List<Category>();
            // The walk starts at the roots, so a category whose parent is not among the portal's
            // cached categories is never reached and does not appear in the result.
            AddSorted(lookup, null, sorted, false, new HashSet<int>());
            return sorted;
        }

        public List<Category> GetCachedPublicSortedCategories(int portalID)
        {
            var lookup = this.GetCachedCategories(portalID).ToLookup(c => c.ParentCategoryID);
            var sorted = new List<Category>();
            // With publicOnly set, an unpublished category is skipped before its children are
            // visited, so its whole subtree is left out even where the children are published.
            AddSorted(lookup, null, sorted, true, new HashSet<int>());
            return sorted;
        }

        /// <summary>
        /// Depth-first, parent before children, siblings by DisplayOrder. Example: roots A (order
        /// 1) and B (order 2), with C under A, give A, C, B.
        /// </summary>
        private static void AddSorted(ILookup<int?, Category> lookup, int? parentID, List<Category> sorted, bool publicOnly, HashSet<int> seen)
        {
            foreach (var c in lookup[parentID].OrderBy(c => c.DisplayOrder))
            {
                // The seen set makes each category appear at most once and stops endless recursion
                // when parent IDs form a loop; a category met a second time is skipped along with
                // its subtree.
                if ((publicOnly && !c.Published) || !seen.Add(c.CategoryID))
                    continue;
                sorted.Add(c);
                AddSorted(lookup, c.CategoryID, sorted, publicOnly, seen);
            }
        }

        /// <summary>
        /// The published children of a category (of the root for null).
        /// </summary>
        public IEnumerable<Category> GetCachedPublicShallowChildCategories(int? parentCategoryID, int portalID)
        {
            // Only one level deep; a null parentCategoryID matches the roots because null equals
            // null for nullable ints. The parent's own Published flag is not checked here.
            return this.GetCachedCategories(portalID).Where(c => c.ParentCategoryID == parentCategoryID && c.Published).OrderBy(c => c.DisplayOrder);
        }

        /// <summary>
        /// The parents of a category, the top one first; the category itself is not included.
        /// </summary>
        public List<Category> GetAncestorCategories(int categoryID)
        {
            // Issues one query per level. Example: C under B under A; starting at C, B is inserted
            // at the front, then A, giving [A, B].
            var ancestors = new List<Category>();
            var category = this.GetCategory(categoryID);
            var seen = new HashSet<int>();
            // Ends at a root, at a parent ID with no row, or when a category repeats because of a
            // loop; an unknown categoryID gives an empty list.
            while (category != null && category.ParentCategoryID != null && seen.Add(category.CategoryID))
            {
                category = this.GetCategory(category.ParentCategoryID.Value);
                if (category != null)
                    ancestors.Insert(0, category);
            }
            return ancestors;
        }

        /// <summary>
        /// A category is shown when it is published and its availability rule does not say false.
        /// </summary>
        public bool IsAvailable(Category category, UserInfo userInfo, string remoteAddress, int portalID)
        {
            // These checks come before the rule so that unknown, unpublished and other-portal
            // categories are refused without evaluating it; published status of the ancestors is
            // not checked.
            if (category == null || !category.Published || category.PortalID != portalID)
                return false;
            // Builds a category element holding categoryId and categoryKey, passes it with null,
            // the user and the remote address to ProductController.AvailabilityInput, and lets
            // Rule.Evaluate judge the category's AvailabilityRule against the result.
            return Rule.Evaluate(category.AvailabilityRule, ProductController.AvailabilityInput(new XElement("category", new XElement("categoryId", category.CategoryID), new XElement("categoryKey", category.CategoryKey)), null, userInfo, remoteAddress));
        }

        /// <summary>
        /// Deletes the category with its product links; its children move up to its parent.
        /// </summary>
        public void DeleteCategory(Category category)
        {
            // Children are re-parented first. Example: with A over B over C, deleting B sets C's
            // parent to A; deleting a root makes its children roots. ToList loads them before any
            // are changed.
            foreach (var child in this.CurrentDataContext.GetTable<Category>().Where(c => c.ParentCategoryID == category.CategoryID).ToList())
            {
                child.ParentCategoryID = category.ParentCategoryID;
                this.Update(child);
            }
            var productCategoryController = new ProductCategoryController(this.CurrentDataContext);
            // The links are loaded into a list before deleting so the query is not being read
            // while rows are removed.
            foreach (var pc in productCategoryController.GetProductCategoriesByCategory(category.CategoryID).ToList())
                productCategoryController.Delete(pc);
            this.Delete(category);
            // Both caches are removed because the cached product-category list carries Category
            // objects, including the one just deleted.
            this.RemoveCache(category.PortalID);
            productCategoryController.RemoveCache(category.PortalID);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(Category category, int portalID)
        {
            // A category from another portal fails before any tree or key check runs.
            if (category.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidCategoryEntity, "Category does not belong to the portal.");

            // The parent must be in the portal and not the category or one of its children.
            var parentID = category.ParentCategoryID;
            var seen = new HashSet<int>();
            // Climbs the parent chain. Example: category 5 with parent 7 whose parent is 5 fails
            // on reaching 5; the seen set also ends loops higher up that do not include this
            // category.
            while (parentID != null)
            {
                if (parentID == category.CategoryID || !seen.Add(parentID.Value))
                    return new ValidationResult(ValidationType.InvalidCategoryEntity, "Parent category is not valid.");
                var parent = this.GetCategory(parentID.Value);
                if (parent == null || parent.PortalID != portalID)
                    return new ValidationResult(ValidationType.InvalidCategoryEntity, "Parent category is not valid.");
                parentID = parent.ParentCategoryID;
            }

            // Key uniqueness is per portal and excludes the category itself so re-saving it
            // passes; null or empty keys may repeat.
            if (!string.IsNullOrEmpty(category.CategoryKey) && this.CurrentDataContext.GetTable<Category>().Any(c => c.PortalID == portalID && c.CategoryKey == category.CategoryKey && c.CategoryID != category.CategoryID))
                return new ValidationResult(ValidationType.InvalidCategoryEntity, "Category key is already used.");

            // Null means valid; callers treat a non-null result as the error.
            return null;
        }
    }

    /// <summary>
    /// Manages the rows that link a product to a category, with their own DisplayOrder within a
    /// category.
    /// </summary>
    public class ProductCategoryController : ControllerBase<ProductCategory, DataContextManager>
    {
        /// <summary>
        /// Removed by CategoryController.DeleteCategory as well as here, because the cached links
        /// hold Category objects.
        /// </summary>
        private const string CacheName = "ProductCategories";

        public ProductCategoryController() { }

        public ProductCategoryController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductCategory GetProductCategory(int productCategoryID)
        {
            return this.CurrentDataContext.GetTable<ProductCategory>().Where(pc => pc.ProductCategoryID == productCategoryID).FirstOrDefault();
        }

        public IQueryable<ProductCategory> GetProductCategoriesByPortal(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductCategory>().Where(pc => pc.PortalID == portalID);
        }

        public IQueryable<ProductCategory> GetProductCategoriesByProduct(int productID)
        {
            return this.CurrentDataContext.GetTable<ProductCategory>().Where(pc => pc.ProductID == productID);
        }

        public IQueryable<ProductCategory> GetProductCategoriesByCategory(int categoryID)
        {
            return this.CurrentDataContext.GetTable<ProductCategory>().Where(pc => pc.CategoryID == categoryID);
        }

        public IQueryable<Product> GetProductsByCategory(int categoryID)
        {
            // Joins each link to its product, leaves out products flagged Deleted, and orders by
            // the link's DisplayOrder rather than the product's.
            return from pc in this.CurrentDataContext.GetTable<ProductCategory>()
                   join p in this.CurrentDataContext.GetTable<Product>() on pc.ProductID equals p.ProductID
                   where pc.CategoryID == categoryID && !p.Deleted
                   orderby pc.DisplayOrder
                   select p;
        }

        /// <summary>
        /// Internal; the public callers filter this whole-portal list in memory.
        /// </summary>
        internal List<ProductCategory> GetCachedProductCategories(int portalID)
        {
            // Each with its Category, which the screens read from the cached list.
            return CatalogCache.GetList<ProductCategory>(CacheName, portalID, dc =>
            {
                // Category IDs are the primary key, so ToDictionary gets no duplicate keys; a link
                // whose category is not found keeps whatever Category it already had.
                var categories = dc.GetTable<Category>().Where(c => c.PortalID == portalID).ToDictionary(c => c.CategoryID);
                var productCategories = dc.GetTable<ProductCategory>().Where(pc => pc.PortalID == portalID).OrderBy(pc => pc.DisplayOrder).ToList();
                foreach (var pc in productCategories)
                    if (categories.TryGetValue(pc.CategoryID, out var category))
                        pc.Category = category;
                return productCategories;
            });
        }

        public List<ProductCategory> GetCachedProductCategoriesByProduct(int portalID, int productID)
        {
            // Filters the cached whole-portal list rather than querying, so it reflects the
            // database only as of the last cache load.
            return this.GetCachedProductCategories(portalID).Where(pc => pc.ProductID == productID).ToList();
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(ProductCategory pc, int portalID)
        {
            // Both ends of the link must exist and belong to the portal, and so must the link row
            // itself; any failure gives the same message.
            var category = new CategoryController(this.CurrentDataContext).GetCategory(pc.CategoryID);
            var product = new ProductController(this.CurrentDataContext).GetProduct(pc.ProductID);
            if (category == null || category.PortalID != portalID || product == null || product.PortalID != portalID || pc.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductCategoryEntity, "Product or category is not valid.");

            // Refuses a second link between the same product and category; excluding its own ID
            // lets an existing link be saved again.
            if (this.CurrentDataContext.GetTable<ProductCategory>().Any(o => o.ProductID == pc.ProductID && o.CategoryID == pc.CategoryID && o.ProductCategoryID != pc.ProductCategoryID))
                return new ValidationResult(ValidationType.InvalidProductCategoryEntity, "Product is already in the category.");

            return null;
        }
    }

    /// <summary>
    /// Manufacturers and distributors: published ones are listed, all of a portal are cached.
    /// </summary>
    public class ManufacturerController : ControllerBase<Manufacturer, DataContextManager>
    {
        /// <summary>
        /// Cache name shared by the loader and RemoveCache; the two must stay equal.
        /// </summary>
        private const string CacheName = "Manufacturers";

        public ManufacturerController() { }

        public ManufacturerController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public Manufacturer GetManufacturer(int manufacturerID)
        {
            return this.CurrentDataContext.GetTable<Manufacturer>().Where(m => m.ManufacturerID == manufacturerID).FirstOrDefault();
        }

        public IQueryable<Manufacturer> GetManufacturers(int portalID)
        {
            return this.CurrentDataContext.GetTable<Manufacturer>().Where(m => m.PortalID == portalID);
        }

        /// <summary>
        /// A sorted page of the portal's manufacturers.
        /// </summary>
        public IQueryable<Manufacturer> GetAll(string sortExpression, int maximumRows, int startRowIndex, int portalID)
        {
            // Sorts, skips startRowIndex rows, then hands the rest to TakeMaximumRows. Example:
            // startRowIndex 20 with maximumRows 10 gives sorted rows 21 to 30.
            return this.TakeMaximumRows(this.Sort(this.GetManufacturers(portalID), sortExpression).Skip(startRowIndex), maximumRows);
        }

        public List<Manufacturer> GetCachedManufacturers(int portalID)
        {
            return CatalogCache.GetList<Manufacturer>(CacheName, portalID, dc => dc.GetTable<Manufacturer>().Where(m => m.PortalID == portalID).OrderBy(m => m.DisplayOrder));
        }

        public Manufacturer GetCachedManufacturer(int portalID, int manufacturerID)
        {
            // Looks up in the cached list, so it returns null both for an unknown ID and for a
            // manufacturer of another portal.
            return this.GetCachedManufacturers(portalID).FirstOrDefault(m => m.ManufacturerID == manufacturerID);
        }

        /// <summary>
        /// Deletes the manufacturer; its variants lose the link.
        /// </summary>
        public void DeleteManufacturer(Manufacturer manufacturer)
        {
            // Loads the variants into a list before changing them, so their ManufacturerID is
            // cleared before the manufacturer is deleted.
            foreach (var pv in this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => pv.ManufacturerID == manufacturer.ManufacturerID).ToList())
                pv.ManufacturerID = null;
            this.Delete(manufacturer);
            this.RemoveCache(manufacturer.PortalID);
            // The variant cache is removed too, since the cached variants may still carry the
            // deleted manufacturer's ID.
            new ProductVariantController().RemoveCache(manufacturer.PortalID);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(Manufacturer manufacturer, int portalID)
        {
            if (manufacturer.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidManufacturerEntity, "Manufacturer does not belong to the portal.");
            // Key uniqueness within the portal, excluding the manufacturer itself; null or empty
            // keys may repeat.
            if (!string.IsNullOrEmpty(manufacturer.ManufacturerKey) && this.GetManufacturers(portalID).Any(m => m.ManufacturerKey == manufacturer.ManufacturerKey && m.ManufacturerID != manufacturer.ManufacturerID))
                return new ValidationResult(ValidationType.InvalidManufacturerEntity, "Manufacturer key is already used.");
            return null;
        }
    }

    public class DistributorController : ControllerBase<Distributor, DataContextManager>
    {
        private const string CacheName = "Distributors";

        public DistributorController() { }

        public DistributorController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public Distributor GetDistributor(int distributorID)
        {
            return this.CurrentDataContext.GetTable<Distributor>().Where(d => d.DistributorID == distributorID).FirstOrDefault();
        }

        public IQueryable<Distributor> GetDistributors(int portalID)
        {
            return this.CurrentDataContext.GetTable<Distributor>().Where(d => d.PortalID == portalID);
        }

        /// <summary>
        /// A sorted page of the portal's distributors.
        /// </summary>
        public IQueryable<Distributor> GetAll(string sortExpression, int maximumRows, int startRowIndex, int portalID)
        {
            // Same paging as the manufacturer list: sort, skip startRowIndex rows, then take at
            // most maximumRows.
            return this.TakeMaximumRows(this.Sort(this.GetDistributors(portalID), sortExpression).Skip(startRowIndex), maximumRows);
        }

        public List<Distributor> GetCachedDistributors(int portalID)
        {
            return CatalogCache.GetList<Distributor>(CacheName, portalID, dc => dc.GetTable<Distributor>().Where(d => d.PortalID == portalID).OrderBy(d => d.DisplayOrder));
        }

        public Distributor GetCachedDistributor(int portalID, int distributorID)
        {
            // Returns null for an unknown ID or one from another portal, since only the portal's
            // cached list is searched.
            return this.GetCachedDistributors(portalID).FirstOrDefault(d => d.DistributorID == distributorID);
        }

        /// <summary>
        /// Deletes the distributor; its variants lose the link.
        /// </summary>
        public void DeleteDistributor(Distributor distributor)
        {
            // Clears each variant's DistributorID before the distributor is deleted; the list is
            // loaded first so the query is not read while rows change.
            foreach (var pv in this.CurrentDataContext.GetTable<ProductVariant>().Where(pv => pv.DistributorID == distributor.DistributorID).ToList())
                pv.DistributorID = null;
            this.Delete(distributor);
            this.RemoveCache(distributor.PortalID);
            // The variant cache is removed too, so no cached variant keeps pointing at the deleted
            // distributor.
            new ProductVariantController().RemoveCache(distributor.PortalID);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(Distributor distributor, int portalID)
        {
            if (distributor.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidDistributorEntity, "Distributor does not belong to the portal.");
            // Key must be unique among the portal's distributors other than this one; empty keys
            // are not checked.
            if (!string.IsNullOrEmpty(distributor.DistributorKey) && this.GetDistributors(portalID).Any(d => d.DistributorKey == distributor.DistributorKey && d.DistributorID != distributor.DistributorID))
                return new ValidationResult(ValidationType.InvalidDistributorEntity, "Distributor key is already used.");
            return null;
        }
    }

    /// <summary>
    /// Warehouses hold stock rows (ProductInventory); deleting one marks it deleted.
    /// </summary>
    public class WarehouseController : ControllerBase<Warehouse, DataContextManager>
    {
        /// <summary>
        /// The cached list holds only warehouses not flagged Deleted, which this name reflects.
        /// </summary>
        private const string CacheName = "ActiveWarehouses";

        public WarehouseController() { }

        public WarehouseController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public Warehouse GetWarehouse(int warehouseID)
        {
            return this.CurrentDataContext.GetTable<Warehouse>().Where(w => w.WarehouseID == warehouseID).FirstOrDefault();
        }

        public IQueryable<Warehouse> GetWarehouses(int portalID)
        {
            return this.CurrentDataContext.GetTable<Warehouse>().Where(w => w.PortalID == portalID);
        }

        public IQueryable<Warehouse> GetActiveWarehouses(int portalID)
        {
            // Deleted warehouses stay in the table and in GetWarehouses; only this query and the
            // cached list leave them out.
            return this.GetWarehouses(portalID).Where(w => !w.Deleted);
        }

        public List<Warehouse> GetCachedActiveWarehouses(int portalID)
        {
            // Loader for the cached list: the portal's warehouses not flagged Deleted, in no
            // particular order.
            return CatalogCache.GetList<Warehouse>(CacheName, portalID, dc => dc.GetTable<Warehouse>().Where(w => w.PortalID == portalID && !w.Deleted));
        }

        public void DeleteWarehouse(Warehouse warehouse)
        {
            // Soft delete: the row is kept with its flag set and UpdateDate set in UTC, and
            // removing the cache drops it from the active list on the next read.
            warehouse.Deleted = true;
            warehouse.UpdateDate = DateTime.UtcNow;
            this.Update(warehouse);
            this.RemoveCache(warehouse.PortalID);
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(Warehouse warehouse, int portalID)
        {
            if (warehouse.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidWarehouseEntity, "Warehouse does not belong to the portal.");
            // Only non-deleted warehouses count, so a key held by a deleted warehouse can be given
            // to a new one.
            if (!string.IsNullOrEmpty(warehouse.WarehouseKey) && this.GetWarehouses(portalID).Any(w => w.WarehouseKey == warehouse.WarehouseKey && w.WarehouseID != warehouse.WarehouseID && !w.Deleted))
                return new ValidationResult(ValidationType.InvalidWarehouseEntity, "Warehouse key is already used.");
            return null;
        }
    }

    public partial class Warehouse
    {
        /// <summary>
        /// The street on one line (line breaks become commas).
        /// </summary>
        public string StreetSingleLine
        {
            // Null stays null. The "\r\n" separator is listed first so a Windows line break counts
            // as one break, and RemoveEmptyEntries drops blank lines: "Main St 1\r\n\r\nBuilding
            // B" becomes "Main St 1, Building B".
            get { return this.Street == null ? null : string.Join(", ", this.Street.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries)); }
        }
    }
}
