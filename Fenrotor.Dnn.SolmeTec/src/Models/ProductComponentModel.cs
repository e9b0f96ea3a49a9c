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

        /// <summary>
        /// The model of a component as the product page lists it, with the component kept for the cart.
        /// </summary>
        public ProductComponentModel(ProductComponent productComponent) : this()
        {
            ProductComponent = productComponent;
            MapProductComponent(productComponent);
        }

        [Newtonsoft.Json.JsonIgnore]
        public ProductComponent ProductComponent { get; set; }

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
