/*
 * Reduces a wish list to its ID and name for the view. MapWishList fills this instance from the
 * entity and returns it for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class WishListModel
    {
        public int WishListID { get; set; }
        public string Name { get; set; }

        public WishListModel MapWishList(WishList wishList)
        {
            WishListID = wishList.WishListID;
            Name = wishList.Name;
            return this;
        }
    }
}
