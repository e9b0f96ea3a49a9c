using System;
using System.Collections.Generic;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Models.WebForms
{
    /// <summary>
    /// A part as a template shows it: the part itself (whose Quantity holds the chosen
    /// quantity), whether the visitor selected it, and its price text.
    /// </summary>
    public class ProductPartModel
    {
        public ProductPart ProductPart { get; set; }
        public int ProductPartID { get; set; }
        public bool Selected { get; set; }
        public string SellingPriceLabel { get; set; }

        public int Quantity
        {
            get { return ProductPart.Quantity; }
        }

        public ProductPartModel MapProductPart(ProductPart productPart)
        {
            ProductPart = productPart;
            ProductPartID = productPart.ProductPartID;
            Selected = productPart.Selected;
            return this;
        }
    }
}
