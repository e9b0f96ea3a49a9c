/*
 * Initialize and the static constructor both have empty bodies, so calling Initialize has no
 * effect.
 */
namespace ObfuscationHelpers
{
    internal class RuntimeHelper
    {
        private static bool initialized;

        internal static void Initialize()
        {
        }

        static RuntimeHelper()
        {
        }
    }
}
