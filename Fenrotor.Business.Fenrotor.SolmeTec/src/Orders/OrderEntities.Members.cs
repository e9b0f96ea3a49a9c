using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Amounts and lookups of an order that are worked out from its columns and lines.
    /// </summary>
    public partial class SalesOrder
    {
        /// <summary>
        /// The element under which the screens repeat an order's lines in a message.
        /// </summary>
        public const string LinkRepeatsElementName = "SalesOrderDetails";

        [NonSerialized]
        private EntityRef<User> _User;

        [NonSerialized]
        private EntityRef<Seller> _Seller;

        [NonSerialized]
        private List<ShippingMethod> availableShippingMethods;

        /// <summary>
        /// The shipping methods last offered for this order (not stored).
        /// </summary>
        public List<ShippingMethod> AvailableShippingMethods
        {
            get { return availableShippingMethods ?? (availableShippingMethods = new List<ShippingMethod>()); }
        }

        [Association(Name = "User_SalesOrder", Storage = "_User", ThisKey = "UserID", OtherKey = "UserID", IsForeignKey = true)]
        public User User
        {
            get { return _User.Entity; }
            set { _User.Entity = value; UserID = value != null ? (int?)value.UserID : null; }
        }

        [Association(Name = "Seller_SalesOrder", Storage = "_Seller", ThisKey = "SellerID", OtherKey = "SellerID", IsForeignKey = true)]
        public Seller Seller
        {
            get { return _Seller.Entity; }
            set { _Seller.Entity = value; SellerID = value != null ? (int?)value.SellerID : null; }
        }

        public string SellerName
        {
            get { return Seller != null ? global::Fenrotor.Data.Dnn.ContentLocale.GetValue(Seller.Name) : null; }
        }

        /// <summary>
        /// The lines of the address the order ships to, by field name, for the checkout to show
        /// under the order's shipping methods; an empty field has a null value.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ShippingAddressInstructions
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "ShippingFirstName", ShippingFirstName }, { "ShippingLastName", ShippingLastName }, { "ShippingCompany", ShippingCompany },
                    { "ShippingStreet", ShippingStreet }, { "ShippingUnit", ShippingUnit }, { "ShippingCity", ShippingCity },
                    { "ShippingSubdivisionCode", ShippingSubdivisionCode }, { "ShippingPostalCode", ShippingPostalCode }, { "ShippingCountryCode", ShippingCountryCode }
                }.Select(p => new KeyValuePair<string, string>(p.Key, String.IsNullOrEmpty(p.Value) ? null : p.Value)).ToList();
            }
        }

        /// <summary>
        /// The lines a customer ordered, without the parts of bundles and without deleted lines.
        /// </summary>
        public IEnumerable<SalesOrderDetail> PrimarySalesOrderDetails
        {
            get { return SalesOrderDetails.Where(d => !d.ParentSalesOrderDetailID.HasValue && d.Status != Global.SalesOrderDetailStatus.Deleted); }
        }

        public bool HasQuotedProduct
        {
            get { return SalesOrderDetails.Any(d => d.Status == Global.SalesOrderDetailStatus.Quote); }
        }

        public bool HasRecurringProduct
        {
            get { return SalesOrderDetails.Any(d => d.IsRecurring); }
        }

        /// <summary>
        /// Points the order earns (set when the order is calculated; not stored).
        /// </summary>
        public int RewardsPointsQualified { get; set; }

        public decimal TotalSalesOrderDetailDiscountAmount
        {
            get { return SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted).Sum(d => d.DiscountAmount); }
        }

        public decimal SubTotalAmountWithTax
        {
            get { return SubTotalAmount + SalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted).Sum(d => d.TaxAmount); }
        }

        public decimal TotalShippingAmount
        {
            get { return ShippingAmount - ShippingDiscountAmount; }
        }

        public decimal TotalShippingAmountWithTax
        {
            get { return TotalShippingAmount + ShippingTaxAmount; }
        }

        public decimal TotalHandlingAmount
        {
            get { return HandlingAmount - HandlingDiscountAmount; }
        }

        public decimal TotalHandlingAmountWithTax
        {
            get { return TotalHandlingAmount + HandlingTaxAmount; }
        }

        public decimal TotalTaxAmount
        {
            get { return TaxAmount1 + TaxAmount2 + TaxAmount3 + TaxAmount4 + TaxAmount5 - TaxDiscountAmount; }
        }

        public decimal TotalSavingsAmount
        {
            get { return TotalSalesOrderDetailDiscountAmount + ShippingDiscountAmount + HandlingDiscountAmount + TaxDiscountAmount; }
        }

        public decimal BalanceDue
        {
            get { return TotalAmount - TotalPaymentReceived; }
        }

        /// <summary>
        /// The amount a payment of the whole order carries: the order's total.
        /// </summary>
        public decimal Amount
        {
            get { return TotalAmount; }
        }

        /// <summary>
        /// Coupon codes are kept in CouponCodes, comma separated, each once.
        /// </summary>
        public IEnumerable<string> GetCouponCodeList()
        {
            return (CouponCodes ?? "").Split(new[] { Global.ArraySplit }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
        }

        public void AddCouponCode(string couponCode)
        {
            if (String.IsNullOrWhiteSpace(couponCode))
                return;
            var codes = GetCouponCodeList().ToList();
            if (!codes.Contains(couponCode.Trim(), StringComparer.OrdinalIgnoreCase))
                codes.Add(couponCode.Trim());
            CouponCodes = String.Join(Global.ArraySplit.ToString(), codes);
        }

        public void DeleteCouponCode(string couponCode)
        {
            CouponCodes = String.Join(Global.ArraySplit.ToString(), GetCouponCodeList().Where(c => !String.Equals(c, (couponCode ?? "").Trim(), StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// Amounts of a line that are worked out from its columns and its child lines.
    /// </summary>
    public partial class SalesOrderDetail
    {
        [NonSerialized]
        private EntityRef<ProductPart> _ProductPart;

        [NonSerialized]
        private ProductVariant cachedProductVariant;

        [Association(Name = "ProductPart_SalesOrderDetail", Storage = "_ProductPart", ThisKey = "ProductPartID", OtherKey = "ProductPartID", IsForeignKey = true)]
        public ProductPart ProductPart
        {
            get { return _ProductPart.Entity; }
            set { _ProductPart.Entity = value; ProductPartID = value != null ? (int?)value.ProductPartID : null; }
        }

        /// <summary>
        /// Whether the line renews: it has a recurring interval.
        /// </summary>
        public bool RecurringOption
        {
            get { return RecurringInterval.GetValueOrDefault() > 0; }
        }

        /// <summary>
        /// The ordered product variant as the catalog cache holds it.
        /// </summary>
        public ProductVariant CachedProductVariant
        {
            get
            {
                if (cachedProductVariant == null || cachedProductVariant.ProductVariantID != ProductVariantID)
                    cachedProductVariant = new ProductVariantController().GetCachedProductVariant(SalesOrder != null ? SalesOrder.PortalID : StorefrontContext.Current.PortalSettings.PortalId, ProductVariantID);
                return cachedProductVariant;
            }
            set { cachedProductVariant = value; }
        }

        public ProductVariant ProductVariant
        {
            get { return CachedProductVariant; }
        }

        public Product Product
        {
            get { return CachedProductVariant != null ? CachedProductVariant.CachedProduct : null; }
        }

        /// <summary>
        /// The quantity before the customer's last change (not stored).
        /// </summary>
        public int PreviousQuantity { get; set; }

        /// <summary>
        /// A line still on the order: not deleted.
        /// </summary>
        public bool IsActive
        {
            get { return Status != Global.SalesOrderDetailStatus.Deleted; }
        }

        public int? SalesOrderDetailIDParent
        {
            get { return ParentSalesOrderDetailID; }
        }

        public int? SalesOrderDetailParentID
        {
            get { return ParentSalesOrderDetailID; }
        }

        public EntitySet<SalesOrderDetail> SalesOrderDetails
        {
            get { return ChildSalesOrderDetails; }
        }

        private IEnumerable<SalesOrderDetail> ActiveChildren
        {
            get { return ChildSalesOrderDetails.Where(d => d.Status != Global.SalesOrderDetailStatus.Deleted); }
        }

        public decimal TaxAmount
        {
            get { return TaxAmount1 + TaxAmount2 + TaxAmount3 + TaxAmount4 + TaxAmount5; }
        }

        public decimal AmountWithTax
        {
            get { return Amount + TaxAmount; }
        }

        public decimal TotalAmountWithTax
        {
            get { return TotalAmount + TaxAmount; }
        }

        public decimal CombinedAmount
        {
            get { return Amount + ActiveChildren.Sum(d => d.CombinedAmount); }
        }

        public decimal CombinedAmountWithTax
        {
            get { return AmountWithTax + ActiveChildren.Sum(d => d.CombinedAmountWithTax); }
        }

        public decimal CombinedDiscountAmount
        {
            get { return DiscountAmount + ActiveChildren.Sum(d => d.CombinedDiscountAmount); }
        }

        public decimal CombinedTotalAmount
        {
            get { return TotalAmount + ActiveChildren.Sum(d => d.CombinedTotalAmount); }
        }

        public decimal CombinedTotalAmountWithTax
        {
            get { return TotalAmountWithTax + ActiveChildren.Sum(d => d.CombinedTotalAmountWithTax); }
        }

        /// <summary>
        /// The unit price with the parts of the bundle: the combined amount per unit.
        /// </summary>
        public decimal CombinedPrice
        {
            get { return Quantity != 0 ? CombinedAmount / Quantity : Price; }
        }
    }

    public partial class SalesPayment
    {
        public static class PaymentMethodType
        {
            public const int CreditCard = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.CreditCard;
            public const int Mollie = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Mollie;
        }

        public static class PaymentMethods
        {
            public const int Voucher = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Voucher;
        }

        public static class OriginType
        {
            public const int User = SalesPaymentOrigin.Storefront;
        }

        public static class Origins
        {
            public const int Storefront = SalesPaymentOrigin.Storefront;
        }

        public static class OriginEnum
        {
            public const int Subsequent = SalesPaymentOrigin.Manual;
        }

        public static class PaymentStatusType
        {
            public const int Cleared = Global.SalesPaymentStatusType.Received;
        }

        /// <summary>
        /// A payment by a payment method, which settles the order; a voucher only goes towards it.
        /// </summary>
        public bool Complete
        {
            get { return PaymentMethod != (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Voucher; }
        }

        /// <summary>
        /// The amount the payment hands over: its amount.
        /// </summary>
        public decimal AmountTendered
        {
            get { return Amount; }
        }

        /// <summary>
        /// The payment method's name, as PaymentMethodType names it.
        /// </summary>
        public string PaymentMethodCode
        {
            get { return ((global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType)PaymentMethod).ToString(); }
        }

        public int PaymentMethodTypeID
        {
            get { return PaymentMethod; }
            set { PaymentMethod = value; }
        }

        public decimal PaymentAmount
        {
            get { return Amount; }
            set { Amount = value; }
        }

        public SalesPaymentType SalesPaymentTypeCode
        {
            get { return (SalesPaymentType)PaymentType; }
            set { PaymentType = (int)value; }
        }
    }

    /// <summary>
    /// The payment methods under the names the screens use.
    /// </summary>
    public partial class PaymentMethod
    {
        public const int CreditCard = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.CreditCard;
        public const int Mollie = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Mollie;
        public const int Other = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Other;
        public const int PointRedemption = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PointRedemption;
        public const int RewardsPoint = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.RewardsPoint;
        public const int PurchaseOrder = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.PurchaseOrder;
        public const int StoreCredit = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.StoreCreditAccountBalance;
        public const int StoreCreditAccountBalance = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.StoreCreditAccountBalance;
        public const int Undefined = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.None;
        public const int Voucher = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Voucher;
        public const int VoucherCode = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.Voucher;
        public const int GiftCard = (int)global::Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType.GiftCard;
    }

    public partial class ShippingMethod
    {
        /// <summary>
        /// The rate last estimated for an order, without and with tax (not stored).
        /// </summary>
        public decimal? EstimatedRate { get; set; }

        public decimal? EstimatedRateWithTax { get; set; }
    }
}
