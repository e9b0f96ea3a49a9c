using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard11
{
    public partial class Display
    {
        /// <summary>
        /// Between the comparison list's session key and the portal id, as the list is kept elsewhere.
        /// </summary>
        private const string ControlMethodProductIDArgument = Global.ControlIDs.POSTFIX;

        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void UpdateProductToLastProductViewedSession(Product product, ProductVariant variant)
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
            DetailedGalleryImage.Visible = detailedGalleries != null && detailedGalleries.Count > 0;
            if (DisplayGalleryHyperLink.Visible)
            {
                DisplayGalleryHyperLink.ImageUrl = PortalSettings.HomeDirectory + "Gallery/" + ContentLocale.GetValue(displayGalleries[0].MediaFile);
                DisplayGalleryHyperLink.NavigateUrl = PortalSettings.HomeDirectory + "Gallery/" + ContentLocale.GetValue((DetailedGalleryImage.Visible ? detailedGalleries[0] : displayGalleries[0]).MediaFile);
            }
            if (DetailedGalleryImage.Visible)
            {
                DetailedGalleryImage.ImageUrl = PortalSettings.HomeDirectory + "Gallery/" + ContentLocale.GetValue(detailedGalleries[0].MediaFile);
            }
        }

        private void ProceedToShoppingCart()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Cart, true)), false);
        }

        private void ProceedToCheckout()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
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
