namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Single punctuation characters used when building meta texts and query strings.
    /// </summary>
    public static class CommonCharacters
    {
        public const char COMMA = ',';
        public const char EQUAL = '=';
        public const char PERIOD = '.';
    }
}
