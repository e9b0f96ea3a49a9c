/*
 * Presents one product to the storefront views: identity, localized name, seller, galleries,
 * attributes, variants and variant groups, plus display flags copied from the product. Each map
 * method fills one part and returns this, so callers chain them, for example MapProduct, then
 * MapGalleries, then MapProductDetail. The price range is not stored; it is computed from whatever
 * variants the caller has placed in ProductVariants, so it reflects only those. IsFavorite,
 * IsFiltered, ShowProductReviews, the rating figures and the related models are left for the
 * caller to set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductModel
    {
        public ProductModel()
        {
            // All four lists start empty, so the price properties and views can enumerate them
            // before any mapping.
            Galleries = new List<Gallery>();
            ProductAttributes = new List<ProductAttributeModel>();
            ProductVariants = new List<ProductVariantModel>();
            ProductVariantGroups = new List<ProductVariantGroupModel>();
        }

        public int ProductID { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public DateTime CreateDate { get; set; }
        public int? SellerID { get; set; }
        public SellerModel Seller { get; set; }
        public List<Gallery> Galleries { get; set; }
        public ProductDetailModel ProductDetail { get; set; }
        public List<ProductAttributeModel> ProductAttributes { get; set; }
        public List<ProductVariantModel> ProductVariants { get; set; }
        public List<ProductVariantGroupModel> ProductVariantGroups { get; set; }
        public bool HasVariantGroupAssociation { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsFiltered { get; set; }
        public bool ShowProductReviews { get; set; }
        public bool AllowProductReview { get; set; }
        public double AverageOverallRating { get; set; }
        public int RatingCount { get; set; }
        public bool ShowAddToCart { get; set; }
        public bool ShowBuyNow { get; set; }
        public bool ShowSeeDetails { get; set; }
        public bool ShowInventory { get; set; }
        public bool ShowMSRP { get; set; }
        public bool ShowSKU { get; set; }
        public bool ShowPrice { get; set; }
        public bool ShowQuantity { get; set; }
        public bool ShowRewardPoints { get; set; }
        public bool ShowUpdate { get; set; }

        /// <summary>Lowest combined selling price of the variants listed.</summary>
        public decimal MinCombinedSellingPrice
        {
            // The Count check avoids Min throwing on an empty sequence, so a product with no
            // listed variants reports 0. For example, variants priced 19.99 and 24.50 give 19.99.
            get { return ProductVariants.Count == 0 ? 0M : ProductVariants.Min(pv => pv.CombinedSellingPrice); }
        }

        /// <summary>Highest combined selling price of the variants listed.</summary>
        public decimal MaxCombinedSellingPrice
        {
            // Uses the same empty guard as the minimum. With those two variants it gives 24.50,
            // and when only one variant is listed the minimum and maximum are equal.
            get { return ProductVariants.Count == 0 ? 0M : ProductVariants.Max(pv => pv.CombinedSellingPrice); }
        }

        public ProductModel MapProduct(Product product)
        {
            ProductID = product.ProductID;
            // Name passes through ContentLocale.GetValue to hold the current culture's text; the
            // other fields are copied unchanged.
            Name = ContentLocale.GetValue(product.Name);
            DisplayOrder = product.DisplayOrder;
            CreateDate = product.CreateDate;
            SellerID = product.SellerID;
            AllowProductReview = product.AllowProductReview;
            ShowAddToCart = product.ShowAddToCart;
            ShowBuyNow = product.ShowBuyNow;
            ShowSeeDetails = product.ShowSeeDetails;
            ShowInventory = product.ShowInventory;
            ShowMSRP = product.ShowMSRP;
            ShowSKU = product.ShowSKU;
            ShowPrice = product.ShowPrice;
            ShowQuantity = product.ShowQuantity;
            ShowRewardPoints = product.ShowRewardPoints;
            ShowUpdate = product.ShowUpdate;
            return this;
        }

        /// <summary>As MapProduct(product); reward points are shown only while the portal's reward program is on.</summary>
        public ProductModel MapProduct(Product product, Configuration configuration, int portalID)
        {
            // The base overload must run first so the line below can adjust one flag afterwards.
            // Reversing the order would let the base copy overwrite the adjusted value.
            MapProduct(product);
            // The product's own flag survives only when the configuration's reward program is on.
            // If either is false, the result is false.
            ShowRewardPoints = ShowRewardPoints && configuration.RewardsPointActive;
            return this;
        }

        public ProductModel MapGalleries(IEnumerable<Gallery> galleries)
        {
            // Sorts galleries by DisplayOrder ascending. OrderBy is stable, so entries with equal
            // orders keep their input order, and a null argument throws.
            Galleries = galleries.OrderBy(g => g.DisplayOrder).ToList();
            return this;
        }

        public ProductModel MapProductDetail(int tabID, Product product)
        {
            // Passing null for the variant means the link carries only the product ID, and no
            // query string is carried over.
            ProductDetail = new ProductDetailModel().MapProductDetail(tabID, product, null);
            return this;
        }

        /// <summary>Detail link that keeps the list page's query string (paging, sorting, filters).</summary>
        public ProductModel MapProductDetail(int tabID, Product product, System.Collections.Specialized.NameValueCollection queryString)
        {
            // Same as the shorter overload, except the given query string goes through to the
            // detail link, with its product, variant and tab keys dropped.
            ProductDetail = new ProductDetailModel().MapProductDetail(tabID, product, null, queryString);
            return this;
        }
    }
}
