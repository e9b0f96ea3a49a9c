/*
 * Turns the cached attribute views of one product variant into display models, one per view and in
 * the cache's order. Each view is mapped in three steps: the attribute itself, then its
 * definition, then the definition's group name when a group is present. Selection attributes also
 * get their chosen selections, resolved against the view's own selection list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Controllers
{
    public class ProductAttributeModelController
    {
        /// <summary>
        /// The attributes of a variant from the portal's cache, as models with their definition and
        /// group; a selection attribute (type 5) gets the selections whose IDs its value lists,
        /// separated by '|'.
        /// </summary>
        public List<ProductAttributeModel> GetProductAttributeModelsByProductVariant(int portalID, int productVariantID)
        {
            return new ProductAttributeController().GetCachedProductAttributeViewsByProductVariant(portalID, productVariantID).Select(MapProductAttributeView).ToList();
        }

        private static ProductAttributeModel MapProductAttributeView(ProductAttributeView view)
        {
            var model = new ProductAttributeModel().MapProductAttribute(view.ProductAttribute);
            model.ProductAttributeDefinition = new ProductAttributeDefinitionModel().MapProductAttributeDefinition(view.ProductAttributeDefinition);
            // A definition without a group leaves ProductAttributeGroupName null instead of
            // failing on the missing group.
            if (view.ProductAttributeDefinition.ProductAttributeGroup != null)
                model.ProductAttributeDefinition.MapProductAttributeGroup(view.ProductAttributeDefinition.ProductAttributeGroup);
            if (view.ProductAttributeDefinition.ProductAttributeType == 5 && !string.IsNullOrEmpty(view.ProductAttribute.SelectionValue))
            {
                // Empty tokens are dropped and unmatched IDs are filtered out, and the value's
                // order is kept: for "7||3" with only selection 3 defined, the list gets just
                // selection 3. A non-numeric token makes Int32.Parse throw FormatException as soon
                // as it is compared with a selection.
                model.SelectionValue.AddRange(view.ProductAttribute.SelectionValue.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(token => view.ProductAttributeDefinitionSelections.FirstOrDefault(s => s.ProductAttributeDefinitionSelectionID == Int32.Parse(token)))
                    .Where(selection => selection != null)
                    .Select(selection => new ProductAttributeDefinitionSelectionModel().MapProductAttributionDefinitionSelection(selection)));
            }
            return model;
        }
    }
}
