using System;
using System.Collections.Generic;
using System.Linq;

using DotNetNuke.Entities.Users;

using Fenrotor.Data.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public class UserAddressController : ControllerBase<UserAddress, DataContextManager>
    {
        public UserAddressController() : base() { }

        public UserAddressController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public UserAddress GetUserAddress(int userAddressID)
        {
            return CurrentDataContext.GetTable<UserAddress>().Where(a => a.UserAddressID == userAddressID).FirstOrDefault();
        }

        /// <summary>
        /// A customer's address book, the primary billing and shipping addresses first.
        /// </summary>
        public IQueryable<UserAddress> GetUserAddressesByUser(int userID)
        {
            return CurrentDataContext.GetTable<UserAddress>().Where(a => a.UserID == userID)
                .OrderByDescending(a => a.PrimaryBilling).ThenByDescending(a => a.PrimaryShipping).ThenBy(a => a.UserAddressID);
        }

        /// <summary>
        /// A customer's addresses sorted by the expression (the address book order without one)
        /// and paged.
        /// </summary>
        public IQueryable<UserAddress> GetAllByUser(string sortExpression, int maximumRows, int startRowIndex, int userID)
        {
            var query = String.IsNullOrEmpty(sortExpression) ? GetUserAddressesByUser(userID) : Sort(CurrentDataContext.GetTable<UserAddress>().Where(a => a.UserID == userID), sortExpression);
            return TakeMaximumRows(query.Skip(System.Math.Max(0, startRowIndex)), maximumRows);
        }
    }

    public class WishListController : ControllerBase<WishList, DataContextManager>
    {
        public WishListController() : base() { }

        public WishListController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public WishList GetWishList(int wishListID)
        {
            return CurrentDataContext.GetTable<WishList>().Where(w => w.WishListID == wishListID).FirstOrDefault();
        }

        /// <summary>
        /// The list a shared link (its GUID) points to.
        /// </summary>
        public WishList GetWishList(Guid wishListGUID)
        {
            return CurrentDataContext.GetTable<WishList>().Where(w => w.WishListGUID == wishListGUID).FirstOrDefault();
        }

        public IQueryable<WishList> GetWishListsByUser(int userID)
        {
            return CurrentDataContext.GetTable<WishList>().Where(w => w.UserID == userID);
        }

        /// <summary>
        /// The user's oldest list, the one a product goes to when no list is chosen; null when the
        /// user has none.
        /// </summary>
        public WishList GetFirstWishListByUser(int userID)
        {
            return GetWishListsByUser(userID).OrderBy(w => w.CreateDate).ThenBy(w => w.WishListID).FirstOrDefault();
        }

        /// <summary>
        /// Puts the quantity of the variant on the given list, or on the user's first list (a new
        /// list named defaultName, shipping to the portal's default country, when the user has
        /// none); a variant already on the list gets the quantity added. Returns the list's ID.
        /// </summary>
        public int AddProductVariantToWishList(int portalID, int userID, int? wishListID, int productVariantID, int quantity, string defaultName)
        {
            var wishList = wishListID.HasValue ? GetWishList(wishListID.Value) : GetFirstWishListByUser(userID);
            if (wishList == null)
            {
                var country = Global.GetDefaultCountry(portalID);
                wishList = new WishList { PortalID = portalID, UserID = userID, CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow, Name = defaultName,
                    WishListGUID = Guid.NewGuid(), WishListType = Global.WishListTypes.Recent, ShippingCountryCode = country != null ? country.IsoAlpha2Code : "US" };
                var subdivision = global::Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(wishList.ShippingCountryCode).FirstOrDefault();
                if (subdivision != null)
                    wishList.ShippingSubdivisionCode = subdivision.IsoCode;
                Insert(wishList);
            }

            var detailController = new WishListDetailController(CurrentDataContext);
            var detail = detailController.GetMatchingWishListDetail(wishList.WishListID, productVariantID);
            if (detail == null)
            {
                detailController.Insert(new WishListDetail { WishListID = wishList.WishListID, ProductVariantID = productVariantID, DesiredQuantity = quantity,
                    CreateDate = DateTime.UtcNow, UpdateDate = DateTime.UtcNow, WishListDetailDate = DateTime.UtcNow });
            }
            else
            {
                detail.DesiredQuantity += quantity;
                detail.UpdateDate = DateTime.UtcNow;
                detailController.Update(detail);
            }
            return wishList.WishListID;
        }

        /// <summary>
        /// The published lists of one type whose name or registrants contain the search text
        /// (all of them when it is empty), for visitors looking for a list.
        /// </summary>
        public IQueryable<WishList> GetPublishedWishListsByFilter(int portalID, WishListType wishListType, string query)
        {
            var lists = CurrentDataContext.GetTable<WishList>().Where(w => w.PortalID == portalID && w.Published && w.WishListType == (int)wishListType);

            if (!String.IsNullOrEmpty(query))
            {
                lists = lists.Where(w => w.Name.Contains(query) ||
                    w.RegistrantFirstName.Contains(query) || w.RegistrantLastName.Contains(query) ||
                    w.Registrant2FirstName.Contains(query) || w.Registrant2LastName.Contains(query));
            }

            return lists.OrderBy(w => w.Name);
        }

        /// <summary>
        /// Deletes the list with its details.
        /// </summary>
        public void DeleteWishList(WishList wishList)
        {
            var details = CurrentDataContext.GetTable<WishListDetail>();
            details.DeleteAllOnSubmit(details.Where(d => d.WishListID == wishList.WishListID));
            Delete(wishList);
        }
    }

    public class WishListDetailController : ControllerBase<WishListDetail, DataContextManager>
    {
        public WishListDetailController() : base() { }

        public WishListDetailController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public WishListDetail GetWishListDetail(int wishListDetailID)
        {
            return CurrentDataContext.GetTable<WishListDetail>().Where(d => d.WishListDetailID == wishListDetailID).FirstOrDefault();
        }

        public IQueryable<WishListDetail> GetWishListDetails(int wishListID)
        {
            return CurrentDataContext.GetTable<WishListDetail>().Where(d => d.WishListID == wishListID);
        }

        /// <summary>
        /// The line of the list for the variant, null when the variant is not on it.
        /// </summary>
        public WishListDetail GetMatchingWishListDetail(int wishListID, int productVariantID)
        {
            return GetWishListDetails(wishListID).Where(d => d.ProductVariantID == productVariantID).FirstOrDefault();
        }

        /// <summary>
        /// The lines of the list with their variant and product, leaving out deleted products and
        /// variants.
        /// </summary>
        public IQueryable<WishListDetailView> GetWishListDetailViews(int wishListID)
        {
            return from d in CurrentDataContext.GetTable<WishListDetail>()
                   join v in CurrentDataContext.GetTable<ProductVariant>() on d.ProductVariantID equals v.ProductVariantID
                   join p in CurrentDataContext.GetTable<Product>() on v.ProductID equals p.ProductID
                   where d.WishListID == wishListID && !v.Deleted && !p.Deleted
                   orderby d.WishListDetailDate
                   select new WishListDetailView { WishListDetail = d, ProductVariant = v, Product = p };
        }

        /// <summary>
        /// How many of each variant (by ProductVariantID) have been bought from the list: the
        /// active and gift lines of the orders placed against it.
        /// </summary>
        public Dictionary<int, int> GetOrderedWishListDetailCount(int wishListID)
        {
            int[] notOrdered = { Global.SalesOrderStatusType.Cart, Global.SalesOrderStatusType.Quote, Global.SalesOrderStatusType.Quoted,
                Global.SalesOrderStatusType.Declined, Global.SalesOrderStatusType.Cancelled };

            return (from d in CurrentDataContext.GetTable<SalesOrderDetail>()
                    join o in CurrentDataContext.GetTable<SalesOrder>() on d.SalesOrderID equals o.SalesOrderID
                    where o.WishListID == wishListID && !notOrdered.Contains(o.Status)
                        && (d.Status == Global.SalesOrderDetailStatus.Active || d.Status == Global.SalesOrderDetailStatus.Gift)
                    group d by d.ProductVariantID into g
                    select new { ProductVariantID = g.Key, Quantity = g.Sum(d => d.Quantity) })
                   .ToDictionary(g => g.ProductVariantID, g => g.Quantity);
        }
    }

    public class VoucherDefinitionController : ControllerBase<VoucherDefinition, DataContextManager>
    {
        public VoucherDefinitionController() : base() { }

        public VoucherDefinitionController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public VoucherDefinition GetVoucherDefinition(int voucherDefinitionID)
        {
            return CurrentDataContext.GetTable<VoucherDefinition>().Where(v => v.VoucherDefinitionID == voucherDefinitionID).FirstOrDefault();
        }
    }

    public class VoucherHistoryController : ControllerBase<VoucherHistory, DataContextManager>
    {
        public VoucherHistoryController() : base() { }

        public VoucherHistoryController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }
    }

    public class VoucherController : ControllerBase<Voucher, DataContextManager>
    {
        /// <summary>
        /// VoucherDefinition.PaymentLimitType under the name one screen uses.
        /// </summary>
        public enum VoucherDefinitionPaymentLimitType
        {
            UseLimitToOrderSubTotalAmount = PaymentLimitType.SubTotal
        }

        public VoucherController() : base() { }

        public VoucherController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// The voucher with the code (as stored: encrypted with the portal's key); null when none.
        /// </summary>
        public Voucher GetVoucherByEncryptedCode(string encryptedCode)
        {
            return CurrentDataContext.GetTable<Voucher>().Where(v => v.Code == encryptedCode && !v.Deleted).FirstOrDefault();
        }

        public List<ValidationResult> Validate(string code, SalesOrderSet salesOrderSet, UserInfo user, string userHostAddress, int portalID)
        {
            return Validate(code, salesOrderSet != null ? salesOrderSet.SalesOrder : null, user, userHostAddress, portalID);
        }

        /// <summary>
        /// Checks a code a customer entered (dashes removed, upper case): vouchers must be on for
        /// the portal and the code must be an active voucher of the portal with an amount left.
        /// </summary>
        public List<ValidationResult> Validate(string code, SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            Configuration configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            if (configuration == null || !configuration.VoucherActive || String.IsNullOrEmpty(code))
            {
                results.Add(new ValidationResult(ValidationType.InvalidVoucher));
                return results;
            }

            Voucher voucher = GetVoucherByEncryptedCode(global::Fenrotor.Security.Cryptography.StringCrypt.Encrypt(code, configuration.DecryptedSecurityEncryptionKey));
            if (!IsUsable(voucher, portalID))
            {
                results.Add(new ValidationResult(ValidationType.InvalidVoucher));
            }

            return results;
        }

        private static bool IsUsable(Voucher voucher, int portalID)
        {
            return voucher != null && !voucher.Deleted && voucher.PortalID == portalID
                && voucher.Status == (int)VoucherStatusType.Active && voucher.Amount > decimal.Zero;
        }

        /// <summary>
        /// Sets what the voucher pays now (PromotionAmount). The store has no promotions on
        /// vouchers, so that is the amount left on a usable voucher and nothing on another.
        /// </summary>
        public void CalculateVoucherPromotion(Voucher voucher, int portalID, UserInfo user, string userHostAddress)
        {
            if (voucher == null)
                return;

            voucher.PromotionAmount = IsUsable(voucher, portalID) ? voucher.Amount : decimal.Zero;
        }

        /// <summary>
        /// Takes an amount off the voucher for a payment of the order and records it in its history.
        /// Fails (false) for an unusable voucher or an amount above what is left.
        /// </summary>
        public bool Redeem(Voucher voucher, decimal amount, SalesOrder salesOrder, UserInfo user, int portalID)
        {
            if (!IsUsable(voucher, portalID) || amount <= decimal.Zero || voucher.Amount < amount)
            {
                return false;
            }

            voucher.Amount -= amount;
            voucher.UpdateDate = DateTime.UtcNow;
            Update(voucher);

            VoucherHistory history = new VoucherHistory();
            history.VoucherID = voucher.VoucherID;
            history.SalesOrderID = salesOrder != null ? (int?)salesOrder.SalesOrderID : null;
            history.AmountAdjustment = -1 * amount;
            history.Operation = (int)VoucherOperationType.Debit;
            history.HistoryDate = DateTime.UtcNow;
            history.CreateDate = DateTime.UtcNow;
            history.UpdateDate = DateTime.UtcNow;
            new VoucherHistoryController().Insert(history);

            return true;
        }
    }

    public class CouponController : ControllerBase<Coupon, DataContextManager>
    {
        public CouponController() : base() { }

        public CouponController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// The portal's coupons that are switched on and within their dates.
        /// </summary>
        public IQueryable<Coupon> GetActiveCoupons(int portalID)
        {
            DateTime now = DateTime.UtcNow;
            return CurrentDataContext.GetTable<Coupon>().Where(c => c.PortalID == portalID && c.Active
                && (c.StartDate == null || c.StartDate <= now) && (c.StopDate == null || c.StopDate >= now));
        }

        public List<ValidationResult> Validate(string couponCode, SalesOrderSet salesOrderSet, UserInfo user, string userHostAddress, int portalID)
        {
            return Validate(couponCode, salesOrderSet != null ? salesOrderSet.SalesOrder : null, user, userHostAddress, portalID);
        }

        /// <summary>
        /// A code is accepted once per order, when it is an active coupon of the portal (the case
        /// of the letters does not matter).
        /// </summary>
        public List<ValidationResult> Validate(string couponCode, SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID)
        {
            List<ValidationResult> results = new List<ValidationResult>();
            string code = (couponCode ?? "").Trim().ToLower();

            if (code.Length == 0 || !GetActiveCoupons(portalID).Any(c => c.Code.ToLower() == code))
            {
                results.Add(new ValidationResult(ValidationType.InvalidCoupon));
            }
            else if (salesOrder != null && salesOrder.GetCouponCodeList().Any(c => c.ToLower() == code))
            {
                results.Add(new ValidationResult(ValidationType.InvalidCoupon, "The coupon is already applied."));
            }

            return results;
        }
    }

    public class RewardsPointController : ControllerBase<RewardsPoint, DataContextManager>
    {
        /// <summary>
        /// Points earned per unit of the store's currency spent.
        /// </summary>
        public static decimal PointsPerCurrencyUnit = 1m;

        /// <summary>
        /// What one point pays when redeemed, in the store's currency.
        /// </summary>
        public static decimal CurrencyUnitsPerPoint = 0.01m;

        public RewardsPointController() : base() { }

        public RewardsPointController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public RewardsPoint GetRewardsPointByUser(int userID)
        {
            return CurrentDataContext.GetTable<RewardsPoint>().Where(r => r.UserID == userID).FirstOrDefault();
        }

        /// <summary>
        /// What the points pay.
        /// </summary>
        public decimal GetEquivalentAmount(int points, int portalID)
        {
            return points * CurrencyUnitsPerPoint;
        }

        /// <summary>
        /// The points it takes to pay the amount.
        /// </summary>
        public int GetEquivalentPointsForRedeem(decimal amount, int portalID)
        {
            return (int)System.Math.Ceiling(amount / CurrencyUnitsPerPoint);
        }

        /// <summary>
        /// The points spending the amount earns (whole points only).
        /// </summary>
        public int GetEquivalentPointsForReward(decimal amount, int portalID)
        {
            return amount <= decimal.Zero ? 0 : (int)System.Math.Floor(amount * PointsPerCurrencyUnit);
        }

        /// <summary>
        /// A balance never expires: the configuration sets no expiry.
        /// </summary>
        public DateTime? CalculateRewardsPointExpiry(RewardsPoint rewardsPoint)
        {
            return null;
        }

        /// <summary>
        /// Gives a variant that earns points but names no number its points from its price
        /// (the promotion price when there is one).
        /// </summary>
        public void CalculatePointEarnings(ProductVariant productVariant, int portalID)
        {
            if (productVariant != null && productVariant.AllowRewardsPoint && !productVariant.RewardPoints.HasValue)
            {
                productVariant.RewardPoints = GetEquivalentPointsForReward(productVariant.PromotionPrice ?? productVariant.Price, portalID);
            }
        }

        /// <summary>
        /// Sets RewardsPointsQualified of each order of the set: the points of its active lines.
        /// </summary>
        public void CalculatePointEarnings(SalesOrderSet salesOrderSet, int portalID)
        {
            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                CalculatePointEarnings(salesOrder, portalID);
            }
        }

        public void CalculatePointEarnings(SalesOrder salesOrder, int portalID)
        {
            ProductVariantController productVariantController = new ProductVariantController();
            int points = 0;

            foreach (SalesOrderDetail detail in salesOrder.SalesOrderDetails.Where(d => d.Status == Global.SalesOrderDetailStatus.Active))
            {
                ProductVariant productVariant = productVariantController.GetCachedProductVariant(portalID, detail.ProductVariantID);
                if (productVariant != null && productVariant.AllowRewardsPoint)
                {
                    points += (productVariant.RewardPoints ?? GetEquivalentPointsForReward(detail.Price, portalID)) * detail.Quantity;
                }
            }

            salesOrder.RewardsPointsQualified = points;
        }

        public void RewardPoints(SalesOrderSet salesOrderSet, int portalID)
        {
            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
            {
                RewardPoints(salesOrder, portalID);
            }
        }

        /// <summary>
        /// Adds the points the order earns to its customer's balance (opening one if needed).
        /// Orders without a customer earn nothing.
        /// </summary>
        public void RewardPoints(SalesOrder salesOrder, int portalID)
        {
            if (!salesOrder.UserID.HasValue)
                return;

            CalculatePointEarnings(salesOrder, portalID);
            if (salesOrder.RewardsPointsQualified <= 0)
                return;

            RewardsPoint rewardsPoint = GetRewardsPointByUser(salesOrder.UserID.Value);
            if (rewardsPoint == null)
            {
                rewardsPoint = new RewardsPoint();
                rewardsPoint.PortalID = portalID;
                rewardsPoint.UserID = salesOrder.UserID.Value;
                rewardsPoint.Status = (int)RewardsPointStatus.Active;
                rewardsPoint.Points = salesOrder.RewardsPointsQualified;
                rewardsPoint.CreateDate = DateTime.UtcNow;
                rewardsPoint.UpdateDate = DateTime.UtcNow;
                Insert(rewardsPoint);
            }
            else
            {
                rewardsPoint.Points += salesOrder.RewardsPointsQualified;
                rewardsPoint.UpdateDate = DateTime.UtcNow;
                Update(rewardsPoint);
            }
        }

        public List<ValidationResult> Validate(SalesOrderSet salesOrderSet, UserInfo user, string userHostAddress, int portalID)
        {
            return Validate(user != null ? user.UserID : -1, salesOrderSet, user, userHostAddress, portalID);
        }

        public List<ValidationResult> Validate(int userID, SalesOrderSet salesOrderSet, UserInfo user, string userHostAddress, int portalID)
        {
            return Validate(userID, salesOrderSet != null ? salesOrderSet.SalesOrder : null, user, userHostAddress, portalID);
        }

        /// <summary>
        /// Points may pay an order when rewards points are on for the portal and the customer has
        /// an active balance of at least the configured minimum.
        /// </summary>
        public List<ValidationResult> Validate(int userID, SalesOrder salesOrder, UserInfo user, string userHostAddress, int portalID)
        {
            List<ValidationResult> results = new List<ValidationResult>();

            Configuration configuration = new ConfigurationController().GetCachedConfigurationByPortal(portalID);
            RewardsPoint rewardsPoint = userID < 0 ? null : GetRewardsPointByUser(userID);

            if (configuration == null || !configuration.RewardsPointActive || rewardsPoint == null || rewardsPoint.PortalID != portalID
                || rewardsPoint.Status != (int)RewardsPointStatus.Active || rewardsPoint.Points <= 0
                || rewardsPoint.Points < configuration.RewardsPointRedeemMinPointQuantity
                || (CalculateRewardsPointExpiry(rewardsPoint) ?? DateTime.MaxValue) <= DateTime.UtcNow)
            {
                results.Add(new ValidationResult(ValidationType.InvalidRewardsPoint));
            }

            return results;
        }
    }

    public class RightDefinitionController : ControllerBase<RightDefinition, DataContextManager>
    {
        public RightDefinitionController() : base() { }

        public RightDefinitionController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public RightDefinition GetRightDefinition(int rightDefinitionID)
        {
            return CurrentDataContext.GetTable<RightDefinition>().Where(r => r.RightDefinitionID == rightDefinitionID).FirstOrDefault();
        }
    }

    public class RightController : ControllerBase<Right, DataContextManager>
    {
        public RightController() : base() { }

        public RightController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        public IQueryable<Right> GetRightsByUser(int userID)
        {
            return CurrentDataContext.GetTable<Right>().Where(r => r.AssignedUserID == userID).OrderBy(r => r.IssueDate);
        }

        /// <summary>
        /// The codes of the definition that no order has taken yet.
        /// </summary>
        public IQueryable<Right> GetUnassignedRights(int rightDefinitionID)
        {
            return CurrentDataContext.GetTable<Right>().Where(r => r.RightDefinitionID == rightDefinitionID && r.AssignedUserID == null && r.SalesOrderDetailID == null);
        }
    }

    public class SellerController : ControllerBase<Seller, DataContextManager>
    {
        private const string CacheName = "Sellers";

        public SellerController() : base() { }

        public SellerController(System.Data.Linq.DataContext dataContext) : base(dataContext) { }

        /// <summary>
        /// The portal's sellers that are not deleted, from the cache.
        /// </summary>
        public List<Seller> GetCachedSellers(int portalID)
        {
            return CatalogCache.GetList<Seller>(CacheName, portalID, dc => dc.GetTable<Seller>().Where(s => s.PortalID == portalID && !s.Deleted));
        }

        public Seller GetCachedSeller(int portalID, int sellerID)
        {
            return GetCachedSellers(portalID).FirstOrDefault(s => s.SellerID == sellerID);
        }
    }
}
