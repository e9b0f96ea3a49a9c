namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// <c>n.ToObfuscatedString()</c>: a hidden string of the first commit, looked up by its number.
    /// The table is not in the first commit; this lookup holds no strings and answers null.
    /// </summary>
    public static class ObfuscatedStringExtensions
    {
        public static string ToObfuscatedString(this int key)
        {
            return null;
        }
    }

    /// <summary>
    /// <c>EncodedStrings.Get(n)</c>: another hidden string lookup of the first commit. Its table is
    /// not in the first commit either; it holds no strings and answers null.
    /// </summary>
    public static class EncodedStrings
    {
        public static string Get(int key)
        {
            return null;
        }
    }
}
