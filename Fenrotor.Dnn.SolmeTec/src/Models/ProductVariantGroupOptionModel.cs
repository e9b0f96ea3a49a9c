/*
 * Presents one option within a variant group: its ID, localized name and image file name. It also
 * has a Selected flag and a detail link, which the map method leaves at false and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductVariantGroupOptionModel
    {
        public int ProductVariantGroupOptionID { get; set; }
        public string Name { get; set; }
        public string ImageFile { get; set; }
        public bool Selected { get; set; }
        public ProductDetailModel ProductDetail { get; set; }

        public ProductVariantGroupOptionModel MapProductVariantGroupOption(ProductVariantGroupOption productVariantGroupOption, int portalID)
        {
            ProductVariantGroupOptionID = productVariantGroupOption.ProductVariantGroupOptionID;
            Name = ContentLocale.GetValue(productVariantGroupOption.Name);
            // ImageFile is copied as it is, with no locale lookup, unlike Name.
            ImageFile = productVariantGroupOption.ImageFile;
            return this;
        }
    }
}
