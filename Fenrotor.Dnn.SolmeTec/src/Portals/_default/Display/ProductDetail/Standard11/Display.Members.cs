using System;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard11
{
    public partial class Display
    {
        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void UpdateProductToLastProductViewedSession(Product product, ProductVariant variant) => ProductDetailTemplate.AddRecentlyViewed(this, variant);

        /// <summary>
        /// On postback the variant shown (perhaps another option) moves to the front of the list.
        /// </summary>
        private void RefreshLastProductViewedSession(Product product, ProductVariant variant)
        {
            UpdateProductToLastProductViewedSession(product, variant);
        }

        /// <summary>
        /// Shows the first display image (uploaded under the portal's Gallery folder), linked to the
        /// first detailed one for the zoom, and the detailed image itself.
        /// </summary>
        protected void DisplayGalleryHyperLink_PreRender(object sender, EventArgs e)
        {
            DisplayGalleryHyperLink.Visible = displayGalleries != null && displayGalleries.Count > 0;
            ProductDetailTemplate.ShowFirstGalleryImages(PortalSettings.HomeDirectory, displayGalleries, detailedGalleries, DisplayGalleryHyperLink, DetailedGalleryImage);
        }

        private void ProceedToShoppingCart() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        private void ProceedToCheckout() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddProductToWishList(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
