using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Fenrotor.Data.Dnn;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The prices a variant shows beside its stored ones. PromotionPrice is set by
    /// SalesPromotionController.CalculateProductPromotion, the *WithTax values by
    /// TaxClassController.EstimateProductTax; until tax is estimated a price with tax equals the
    /// price. Combine adds the chosen parts of the variant's components to the Combined* values.
    /// </summary>
    public partial class ProductVariant
    {
        [NonSerialized] private decimal? promotionPrice;
        [NonSerialized] private decimal? priceWithTax;
        [NonSerialized] private decimal? promotionPriceWithTax;
        [NonSerialized] private decimal? msrpWithTax;
        [NonSerialized] private List<ProductPart> combinedProductParts;
        [NonSerialized] private Rule compiledPromotionRule;

        /// <summary>
        /// The dynamic form result of a variant bought without a form.
        /// </summary>
        public static readonly XElement EmptyDynamicFormResult = null;

        public decimal? PromotionPrice
        {
            get { return this.promotionPrice; }
            set { this.promotionPrice = value; }
        }

        public decimal PriceWithTax
        {
            get { return this.priceWithTax ?? this.Price; }
            set { this.priceWithTax = value; }
        }

        public decimal? PromotionPriceWithTax
        {
            get { return this.promotionPriceWithTax ?? (this.PromotionPrice == null ? (decimal?)null : this.PromotionPrice.Value * this.TaxRatio); }
            set { this.promotionPriceWithTax = value; }
        }

        public decimal? MSRPWithTax
        {
            get { return this.msrpWithTax ?? (this.MSRP == null ? (decimal?)null : this.MSRP.Value * this.TaxRatio); }
            set { this.msrpWithTax = value; }
        }

        /// <summary>
        /// Price with tax over price, as the last tax estimate gave it (1 before any).
        /// </summary>
        private decimal TaxRatio
        {
            get { return this.priceWithTax != null && this.Price != decimal.Zero ? this.priceWithTax.Value / this.Price : decimal.One; }
        }

        /// <summary>
        /// The price a buyer pays for one unit: the promotion price if there is one.
        /// </summary>
        public decimal SellingPrice
        {
            get { return this.PromotionPrice ?? this.Price; }
        }

        public decimal SellingPriceWithTax
        {
            get { return this.PromotionPriceWithTax ?? this.PriceWithTax; }
        }

        /// <summary>
        /// The rule in PromotionRule, compiled once.
        /// </summary>
        public Rule CompiledPromotionRule
        {
            get
            {
                if (this.compiledPromotionRule == null && this.PromotionRule != null)
                    this.compiledPromotionRule = new Rule(this.PromotionRule);
                return this.compiledPromotionRule;
            }
        }

        public Product CachedProduct
        {
            get { return new ProductController().GetCachedProduct(this.PortalID, this.ProductID); }
        }

        /// <summary>
        /// The variant's components that are not deleted, each with its parts.
        /// </summary>
        public IEnumerable<ProductComponent> ActiveProductComponents
        {
            get { return new ProductComponentController().GetCachedProductComponentsByProductVariant(this.PortalID, this.ProductVariantID).Where(c => !c.Deleted); }
        }

        public IEnumerable<ProductVariantOptionView> ProductVariantOptionViews
        {
            get { return new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(this.ProductID).Where(v => v.ProductVariantID == this.ProductVariantID); }
        }

        /// <summary>
        /// Whether the option is one of this variant's and lies in the group.
        /// </summary>
        public bool HasOption(ProductVariantGroup group, ProductVariantOption option)
        {
            return option.ProductVariantID == this.ProductVariantID && option.ProductVariantGroupOption.ProductVariantGroupID == group.ProductVariantGroupID;
        }

        public string GetLocalizedUrlNameOrDefault()
        {
            var urlName = ContentLocale.GetValue(this.UrlName);
            return string.IsNullOrEmpty(urlName) ? ContentLocale.GetValue(this.Name) : urlName;
        }

        /// <summary>
        /// Takes the parts (with their variants and quantities per unit of this variant) into the
        /// Combined* values; an empty list leaves the variant alone.
        /// </summary>
        public void Combine(List<ProductPart> productParts)
        {
            this.combinedProductParts = (productParts ?? new List<ProductPart>()).Where(pp => pp.ProductVariant != null).ToList();
        }

        private IEnumerable<ProductPart> CombinedParts
        {
            get { return this.combinedProductParts ?? Enumerable.Empty<ProductPart>(); }
        }

        public IEnumerable<ProductVariant> CombinedProductVariants
        {
            get { return this.CombinedParts.Select(pp => pp.ProductVariant); }
        }

        public decimal CombinedPrice
        {
            get { return this.Price + this.CombinedParts.Sum(pp => pp.Price * pp.Quantity); }
        }

        public decimal CombinedPriceWithTax
        {
            get { return this.PriceWithTax + this.CombinedParts.Sum(pp => pp.PriceWithTax * pp.Quantity); }
        }

        /// <summary>
        /// Set when the variant or one of its parts is on promotion: every item at its selling price.
        /// </summary>
        public decimal? CombinedPromotionPrice
        {
            get
            {
                if (this.PromotionPrice == null && !this.CombinedParts.Any(pp => pp.ProductVariant.PromotionPrice != null))
                    return null;
                return this.SellingPrice + this.CombinedParts.Sum(pp => pp.SellingPrice * pp.Quantity);
            }
        }

        public decimal? CombinedPromotionPriceWithTax
        {
            get
            {
                if (this.CombinedPromotionPrice == null)
                    return null;
                return this.SellingPriceWithTax + this.CombinedParts.Sum(pp => pp.SellingPriceWithTax * pp.Quantity);
            }
        }

        /// <summary>
        /// Set when the variant has an MSRP; a part without one counts at its price.
        /// </summary>
        public decimal? CombinedMSRP
        {
            get
            {
                if (this.MSRP == null)
                    return null;
                return this.MSRP.Value + this.CombinedParts.Sum(pp => (pp.ProductVariant.MSRP ?? pp.Price) * pp.Quantity);
            }
        }

        public decimal? CombinedMSRPWithTax
        {
            get
            {
                if (this.MSRP == null)
                    return null;
                return this.MSRPWithTax.Value + this.CombinedParts.Sum(pp => (pp.ProductVariant.MSRPWithTax ?? pp.PriceWithTax) * pp.Quantity);
            }
        }

        /// <summary>
        /// What the buyer saves against the MSRP (or, without one, against the regular price).
        /// </summary>
        public decimal CombinedSavings
        {
            get { return System.Math.Max(decimal.Zero, (this.CombinedMSRP ?? this.CombinedPrice) - (this.CombinedPromotionPrice ?? this.CombinedPrice)); }
        }

        public decimal CombinedSavingsWithTax
        {
            get { return System.Math.Max(decimal.Zero, (this.CombinedMSRPWithTax ?? this.CombinedPriceWithTax) - (this.CombinedPromotionPriceWithTax ?? this.CombinedPriceWithTax)); }
        }

        /// <summary>
        /// Savings as a fraction of the reference price (0.25 for 25%).
        /// </summary>
        public decimal CombinedPercentSavings
        {
            get
            {
                var reference = this.CombinedMSRP ?? this.CombinedPrice;
                return reference == decimal.Zero ? decimal.Zero : this.CombinedSavings / reference;
            }
        }

        public decimal CombinedPercentSavingsWithTax
        {
            get
            {
                var reference = this.CombinedMSRPWithTax ?? this.CombinedPriceWithTax;
                return reference == decimal.Zero ? decimal.Zero : this.CombinedSavingsWithTax / reference;
            }
        }

        public bool CombinedAllowRewardsPoint
        {
            get { return this.AllowRewardsPoint || this.CombinedParts.Any(pp => pp.ProductVariant.AllowRewardsPoint); }
        }

        /// <summary>
        /// Reward points one unit earns, the parts' points included.
        /// </summary>
        public int CombinedRewardsPointsQualified
        {
            get
            {
                return (this.AllowRewardsPoint ? this.RewardPoints ?? 0 : 0)
                    + this.CombinedParts.Where(pp => pp.ProductVariant.AllowRewardsPoint).Sum(pp => (pp.ProductVariant.RewardPoints ?? 0) * pp.Quantity);
            }
        }
    }

    public partial class Product
    {
        [NonSerialized] private Rule compiledAvailabilityRule;

        /// <summary>
        /// Whether the product is sold to the country: its CountryCodes hold it, or are empty.
        /// </summary>
        public bool IsApplicableToCountry(string countryCode)
        {
            return OrderCountries.Contains(this.CountryCodes, countryCode);
        }

        internal Rule CompiledAvailabilityRule
        {
            get
            {
                if (this.compiledAvailabilityRule == null && this.AvailabilityRule != null)
                    this.compiledAvailabilityRule = new Rule(this.AvailabilityRule);
                return this.compiledAvailabilityRule;
            }
        }
    }

    /// <summary>
    /// A part's quantity is what the buyer chose (DefaultQuantity until then). Its price is its
    /// variant's price changed by the part's ModifierRule, a data formula of the form the promotion
    /// rules use: sourceType="currentValue" sets the price to value; otherwise dynamicType="percent"
    /// adds dynamicAmount times the variant's price, any other type adds dynamicAmount.
    /// </summary>
    public partial class ProductPart
    {
        [NonSerialized] private int? quantity;
        [NonSerialized] private decimal? price;
        [NonSerialized] private decimal? priceWithTax;
        [NonSerialized] private decimal? promotionPrice;
        [NonSerialized] private decimal? promotionPriceWithTax;

        public int Quantity
        {
            get { return this.quantity ?? this.DefaultQuantity; }
            set { this.quantity = value; }
        }

        /// <summary>
        /// Sets the quantity back to the default and forgets the computed prices.
        /// </summary>
        public void Initialize()
        {
            this.quantity = null;
            this.price = this.priceWithTax = this.promotionPrice = this.promotionPriceWithTax = null;
        }

        /// <summary>
        /// Applies the modifier rule to the variant's current prices (call after the variant's
        /// promotion and tax are calculated).
        /// </summary>
        public void Calculate()
        {
            var variant = this.ProductVariant;
            if (variant == null)
                return;

            this.price = Modify(variant.Price, variant.Price);
            this.priceWithTax = Modify(variant.PriceWithTax, variant.PriceWithTax);
            this.promotionPrice = variant.PromotionPrice == null ? (decimal?)null : Modify(variant.PromotionPrice.Value, variant.Price);
            this.promotionPriceWithTax = variant.PromotionPriceWithTax == null ? (decimal?)null : Modify(variant.PromotionPriceWithTax.Value, variant.PriceWithTax);
        }

        private decimal Modify(decimal current, decimal basePrice)
        {
            var formula = this.ModifierRule == null ? null : new Rule(this.ModifierRule).DataFormula;
            if (formula == null)
                return current;

            var source = (string)formula.Attribute("sourceType");
            if (string.Equals(source, "currentValue", StringComparison.OrdinalIgnoreCase))
                return decimal.Parse(formula.Element("value").Value, System.Globalization.CultureInfo.InvariantCulture);

            var amount = decimal.Parse(formula.Element("dynamicAmount").Value, System.Globalization.CultureInfo.InvariantCulture);
            return (string)formula.Element("dynamicType") == "percent" ? current + basePrice * amount : current + amount;
        }

        internal decimal Price
        {
            get { return this.price ?? (this.ProductVariant == null ? decimal.Zero : this.ProductVariant.Price); }
        }

        internal decimal PriceWithTax
        {
            get { return this.priceWithTax ?? (this.ProductVariant == null ? decimal.Zero : this.ProductVariant.PriceWithTax); }
        }

        internal decimal SellingPrice
        {
            get { return this.promotionPrice ?? (this.price != null ? this.price.Value : (this.ProductVariant == null ? decimal.Zero : this.ProductVariant.SellingPrice)); }
        }

        internal decimal SellingPriceWithTax
        {
            get { return this.promotionPriceWithTax ?? (this.priceWithTax != null ? this.priceWithTax.Value : (this.ProductVariant == null ? decimal.Zero : this.ProductVariant.SellingPriceWithTax)); }
        }
    }

    public partial class Gallery
    {
        /// <summary>
        /// Values of Gallery.Format.
        /// </summary>
        public enum MediaFormat : byte
        {
            Document = 1,
            Video = 2,
            StillImage = 3,
            Audio = 4
        }

        /// <summary>
        /// The view a gallery serves beside its thumbnail: a still image can be shown enlarged
        /// (detailed); other media have none.
        /// </summary>
        public GalleryType? GalleryType
        {
            get { return this.Format == (int)MediaFormat.StillImage ? global::Fenrotor.Business.Fenrotor.SolmeTec.GalleryType.Detailed : (GalleryType?)null; }
        }
    }

    public partial class SalesPromotion
    {
        [NonSerialized] private Rule compiledPromotionRule;

        public Rule CompiledPromotionRule
        {
            get
            {
                if (this.compiledPromotionRule == null && this.PromotionRule != null)
                    this.compiledPromotionRule = new Rule(this.PromotionRule);
                return this.compiledPromotionRule;
            }
        }
    }
}
