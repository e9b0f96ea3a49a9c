/*
 * Presents a product variant group by its ID and localized name, with a list of option models. The
 * list starts empty, and the map method does not fill it, since it copies only the group's own
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductVariantGroupModel
    {
        public ProductVariantGroupModel()
        {
            ProductVariantGroupOptions = new List<ProductVariantGroupOptionModel>();
        }

        public int ProductVariantGroupID { get; set; }
        public string Name { get; set; }
        public List<ProductVariantGroupOptionModel> ProductVariantGroupOptions { get; set; }

        public ProductVariantGroupModel MapProductVariantGroup(ProductVariantGroup productVariantGroup)
        {
            ProductVariantGroupID = productVariantGroup.ProductVariantGroupID;
            Name = ContentLocale.GetValue(productVariantGroup.Name);
            return this;
        }
    }
}
