// The lookup of a hidden string table read by the Standard20 checkout template. The table was not
// among the project's files: the lookup exists only so its callers compile, and returns null for
// every number.
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    internal static class HELDHCGAIHFEFEULO
    {
        public static string CJPLNJFBJGDPCPFR(int n)
        {
            return null;
        }
    }
}
