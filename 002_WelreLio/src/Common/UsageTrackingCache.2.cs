/*
 * Caches factory-built values and records the keys requested since the last ResetUsage, so
 * RemoveUnused can drop entries not requested in that window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelreLio.Common
{
    public class UsageTrackingCache<TKey, TValue>
    {
        private Func<TKey, TValue> factory;

        private Dictionary<TKey, TValue> cache = new Dictionary<TKey, TValue>();

        private List<TKey> usedKeys = new List<TKey>();

        public UsageTrackingCache(Func<TKey, TValue> factory)
        {
            this.factory = factory;
        }

        public TValue GetOrCreate(TKey key)
        {
            TValue val;
            if (!cache.TryGetValue(key, out val))
            {
                val = factory.Invoke(key);
                cache[key] = val;
            }
            // Appends on hits too, so the list grows with the number of calls, not the number of
            // keys.
            usedKeys.Add(key);
            return val;
        }

        public void ResetUsage()
        {
            usedKeys.Clear();
        }

        public void RemoveUnused()
        {
            // Keys are copied first, because removing from the dictionary while enumerating its
            // Keys would throw.
            TKey[] array = cache.Keys.ToArray();
            foreach (TKey item in array)
            {
                if (!usedKeys.Contains(item))
                {
                    cache.Remove(item);
                }
            }
        }
    }
}
