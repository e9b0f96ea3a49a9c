using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard12
{
    public partial class Display
    {
        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void AddProductToRecentlyViewedProductSession(Product product, ProductVariant variant) => ProductDetailTemplate.AddRecentlyViewed(this, variant);

        /// <summary>
        /// On postback the variant shown (perhaps another option) moves to the front of the list.
        /// </summary>
        private void UpdateRecentlyViewedProductSession(Product product, ProductVariant variant)
        {
            AddProductToRecentlyViewedProductSession(product, variant);
        }

        private void GoToAddProductToCartPage() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        /// <summary>
        /// After an add from a wish list link: the wish list page when there is one, else the cart.
        /// </summary>
        private void GoToAddProductToWishListPage()
        {
            if (manageWishListTabID > 0)
                Response.Redirect(Globals.NavigateURL(manageWishListTabID), false);
            else
                GoToAddProductToCartPage();
        }

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddProductToWishList(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
