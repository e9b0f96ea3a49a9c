/*
 * Presents one product variant: identity, sales and inventory settings, distributor and
 * manufacturer, combined stock and price, and related lists. MapProductVariant fills the scalar
 * fields from the entity, and the configuration-aware overload may then replace the price with the
 * tax-inclusive amount. The other map methods attach galleries, a detail link, the parent product
 * model and components, each returning this for chaining. MainProductAttributes reads the
 * variant's attributes and, once Product is set, appends the product's attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductVariantModel
    {
        public ProductVariantModel()
        {
            // Every list starts empty, so MainProductAttributes can call Concat and views can
            // enumerate without null checks.
            Galleries = new List<Gallery>();
            ProductAttributes = new List<ProductAttributeModel>();
            ProductComponents = new List<ProductComponentModel>();
            RequiredProducts = new List<RequiredProductModel>();
            ExcludeBookingDates = new List<DateTime>();
        }

        public int ProductVariantID { get; set; }
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string SKU { get; set; }
        public int SalesType { get; set; }
        public int DefaultQuantity { get; set; }
        public int InventoryUnitType { get; set; }
        public int InventoryEmptyBehavior { get; set; }
        public int? CombinedInventory { get; set; }
        public decimal CombinedSellingPrice { get; set; }
        public int? DistributorID { get; set; }
        public int? ManufacturerID { get; set; }
        public DistributorModel Distributor { get; set; }
        public ManufacturerModel Manufacturer { get; set; }
        public ProductModel Product { get; set; }
        public List<Gallery> Galleries { get; set; }
        public ProductDetailModel ProductDetail { get; set; }
        public List<ProductAttributeModel> ProductAttributes { get; set; }
        public List<ProductComponentModel> ProductComponents { get; set; }
        public List<RequiredProductModel> RequiredProducts { get; set; }
        public List<DateTime> ExcludeBookingDates { get; set; }
        public bool IsCompared { get; set; }

        /// <summary>The variant's own attributes followed by those of its product.</summary>
        public IEnumerable<ProductAttributeModel> MainProductAttributes
        {
            // Concat is deferred, so the result reflects both lists at the moment it is
            // enumerated. For example, two variant attributes and three product attributes
            // enumerate as five, with the variant's first.
            get { return Product == null ? ProductAttributes : ProductAttributes.Concat(Product.ProductAttributes); }
        }

        public ProductVariantModel MapProductVariant(ProductVariant productVariant)
        {
            ProductVariantID = productVariant.ProductVariantID;
            ProductID = productVariant.ProductID;
            // Name passes through ContentLocale.GetValue for the current culture; SKU and the
            // numeric settings below are copied unchanged.
            Name = ContentLocale.GetValue(productVariant.Name);
            SKU = productVariant.SKU;
            SalesType = productVariant.SalesType;
            DefaultQuantity = productVariant.DefaultQuantity;
            InventoryUnitType = productVariant.InventoryUnitType;
            InventoryEmptyBehavior = productVariant.InventoryEmptyBehavior;
            DistributorID = productVariant.DistributorID;
            ManufacturerID = productVariant.ManufacturerID;
            // The stock of a combined variant is the lowest stock among it and its combined parts.
            var inventories = new[] { productVariant }.Concat(productVariant.CombinedProductVariants ?? Enumerable.Empty<ProductVariant>()).Where(pv => pv.Inventory.HasValue).Select(pv => pv.Inventory.Value).ToList();
            // The variant itself is always a candidate, and a null part list counts as empty.
            // Entries with no Inventory value are skipped before taking the minimum. For example,
            // the variant at 10, one part at 4 and one part with no value give 4; if none has a
            // value, the result is null rather than 0.
            CombinedInventory = inventories.Count == 0 ? (int?)null : inventories.Min();
            // CombinedPrice is taken as the entity computes it; this overload never switches to
            // the tax-inclusive price.
            CombinedSellingPrice = productVariant.CombinedPrice;
            return this;
        }

        /// <summary>As MapProductVariant(productVariant); prices include the estimated tax in price display mode 2.</summary>
        public ProductVariantModel MapProductVariant(int portalID, Configuration configuration, ProductVariant productVariant)
        {
            // The base mapping must run first, because it sets CombinedSellingPrice, which the
            // branch below may then overwrite.
            MapProductVariant(productVariant);
            // Under any other display mode, the price set by the base mapping is kept.
            if (configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
            {
                CombinedSellingPrice = productVariant.CombinedPriceWithTax;
            }
            return this;
        }

        public ProductVariantModel MapGalleries(IEnumerable<Gallery> galleries)
        {
            // Sorts by DisplayOrder ascending, keeping the input order for equal values.
            Galleries = galleries.OrderBy(g => g.DisplayOrder).ToList();
            return this;
        }

        public ProductVariantModel MapProductDetail(int tabID, Product product, ProductVariant productVariant, System.Collections.Specialized.NameValueCollection queryString = null)
        {
            // Unlike the link ProductModel builds, this one also carries the variant ID when a
            // variant is given.
            ProductDetail = new ProductDetailModel().MapProductDetail(tabID, product, productVariant, queryString);
            return this;
        }

        public ProductVariantModel MapProduct(Product product)
        {
            // Each call builds a new product model and replaces any earlier one. Its lists start
            // empty, so MainProductAttributes appends nothing from the product until its
            // attributes are filled.
            Product = new ProductModel().MapProduct(product);
            return this;
        }

        public ProductVariantModel MapProduct(Product product, Configuration configuration, int portalID)
        {
            Product = new ProductModel().MapProduct(product, configuration, portalID);
            return this;
        }

        public ProductVariantModel MapProductComponents(IEnumerable<ProductComponent> productComponents)
        {
            // Components are sorted by DisplayOrder before ProductComponentModel maps each one, so
            // the list order follows that field.
            ProductComponents = productComponents.OrderBy(pc => pc.DisplayOrder).Select(pc => new ProductComponentModel().MapProductComponent(pc)).ToList();
            return this;
        }
    }
}
