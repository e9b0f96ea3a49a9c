/*
 * Web API endpoints, called from the listed store modules, that add one product to the signed-in
 * user's favorites, remove one, or clear them all. Each action first rejects users who are not
 * signed in. The two single-product actions also require the product to be active in the current
 * portal. An UnauthorizedAccessException becomes a 401 response; any other exception is logged and
 * returned as a 500.
 */
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Data;

using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http;

using BusinessFavoriteController = Fenrotor.Business.Fenrotor.SolmeTec.FavoriteController;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    public class FavoriteController : DnnApiController
    {
        /// <summary>
        /// Comma-separated module names passed to SupportedModules, so a request is accepted only
        /// from one of these modules.
        /// </summary>
        private const string SupportedModuleNames = "Fenrotor.Dnn.SolmeTec.Cart,Fenrotor.Dnn.SolmeTec.CartSummary,Fenrotor.Dnn.SolmeTec.Checkout,Fenrotor.Dnn.SolmeTec.Confirmation,Fenrotor.Dnn.SolmeTec.ManageFavorite,Fenrotor.Dnn.SolmeTec.ManageWishList,Fenrotor.Dnn.SolmeTec.ProductComparison,Fenrotor.Dnn.SolmeTec.ProductDetail,Fenrotor.Dnn.SolmeTec.ProductList,Fenrotor.Dnn.SolmeTec.ProductSearch,Fenrotor.Dnn.SolmeTec.ProductShowcase,Fenrotor.Dnn.SolmeTec.QuickOrder,Fenrotor.Dnn.SolmeTec.WishList";

        /// <summary>
        /// Requires view permission on the calling module and a valid anti-forgery token. This
        /// action shares the name "Product" with DeleteProduct, and only the HTTP verb tells them
        /// apart.
        /// </summary>
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [ValidateAntiForgeryToken]
        [System.Web.Http.ActionName("Product")]
        [SupportedModules(SupportedModuleNames)]
        [System.Web.Http.HttpPost]
        public IHttpActionResult PostProduct(FavoriteData favoriteData)
        {
            try
            {
                // A UserID of zero or less, as for an anonymous visitor, is treated the same as no
                // user at all.
                if (UserInfo == null || UserInfo.UserID <= 0)
                {
                    throw new UnauthorizedAccessException();
                }

                // A product that is missing or inactive in this portal gets the same 401 as an
                // anonymous user, so the two cases look alike to the caller.
                if (new ProductController().GetCachedActiveProduct(PortalSettings.PortalId, favoriteData.ProductID) == null)
                {
                    throw new UnauthorizedAccessException();
                }

                var favoriteController = new BusinessFavoriteController();
                // The insert happens only if the user's favorites do not already hold this
                // product, so posting the same product twice leaves one row and still returns Ok.
                if (!favoriteController.GetCachedFavoritesByUser(PortalSettings.PortalId, UserInfo.UserID).Exists(f => f.ProductID == favoriteData.ProductID))
                {
                    // CreateDate is stored in UTC.
                    var favorite = new Favorite
                    {
                        CreateDate = DateTime.UtcNow,
                        PortalID = PortalSettings.PortalId,
                        ProductID = favoriteData.ProductID,
                        UserID = UserInfo.UserID
                    };

                    favoriteController.Insert(favorite);
                }

                return Ok();
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized();
            }
            catch (Exception ex)
            {
                // The exception is logged before being returned in the 500 response body.
                Exceptions.LogException(ex);

                return InternalServerError(ex);
            }
        }

        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [ValidateAntiForgeryToken]
        [System.Web.Http.ActionName("Product")]
        [SupportedModules(SupportedModuleNames)]
        [System.Web.Http.HttpDelete]
        public IHttpActionResult DeleteProduct(FavoriteData favoriteData)
        {
            try
            {
                if (UserInfo == null || UserInfo.UserID <= 0)
                {
                    throw new UnauthorizedAccessException();
                }

                // The product must still be active. A favorite whose product is no longer active
                // cannot be removed here, but DeleteProducts still clears it.
                if (new ProductController().GetCachedActiveProduct(PortalSettings.PortalId, favoriteData.ProductID) == null)
                {
                    throw new UnauthorizedAccessException();
                }

                var favoriteController = new BusinessFavoriteController();
                // The lookup uses only the user and the product, not the portal.
                var favorite = favoriteController.GetFavoriteByUserProduct(UserInfo.UserID, favoriteData.ProductID);
                // When there is nothing to remove, the call still returns Ok, so repeating a
                // delete is harmless.
                if (favorite != null)
                {
                    favoriteController.Delete(favorite);
                }

                return Ok();
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized();
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);

                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Clears all of the user's favorites. It takes no body and does no product check.
        /// </summary>
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [ValidateAntiForgeryToken]
        [System.Web.Http.ActionName("Products")]
        [SupportedModules(SupportedModuleNames)]
        [System.Web.Http.HttpDelete]
        public IHttpActionResult DeleteProducts()
        {
            try
            {
                if (UserInfo == null || UserInfo.UserID <= 0)
                {
                    throw new UnauthorizedAccessException();
                }

                var favoriteController = new BusinessFavoriteController();
                // This reads the uncached list, unlike the cached lookup used when posting, and
                // deletes one favorite at a time; if a delete throws, earlier deletes stay done
                // and the caller gets an error. The list is read in full first: a delete may not
                // run while the query's reader is open on the same connection.
                foreach (var favorite in favoriteController.GetFavoritesByUser(UserInfo.UserID).ToList())
                {
                    favoriteController.Delete(favorite);
                }

                return Ok();
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized();
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);

                return InternalServerError(ex);
            }
        }
    }
}
