/*
 * Private helpers for the product detail display control: static predicates and selectors over
 * products, parts, reviews and order lines, plus small sealed classes that hold a captured value
 * in public fields and expose instance methods that test against it. A caller assigns a matcher's
 * fields first, then passes one of its methods where a single-argument test or action is needed.
 * The instance helpers read state owned by Display, namely its displayGalleries list, UserInfo,
 * Request and PortalId. PartTaxEstimator reaches that state through a PartPriceCalculator, so the
 * calculator must be fully set up before the estimator is used.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using Telerik.Web.UI;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;


using Fenrotor.Business.Fenrotor.SolmeTec;

using Fenrotor.Dnn.SolmeTec.Models;


#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region ComponentProduct Methods

        /// <summary>
        /// A part counts as selected by default only if it is not deleted, is marked selected and
        /// has a default quantity of at least one; a part with DefaultQuantity 0 is left out even
        /// when marked selected.
        /// </summary>
        private static bool IsDefaultSelectedPart(ProductPart c)
        {
            return c.Deleted == false
                && c.Selected == true
                && c.DefaultQuantity > 0;
        }

        #endregion

        #region ComponentProduct Group Quantity Methods

        private static IEnumerable<ProductPartModel> GetComponentPartModels(ProductComponentModel c)
        {
            return c.ProductPartModels;
        }

        private static bool IsPartModelSelected(ProductPartModel c)
        {
            return c.Selected;
        }

        private static ProductPart GetPartModelProductPart(ProductPartModel c)
        {
            return c.ProductPart;
        }

        /// <summary>
        /// Only a positive quantity counts, so a part set to 0 or below is treated as absent.
        /// </summary>
        private static bool HasPartQuantity(ProductPart c)
        {
            return c.Quantity > 0;
        }

        #endregion

        #region Gallery Methods

        /// <summary>
        /// Compares against the first entry of displayGalleries, which must hold at least one
        /// gallery, since indexing an empty list throws. Several galleries that share the first
        /// entry's display order all match.
        /// </summary>
        private bool IsFirstGalleryDisplayOrder(Gallery c)
        {
            return c.DisplayOrder == this.displayGalleries[0].DisplayOrder;
        }
        #endregion

        #region Option Price Adjustments

        /// <summary>
        /// Key selectors that read ProductID from a product or from a variant, so products and
        /// variants can be keyed on the same product ID.
        /// </summary>
        private static int GetProductID1(Product c) => c.ProductID;

        private static int GetProductID2(Product c) => c.ProductID;

        private static int GetProductID3(Product c) => c.ProductID;

        private static int GetVariantProductID1(ProductVariant c) => c.ProductID;

        private static int GetProductID4(Product c) => c.ProductID;

        private static int GetVariantProductID2(ProductVariant c) => c.ProductID;

        #endregion

        #region Product Review

        private static int GetOverallRating(ProductReview c) => c.OverallRating;

        #endregion

        #region Line Item Discounts

        /// <summary>
        /// An order line with no parent line is top level. Lines that have a
        /// ParentSalesOrderDetailID are children of another line and do not match.
        /// </summary>
        private static bool IsTopLevelOrderDetail1(SalesOrderDetail c) => c.ParentSalesOrderDetailID == null;

        private static IEnumerable<ProductPartModel> GetDiscountPartModels1(ProductComponentModel c) => c.ProductPartModels;

        /// <summary>
        /// A part model counts for discounts only when it is selected and its quantity is above
        /// zero. Both conditions must hold.
        /// </summary>
        private static bool IsDiscountPartModelChosen1(ProductPartModel c) => c.Selected == true && c.Quantity > 0;

        private static ProductPart GetDiscountProductPart1(ProductPartModel c) => c.ProductPart;

        private static IEnumerable<ProductPart> GetComponentParts(ProductComponent c) => c.ProductParts;

        private static bool IsPartNotDeleted(ProductPart c) => c.Deleted == false;

        private static bool IsTopLevelOrderDetail2(SalesOrderDetail c) => c.ParentSalesOrderDetailID == null;

        private static IEnumerable<ProductPartModel> GetDiscountPartModels2(ProductComponentModel c) => c.ProductPartModels;

        private static bool IsDiscountPartModelChosen2(ProductPartModel c) => c.Selected == true && c.Quantity > 0;

        private static ProductPart GetDiscountProductPart2(ProductPartModel c) => c.ProductPart;

        #endregion

        #region LightWeightProd
        /// <summary>
        /// Holds a variant ID to compare variants against. Both methods apply the same test.
        /// </summary>
        private sealed class ProductVariantIDMatcher
        {
            /// <summary>
            /// Because this is nullable, the comparison uses lifted equality, so while it is null
            /// no variant with a non-null ID matches.
            /// </summary>
            public Nullable<int> productVariantID;

            public bool IsMatchingVariant(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant v)
            {
                return v.ProductVariantID == this.productVariantID;
            }

            public bool IsSameVariant(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant v)
            {
                return v.ProductVariantID == this.productVariantID;
            }
        }

        /// <summary>
        /// Splits option views by whether their option belongs to the captured variant. The two
        /// methods are exact complements, so for any view one of them is true and the other is
        /// false.
        /// </summary>
        private sealed class VariantOptionFilter
        {
            public Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant pv;

            public bool BelongsToVariant(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView apvov)
            {
                return apvov.ProductVariantOption.ProductVariantID == this.pv.ProductVariantID;
            }

            public bool DoesNotBelongToVariant(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView apvov)
            {
                return !(apvov.ProductVariantOption.ProductVariantID == this.pv.ProductVariantID);
            }
        }

        private sealed class VariantOptionMatcher
        {
            public Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant pv;

            public bool BelongsToVariant(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView apvov)
            {
                return apvov.ProductVariantOption.ProductVariantID == this.pv.ProductVariantID;
            }
        }

        /// <summary>
        /// Keeps option views whose group ID equals the captured group ID.
        /// </summary>
        private sealed class VariantGroupFilter
        {
            public int productVariantGroupID;

            public bool IsInGroup(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView apvov)
            {
                return apvov.ProductVariantGroup.ProductVariantGroupID == this.productVariantGroupID;
            }
        }

        /// <summary>
        /// Matches option views on the captured group option's ID. The groupFilter field is carried
        /// along but none of the methods read it.
        /// </summary>
        private sealed class GroupOptionFilter
        {
            public Display.VariantGroupFilter groupFilter;
            public Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantGroupOption pvgo;

            public bool MatchesOption(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView apvov)
            {
                return apvov.ProductVariantGroupOption.ProductVariantGroupOptionID == this.pvgo.ProductVariantGroupOptionID;
            }

            public bool MatchesSelectedOption(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView spvov)
            {
                return spvov.ProductVariantGroupOption.ProductVariantGroupOptionID == this.pvgo.ProductVariantGroupOptionID;
            }

            public bool MatchesSubmittedOption(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView spvov)
            {
                return spvov.ProductVariantGroupOption.ProductVariantGroupOptionID == this.pvgo.ProductVariantGroupOptionID;
            }
        }

        /// <summary>
        /// Keeps option views whose option belongs to the captured productVariant, which must be
        /// set before the method is called.
        /// </summary>
        private sealed class VariantOptionOwnerFilter
        {
            public Display.GroupOptionFilter optionFilter;
            public Display.VariantGroupFilter groupFilter;
            public Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant productVariant;

            public bool BelongsToProductVariant(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView apvov)
            {
                return apvov.ProductVariantOption.ProductVariantID == this.productVariant.ProductVariantID;
            }
        }

        /// <summary>
        /// Matches a variant against a plain integer ID rather than a captured variant object.
        /// </summary>
        private sealed class TargetVariantFilter
        {
            public Display.GroupOptionFilter optionFilter;
            public Display.VariantGroupFilter groupFilter;
            public int targetProductVariantID;

            public bool IsTargetVariant(Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant pv)
            {
                return pv.ProductVariantID == this.targetProductVariantID;
            }
        }

        /// <summary>
        /// Prices one part of a bundle by calling the cart controller with the current user, the
        /// client host address and the portal taken from owner.
        /// </summary>
        private sealed class PartPriceCalculator
        {
            public XElement xDoc;
            /// <summary>
            /// Order quantity of the parent product, which scales each part's own quantity.
            /// </summary>
            public int quantity;
            public Display owner;

            /// <summary>
            /// The quantity priced is the part's quantity times the order quantity. For example, a
            /// part with Quantity 2 on an order of 3 is priced as 6 units.
            /// </summary>
            public void CalculatePartPrice(Fenrotor.Business.Fenrotor.SolmeTec.ProductPart productPart)
            {
                CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * this.quantity, null, null, null, this.owner.UserInfo, this.owner.Request.UserHostAddress, this.owner.PortalId);
            }
        }

        /// <summary>
        /// Finds the attribute selection whose ID equals the captured token.
        /// </summary>
        private sealed class AttributeSelectionMatcher
        {
            public Display.PartPriceCalculator calculator;
            public string token;

            /// <summary>
            /// The token is parsed on every call, so a token that is not a whole number makes
            /// int.Parse throw a FormatException instead of returning false.
            /// </summary>
            public bool IsTokenSelection(Fenrotor.Business.Fenrotor.SolmeTec.ProductAttributeDefinitionSelection p)
            {
                return p.ProductAttributeDefinitionSelectionID == int.Parse(this.token);
            }
        }

        /// <summary>
        /// Estimates tax for a part through the captured tax class controller, using the XML
        /// document and owner held by calculator.
        /// </summary>
        private sealed class PartTaxEstimator
        {
            public Display.PartPriceCalculator calculator;
            public Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController taxClassController;

            /// <summary>
            /// Tax is estimated for the part's variant and its product, using the portal's default
            /// country code and a storefront origin.
            /// </summary>
            public void EstimatePartTax(Fenrotor.Business.Fenrotor.SolmeTec.ProductPart productPart)
            {
                this.taxClassController.EstimateProductTax(productPart.ProductVariant.Product, productPart.ProductVariant, null, null, this.calculator.xDoc, this.calculator.owner.PortalId, Global.GetDefaultCountry(this.calculator.owner.PortalId).IsoAlpha2Code, this.calculator.owner.UserInfo, SalesOrderOriginType.Storefront);
            }
        }

        /// <summary>
        /// Matches galleries that share the captured gallery's display order, which may be more
        /// than one.
        /// </summary>
        private sealed class GalleryOrderMatcher
        {
            public Gallery g;

            public bool HasSameDisplayOrder(Gallery dg)
            {
                return dg.DisplayOrder == this.g.DisplayOrder;
            }
        }

        private sealed class ProductMatcher
        {
            public Fenrotor.Business.Fenrotor.SolmeTec.Product p;

            /// <summary>
            /// A gallery matches only when its ProductID has a value equal to the captured
            /// product's ID.
            /// </summary>
            public bool IsGalleryOfProduct(Gallery g)
            {
                int? num = g.ProductID;
                int productID = this.p.ProductID;
                // GetValueOrDefault turns a missing ID into 0, so the HasValue check is needed.
                // Without it, a gallery with no product would match a product whose ID is 0.
                return num.GetValueOrDefault() == productID && (num != null);
            }

            /// <summary>
            /// Both methods match dictionary entries whose key is the captured product's ID.
            /// </summary>
            public bool MatchesProductKey(KeyValuePair<int, double> pr)
            {
                return pr.Key == this.p.ProductID;
            }

            public bool MatchesProductKeyAlt(KeyValuePair<int, double> pr)
            {
                return pr.Key == this.p.ProductID;
            }
        }

        /// <summary>
        /// Finds the component model and the input controls that belong to the captured part.
        /// </summary>
        private sealed class ProductPartMatcher
        {
            public Fenrotor.Business.Fenrotor.SolmeTec.ProductPart productPart;

            public bool IsPartComponent(ProductComponentModel pcm)
            {
                return pcm.ProductComponentID == this.productPart.ProductComponentID;
            }

            /// <summary>
            /// The controls store the part ID as text in ToolTip, which serves as the lookup key. A
            /// part with ID 42 matches a control whose ToolTip is "42", so changing that text
            /// breaks the match.
            /// </summary>
            public bool IsPartCheckBox(CheckBox cb)
            {
                return cb.ToolTip == this.productPart.ProductPartID.ToString();
            }

            public bool IsPartComponentModel(ProductComponentModel pcm)
            {
                return pcm.ProductComponentID == this.productPart.ProductComponentID;
            }

            public bool IsPartQuantityTextBox(DnnNumericTextBox tb)
            {
                return tb.ToolTip == this.productPart.ProductPartID.ToString();
            }
        }

        #endregion
    }
}
