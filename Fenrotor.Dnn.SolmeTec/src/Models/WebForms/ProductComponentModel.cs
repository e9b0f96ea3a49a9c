using System;
using System.Collections.Generic;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Models.WebForms
{
    /// <summary>
    /// A component of a product variant and the parts a template lists under it.
    /// </summary>
    public class ProductComponentModel
    {
        public ProductComponentModel()
        {
            ProductPartModels = new List<ProductPartModel>();
        }

        public ProductComponent ProductComponent { get; set; }
        public int ProductComponentID { get; set; }
        public List<ProductPartModel> ProductPartModels { get; set; }

        public ProductComponentModel MapProductComponent(ProductComponent productComponent)
        {
            ProductComponent = productComponent;
            ProductComponentID = productComponent.ProductComponentID;
            return this;
        }
    }
}
