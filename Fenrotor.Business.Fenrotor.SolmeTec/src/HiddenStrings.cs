// The lookup of the store's hidden string table (the obfuscated strings of CommunicationController
// and some screens). The table itself was not among the project's files: the lookup exists only so
// its callers compile, and it returns null for every number.
namespace HiddenStrings
{
    public static class StringTable
    {
        public static string GetString(int n)
        {
            return null;
        }
    }
}
