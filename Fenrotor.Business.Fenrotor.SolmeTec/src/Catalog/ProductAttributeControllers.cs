/*
 * Provides read, cache and validation logic for product attribute values and for variant groups,
 * their options and the option each variant takes, all over LINQ to SQL tables reached through
 * CurrentDataContext. Attribute rows become ProductAttributeView objects by being matched in
 * memory against the portal's cached definitions, selections and groups. Uncached callers derive
 * the portal from the product, the variant or the first attribute; cached callers pass it in.
 * Per-portal lists live in CatalogCache under each controller's CacheName and are cleared per
 * portal by that controller's RemoveCache. Each ValidateEntity returns null when the entity is
 * acceptable, or a ValidationResult for the first rule it breaks. Helper controllers created with
 * this controller's CurrentDataContext share its context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Attribute values of products and variants, and the views the filter and comparison
    /// screens show. Filterable attributes are those whose definition is published and filterable.
    /// </summary>
    public class ProductAttributeController : ControllerBase<ProductAttribute, DataContextManager>
    {
        /// <summary>
        /// Cache key for this controller's per-portal attribute list. Every controller below has
        /// its own key, so clearing one list leaves the others in place.
        /// </summary>
        private const string CacheName = "ProductAttributes";

        public ProductAttributeController() { }

        public ProductAttributeController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductAttribute GetProductAttribute(int productAttributeID)
        {
            // Returns null when no row has the ID.
            return this.CurrentDataContext.GetTable<ProductAttribute>().Where(a => a.ProductAttributeID == productAttributeID).FirstOrDefault();
        }

        public IQueryable<ProductAttribute> GetProductAttributes(int portalID)
        {
            // The returned query runs only when enumerated, against this controller's data
            // context.
            return this.CurrentDataContext.GetTable<ProductAttribute>().Where(a => a.PortalID == portalID);
        }

        public IQueryable<ProductAttribute> GetProductAttributesByProduct(int productID)
        {
            // The column is nullable, so attributes attached to a variant (ProductID null) never
            // match.
            return this.CurrentDataContext.GetTable<ProductAttribute>().Where(a => a.ProductID == productID);
        }

        public IQueryable<ProductAttribute> GetProductAttributesByProductVariant(int productVariantID)
        {
            return this.CurrentDataContext.GetTable<ProductAttribute>().Where(a => a.ProductVariantID == productVariantID);
        }

        /// <summary>
        /// Builds views for attributes of a single portal. Definitions, selections and groups come
        /// from that portal's caches, so edits to them appear only after their RemoveCache. An
        /// attribute whose definition isn't among the portal's definitions is dropped, which also
        /// drops attributes of other portals. Results are ordered by definition DisplayOrder; the
        /// ordering is stable, so ties keep input order.
        /// </summary>
        private List<ProductAttributeView> ToViews(IEnumerable<ProductAttribute> attributes, int portalID)
        {
            var definitions = new ProductAttributeDefinitionController().GetCachedProductAttributeDefinitions(portalID).ToDictionary(d => d.ProductAttributeDefinitionID);
            // A lookup rather than a dictionary, so a definition with no selections yields an
            // empty sequence instead of throwing.
            var selections = new ProductAttributeDefinitionSelectionController().GetCachedProductAttributeDefinitionSelections(portalID).ToLookup(s => s.ProductAttributeDefinitionID);
            var groups = new ProductAttributeGroupController().GetCachedProductAttributeGroups(portalID).ToDictionary(g => g.ProductAttributeGroupID);

            return (from a in attributes
                    where definitions.ContainsKey(a.ProductAttributeDefinitionID)
                    let d = definitions[a.ProductAttributeDefinitionID]
                    orderby d.DisplayOrder
                    select new ProductAttributeView
                    {
                        ProductAttribute = a,
                        ProductAttributeDefinition = d,
                        ProductAttributeGroup = d.ProductAttributeGroupID != null && groups.ContainsKey(d.ProductAttributeGroupID.Value) ? groups[d.ProductAttributeGroupID.Value] : null,
                        ProductAttributeDefinitionSelections = selections[d.ProductAttributeDefinitionID].OrderBy(s => s.DisplayOrder).ToList()
                    }).ToList();
        }

        /// <summary>
        /// Returns the portal of the product when productID is set, otherwise the portal of the
        /// variant, and -1 when that row doesn't exist. If both arguments are null,
        /// productVariantID.Value throws InvalidOperationException; ValidateEntity's short-circuit
        /// test never lets that case reach here.
        /// </summary>
        private int PortalOf(int? productID, int? productVariantID)
        {
            if (productID != null)
            {
                var product = new ProductController(this.CurrentDataContext).GetProduct(productID.Value);
                return product == null ? -1 : product.PortalID;
            }
            var variant = new ProductVariantController(this.CurrentDataContext).GetProductVariant(productVariantID.Value);
            return variant == null ? -1 : variant.PortalID;
        }

        public List<ProductAttributeView> GetProductAttributeViewsByProduct(int productID)
        {
            // The portal comes from the product row. For a missing product it is -1, and ToViews
            // then keeps only attributes whose definitions are cached under that portal.
            return this.ToViews(this.GetProductAttributesByProduct(productID).ToList(), this.PortalOf(productID, null));
        }

        public List<ProductAttributeView> GetProductAttributeViewsByProductVariant(int productVariantID)
        {
            return this.ToViews(this.GetProductAttributesByProductVariant(productVariantID).ToList(), this.PortalOf(null, productVariantID));
        }

        public List<ProductAttributeView> GetProductAttributeViewsByProducts(List<int> productIDs)
        {
            // productIDs.Contains becomes an SQL IN list, so an empty list matches nothing and the
            // method returns an empty result.
            var attributes = this.CurrentDataContext.GetTable<ProductAttribute>().Where(a => a.ProductID != null && productIDs.Contains(a.ProductID.Value)).ToList();
            // The portal is taken from the first returned attribute, so every product is expected
            // to share it, and ToViews drops attributes of any other portal. Example: products 3
            // and 9 are in portals 1 and 2; if a row of product 3 comes first, only portal 1's
            // definitions are used and product 9's attributes vanish.
            return attributes.Count == 0 ? new List<ProductAttributeView>() : this.ToViews(attributes, attributes[0].PortalID);
        }

        public List<ProductAttributeView> GetProductAttributeViewsByProductVariants(List<int> productVariantIDs)
        {
            var attributes = this.CurrentDataContext.GetTable<ProductAttribute>().Where(a => a.ProductVariantID != null && productVariantIDs.Contains(a.ProductVariantID.Value)).ToList();
            return attributes.Count == 0 ? new List<ProductAttributeView>() : this.ToViews(attributes, attributes[0].PortalID);
        }

        public List<ProductAttributeView> GetFilterableProductAttributesByProducts(List<int> productIDs)
        {
            // Keeps only views whose definition is both Filterable and Published.
            return this.GetProductAttributeViewsByProducts(productIDs).Where(v => v.ProductAttributeDefinition.Filterable && v.ProductAttributeDefinition.Published).ToList();
        }

        public List<ProductAttributeView> GetFilterableProductAttributesByProductVariants(List<int> productVariantIDs)
        {
            return this.GetProductAttributeViewsByProductVariants(productVariantIDs).Where(v => v.ProductAttributeDefinition.Filterable && v.ProductAttributeDefinition.Published).ToList();
        }

        private List<ProductAttribute> GetCachedProductAttributes(int portalID)
        {
            // On a cache miss, every attribute of the portal is loaded in one query. The
            // per-product and per-variant methods below then filter that list in memory.
            return CatalogCache.GetList<ProductAttribute>(CacheName, portalID, dc => dc.GetTable<ProductAttribute>().Where(a => a.PortalID == portalID));
        }

        public List<ProductAttributeView> GetCachedProductAttributeViewsByProduct(int portalID, int productID)
        {
            return this.ToViews(this.GetCachedProductAttributes(portalID).Where(a => a.ProductID == productID), portalID);
        }

        public List<ProductAttributeView> GetCachedProductAttributeViewsByProductVariant(int portalID, int productVariantID)
        {
            return this.ToViews(this.GetCachedProductAttributes(portalID).Where(a => a.ProductVariantID == productVariantID), portalID);
        }

        public List<ProductAttributeView> GetCachedProductAttributeViewsByProducts(int portalID, List<int> productIDs)
        {
            var ids = new HashSet<int>(productIDs);
            // A HashSet makes each membership test constant time across the whole cached list, and
            // duplicate IDs in the argument have no effect.
            return this.ToViews(this.GetCachedProductAttributes(portalID).Where(a => a.ProductID != null && ids.Contains(a.ProductID.Value)), portalID);
        }

        public List<ProductAttributeView> GetCachedProductAttributeViewsByProductVariants(int portalID, List<int> productVariantIDs)
        {
            var ids = new HashSet<int>(productVariantIDs);
            return this.ToViews(this.GetCachedProductAttributes(portalID).Where(a => a.ProductVariantID != null && ids.Contains(a.ProductVariantID.Value)), portalID);
        }

        public List<ProductAttributeView> GetCachedFilterableProductAttributesByProducts(int portalID, List<int> productIDs)
        {
            return this.GetCachedProductAttributeViewsByProducts(portalID, productIDs).Where(v => v.ProductAttributeDefinition.Filterable && v.ProductAttributeDefinition.Published).ToList();
        }

        public List<ProductAttributeView> GetCachedFilterableProductAttributesByProductVariants(int portalID, List<int> productVariantIDs)
        {
            return this.GetCachedProductAttributeViewsByProductVariants(portalID, productVariantIDs).Where(v => v.ProductAttributeDefinition.Filterable && v.ProductAttributeDefinition.Published).ToList();
        }

        public void RemoveCache(int portalID)
        {
            // Clears only the attribute list; the definition, selection and group caches are
            // cleared by their own controllers.
            CatalogCache.Remove(portalID, CacheName);
        }

        /// <summary>
        /// An attribute belongs to a product or a variant of the portal and to a definition of the
        /// portal; a selection value must be one of the definition's choices.
        /// </summary>
        public ValidationResult ValidateEntity(ProductAttribute attribute, int portalID)
        {
            // Three rejections share one test: the attribute's portal differs from the caller's;
            // the null tests of ProductID and ProductVariantID agree, meaning both or neither are
            // set; or the owning product or variant is missing (-1) or in another portal. Example:
            // ProductID 5 with ProductVariantID null gives false == true, which is false, so
            // evaluation goes on to PortalOf.
            if (attribute.PortalID != portalID || (attribute.ProductID == null) == (attribute.ProductVariantID == null) || this.PortalOf(attribute.ProductID, attribute.ProductVariantID) != portalID)
                return new ValidationResult(ValidationType.InvalidProductAttributeEntity, "Product or product variant is not valid.");

            // Read from the database rather than the cache, so the definition is checked as it
            // currently stands.
            var definition = this.CurrentDataContext.GetTable<ProductAttributeDefinition>().Where(d => d.ProductAttributeDefinitionID == attribute.ProductAttributeDefinitionID).FirstOrDefault();
            if (definition == null || definition.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductAttributeEntity, "Attribute definition is not valid.");

            // Only Selection definitions constrain the value: SelectionValue must equal one
            // selection's Text as the database compares strings. Other types are not checked
            // against their value fields.
            if (definition.ProductAttributeType == Global.ProductAttributeType.Selection
                && !this.CurrentDataContext.GetTable<ProductAttributeDefinitionSelection>().Any(s => s.ProductAttributeDefinitionID == definition.ProductAttributeDefinitionID && s.Text == attribute.SelectionValue))
                return new ValidationResult(ValidationType.InvalidProductAttributeEntity, "Selection is not valid.");

            // Null means the attribute is valid.
            return null;
        }
    }

    public class ProductAttributeDefinitionController : ControllerBase<ProductAttributeDefinition, DataContextManager>
    {
        private const string CacheName = "ProductAttributeDefinitions";

        public ProductAttributeDefinitionController() { }

        public ProductAttributeDefinitionController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public IQueryable<ProductAttributeDefinition> GetProductAttributeDefinitions(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductAttributeDefinition>().Where(d => d.PortalID == portalID);
        }

        public List<ProductAttributeDefinition> GetCachedProductAttributeDefinitions(int portalID)
        {
            // The cached list is ordered by DisplayOrder in the query that fills it.
            return CatalogCache.GetList<ProductAttributeDefinition>(CacheName, portalID, dc => dc.GetTable<ProductAttributeDefinition>().Where(d => d.PortalID == portalID).OrderBy(d => d.DisplayOrder));
        }

        public List<ProductAttributeDefinition> GetCachedProductAttributeDefinitions(int portalID, List<int> productAttributeDefinitionIDs)
        {
            // Filters the cached list in memory, so IDs outside the portal are simply absent from
            // the result.
            return this.GetCachedProductAttributeDefinitions(portalID).Where(d => productAttributeDefinitionIDs.Contains(d.ProductAttributeDefinitionID)).ToList();
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }
    }

    public class ProductAttributeDefinitionSelectionController : ControllerBase<ProductAttributeDefinitionSelection, DataContextManager>
    {
        private const string CacheName = "ProductAttributeDefinitionSelections";

        public ProductAttributeDefinitionSelectionController() { }

        public ProductAttributeDefinitionSelectionController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public IQueryable<ProductAttributeDefinitionSelection> GetProductAttributeDefinitionSelections(int productAttributeDefinitionID)
        {
            return this.CurrentDataContext.GetTable<ProductAttributeDefinitionSelection>().Where(s => s.ProductAttributeDefinitionID == productAttributeDefinitionID).OrderBy(s => s.DisplayOrder);
        }

        public IQueryable<ProductAttributeDefinitionSelection> GetProductAttributeDefinitionSelections(List<int> productAttributeDefinitionIDs)
        {
            // Contains becomes an SQL IN list. Results are ordered by selection DisplayOrder
            // alone, so selections of different definitions interleave.
            return this.CurrentDataContext.GetTable<ProductAttributeDefinitionSelection>().Where(s => productAttributeDefinitionIDs.Contains(s.ProductAttributeDefinitionID)).OrderBy(s => s.DisplayOrder);
        }

        public List<ProductAttributeDefinitionSelection> GetCachedProductAttributeDefinitionSelections(int portalID)
        {
            // Selections are limited to the portal by joining each one to its definition and
            // testing that definition's PortalID.
            return CatalogCache.GetList<ProductAttributeDefinitionSelection>(CacheName, portalID, dc =>
                from s in dc.GetTable<ProductAttributeDefinitionSelection>()
                join d in dc.GetTable<ProductAttributeDefinition>() on s.ProductAttributeDefinitionID equals d.ProductAttributeDefinitionID
                where d.PortalID == portalID
                orderby s.DisplayOrder
                select s);
        }

        public List<ProductAttributeDefinitionSelection> GetCachedProductAttributeDefinitionSelections(int portalID, List<int> productAttributeDefinitionIDs)
        {
            return this.GetCachedProductAttributeDefinitionSelections(portalID).Where(s => productAttributeDefinitionIDs.Contains(s.ProductAttributeDefinitionID)).ToList();
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }
    }

    public class ProductAttributeGroupController : ControllerBase<ProductAttributeGroup, DataContextManager>
    {
        private const string CacheName = "ProductAttributeGroups";

        public ProductAttributeGroupController() { }

        public ProductAttributeGroupController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public IQueryable<ProductAttributeGroup> GetProductAttributeGroups(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductAttributeGroup>().Where(g => g.PortalID == portalID);
        }

        public List<ProductAttributeGroup> GetCachedProductAttributeGroups(int portalID)
        {
            return CatalogCache.GetList<ProductAttributeGroup>(CacheName, portalID, dc => dc.GetTable<ProductAttributeGroup>().Where(g => g.PortalID == portalID).OrderBy(g => g.DisplayOrder));
        }

        public void RemoveCache(int portalID)
        {
            CatalogCache.Remove(portalID, CacheName);
        }
    }

    /// <summary>
    /// Variant groups (option dimensions), their options, and the option each variant takes.
    /// </summary>
    public class ProductVariantGroupController : ControllerBase<ProductVariantGroup, DataContextManager>
    {
        public ProductVariantGroupController() { }

        public ProductVariantGroupController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductVariantGroup GetProductVariantGroup(int productVariantGroupID)
        {
            return this.CurrentDataContext.GetTable<ProductVariantGroup>().Where(g => g.ProductVariantGroupID == productVariantGroupID).FirstOrDefault();
        }

        public IQueryable<ProductVariantGroup> GetProductVariantGroupsByPortal(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductVariantGroup>().Where(g => g.PortalID == portalID);
        }

        public ValidationResult ValidateEntity(ProductVariantGroup group, int portalID)
        {
            // A missing product, or one in another portal, fails with the same result as a portal
            // mismatch on the group itself.
            var product = new ProductController(this.CurrentDataContext).GetProduct(group.ProductID);
            if (group.PortalID != portalID || product == null || product.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductVariantGroupEntity, "Product is not valid.");
            // Enum.IsDefined accepts only values that are named members of
            // ProductVariantGroupFieldType, so any other number in FieldType is rejected.
            if (!Enum.IsDefined(typeof(ProductVariantGroupFieldType), group.FieldType))
                return new ValidationResult(ValidationType.InvalidProductVariantGroupEntity, "Field type is not valid.");
            return null;
        }
    }

    public class ProductVariantGroupOptionController : ControllerBase<ProductVariantGroupOption, DataContextManager>
    {
        public ProductVariantGroupOptionController() { }

        public ProductVariantGroupOptionController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductVariantGroupOption GetProductVariantGroupOption(int productVariantGroupOptionID)
        {
            return this.CurrentDataContext.GetTable<ProductVariantGroupOption>().Where(o => o.ProductVariantGroupOptionID == productVariantGroupOptionID).FirstOrDefault();
        }

        public IQueryable<ProductVariantGroupOption> GetProductVariantGroupOptionsByPortal(int portalID)
        {
            return this.CurrentDataContext.GetTable<ProductVariantGroupOption>().Where(o => o.PortalID == portalID);
        }

        /// <summary>
        /// Deletes the option and the variants' choices of it.
        /// </summary>
        public void DeleteProductVariantGroupOption(ProductVariantGroupOption option)
        {
            // ProductVariantOption rows that refer to this option are queued for deletion before
            // the option itself is deleted, so none is left pointing to it.
            var table = this.CurrentDataContext.GetTable<ProductVariantOption>();
            table.DeleteAllOnSubmit(table.Where(o => o.ProductVariantGroupOptionID == option.ProductVariantGroupOptionID).ToList());
            this.Delete(option);
        }

        public ValidationResult ValidateEntity(ProductVariantGroupOption option, int portalID)
        {
            // The group must exist and be in the caller's portal, and the option's own PortalID
            // must match that portal too.
            var group = new ProductVariantGroupController(this.CurrentDataContext).GetProductVariantGroup(option.ProductVariantGroupID);
            if (option.PortalID != portalID || group == null || group.PortalID != portalID)
                return new ValidationResult(ValidationType.InvalidProductVariantGroupOptionEntity, "Product variant group is not valid.");
            return null;
        }
    }

    public class ProductVariantOptionController : ControllerBase<ProductVariantOption, DataContextManager>
    {
        public ProductVariantOptionController() { }

        public ProductVariantOptionController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public ProductVariantOption GetProductVariantOption(int productVariantOptionID)
        {
            return this.CurrentDataContext.GetTable<ProductVariantOption>().Where(o => o.ProductVariantOptionID == productVariantOptionID).FirstOrDefault();
        }

        /// <summary>
        /// Every option of the product's active variants with its group, ordered by group and
        /// option display order.
        /// </summary>
        public List<ProductVariantOptionView> GetProductVariantOptionViewsByProduct(int productID)
        {
            // The joins and the filter on non-deleted variants run in SQL. The inner joins drop
            // options whose group option or group row is missing. After ToList, sorting and
            // projection run in memory, where ContentLocale.GetValue is applied to the option
            // name; the group name and help text are copied unchanged.
            return (from o in this.CurrentDataContext.GetTable<ProductVariantOption>()
                    join pv in this.CurrentDataContext.GetTable<ProductVariant>() on o.ProductVariantID equals pv.ProductVariantID
                    join go in this.CurrentDataContext.GetTable<ProductVariantGroupOption>() on o.ProductVariantGroupOptionID equals go.ProductVariantGroupOptionID
                    join g in this.CurrentDataContext.GetTable<ProductVariantGroup>() on go.ProductVariantGroupID equals g.ProductVariantGroupID
                    where pv.ProductID == productID && !pv.Deleted
                    select new { o, pv, go, g }).ToList()
                .OrderBy(x => x.g.DisplayOrder).ThenBy(x => x.go.DisplayOrder)
                .Select(x => new ProductVariantOptionView
                {
                    ProductVariantOptionID = x.o.ProductVariantOptionID,
                    ProductVariantID = x.pv.ProductVariantID,
                    ProductVariantGroupOptionID = x.go.ProductVariantGroupOptionID,
                    ProductVariantGroupID = x.g.ProductVariantGroupID,
                    Name = ContentLocale.GetValue(x.go.Name),
                    DisplayOrder = x.go.DisplayOrder,
                    ProductVariantGroupName = x.g.Name,
                    ProductVariantGroupHelpText = x.g.HelpText,
                    ProductVariantGroupDisplayOrder = x.g.DisplayOrder,
                    ProductVariantGroupFieldType = x.g.FieldType,
                    ProductVariant = x.pv,
                    ProductVariantGroupOption = x.go,
                    ProductVariantOption = x.o,
                    ProductVariantGroup = x.g
                }).ToList();
        }

        /// <summary>
        /// A variant takes one option of a group of its own product, at most one per group.
        /// </summary>
        public ValidationResult ValidateEntity(ProductVariantOption option, int portalID)
        {
            // Loads the variant, the chosen group option and that option's group. A missing group
            // option leaves variantGroup null, which the next test rejects.
            var variant = new ProductVariantController(this.CurrentDataContext).GetProductVariant(option.ProductVariantID);
            var groupOption = new ProductVariantGroupOptionController(this.CurrentDataContext).GetProductVariantGroupOption(option.ProductVariantGroupOptionID);
            var variantGroup = groupOption == null ? null : new ProductVariantGroupController(this.CurrentDataContext).GetProductVariantGroup(groupOption.ProductVariantGroupID);
            // The group must belong to the same product as the variant; the portal is checked on
            // the variant only.
            if (variant == null || variant.PortalID != portalID || variantGroup == null || variantGroup.ProductID != variant.ProductID)
                return new ValidationResult(ValidationType.InvalidProductVariantOptionEntity, "Option is not valid for the product variant.");

            // Finds other options of the same variant in the same group. Excluding this option's
            // own ID lets an already stored option be validated again without matching itself.
            var taken = from o in this.CurrentDataContext.GetTable<ProductVariantOption>()
                        join go in this.CurrentDataContext.GetTable<ProductVariantGroupOption>() on o.ProductVariantGroupOptionID equals go.ProductVariantGroupOptionID
                        where o.ProductVariantID == option.ProductVariantID && go.ProductVariantGroupID == variantGroup.ProductVariantGroupID && o.ProductVariantOptionID != option.ProductVariantOptionID
                        select o;
            // Example: a variant that already has Red from the Colour group is refused Blue from
            // that group.
            if (taken.Any())
                return new ValidationResult(ValidationType.InvalidProductVariantOptionEntity, "The product variant already has an option of this group.");
            return null;
        }
    }
}
