/*
 * Holds an internal class whose static Initialize method and static constructor both have empty
 * bodies.
 */
namespace ModuleSupport
{
    using System.Runtime.CompilerServices;

    internal class ModuleInitializer
    {
        private static bool initialized;

        internal static void Initialize()
        {
        }

        static ModuleInitializer()
        {
        }
    }
}
