/*
 * Provides controllers for product components, product parts, required products and related
 * products. Each controller queries through its ControllerBase data context and checks entities
 * for a portal in ValidateEntity, which returns null when valid or a ValidationResult for the
 * first rule broken. Cached lists are built per portal by loaders handed to CatalogCache: parts
 * take their variant from the variant cache, and components take their parts from the parts cache.
 * Because of that chain, dropping the parts cache also drops the components cache. Soft deletes
 * clear the matching cache after the update. Methods returning IQueryable run their query only
 * when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Components of variants. The cached components carry their parts, and the parts their
    /// (cached) variants, so the screens can price them without a data context.
    /// </summary>
    public class ProductComponentController : ControllerBase<ProductComponent, DataContextManager>
    {
        /// <summary>
        /// The cache name is combined with the portal ID, so each portal holds its own list.
        /// </summary>
        private const string CacheName = "ActiveProductComponents";

        public ProductComponentController() { }

        public ProductComponentController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductComponent GetActiveProductComponent(int productComponentID)
        {
            // Returns null both when no row has this ID and when the row is soft-deleted.
            return this.CurrentDataContext.GetTable<ProductComponent>().Where(c => c.ProductComponentID == productComponentID && !c.Deleted).FirstOrDefault();
        }

        public IQueryable<ProductComponent> GetProductComponents(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductComponent>().Where(c => c.PortalID == portalID);
        }

        public IQueryable<ProductComponent> GetActiveProductComponents(int portalID)
        {
            return this.GetProductComponents(portalID).Where(c => !c.Deleted).OrderBy(c => c.DisplayOrder);
        }

        public IQueryable<ProductComponent> GetActiveProductComponentsByProductVariant(int productVariantID)
        {
            return this.CurrentDataContext.GetTable<ProductComponent>().Where(c => c.ProductVariantID == productVariantID && !c.Deleted).OrderBy(c => c.DisplayOrder);
        }

        public List<ProductComponent> GetCachedActiveProductComponents(int portalID)
        {
            // The loader reads the portal's non-deleted components in DisplayOrder, then groups
            // the cached parts by ProductComponentID and adds each group to its component's
            // ProductParts. A lookup yields an empty group for an absent key, so a component
            // without parts keeps an empty collection. Example: parts for components 3, 3 and 5
            // with components 3 and 4 give component 3 two parts and 4 none.
            return CatalogCache.GetList<ProductComponent>(CacheName, portalID, dc =>
            {
                var components = dc.GetTable<ProductComponent>().Where(c => c.PortalID == portalID && !c.Deleted).OrderBy(c => c.DisplayOrder).ToList();
                var parts = new ProductPartController().GetCachedActiveProductParts(portalID).ToLookup(pp => pp.ProductComponentID);
                foreach (var component in components)
                    foreach (var part in parts[component.ProductComponentID])
                        component.ProductParts.Add(part);
                return components;
            });
        }

        public List<ProductComponent> GetCachedProductComponentsByProductVariant(int portalID, int productVariantID)
        {
            // Filters the cached list in memory, so the DisplayOrder from the loader is kept.
            return this.GetCachedActiveProductComponents(portalID).Where(c => c.ProductVariantID == productVariantID).ToList();
        }

        public void DeleteProductComponent(ProductComponent productComponent)
        {
            // This is a soft delete: the row stays with Deleted set and a UTC timestamp. The cache
            // is removed only after Update returns, so a failing update leaves the cache
            // untouched.
            productComponent.Deleted = true;
            productComponent.UpdateDate = DateTime.UtcNow;
            this.Update(productComponent);
            this.RemoveCache(productComponent.PortalID);
        }

        public void RemoveCache(int portalID)
        {
            // Clears only the components list; the parts cache is kept.
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(ProductComponent productComponent, int portalID)
        {
            // The component's portal, its variant's existence and the variant's portal must all
            // match portalID, or the single failure result is returned.
            var variant = new ProductVariantController(this.CurrentDataContext).GetProductVariant(productComponent.ProductVariantID);
            if (productComponent.PortalID != portalID || variant == null || variant.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductComponentEntity, "Product variant is not valid.");
            return null;
        }
    }

    public class ProductPartController : ControllerBase<ProductPart, DataContextManager>
    {
        private const string CacheName = "ActiveProductParts";

        public ProductPartController() { }

        public ProductPartController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductPart GetProductPart(int productPartID)
        {
            // Unlike GetActiveProductPart, this lookup also returns soft-deleted rows.
            return this.CurrentDataContext.GetTable<ProductPart>().Where(pp => pp.ProductPartID == productPartID).FirstOrDefault();
        }

        public ProductPart GetActiveProductPart(int productPartID)
        {
            return this.CurrentDataContext.GetTable<ProductPart>().Where(pp => pp.ProductPartID == productPartID && !pp.Deleted).FirstOrDefault();
        }

        public IQueryable<ProductPart> GetProductParts(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductPart>().Where(pp => pp.PortalID == portalID);
        }

        public IQueryable<ProductPart> GetActiveProductParts(int portalID)
        {
            return this.GetProductParts(portalID).Where(pp => !pp.Deleted).OrderBy(pp => pp.DisplayOrder);
        }

        public IQueryable<ProductPart> GetActiveProductPartsByProductComponent(int productComponentID)
        {
            return this.CurrentDataContext.GetTable<ProductPart>().Where(pp => pp.ProductComponentID == productComponentID && !pp.Deleted).OrderBy(pp => pp.DisplayOrder);
        }

        /// <summary>
        /// The portal's parts that are not deleted, each with its variant from the variant cache.
        /// </summary>
        public List<ProductPart> GetCachedActiveProductParts(int portalID)
        {
            // The loader reads the portal's non-deleted parts in DisplayOrder and gives each one
            // its variant from the variant cache. The ProductVariant setter also overwrites
            // ProductVariantID with that variant's ID, or 0 when the lookup yields null. Cached
            // parts therefore point at cached variant objects.
            return CatalogCache.GetList<ProductPart>(CacheName, portalID, dc =>
            {
                var variants = new ProductVariantController();
                var parts = dc.GetTable<ProductPart>().Where(pp => pp.PortalID == portalID && !pp.Deleted).OrderBy(pp => pp.DisplayOrder).ToList();
                foreach (var part in parts)
                    part.ProductVariant = variants.GetCachedProductVariant(portalID, part.ProductVariantID);
                return parts;
            });
        }

        /// <summary>
        /// The component's parts; activeOnly leaves out parts whose variant is deleted,
        /// publishedOnly those whose variant is not published now.
        /// </summary>
        public List<ProductPart> GetCachedProductPartsByProductComponent(int portalID, int productComponentID, bool activeOnly, bool publishedOnly)
        {
            // The time is taken once, so every part in one call is judged against the same
            // instant.
            var now = DateTime.UtcNow;
            // With activeOnly true and publishedOnly false, only parts whose variant is present
            // and not Deleted are kept. With both false, every cached part of the component is
            // returned, including parts with a null variant.
            return this.GetCachedActiveProductParts(portalID).Where(pp => pp.ProductComponentID == productComponentID
                && (!activeOnly || (pp.ProductVariant != null && !pp.ProductVariant.Deleted))
                && (!publishedOnly || (pp.ProductVariant != null && ProductVariantController.IsPublished(pp.ProductVariant, now)))).ToList();
        }

        public void DeleteProductPart(ProductPart productPart)
        {
            // Same soft delete as components: the part is flagged and timestamped, updated, and
            // only then the cache is dropped.
            productPart.Deleted = true;
            productPart.UpdateDate = DateTime.UtcNow;
            this.Update(productPart);
            this.RemoveCache(productPart.PortalID);
        }

        /// <summary>
        /// Drops the parts and the components that carry them.
        /// </summary>
        public void RemoveCache(int portalID)
        {
            // The components cache holds objects taken from the parts cache, so it is dropped too.
            // Otherwise components would keep the old parts.
            CatalogCache.Remove(portalID, CacheName);
            new ProductComponentController().RemoveCache(portalID);
        }

        public ValidationResult ValidateEntity(ProductPart productPart, int portalID)
        {
            // Checks run in order: portal and existence, then self-reference, then quantity
            // bounds. The component must also be active, because GetActiveProductComponent skips
            // deleted rows.
            var component = new ProductComponentController(this.CurrentDataContext).GetActiveProductComponent(productPart.ProductComponentID);
            var variant = new ProductVariantController(this.CurrentDataContext).GetProductVariant(productPart.ProductVariantID);
            if (productPart.PortalID != portalID || component == null || component.PortalID != portalID || variant == null || variant.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductPartEntity, "Component or product variant is not valid.");
            // A part may not be the variant its component belongs to. Example: with the component
            // on variant 12, a part with ProductVariantID 12 is rejected.
            if (variant.ProductVariantID == component.ProductVariantID)
                return new ValidationResult(ValidationType.InvalidProductPartEntity, "A product variant cannot be a part of itself.");
            // Bounds are compared only when both are set. Min 5 with Max 3 fails; Min 5 with Max
            // null passes, and equal bounds pass.
            if (productPart.MinOrderQuantity != null && productPart.MaxOrderQuantity != null && productPart.MinOrderQuantity > productPart.MaxOrderQuantity)
                return new ValidationResult(ValidationType.InvalidProductPartEntity, "Minimum order quantity is above the maximum.");
            return null;
        }
    }

    /// <summary>
    /// Variants that must be bought with another. A required product with a defer interval or
    /// date is added to the order later.
    /// </summary>
    public class RequiredProductController : ControllerBase<RequiredProduct, DataContextManager>
    {
        private const string CacheName = "RequiredProducts";

        public RequiredProductController() { }

        public RequiredProductController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public RequiredProduct GetRequiredProduct(int requiredProductID)
        {
            return this.CurrentDataContext.GetTable<RequiredProduct>().Where(rp => rp.RequiredProductID == requiredProductID).FirstOrDefault();
        }

        public IQueryable<RequiredProduct> GetRequiredProducts(int portalID)
        {
            return this.CurrentDataContext.GetTable<RequiredProduct>().Where(rp => rp.PortalID == portalID);
        }

        public IQueryable<RequiredProduct> GetRequiredProductsByProductVariant(int productVariantID)
        {
            return this.CurrentDataContext.GetTable<RequiredProduct>().Where(rp => rp.ProductVariantID == productVariantID);
        }

        public IQueryable<RequiredProduct> GetRequiredProductsByProductVariants(List<int> productVariantIDs)
        {
            // The Contains call on the list is translated into an SQL IN over the given IDs.
            return this.CurrentDataContext.GetTable<RequiredProduct>().Where(rp => productVariantIDs.Contains(rp.ProductVariantID));
        }

        /// <summary>
        /// Required products whose required variant is not deleted.
        /// </summary>
        public IQueryable<RequiredProduct> GetActiveRequiredProducts(int portalID)
        {
            // The inner join drops required products whose required variant is deleted or has no
            // row; the owning variant is not checked.
            return from rp in this.GetRequiredProducts(portalID)
                   join pv in this.CurrentDataContext.GetTable<ProductVariant>() on rp.RequiredProductVariantID equals pv.ProductVariantID
                   where !pv.Deleted
                   select rp;
        }

        public IQueryable<RequiredProduct> GetActiveRequiredProductsByProductVariant(int productVariantID)
        {
            return from rp in this.GetRequiredProductsByProductVariant(productVariantID)
                   join pv in this.CurrentDataContext.GetTable<ProductVariant>() on rp.RequiredProductVariantID equals pv.ProductVariantID
                   where !pv.Deleted
                   select rp;
        }

        public List<RequiredProduct> GetCachedActiveRequiredProducts(int portalID)
        {
            // The active variant IDs are gathered on every call, while the cache holds every
            // required product of the portal. Filtering after the read means a variant leaving the
            // active list takes effect without clearing this cache. Example: rows requiring
            // variants 4 and 6, with only 4 active, return just the first.
            var active = new HashSet<int>(new ProductVariantController().GetCachedActiveProductVariants(portalID).Select(pv => pv.ProductVariantID));
            return CatalogCache.GetList<RequiredProduct>(CacheName, portalID, dc => dc.GetTable<RequiredProduct>().Where(rp => rp.PortalID == portalID))
                .Where(rp => active.Contains(rp.RequiredProductVariantID)).ToList();
        }

        public List<RequiredProduct> GetCachedActiveRequiredProductsByProductVariant(int portalID, int productVariantID)
        {
            return this.GetCachedActiveRequiredProducts(portalID).Where(rp => rp.ProductVariantID == productVariantID).ToList();
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }

        public ValidationResult ValidateEntity(RequiredProduct rp, int portalID)
        {
            var variants = new ProductVariantController(this.CurrentDataContext);
            var variant = variants.GetProductVariant(rp.ProductVariantID);
            var required = variants.GetProductVariant(rp.RequiredProductVariantID);
            if (rp.PortalID != portalID || variant == null || required == null || variant.PortalID != portalID || required.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidRequiredProductEntity, "Product variant is not valid.");
            // Example: variant 8 requiring variant 8 is rejected.
            if (rp.ProductVariantID == rp.RequiredProductVariantID)
                return new ValidationResult(ValidationType.InvalidRequiredProductEntity, "A product variant cannot require itself.");
            // A quantity of 0 or less is rejected; 1 passes.
            if (rp.Quantity <= 0)
                return new ValidationResult(ValidationType.InvalidRequiredProductEntity, "Quantity must be above zero.");
            return null;
        }
    }

    public class RelatedProductController : ControllerBase<RelatedProduct, DataContextManager>
    {
        public RelatedProductController() { }

        public RelatedProductController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public RelatedProduct GetRelatedProduct(int relatedProductID)
        {
            return this.CurrentDataContext.GetTable<RelatedProduct>().Where(rp => rp.RelatedProductID == relatedProductID).FirstOrDefault();
        }

        public IQueryable<RelatedProduct> GetRelatedProducts(int portalID)
        {
            return this.CurrentDataContext.GetTable<RelatedProduct>().Where(rp => rp.PortalID == portalID);
        }

        public IQueryable<RelatedProduct> GetRelatedProductsByProduct(int productID)
        {
            return this.CurrentDataContext.GetTable<RelatedProduct>().Where(rp => rp.ProductID == productID);
        }

        public ValidationResult ValidateEntity(RelatedProduct rp, int portalID)
        {
            var products = new ProductController(this.CurrentDataContext);
            var product = products.GetProduct(rp.ProductID);
            var related = products.GetProduct(rp.RelationProductID);
            // Every failure, including a product related to itself, returns the same message.
            if (rp.PortalID != portalID || product == null || related == null || product.PortalID != portalID || related.PortalID != portalID || rp.ProductID == rp.RelationProductID)
                return new ValidationResult(ValidationType.InvalidRelatedProductEntity, "Related product is not valid.");
            return null;
        }
    }
}
