/*
 * Prepares the product detail view for the product named in the query string. It narrows the
 * product's variants to those the current user can buy, picks the variant to show, and keeps
 * option views only for buyable variants. The selector list gets one row per option group.
 * Product, variants, variant and the two option-view lists stay in fields for the markup to read,
 * and product is null whenever nothing can be shown.
 */
using System;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard
{
    public partial class Display
    {
        /// <summary>
        /// Loads the product of the query string, its buyable variants, the variant to show (the
        /// requested one if buyable, else the first) and their options, and lists one selector per
        /// option group of those variants.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.ProductDetail, true);
            string productID = Util.ParseOptimizedQueryValue(Request.QueryString[QueryStringKeys.ProductID]);
            var productVariantController = new ProductVariantController();
            // With no ProductID in the query string, product stays null and the method returns
            // without loading anything else.
            product = string.IsNullOrEmpty(productID) ? null : new ProductController().GetActivePublishedProduct(int.Parse(productID));
            if (product == null)
                return;

            variants = productVariantController.GetActivePublishedProductVariants(product.ProductID).ToList();
            variants.RemoveAll(pv => !productVariantController.IsAvailableForPurchase(pv, null, UserInfo, Request.UserHostAddress, PortalId));
            string productVariantID = Util.ParseOptimizedQueryValue(Request.QueryString[QueryStringKeys.ProductVariantID]);
            // The predicate is false for every variant when no ProductVariantID was given. The
            // requested ID may also have been removed just above. In both cases the first buyable
            // variant is used; for example, variant 12 requested with buyable list [5, 7] gives
            // variant 5.
            variant = variants.Find(pv => !string.IsNullOrEmpty(productVariantID) && pv.ProductVariantID == int.Parse(productVariantID)) ?? variants.FirstOrDefault();
            if (variant == null)
            {
                // A product with no buyable variant leaves the same state as a missing product:
                // product is null and the selector list is never bound.
                product = null;
                return;
            }

            availableProductVariantOptionViews = new ProductVariantOptionController().GetProductVariantOptionViewsByProduct(product.ProductID)
                .Where(v => variants.Any(pv => pv.ProductVariantID == v.ProductVariantID)).ToList();
            selectedProductVariantOptionViews = availableProductVariantOptionViews.Where(v => v.ProductVariantID == variant.ProductVariantID).ToList();

            // GroupBy keeps the first view of each ProductVariantGroupID, which supplies the
            // group's field type, name and help text; views in groups 3, 3 and 8 give two rows.
            ProductVariantSelectionListView.DataSource = availableProductVariantOptionViews.GroupBy(v => v.ProductVariantGroupID).Select(g => g.First())
                .Select(v => new { v.ProductVariantGroupID, v.ProductVariantGroupFieldType, Name = ContentLocale.GetValue(v.ProductVariantGroupName), HelpText = ContentLocale.GetValue(v.ProductVariantGroupHelpText) }).ToList();
            ProductVariantSelectionListView.DataBind();
        }
    }
}
