using System.Collections.Generic;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// The dictionary lookup the product list templates call (newer frameworks have it built in).
    /// </summary>
    internal static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
