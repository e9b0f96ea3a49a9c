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
}
