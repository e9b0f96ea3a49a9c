/*
 * Flattens a stored product attribute into a view model with one slot per value type (boolean,
 * integer, decimal, string) plus the definition ID. The string value passes through ContentLocale,
 * so the model holds the current culture's text. The map method fills neither the selection list
 * nor the nested definition model: the list starts empty and the definition starts null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductAttributeModel
    {
        public ProductAttributeModel()
        {
            // Starting with an empty list lets views enumerate SelectionValue without a null check
            // even when no selection was mapped.
            SelectionValue = new List<ProductAttributeDefinitionSelectionModel>();
        }

        public int ProductAttributeID { get; set; }
        public int ProductAttributeDefinitionID { get; set; }
        public bool? BooleanValue { get; set; }
        public int? IntegerValue { get; set; }
        public decimal? DecimalValue { get; set; }
        public string StringValue { get; set; }
        public List<ProductAttributeDefinitionSelectionModel> SelectionValue { get; set; }
        public ProductAttributeDefinitionModel ProductAttributeDefinition { get; set; }

        public ProductAttributeModel MapProductAttribute(ProductAttribute productAttribute)
        {
            ProductAttributeID = productAttribute.ProductAttributeID;
            ProductAttributeDefinitionID = productAttribute.ProductAttributeDefinitionID;
            BooleanValue = productAttribute.BooleanValue;
            IntegerValue = productAttribute.IntegerValue;
            DecimalValue = productAttribute.DecimalValue;
            // Only the string slot goes through ContentLocale.GetValue; the boolean, integer and
            // decimal values are copied as they are, nulls included.
            StringValue = ContentLocale.GetValue(productAttribute.StringValue);
            return this;
        }
    }
}
