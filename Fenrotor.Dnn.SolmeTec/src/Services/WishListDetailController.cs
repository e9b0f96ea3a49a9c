/*
 * Handles a DNN Web API POST that adds a product variant to a wish list for the effective user,
 * then echoes the posted data back with the stored identifiers. The user comes from the cart
 * session first, with the request's own user as a fallback. The add itself is done by
 * WishListDetailModelController.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Controllers;
using Fenrotor.Dnn.SolmeTec.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    public class WishListDetailController : DnnApiController
    {

        [HttpPost]
        [ActionName("WishListDetail")]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Anonymous)]
        [ValidateAntiForgeryToken]

        [SupportedModules("Fenrotor.Dnn.SolmeTec.ProductComparison,Fenrotor.Dnn.SolmeTec.ProductList,Fenrotor.Dnn.SolmeTec.ProductDetail,Fenrotor.Dnn.SolmeTec.ProductShowcase,Fenrotor.Dnn.SolmeTec.WishList")]
        public IHttpActionResult PostWishListDetail(WishListDetailData wishListDetailData)
        {
            try
            {
                // The effective user stored in the session comes first; the request's UserInfo is
                // used only when that lookup returns null.
                var user = CartController.Instance.GetEffectiveUserFromSession(PortalSettings.PortalId)
                    ?? (UserInfo)this.UserInfo;

                var wishListDetailController = new WishListDetailModelController();
                // A WishListID of 0 is passed as null, so zero means that no list was named.
                var wishListDetail = wishListDetailController.AddToWishListDetail(PortalSettings.PortalId, user,
                    wishListDetailData.WishListID == 0 ? (int?)null : wishListDetailData.WishListID,
                    wishListDetailData.ProductVariantID,
                    wishListDetailData.DesiredQuantity);

                // The identifiers from the add call overwrite the posted ones, so a request sent
                // with WishListID 0 returns the list ID that was actually used.
                wishListDetailData.WishListDetailID = wishListDetail.WishListDetailID;
                wishListDetailData.WishListID = wishListDetail.WishListID;

                return Ok(wishListDetailData);
            }
            catch (UnauthorizedAccessException)
            {
                return Unauthorized();
            }
            catch (Exception ex)
            {
                // Any failure other than unauthorized access is logged through DNN before the 500
                // response.
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }

        public WishListDetailController()
        {
        }
    }
}
