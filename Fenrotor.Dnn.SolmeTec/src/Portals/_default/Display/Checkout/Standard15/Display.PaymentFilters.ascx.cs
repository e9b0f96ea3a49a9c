/*
 * Two static predicates sort sales payments by whether the payment method code equals 10; each
 * returns exactly the opposite of the other.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    public partial class Display : StorefrontPortalModuleBase
    {
        private static bool IsNotExternalPayment(SalesPayment c)
        {
            return !(c.PaymentMethod == 10);
        }

        /// <summary>
        /// Pairs with IsNotExternalPayment, so every payment satisfies exactly one of the two
        /// predicates.
        /// </summary>
        private static bool IsExternalPayment(SalesPayment c)
        {
            return c.PaymentMethod == 10;
        }
    }
}
