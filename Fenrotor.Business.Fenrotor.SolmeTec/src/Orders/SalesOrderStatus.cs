namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// SalesOrder.Status (see Global.SalesOrderStatusType) under the other names the checkout
    /// displays use. An order being checked out stays a cart until it is placed, so each
    /// display's save keeps it in the status its postback checks for.
    /// </summary>
    public static class SalesOrderStatus
    {
        public const int BAG = Global.SalesOrderStatusType.Cart;
        public const int Cart = Global.SalesOrderStatusType.Cart;
        public const int Incomplete = Global.SalesOrderStatusType.Incomplete;
        public const int OnlineNew = Global.SalesOrderStatusType.Cart;
        public const int Shopping = Global.SalesOrderStatusType.Cart;
        public const int ShoppingCart = Global.SalesOrderStatusType.Cart;
        public const int SubmittedOrder = Global.SalesOrderStatusType.Cart;
        public const int Undefined = Global.SalesOrderStatusType.Cart;
        public const int UnpaidAndUnconfirmed = Global.SalesOrderStatusType.Cart;
        public const int Quote = Global.SalesOrderStatusType.Quote;
        public const int Quoting = Global.SalesOrderStatusType.Quoting;
        public const int Quoted = Global.SalesOrderStatusType.Quoted;
        public const int Complete = Global.SalesOrderStatusType.Complete;
        public const int Processed = Global.SalesOrderStatusType.Completed;
    }

    public static class SalesPaymentStatus
    {
        public const int Paid = Global.SalesPaymentStatusType.Paid;
    }
}
