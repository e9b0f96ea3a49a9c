namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
    using System.Collections.Generic;
    using System.Linq;
    using DotNetNuke.Common;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Dnn.SolmeTec.Models.WebForms;

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The option IDs of the variant on show, which the option picker starts from.
        /// </summary>
        private List<int> selectedProductVariantOptionIDs
        {
            get { return availableProductVariantOptionViews.Where(o => o.ProductVariantID == variant.ProductVariantID).Select(o => o.ProductVariantOptionID).ToList(); }
        }

        /// <summary>
        /// Fills the page for the product and variant on first view, the parts as the list shows them.
        /// </summary>
        private void ShowProduct(Product product, ProductVariant productVariant)
        {
            ShowProductWithParts(product, productVariant, CollectProductParts(ProductComponentListView, productVariant));
        }

        /// <summary>
        /// Fills the page for the product and variant with the parts chosen in productComponentModels,
        /// so the choices stay on screen across postbacks.
        /// </summary>
        private void ShowProductWithParts(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels)
        {
            DisplayProduct(product, productVariant, productComponentModels);
            BindRelatedProductListView();
        }

        /// <summary>
        /// After a re-order has put the items in the cart: to the cart, unless items are added in place.
        /// </summary>
        private void AddToCart_Submit()
        {
            if (!Configuration.ProductDetailAddToCartInPlace)
                RedirectToCart();
        }

        /// <summary>
        /// Puts the variant on the wish list named in the query (else the user's first) and shows that list.
        /// </summary>
        private void AddToWishList_Submit()
        {
            var wishListIDValue = Request.QueryString[Global.QueryStringKeys.WishListID];
            var wishListID = AddProductVariantToWishList(string.IsNullOrEmpty(wishListIDValue) ? (int?)null : int.Parse(wishListIDValue), (int)QuantityDnnNumericTextBox.Value.Value);
            if (manageWishListTabID > 0)
                Response.Redirect(Globals.NavigateURL(manageWishListTabID, string.Empty, new[] { Global.QueryStringKeys.WishListID + "=" + wishListID }), false);
        }
    }
}
