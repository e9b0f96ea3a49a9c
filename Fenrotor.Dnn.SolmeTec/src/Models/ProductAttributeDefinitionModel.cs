/*
 * Maps an attribute definition in two independent calls: MapProductAttributeDefinition copies the
 * ID and type and passes the name through ContentLocale.GetValue, and MapProductAttributeGroup
 * sets only the group name. Both return this, so they chain; ProductAttributeModelController calls
 * the group step only when a group exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductAttributeDefinitionModel
    {
        public ProductAttributeDefinitionModel()
        {
            // Neither mapping call fills this list, so it stays empty unless a caller adds
            // selections.
            ProductAttributeDefinitionSelections = new List<ProductAttributeDefinitionSelectionModel>();
        }

        public int ProductAttributeDefinitionID { get; set; }
        public int ProductAttributeType { get; set; }
        public string Name { get; set; }
        public string ProductAttributeGroupName { get; set; }
        public List<ProductAttributeDefinitionSelectionModel> ProductAttributeDefinitionSelections { get; set; }

        public ProductAttributeDefinitionModel MapProductAttributeDefinition(ProductAttributeDefinition productAttributeDefinition)
        {
            ProductAttributeDefinitionID = productAttributeDefinition.ProductAttributeDefinitionID;
            ProductAttributeType = productAttributeDefinition.ProductAttributeType;
            Name = ContentLocale.GetValue(productAttributeDefinition.Name);
            return this;
        }

        public ProductAttributeDefinitionModel MapProductAttributeGroup(ProductAttributeGroup productAttributeGroup)
        {
            ProductAttributeGroupName = ContentLocale.GetValue(productAttributeGroup.Name);
            return this;
        }
    }
}
