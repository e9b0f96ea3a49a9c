/*
 * Copies a favorite's ID and product ID; MapFavorite never sets Product, which stays null until a
 * caller assigns a ProductModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class FavoriteModel
    {
        public int FavoriteID { get; set; }
        public int ProductID { get; set; }
        public ProductModel Product { get; set; }

        public FavoriteModel MapFavorite(Favorite favorite)
        {
            FavoriteID = favorite.FavoriteID;
            ProductID = favorite.ProductID;
            return this;
        }
    }
}
