namespace Fenrotor.Gateway.PSiGate
{
    /// <summary>
    /// Lookup of the processor's hidden strings (URLs, element values). The table is not part of the
    /// project: the lookup is kept only so its callers compile, and it returns no text.
    /// </summary>
    internal static class Crypt
    {
        public static string Global(string key)
        {
            return null;
        }
    }
}
