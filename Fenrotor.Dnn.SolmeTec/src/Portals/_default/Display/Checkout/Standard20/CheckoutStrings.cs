// The lookup of a hidden string table read by the Standard20 checkout template. The table was not
// among the project's files: the lookup exists only so its callers compile, and returns null for
// every number.
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    internal static class CheckoutStrings
    {
        public static string GetString(int n)
        {
            return null;
        }
    }
}
