namespace Localization
{
    /// <summary>
    /// The module's hidden string table (see the README): only the lookup, so its callers compile.
    /// It holds no strings and returns null.
    /// </summary>
    public static class StringTable
    {
        public static string GetString(int index)
        {
            return null;
        }
    }
}
