/*
 * Gives SolmeTecDataContext one queryable table property per catalog and pricing entity, each a
 * thin wrapper over GetTable<T>(). These properties return query roots: LINQ expressions built on
 * them run only when enumerated, and inserts or deletes queued on them are written by
 * SubmitChanges. Each entity type must carry a Table mapping, as RequiredProduct, SalesPromotion
 * and Warehouse do, for GetTable to accept it.
 */
using System.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// The catalog and pricing tables (Sql/Catalog.sql).
	/// </summary>
	public partial class SolmeTecDataContext
	{
		/// <summary>
		/// GetTable returns the context's table object for the type, so repeated property reads
		/// within one context refer to the same table and share its identity cache.
		/// </summary>
		public Table<Product> Products { get { return this.GetTable<Product>(); } }
		public Table<ProductVariant> ProductVariants { get { return this.GetTable<ProductVariant>(); } }
		public Table<Category> Categories { get { return this.GetTable<Category>(); } }
		public Table<ProductCategory> ProductCategories { get { return this.GetTable<ProductCategory>(); } }
		public Table<Manufacturer> Manufacturers { get { return this.GetTable<Manufacturer>(); } }
		public Table<Distributor> Distributors { get { return this.GetTable<Distributor>(); } }
		public Table<Gallery> Galleries { get { return this.GetTable<Gallery>(); } }
		public Table<ProductComponent> ProductComponents { get { return this.GetTable<ProductComponent>(); } }
		public Table<ProductPart> ProductParts { get { return this.GetTable<ProductPart>(); } }
		public Table<ProductReview> ProductReviews { get { return this.GetTable<ProductReview>(); } }
		/// <summary>
		/// Exposes RequiredProduct rows; rows queued here with InsertOnSubmit get their identity
		/// key and rowversion back after SubmitChanges.
		/// </summary>
		public Table<RequiredProduct> RequiredProducts { get { return this.GetTable<RequiredProduct>(); } }
		public Table<RelatedProduct> RelatedProducts { get { return this.GetTable<RelatedProduct>(); } }
		public Table<CrosssellProduct> CrosssellProducts { get { return this.GetTable<CrosssellProduct>(); } }
		/// <summary>
		/// Warehouse rows loaded through this table have their ProductInventories set filled
		/// through the association on the WarehouseID key.
		/// </summary>
		public Table<Warehouse> Warehouses { get { return this.GetTable<Warehouse>(); } }
		public Table<ProductAttributeGroup> ProductAttributeGroups { get { return this.GetTable<ProductAttributeGroup>(); } }
		public Table<ProductAttributeDefinition> ProductAttributeDefinitions { get { return this.GetTable<ProductAttributeDefinition>(); } }
		public Table<ProductAttributeDefinitionSelection> ProductAttributeDefinitionSelections { get { return this.GetTable<ProductAttributeDefinitionSelection>(); } }
		public Table<ProductAttribute> ProductAttributes { get { return this.GetTable<ProductAttribute>(); } }
		public Table<ProductVariantGroup> ProductVariantGroups { get { return this.GetTable<ProductVariantGroup>(); } }
		public Table<ProductVariantGroupOption> ProductVariantGroupOptions { get { return this.GetTable<ProductVariantGroupOption>(); } }
		public Table<ProductVariantOption> ProductVariantOptions { get { return this.GetTable<ProductVariantOption>(); } }
		/// <summary>
		/// SalesPromotion rows come back with their xml columns as XElement values.
		/// </summary>
		public Table<SalesPromotion> SalesPromotions { get { return this.GetTable<SalesPromotion>(); } }
	}
}
