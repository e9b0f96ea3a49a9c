/*
 * Represents one part offered with a product: its ID, whether it is selected, its quantity, and an
 * optional model of the part's variant. The constructor that takes a ProductPart both keeps the
 * entity and maps its fields. A MapProductVariant overload adds the variant afterwards; the
 * overload that takes a configuration applies that configuration's price display mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductPartModel
    {
        /// <summary>
        /// Leaves every property at its default, with ProductPart null and no variant model.
        /// </summary>
        public ProductPartModel() { }

        /// <summary>
        /// The model of a part as the product page lists it, with the part kept for the cart.
        /// </summary>
        public ProductPartModel(ProductPart productPart)
        {
            ProductPart = productPart;
            MapProductPart(productPart);
        }

        /// <summary>
        /// JsonIgnore keeps the full entity out of serialized output, while the model's own fields
        /// are still written.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ProductPart ProductPart { get; set; }

        /// <summary>The part's price as the page shows it.</summary>
        public string SellingPriceLabel { get; set; }

        public int ProductPartID { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Nullable and copied as it is, so a part with no set quantity stays null rather than 0.
        /// </summary>
        public int? Quantity { get; set; }
        public ProductVariantModel ProductVariant { get; set; }

        public ProductPartModel MapProductPart(ProductPart productPart)
        {
            ProductPartID = productPart.ProductPartID;
            Selected = productPart.Selected;
            Quantity = productPart.Quantity;
            return this;
        }

        public ProductPartModel MapProductVariant(ProductVariant productVariant)
        {
            ProductVariant = new ProductVariantModel().MapProductVariant(productVariant);
            return this;
        }

        public ProductPartModel MapProductVariant(int portalID, Configuration configuration, ProductVariant productVariant)
        {
            ProductVariant = new ProductVariantModel().MapProductVariant(portalID, configuration, productVariant);
            return this;
        }
    }
}
