using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard12
{
    public partial class Display
    {
        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void AddProductToRecentlyViewedProductSession(Product product, ProductVariant variant)
        {
            string key = Global.SessionKeys.RecentlyViewedProductVariants + "-" + PortalId;
            var productVariantIDs = (List<int>)SessionStore.GetValue(key) ?? new List<int>();
            productVariantIDs.Remove(variant.ProductVariantID);
            productVariantIDs.Insert(0, variant.ProductVariantID);
            SessionStore.SetValue(key, productVariantIDs.Take(Configuration.ProductShowcaseMaxItems).ToList());
        }

        /// <summary>
        /// On postback the variant shown (perhaps another option) moves to the front of the list.
        /// </summary>
        private void UpdateRecentlyViewedProductSession(Product product, ProductVariant variant)
        {
            AddProductToRecentlyViewedProductSession(product, variant);
        }

        private void GoToAddProductToCartPage()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)), false);
        }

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
        private int AddProductToWishList(int? wishListID, int quantity)
        {
            return new WishListController().AddProductVariantToWishList(PortalId, UserId, wishListID, variant.ProductVariantID, quantity,
                Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile));
        }
    }
}
