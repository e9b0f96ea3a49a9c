/// <summary>
/// Hidden string table of this assembly, whose encoded strings are not in the source: present only so its callers
/// compile. It holds no strings and decodes nothing, so every lookup returns null.
/// </summary>
internal static class StringLookup
{
    internal static string GetString(int index)
    {
        return null;
    }
}
