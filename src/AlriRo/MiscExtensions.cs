/*
 * Adds a dictionary lookup that returns the given default, instead of throwing, when the key is
 * missing.
 */
using System.Collections.Generic;

namespace AlriRo
{
    public static class MiscExtensions
    {
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defVal)
        {
            TValue valOut;
            return dict.TryGetValue(key, out valOut) ? valOut : defVal;
        }
    }
}
