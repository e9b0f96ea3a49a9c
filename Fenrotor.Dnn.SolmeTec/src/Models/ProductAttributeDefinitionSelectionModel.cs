/*
 * Holds one selectable choice of a product attribute definition as a flat ID and text pair, filled
 * by copying those two fields from the business entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductAttributeDefinitionSelectionModel
    {
        public int ProductAttributeDefinitionSelectionID { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Copies both fields verbatim, with no locale lookup on Text, and returns this so calls
        /// can be chained.
        /// </summary>
        public ProductAttributeDefinitionSelectionModel MapProductAttributionDefinitionSelection(ProductAttributeDefinitionSelection selection)
        {
            ProductAttributeDefinitionSelectionID = selection.ProductAttributeDefinitionSelectionID;
            Text = selection.Text;
            return this;
        }
    }
}
