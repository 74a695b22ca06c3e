using System.Collections.Generic;

namespace DravoNia.Utility
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Gets the value under the key if the dictionary holds it; otherwise, returns default(<typeparamref name="V"/>).
        /// </summary>
        public static V GetOrCreateDefault<K, V>(this IDictionary<K, V> dict, K key)
        {
            V value;
            return dict != null && key != null && dict.TryGetValue(key, out value) ? value : default(V);
        }
    }
}
