using System;
using System.Linq;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Controllers
{
    public class WishListDetailModelController
    {
        /// <summary>
        /// Puts the quantity of the variant on the user's wish list (the given one, else the user's
        /// first, made when missing) and returns the list's line. A visitor without an account, or
        /// a list of another user, is refused with UnauthorizedAccessException.
        /// </summary>
        public WishListDetail AddToWishListDetail(int portalID, UserInfo user, int? wishListID, int productVariantID, int desiredQuantity)
        {
            var wishListController = new WishListController();
            if (user == null || user.UserID <= 0)
                throw new UnauthorizedAccessException();
            if (wishListID.HasValue)
            {
                var wishList = wishListController.GetWishList(wishListID.Value);
                if (wishList == null || wishList.UserID != user.UserID || wishList.PortalID != portalID)
                    throw new UnauthorizedAccessException();
            }

            int listID = wishListController.AddProductVariantToWishList(portalID, user.UserID, wishListID, productVariantID, desiredQuantity,
                Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile));
            return new WishListDetailController().GetMatchingWishListDetail(listID, productVariantID);
        }
    }
}
