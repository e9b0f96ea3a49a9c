namespace StringResources
{
    /// <summary>
    /// Hidden string table of this assembly: present only so its callers
    /// compile. It holds no strings and decodes nothing, so every lookup returns null.
    /// </summary>
    internal static class StringTable
    {
        internal static string GetString(int offset)
        {
            return null;
        }
    }
}
