namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Values the express checkout display composes its lists, links and step marks from.
    /// </summary>
    public static class FenrotorConstants
    {
        /// <summary>
        /// Between "Country" and the country code in the parent key of a region list entry ("Country.US").
        /// </summary>
        public const string RegionCountrySeparator = ".";

        /// <summary>
        /// Between the return-URL key and its value in a navigation parameter.
        /// </summary>
        public const string ReturnUrlSeparator = "=";

        /// <summary>
        /// Between the profile number and the payment number in a stored payment's list value.
        /// </summary>
        public const string PaymentProfileSeparator = "|";

        /// <summary>
        /// Sales order methods: an order is placed with payment unless it waits for a quote or
        /// purchase order.
        /// </summary>
        public const string DefaultSalesOrderMethod = Global.SalesOrderMethods.SalesOrder;
        public const string PaymentSalesOrderMethod = Global.SalesOrderMethods.PlaceOrder;
        public const string FallbackSalesOrderMethod = Global.SalesOrderMethods.PurchaseOrder;

        /// <summary>
        /// The class that marks the current step of the checkout navigation.
        /// </summary>
        public const string StandardViewCartCssClass = " checkout-current";
        public const string StandardBillingAndShippingCssClass = " checkout-current";
        public const string StandardPlaceOrderCssClass = " checkout-current";
        public const string ExpressViewCartCssClass = " checkout-current";
        public const string ExpressBillingAndShippingCssClass = " checkout-current";
        public const string ExpressPlaceOrderCssClass = " checkout-current";
    }
}
