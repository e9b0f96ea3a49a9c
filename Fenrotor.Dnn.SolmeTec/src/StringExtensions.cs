namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// The string replace the confirmation templates call: every one of several values is
    /// replaced, in turn, by the same text.
    /// </summary>
    internal static class StringExtensions
    {
        public static string Replace(this string value, string[] oldValues, string newValue)
        {
            foreach (var oldValue in oldValues)
            {
                value = value.Replace(oldValue, newValue);
            }
            return value;
        }
    }
}
