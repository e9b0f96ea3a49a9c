/*
 * Collects everything the product detail view needs in one object: portal, user, currency, cart,
 * checkout, login, wish-list management, comparison link, the product and chosen variant, and
 * flags for optional buttons. It is a plain container with no map method. The constructor only
 * makes Shopping and WishLists non-null at the start; every other reference stays null until a
 * caller fills it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class ProductDetailViewModel
    {
        public ProductDetailViewModel()
        {
            Shopping = new ShoppingModel();
            WishLists = new List<WishListModel>();
        }

        public int PortalID { get; set; }
        public UserModel User { get; set; }
        public CurrencyModel Currency { get; set; }
        public CartModel Cart { get; set; }
        public CheckoutModel Checkout { get; set; }
        public LoginModel Login { get; set; }
        public ManageWishListModel ManageWishList { get; set; }
        public ProductComparisonModel ProductComparison { get; set; }
        public ShoppingModel Shopping { get; set; }
        public List<WishListModel> WishLists { get; set; }
        public ProductModel Product { get; set; }
        public ProductVariantModel ProductVariant { get; set; }
        public bool ShowAddToWishList { get; set; }
        public bool ShowContinueShopping { get; set; }
        public bool ShowViewCart { get; set; }
        public bool ShowSocialShare { get; set; }
    }
}
