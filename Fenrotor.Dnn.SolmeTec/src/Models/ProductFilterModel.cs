/*
 * Describes the filters a product list can apply, each as a nested class: a price range, sets of
 * distributor, manufacturer and seller IDs, and per-attribute value lists. Only the attribute
 * filter list is created up front. The other filter objects, and the ID lists inside them, stay
 * null until set, so code reading them meets null wherever no filter of that kind was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductFilterModel
    {
        public ProductFilterModel()
        {
            ProductAttributeFilters = new List<ProductAttributeFilterModel>();
        }

        public PriceFilterModel PriceFilter { get; set; }
        public DistributorFilterModel DistributorFilter { get; set; }
        public ManufacturerFilterModel ManufacturerFilter { get; set; }
        public SellerFilterModel SellerFilter { get; set; }
        public List<ProductAttributeFilterModel> ProductAttributeFilters { get; set; }

        public class PriceFilterModel
        {
            /// <summary>
            /// Both bounds are non-nullable decimals, so a bound that was never set reads as 0
            /// rather than null.
            /// </summary>
            public decimal MinPrice { get; set; }
            public decimal MaxPrice { get; set; }
        }

        public class DistributorFilterModel
        {
            public List<int> DistributorIDs { get; set; }
        }

        public class ManufacturerFilterModel
        {
            public List<int> ManufacturerIDs { get; set; }
        }

        public class SellerFilterModel
        {
            public List<int> SellerIDs { get; set; }
        }

        public class ProductAttributeFilterModel
        {
            public int ProductAttributeDefinitionID { get; set; }
            /// <summary>
            /// Values are held as strings for every attribute, whatever its value type.
            /// </summary>
            public List<string> Values { get; set; }
        }
    }
}
