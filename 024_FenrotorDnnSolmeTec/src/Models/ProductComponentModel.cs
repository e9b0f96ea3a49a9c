using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductComponentModel
    {
        public ProductComponentModel()
        {
            ProductParts = new List<ProductPartModel>();
        }

        public int ProductComponentID { get; set; }
        public string Name { get; set; }
        public int ComponentType { get; set; }
        public List<ProductPartModel> ProductParts { get; set; }

        /// <summary>
        /// The same list as ProductParts, under the name the display templates use.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<ProductPartModel> ProductPartModels { get { return ProductParts; } }

        public ProductComponentModel MapProductComponent(ProductComponent productComponent)
        {
            ProductComponentID = productComponent.ProductComponentID;
            Name = ContentLocale.GetValue(productComponent.Name);
            ComponentType = productComponent.ComponentType;
            return this;
        }
    }
}
