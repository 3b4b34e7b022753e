using System;
using System.Collections.Generic;

namespace BrideMex.Common
{
    public static class CollectionEx
    {
        /// <summary>Whether the collection is null or has no items.</summary>
        public static bool IsEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>The array, or an empty one for null.</summary>
        public static T[] OrEmpty<T>(this T[] source)
        {
            return source ?? Array.Empty<T>();
        }

        /// <summary>
        /// Items by key. A repeated key does not throw: the last item with that key wins. Items whose
        /// key is null are left out (a dictionary cannot hold them; chat subscribers without a user id
        /// reach here).
        /// </summary>
        public static Dictionary<TKey, T> ToDictionaryEx<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.ToDictionaryEx(keySelector, item => item);
        }

        /// <summary>
        /// Values by key. A repeated key does not throw: the last entry with that key wins. Entries
        /// whose key is null are left out.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionaryEx<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            foreach (T item in source)
            {
                TKey key = keySelector(item);
                if (key == null) continue;
                dictionary[key] = valueSelector(item);
            }
            return dictionary;
        }

        /// <summary>The value stored under the key, or the type's default when there is none.</summary>
        public static TValue TryGet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
