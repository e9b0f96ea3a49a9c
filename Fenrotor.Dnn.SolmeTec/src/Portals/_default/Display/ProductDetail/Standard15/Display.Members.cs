using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard15
{
    public partial class Display
    {
        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void LoadRecentlyViewedProduct(Product product, ProductVariant variant) => ProductDetailTemplate.AddRecentlyViewed(this, variant);

        /// <summary>
        /// On postback the variant shown (perhaps another option) moves to the front of the list.
        /// </summary>
        private void UpdateRecentlyView(Product product, ProductVariant variant)
        {
            LoadRecentlyViewedProduct(product, variant);
        }

        private void ProceedToCheckout() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);

        /// <summary>
        /// The checkout page takes a visitor who is not signed in as a guest, so a guest goes to the
        /// same page.
        /// </summary>
        private void ProceedToCheckoutAsGuest()
        {
            ProceedToCheckout();
        }

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list (made for the
        /// user when there is none); returns the list's ID.
        /// </summary>
        private int CreateWishListForCurrentUser(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
