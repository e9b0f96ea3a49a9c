namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Gateways the screens name by type; PaymentMethod.PaymentGateway holds the type's name.
    /// TokenGate stores cards as tokens ahead of a recurring charge.
    /// </summary>
    public enum PaymentGatewayType
    {
        TokenGate = 1
    }

    /// <summary>
    /// The checkout's sales order method list as numbers: the values of Global.SalesOrderMethod.
    /// </summary>
    public enum SalesOrderMethods
    {
        Sales = 0,
        PurchaseOrder = 1
    }

    /// <summary>
    /// How an order line or payment is paid; the value is kept in SalesPayment.PaymentMethod,
    /// UserPayment.PaymentMethod and PaymentMethod.PaymentMethodType. The screens name several
    /// methods in more than one way; those names share a value. The checkout screens also test the
    /// numbers themselves: 3 credit card, 7 purchase order, 11 Mollie, 18 stored payment profile.
    /// </summary>
    public enum PaymentMethodType
    {
        None = 1,
        NoMethod = None,
        Unspecified = None,
        CreditCard = 3,
        Card = CreditCard,
        Cc = CreditCard,
        Check = 2,
        Chq = Check,
        DebitCheque = Check,
        Voucher = 4,
        MallVoucher = Voucher,
        MasterVoucher = Voucher,
        GiftCard = 5,
        GiftCertificate = GiftCard,
        Other = 6,
        PointRedemption = 15,
        RewardsPoint = PointRedemption,
        Points = PointRedemption,
        StoreCreditAccountBalance = 8,
        StoreCreditAccount = StoreCreditAccountBalance,
        Fund = StoreCreditAccountBalance,
        DepositAccount = StoreCreditAccountBalance,
        Cash = 9,
        CashOnDelivery = 10,
        MoneyOrder = 26,
        WireTransfer = 12,
        BankTransfer = WireTransfer,
        DirectCredit = WireTransfer,
        ACH = 13,
        Ach = ACH,
        ECheck = ACH,
        BankDraft = ACH,
        EFT = ACH,
        eDebitPmts = ACH,
        BankAccount = 14,
        FileTransfer = BankAccount,
        OnlineBanking = BankAccount,
        PurchaseOrder = 7,
        Invoice = PurchaseOrder,
        PayLater = PurchaseOrder,
        Account = 16,
        MerchantAccount = Account,
        Internal = Account,
        Manual = Account,
        Credit = CreditCard,
        Refund = 20,
        CreditCardToken = 19,
        Token = CreditCardToken,
        TokenPayment = CreditCardToken,
        TokenExpress = CreditCardToken,
        StoredCreditCard = 18,
        UserPayment = StoredCreditCard,
        Profile = StoredCreditCard,
        PaymentProfile = StoredCreditCard,
        CustomerPaymentProfile = StoredCreditCard,
        AuthorizeNetCIM = 21,
        AuthorizeNetCim = AuthorizeNetCIM,
        AuthorizeNetSIM = 22,
        AuthorizeNetSim = AuthorizeNetSIM,
        PayPal = 23,
        PayPalExpressCheckout = 24,
        PayPalPayflowPro = 25,
        Mollie = 11,
        Dotpay = 27,
        MasterCardIGSHosted = 28,
        MasterCardIgsHosted = MasterCardIGSHosted,
        MastercardIGSHosted = MasterCardIGSHosted,
        CreditCardMasterCardIgsDirectHosted = 29,
        PayFast = 30,
        OfflinePayFast = 31,
        PayUBusiness = 32,
        PayuBusiness = PayUBusiness,
        PayULatamWebCheckout = 33,
        PaymentExpress = 34,
        Paystation3Party = 35,
        PayStation3PartyAccounts = Paystation3Party,
        SagePayForm = 36,
        SuomenVerkkomaksut = 37,
        Towah = 38,
        OfflineTowah = 39,
        VirtualCardServicesPay = 40,
        AmazonCheckout = 41,
        AmazonPay = AmazonCheckout,
        AppleStore = 42,
        BitPay = 43,
        BitPayInvoice = BitPay,
        CardlinkRedirect = 44,
        CustomHosted = 45,
        HostedPaymentPage = CustomHosted,
        ETransferI = 46,
        Interac = ETransferI,
        FlutterwaveStandard = 47,
        Future = 48,
        GatewayCsi = 49,
        GoogleCheckout = 50,
        Group = 51,
        IPayAfricaWeb = 52,
        Itau = 53,
        KlarnaPayments = 54,
        MasterPass = 55,
        POLIPayments = 56,
        POLIRefunds = 57,
        POLITransactions = 58,
        Pop = 59,
        ProPayGiftCard = 60,
        ProPayPurchaseCard = 61,
        ProPayTokenizedCheckAccount = 62,
        ProPayTokenizedCreditCard = 63,
        Venmo = 64,
        VisaCheckout = 65,
        Clear = 66
    }

    /// <summary>
    /// Where an order or a priced product comes from; passed to the pricing, tax and order rules.
    /// </summary>
    public enum SalesOrderOriginType
    {
        Storefront = 1,
        Web = Storefront,
        Website = Storefront,
        WebStore = Storefront,
        OnlineStore = Storefront,
        Online = Storefront,
        Internet = Storefront,
        FrontEnd = Storefront,
        DotNetNuke = Storefront,
        ECommercePortalOrder = Storefront,
        ShoppingCart = Storefront,
        ViewCart = Storefront,
        StandardOrder = Storefront,
        Order = Storefront,
        Transaction = Storefront,
        Customer = Storefront,
        ProductCatalog = 2,
        ProductList = ProductCatalog,
        Profile = 3,
        Recurring = 4,
        Generated = Recurring,
        Internal = 5,
        StaffOrder = Internal,
        Verbal = Internal,
        WalkIn = 6
    }

    /// <summary>
    /// Values of SalesPayment.Origin: where a payment was taken.
    /// </summary>
    public static class SalesPaymentOrigin
    {
        public const int Storefront = 1;
        public const int Default = Storefront;
        public const int Online = Storefront;
        public const int Portal = Storefront;
        public const int Primary = Storefront;
        public const int Public = Storefront;
        public const int WebsiteUsage = Storefront;
        public const int Manual = 2;
        public const int Recorded = Manual;
        public const int System = 3;
        public const int RedeemRewardsPoint = 4;
    }

    public static class PaymentOriginType
    {
        public const int Storefront = SalesPaymentOrigin.Storefront;
        public const int Customer = SalesPaymentOrigin.Storefront;
        public const int User = SalesPaymentOrigin.Storefront;
    }

    /// <summary>
    /// Values of SalesPayment.PaymentType: a payment of money (1) or one that redeems a voucher or points.
    /// </summary>
    public enum SalesPaymentType
    {
        Payment = 1,
        Voucher = 2,
        RewardsPoint = 3
    }

    public static class PaymentType
    {
        public const int Payment = (int)SalesPaymentType.Payment;
        public const int Voucher = (int)SalesPaymentType.Voucher;
        public const int RewardsPoint = (int)SalesPaymentType.RewardsPoint;
    }

    /// <summary>
    /// Values of SalesPayment.TransactionType.
    /// </summary>
    public enum SalesPaymentTransactionType
    {
        Purchase = 1,
        Authorize = 2,
        Capture = 3,
        Refund = 4,
        Void = 5
    }

    /// <summary>
    /// Values of Configuration.PaymentMethodsCreditCardTransactionType.
    /// </summary>
    public enum CreditCardTransactionType
    {
        Purchase = SalesPaymentTransactionType.Purchase,
        Authorization = SalesPaymentTransactionType.Authorize
    }

    /// <summary>
    /// What a gateway answered; kept in SalesPayment.PaymentGatewayResponseCode.
    /// </summary>
    public enum PaymentGatewayResponseCodeType
    {
        Approved = 1,
        Continue = 2,
        Pending = 3,
        Declined = 100,
        Failed = Declined,
        Cancelled = 101,
        CallLine = 102,
        Error = 200
    }

    /// <summary>
    /// SalesPayment.PaymentGatewayResponseCode under the names a checkout display reads it by: a
    /// decline, and a failure or a payment no gateway took (both kept as Error).
    /// </summary>
    public enum PaymentResponseCode
    {
        Declined = PaymentGatewayResponseCodeType.Declined,
        ErrorFailure = PaymentGatewayResponseCodeType.Error,
        NotProcessed = PaymentGatewayResponseCodeType.Error
    }

    /// <summary>
    /// SalesPayment.PaymentGatewayResponseCode under the other names a checkout display reads it
    /// by: a decline, an error in the gateway, and one in reaching it (the gateway's NetworkError).
    /// </summary>
    public enum ResponseCodes
    {
        Failure = PaymentGatewayResponseCodeType.Declined,
        ProcessingError = PaymentGatewayResponseCodeType.Error,
        RequestError = global::Fenrotor.Gateway.ResponseCodeType.NetworkError
    }

    /// <summary>
    /// SalesPayment.Origin of a payment the customer enters at the checkout.
    /// </summary>
    public static class Origin
    {
        public const int User = Global.SalesPaymentOriginType.Checkout;
        public const int Portal = Global.SalesPaymentOriginType.Checkout;
    }

    public enum PaymentGatewayTransactionType
    {
        Approved = 1,
        Redirect = 2,
        Declined = 100,
        Error = 200,
        Exception = 201
    }

    public enum SalesOrderPaymentStatusType
    {
        Approved = Global.SalesPaymentStatusType.Approved,
        Review = Global.SalesPaymentStatusType.Pending,
        Verifying = Global.SalesPaymentStatusType.Pending,
        Failed = Global.SalesPaymentStatusType.Failed
    }

    public enum SalesMethodType
    {
        Payment = 1
    }

    /// <summary>
    /// Units of ProductVariant/SalesOrderDetail.RecurringIntervalType.
    /// </summary>
    public enum RecurringIntervalType
    {
        Day = 1,
        Week = 2,
        Month = 3,
        Year = 4
    }

    public enum IntervalType
    {
        Day = RecurringIntervalType.Day,
        Week = RecurringIntervalType.Week,
        Month = RecurringIntervalType.Month,
        Year = RecurringIntervalType.Year
    }

    public static class RecurringSalesOrderStatusType
    {
        public const int Active = 1;
        public const int ApprovedActive = Active;
        public const int OnHold = 2;
        public const int ApprovedHold = OnHold;
        public const int Cancelled = 3;
        public const int ApprovedCancel = Cancelled;
        public const int Ended = 4;
        public const int ApprovedEnd = Ended;
        public const int Invalid = 5;
    }

    public static class ShippingStatusType
    {
        public const int NotShipped = 1;
        public const int NotRequired = 2;
        public const int Packing = 3;
        public const int Packed = 4;
        public const int Dispatching = 5;
        public const int Shipped = 6;
        public const int Undeliverable = 7;
    }

    /// <summary>
    /// Values of ProductVariant.SalesType.
    /// </summary>
    public static class SalesType
    {
        public const int ForSale = 1;
        public const int OneTime = ForSale;
        public const int PhysicalProduct = ForSale;
        public const int Static = ForSale;
        public const int OrderOrQuote = 2;
        public const int Both = OrderOrQuote;
        public const int Quote = 3;
        public const int Rent = 4;
    }

    /// <summary>
    /// The value of ProductVariant.SalesType for variants sold by order (not by quote) under the
    /// name of the product detail screens.
    /// </summary>
    public static class ProductSalesType
    {
        public const int SalesOrder = SalesType.ForSale;
    }

    public static class SalesReturnStatusType
    {
        public const int Open = 1;
        public const int Locked = 2;
        public const int Closed = 3;
    }

    public static class SalesReturnDetailStatusType
    {
        public const int Open = 1;
        public const int Locked = 2;
        public const int Closed = 3;
    }

    public enum ReturnRequestType
    {
        Refund = 1,
        Exchange = 2,
        Repair = 3,
        Credit = 4
    }

    public enum ReturnReasonType
    {
        Undefined = 1
    }
}
