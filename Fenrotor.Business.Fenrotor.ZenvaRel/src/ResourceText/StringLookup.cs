namespace Fenrotor.Business.Fenrotor.ZenvaRel.ResourceText
{
    /// <summary>
    /// The module's hidden string table (read by Global). Its strings are not in the first
    /// commit and are not supplied: every lookup returns null.
    /// </summary>
    public static class StringLookup
    {
        public static string GetString(int id)
        {
            return null;
        }
    }
}
