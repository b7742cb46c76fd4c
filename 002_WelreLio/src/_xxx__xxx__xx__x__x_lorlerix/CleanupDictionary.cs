/*
 * Caches factory-made values per key and evicts keys that were not requested since the last usage
 * reset. The intended cycle is: call ClearUsage, call Get for every key still needed, then call
 * RemoveUnused to drop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// A dictionary with automatic cleanup support
    /// </summary>
    public class CleanupDictionary<TKey, TValue>
    {
        public CleanupDictionary(Func<TKey, TValue> factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// On a miss the factory runs once and its value is stored. Every call appends the key to
        /// usedKeys, so a key fetched repeatedly is listed repeatedly until ClearUsage.
        /// </summary>
        public TValue Get(TKey key)
        {
            TValue value;
            if (!this.values.TryGetValue(key, out value))
            {
                value = this.factory(key);
                this.values[key] = value;
            }
            this.usedKeys.Add(key);
            return value;
        }

        public void ClearUsage()
        {
            this.usedKeys.Clear();
        }

        public void RemoveUnused()
        {
            // The keys are copied to an array first, because removing entries while enumerating
            // the dictionary's Keys would throw.
            TKey[] keys = this.values.Keys.ToArray<TKey>();
            for (int i = 0; i < keys.Length; i++)
            {
                TKey key = keys[i];
                // Contains on the list is a linear scan, so each call costs time proportional to
                // the number of recorded uses.
                if (!this.usedKeys.Contains(key))
                {
                    this.values.Remove(key);
                }
            }
        }

        private Func<TKey, TValue> factory;

        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        private readonly List<TKey> usedKeys = new List<TKey>();
    }
}
