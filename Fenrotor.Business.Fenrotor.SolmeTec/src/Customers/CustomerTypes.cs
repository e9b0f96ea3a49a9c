namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Status of a store credit fund (Fund.Status). Only an active (approved) fund pays orders.
    /// </summary>
    public enum FundStatusType
    {
        Active = 1,
        Approved = Active,
        Pending = 2,
        Cancelled = 3,
        Failed = 4
    }

    /// <summary>
    /// FundHistory.Operation: money put on a fund, or taken from it by a payment.
    /// </summary>
    public enum FundOperationType
    {
        Issue = 1,
        Debit = 2
    }

    /// <summary>
    /// Voucher.Status, under the names the screens use: a voucher is usable (1) once issued.
    /// </summary>
    public enum VoucherStatusType
    {
        Active = 1,
        Available = Active,
        Assigned = Active,
        Issued = Active,
        Valid = Active
    }

    /// <summary>
    /// VoucherHistory.Operation: the voucher issued with an order (1), a payment with it (2), an
    /// adjustment by a promotion (3).
    /// </summary>
    public enum VoucherOperationType
    {
        Issue = 1,
        Issued = Issue,
        Gain = Issue,
        Debit = 2,
        PromotionAdjustment = 3
    }

    public static class VoucherOperation
    {
        public const int Redeem = (int)VoucherOperationType.Debit;
    }

    /// <summary>
    /// Voucher.Status under the name a checkout display reads it by (see VoucherStatusType).
    /// </summary>
    public enum VoucherStatus
    {
        Active = VoucherStatusType.Active,
        Assigned = VoucherStatusType.Assigned,
        Valid = VoucherStatusType.Valid
    }

    /// <summary>
    /// VoucherHistory.Operation under the name a checkout display reads it by (see VoucherOperationType).
    /// </summary>
    public enum VoucherHistoryType
    {
        Issue = VoucherOperationType.Issue
    }

    /// <summary>
    /// VoucherHistory.Operation under the other name a checkout display reads it by (see VoucherOperationType).
    /// </summary>
    public enum StringOperation
    {
        Issue = VoucherOperationType.Issue
    }

    /// <summary>
    /// VoucherHistory.Operation under the other names the screens use (see VoucherOperationType).
    /// </summary>
    public enum VoucherHistoryOperationType
    {
        Issue = VoucherOperationType.Issue,
        Issued = VoucherOperationType.Issue,
        POii = VoucherOperationType.Issue,
        VoucherPurchase = VoucherOperationType.Issue
    }

    /// <summary>
    /// VoucherDefinition.PaymentLimitType: a voucher may pay up to the order total (1) or only
    /// up to the items' subtotal (2).
    /// </summary>
    public enum PaymentLimitType
    {
        Total = 1,
        SubTotal = 2,
        Product = SubTotal
    }

    /// <summary>VoucherDefinition.PaymentLimitType as the checkout screens compare it.</summary>
    public static class VoucherLimitType
    {
        public const int SubTotalAmount = (int)PaymentLimitType.SubTotal;
    }

    /// <summary>
    /// VoucherDefinition.PaymentLimitType under the other names the screens use.
    /// </summary>
    public enum VoucherPaymentLimitType
    {
        AsSubTotalAmount = PaymentLimitType.SubTotal,
        ItemsSubTotal = PaymentLimitType.SubTotal,
        LimitSubTotal = PaymentLimitType.SubTotal,
        TotalOrderItems = PaymentLimitType.SubTotal
    }

    /// <summary>
    /// RewardsPoint.Status: points may be redeemed only while the balance is active (1).
    /// </summary>
    public enum RewardsPointStatus
    {
        Active = 1,
        Approved = Active,
        InUse = Active
    }

    /// <summary>
    /// WishList.WishListType.
    /// </summary>
    public enum WishListType
    {
        WishList = 1
    }

    /// <summary>
    /// A wish list with the product variants on it, as the wish list screens list it.
    /// </summary>
    public class WishListDetailView
    {
        public WishListDetail WishListDetail { get; set; }

        public ProductVariant ProductVariant { get; set; }

        public Product Product { get; set; }
    }
}
