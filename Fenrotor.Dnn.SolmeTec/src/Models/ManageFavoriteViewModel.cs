/*
 * Groups the favorites view's links and list; the constructor creates an empty Favorites list so
 * callers can add to it at once, while the other members stay null until set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ManageFavoriteViewModel
    {
        public ManageFavoriteViewModel()
        {
            Favorites = new List<FavoriteModel>();
        }

        public CartModel Cart { get; set; }
        public CheckoutModel Checkout { get; set; }
        public ProductListModel ProductList { get; set; }
        public LoginModel Login { get; set; }
        public List<FavoriteModel> Favorites { get; set; }
    }
}
