using System.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    // The related rows the screens reach from an entity, found in the portal's cached lists, and
    // the other names they read some columns by.
    public partial class Product
    {
        public Seller Seller
        {
            get { return this.SellerID.HasValue ? new SellerController().GetCachedSeller(this.PortalID, this.SellerID.Value) : null; }
        }
    }

    public partial class ProductVariant
    {
        public string Sku
        {
            get { return this.SKU; }
        }
    }

    public partial class Category
    {
        public Category ParentCategory
        {
            get { return this.ParentCategoryID.HasValue ? new CategoryController().GetCachedCategories(this.PortalID).FirstOrDefault(c => c.CategoryID == this.ParentCategoryID.Value) : null; }
        }
    }

    public partial class ProductCategory
    {
        /// <summary>
        /// The product's primary category.
        /// </summary>
        public bool DefaultCategory
        {
            get { return this.Primary; }
            set { this.Primary = value; }
        }
    }

    public partial class ProductVariantGroup
    {
        /// <summary>
        /// The column names of a table of groups, as the product page binds its option selectors.
        /// </summary>
        public static class ColumnNames
        {
            public const string Name = "Name";
            public const string HelpText = "HelpText";
            public const string ProductVariantGroupID = "ProductVariantGroupID";
            public const string FieldType = "FieldType";
        }
    }

    public partial class ProductAttributeDefinition
    {
        public ProductAttributeGroup ProductAttributeGroup
        {
            get { return this.ProductAttributeGroupID.HasValue ? new ProductAttributeGroupController().GetCachedProductAttributeGroups(this.PortalID).FirstOrDefault(g => g.ProductAttributeGroupID == this.ProductAttributeGroupID.Value) : null; }
        }
    }

    public partial class StatusReportItem
    {
        public int NumberOfOrders
        {
            get { return this.Count; }
        }
    }
}
